/*
 * Returns its object to PoolSystem after a delay. Inactive objects are not scheduled, and
 * destroying the object cancels a pending despawn.
 */
using System.Collections;
using UnityEngine;

public class FXAutoDestroy : MonoBehaviour
{
	public void ScheduleDestroy(float p_delay)
	{
		if(gameObject.activeInHierarchy)
			StartCoroutine(Despawn(p_delay));
	}

	private IEnumerator Despawn(float p_delay)
	{
		yield return new WaitForSeconds (p_delay);
		PoolSystem.Despawn(gameObject);
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}
}
