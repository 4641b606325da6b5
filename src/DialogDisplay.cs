/*
 * Shows one dialog bubble at a time on a left or right side. SetDialog hides the previous bubble
 * when the side or portrait changes, blocks skipping, and starts a coroutine that after a delay
 * plays a sound, shows the new side, and fills in portrait and localized text. Skip fires the
 * stored event on the sequence agent only once the bubble has been visible long enough; Hide
 * closes the bubble and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using EVDENIX.Unity;

public class DialogDisplay : MonoBehaviour
{
	/// <summary>
	/// Static, so the skip timer is shared across every dialog display.
	/// </summary>
	private static double _timestampVisible;

	public GameObject m_rootLeft;

	public GameObject m_rootRight;

	public Animator m_animatorLeft;

	public Animator m_animatorRight;

	public Image m_imageLeft;

	public Image m_imageRight;

	public Text m_textLeft;

	public Text m_textRight;

	private DialogType _type;

	private SequenceAgent _sequenceAgent;

	private string _eventName;

	private bool _init;

	private List<UnitData> _speakers = new List<UnitData>();

	private static float _timeBeforeSkip = 0.8f;

	public void SetDialog(SequenceAgent p_agent, DialogType p_type, string p_textKey, UnitData p_speaker, string p_eventNameOnSkip, Dictionary<string, string> p_replaceDic = null, float p_delay = 0f)
	{
		_sequenceAgent = p_agent;
		_eventName = p_eventNameOnSkip;
		Image image = m_imageLeft;
		Text text = m_textLeft;
		if (p_type == DialogType.Right)
		{
			image = m_imageRight;
			text = m_textRight;
		}
		// MaxValue blocks Skip during the delay until ShowCurrent stamps the real time.
		_timestampVisible = double.MaxValue;
		// _type still holds the previous side here, so a side change or a new portrait for the
		// same side hides the bubble currently shown.
		if (_type != p_type || (p_speaker != null && p_speaker.m_imageFull != null && image.sprite != p_speaker.m_imageFull))
		{
			HideCurrent();
		}
		StartCoroutine(Display(image, p_type, p_speaker, text, p_textKey, p_replaceDic, p_delay));
	}

	private IEnumerator Display(Image image, DialogType p_type, UnitData p_speaker, Text text, string p_textKey, Dictionary<string, string> p_replaceDic, float p_delay)
	{
		yield return new WaitForSeconds(p_delay);
		// Each speaker's own sound plays once per display object; after that, or with no speaker
		// sound, the generic bubble sound plays only when the side changes.
		if (p_speaker != null && !_speakers.Contains(p_speaker) && !string.IsNullOrEmpty(p_speaker.m_soundDialog))
		{
			AudioGlobalEmitter.PostEvent(p_speaker.m_soundDialog);
			_speakers.Add(p_speaker);
		}
		else if (_type != p_type)
		{
			AudioGlobalEmitter.PostEvent("UI_DialogBubble");
		}
		_type = p_type;
		ShowCurrent();
		if (p_speaker != null)
		{
			ModifyImage(image, p_speaker.m_imageFull);
		}
		ModifyText(text, p_textKey, p_replaceDic);
	}

	private void HideCurrent()
	{
		if (_type == DialogType.Left)
		{
			m_animatorLeft.SetBool("IsVisible", false);
		}
		else
		{
			m_animatorRight.SetBool("IsVisible", false);
		}
	}

	private void ShowCurrent()
	{
		_timestampVisible = EVDENIX.Unity.Utils.TimestampDouble(false);
		if (_type == DialogType.Left)
		{
			m_animatorLeft.SetBool("IsVisible", true);
		}
		else
		{
			m_animatorRight.SetBool("IsVisible", true);
		}
	}

	private void ModifyImage(Image p_image, Sprite p_sprite)
	{
		if (p_image != null && p_sprite != null && p_image.sprite != p_sprite)
		{
			p_image.sprite = p_sprite;
		}
	}

	private void ModifyText(Text p_text, string p_textKey, Dictionary<string, string> p_replaceDic = null)
	{
		if (p_text != null && !string.IsNullOrEmpty(p_textKey))
		{
			p_text.text = EVDENIX.Unity.LanguageManager.GetStringForKey(p_textKey);
			if (p_replaceDic != null)
			{
				foreach (KeyValuePair<string, string> item in p_replaceDic)
				{
					// Replacements run in the dictionary's enumeration order, each on the result
					// of the previous one.
					p_text.text = p_text.text.Replace(item.Key, item.Value);
				}
			}
			// The player name placeholder is replaced last and only when the current user has a
			// nickname.
			if (!string.IsNullOrEmpty(Session.UserCurrent.NickName))
			{
				p_text.text = p_text.text.Replace("[PLAYER NAME]", Session.UserCurrent.NickName);
			}
		}
	}

	public void Skip()
	{
		// Skip needs 0.8 since ShowCurrent; e.g. shown at 100.0, a call at 100.5 is ignored and
		// one at 100.9 fires the event after a 0.05 second wait.
		if (EVDENIX.Unity.Utils.TimestampDouble(false) - _timestampVisible >= (double)_timeBeforeSkip)
		{
			StartCoroutine(SkipInternal());
		}
	}

	private IEnumerator SkipInternal()
	{
		yield return new WaitForSeconds(0.05f);
		if (_sequenceAgent != null && _eventName != null)
		{
			_sequenceAgent.TriggerEvent(_eventName);
		}
	}

	public void Hide(float p_delay = 0f)
	{
		HideCurrent();
		Object.DestroyObject(base.gameObject, p_delay);
	}
}
