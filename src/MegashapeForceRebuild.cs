/*
 * When it starts, including in edit mode, it briefly enables the circle shape, resets its mesh and
 * then leaves the shape disabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MegashapeForceRebuild : MonoBehaviour {

	// Use this for initialization
	void Start () {
        MegaShapeCircle circle = GetComponent<MegaShapeCircle>();

        // The circle is enabled first so ResetMesh runs on an active component.
        if (circle != null && !circle.enabled)
            circle.enabled = true;

        if (circle != null)
        {
            circle.ResetMesh();
            circle.enabled = false;
        }
	}
}
