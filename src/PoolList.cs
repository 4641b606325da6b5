/*
 * Keeps one prefab's instances in two sets: a stack of inactive stock and a list of live spawned
 * objects. SpawnItem pops from stock or instantiates, and DespawnItem pushes back. Stocked objects
 * sit under PoolSystem.Root, and names end in _stock or _clone to show which set holds them.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoolList
{
	//_____________________________________________________________
	private GameObject 				_prefab;
	private Stack<GameObject> 		_stock 	 = new Stack<GameObject>();
	private List<GameObject> 		_spawned = new List<GameObject>();

	//_____________________________________________________________
	public int InStock
	{
		get { return _stock.Count; }
	}
	
	//_____________________________________________________________
	public int Spawned
	{
		get { return _spawned.Count; }
	}

	//_____________________________________________________________
	public PoolList(GameObject p_prefab)
	{
		_prefab		 = p_prefab;
	}

	//_____________________________________________________________
	public void Clear()
	{
		for(int i = 0; i < _spawned.Count; i++)
		{
			GameObject go = _spawned[i];
			if( go != null )
				GameObject.Destroy(go);
		}
		_spawned.Clear();
		
		foreach(GameObject go in _stock)
		{
			if( go != null )
				GameObject.Destroy(go);
		}
		_stock.Clear();
	}

	//_____________________________________________________________
	public void DespawnItem(GameObject p_item)
	{
		if( p_item == null )
			return;

		// Objects this pool did not spawn are destroyed rather than taken into stock.
		if ( IsSpawned( p_item) )
		{
			p_item.SetActive(false);
			p_item.transform.parent = PoolSystem.Root;
			p_item.name = _prefab.name + "_stock";
			
			_spawned.Remove( p_item );
			_stock.Push( p_item );
		}
		else
		{
			GameObject.Destroy( p_item );
		}
	}
	
	//_____________________________________________________________
	public void RemoveItem(GameObject p_item)
	{
		if( p_item == null )
			return;
		
		// The item is only forgotten: it stays active and is neither stocked nor destroyed.
		if ( IsSpawned( p_item) )
			_spawned.Remove( p_item );
	}

	//_____________________________________________________________
	public void DespawnAllItems()
	{
		while( _spawned.Count > 0 )
		{
			// Destroyed entries compare equal to null and are removed here, since DespawnItem
			// returns early on null and the loop would never end.
			if( _spawned[0] == null )
				_spawned.RemoveAt(0);
			else
				DespawnItem( _spawned[0] );
		}
	}

	//_____________________________________________________________
	public bool IsManagedObject(GameObject p_item)
	{
		if( p_item == null )
			return false;

		if( _spawned.Contains(p_item) || _stock.Contains(p_item) )
			return true;

		return false;
	}
	
	//_____________________________________________________________
	public bool IsSpawned(GameObject p_item)
	{
		if( p_item == null )
			return false;
		
		return _spawned.Contains(p_item);
	}
	
	//_____________________________________________________________
	public GameObject SpawnItem()
	{
		GameObject go = null;

		if ( InStock > 0 )
		{
			// Stocked objects destroyed elsewhere compare equal to null in Unity and are skipped.
			while( go == null && _stock.Count > 0 )
				go = _stock.Pop();

		}

		if (go == null)
		{ 
			go = (GameObject)GameObject.Instantiate(_prefab);
			go.SetActive(false);
			go.transform.parent = PoolSystem.Root;
			go.name = _prefab.name + "_stock";
		}

		if (go != null)
		{ 				
			_spawned.Add( go );
			go.SetActive(true);
			go.name = _prefab.name + "_clone";
			
			// The position is reset relative to the current parent, which is Root for stocked and
			// newly made objects.
			go.transform.localPosition = Vector3.zero;
		}

		return go;
	}
}
