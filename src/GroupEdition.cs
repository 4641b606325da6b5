/*
 * Shows the order marker of a group's squad while the passive plan containing that squad is being
 * edited, and removes it otherwise. SetGroup refreshes at once, and after Start subscribes, each
 * OrderEditionEvent refreshes again.
 */
using UnityEngine;

public class GroupEdition : MonoBehaviour {
	public Group m_group;
	public GameObject m_orderPrefab;

	private GameObject _orderGameObject;

	public GameObject OrderGameObject {
		get {
			return _orderGameObject;
		}
	}

	//-------------------------
	// MonoBehaviour Methods
	//-------------------------

	void Start() {
		NotificationSystem.Subscribe (this, false);
	}

	//-------------------------
	// Notification Handler
	//-------------------------

	public void HandleEvent(OrderEditionEvent p_event) {
		UpdateDisplay ();
	}

	//-------------------------
	// Destroying
	//-------------------------

	void OnDestroy () {
		// The marker is instantiated without a parent, so it has to be destroyed here along with
		// the group.
		if (_orderGameObject != null) {
			GameObject.Destroy (_orderGameObject);
		}
	}

	//-------------------------
	// Methods
	//-------------------------

	public void SetGroup(Group p_group) {
		m_group = p_group;
		UpdateDisplay ();
	}

	void UpdateDisplay() {
		if (Session.State == UserState.EditingPassive && m_group != null && m_group.m_squad != null 
			&& Session.PlanEdited != null && Session.PlanEdited.m_squads.Contains (m_group.m_squad)) {
			if (m_orderPrefab != null) {
				// Created once and bound to the squad for both order editing and path display;
				// later refreshes only replace the banner.
				if (_orderGameObject == null) {
					_orderGameObject = (GameObject)Object.Instantiate (m_orderPrefab);

					_orderGameObject.GetComponent<OrderEdition> ().SetSquad (m_group.m_squad);

					_orderGameObject.GetComponent<OrderPathDisplay> ().SetSquad (m_group.m_squad);
				}
				// replace flag (should be elsewhere)
				if (m_group.m_squad.m_hero != null && m_group.m_squad.m_hero.m_heroBannerMesh != null) {
					// The hero's banner mesh replaces the mesh on the first MeshFilter found in
					// the marker.
					_orderGameObject.GetComponentInChildren<MeshFilter> ().mesh = m_group.m_squad.m_hero.m_heroBannerMesh;
				}
			}
		} else {
			if (_orderGameObject != null) {
				Destroy (_orderGameObject);
			}
		}
	}
}
