using UnityEngine;

/// <summary>
/// UnitFlagUpdate Event.
/// </summary>
public class UnitFlagUpdateEvent
{
	public UnitFlag m_flag;

	public UnitFlagUpdateEvent(UnitFlag p_flag)
	{
		m_flag = p_flag;
	}
}
