/*
 * Makes hero object selection exclusive. Select publishes a HeroObjectSelectionEvent that names
 * this object. Each instance receiving it through HandleEvent selects itself if it is named;
 * otherwise it unselects and drops its keep flag. Unselect publishes a null event, which clears
 * every instance, unless KeepSelected was called since the last unselect. In that case Unselect
 * only consumes the flag.
 */
using UnityEngine;

public class HeroObjectSelectionEvent
{
	public GameObject m_gameObject;
	
	public HeroObjectSelectionEvent(GameObject p_gameObject)
	{
		m_gameObject = p_gameObject;
	}
}

public class HeroObjectSelection : ElementSelection {

	public MeshRenderer m_meshSelection;

	bool _keepSelected;

	TimerContainer _timerContainer;

	public void KeepSelected()
	{
		_keepSelected = true;
	}

	void Start()
	{
		NotificationSystem.Subscribe(this);

	}

	public void HandleEvent(HeroObjectSelectionEvent p_event)
	{
		if (p_event.m_gameObject == gameObject)
		{
			base.Select ();
		}
		else
		{
			base.Unselect ();
			_keepSelected = false;
		}
	}

    public new void Select()
    {
        NotificationSystem.Publish(new HeroObjectSelectionEvent(gameObject));
		
        base.Select();
		if (_timerContainer == null)
		{
			_timerContainer = GetComponent<TimerContainer>();
		}
	}

    public new void Unselect()
    {
		if (!_keepSelected)
		{
			NotificationSystem.Publish(new HeroObjectSelectionEvent(null));
            
            base.Unselect();
		}
		_keepSelected = false;
	}
}
