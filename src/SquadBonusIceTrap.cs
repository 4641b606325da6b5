/*
 * Places an ice trap bonus with the same lifecycle as the base, without snapping or detection.
 * Bind puts it 4 units behind its squad, or at a position read from a metadata entry with exactly
 * three tokens. Load spawns the passive trap prefab, enables interaction only in EditingPassive,
 * tints the outline with the hero's banner colour and shares the deploy position. JSON writes id,
 * type and position joined by underscores, which matches what Bind parses.
 */
using UnityEngine;

public class SquadBonusIceTrap : SquadBonus
{
    public SquadBonusIceTrap(int p_id) : base(p_id)
    {
    }

    static private GameObject TrapPrefab
    {
        get
        {
            // Loaded once and cached for all traps; it is null if the asset is missing or is not a
            // GameObject.
            if (_trapPrefab == null)
            {
                _trapPrefab = Resources.Load("Skills/IceTrap_Passive") as GameObject;
            }
            return _trapPrefab;
        }
    }

    public override BonusType GetBonusType()
    {
        return BonusType.IceTrap;
    }

    public override Sprite GetBonusIcon()
    {
        return null;
    }

    public override string JSON()
    {
        string result = string.Empty;

        // For example, id 0 at (2, 0, -4) gives "0_IceTrap_(2.0, 0.0, -4.0)".
        result += m_id.ToString() + "_" + GetBonusType().ToString() + "_" + m_deployPosition.m_position.ToString();

        return result;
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

        // This default applies unless a metadata entry matches this id and type.
        m_deployPosition.m_position = p_squad.Position + new Vector3(0.0f, 0.0f, -4.0f);

        for (int i = 0; i < p_squad.m_metaData.Count; ++i)
        {
            var metaData = p_squad.m_metaData[i];
            var metaDataTokens = metaData.Split('_');

            // Requires exactly three tokens, so a four-token entry is skipped here even when its
            // id matches.
            if (metaDataTokens.Length == 3)
            {
                int index = int.Parse(metaDataTokens[0]);
                BonusType bonusType = (BonusType)System.Enum.Parse(typeof(BonusType), metaDataTokens[1], true);

                // The break makes the first matching entry win.
                if (index == m_id && bonusType == GetBonusType())
                {
                    m_deployPosition.m_position = EVDENIX.Unity.Utils.ParseVector3(metaDataTokens[2]);
                    break;
                }
            }
        }
    }

    public override void Load()
    {
        // Subscribes to selection events before the object exists; the handlers check m_gameObject
        // for null.
        base.Load();

        GameObject prefab = TrapPrefab;

        m_gameObject = GameObject.Instantiate(prefab) as GameObject;
        m_gameObject.transform.position = m_deployPosition.m_position;

        var interaction = m_gameObject.GetComponent<ElementInteraction>();
        if (interaction != null)
        {
            // Enabled only if the session is in EditingPassive when the trap loads.
            interaction.enabled = Session.State == UserState.EditingPassive;
        }

        var selection = m_gameObject.GetComponent<HeroObjectSelection>();

        if (m_squad != null && m_squad.m_hero != null && selection != null && selection.m_meshSelection != null)
        {
            selection.m_meshSelection.material.SetColor("_OuterColor", m_squad.m_hero.m_heroBannerColor);
        }

        var deployPosition = m_gameObject.GetComponent<DeployPositionContainer>();
        if (deployPosition != null)
        {
            deployPosition.m_deployPosition = m_deployPosition;
        }
    }

    private static GameObject _trapPrefab = null;
    private int _squadIndex;
}
