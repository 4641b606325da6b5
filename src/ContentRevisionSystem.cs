/*
 * Holds four content revision objects (league, unit, economy and conquest reward) as statics and
 * restores them from cr.dat once PathManager is ready. SaveLocal writes their cached JSON back to
 * that file. BatchSync queues one request per content type with its last_update_at timestamp. Only
 * the last request carries the caller's delegate, and nothing is sent until
 * RequestManager.BatchSend, which Sync calls.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using EVDENIX.Unity;

public class ContentRevisionSystem : MonoBehaviour
{
	public static string DataPath = null;
	private static ContentRevisionSystem _instance = null;
	
	public static LeagueContent			m_leagueData;
	public static UnitContent			m_unitData;
	public static EconomyContent		m_economyData;
	public static ConquestRewardContent	m_conquestRewardData;
	
	void Awake()
	{
		_instance = this;

		// Each Awake replaces the statics with fresh, empty objects, whose timestamps start at 0
		// until data is loaded.
		m_leagueData = new LeagueContent();
		m_unitData = new UnitContent();
		m_economyData = new EconomyContent();
		m_conquestRewardData = new ConquestRewardContent();
	}
	
	IEnumerator Start()
	{
		do
			yield return new WaitForEndOfFrame();
		while (!PathManager.IsInitialized);

		DataPath = PathManager.PersistentDataPath + "cr.dat";
		LoadLocal();
	}
	
	void LoadLocal()
	{
		if (File.Exists(DataPath))
		{
			string data = File.ReadAllText(DataPath);

			// Each stored entry is a JSON string. LoadData parses it again and restores the
			// timestamp from its last_update_at.
			IDictionary dic = Json.Deserialize(data) as IDictionary;

			if (dic != null)
			{
				if (dic.Contains("league"))
					m_leagueData.LoadData(dic["league"].ToString());

				if(dic.Contains("unit"))
					m_unitData.LoadData(dic["unit"].ToString());

				if(dic.Contains("economy"))
					m_economyData.LoadData(dic["economy"].ToString());

				if(dic.Contains("conquest"))
					m_conquestRewardData.LoadData(dic["conquest"].ToString());
			}
		}
	}

	public static void	SaveLocal()
	{
		if (_instance != null)
		{
			// The file is replaced whole, and content types with no JSON yet are left out.
			if (File.Exists(DataPath))
				File.Delete(DataPath);

			Dictionary<string, string> dic = new Dictionary<string,string>();

			if(!string.IsNullOrEmpty(m_leagueData.JSON))
				dic.Add("league", m_leagueData.JSON);

			if(!string.IsNullOrEmpty(m_unitData.JSON))
				dic.Add("unit", m_unitData.JSON);
			
			if(!string.IsNullOrEmpty(m_economyData.JSON))
				dic.Add("economy", m_economyData.JSON);

			if(!string.IsNullOrEmpty(m_conquestRewardData.JSON))
				dic.Add("conquest", m_conquestRewardData.JSON);

			string data = Json.Serialize(dic);

			File.WriteAllText(DataPath, data);
		}
	}
	/// <summary>
	/// Needs an instance that has already run Awake.
	/// </summary>
	public static void SyncContent(Action<IDictionary, bool> p_delegate)
	{
		_instance.Sync(p_delegate);
	}
	
	void Sync(Action<IDictionary, bool> p_delegate)
	{
		BatchSync(p_delegate);

		RequestManager.BatchSend();
	}

	/// <summary> Batchs all the economy-related sync. <para>Note: Batch doesn't send the batched request.</para></summary>
	/// <param name="p_delegate">The delegate for the 'end of the batch'.</param>
	public static void BatchSync(Action<IDictionary, bool> p_delegate = null)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		// An unloaded content type sends 0 as its last update time.
		parameters.Add("last_update_at", m_economyData.Timestamp);
		RequestManager.BatchEvent("content_revision_exchange_rate", parameters, null);

		Dictionary<string, object> parameters2 = new Dictionary<string, object>();
		parameters2.Add("last_update_at", m_leagueData.Timestamp);
		RequestManager.BatchEvent("content_revision_league", parameters2, null);

		Dictionary<string, object> parameters3 = new Dictionary<string, object>();
		parameters3.Add("last_update_at", m_unitData.Timestamp);
		RequestManager.BatchEvent("content_revision_unit", parameters3, null);

		Dictionary<string, object> parameters4 = new Dictionary<string, object>();
		parameters4.Add("last_update_at", m_conquestRewardData.Timestamp);
		// The delegate is attached only to this last event, so it fires once for the whole batch.
		RequestManager.BatchEvent("content_revision_conquest_reward", parameters4, p_delegate);
	}
}
