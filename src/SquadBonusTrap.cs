/*
 * Represents a trap bonus for a squad that has a deploy position but no timer. Bind places it in
 * front of the squad and restores a saved position from the matching metadata entry; JSON writes
 * that entry. Load creates the trap object from a prefab loaded once and shared, then gives it the
 * hero color and the deploy position.
 */
using UnityEngine;

public class SquadBonusTrap : SquadBonus
{
	private static GameObject _trapPrefab;

	private int _squadIndex;

	private static GameObject TrapPrefab
	{
		get
		{
			if (_trapPrefab == null)
			{
				_trapPrefab = Resources.Load("Skills/TrapFlask_Passive") as GameObject;
			}
			return _trapPrefab;
		}
	}

	public SquadBonusTrap(int p_id) : base(p_id)
	{
	}

	public override BonusType GetBonusType()
	{
		return BonusType.Trap;
	}

	public override Sprite GetBonusIcon()
	{
		return null;
	}

	public override string JSON()
	{
		// Three tokens, e.g. 2_Trap_(1.0, 0.0, 2.0), with no trigger time as the trap has no
		// timer.
		return string.Empty + m_id + "_" + GetBonusType() + "_" + m_deployPosition.m_position;
	}

	public override string GetSoundSelect()
	{
		return "Hero_AlchimistGrenade_Taken";
	}

	public override string GetSoundUnselect()
	{
		return "Hero_AlchimistGrenade_Put";
	}

	public override void Bind(Squad p_squad)
	{
		base.Bind(p_squad);
		m_deployPosition.m_position = p_squad.Position + new Vector3(0f, 0f, -4f);
		for (int i = 0; i < p_squad.m_metaData.Count; i++)
		{
			string metaData = p_squad.m_metaData[i];
			string[] metaDataTokens = metaData.Split('_');
			// Four-token entries for timed bonuses fail this length check and are skipped; a
			// three-token entry with a non-integer id or unknown type name throws.
			if (metaDataTokens.Length == 3)
			{
				int id = int.Parse(metaDataTokens[0]);
				BonusType bonusType = (BonusType)System.Enum.Parse(typeof(BonusType), metaDataTokens[1], true);
				if (id == m_id && bonusType == GetBonusType())
				{
					m_deployPosition.m_position = EVDENIX.Unity.Utils.ParseVector3(metaDataTokens[2]);
					break;
				}
			}
		}
	}

	public override void Load()
	{
		base.Load();
		GameObject trapPrefab = TrapPrefab;
		m_gameObject = Object.Instantiate(trapPrefab);
		m_gameObject.transform.position = m_deployPosition.m_position;
		ElementInteraction elementInteraction = m_gameObject.GetComponent<ElementInteraction>();
		if (elementInteraction != null)
		{
			// Interaction is enabled only while the session is in passive editing.
			elementInteraction.enabled = (Session.State == UserState.EditingPassive);
		}
		HeroObjectSelection heroObjectSelection = m_gameObject.GetComponent<HeroObjectSelection>();
		if (m_squad != null && m_squad.m_hero != null && heroObjectSelection != null && heroObjectSelection.m_meshSelection != null)
		{
			heroObjectSelection.m_meshSelection.material.SetColor("_OuterColor", m_squad.m_hero.m_heroBannerColor);
		}
		DeployPositionContainer deployPositionContainer = m_gameObject.GetComponent<DeployPositionContainer>();
		if (deployPositionContainer != null)
		{
			deployPositionContainer.m_deployPosition = m_deployPosition;
		}
	}
}
