/*
 * Groups the camp spots where idle units stand. Each collection serves one unit type, or heroes
 * when `m_unit` is null. A static list tracks every live collection from `Awake` to `OnDestroy`,
 * so `SpotCollectionForUnit` and `ReleaseSpot` can find a unit's collection. `UpdateCampSpots`
 * must run before the spot list is populated: it releases old spots, gathers child `CampSpot`s and
 * links each matching ungrouped unit via `LinkToSpot`.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpotCollection : MonoBehaviour {

    public UnitData m_unit;

    static private List<SpotCollection> _allSpotCollection = new List<SpotCollection>();
    private Transform _transform;
    private List<CampSpot> _spots = new List<CampSpot>();

    public void Awake()
    {
        _allSpotCollection.Add (this);
    }

    public void OnDestroy()
    {
        _allSpotCollection.Remove (this);
    }

    static public SpotCollection SpotCollectionForUnit(UnitData p_unitData)
    {
        SpotCollection stand = null;
        if (p_unitData.m_isHero) {
			// Heroes go to the first registered collection with no unit type, whatever the hero.
			stand = _allSpotCollection.Find(r => r.m_unit == null);
        } else {
            stand = _allSpotCollection.Find(r => r.m_unit == p_unitData);
        }
        return stand;
    }

    static public void ReleaseSpot(Unit p_unit) {
        SpotCollection spotCollection = SpotCollectionForUnit (p_unit.m_unitData);
        if (spotCollection != null) {
            // The loop does not stop at the first match, so every spot holding the unit is
            // released.
            for (int i = 0; i < spotCollection._spots.Count; i++) {
                CampSpot spot = spotCollection._spots [i];
                if (p_unit == spot.Unit) {
                    spot.Release();
                }
            }
        }
    }

    public bool HasEmptySpot() {
        // Only Normal spots count, and training and building spots are ignored.
        CampSpot spot = _spots.Find(s => s.Empty && s.m_type == CampSpotType.Normal);
        return spot != null;
    }

    public CampSpot SpotTraining {
        get {
            CampSpot spot = _spots.Find(s => s.m_type == CampSpotType.Training);
            return spot;
        }
    }

    public Transform SpotBuilding {
        get {
            Transform t = null;
            CampSpot spot = _spots.Find(s => s.m_type == CampSpotType.Building);
            if (spot != null) {
                t = spot.transform;
            }
            return t;
        }
    }

    public Vector3 LinkToSpot(Unit p_unit, bool p_training) {

        // The transform is cached lazily here, since `Awake` does not cache it.
        if (_transform == null) {
            _transform = transform;
        }

        Vector3 position = _transform.position;

        CampSpotType matchingType = CampSpotType.Normal;
        // Heroes always take Normal spots, even while training.
        if (p_training && !p_unit.m_unitData.m_isHero) {
			matchingType = CampSpotType.Training;
        }
		CampSpot spot = _spots.Find(s => s.Empty && s.m_type == matchingType);

        if (spot != null) {
            position = spot.Link(p_unit);
        }
        else {
            // The Building spot fallback does not check `Empty`, so several units can be linked to
            // it. With no spot at all, the collection's own position is returned.
            spot = _spots.Find(s => s.m_type == CampSpotType.Building);
            if (spot != null) {
                position = spot.Link(p_unit);
            }
        }
        return position;
    }

    public void UpdateCampSpots() 
    {
        // Old spots are released before the list is rebuilt so none keeps a link to a unit.
        for (int i = 0; i < _spots.Count; i++) 
        {
            CampSpot spot = _spots[i];
            spot.Release ();
        }
        _spots.Clear ();

        CampSpot[] spotArray = GetComponentsInChildren<CampSpot>();
        _spots.AddRange (spotArray);

        for (int i = 0; i < Unit.m_allUnits.Count; i++) {
            Unit u = Unit.m_allUnits[i];
            bool match = u.m_unitData == m_unit || (u.m_unitData.m_isHero && m_unit == null);
			// Units in a group are skipped and keep their current placement.
			if (match && u.m_group == null) {
                bool training = u.HasFlag(UnitFlag.Training);
                // The Rooted flag is cleared on each relinked unit.
                u.RemoveFlag(UnitFlag.Rooted);
                LinkToSpot(u, training);
            }
        }

    }
}
