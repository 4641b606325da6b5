/*
 * Turns server responses about battle plans and the active army into Army and Squad objects. The
 * endpoint handlers all take the response and a listener. They call the listener exactly once,
 * with true or false. Handlers that check a key parse into Session.UserCurrent before reporting
 * success, while the rest report success unconditionally. ParseArmy is the shared core: it builds
 * an Army and hands each squad entry to ParseSquad, which reads composition first and then the
 * nested "data" JSON. A squad failing either step is dropped.
 */
using System.Collections.Generic;
using System.Collections;
using MiniJSON;
using System.Linq;
using EVDENIX.Unity;

public static class ParserArmy
{
	//--------------------------------------------------------------------------
	// Plan
	//--------------------------------------------------------------------------

	public static void user_battleplans_delete (IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		p_listener( p_response, true);
	}

	public static void user_battleplans_new( IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		if (p_response.Contains ("battle_plan_id"))
		{
			p_listener( p_response, true);
		}
		else
		{
			p_listener (p_response, false);
		}
	}

	public static void user_battleplans_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		if ( p_response.Contains( "battle_plans" ) )
		{
			ParsePlans ( p_response );
			p_listener ( p_response, true );
		}
		else 
        {
			p_listener (p_response, false);
		}
	}

	/// <summary>
	/// Clears all stored plans first, so the user's plan list mirrors this response exactly.
	/// Entries without "squads" parse to null and are left out.
	/// </summary>
	public static void ParsePlans(IDictionary p_response)
	{
		Session.UserCurrent.m_plans.Clear ();
		
		IList plans = p_response ["battle_plans"] as IList;
		
		for (int i = 0; i < plans.Count; i++) 
		{
			IDictionary planDic = plans [i] as IDictionary;
			
			Army army = ParseArmy (planDic, TeamPlayer.Passive);
			
			if (army != null)
			{
				Session.UserCurrent.AddPlan (army);
			}
		}
	}

	public static void user_battleplans_update(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
        p_listener( p_response, true);
	}

	//--------------------------------------------------------------------------
	// Deploy
	//--------------------------------------------------------------------------
	
	public static void army_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{
		if ( p_response.Contains( "army" ) )
		{
			ParseActiveArmy( p_response );
			p_listener( p_response, true );
		}
		else
		{
			p_listener( p_response, false );
		}
	}

	public static void ParseActiveArmy (IDictionary p_response)
	{
		IDictionary activeArmyDictionary = p_response [ "army" ] as IDictionary;
		
		if (activeArmyDictionary != null)
		{
			// An army with no "squads" parses to null and leaves the active army as it was.
			Army army = ParseArmy (activeArmyDictionary, TeamPlayer.Active);
			if (army != null)
			{
				// The existing Army object is kept and only its squad list is replaced by the
				// freshly parsed one.
				Session.UserCurrent.ActiveArmy.Clear();
				Session.UserCurrent.ActiveArmy.m_squads = army.m_squads;
			}
		}
	}

	public static void army_update(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{   
		p_listener (p_response, true);
	}

	public static void army_refill(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
	{   
		p_listener (p_response, true);
	}

    //--------------------------------------------------------------------------
	// Parser army
	//--------------------------------------------------------------------------

    public static Army ParseArmy(IDictionary p_planDic, TeamPlayer p_team)
    {
        if (p_planDic.Contains ("squads"))
        {
            // "outpost_name_key" takes precedence; "map_name_key" is used only when the former is
            // absent.
            string mapNameKey = null;

            if (p_planDic.Contains("outpost_name_key"))
            {
                mapNameKey = (string) p_planDic[ "outpost_name_key" ];
            }

            if (mapNameKey == null && p_planDic.Contains("map_name_key"))
            {
                mapNameKey = (string) p_planDic[ "map_name_key" ];
            }

            Army army = new Army(mapNameKey);

            if (p_planDic.Contains("id"))
            {
                army.m_id = p_planDic[ "id" ].ToString();
            }

            if (p_planDic.Contains("index"))
            {
                army.m_index = int.Parse(p_planDic[ "index" ].ToString());
            }

            if (p_planDic.Contains("owner"))
            {
                army.m_ownerName = p_planDic[ "owner" ].ToString();
            }
            
            IList squadsList = p_planDic ["squads"] as IList;
            
            for (int i = 0; i < squadsList.Count; i++)
            {
                IDictionary squadDic = squadsList[i] as IDictionary;

                // The fallback index is the number of squads accepted so far. If the first squad
                // carries "number" 1 and the next has none, that next squad falls back to index 1.
                // The duplicate check below then drops it.
                Squad squad = ParseSquad(squadDic, p_team, army.m_squads.Count, army);

                if (squad != null)
                {
                    // Squads sharing an index are dropped, keeping the first one seen.
                    if (army.m_squads.Find((Squad s) => s.m_index == squad.m_index) == null)
                    {
                        army.m_squads.Add(squad);
                    }
                }
            }
            
            // Sorting happens after deduplication, so squad order does not depend on the response
            // order.
            army.SortSquads();

            if (p_planDic.Contains("modifiers"))
            {
                // Only a Dictionary<string, object>, the type MiniJSON produces, is read. Each
                // value must be a list, and its items are stored as strings.
                Dictionary<string, object> modifiersDic = p_planDic["modifiers"] as Dictionary<string, object>;
                if (modifiersDic != null)
                {
                    foreach (var kv in modifiersDic)
                    {
                        army.m_modifiers.Add(kv.Key, (kv.Value as List<object>).ConvertAll<string>(o => o.ToString()));
                    }
                }
            }

            return army;
        }

        return null;
    }
	
	/// <summary>
	/// Both parsing steps must succeed; a squad without "units" or "data", or with a non-finite
	/// deploy position, yields null.
	/// </summary>
	public static Squad ParseSquad (IDictionary p_squadDic, TeamPlayer p_team, int p_fallbackIndex, Army p_army)
	{
		Squad squad = new Squad( p_army );
		squad.m_team = p_team;

		if (!ParseSquadComposition(squad, p_squadDic)) return null;
		
		if (!ParseSquadData(squad, p_squadDic, p_fallbackIndex)) return null;
		
		return squad;
	}

	static bool ParseSquadData (Squad p_squad, IDictionary p_squadDic, int p_fallbackIndex)
	{
		// The fallback is set first so it holds whenever the "data" JSON has no "number".
		p_squad.m_index = p_fallbackIndex;
		
		if (p_squadDic.Contains ("data"))
		{
			// "data" is itself a JSON string, so it goes through a second deserialization.
			string stringData = p_squadDic[ "data" ] as string;
			
			IDictionary dicData = Json.Deserialize ( stringData ) as IDictionary;
			
			if (dicData.Contains ("number"))
			{
				p_squad.m_index = int.Parse ( dicData[ "number" ].ToString () );
			}

			if (dicData.Contains ("unit_type"))
			{
				// If no known unit has this name key, UnitType is set to null.
				p_squad.UnitType = Session.AllUnits.Find ( 
					(UnitData u) =>
					{ 
						return u.m_nameKey == dicData[ "unit_type" ].ToString ();
					}
				);
			}
			
			if (dicData.Contains ("deployment"))
			{
				IDictionary deploy = dicData[ "deployment" ] as IDictionary;

				if (deploy.Contains ("position"))
				{
					p_squad.SetDeployPosition ( EVDENIX.Unity.Utils.ParseVector3 ( deploy[ "position" ] as string ), true, false );

                    // A position with any infinite component rejects the whole squad.
                    if ((float.IsInfinity(p_squad.Position.x)) || (float.IsInfinity(p_squad.Position.y)) || (float.IsInfinity(p_squad.Position.z)))
                    {
                        return false;
                    }
                }
				
				if (deploy.Contains ("command"))
				{
					// A new Order replaces any earlier one before the command text is parsed into
					// it.
					p_squad.m_order = new Order ( p_squad );
					p_squad.m_order.Parse (deploy[ "command" ] as string);
				}
			}

			// "bonus" is split on ';' into metadata; a squad without it keeps none.
			string meta = dicData [ "bonus" ] as string;
			
			// Metadata is cleared even when "bonus" is missing.
			p_squad.m_metaData.Clear();
			if (meta != null)
			{
				p_squad.m_metaData.AddRange( meta.Split(';') );
			}

            return true;
		}

        return false;
    }

	static bool ParseSquadComposition(Squad p_squad, IDictionary p_squadDic)
	{
		if (p_squadDic.Contains ("units"))
		{
			if (p_squadDic.Contains ("hero"))
			{
				string heroName = p_squadDic ["hero"].ToString ();
				// A hero name that matches no known unit leaves m_hero unset, so a hero from the
				// units list can take its place below.
				UnitData hero = Session.AllUnits.Find((UnitData u) => u.m_nameKey == heroName);

				if (hero != null)
				{
					p_squad.m_hero = hero;
				}

				// A level is kept only for a hero name that matched a unit.
				if (hero != null && p_squadDic.Contains("level") && p_squad.GetArmy != null)
				{
					p_squad.GetArmy.m_heroLevels[ hero ] = int.Parse(p_squadDic[ "level" ].ToString() );
				}
			}

			IList unitsList = p_squadDic [ "units" ] as IList;
			
			for (int j = 0; j < unitsList.Count; j++) 
			{
				IDictionary unitDic = unitsList [j] as IDictionary;
				
				int quantity = int.Parse (unitDic [ "quantity" ].ToString ());
				string unitName = unitDic [ "name_key" ].ToString ();

				UnitData ud = Session.AllUnits.Find ( 
					(UnitData u) => u.m_nameKey == unitName 
				);
				
				if (ud != null)
				{
					// The first hero unit in the list fills an empty hero slot and consumes the
					// entry once, whatever its quantity. For example, quantity 3 of a hero with no
					// hero set yields one hero and adds none to m_units. Later hero entries are
					// added as regular units, quantity times.
					if (p_squad.m_hero == null && ud.m_isHero)
					{
						p_squad.m_hero = ud;
					}
					else
					{
						for (int k = 0; k < quantity; k++) 
						{
							p_squad.m_units.Add (ud);
						}
					}
				}
			}

            return true;
		}

        return false;
    }
}
