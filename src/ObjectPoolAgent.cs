using UnityEngine;

/// <summary>
/// Put on a pooled prefab: once spawned and given its pool, it goes back to the pool after its
/// lifetime.
/// </summary>
public class ObjectPoolAgent : MonoBehaviour
{
	private ObjectPool<ObjectPoolAgent> _pool;
	private float _timeLeft;

	public void Init(ObjectPool<ObjectPoolAgent> p_pool, float p_lifetime)
	{
		_pool = p_pool;
		_timeLeft = p_lifetime;
	}

	private void Update()
	{
		if (_pool != null)
		{
			_timeLeft -= Time.deltaTime;
			if (_timeLeft <= 0f)
			{
				ObjectPool<ObjectPoolAgent> pool = _pool;
				_pool = null;
				pool.Despawn(this);
			}
		}
	}
}
