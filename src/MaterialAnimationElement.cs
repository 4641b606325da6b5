/*
 * Serializable element that holds only a name.
 */
using System;
using UnityEngine;

[Serializable]
public class MaterialAnimationElement
{
    public string m_name;
}
