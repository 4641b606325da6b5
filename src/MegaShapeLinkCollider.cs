/*
 * On its first frame, makes the object's mesh collider use the mesh from its mesh filter, and does
 * nothing unless both components are present.
 */
using EVDENIX;
using UnityEngine;

public class MegaShapeLinkCollider : MonoBehaviour
{
    // called on first frame
    void Start()
    {
        MeshCollider collider = GetComponent<MeshCollider>();
        MeshFilter filter = GetComponent<MeshFilter>();

        if (collider != null && filter != null)
        {
            collider.sharedMesh = filter.mesh;
        }
    }
}
