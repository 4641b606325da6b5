/*
 * Runs the world map's popups, panning and zoom through a single instance set in Awake, which the
 * static methods use directly. Each Open method plays a sound, closes any previous popup,
 * instantiates a prefab, configures its component and calls SetPopupPosition. SetPopupPosition
 * places the popup and starts a pan through AnimatePosition. Zoom sets a target scale from the
 * wheel or a pinch and stores the map point under the cursor. Update then eases the scale toward
 * that target while keeping that point in place, and otherwise eases a pending pan. Scaling takes
 * priority over panning each frame.
 */
using UnityEngine;
using System;
using GAE;
using EVDENIX.Unity;
using UnityEngine.UI;

public class WorldMapPopup: MonoBehaviour {
	private static WorldMapPopup _instance;
	
	public RectTransform m_map;
	public Canvas m_canvas;
	public GameObject m_confirmBattle;
	public GameObject m_confirmOpenOutpost;
	public GameObject m_shieldInfo;
	public GameObject m_leagueEntryDetails;

	public RectTransform m_refillContainer;
	public Transform m_popupRoot;

	private GameObject _popup;
	private IBattle _battle;
	
	/// <summary>
	/// The flag marks that a pan toward _transitionPosition is pending. _overrideMove is stored by
	/// AnimatePosition.
	/// </summary>
	private bool _transition;
	private bool _overrideMove;
	private Vector2 _transitionPosition;
	
	/// <summary>
	/// This is the target scale that Update eases toward, kept between 0.4 and 1.0 by Zoom.
	/// </summary>
	private float _scaleCurrent;
	private Vector3 _mouseScreenPos;
	/// <summary>
	/// Finger distance from the previous frame; 0 means no baseline, so the first pinch frame
	/// changes nothing.
	/// </summary>
	private float _prevTouchDeltaMag;

	private ScrollRect _scroll;
	private Vector2 _posOrigin;

	private Vector2 _offset;

	private void Awake() {
		_instance = this;

		_popup = null;
		_battle = null;

		_scroll = GetComponent<ScrollRect>();
		
		// Starting from the map's own scale means Update has nothing to animate on the first
		// frame.
		_scaleCurrent = _instance.m_map.localScale.x;

		if (m_refillContainer != null) {
			var l_refillPrefab = Resources.Load<GameObject>("UIRefill");
			if (l_refillPrefab != null) {
				var l_refill = Instantiate(l_refillPrefab);
				RectTransform l_rect = l_refill.GetComponent<RectTransform>();
				// The refill widget is pinned to the container's bottom-right corner, with
				// matching pivot and zero offset.
				l_rect.anchorMax = new Vector2(1,0);
				l_rect.anchorMin = new Vector2(1,0);
				l_rect.pivot = new Vector2(1,0);
				l_rect.SetParent(m_refillContainer, false);
				l_rect.localScale = Vector3.one;
				l_rect.anchoredPosition = new Vector2(0,0); 
			}
		}
	}

	public void CloseAll() {
		ClosePoiPopup();
		StopTransition();
	}

	public static void ClosePoiPopup() {
		if (_instance._popup != null) {
			Destroy(_instance._popup);
		}
		// Clearing _battle here makes BattleToConfirm null after any close, and the Open methods
		// other than OpenConfirmBattle leave it null.
		_instance._popup = null;
		_instance._battle = null;
	}

	public static IBattle BattleToConfirm { get { return _instance != null ? _instance._battle : null; } }
	
	public static void OpenConfirmOutpost(Transform p_transform,  Outpost p_outpost, int p_offset) {
		
		AudioGlobalEmitter.PostEvent("UI_Generic_Light");
		ClosePoiPopup();
		_instance._popup = Instantiate(_instance.m_confirmOpenOutpost);
		_instance._battle = null;

		ConfirmOpenOutpost l_outpostPopup = _instance._popup.GetComponent<ConfirmOpenOutpost>();
		if (l_outpostPopup != null) {
			l_outpostPopup.SetOutpost(p_outpost);
		}

		_instance.SetPopupPosition(p_transform, p_offset);
	}

