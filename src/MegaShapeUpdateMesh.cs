/*
 * Points every simple loft layer on this object at a new path and flags the loft for rebuild. If
 * requested, it then copies the rebuilt mesh into the MeshCollider one frame-end later.
 */
using UnityEngine;
using System.Collections;

public class MegaShapeUpdateMesh : MonoBehaviour
{

	#region Variables

	private Transform _transform;
	private MegaShapeLoft _megaShapeLoft;
	private MegaLoftLayerSimple[] _megaLoftLayerSimples;
	public bool updateCollider;

	#endregion

	
	public void UpdateMesh(MegaShape p_path)
	{
		_transform = transform;
		_megaShapeLoft = _transform.GetComponent<MegaShapeLoft>();
		_megaLoftLayerSimples = _transform.GetComponents<MegaLoftLayerSimple>();

		// Nothing changes unless at least one layer, the loft and a path are all present.
		if (_megaLoftLayerSimples != null && _megaLoftLayerSimples.Length > 0 && _megaShapeLoft != null && p_path != null)
		{
			for (int i = 0; i < _megaLoftLayerSimples.Length; i++)
			{
				_megaLoftLayerSimples[i].layerPath = p_path;
			}
			// The rebuild flag only marks the loft; the mesh is regenerated later, which is why
			// the collider update waits.
			_megaShapeLoft.rebuild = true;

			if (updateCollider)
				StartCoroutine(UpdateCollider());
		}
	}

	IEnumerator UpdateCollider()
	{
		// Waiting for the end of the frame lets the rebuilt mesh land in the MeshFilter before it
		// is copied to the collider.
		yield return new WaitForEndOfFrame();

		MeshCollider meshCollider = GetComponent<MeshCollider>();
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if (meshCollider != null && meshFilter != null)
		{
			meshCollider.sharedMesh = meshFilter.sharedMesh;
		}

	}
}
