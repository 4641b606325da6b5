/*
 * Plays a sequence for a squad once, after Trigger has been called and no unit in the squad's
 * group is frozen. The sequence context holds caller-supplied values plus "destination" and
 * "origin". Destination is this object's position. Origin is the hero unit's position, or the
 * group centroid when no hero is found.
 */
using System.Collections.Generic;
using EVDENIX;
using UnityEngine;

public class SquadContainer : MonoBehaviour
{
	public SequenceData m_sequence;

	private Dictionary<string, object> _context = new Dictionary<string, object>();

	private Squad _squad;

	private bool _done;

	private bool _triggered;

	public void Init(Squad p_squad)
	{
		this._squad = p_squad;
	}

	public void Trigger()
	{
		this._triggered = true;
	}

	public void AddContextValue(string p_key, object p_value)
	{
		this._context[p_key] = p_value;
	}

	private void Update()
	{
		if (this._triggered && !this._done && !this._squad.m_group.OneUnitHasFlag(UnitFlag.Frozen))
		{
			// Setting _done first makes the sequence play at most once.
			this._done = true;
			if (this._squad != null && this._squad.m_group != null)
			{
				Unit unit = this._squad.m_group.m_units.Find((Unit u) => u.m_unitData.m_isHero);
				Vector3 position = this._squad.m_group.m_move.Centroid;
				if (unit != null)
				{
					position = unit.m_transform.position;
				}
				// Add throws on an existing key, so callers must not set "destination" or "origin"
				// through AddContextValue.
				this._context.Add("destination", base.transform.position);
				this._context.Add("origin", position);
				SequenceSystem.PlaySequence(this.m_sequence, this._context, this._squad.m_group, this._squad.m_group.m_transform, null);
			}
		}
	}
}
