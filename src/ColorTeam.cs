/*
 * Tints a unit or effect with its team colour: every child renderer whose material has _ArmyColor,
 * an optional sprite, and optionally its weapon trails. The palette key comes from ColorKey, which
 * compares the stored team with the current user's team and the session mode, so Start or SetTeam
 * must store the team before the display is updated. A custom colour can replace the palette
 * colour.
 */
using UnityEngine;

public class ColorTeam : MonoBehaviour {
    public bool m_colorOnStart;
    public TeamPlayer m_defaultTeam;

    public SpriteRenderer m_SpriteToColor;

    public Color m_customColor;

    TeamPlayer _currentTeam;

    string _colorKey;
    string ColorKey {
        get {
            string str = null;
            // Editing always shows the player colour. Otherwise, a team other than the user's gets
            // the PVP colour in PVP battles and the opponent colour in all other battles.
            if (Session.UserCurrent.Team == _currentTeam || Session.State == UserState.EditingActive) {
                str = "UnitPlayer";
            }
            else if (Session.BattleIsPVP) {
                str = "UnitPVP";
            }
            else {
                str = "UnitOpponent";
            }
            return str;
        }
    }

    public void Start() {
        if (m_colorOnStart) {
            // Start runs before any SetTeam call here, so the field is set to m_defaultTeam before
            // ColorKey is computed from it.
            _currentTeam = m_defaultTeam;
            UpdateDisplay(m_defaultTeam, ColorKey, true);
        }
    }

    public void SetTeam(TeamPlayer p_team, bool p_trail, bool p_useCustomColor = false) {
        _currentTeam = p_team;
        UpdateDisplay(p_trail, p_useCustomColor);
    }

    public void UpdateDisplay(bool p_trail, bool p_useCustomColor = false) {
        UpdateDisplay(_currentTeam, ColorKey, p_trail, p_useCustomColor);
    }

    public void UpdateDisplay(TeamPlayer p_team, string p_colorKey, bool p_trail, bool p_useCustomColor = false) {
        _currentTeam = p_team;
        _colorKey = p_colorKey;

        Color teamColor;

        if(p_useCustomColor) {
            teamColor = m_customColor;
        }
        else {
            teamColor = ColorPalette.Get(_colorKey);
        }

        // Passing true includes inactive children, so hidden parts are coloured too; the trail
        // search below leaves it out and finds only active trails.
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in renderers) {
            // Reading r.material gives each renderer its own material instance, so the colour does
            // not spread to other objects that use the same material.
            if (r.material.HasProperty("_ArmyColor")) {
                Color armyColor = Color.white;
                armyColor = r.material.GetColor("_ArmyColor");
                // Only RGB comes from the team colour; the material's existing alpha is kept.
                r.material.SetColor("_ArmyColor", new Color(teamColor.r, teamColor.g, teamColor.b, armyColor.a));
            }
        }
        
        if(m_SpriteToColor != null) {
            // The sprite takes the full colour, alpha included.
            m_SpriteToColor.color = teamColor;
        }
     
    
        if(p_trail) {
            MeleeWeaponTrail[] trails = GetComponentsInChildren<MeleeWeaponTrail>();

            foreach (MeleeWeaponTrail t in trails) {
                t.m_color = teamColor;
            }
        }            
    }
}
