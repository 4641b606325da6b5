using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Copies of one prefab, kept inactive under a root object until spawned. Instances destroyed
/// elsewhere (e.g. with their parent on a scene load) are dropped when met.
/// </summary>
public class ObjectPool<T> where T : Component
{
	private string 				_name;
	private ObjectPoolConfig 	_config;
	private Stack<T> 			_available 	= new Stack<T>();
	private List<T> 			_instances 	= new List<T>();
	private Transform 			_root;

	public ObjectPool(string p_name, ObjectPoolConfig p_config)
	{
		_name = p_name;
		_config = p_config;

		for (int i = 0; i < _config.m_instancesToPreallocate; i++)
		{
			_available.Push(Allocate());
		}
	}

	private Transform Root
	{
		get
		{
			// Made again when destroyed, e.g. by a scene load.
			if (_root == null)
			{
				_root = new GameObject("~Pool_" + _name).transform;
			}
			return _root;
		}
	}

	private T Allocate()
	{
		Object instance = Object.Instantiate(_config.m_prefab);
		T item = ((Component)instance).GetComponent<T>();
		item.gameObject.SetActive(false);
		item.transform.SetParent(Root, false);
		_instances.Add(item);
		return item;
	}

	/// <summary>
	/// An inactive instance, now active; null when none is left and the pool may not grow.
	/// </summary>
	public T Spawn()
	{
		T item = null;
		while (item == null && _available.Count > 0)
		{
			item = _available.Pop();
		}

		if (item == null)
		{
			// Up to the preallocated count lost instances are replaced; beyond it the pool grows
			// only when allowed.
			_instances.RemoveAll(i => i == null);
			if (_instances.Count >= _config.m_instancesToPreallocate && !_config.m_allocateMoreInstancesIfNeeded)
			{
				return null;
			}
			item = Allocate();
		}

		item.gameObject.SetActive(true);
		return item;
	}

	/// <summary>
	/// Puts a spawned instance back, inactive, under the pool's root.
	/// </summary>
	public void Despawn(T p_item)
	{
		if (p_item == null || !_instances.Contains(p_item) || _available.Contains(p_item))
			return;

		p_item.gameObject.SetActive(false);
		p_item.transform.SetParent(Root, false);
		_available.Push(p_item);
	}

	/// <summary>
	/// Destroys every instance, spawned or not, and the root.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < _instances.Count; i++)
		{
			if (_instances[i] != null)
				Object.Destroy(_instances[i].gameObject);
		}
		_instances.Clear();
		_available.Clear();

		if (_root != null)
			Object.Destroy(_root.gameObject);
		_root = null;
	}
}
