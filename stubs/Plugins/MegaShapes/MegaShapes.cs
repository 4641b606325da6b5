// Stand-in for the MegaShapes spline/loft plug-in: shapes and lofts hold their settings; no mesh is built.
using UnityEngine;

public class MegaShape : MonoBehaviour
{
	public Material mat1;
	public Material mat2;
	public Material mat3;
}

public class MegaShapeCircle : MegaShape
{
	// Rebuilds the circle's mesh in the plug-in; nothing is drawn here.
	public void ResetMesh() { }
}

public class MegaShapeLoft : MonoBehaviour
{
	public bool rebuild;
}

public class MegaLoftLayerSimple : MonoBehaviour
{
	public MegaShape layerPath;
}
