/*
 * Places a bird bonus behind its squad, or at a position and optional snapped squad id restored
 * from the squad's metadata. Load spawns the passive bird prefab, wires its interaction, deploy
 * position, outline colour, squad and snap containers, detector and rotating circle, and then sets
 * their radii. Update events for its own SnapSquad refresh those radii. Detection events from its
 * own detector store the detected unit and its position in the squad container context. JSON
 * writes id, type, position and snapped squad id joined by underscores, which is the layout Bind
 * reads back.
 */
using UnityEngine;

public class SquadBonusBird : SquadBonus
{
    public SquadBonusBird(int p_id) : base(p_id)
    {
        // Created before Bind so Bind can snap it from metadata and Load can pass it to the
        // SnapSquadContainer.
        _snapSquad = new SnapSquad(3.0f, TeamPlayer.Passive);
        // Subscribing here registers the UpdateSnapSquad and AreaDetection handlers from
        // construction, before Load runs.
        NotificationSystem.Subscribe(this, false);
    }

    static private GameObject BirdPrefab
    {
        get
        {
            // Loaded once and cached in a static field that all birds share; the "as" cast gives
            // null if the asset is missing or is not a GameObject.
            if (_birdPrefab == null)
            {
                _birdPrefab = Resources.Load("Skills/Bird_Passive") as GameObject;
            }
            return _birdPrefab;
        }
    }

    static private GameObject BirdTokenPrefab
    {
        get
        {
            if (_birdTokenPrefab == null)
            {
                _birdTokenPrefab = Resources.Load("Skills/Bird") as GameObject;
            }
            return _birdTokenPrefab;
        }
    }

    public void HandleEvent(UpdateSnapSquad p_event)
    {
        // Compares by reference, so updates to other bonuses' SnapSquads are ignored.
        if (p_event.m_snapSquad == _snapSquad)
        {
            UpdateRadius();
            UpdateBirdCircleRadius();
        }
    }

    public void HandleEvent(AreaDetectionEvent p_event)
    {
        if (p_event.m_areaDetection == _areaDetection)
        {
            // The detected unit and its current position go into the squad container under these
            // two context keys.
            _squadContainer.AddContextValue("unit_detected", p_event.m_unit);
            _squadContainer.AddContextValue("detection_position", p_event.m_unit.m_transform.position);
        }
    }
    
    public override BonusType GetBonusType()
    {
        return BonusType.Bird;
    }

    public override string JSON()
    {
        string result = string.Empty;
        // For example, id 2 at (1, 0, -4) snapped to squad 5 gives "2_Bird_(1.0, 0.0, -4.0)_5".
        result += m_id.ToString() + "_" + GetBonusType().ToString() + "_" + m_deployPosition.m_position.ToString() + "_" + _snapSquad.SquadId;

        return result;
    }

    public override Sprite GetBonusIcon()
    {
        return null;
    }
    
    public override string GetSoundSelect()
    {
        return "Hero_Nomad_RavenTaken";
    }

    public override string GetSoundUnselect()
    {
        return null;
    }

    public override void Bind(Squad p_squad)
    {
        base.Bind(p_squad);

        // The default spot is 4 units behind the squad on z; a matching metadata entry overwrites
        // it.
        m_deployPosition.m_position = p_squad.Position + new Vector3(0.0f, 0.0f, -4.0f);

        for (int i = 0; i < p_squad.m_metaData.Count; ++i)
        {
            var metaData = p_squad.m_metaData[i];
            var metaDataTokens = metaData.Split('_');

            // Entries with three or more tokens are read; int.Parse and Enum.Parse
            // (case-insensitive) throw on a malformed id or type.
            if (metaDataTokens.Length >= 3)
            {
                int index = int.Parse(metaDataTokens[0]);
                BonusType bonusType = (BonusType)System.Enum.Parse(typeof(BonusType), metaDataTokens[1], true);

                // Because of the break, the first entry with this id and the Bird type wins.
                if (index == m_id && bonusType == GetBonusType())
                {
                    m_deployPosition.m_position = EVDENIX.Unity.Utils.ParseVector3(metaDataTokens[2]);
                    // The optional fourth token is the squad id to snap to.
                    if (metaDataTokens.Length > 3)
                    {
                        _snapSquad.SnapTo(int.Parse(metaDataTokens[3].ToString()));
                    }
                    break;
                }
            }
        }
    }

