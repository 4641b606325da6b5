/*
 * Adds a fading selection overlay to an object, tied to the popup that was current when the
 * highlight was armed. CheckPopup(true) stores the current popup's name. HighlightOn works only
 * when that name is set and the highlight is not disabled; it creates the overlay child from
 * m_selectionObject on first use and fades it in. HighlightOff fades the overlay out and destroys
 * it. A PopupDisplayedEvent turns the highlight off and clears the name once that popup is no
 * longer in the stack. Each fade stops any running coroutine first.
 */
using EVDENIX;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class HighlightObject : MonoBehaviour
{
	public Transform m_selectionObject;
    public List<Renderer> m_ignoredRenderers;

    private Transform _transform;
	private Transform _selectionObject;
    private Image _selectionImage;
	private bool _disabled;
	private string _popupName;

	#region Initialization

    void Start()
	{
		_transform = transform;

        // HandleEvent below receives PopupDisplayedEvent through this subscription.
        NotificationSystem.Subscribe(this, false);
    }

	public void HandleEvent(PopupDisplayedEvent p_event)
	{
		if (!string.IsNullOrEmpty(_popupName) && !PopupSystem.PopupInStack(_popupName))
		{
			_popupName = null;
			HighlightOff();
		}
	}

	public void SetDisabled(bool p_disabled)
	{
		_disabled = p_disabled;
	}

	#endregion

	public void HighlightOn()
	{
		if (_disabled)
		{
			return;
		}

		if (!string.IsNullOrEmpty(_popupName))
		{
			if (m_selectionObject != null)
			{
				if (_selectionObject == null)
				{
					_selectionObject = Instantiate(m_selectionObject);
					_selectionObject.SetParent(_transform);
					_selectionObject.localPosition = Vector3.zero;

					_selectionImage = _selectionObject.GetComponentInChildren<Image>();
					// The prefab must hold an Image among its children. It is enabled so the
					// fade-in can be seen.
					_selectionImage.enabled = true;
				}

                StopAllCoroutines();
                // Fades to white at 30% alpha over 0.1 seconds and keeps the image enabled.
                StartCoroutine(FadeImageColorTo(_selectionImage, new Color(1f, 1f, 1f, 0.3f), 0.1f, true, false));
			}
		}
	}

	public void HighlightOff()
	{
		if (_selectionImage != null)
		{
			StopAllCoroutines();
		    // Fades to transparent over 0.1 seconds, then disables the image and destroys the
		    // overlay, so the next HighlightOn creates a new one.
		    StartCoroutine(FadeImageColorTo(_selectionImage, new Color(0f, 0f, 0f, 0f), 0.1f, false, true));
		}
	}

	#region Tweener methods

	void OnDestroy()
	{
		StopAllCoroutines();
	}
	#endregion

	/// <summary>
	/// Checks the popup.
	/// </summary>
	/// <param name="p_enabled">If set to <c>true</c> p_enabled.</param>
	public void CheckPopup(bool p_enabled)
	{
		// Enable the highlight only on popupShowAndHide
		if (p_enabled && PopupSystem.CurrentPopup != null)
		{
			Popup popup = PopupSystem.CurrentPopup.GetComponent<Popup>();
			if(popup != null)
			{
				_popupName = popup.m_name;
			}
		}
	}

    /// <summary>
    /// t grows by frame time divided by p_time. With p_time 0.1 at 60 frames per second, it reaches
    /// 1 after about six frames. After the loop the target color is set exactly.
    /// </summary>
    IEnumerator FadeImageColorTo(Image p_image, Color p_color, float p_time, bool p_enabled, bool p_destroy)
    {
        var currentColor = p_image.color;
        var t = 0.0f;

        while (t < 1)
        {
            p_image.color = Color.Lerp(currentColor, p_color, t);
            yield return new WaitForEndOfFrame();

            t += Time.deltaTime / p_time;
        }

        p_image.color = p_color;
        p_image.enabled = p_enabled;
        if (p_destroy && _selectionObject != null)
        {
            Destroy(_selectionObject.gameObject);
            _selectionObject = null;
        }
    }
}
