/*
 * Defines the shared lifecycle of a squad bonus: it is built with an id, bound to a squad, loaded
 * to spawn its scene object, and unloaded to destroy that object. One static property holds the
 * single selected bonus across all instances, and every assignment to it publishes a
 * SquadBonusSelectionEvent. Squad and order selection events turn the object's highlight and timer
 * on or off. Clicks on hero objects select this bonus when its own object is hit and release it
 * otherwise, playing the sounds that subclasses supply.
 */
using UnityEngine;

/// <summary>
/// Carries no data; listeners read SquadBonus.Selected to learn the new selection.
/// </summary>
public class SquadBonusSelectionEvent
{
}

public abstract class SquadBonus : ISquadBonus
{
    public static SquadBonus Selected
    {
        get { return _selectedSquadBonus; }
        // Publishes on every assignment, including null and reassigning the same bonus.
        set { _selectedSquadBonus = value; NotificationSystem.Publish(new SquadBonusSelectionEvent());}
    }

    public int ID
    {
        get { return m_id; }
    }
    
    public abstract BonusType GetBonusType();
    public abstract Sprite GetBonusIcon();
    public virtual int GetTimeMin() { return 0; }
    public virtual int GetTimeMax() { return 0; }
    public virtual string GetSoundSelect() { return null; }
    public virtual string GetSoundUnselect() { return null; }
    public abstract string JSON();

    public Squad m_squad;
    protected int m_id;
    protected GameObject m_gameObject;
    protected DeployPosition m_deployPosition;
    /// <summary>
    /// Static, so selecting one bonus replaces any other bonus's selection.
    /// </summary>
    private static SquadBonus _selectedSquadBonus = null;

    public SquadBonus(int p_id)
    {
        m_id = p_id;

        // Subclasses set its position in Bind and give it to the spawned object's
        // DeployPositionContainer in Load.
        m_deployPosition = new DeployPosition();
    }
    
    public virtual void Bind(Squad p_squad)
    {
        m_squad = p_squad;
    }

    public virtual void Load()
    {
        // Registers this instance so the HandleEvent overloads below receive selection events.
        NotificationSystem.Subscribe(this, false);
    }

    public void HandleEvent(SquadSelectionEvent p_event)
    {
        OnSquadSelection();
    }

    /// <summary>
    /// Uses the squad path because a bonus also counts as selected when its squad belongs to the
    /// selected order.
    /// </summary>
    public void HandleEvent(OrderSelectionEvent p_event)
    {
        OnSquadSelection();
    }

    public void HandleEvent(HeroObjectSelectionEvent p_event)
    {
        OnObjectSelection(p_event.m_gameObject);
    }

    public virtual void Unload()
    {
        if (m_gameObject != null)
        {
            GameObject.Destroy(m_gameObject);
        }
    }

    public virtual void OnSquadSelection()
    {
        if (m_gameObject != null)
        {
            ElementSelection selection = m_gameObject.GetComponent<ElementSelection>();
            if (selection != null)
            {
                // With m_squad null, the first test passes only when Squad.Selected is also null,
                // and the order test always fails.
                if (Squad.Selected == m_squad || (Order.Selected != null && m_squad != null && m_squad.m_order == Order.Selected))
                {
                    selection.Select();
                    DisplayTimer(true);
                }
                else
                {
                    selection.Unselect();
                    DisplayTimer(false);
                }
            }
        }
    }

    /// <summary>
    /// The timer shows only in EditingPassive and only if the object has a TimerContainer; the
    /// second argument tells it whether this bonus is the global selection.
    /// </summary>
    private void DisplayTimer(bool p_enable)
    {
        if (m_gameObject != null && Session.State == UserState.EditingPassive)
        {
            var timerContainer = m_gameObject.GetComponent<TimerContainer>();
            if (timerContainer != null)
            {
                bool selected = Selected == this;
                timerContainer.DisplayTime(p_enable, selected);
            }
        }
    }

    public virtual void OnObjectSelection(GameObject p_gameObject)
    {
        // A null argument never matches, even when m_gameObject is null.
        if (p_gameObject != null && p_gameObject == m_gameObject)
        {
            var soundSelect = GetSoundSelect();
            if (soundSelect != null)
            {
                AudioGlobalEmitter.PostEvent(soundSelect, m_gameObject);
            }
            Selected = this;
            DisplayTimer(true);
        }
        else if (Selected == this)
        {
            var soundUnselect = GetSoundUnselect();
            if (soundUnselect != null)
            {
                AudioGlobalEmitter.PostEvent(soundUnselect, m_gameObject);
            }
            Selected = null;
            DisplayTimer(false);
        }
    }
}
