using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Crystal generator.
/// It is a sort of building surrounded by some cristals. Those cristals are animated to appear gradually.
/// Each crystal can have different settings of displacement, rotation and delay.
/// Example of cristal generation in the scene "scene battle tuto 1 2".
/// </summary>
public class CristalGenerator : MonoBehaviour
{
	// Prefab used to generate crystals.
	public ObjectPoolAgent m_prefab;

	// Transform of the building.
	private Transform _transform;

	// Pool resources reference.
	private GameObject _crystalPoolGO = null;
	private Transform _crystalPoolTransform = null;
	private ObjectPool<ObjectPoolAgent> _crystalPool = null;

	// List of the different crystal parameters of the building.
	public List<CristalParameters> _crystalsParams = new List<CristalParameters>();

	// Use this for initialization
	void Start() 
	{
        // One shared pool named "icetrail_crystals" serves every crystal slot; it preallocates 5
        // instances and grows on demand, so a spawn is not expected to fail, though the null check
        // below still guards it.
        _crystalPool = ObjectPoolManager.CreatePool<ObjectPoolAgent>("icetrail_crystals", new ObjectPoolConfig { m_prefab = m_prefab, m_allocateMoreInstancesIfNeeded = true, m_instancesToPreallocate = 5 });

		_transform = transform;

		// Spawned crystals are parented to this separate root rather than to the building, so they
		// keep their world placement when the building moves or rotates.
		_crystalPoolGO = new GameObject("~CristalEffectPool");
		_crystalPoolTransform = _crystalPoolGO.transform;

		// Child parameter sets are appended to any already listed in the inspector; a set listed
		// in both places ticks twice as often.
		_crystalsParams.AddRange(_transform.GetComponentsInChildren<CristalParameters>());
	}

	// Update is called once per frame
	void Update() 
	{
		// Each parameter set runs its own timer; with m_delay at zero or less a crystal spawns on
		// every frame.
		for (int i = 0; i < _crystalsParams.Count; i++)
		{
			CristalParameters CristalParams = _crystalsParams[i];

			// If we need to wait before next, we continue.
			if (CristalParams.m_currentTime < CristalParams.m_delay)
			{
				CristalParams.m_currentTime += Time.deltaTime;
			}
			else
			{
				// Generating the different values (between our min-max values)
				Vector3 pos = new Vector3(Random.Range(CristalParams.m_positionOffsetMin.x, CristalParams.m_positionOffsetMax.x),
										  Random.Range(CristalParams.m_positionOffsetMin.y, CristalParams.m_positionOffsetMax.y),
										  Random.Range(CristalParams.m_positionOffsetMin.z, CristalParams.m_positionOffsetMax.z));
				float rotX = Random.Range(CristalParams.m_rotationOffsetMin, CristalParams.m_rotationOffsetMax);
				// The yaw jitter uses half the configured range: with min -20 and max 20 the pitch
				// falls in -20..20 but the yaw in -10..10.
				float rotY = Random.Range(CristalParams.m_rotationOffsetMin, CristalParams.m_rotationOffsetMax) / 2;
				float scale = Random.Range(CristalParams.m_scaleOffsetMin, CristalParams.m_scaleOffsetMax);

				
				
				Transform newCrystal = null;

				ObjectPoolAgent objAgent = _crystalPool.Spawn();

				if (objAgent != null)
				{
					newCrystal = objAgent.transform;
					// The agent is handed its pool and lifetime so it can return itself after
					// m_delayBeforeRemove seconds.
					objAgent.Init(_crystalPool, CristalParams.m_delayBeforeRemove);
				}
				
				if (newCrystal != null)
				{
					// Displacement and rotation
					newCrystal.parent = null;
					newCrystal.rotation = Quaternion.identity;
					newCrystal.position = CristalParams.m_transform.position + pos;
					newCrystal.parent = _crystalPoolTransform;
					// The building's yaw is added so the crystals follow its facing.
					newCrystal.Rotate(new Vector3(rotX, _transform.rotation.eulerAngles.y + rotY, 0));

					// Scale
					newCrystal.localScale = new Vector3(scale, scale, scale);
				}

				// Reset effect time
				CristalParams.m_currentTime = 0;

			}


		}
	}
}
