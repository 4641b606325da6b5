/*
 * An empty MonoBehaviour with no members or behavior of its own.
 */
using UnityEngine;

public class EMPSDK_Android_IAB_Prime31 : MonoBehaviour {
}
