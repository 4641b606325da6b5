/*
 * Parameterless event that logs a message whenever it is constructed.
 */
using UnityEngine;

public class CleanUpPropsEvent
{
    public CleanUpPropsEvent()
    {
        Debug.Log("Cleaned Up all props");
    }
}