	public static void OpenConfirmBattle(Transform p_transform, string p_id, IBattle p_battle, int p_offset) {
		AudioGlobalEmitter.PostEvent("UI_Generic_Light");
		ClosePoiPopup();
		_instance._popup = Instantiate(_instance.m_confirmBattle);
		_instance._battle = p_battle;

		ConfirmBattle l_battlePopup = _instance._popup.GetComponent<ConfirmBattle>();
		if (l_battlePopup != null) {
			l_battlePopup.SetBattle(p_id, p_battle);
		}

		ConfirmBattleDisplay l_battleDisplay = _instance._popup.GetComponent<ConfirmBattleDisplay>();
		if (l_battleDisplay != null) {
			l_battleDisplay.SetBattle(p_battle);
		}

		_instance.SetPopupPosition(p_transform, p_offset);
	}
	
	public static void OpenShieldInfo(Transform p_transform, int p_offset, Outpost p_outpost) {
		AudioGlobalEmitter.PostEvent("UI_Generic_Light");
		ClosePoiPopup();
		_instance._popup = Instantiate(_instance.m_shieldInfo);
		OutpostShieldDisplay l_shieldDisplay = _instance._popup.GetComponent<OutpostShieldDisplay>();
		
		if (l_shieldDisplay != null) {
			l_shieldDisplay.SetOutpost(p_outpost);
		}
		_instance.SetPopupPosition(p_transform, p_offset);
	}

	public static void OpenPlayerInfo(Transform p_transform, int p_offset, LeagueEntry p_leagueEntry) {
		AudioGlobalEmitter.PostEvent("UI_Generic_Light");
		ClosePoiPopup();
		_instance._popup = Instantiate(_instance.m_leagueEntryDetails);
		PlayerDetailsDisplay l_detailsDisplay = _instance._popup.GetComponent<PlayerDetailsDisplay>();
		
		if (l_detailsDisplay != null) {
			l_detailsDisplay.SetPlayer(p_leagueEntry);
		}
		_instance.SetPopupPosition(p_transform, p_offset);
	}

	private void SetPopupPosition(Transform p_transform, int p_offset) {
		// The cast requires the parent of p_transform to be a RectTransform.
		RectTransform p_transformRect = (RectTransform)p_transform.parent;
		
		// The pan target is the parent's anchored position negated with 200 subtracted from y;
		// AnimatePosition then scales it.
		Vector2 l_destination = new Vector2(-p_transformRect.anchoredPosition.x, -p_transformRect.anchoredPosition.y - Mathf.Abs(200.0f));
		AnimatePosition(l_destination, false);

		// The popup is created at the scene root, where position equals local position, and
		// SetParent with false keeps it. Under m_popupRoot it therefore sits at the parent's
		// anchored position, raised by p_offset.
		_popup.transform.position = new Vector2(p_transformRect.anchoredPosition.x, p_transformRect.anchoredPosition.y + p_offset);

		_popup.transform.SetParent(m_popupRoot,false);
	}

	public static void AnimatePosition(Vector2 p_dest, bool p_overrideMove) {
		if (_instance != null) {
			RectTransform l_mapRect = _instance.m_map;
			_instance._transition = true;
			_instance._overrideMove = p_overrideMove;
			var l_canvasRectTransform = _instance.m_canvas.transform as RectTransform;

			// Example: map width 2000 at scale 0.5 on an 800-wide canvas gives a limit of (1000 -
			// 800) / 2 = 100, so a target x of -300 scales to -150 and clamps to -100. Y is scaled
			// but not clamped.
			int l_xBorderLimit = (int)((l_mapRect.rect.width * l_mapRect.localScale.x - l_canvasRectTransform.rect.width) / 2.0f);
			int l_destX = (int)(Mathf.Clamp((p_dest.x * l_mapRect.localScale.x), -l_xBorderLimit, l_xBorderLimit));
			int l_destY = (int)(p_dest.y * l_mapRect.localScale.y);

			_instance._transitionPosition = new Vector2(l_destX, l_destY);
		}
	}

