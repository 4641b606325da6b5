/*
 * Holds the signed-in player's account state and persists a small part of it on disk. UnitStock
 * tracks one unit type's count and training deadline, publishing begin and end events through
 * NotificationSystem. User keeps unlocks, armies, per-map battleplans, tutorial progress and
 * pending upgrade animations; several of its methods read Session.UserCurrent rather than this
 * instance. SaveLocal writes a few fields as JSON, encrypted by CryptoSystem and wrapped by
 * BinaryFormatter, and LoadLocal reverses those steps. TutoState and the upgrade methods call
 * SaveLocal after each change.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX.Unity;
using System.Collections;
using System;
using System.Xml.Serialization ;
using System.Runtime.Serialization ;
using System.Runtime.Serialization.Formatters.Binary ;
using System.IO ;
using MiniJSON ;

// Represents a squad model
public class UnitStock
{
	private UnitData _unitData = null ;
	private int _number = 0 ;
	/// <summary>
	/// Due timestamp of the unit in training: positive means one is in production, TrainingEnd sets
	/// -1, and 0 means none was started.
	/// </summary>
	private int _newUnitAt = 0 ;

	/// <summary>
	/// Publishes a training-begin event when the given deadline is still ahead, so a restored stock
	/// re-announces ongoing training.
	/// </summary>
	public UnitStock (UnitData p_unitData, int p_number, int p_newUnitAt)
	{
		_unitData = p_unitData ;
		_number = p_number ;
		_newUnitAt = p_newUnitAt ;
		
		if (TrainingTimeLeft > 0)
		{
			NotificationSystem.Publish(new CampTrainingBeginEvent(_unitData)) ;
		}
	}

	/// <summary>
	/// Seconds until the deadline: due at 1000 with the clock at 990 gives 10. It turns negative
	/// once the deadline passes and is 0 when nothing trains.
	/// </summary>
	public double TrainingTimeLeft
	{
		get
		{
			if (UnitInProduction)
				return _newUnitAt - Utils.TimestampDouble(true) ;
			return (0) ;
		}
	}
		
	public bool UnitInProduction
	{
		get
		{
			return (_newUnitAt > 0) ;
		}
	}
	
	public UnitData UnitData
	{
		get { return _unitData ; }
	}
		
	public int Number
	{
		get { return _number ; }
	}
	
	public void SetNumber(int p_number)
	{
		_number = Mathf.Max (p_number, 0) ;
	}

	public IDictionary JSON()
	{
		return new Dictionary<string, object>()
		{
			{ "quantity", _number },
			{ "unit_name_key", _unitData.m_nameKey },
		} ;
	}
	
	/// <summary>
	/// Adds exactly one unit and marks the stock idle before announcing the end.
	/// </summary>
	public void TrainingEnd()
	{
		_newUnitAt = -1 ;
		++_number ;
		NotificationSystem.Publish(new CampTrainingEndEvent(_unitData)) ;
	}
	
	public void TrainingBegin(int p_time)
	{
		// The deadline is the whole-second timestamp plus p_time, so 500 plus 60 gives 560.
		_newUnitAt = Utils.Timestamp(true) + p_time ;
		NotificationSystem.Publish(new CampTrainingBeginEvent(_unitData)) ;
	}
	
	public static void Decrease(UnitData p_unitData, int p_number)
	{
		// Nothing happens when the roster holds no stock for this unit; otherwise the count drops
		// without the zero floor that SetNumber applies.
		UnitStock stock = Roster.GetStock(p_unitData) ;
		if (stock != null)
			stock._number -= p_number ;
	}
}

// Represents any change in user data
public class UserUpdateEvent
{
}

// Allows only the plain string stored in the user file
sealed class UserDataBinder : SerializationBinder
{
	/// <summary>
	/// Throws for every type name the formatter asks it to resolve.
	/// </summary>
	public override Type BindToType(string assemblyName, string typeName)
	{
		throw new SerializationException("Unexpected type in user data") ;
	}
}

// Represents a user's ingame account
public class User
{
	/// <summary>
	/// Evaluated once, on the type's first use, from PathManager's path at that moment, so a
	/// PathManager must already have run Awake. Before its path loads, this is "/user.dat".
	/// </summary>
	public static string DataPath = PathManager.PersistentDataPath + "user.dat";

	public bool GameServiceChecked { get; set ; }
	
	public string NickName { get ; set ; }
	
	public bool m_postTuto = false ;
	
	public bool ShouldOpenTent { get ; set ; }
	public bool ShouldOpenForge { get ; set; }
	
	// Login Status
	public LoginStatus LoginState { get ; set ; }
	
	// Currency
	public BankAccount Bank { get ; set ; }
	
	// Units
	public List<string> OptionsUnlocked { get ; set ; }
	public List<string> BuildingsUnlocked { get ; set ; }
	public List<int> m_turtlesBuilt = new List<int>() ;
	
	// Squads
	public Roster UnitRoster { get ; set ; }
	public List<UnitData> m_unlockedUnits = new List<UnitData>() ;
	
	// Camps
	public List<Camp> m_camps = new List<Camp>() ;
	
	// Active army
	public Army ActiveArmy { get ; set ; }

	// Plan
	public List<Battleplan> m_plans = new List<Battleplan>() ;

	public List<string> m_tutorialCompleted = new List<string>() ;

	public List<Storage> m_storages = new List<Storage>()
	{
		new Storage(CurrencyType.Freemium1,0,1,-1)
	} ;

	public List<Mine> m_mines = new List<Mine>()
	{
		new Mine(CurrencyType.Freemium1,0,1,-1,0,null)
	} ;

	// Hero training ground (hero_tent_get)
	public HeroTent m_heroTent ;

	// Replay
	public List<Map> m_replayFlags = new List<Map>() ;
	public bool m_replayNew = false ;
	public int m_replayNewFilter = 0 ;
	public int m_replayTimestampLastReceived = 0 ;
	public long LastNewRead { get ; set ; }

	// Masterlock
	public int MasterLockLevel { get ; set ; }

	public int Trophies { get ; set ; }

	public User()
	{
		ActiveArmy = new Army(string.Empty) ;
		UnitRoster = new Roster() ;
		Bank = new BankAccount() ;
		OptionsUnlocked = new List<string>() ;
		BuildingsUnlocked = new List<string>() ;
		MasterLockLevel = 2 ;
		_tutorialState = TutorialState.Undefined ;
	}

	public bool HasActiveArmy
	{
		get { return ActiveArmy.m_squads.Count > 0 ; }
	}
	
	public TeamPlayer Team
	{
		get
		{
			// Only these two states map to the active team; every other session state yields
			// Passive.
			if (Session.State == UserState.EditingActive || Session.State == UserState.PlayingActive)
			{
				return TeamPlayer.Active ;
			}
			else
			{
				return TeamPlayer.Passive ;
			}
		}
	}

	private Dictionary<Map, int> _planIndex = new Dictionary<Map, int>() ;

	public bool TutoShop
	{
		get
		{
			// True only while the hero shop purchase tutorial is unfinished and the current
			// campaign stage is ordered after the stage that unlocks the shop; a missing stage
			// gives false.
			bool val = false ;
			if (!Tutorial.TutorialCompleted("hero_shop_first_purchase"))
			{
				CampaignStage stageToPass = CampaignStage.CampaignStageUnlockingHeroShop() ;
				if (stageToPass != null && Session.CampaignCurrent != null)
					val = Session.CampaignCurrent.m_ordering > stageToPass.m_ordering ;
			}
			return val ;
		}
	}
	
	//
	// Tutorial
	//
	
	private TutorialState _tutorialState = TutorialState.Undefined ;
	public TutorialState TutoState
	{
		get { return _tutorialState ; }
		
		set
		{
			// Saving, the tutorial refresh and the update event run only on an actual change, so
			// assigning the same state does nothing.
			if (_tutorialState != value)
			{
				_tutorialState = value ;
				this.SaveLocal() ;
				Tutorial.UpdateTutorialData();
				NotificationSystem.Publish(new TutorialStateUpdateEvent()) ;
			}
		}
	}

	// The number of squads unlocked
	private int _nbTurtleUnlocked = 0 ;
	public int NbTurtleUnlocked {
		get {
			// The stored value is clamped to at least 1 and at most the squad cap: 0 reads as 1,
			// and 9 with a cap of 6 reads as 6.
			return Mathf.Clamp(_nbTurtleUnlocked,1,Session.Data.m_maxNbSquad) ;
		}
		set {
			_nbTurtleUnlocked = value ;
		}
	}

	//
	// Util
	//

	// Index Plan
	public int IndexPlanSelected
	{
		get {
			if ( _planIndex.ContainsKey( Session.MapCurrent ) )
			{
				return _planIndex[Session.MapCurrent] ;
			}
			return 0 ;
		}

		set
		{
			_planIndex[Session.MapCurrent] = value ;
		}
	}

	public int IndexPlan( Map p_map )
	{
		int v = 0 ;

		if ( _planIndex.ContainsKey(p_map) )
		{
			v = _planIndex[p_map] ;
		}

		return v ;
	}

	/// <summary>
	/// Searches Session.UserCurrent's plans, not this instance's. With duplicates the last match
	/// wins, and a missing map yields a new Battleplan that is not added to the list.
	/// </summary>
	public Battleplan GetBattleplan( string p_mapName )
	{
		Battleplan plan = null ;

		// Cherche le bon plan
		for ( int p = 0 ; p < Session.UserCurrent.m_plans.Count ; ++p )
		{
			Battleplan _plan = Session.UserCurrent.m_plans[p] ;
			
			if ( _plan.m_mapName == p_mapName )
			{
				plan = _plan ;
			}
		}

		// Pas de plan
		if ( plan == null )
		{
			plan = new Battleplan( p_mapName ) ;
		}

		return plan ;
	}
	
	/// <summary>
	/// An index of -1 or one beyond the list falls back to the first army, so 5 with three armies
	/// returns the one at 0; an empty battleplan gives null.
	/// </summary>
	public Army GetPlan( string p_mapName , int p_index = -1 )
	{
		Army plan = null ;

		Battleplan battleplan = GetBattleplan( p_mapName ) ;

		if ( battleplan.m_plans.Count > 0 )
		{		
			int index = 0 ;
			
			if ( p_index >= 0 && p_index < battleplan.m_plans.Count )
			{
				index = p_index ;
			}
			
			plan = battleplan.m_plans[ index ] ;
		}
		
		return plan ;
	}
	
	public void UpdatePlanIndex( string p_mapName )
	{
		// Cherche le bon plan
		Battleplan plan = GetBattleplan( p_mapName ) ;

		// Rewrites each army's m_index to its list position so indexes match list order.
		for ( int p = 0 ; p < plan.m_plans.Count ; ++p )
		{
			Army army = plan.m_plans[p] ;
			
			army.m_index = p ;
		}
	}

	// Plan
	public void AddPlan( Army p_army )
	{
		// Ajoute un plan
		if ( p_army != null && p_army.m_map != null )
		{
			// A fresh Battleplan from GetBattleplan is registered here before the army is
			// appended; an army without a map is ignored.
			Battleplan plan = GetBattleplan( p_army.m_map.m_nameKey ) ;

			if ( ! Session.UserCurrent.m_plans.Contains(plan) )
			{
				Session.UserCurrent.m_plans.Add(plan) ;
			}
			
			plan.m_plans.Add( p_army ) ;
		}
	}
	
	//
	// Cleaning
	//
	
	public void CleanAuth( bool p_token, bool p_credentials )
	{
		if (p_token)
			RequestManager.Instance.Token = null;
		
		if (p_credentials)
		{
			AuthenticationSystem.UserPassword = null;
			AuthenticationSystem.UserID = null ;
		}
		
		// Authentication is always reset and the file saved, even when neither flag is set.
		AuthenticationSystem.IsAuthenticate = false ;
		Session.UserCurrent.SaveLocal() ;
	}
	
	//
	// Local File
	//

	public void LoadLocal()
	{
		// Reverses SaveLocal: the binary formatter yields one string, CryptoSystem decrypts it and
		// MiniJSON parses it. When no file exists, every field stays unchanged.
		if (System.IO.File.Exists(DataPath))
		{
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new UserDataBinder();
			FileStream file = File.Open(DataPath,FileMode.Open);

			// Conversion
			string data = (string)bf.Deserialize(file);
			string decryption = CryptoSystem.Decryption(data);
			file.Close();
			IDictionary dic = Json.Deserialize(decryption) as IDictionary ;
			
			// Each key is optional. The tutorial field is written directly rather than through
			// TutoState, so loading neither saves nor publishes; Enum.Parse and long.Parse throw
			// on values they cannot read.
			if (dic != null)
			{
				// Tuto
				if (dic.Contains("tuto"))
					_tutorialState = (TutorialState)(Enum.Parse(typeof(TutorialState),dic["tuto"].ToString())) ;
				
				// Identifiant
				if (dic.Contains("id"))
					AuthenticationSystem.UserID = dic["id"].ToString();
				
				// Mot de passe
				if (dic.Contains("password"))
					AuthenticationSystem.UserPassword = dic["password"].ToString();
				
				// Langue
				if (dic.Contains("language"))
					PushManager.Language = dic["language"].ToString();
				
				// Token
				if (dic.Contains("token") && dic["token"] != null)
					RequestManager.Instance.Token = dic["token"].ToString();
				
				// Replays
				if (dic.Contains("lastNew"))
					LastNewRead = long.Parse(dic["lastNew"].ToString());
				
				// Upgrades
				if (dic.Contains("upgrades"))
				{
					_upgradeAnimations = new Dictionary<string, int>();
					// Upgrades are a JSON array held inside a string, each entry "name:end";
					// "forge:5000" maps forge to 5000, and entries that do not split into exactly
					// two parts are skipped.
					IList upgrades = Json.Deserialize(dic["upgrades"].ToString()) as IList;
					for (int j=0;j<upgrades.Count;j++)
					{
						string[] infos = upgrades[j].ToString().Split(':');
						if (infos.Length == 2)
						{
							_upgradeAnimations.Add(infos[0].ToString(),int.Parse(infos[1].ToString()));
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The file is deleted and recreated on every call, holding a single encrypted JSON string of
	/// string fields.
	/// </summary>
	public void SaveLocal()
	{
		// FIX CARACTERE SPECIAUX DANS LES SAUVEGARDES
		if (File.Exists(DataPath))
			File.Delete(DataPath);
		
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Create(DataPath);

		Dictionary<string,string> fields = new Dictionary<string, string>() ;
		// Null credentials and a null language are left out, so LoadLocal then keeps whatever
		// values those systems already hold.
		if (AuthenticationSystem.UserID != null)
			fields.Add("id",AuthenticationSystem.UserID) ;
		
		if (AuthenticationSystem.UserPassword != null)
			fields.Add("password",AuthenticationSystem.UserPassword) ;
		
		if (PushManager.Language != null)
			fields.Add("language",PushManager.Language) ;
		
		if (_upgradeAnimations != null && _upgradeAnimations.Count > 0)
		{
			List<string> upgrades = new List<string>();
			foreach (KeyValuePair<string,int> pair in _upgradeAnimations)
			{
				upgrades.Add(pair.Key + ":" + pair.Value.ToString());
			}
			
			fields.Add("upgrades",Json.Serialize(upgrades));
		}
		
		// The tutorial state and lastNew are always written; the token is written only when
		// non-empty.
		fields.Add("tuto",this.TutoState.ToString()) ;
		
		if (!string.IsNullOrEmpty(RequestManager.Instance.Token))
			fields.Add("token",RequestManager.Instance.Token) ;
		
		fields.Add("lastNew",LastNewRead.ToString()) ;

		string data = Json.Serialize(fields) ;
		string encryption = CryptoSystem.Encryption(data);

		bf.Serialize(file, encryption);
		file.Close();
	}
	
	//
	// Upgrades
	//

	// Un upgrades n'est à ce stade pas compatible avec le tuto, on ne démarre l'animation que lorsque le tuto est complété
	private Dictionary<string, int> _upgradeAnimations ;
	
	public void AddAnimationUpgradeData(string p_name, int p_upgradeEnd)
	{
		// Recorded only once the current user's tutorial is done; a repeated name overwrites its
		// end time, and each record is saved to disk.
		if (Session.UserCurrent.TutoState == TutorialState.Done)
		{
			if (_upgradeAnimations == null)
				_upgradeAnimations = new Dictionary<string, int>();

		
			_upgradeAnimations[p_name] = p_upgradeEnd;
			SaveLocal();
		}
	}
	
	public void RemoveAnimationUpgrade(string p_name)
	{
		if (_upgradeAnimations != null && _upgradeAnimations.ContainsKey(p_name))
			_upgradeAnimations.Remove(p_name);
		
		this.SaveLocal();
	}
	
	public void RemoveAllAnimationUpgrade()
	{
		// With no dictionary yet there is nothing to clear, and no save happens.
		if (_upgradeAnimations != null)
		{
			_upgradeAnimations.Clear();
			this.SaveLocal();
		}
	}
	
	public bool ShouldTriggerAnimationUpgrade(string p_name)
	{
		bool trigger = false;
		
		if (_upgradeAnimations != null && p_name != null && _upgradeAnimations.ContainsKey(p_name))
		{
			trigger = _upgradeAnimations[p_name] <= Utils.Timestamp(true);
		}

		return trigger;
	}
	public bool ShouldTriggerUnitAnimationUpgrade(string p_name,out UnitData p_unitData)
	{
		bool trigger = false;
		p_unitData = null ;

		if (_upgradeAnimations != null && p_name != null)
		{
			// Every key containing p_name is checked, and the returned flag is that of the last
			// matching key visited. The unit name is the key with p_name removed, so key
			// "up_archer" with p_name "up_" looks up "archer".
			foreach (string key in _upgradeAnimations.Keys)
			{
				if (key.Contains(p_name))
				{
					trigger = _upgradeAnimations[key] <= Utils.Timestamp(true);
					if (trigger)
					{
						string unitName = key.Replace(p_name,string.Empty) ;
						for (int i=0 ; i<Session.AllUnits.Count ; i++)
						{
							if (Session.AllUnits[i].m_nameKey == unitName)
							{
								p_unitData = Session.AllUnits[i] ;
							}
						}
					}
				}
			}
		}
		
		return trigger;
	}
	
	//
	// OptionUnlocked Parser
	//
	
	public bool BuildingIsUnlocked(string p_name,int p_index = -1)
	{
		// get all feature unlocked
		List<string> filtered = Session.UserCurrent.BuildingsUnlocked.FindAll(delegate(string p_item) { return p_item.ToLower().Contains(p_name.ToLower()); } ) ;
		// Counts case-insensitive substring matches. With p_index set, it asks whether more than
		// p_index entries match: two barracks entries give true for 1 and false for 2.
		if (p_index >= 0)
		{
			return p_index < filtered.Count ;
		}
		else
		{
			return filtered.Count > 0 ;
		}
	}

	public void ParseUnlocks(IDictionary p_dic)
	{
		// Only OptionsUnlocked is reset; buildings are appended to the current list, and units go
		// through UnlockUnit, which skips duplicates and nulls.
		OptionsUnlocked.Clear();
		
		// Units
		if (p_dic.Contains("units"))
		{
			IList units = p_dic["units"] as IList;
			for (int i=0 ; i<units.Count ; ++i)
			{
				string unitKey = units[i].ToString() ;
				
				UnitData unitData = null ;
				for (int j=0 ; j<Session.AllUnits.Count ; ++j)
				{
					UnitData unit = Session.AllUnits[j] ;
					
					if (unit.m_nameKey == unitKey)
					{
						unitData = unit ;
					}
				}
				
				UnlockUnit(unitData);
			}
		}

		// Turtles
		if (p_dic.Contains("turtles"))
		{
			NbTurtleUnlocked = int.Parse(p_dic["turtles"].ToString());
		}

		// features
		if (p_dic.Contains("features"))
		{
			IList features = p_dic["features"] as IList;
			for (int i=0 ; i<features.Count ; ++i)
			{
				string feature = features[i].ToString();
				OptionsUnlocked.Add(feature);
			}
		}

		// buildings
		if (p_dic.Contains("buildings"))
		{
			IList features = p_dic["buildings"] as IList;
			for (int i=0 ; i<features.Count ; ++i)
			{
				string feature = features[i].ToString();
				BuildingsUnlocked.Add(feature);
			}
		}
	}

	public bool UnlockUnit(UnitData p_unit)
	{
		// Returns true only when the unit is non-null and newly added.
		if (p_unit != null && ! m_unlockedUnits.Contains(p_unit))
		{
			m_unlockedUnits.Add(p_unit);
			return true ;
		}

		return false ;
	}
}
