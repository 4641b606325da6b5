/*
 * Represents a meteor bonus for a squad, with a deploy position and a trigger timer. Bind places
 * it in front of the squad, then restores a saved position and trigger time from the squad's
 * metadata entry that matches this bonus's id and type; JSON writes that same entry format back.
 * Load creates the meteor object from a prefab loaded once and shared, then passes it the
 * position, timer, squad and hero color.
 */
using UnityEngine;

public class SquadBonusMeteor : SquadBonus
{
	private static GameObject _meteorPrefab;

	private Timer m_timer;

	private static GameObject MeteorPrefab
	{
		get
		{
			// The prefab is loaded from Resources on first use and cached in a static shared by
			// every instance.
			if (_meteorPrefab == null)
			{
				_meteorPrefab = Resources.Load("Skills/Meteor_Passive") as GameObject;
			}
			return _meteorPrefab;
		}
	}

	public SquadBonusMeteor(int p_id) : base(p_id)
	{
		// The timer starts from the minimum time read from the bundle, which is 0 when the bundle
		// or variable is missing.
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
		// Produces id_Type_position_triggerTime, e.g. 3_Meteor_(1.0, 0.0, 2.0)_15, which Bind
		// splits back into four tokens.
		return string.Empty + m_id + "_" + GetBonusType() + "_" + m_deployPosition.m_position + "_" + m_timer.m_triggerTime;
	}

	public override void Bind(Squad p_squad)
	{
		base.Bind(p_squad);
		// Default placement is 4 units behind the squad on z, kept when no metadata entry matches.
		m_deployPosition.m_position = p_squad.Position + new Vector3(0f, 0f, -4f);
		for (int i = 0; i < p_squad.m_metaData.Count; i++)
		{
			string metaData = p_squad.m_metaData[i];
			string[] metaDataTokens = metaData.Split('_');
			// Entries with another token count are skipped; a four-token entry whose id or trigger
			// time is not an integer, or whose type name is unknown, throws.
			if (metaDataTokens.Length == 4)
			{
				int id = int.Parse(metaDataTokens[0]);
				BonusType bonusType = (BonusType)System.Enum.Parse(typeof(BonusType), metaDataTokens[1], true);
				// The first entry with this id and bonus type wins.
				if (id == m_id && bonusType == GetBonusType())
				{
					m_deployPosition.m_position = EVDENIX.Unity.Utils.ParseVector3(metaDataTokens[2]);
					m_timer.m_triggerTime = int.Parse(metaDataTokens[3]);
					break;
				}
			}
		}
	}

	public override void Load()
	{
		base.Load();
		GameObject meteorPrefab = MeteorPrefab;
		m_gameObject = Object.Instantiate(meteorPrefab);
		m_gameObject.transform.position = m_deployPosition.m_position;
		HeroObjectSelection heroObjectSelection = m_gameObject.GetComponent<HeroObjectSelection>();
		if (m_squad != null && m_squad.m_hero != null && heroObjectSelection != null && heroObjectSelection.m_meshSelection != null)
		{
			heroObjectSelection.m_meshSelection.material.SetColor("_OuterColor", m_squad.m_hero.m_heroBannerColor);
		}
		ElementInteraction elementInteraction = m_gameObject.GetComponent<ElementInteraction>();
		if (elementInteraction != null)
		{
			// Dragging the object is enabled only while the session is in passive editing.
			elementInteraction.enabled = (Session.State == UserState.EditingPassive);
		}
		DeployPositionContainer deployPositionContainer = m_gameObject.GetComponent<DeployPositionContainer>();
		if (deployPositionContainer != null)
		{
			deployPositionContainer.m_deployPosition = m_deployPosition;
		}
		TimerContainer timerContainer = m_gameObject.GetComponent<TimerContainer>();
		if (timerContainer != null)
		{
			timerContainer.Init(m_timer);
		}
		TimeTrigger timeTrigger = m_gameObject.GetComponent<TimeTrigger>();
		if (timeTrigger != null)
		{
			timeTrigger.Init(m_timer.m_triggerTime);
		}
		SquadContainer squadContainer = m_gameObject.GetComponent<SquadContainer>();
		if (squadContainer != null)
		{
			squadContainer.Init(m_squad);
		}
	}
}
