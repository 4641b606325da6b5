/*
 * Drives the on-map visuals of one group. It follows the group's centroid each frame, shows or
 * hides the target-range ring and the AI-range sprite, and keeps a keyed set of extra selection
 * objects instantiated under m_rootAdditions.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroupSelection : MonoBehaviour
{
	// Start aesthetic part
	[HideInInspector]
	public Group m_group;

	public Transform m_root;
	public Transform m_aiSprite;
	
	public Transform m_targetRoot;
	public MeshRenderer m_targetRenderer;
	public FadeMaterialValue m_targetFadeMaterialValue;


	public GameObject m_interactionDisabled;
	public GameObject m_interactionDisabledText;

	public Transform m_rootAdditions;
	Dictionary<string, GameObject> _selectionAdditions = new Dictionary<string, GameObject>();
	List<string> _selectionKeys = new List<string>();
	// End aesthetic part

	void Start()
	{
		if (m_aiSprite != null)
		{
			// The AI-range sprite is scaled uniformly to the configured AI range, and the target
			// ring starts hidden.
			m_aiSprite.localScale = new Vector3(Session.Data.m_aiRange,Session.Data.m_aiRange, Session.Data.m_aiRange);
		}

		EnableTarget(false, 0, Color.white);
	}

	public void EnableTarget(bool p_enable, float p_range, Color p_color)
	{
		if (m_targetRenderer != null)
		{
			// Reading .material gives this renderer its own material instance, so the colour
			// change does not reach other renderers.
			m_targetRenderer.material.SetColor("_OuterColor", p_color);
		}

		if (m_targetRoot != null)
		{
			m_targetRoot.gameObject.SetActive(p_enable);
			// The ring is scaled by p_range even when it is being hidden.
			m_targetRoot.localScale = new Vector3(p_range, p_range, p_range);
		}
	}

	public void TriggerTargetRangeCharge(float p_value, float p_duration)
	{
		if (m_targetRenderer != null && m_targetFadeMaterialValue != null)
		{
			m_targetFadeMaterialValue.FadeValue(p_value, p_duration);
		}
	}

	public void DisplayMeleeLock()
	{
		Instantiate(m_interactionDisabledText, m_group.m_move.Centroid, Quaternion.identity);
		m_interactionDisabled.SetActive(true);
	}

	public void DisplayAIRange(bool p_enable, Vector3 p_pos)
	{
		if (m_aiSprite != null)
		{
			// Shown only after the tutorial, in passive editing, for player groups, and when
			// requested.
			m_aiSprite.gameObject.SetActive(Session.UserCurrent.TutoState == TutorialState.Done && Session.State == UserState.EditingPassive && m_group.m_team == TeamPlayer.Player && p_enable);
		}
	}

	public void Update()
	{
		// A zero centroid is treated as not yet known, so the root stays where it is.
		if (m_group != null && m_group.m_move != null && m_group.m_move.Centroid != Vector3.zero)
		{
			m_root.position = m_group.m_move.Centroid;
		}
	}


	// ----- Additions
	public void AddSelection(GameObject p_prefab, string p_key)
	{
		// If the key already exists or there is no addition root, nothing changes; each key holds
		// at most one object.
		if (!_selectionAdditions.ContainsKey(p_key) && m_rootAdditions != null)
		{
			GameObject go = GameObject.Instantiate(p_prefab);
			if (go != null)
			{
				go.transform.SetParent(m_rootAdditions,false);
				_selectionAdditions.Add(p_key, go);
				_selectionKeys.Add(p_key);
			}
		}
	}

	public void RemoveSelection(string p_key)
	{
		if (_selectionAdditions.ContainsKey(p_key))
		{
			Destroy(_selectionAdditions[p_key]);
			_selectionAdditions.Remove(p_key);
			_selectionKeys.Remove(p_key);
		}
	}

	public void RemoveAllSelections()
	{
        // _selectionKeys mirrors the dictionary keys so they can be walked by index before both
        // collections are cleared.
        for (int i = 0; i < _selectionKeys.Count; i++)
		{
			string key = _selectionKeys[i];
			Destroy(_selectionAdditions[key]);
		}
		_selectionAdditions.Clear();
		_selectionKeys.Clear();
	}
}
