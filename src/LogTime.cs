/*
 * Times named sections of work. StartLog starts a stopwatch under a key, and StopLog stops it and
 * rewrites a log file with every timing recorded so far. The static calls go through the instance
 * set in Awake, so that component must have awoken first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

public class LogTimeData
{
	public System.Diagnostics.Stopwatch m_stopWatch;
	public string                       m_key;
}

public class LogTime : MonoBehaviour
{
	private static          LogTime                      _instance;
	private         Dictionary<string, LogTimeData>      _dic  = new Dictionary<string, LogTimeData>();
	/// <summary>
	/// Keeps every start in order, repeated keys included, while _dic holds only the latest entry
	/// per key, so StopLog stops only the newest one.
	/// </summary>
	private         List<LogTimeData>                    _logs = new List<LogTimeData>();

	private void Awake()
	{
		_instance = this;
	}
	
	private void SaveLogs()
	{
		// The name uses the day of the year, so each save overwrites that day's file with the full
		// list.
		string         path = Application.persistentDataPath + "/log-" + System.DateTime.Today.DayOfYear +".txt";
		
		FileStream fileStream = File.Create(path);
		StreamWriter writer = new StreamWriter(fileStream);

		string serializeObject = string.Empty;
		
		for (int i = 0; i < _logs.Count; i++)
		{
			LogTimeData data = _logs[i];
			// Entries that are still running are written with their current elapsed time.
			serializeObject += data.m_key + " = " + data.m_stopWatch.ElapsedMilliseconds + "\n";
		}
		
		writer.Write(serializeObject);
				
		writer.Close();
	}
	
	public static void StartLog(string p_key)
	{
		LogTimeData data = new LogTimeData();
		data.m_stopWatch = System.Diagnostics.Stopwatch.StartNew();
		data.m_key = p_key;
				
		_instance._logs.Add(data);
				
		_instance._dic[p_key] = data;
	}
	
	public static void StopLog(string p_key)
	{
		if (_instance._dic.ContainsKey(p_key))
		{
			_instance._dic[p_key].m_stopWatch.Stop();
			_instance.SaveLogs();
		}
		else
		{
			UnityEngine.Debug.Log("Key not found " + p_key);
		}		
	}
}
