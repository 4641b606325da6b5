using UnityEngine;

/// <summary>
/// Placeable teleporter skill: same save format and spawn flow as the meteor, with a fixed minimum
/// time and a bundle-driven maximum.
/// </summary>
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
				// Loaded once and cached for all instances; stays null if the resource is missing.
				_teleporterpPrefab = Resources.Load("Skills/Teleporter_Passive") as GameObject;
			}
			return _teleporterpPrefab;
		}
	}

	public SquadBonusTeleporter(int p_id) : base(p_id)
	{
		m_timer = new Timer(GetTimeMin());
	}

	/// <summary>
	/// Falls back to 0 when the blue magician bundle or "teleport.timer.max" is absent or not an
	/// int.
	/// </summary>
	public override int GetTimeMax()
	{
		int result = 0;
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
		string empty = string.Empty;
		// Format is id_type_position_triggerTime; Bind expects exactly four underscore-separated
		// parts.
		return empty + m_id + "_" + GetBonusType() + "_" + m_deployPosition.m_position + "_" + m_timer.m_triggerTime;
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
		// Default spot is 4 units behind the squad on z, kept when no saved entry matches.
		m_deployPosition.m_position = p_squad.Position + new Vector3(0f, 0f, -4f);
		for (int i = 0; i < p_squad.m_metaData.Count; i++)
		{
			string p_metaData = p_squad.m_metaData[i];
			string[] array = p_metaData.Split('_');
			// Only four-part entries can hold a timer; three-part trap entries are skipped.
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
		GameObject teleporterPrefab = TeleporterPrefab;
		m_gameObject = Object.Instantiate(teleporterPrefab);
		m_gameObject.transform.position = m_deployPosition.m_position;
		ElementInteraction component = m_gameObject.GetComponent<ElementInteraction>();
		if (component != null)
		{
			component.enabled = (Session.State == UserState.EditingPassive);
		}
		DeployPositionContainer component2 = m_gameObject.GetComponent<DeployPositionContainer>();
		if (component2 != null)
		{
			// Shares the deploy-position reference so moving the object changes what JSON saves.
			component2.m_deployPosition = m_deployPosition;
		}
		HeroObjectSelection component3 = m_gameObject.GetComponent<HeroObjectSelection>();
		if (m_squad != null && m_squad.m_hero != null && component3 != null && component3.m_meshSelection != null)
		{
			component3.m_meshSelection.material.SetColor("_OuterColor", m_squad.m_hero.m_heroBannerColor);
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