    private void UpdateRadius()
    {
        if (_areaDetection != null && _snapSquad != null)
        {   
            if (_snapSquad.SquadId >= 0)
            {
                _areaDetection.m_radius = 5.0f;
            }
            else
            {
                _areaDetection.m_radius = 5.0f;
            }
        }
    }

    private void UpdateBirdCircleRadius()
    {
        if (_rotateThis != null)
        {
            // A negative SquadId means not snapped, giving a 0.5 circle; any snapped squad gives
            // 3.0.
            if (_snapSquad.SquadId < 0)
            {
                _rotateThis.m_radius = 0.5f;
            }
            else
            {
                _rotateThis.m_radius = 3.0f;
            }
        }
    }

    public override void Load()
    {
        base.Load();

        // Bind must run first to set the position; otherwise the bird spawns at the
        // DeployPosition's initial value.
        GameObject prefab = BirdPrefab;

        m_gameObject = GameObject.Instantiate(prefab) as GameObject;
        m_gameObject.transform.position = m_deployPosition.m_position;

        var interaction = m_gameObject.GetComponent<ElementInteraction>();
        if (interaction != null)
        {
            // Interaction is enabled only if the session is in EditingPassive at load time.
            interaction.enabled = Session.State == UserState.EditingPassive;
        }

        var deployPosition = m_gameObject.GetComponent<DeployPositionContainer>();
        if (deployPosition != null)
        {
            deployPosition.m_deployPosition = m_deployPosition;
        }

        var selection = m_gameObject.GetComponent<HeroObjectSelection>();

        if (m_squad != null && m_squad.m_hero != null && selection != null && selection.m_meshSelection != null)
        {
            // Tints the outline shader's _OuterColor with the hero's banner colour; this is
            // skipped if the bonus is unbound or the squad has no hero.
            selection.m_meshSelection.material.SetColor("_OuterColor", m_squad.m_hero.m_heroBannerColor);
        }

        _squadContainer = m_gameObject.GetComponent<SquadContainer>();
        if (_squadContainer != null)
        {
            _squadContainer.Init(m_squad);
        }

        var snapContainer = m_gameObject.GetComponent<SnapSquadContainer>();
        if (snapContainer != null)
        {
            // The snap container gets the shared SnapSquad and a list holding only this squad.
            snapContainer.Init(_snapSquad, new System.Collections.Generic.List<Squad>() { m_squad });
        }

        _areaDetection = m_gameObject.GetComponent<AreaDetection>();
        var jumperBundle = UnitsBundleManager.GetUnitBundle("unit.jumper.name", false);
        // Invisibility detection depends on a mutagen in that unit's bundle (none without that
        // unit); this assumes an AreaDetection exists.
        _areaDetection.m_detectInvisibility = jumperBundle != null && jumperBundle.HasMutagen("BirdDetectInvisibility");
        _rotateThis = m_gameObject.GetComponentInChildren<RotateThis>();

        // Runs after the components are looked up; each update does nothing if its component is
        // missing.
        UpdateBirdCircleRadius();
        UpdateRadius();

        AudioGlobalEmitter.PostEvent("Hero_Nomad_RavenWings", m_gameObject);
    }

    private SnapSquad _snapSquad;
    private AreaDetection _areaDetection;
    private RotateThis _rotateThis;
    private static GameObject _birdPrefab = null;
    private static GameObject _birdTokenPrefab = null;
    private GameObject _birdToken = null;
    private SquadContainer _squadContainer;
    private float _birdRadius;
}
