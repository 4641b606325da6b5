using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Popup system.
/// </summary>
public static class PopupSystem
{
	private const string _onPopupFocusMessage = "OnPopupFocus";
	private const string _onPopupLoseFocusMessage = "OnPopupLoseFocus";
	private const string _onPopupCloseMessage = "OnPopupClose";

	/// <summary>
	/// The three lists run in parallel: the popup stack, the blur mode for each entry, and the
	/// popups that get deactivated instead of destroyed.
	/// </summary>
	static List<GameObject> _popupStack = new List<GameObject>();
	static List<BlurMode> _popupBlurStack = new List<BlurMode>();
	static List<GameObject> _popupAddedStack = new List<GameObject>();

    public static bool DisplayingPopup
    {
        get
        {
				// Destroyed popups are pruned before the count is taken.
				CleanStack ();
            	return _popupStack.Count > 0;
        }
    }

	public static GameObject CurrentPopup
	{
		get
		{
			GameObject current = null;
			if (DisplayingPopup)
			{
				current = _popupStack[_popupStack.Count - 1];
			}
			return current;
		}
	}

	/// <summary>
	/// Determines if the popup is in the stack.
	/// </summary>
	/// <returns><c>true</c> if this instance is in popup stack the specified p_name; otherwise, <c>false</c>.</returns>
	/// <param name="p_name">P_name.</param>
    public static bool PopupInStack(string p_name)
    {
		return Popup(p_name) != null;
    }

	public static GameObject Popup(string p_name)
	{
		CleanStack();

		// Searches the whole stack, not only the top popup.
		return _popupStack.Find((GameObject g) =>
		{
			var popup = g.GetComponent<Popup>();
			return popup != null && popup.m_name == p_name;
		});
	}

	/// <summary>
	/// Determines if the popup is displayed.
	/// </summary>
	/// <returns><c>true</c> if this instance is popup displayed the specified p_name; otherwise, <c>false</c>.</returns>
	/// <param name="p_name">P_name.</param>
	public static bool PopupDisplayed(string p_name)
	{
		bool result = false;
		CleanStack();
		
		if (_popupStack != null && _popupStack.Count > 0)
		{
			var popup = _popupStack[_popupStack.Count - 1].GetComponent<Popup>();

            if (popup != null)
            {
			    result = popup.m_name == p_name;
            }
		}
		
		return result;
	}

    /// <summary>
    /// Creates the and show popup.
    /// </summary>
    /// <returns>The and show popup.</returns>
    /// <param name="p_prefab">P_prefab.</param>
    /// <param name="p_blur">P_blur.</param>
    public static GameObject CreateAndShowPopup(GameObject p_prefab, BlurMode p_blur = BlurMode.Normal)
    {
        GameObject go = MonoBehaviour.Instantiate(p_prefab);
        ShowPopup(go, p_blur);
        return go;
    }

	/// <summary>
	/// Shows the popup.
	/// </summary>
	/// <param name="p_gameObject">P_game object.</param>
	/// <param name="p_blur">P_blur.</param>
	/// <param name="p_closeAll">P_close all.</param>
	public static void ShowPopup(GameObject p_gameObject, BlurMode p_blur = BlurMode.Normal, bool p_closeAll = false)
	{
        if (p_gameObject != null)
        {
            if (p_closeAll)
            {
                // Closing happens before the new popup is pushed, so the new one becomes the only
                // entry.
                CloseAllPopups();
            }

            //	If it's not the first, remove focus from the last.
            if (_popupStack.Count > 0)
            {
                var lastPopup = _popupStack[_popupStack.Count - 1];
                if (lastPopup != null)
                {
                    lastPopup.SendMessage(_onPopupLoseFocusMessage, SendMessageOptions.DontRequireReceiver);
                }
            }
            // Blur is applied before the push, and each entry keeps its own mode so it can be
            // restored.
            RenderAndBlur.BlurScreen(p_blur);
            _popupStack.Add(p_gameObject);
			_popupBlurStack.Add(p_blur);
            UpdatePopupDisplayed();

            NotificationSystem.Publish(new PopupDisplayedEvent());
        }
	}
	
	/// <summary>
	/// Close the last popup in the stack
	/// </summary>
	public static void ClosePopup(bool notify = true)
    {
        if (_popupStack.Count > 0 )
        {
			GameObject go = _popupStack[_popupStack.Count - 1];
            // Blur entries are popped by position, so they stay aligned with the popup stack.
            _popupStack.Remove(go);
			_popupBlurStack.RemoveAt(_popupBlurStack.Count - 1);

            if (go != null)
            {
				go.SendMessage(_onPopupCloseMessage, SendMessageOptions.DontRequireReceiver);
				// Popups from AddPopup are hidden so they can be reused; all others are destroyed.
				if (_popupAddedStack.Contains(go))
				{
					_popupAddedStack.Remove(go);
					go.SetActive(false);
				}
				else
				{
				MonoBehaviour.Destroy(go);
			}
            }
			
			if (_popupStack.Count == 0)
			{
				RenderAndBlur.BlurStop();
			}
			else
			{
				// Restores the blur mode of the popup that is now on top.
				RenderAndBlur.BlurScreen(_popupBlurStack[_popupBlurStack.Count - 1]);
			}
		}
        
        UpdatePopupDisplayed();

        if (notify)
        //	Notify, if you want ...
        {
            NotificationSystem.Publish(new PopupDisplayedEvent());
        }
	}

	/// <summary>
	/// Closes all visible popups.
	/// </summary>
	public static void CloseAllPopups()
	{
		while (_popupStack.Count > 0)
		{
			// Suppresses one event for each popup; a single event is sent at the end.
			ClosePopup(false);
		}
		NotificationSystem.Publish(new PopupDisplayedEvent());
	}

	public static void AddPopup(GameObject p_gameObject, BlurMode p_blur = BlurMode.Normal)
	{
		p_gameObject.SetActive(true);
		_popupAddedStack.Add(p_gameObject);
		ShowPopup (p_gameObject, p_blur);
	}
	
	public static void RemovePopup(GameObject p_gameObject)
	{
		// The blur list is not popped here, so it can drift out of step with the popup stack.
		_popupStack.Remove(p_gameObject);
		_popupAddedStack.Remove(p_gameObject);
		UpdatePopupDisplayed ();
	}

	/// <summary>
	/// Cleans the stack. Remove null stuffs and check null stuffs
	/// </summary>
	static void CleanStack()
	{
		_popupStack.RemoveAll((GameObject p) =>
		                      {
			return p == null;
		});

		// Never removes any entries; blur modes are only popped by ClosePopup.
		_popupBlurStack.RemoveAll((BlurMode p) =>
		                          { 
			return false;
		});

		_popupAddedStack.RemoveAll((GameObject p) =>
		                           { 
			return p == null;
		});
	}

    /// <summary>
    /// Updates the popup displayed.
    /// </summary>
    static void UpdatePopupDisplayed()
    {
        CleanStack();
        for (int n = 0; n < _popupStack.Count; ++n)
        {
            if (_popupStack[n] != null)
            {
                // Only the top popup stays active and receives the focus message.
                _popupStack[n].SetActive(n == _popupStack.Count - 1);
                if (n == _popupStack.Count - 1)
                {
                    _popupStack[n].SendMessage(_onPopupFocusMessage,
                                            SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
