/*
 * Rescales the sphere collider on a unit's model once per second. It multiplies the original
 * radius by a factor that grows for small groups and, during active play, for a zoomed-out camera.
 */
using UnityEngine;

public class UnitAdaptativeCollider : MonoBehaviour
{
	static private int _groupThreshold = 4;
	static private float _minCameraZoomThreshold = 6f;
	static private float _maxCameraZoomThreshold = 20f;

	private SphereCollider _sphere;
	private float _base;

	private Unit _unit;

	public void Init(Unit p_unit, GameObject p_gameObject)
	{
		// Clearing earlier repeats lets Init run again after SwitchModel without stacking timers
		// on the old collider.
		CancelInvoke();
		_unit = p_unit;
		if(_unit != null)
		{
			_sphere = p_gameObject.transform.GetComponent<SphereCollider>();

			if(_sphere != null)
			{
				_base = _sphere.radius;

				if(Session.State == UserState.PlayingActive)
				{
					InvokeRepeating("AdaptColliderActive", 0f, 1);
				}
				else
				{
					InvokeRepeating("AdaptColliderGroup", 0f, 1);
				}
			}
		}
	}

	private void AdaptColliderActive()
	{
		if(_unit.m_group != null)
		{
			float cameraBonusCoef = (Session.Data.m_colliderUnitCoefCamera-1)*Mathf.Clamp01( (Camera.main.orthographicSize - _minCameraZoomThreshold) / (_maxCameraZoomThreshold - _minCameraZoomThreshold) );
			// Example with a group coefficient of 2: a lone unit gets 1+1 = 2x radius, three units
			// get 1+0.5 = 1.5x, and five or more get 1x. The larger of this and the camera bonus
			// applies.
			float groupSizeCoef = (Session.Data.m_colliderUnitCoefGroup-1)*(1 - Mathf.Clamp01((_unit.m_group.m_units.Count -1f) / _groupThreshold));
			_sphere.radius = _base * Mathf.Max(1f+cameraBonusCoef, 1f+ groupSizeCoef);	
		}
	}

	private void AdaptColliderGroup()
	{
		if(_unit.m_group != null)
		{
			float groupSizeCoef = (Session.Data.m_colliderUnitCoefGroup-1)*(1 - Mathf.Clamp01((_unit.m_group.m_units.Count -1f) / _groupThreshold));
			_sphere.radius = _base * (1f + groupSizeCoef);
		}
	}
}
