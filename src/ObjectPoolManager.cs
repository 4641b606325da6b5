using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named pools shared by all their users: asking again for a name gives the pool already made.
/// </summary>
public static class ObjectPoolManager
{
	private static Dictionary<string, object> _pools = new Dictionary<string, object>();

	public static ObjectPool<T> CreatePool<T>(string p_name, ObjectPoolConfig p_config) where T : Component
	{
		object existing;
		if (_pools.TryGetValue(p_name, out existing) && existing is ObjectPool<T>)
		{
			return (ObjectPool<T>)existing;
		}

		ObjectPool<T> pool = new ObjectPool<T>(p_name, p_config);
		_pools[p_name] = pool;
		return pool;
	}

	/// <summary>
	/// Destroys and forgets every pool of T.
	/// </summary>
	public static void Clear<T>() where T : Component
	{
		List<string> names = new List<string>();
		foreach (KeyValuePair<string, object> pair in _pools)
		{
			ObjectPool<T> pool = pair.Value as ObjectPool<T>;
			if (pool != null)
			{
				pool.Clear();
				names.Add(pair.Key);
			}
		}

		for (int i = 0; i < names.Count; i++)
		{
			_pools.Remove(names[i]);
		}
	}
}
