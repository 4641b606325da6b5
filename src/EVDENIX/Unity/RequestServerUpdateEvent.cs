/*
 * Declares an empty public class with no fields or methods.
 */
using UnityEngine;

namespace EVDENIX.Unity
{
public class RequestServerUpdateEvent{} 

} // namespace
