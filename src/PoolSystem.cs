/*
 * Static registry of PoolList pools keyed by prefab name, shared by every PoolSystem instance.
 * Spawn creates a pool on first use. Despawn and Remove find the owning pool by searching all
 * pools, and items no pool knows are destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoolSystem : MonoBehaviour
{
	//_____________________________________________________________
	private static Dictionary<string, PoolList> 
									_pools 		= new Dictionary<string, PoolList>(16);

	public Dictionary<string, PoolList> Pools
	{
		get { return _pools; }
	}

	public bool DebugLog = false;
	
	private static Transform _root;
	public static Transform Root
	{
		get { 
			// A new bare root is made on first use, or again after the old one was destroyed.
			if( _root == null )
			{
				GameObject go = new GameObject();
				_root = go.transform;
			}
			return _root;
		}
	}

	//_____________________________________________________________
	private void Awake()
	{
		// Keeps this component's object across scene loads.
		GameObject.DontDestroyOnLoad(gameObject);
	}

	//_____________________________________________________________
	public static void Clear()
	{
		foreach(PoolList list in _pools.Values)
		{
			list.Clear();
		}
	}
	
	//_____________________________________________________________
	public static void Despawn(GameObject item)
	{
		if( item != null )
		{
			PoolList list = GetPoolByItem(item);
			if( list != null )
				list.DespawnItem( item );
			else
				GameObject.Destroy(item);
		}
	}
	
	//_____________________________________________________________
	public static void Remove(GameObject item)
	{
		if( item != null )
		{
			PoolList list = GetPoolByItem(item);
			if( list != null )
				list.RemoveItem( item );
			else
				GameObject.Destroy(item);
		}
	}

	//_____________________________________________________________
	public static void DespawnAllItems()
	{
		foreach(PoolList list in _pools.Values)
		{
			list.DespawnAllItems();
		}
	}

	//_____________________________________________________________
	private static PoolList GetPoolByItem(GameObject item)
	{
		// Linear search over every pool, each checking its spawned list and its stock.
		foreach(PoolList list in _pools.Values)
		{
			if( list.IsManagedObject(item) )
				return list;
		}

		return null;
	}

	//_____________________________________________________________
	public static GameObject Spawn(GameObject p_prefab)
	{
		PoolList pool = null;
		// Pools are keyed by name, so prefabs sharing a name share the pool built from the first
		// one spawned; a null prefab throws here.
		_pools.TryGetValue(p_prefab.name, out pool);
		
		if( pool == null )
		{
			pool = new PoolList(p_prefab);
			_pools[p_prefab.name] = pool;
		}
		
		return pool.SpawnItem();
	}
}
