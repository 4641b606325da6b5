using UnityEngine;

/// <summary>
/// Placeable meteor skill: spawned at a saved or default position and fired by a timer read from
/// the fire adept's unit bundle.
/// </summary>
public class SquadBonusMeteor : SquadBonus
{
	private static GameObject _meteorPrefab;

	private Timer m_timer;

	private static GameObject MeteorPrefab
	{
		get
		{
			if (_meteorPrefab == null)
			{
				// Loaded once and cached for all instances; stays null if the resource is missing.
				_meteorPrefab = Resources.Load("Skills/Meteor_Passive") as GameObject;
			}
			return _meteorPrefab;
		}
	}

	public SquadBonusMeteor(int p_id) : base(p_id)
	{
		// GetTimeMin is virtual, so it runs here before any subclass constructor body.
		m_timer = new Timer(GetTimeMin());
	}

	public override BonusType GetBonusType()
	{
		return BonusType.Meteor;
	}

	public override Sprite GetBonusIcon()
	{
		return Resources.Load<Sprite>("icon_slider_fireball");
	}

	/// <summary>
	/// Falls back to 0 when the bundle or the "meteor.timer.min" entry is absent or not an int.
	/// </summary>
	public override int GetTimeMin()
	{
		int result = 0;
		VariableBundle unitBundle = UnitsBundleManager.GetUnitBundle("unit.fireadept.name");
		if (unitBundle != null)
		{
			VariableInt variableInt = unitBundle.Get("meteor.timer.min") as VariableInt;
			if (variableInt != null)
			{
				result = variableInt.Value;
			}
		}
		return result;
	}

	public override string GetSoundSelect()
	{
		return "Hero_FireNovice_FireBall_Taken";
	}

	public override string GetSoundUnselect()
	{
		return "Hero_FireNovice_FireBall_Put";
	}

	public override string JSON()
	{
		string empty = string.Empty;
		// Format is id_type_position_triggerTime, e.g. "3_Meteor_(1.0, 0.0, -4.0)_12"; Bind
		// expects exactly these four underscore-separated parts.
		return empty + m_id + "_" + GetBonusType() + "_" + m_deployPosition.m_position + "_" + m_timer.m_triggerTime;
	}

	public override void Bind(Squad p_squad)
	{
		base.Bind(p_squad);
		// Default spot is 4 units behind the squad on z, kept when no saved entry matches.
		m_deployPosition.m_position = p_squad.Position + new Vector3(0f, 0f, -4f);
		for (int i = 0; i < p_squad.m_metaData.Count; i++)
		{
			string p_metaData = p_squad.m_metaData[i];
			string[] array = p_metaData.Split('_');
			// Entries with another part count belong to other bonus kinds (the trap uses three)
			// and are skipped.
			if (array.Length == 4)
			{
				int num = int.Parse(array[0]);
				// Case-insensitive parse; an unknown name throws rather than being skipped.
				BonusType bonusType = (BonusType)(int)System.Enum.Parse(typeof(BonusType), array[1], true);
				if (num == m_id && bonusType == GetBonusType())
				{
					m_deployPosition.m_position = EVDENIX.Unity.Utils.ParseVector3(array[2]);
					m_timer.m_triggerTime = int.Parse(array[3]);
					break;
				}
			}
		}
	}

	public override void Load()
	{
		base.Load();
		GameObject meteorPrefab = MeteorPrefab;
		// Must run after Bind, since it places the object at the bound position.
		m_gameObject = Object.Instantiate(meteorPrefab);
		m_gameObject.transform.position = m_deployPosition.m_position;
		HeroObjectSelection component = m_gameObject.GetComponent<HeroObjectSelection>();
		if (m_squad != null && m_squad.m_hero != null && component != null && component.m_meshSelection != null)
		{
			component.m_meshSelection.material.SetColor("_OuterColor", m_squad.m_hero.m_heroBannerColor);
		}
		ElementInteraction component2 = m_gameObject.GetComponent<ElementInteraction>();
		if (component2 != null)
		{
			// The object can only be interacted with while the user is editing passives.
			component2.enabled = (Session.State == UserState.EditingPassive);
		}
		DeployPositionContainer component3 = m_gameObject.GetComponent<DeployPositionContainer>();
		if (component3 != null)
		{
			// Shares the same deploy-position reference, so moving the object updates what JSON
			// later saves.
			component3.m_deployPosition = m_deployPosition;
		}
		TimerContainer component4 = m_gameObject.GetComponent<TimerContainer>();
		if (component4 != null)
		{
			component4.Init(m_timer);
		}
		TimeTrigger component5 = m_gameObject.GetComponent<TimeTrigger>();
		if (component5 != null)
		{
			component5.Init(m_timer.m_triggerTime);
		}
		SquadContainer component6 = m_gameObject.GetComponent<SquadContainer>();
		if (component6 != null)
		{
			component6.Init(m_squad);
		}
	}
}
