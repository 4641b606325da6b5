/*
 * Gathers the GameObject of every MeshRenderer under this object and hands them to
 * StaticBatchingUtility.Combine with this object as the root. This runs at Start when
 * m_forceBatching is set, or whenever Batch is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EVDENIX.Unity;

public class Batcher : MonoBehaviour
{

	public bool m_forceBatching = false;
	
	private Transform _transform;
	private MeshRenderer[] _mrs;
	private List<GameObject> _mrsgos = new List<GameObject>();
	
	void Start()
	{
		if (m_forceBatching)
			Batch();
	}
	
	public void Batch()
	{
		if (gameObject != null)
		{
			_transform = transform;
			_mrs = _transform.GetComponentsInChildren<MeshRenderer>();
			for (int i = 0, l = _mrs.Length; i < l; ++i)
			{
				GameObject go = _mrs[i].gameObject;
				if (go != null)
					_mrsgos.Add(go);
			}
			StaticBatchingUtility.Combine(_mrsgos.ToArray(), gameObject);
		}
	}
	
}