	private void Zoom() {
		if (!PopupSystem.DisplayingPopup) {
			float l_deltaMouse = 0f;
			// Example: on a 900-pixel screen the factor is 0.001, so one wheel notch (300) changes
			// the scale by 0.3.
			float l_deltaResizing = (float)Screen.height/900000f;

			_mouseScreenPos = Input.mousePosition;

			if (Input.touchCount == 2) {
				Touch l_touchZero = Input.GetTouch(0);
				Touch l_touchOne = Input.GetTouch(1);
				
				float l_touchDeltaMag = (l_touchZero.position - l_touchOne.position).magnitude;

				if (_prevTouchDeltaMag > 0) {
					// Fingers moving apart make this negative, which raises the scale; 100 extra
					// pixels of spread at height 900 add 0.1.
					l_deltaMouse = _prevTouchDeltaMag - l_touchDeltaMag;
				}

				_mouseScreenPos = Vector2.Lerp(l_touchZero.position, l_touchOne.position, 0.5f);
				_prevTouchDeltaMag = l_touchDeltaMag;
			} else {
				_prevTouchDeltaMag = 0f;
			}

			// Wheel input replaces any pinch delta; scrolling up gives -300 and so zooms in.
			if (Input.GetAxis("Mouse ScrollWheel") > 0f ) {
				l_deltaMouse = -300;
			} else if (Input.GetAxis("Mouse ScrollWheel") < 0f ) {
				l_deltaMouse = 300;
			}
		
			if (l_deltaMouse != 0f) {
				_scaleCurrent = _scaleCurrent - (l_deltaMouse * l_deltaResizing);
				_scaleCurrent = Mathf.Clamp(_scaleCurrent, 0.4f, 1.0f);
			}

			_posOrigin = Vector2.zero;
			// The map-local point under the cursor or pinch center is kept for Update to keep
			// fixed while scaling.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_instance.m_map, _mouseScreenPos, m_canvas.worldCamera, out _posOrigin);
		}
	}
	
	/// <summary>
	/// A user drag cancels any automatic pan; only a two-finger drag zooms.
	/// </summary>
	public void OnDrag() {
		StopTransition();
		if (Input.touchCount == 2) {
			Zoom();
		}
	}

	public void OnPointerDown() {
		_prevTouchDeltaMag = 0f;
		// The ScrollRect is turned off during a two-finger touch, so a pinch does not also scroll
		// the map.
		_scroll.vertical = Input.touchCount < 2;
		_scroll.horizontal = Input.touchCount < 2;
	}

	public void OnPointerUp() {
		_prevTouchDeltaMag = 0f;
		_scroll.vertical = Input.touchCount < 2;
		_scroll.horizontal = Input.touchCount < 2;
	}
	
	private void Update() {
		if (Math.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0 ) {
			Zoom();
		}
		if (Math.Abs(_instance.m_map.localScale.x - _scaleCurrent) > 0.001f) {
			// Each frame covers deltaTime × 20 of the remaining gap (about a third at 60 fps) and
			// snaps once within 0.001.
			_instance.m_map.localScale = Vector3.Lerp(_instance.m_map.localScale, new Vector3(_scaleCurrent, _scaleCurrent, _scaleCurrent), Time.deltaTime * 20);
			
			if (Math.Abs(_instance.m_map.localScale.x - _scaleCurrent) <= 0.001f) {
				_instance.m_map.localScale = new Vector3(_scaleCurrent, _scaleCurrent, _scaleCurrent);
			}
			
			// The map is first repositioned from the stored point, then again from the local point
			// now under _mouseScreenPos, both multiplied by the current scale.
			Vector2 l_offsetToCenterPosition = new Vector2(_posOrigin.x * _instance.m_map.localScale.x, _posOrigin.y * _instance.m_map.localScale.y);
			_instance.m_map.anchoredPosition = l_offsetToCenterPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_instance.m_map, _mouseScreenPos, m_canvas.worldCamera, out l_offsetToCenterPosition);
			_instance.m_map.anchoredPosition =  new Vector2(l_offsetToCenterPosition.x * _instance.m_map.localScale.x, l_offsetToCenterPosition.y * _instance.m_map.localScale.x);
		} else if (_transition) {
			// Pans cover deltaTime × 5 of the remaining distance per frame and end within 0.1
			// units of the target.
			_instance.m_map.anchoredPosition = Vector2.Lerp(_instance.m_map.anchoredPosition, _transitionPosition, Time.deltaTime * 5);
			if (Vector2.Distance(_instance.m_map.anchoredPosition, _transitionPosition) <= 0.1f) {
				_transition = false;
			}
		}
	}

	public void StopTransition() {
		_transition = false;
	}
}
