// Stand-in for the Spline Trail Renderer plug-in: the trail holds its path and the mesh filters it would
// fill; nothing is drawn. CatmullRomSpline.SubKnot is the sub-knot type its Knot class (src/Knot.cs) stores.
using System.Collections.Generic;
using UnityEngine;

public class SplineTrailRenderer : MonoBehaviour
{
	public List<MeshFilter> m_meshFilter = new List<MeshFilter>();
	readonly List<Vector3> _path = new List<Vector3>();

	public void SetPath(List<Vector3> path)
	{
		_path.Clear();
		_path.AddRange(path);
	}

	// Would rebuild the trail mesh into m_meshFilter; there is no mesh here.
	public void UpdateMeshFilter() { }
}

public class CatmullRomSpline
{
	public struct SubKnot
	{
	}
}
