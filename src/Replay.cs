/*
 * Records, stores and plays back a battle as a Replay event log. A battle records input commands
 * stamped with their frame plus position snapshots taken every FrameRecord.m_recordRate frames.
 * JSON bundles these with army dictionaries captured at construction, and SendReplay uploads the
 * result compressed and encrypted. For playback, the metadata constructor fills list fields from a
 * server dictionary. LoadData later fills the armies, commands and snapshots from the downloaded
 * file and sets DataLoaded. ReplayFrame then steers each unit from one snapshot position toward
 * the next.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using MiniJSON;

public class Replay : EventLog
{
	/// <summary>
	/// DictionaryIsValid requires all of these keys before the dictionary constructor reads any
	/// fields.
	/// </summary>
	static List<string> _mandatoryKeys = new List<string>() 
	{
	    "id",
		"map_name_key",
		"created_at",
		"passive_user_is_victorious", 
		"active_user",
		"url",
		"passive_user_loot"
	};

    public string                   m_id;
    public int                      m_index             = 0;
    public string                   m_fileUrl;
    public Price                    m_passiveUserLoot;
    public Map			            m_map;
	
    public string		            m_userActiveName;
	public bool			            m_userPassiveWin;

    public BattleType               m_battleType;

    public List<CommandData>        m_commands = new List<CommandData>();

    List<FrameRecord>		        _frames = new List<FrameRecord>();
    public Army				        m_userPassiveArmy, 
                                    m_userActiveArmy;
    IDictionary				        _userPassiveArmyDic,
					                _userActiveArmyDic;

    public PVEStageData             m_fakeReplay;

    public Price m_unharvestedMoney;
    public int   m_leaguePoint;

	public BattleResult m_result;

    public Replay (Army p_userPassiveArmy, Army p_userActiveArmy)
	{
        m_type = EventLog.EventType.Replay;

        // Only ConquestPVE, Campaign and RaidPVE battles with current stage data use the stage's
        // unit level for the passive army; otherwise it stays 0.
        int unitsLevel = 0;
        if (Session.BattleCurrent != null)
        {
            if (Session.PVEStageDataCurrent != null)
            {
                BattleType battleType = Session.BattleCurrent.GetBattleType ();
                if (battleType == BattleType.ConquestPVE || 
                    battleType == BattleType.Campaign || 
                    battleType == BattleType.RaidPVE)
                {
                    unitsLevel = Session.PVEStageDataCurrent.m_unitsLevel;
                }
            }
        }

        m_userPassiveArmy = p_userPassiveArmy;
		m_userActiveArmy  = p_userActiveArmy;

		// The armies are serialized now, so later changes to the Army objects do not reach the
		// saved replay.
		_userPassiveArmyDic = m_userPassiveArmy.JSON ( true, unitsLevel );
		_userActiveArmyDic  = m_userActiveArmy.JSON ( false, 0 );

        m_unharvestedMoney = new Price ();
	}

	public Replay (string p_id, 
				   int p_date,
				   string p_userActiveName,
				   string p_mapId, 
				   bool p_userPassiveWin)
	{
        m_type = EventLog.EventType.Replay;

        m_id = p_id;
		m_date = p_date;
		m_userActiveName = p_userActiveName;
		m_map = Session.AllMaps.Find((Map m) => m.m_nameKey == p_mapId);
		m_userPassiveWin = p_userPassiveWin;
        m_unharvestedMoney = new Price ();
    }

	public Replay(IDictionary p_dictionary)
	{
        m_type = EventLog.EventType.Replay;

		// If a mandatory key is missing, every field except m_type keeps its default value.
		if (DictionaryIsValid (p_dictionary)) 
		{
			m_id = p_dictionary ["id"].ToString ();

            m_index = int.Parse(p_dictionary ["battle_plan_index"].ToString ());
            m_map = Session.AllMaps.Find((Map m) => m.m_nameKey == p_dictionary ["map_name_key"].ToString () );
			m_date = int.Parse ( p_dictionary [ "created_at" ].ToString () );
			m_userPassiveWin = bool.Parse (p_dictionary ["passive_user_is_victorious"].ToString ());
			m_userActiveName = p_dictionary ["active_user"].ToString ();
			m_fileUrl = p_dictionary ["url"].ToString ();
			m_passiveUserLoot = new Price (p_dictionary ["passive_user_loot"] as IDictionary);
			m_unharvestedMoney = new Price (p_dictionary ["passive_user_auto_harvest"] as IDictionary);

            if (p_dictionary.Contains("passive_user_league_points"))
            {
                var t = p_dictionary["passive_user_league_points"];
                if (t != null)
                {
                    m_leaguePoint = int.Parse(t.ToString());
                }
            }

            string gameType = p_dictionary ["game_type"].ToString ();
            // Any "game_type" other than "conquest:pvp" is treated as RaidPVP.
            m_battleType = BattleType.RaidPVP;
            if (gameType == "conquest:pvp")
            {
                m_battleType = BattleType.ConquestPVP;
            }
        }
	}

    /// <summary>
    /// Returns a numbered glyph for plan index 0, 1 or 2 only when a multi-plan option is unlocked
    /// and the map's battle plan holds more than one plan; otherwise it returns an empty string.
    /// </summary>
    public string Number
    {
        get
        {
            string result = string.Empty;

            if (Session.UserCurrent.OptionsUnlocked.Contains("multi_plan_2") ||
                Session.UserCurrent.OptionsUnlocked.Contains("multi_plan_3"))
            {
                Battleplan battleplan = Session.UserCurrent.GetBattleplan(m_map.m_nameKey);
                if (battleplan.m_plans.Count > 1)
                {
                    if (m_index == 0)
                    {
                        result = "➊";
                    }
                    else if (m_index == 1)
                    {
                        result = "➋";
                    }
                    else if (m_index == 2)
                    {
                        result = "➌";
                    }
                }
            }
            
            return result;
        }
    }

    bool _dataLoaded;
    public bool DataLoaded
    {
        get
        {
            return _dataLoaded;
        }
    }

    public static bool DictionaryIsValid (IDictionary p_dictionary)
    {
        bool valid = true;

        // Every key is checked without stopping early; the result is false if any one is absent.
        for (int i = 0; i < _mandatoryKeys.Count; i++) 
        {
            string key = _mandatoryKeys[i];
            if(p_dictionary.Contains(key) == false)
            {
                valid = false;
            }
        }

        return valid;
    }

	public void Reset ()
	{
		// Resets every recorded command so the same replay can be run again.
		for (int i = 0; i < m_commands.Count; i++) 
		{
            CommandData cd = m_commands[i];
            cd.Reset();
		}
	}

    public void Record(CommandData p_command)
    {
        // The command is stamped with the frame it was issued on, which ties playback timing to
        // frame numbers.
        p_command.Frame = CommandSystem.CurrentFrame;
        m_commands.Add(p_command);
    }

	public void RecordFrame ()
	{
        // Snapshot n is assumed to come from frame n × m_recordRate, so this must be called on
        // every frame from frame 0 without skipping a multiple.
        if ( CommandSystem.CurrentFrame % FrameRecord.m_recordRate == 0 )
		{
            FrameRecord fr = new FrameRecord();
            
            for (int i = 0; i < Unit.m_allUnits.Count; i++)
            {
                Unit u = Unit.m_allUnits[ i ];

                // Units can get destroyed without destroying from list
                if (u != null && u.m_transform != null)
                {
                    fr.AddRecord(u.m_id, u.m_transform.position);
                }
            }

            _frames.Add (fr);
		}
	}

	public void ReplayFrame ()
	{
        if ( CommandSystem.CurrentFrame % FrameRecord.m_recordRate == 0 )
		{
            // With a rate of 10, frame 30 reads snapshot 3 as the start and snapshot 4 as the
            // target. On the last snapshot both are the same, so units hold their position.
            int index = CommandSystem.CurrentFrame / FrameRecord.m_recordRate;
            if ( index < _frames.Count )
            {
                FrameRecord to = _frames[ index ];
                FrameRecord fr = _frames[ index ];
                if ( index + 1 < _frames.Count ) 
                {
                    fr = _frames[ index + 1 ];
                }
                
                for (int i = 0; i < to.m_unitPos.Count; i++)
                {
                    FrameUnit from = to.m_unitPos[ i ];

                    FrameUnit end = fr.m_unitPos.Find ( 
                        (FrameUnit f) => 
                        { 
                            return ( f.m_id == from.m_id ); 
                        } 
                    );

                    // Unit with no end position
                    if ( end == null )
                    {
                        // A unit absent from the next snapshot gets a destination equal to its
                        // current snapshot position.
                        end = from;
                    }
                    
                    Unit u = Unit.m_allUnits.Find 
                    ( 
                        (Unit un) => 
                        { 
                            return ( un.m_id == from.m_id ); 
                        } 
                    );
                    
                    if (u != null && u.m_transform != null)
                    {
                        // Units for which HasFlag reports the Teleporting or OnTurtle mask are not
                        // moved by replay data.
                        if (!u.HasFlag(UnitFlag.Teleporting | UnitFlag.OnTurtle))
                        {
                            u.m_move.SetReplayDestination(from.m_pos, end.m_pos);
                        }
                    }
                }
            }
		}
	}

	public void LoadData (IDictionary p_dictionary)
	{
        m_userPassiveArmy = ParserArmy.ParseArmy ( p_dictionary[ "userPassiveArmy" ] as IDictionary, TeamPlayer.Passive );
        m_userActiveArmy = ParserArmy.ParseArmy ( p_dictionary[ "userActiveArmy" ] as IDictionary, TeamPlayer.Active );

        m_commands.Clear();
        IEnumerable commands = p_dictionary["commands"] as IEnumerable;
        // Each command entry must be a Dictionary<string, object>, because the foreach casts every
        // element to that type.
        foreach( Dictionary < string, object > data in commands )
        {
            CommandData cmd = new CommandData(data);
            m_commands.Add(cmd);
        }

        _frames.Clear();
        IList frames = p_dictionary[ "frames" ] as IList;
        for (int i = 0; i < frames.Count; i++) 
		{
			IList frameData = frames[ i ] as IList;
            FrameRecord fr = new FrameRecord(frameData);
            _frames.Add (fr);
		}

        // Set only after all three sections are parsed; ReplayRequester uses this to decide
        // whether a download is needed.
        _dataLoaded = true;
    }	
	
	public string JSON ()
	{
        // Commands
        List<IDictionary> commandsData = new List<IDictionary>();
        for (int i = 0; i < m_commands.Count; i++)
        {
            CommandData cd = m_commands[i];

            var dict = cd.Dictionary;

            if (dict != null)
            {
                commandsData.Add(dict);
            }
		}

		List<object> framesData = new List<object> ();
		for (int i = 0; i < _frames.Count; i++) 
		{
			FrameRecord fr = _frames[i];
			framesData.Add( fr.JSON() );
		}

		// The army entries are the dictionaries stored by the recording constructor, not
		// re-serialized from m_userPassiveArmy or m_userActiveArmy.
		return ( MiniJSON.Json.Serialize( new Dictionary<string, object> () 
		{
			{ "userPassiveArmy", _userPassiveArmyDic },
			{ "userActiveArmy", _userActiveArmyDic },
			{ "commands", commandsData },
			{ "frames", framesData }
		} ) );
	}
	
	public void SendReplay ()
	{
        // Nothing is sent unless upload info is pending; the request's callback clears that info
        // once the PUT completes.
        if (Session.ReplayUploadInfo != null)
        {
            string uncryptedData = JSON ();
            ReplayUploadInfo replayUploadInfo = Session.ReplayUploadInfo;

            string tempFilePath = PathManager.PersistentDataPath + replayUploadInfo.m_uploadFileName;
            // The gzip helper writes to a file, so the temporary file exists only to get the
            // compressed bytes. The bytes are then encrypted, which reverses the
            // decrypt-then-uncompress order used when a replay is loaded.
            EVDENIX.Unity.GzipUtil.CompressToFile (uncryptedData, tempFilePath);
            
            byte[] fileBytes = System.IO.File.ReadAllBytes (tempFilePath);
            
            byte[] cryptedFile = CryptoSystem.EncryptionBytes (fileBytes);

            HTTP.Request request = new HTTP.Request ("PUT", replayUploadInfo.m_uploadURL, cryptedFile);

            request.Send (
                (HTTP.Request putRequest) => 
                {
                    Session.ReplayUploadInfo = null;
                }
            );

            // Deleting the file right away is fine, because the encrypted bytes are already held
            // in memory by the request.
            System.IO.File.Delete (tempFilePath);
        }
    }
}
