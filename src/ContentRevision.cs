using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using EVDENIX;
using MiniJSON;

/// <summary>
/// Keeps one content block's raw JSON and its last_update_at stamp, which is 0 until some data has
/// been loaded.
/// </summary>
public class ContentRevision
{
	private int	_timestamp = 0;
	private string _json = null;

	public int		Timestamp { get { return _timestamp; } }
	public string 	JSON { get { return _json; }}

	// Loading From local data.
	// [@Param] p_dic -> JSON obj recieved from request.
	public void		LoadData(string p_dic)
	{
		_json = p_dic;

		IDictionary data = Json.Deserialize(p_dic) as IDictionary;

		// The stamp is read here because ParseData with p_saveJson false stores nothing.
		if (data.Contains("last_update_at"))
			_timestamp = int.Parse(data["last_update_at"].ToString());

		ParseData (data, false);
	}

	// Server answers are parsed and kept
	public void		ParseData(IDictionary p_data)
	{
		ParseData (p_data, true);
	}

	// Parsing common elements for all content revisions
	// save JSON if necessary
	public virtual void		ParseData(IDictionary p_data, bool p_saveJson)
	{
		if(p_saveJson)
		{
			if (p_data.Contains("last_update_at"))
				_timestamp = int.Parse(p_data["last_update_at"].ToString());

			_json = Json.Serialize(p_data);
		}
	}
}
