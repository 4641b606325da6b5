/*
 * Shows an info popup for the map area under the pointer, built from the setting registered under
 * this object's tag. Only one popup exists at a time, because the handle is static and shared by
 * every area. Start enables the interaction only while the user is editing passively and the
 * tutorial is done.
 */
using UnityEngine;
using EVDENIX.Unity;
using UnityEngine.UI;
public class MapArea : MonoBehaviour
{

	#region Variables

	public ElementInteraction m_interaction = null;

	private Transform _transform;
	private static GameObject _info;

	#endregion

	#region Unity methods


	void Start()
	{
		_transform = transform;

		// The interaction stays untouched when none is assigned. Otherwise it is switched off in
		// any other state or tutorial step.
		if (m_interaction != null)
			m_interaction.m_enabled = (Session.State == UserState.EditingPassive && Session.UserCurrent.TutoState == TutorialState.Done) ? true : false;
	}

	#endregion

	#region Other methods
	// clean un-existing popup
	public static void CleanPopup()
	{
		if (_info)
			Destroy(_info);
	}

	public void DisplayInfo()
	{
		if (_transform != null)
		{
			MapAreaSetting mapArea = null;
			// The lookup key is the GameObject tag, so an untagged area or an unknown tag finds no
			// setting and shows nothing.
			UnitMapArea.DicMapArea.TryGetValue(_transform.tag, out mapArea);
			if (mapArea != null)
			{
				GameObject display = Prefabs.MapAreaInfo;
				if (display != null)
				{
					// The height is forced to 0.5 before sampling. The popup only appears if a
					// NavMesh point lies within 0.5 of that spot.
					Vector3 p_position = Map.MapPositionFromInput(Input.mousePosition); 
					p_position.y = 0.5f;
					NavMeshHit hit;
					if (NavMesh.SamplePosition(p_position, out hit, 0.5f, NavMesh.AllAreas))
					{
						// Destroy any popup left by another area first, so the static handle
						// always points at the latest one.
						if (_info != null)
							Destroy(_info);
						_info = Instantiate(display);
						_info.transform.position = p_position;
						MapAreaDisplay areaDisplay = _info.GetComponent<MapAreaDisplay>();
						if (areaDisplay != null)
							areaDisplay.Init(mapArea);
					}
				}
			}
		}
	}
	#endregion
}
