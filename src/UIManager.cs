using System;
using UnityEngine;

/// <summary>
/// Hide GameObject in specified user state only.
/// </summary>
public class UIManager : MonoBehaviour
{
	public delegate bool CheckAppearance();

	// GameObject to hide when specified user state occurs.
	public GameObject m_ObjectToHide;

	// GameObjecs to hide when specified user state occurs.
	public GameObject[] m_ObjectToHideList; 

	// User state to ignore.
	[SerializeField, EnumFlags]
	public UserState	m_ignoredUserState;

    // User state to forceHide 
    public UserState m_forceHideUserState;

    // Session category
    public MenuCategory m_category;

	// Use ignore world map condition
	public bool			m_ignoreWorldMap;

	// Only usable in the world map
	public bool			m_onlyWorldMap;

	public UIManager.CheckAppearance m_checkAppearanceMethod;

	// Tutorial state
	public TutorialState m_hideUntilTutorialState = TutorialState.Undefined;

	void Start()
	{
		// Event sunscription
		NotificationSystem.Subscribe(this, false);

		UpdateDisplay();
	}

	public void HandleEvent(TutorialStateUpdateEvent p_event)
	{
		UpdateDisplay();
	}

	public void HandleEvent(WorldmapDisplayEvent p_event)
	{
		UpdateDisplay();
	}

	public void HandleEvent(PopupDisplayedEvent p_event)
	{
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		bool visible = false;
		foreach (UserState state in Enum.GetValues(typeof(UserState)))
		{
			// A flag-only state is visible when it equals the current state and is included in
			// m_ignoredUserState.
			if (Session.State == state && (state & m_ignoredUserState) == state)
				visible = true;
		}

		// Is only available in the world map.
		if (m_onlyWorldMap)
			visible = OpenWorldmap.WorldmapDisplayed;

		// A popup or the world map overrides the earlier result.
		if (PopupSystem.DisplayingPopup || OpenWorldmap.WorldmapDisplayed)
		{
			visible = false;

			if (m_ignoreWorldMap && OpenWorldmap.WorldmapDisplayed)
			{
				visible = true;
			}

			if (PopupSystem.DisplayingPopup && m_category != 0) // non by default
			{
				var popup = PopupSystem.CurrentPopup.GetComponent<Popup>();
				if (popup != null)
				{
					// The popup hides this item only if it shares a menu category flag.
					if((popup.m_hideMenuCategory & m_category) == 0 )
					{
						visible = true;
					} else {

						visible = false;
					};
				}
			}
		}
		else if (m_ignoredUserState == UserState.None)
		{
			visible = true;
		}

		// Tutorial states are compared by their enum order.
		if (m_hideUntilTutorialState != TutorialState.Undefined && m_hideUntilTutorialState > Session.UserCurrent.TutoState)
		{
			visible = false;
		}

		// Check more conditions
		if (m_checkAppearanceMethod != null)
		{
			visible &= m_checkAppearanceMethod();
		}

        // Allow to forceHidden
        if ((m_forceHideUserState & Session.State) == Session.State && !OpenWorldmap.WorldmapDisplayed)
        {
            visible = false;
        }

		// Hide/Display object.
		if (m_ObjectToHide != null)
		{
			m_ObjectToHide.SetActive(visible);
		}

		// Hide/Display multiple objects.
		if (m_ObjectToHideList.Length > 0)
		{
			for (int i = 0; i < m_ObjectToHideList.Length; i++)
			{
				GameObject gameObjToHide = m_ObjectToHideList[i];

				if (gameObjToHide != null)
				{
					gameObjToHide.SetActive(visible);
				}

			}
		}
	}

}
