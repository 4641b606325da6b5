/*
 * Holds one position snapshot of units: a FrameRecord is a list of FrameUnit entries, each pairing
 * a unit id with its world position. Both classes can be built from parsed JSON lists and
 * dictionaries and can turn themselves back into such lists and dictionaries. The position travels
 * as the text form produced by Vector3.ToString, and EVDENIX.Unity.Utils.ParseVector3 reads it
 * back. m_recordRate sets how many frames separate two snapshots.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class FrameUnit
{
	public int		m_id;
	public Vector3	m_pos;
	
	public FrameUnit(int p_id, Vector3 p_pos)
	{
		m_id = p_id;
		m_pos = p_pos;
	}
	
	public FrameUnit(IDictionary p_dic)
	{
		m_id = int.Parse( p_dic["id"].ToString() );
		m_pos = EVDENIX.Unity.Utils.ParseVector3( p_dic["pos"].ToString() );
	}

	public Dictionary<string, object> JSON ()
	{
		return new Dictionary<string, object> () 
		{	
			{ "id", m_id },
			{ "pos", m_pos.ToString () }
		};
	}
}

public class FrameRecord
{
	public List<FrameUnit>	m_unitPos 	= new List<FrameUnit> ();
	/// <summary>
	/// Shared by recording and playback: a snapshot is taken on each frame that is a multiple of
	/// this value, so frame 30 maps to snapshot 3.
	/// </summary>
	public static int		m_recordRate= 10;
	
	public FrameRecord () { }
	
	/// <summary>
	/// Each list element is expected to be a dictionary holding "id" and "pos".
	/// </summary>
	public FrameRecord (IList p_list)
	{
		for (int i = 0; i < p_list.Count; i++) 
		{
			IDictionary dic = p_list[i] as IDictionary;
			m_unitPos.Add( new FrameUnit(dic) );
		}
	}
	
	public List<object> JSON ()
	{
		List<object> ret = new List<object> ();
		
		for (int i = 0; i < m_unitPos.Count; i++) 
		{
			FrameUnit fu = m_unitPos[i] as FrameUnit;
			ret.Add (fu.JSON () );
		}

		return ret;
	}
	
	public void AddRecord (int p_id, Vector3 p_pos)
	{
		m_unitPos.Add( new FrameUnit (p_id, p_pos) );
	}
}
