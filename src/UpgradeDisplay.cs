/*
 * Shows a building at an integer level, either by loading a prefab named from a prefix and the
 * level or by toggling child CampNode objects whose level range covers it. SetLevel stores a
 * target level. Unanimated changes apply at once. Animated ones spawn an effect and wait for a
 * "CampDisplayUpdate" notification, which Upgrade answers by applying the pending level and firing
 * m_onUpgrade.
 */
using UnityEngine;
using System;
using System.Collections;

using EVDENIX.Unity;
using UnityEngine.Events;

public class UpgradeDisplay : MonoBehaviour {
	[Range(0, 20)]
	public int m_level;
	public bool m_modeInstantiate;
	public string m_prefix;
	private GameObject _model;
	private int _upgradingToLevel;

	private Transform _transform;
	public UnityEvent m_onDisplayChange;
	public UnityEvent m_onUpgrade;
	public Transform m_UpgradeFXObject;

	private bool _upgrading;

	private Batcher batcher;
	private void Awake() {
		// Starting at -1 means the first change to any level from 0 to 20 differs and redraws.
		m_level = -1;
		_transform = transform;
		
		NotificationCenter.AddObserver( "CampDisplayUpdate", Upgrade );

		this.batcher = GetComponentInChildren<Batcher>();
	}
	public void OnDestroy() {
		NotificationCenter.RemoveObserver( "CampDisplayUpdate", Upgrade );
		StopAllCoroutines();
	}
	public void Upgrade( Notification p_notification=null ) {
		// The notification acts only while an animated SetLevel is pending. Clearing the flag
		// first makes repeat notifications do nothing.
		if( _upgrading ) {
			_upgrading = false;

			ChangeLevel();

			if( m_onUpgrade != null ) {
				m_onUpgrade.Invoke();
			}
		}
	}
	private void ChangeLevel() {
		// A request for the current level skips the redraw and both events.
		if( m_level != _upgradingToLevel ) {
			m_level = _upgradingToLevel;
			
			UpdateDisplay();

			if( m_onDisplayChange != null ) {
				StartCoroutine( InvokeDisplayChange() );
			}
		}
	}
	IEnumerator InvokeDisplayChange() {
		yield return new WaitForEndOfFrame();

		m_onDisplayChange.Invoke();
	}
	public void SetLevel( int p_newLevel, bool p_animated ) {
		_upgradingToLevel = p_newLevel;
		if( p_animated == true && m_UpgradeFXObject != null ) {
			if (OpenWorldmap.ShouldDisplayWorldMap == false && OpenWorldmap.WorldmapDisplayed == false)
				AudioGlobalEmitter.PostEvent("Action_BuildUp", this.gameObject);

			_upgrading = true;
			
			Transform fxObject = (Transform)Instantiate( m_UpgradeFXObject );
			fxObject.parent = _transform;
			fxObject.localPosition = Vector3.zero;
			
		} else {
			ChangeLevel();
		}
	}
	IEnumerator Batch() {
		yield return new WaitForSeconds(5);
		if(batcher != null){
		batcher.Batch();
		}
	}
	public void UpdateDisplay() {
		if( _transform == null ) {
			_transform = transform;
		}
		if( m_modeInstantiate ) {
			if( _model != null ) {
				Destroy( _model );
			}
			// For example, prefix "tent" and level 3 load the Resources path "tent_3". If that
			// prefab is missing, the old model is already destroyed and nothing is shown.
			GameObject modelPrefab = Resources.Load( m_prefix + "_" + m_level ) as GameObject;
			if( modelPrefab != null ) {
				_model = (GameObject)Instantiate( modelPrefab );
				_model.transform.parent = transform;
				_model.transform.localPosition = Vector3.zero;
			}
		} else {
			for( int i=0; i<_transform.childCount; i++ ) {
				Transform child = _transform.GetChild( i );
				CampNode campNode = child.GetComponent<CampNode>();
				if( campNode != null ) {
					// With m_levelAppear 2 and m_levelLast -1 a node shows from level 2 upward.
					// With m_levelLast 4 it shows only at levels 2 to 4.
					campNode.gameObject.SetActive( ( m_level >= campNode.m_levelAppear && ( m_level <= campNode.m_levelLast || campNode.m_levelLast == -1 ) ) );
				}
			}
		}
	}
}
