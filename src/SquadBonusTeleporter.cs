/*
 * Represents a teleporter bonus for a squad, with a deploy position and a trigger timer. Bind
 * places it in front of the squad and restores a saved position and trigger time from the matching
 * metadata entry; JSON writes that entry. Load creates the teleporter object from a prefab loaded
 * once and shared, then passes it the position, hero color, timer and squad.
 */
using UnityEngine;

public class SquadBonusTeleporter : SquadBonus
{
	private static GameObject _teleporterpPrefab;

	private Timer m_timer;

	private static GameObject TeleporterPrefab
	{
		get
		{
			if (_teleporterpPrefab == null)
			{
				// Loaded from Resources on first use and cached for every instance.
				_teleporterpPrefab = Resources.Load("Skills/Teleporter_Passive") as GameObject;
			}
			return _teleporterpPrefab;
		}
	}

	public SquadBonusTeleporter(int p_id) : base(p_id)
	{
		// The timer starts from GetTimeMin, which here is the fixed 10.
		m_timer = new Timer(GetTimeMin());
	}

	public override int GetTimeMax()
	{
		int result = 0;
		// The maximum comes from the unit bundle and falls back to 0 when the bundle or the
		// variable is missing.
		VariableBundle unitBundle = UnitsBundleManager.GetUnitBundle("unit.bluemagician.name");
		if (unitBundle != null)
		{
			VariableInt variableInt = unitBundle.Get("teleport.timer.max") as VariableInt;
			if (variableInt != null)
			{
				result = variableInt.Value;
			}
		}
		return result;
	}

	public override int GetTimeMin()
	{
		return 10;
	}

	public override BonusType GetBonusType()
	{
		return BonusType.Teleporter;
	}

	public override Sprite GetBonusIcon()
	{
		return Resources.Load<Sprite>("icon_slider_orb");
	}

	public override string JSON()
	{
		// Uses the same four-token format as Bind reads: id, type name, position and trigger time,
		// joined by underscores.
		return string.Empty + m_id + "_" + GetBonusType() + "_" + m_deployPosition.m_position + "_" + m_timer.m_triggerTime;
	}

	public override string GetSoundSelect()
	{
		return "Hero_MageOrb_Taken";
	}

	public override string GetSoundUnselect()
	{
		return "Hero_MageOrb_Put";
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
			// Only four-token entries are read; non-integer id or time, or an unknown type name,
			// throws during parsing.
			if (metaDataTokens.Length == 4)
			{
				int id = int.Parse(metaDataTokens[0]);
				BonusType bonusType = (BonusType)System.Enum.Parse(typeof(BonusType), metaDataTokens[1], true);
				// Entries for other bonuses or ids are passed over; the first match sets position
				// and trigger time and ends the search.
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
		GameObject teleporterPrefab = TeleporterPrefab;
		m_gameObject = Object.Instantiate(teleporterPrefab);
		m_gameObject.transform.position = m_deployPosition.m_position;
		ElementInteraction elementInteraction = m_gameObject.GetComponent<ElementInteraction>();
		if (elementInteraction != null)
		{
			// Interaction is enabled only while the session is in passive editing.
			elementInteraction.enabled = (Session.State == UserState.EditingPassive);
		}
		DeployPositionContainer deployPositionContainer = m_gameObject.GetComponent<DeployPositionContainer>();
		if (deployPositionContainer != null)
		{
			deployPositionContainer.m_deployPosition = m_deployPosition;
		}
		HeroObjectSelection heroObjectSelection = m_gameObject.GetComponent<HeroObjectSelection>();
		if (m_squad != null && m_squad.m_hero != null && heroObjectSelection != null && heroObjectSelection.m_meshSelection != null)
		{
			heroObjectSelection.m_meshSelection.material.SetColor("_OuterColor", m_squad.m_hero.m_heroBannerColor);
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
