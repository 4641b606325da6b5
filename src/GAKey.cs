using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Identifiers for analytics dimensions, metrics, categories, actions and labels. The numbers are
/// slots, so changing one moves the reports.
/// </summary>
public static class GAKey
{
    // Dimension types
    public const int DimBattleType = 1; // Name the battle type
    public const int DimMap = 2; // Name the map
    public const int DimCampaignStage = 3; // Name the campaign stage
    public const int DimHero = 4; // Name the hero
    public const int DimTroop = 5; // Name
    public const int DimWinLose = 6; // W or L
    public const int DimSquadsNb = 7; // nb squads engaged X Squads
    public const int DimFairness = 8; // Dumb, Easy, Fair, Unfair, Atrocious
    public const int DimFirstBattles = 9; // Pillage n°A, Pillage n°B, Pillage n°C, Pillage n°+
    public const int DimFirstBuys = 10; // First Gems, First Pearl, First Salt, First Turtle, First Boost, First Pass
    public const int DimBoss = 11; // Boss -3 ... Boss +15
    public const int DimLeague = 13; // League League rank
    public const int DimArmyPower = 14; // Power 01..Power 10
    public const int DimError = 15; // Error name
    public const int DimSessionBattle = 16; // Session_Battle
    public const int DimLineUp = 18; // LineUp

    // Metric type
    public const int MetGold = 1; // gold
    public const int MetGems = 2; // gems
    public const int MetDuration = 3; // battle duration
    public const int MetDurationPercent = 4; // battle duration / battle timer
    public const int MetNbSquad = 5; // number of squads
    public const int MetBattleValue = 6; // battle value
    public const int MetBattleValuePercent = 7; // player battle value / opponent battle value
    public const int MetLeaguePoint = 8; // league point
    public const int MetFPS = 9;
    public const int MetPearl = 10; // pearl
    public const int MetSalt = 11; // salt

    // Category types
    public const string CatLaunch = "Launch";
    // Launch
    public const string CatBattle = "Battle";
    public const string CatCamp = "Camp";
    public const string CatReplay = "Replay";
    public const string CatUnit = "Unit";
    // Unit, Troop, Squad
    public const string CatGeneral = "General";
    // General
    public const string CatWorldmap = "Worldmap";
    // Worldmap
    public const string CatTuto = "Tuto";
    // Tuto
    public const string CatPlan = "Plan";

    // Action types
    public const string ActLaunch = "Launch";
    // Category: Launch
    public const string ActBuy = "Buy";
    // Category: Launch, Camp
    public const string ActAttack = "Attack";
    public const string ActPractice = "Practice";
    public const string ActResult = "Result";
    // Category: Battle
    public const string ActZoom = "Zoom";
    // Category: Battle attacker and defender
    public const string ActUpgrade = "Upgrade";
    public const string ActAccelerate = "Accelerate";
    public const string ActBuyMissing = "Buy Missing";
    public const string ActFillTurtles = "Fill Turtles";
    public const string ActRecruit = "Recruit";
    public const string ActPlay = "Play";
    // Category: Camp
    public const string ActVideo = "Video";
    public const string ActNotification = "Notification";
    // Category: General
    public const string ActSetTimer = "Set Timer";
    public const string ActCollect = "Collect";
    // Category Worldmap
    public const string ActFirstMove = "First Move";
    public const string ActMonkPower = "Monk Power";
    public const string ActBattleLost = "Battle Lost";
    // Category Launch
    public const string ActMulti = "Multi";

    // Name types
    public const string NameTotal = "Total";
    // Category: Battle raid, campaign and league
    public const string NameValidation = "Validation";
    // Category: Battle raid, campaign and league

    // Lab types
    public const string LabSync = "Sync";
    // Category: Battle raid, campaign and league
    public const string LabFull = "Full";
    // Category: Battle raid, campaign and league
    public const string LabAttack = "Attack";
    // Category: Battle raid, campaign and league
    public const string LabDefense = "Defense";
    // Category: Battle raid, campaign and league
    public const string LabAttackQuit = "Attack Quit";
    // Category: Battle raid, campaign and league
    public const string LabDefenseQuit = "Defense Quit";
    // Category: Battle raid, campaign and league
    public const string LabObservation = "Observation";
    // Category: Battle raid, campaign and league
    public const string LabBattle = "Battle";
    // Category: Battle raid
    public const string LabReplay = "Replay";
    // Category: Battle raid
    public const string LabPopup = "Popup";
    // Category: Launch
    public const string LabList = "List";
    // Category: Launch
    public const string LabMap = "Map";
    // Category: Battle raid
    public const string LabAgain = "Again";
    // Category: Battle raid
    public const string LabBanner = "Banner";
    // Category: Battle raid
    public const string LabOrb = "Orb";
    // Category: General
    public const string LabMeteor = "Meteor";
    // Category: General
    public const string LabStorageFull = "Storage Full";
    public const string LabMineFull = "Mine Full";
    // Category: Launch
    public const string LabNormal = "Normal";
    public const string LabError = "Error";
    public const string LabVindil = "Vindil";
    public const string LabFirecamp = "Firecamp";
    public const string LabDelete = "Delete";
    public const string LabCreate = "Create";

    // Dimension
    public const string Win = "W";
    // Category: Battle raid, campaign and league
    public const string Lose = "L";
    // Category: Battle raid, campaign and league
    public const string RaidPvE = "Raid PvE";
    // Category: Battle raid and no metric
    public const string RaidPvP = "Raid PvP";
    // Category: Battle raid and no metric
    public const string ConquestPvE = "Conquest PvE";
    // Category: Battle raid and no metric
    public const string ConquestPvP = "Conquest PvP";
    // Category: Battle raid and no metric
    public const string Campaign = "Campaign";
    // Category: Battle raid and no metric
    public const string Squad1 = "1 Squad";
    // Category: Battle raid
    public const string Squad2 = "2 Squads";
    // Category: Battle raid
    public const string Squad3 = "3 Squads";
    // Category: Battle raid
    public const string Squad4 = "4 Squads";
    // Category: Battle raid
    public const string Squad5 = "5 Squads";
    // Category: Battle raid
    public const string Squad6 = "6 Squads";
    // Category: Battle raid

    private static float _coefMaxLevel = -1;

    /// <summary>
    /// Unknown currencies give an empty name.
    /// </summary>
    public static string NameForCurrency(CurrencyType p_currency)
    {
        if (p_currency == CurrencyType.Freemium1)
        {
            return "gold";
        }
        else if (p_currency == CurrencyType.Freemium2)
        {
            return "pearl";
        }
        else if (p_currency == CurrencyType.Freemium3)
        {
            return "salt";
        }
        else if (p_currency == CurrencyType.Premium)
        {
            return "gems";
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Unknown currencies give metric 0, which is not a defined metric slot.
    /// </summary>
    public static int MetForCurrency(CurrencyType p_currency)
    {
        if (p_currency == CurrencyType.Freemium1)
        {
            return MetGold;
        }
        else if (p_currency == CurrencyType.Freemium2)
        {
            return MetPearl;
        }
        else if (p_currency == CurrencyType.Freemium3)
        {
            return MetSalt;
        }
        else if (p_currency == CurrencyType.Premium)
        {
            return MetGems;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Any battle type not listed is reported as Campaign.
    /// </summary>
    public static string GABattleType(BattleType p_battleType)
    {
        string l_btToStr = GAKey.Campaign;

        if (p_battleType == BattleType.RaidPVP)
        {
            l_btToStr = RaidPvP;
        }
        else if (p_battleType == BattleType.RaidPVE)
        {
            l_btToStr = RaidPvE;
        }
        else if (p_battleType == BattleType.ConquestPVP)
        {
            l_btToStr = ConquestPvP;
        }
        else if (p_battleType == BattleType.ConquestPVE)
        {
            l_btToStr = ConquestPvE;
        }

        return l_btToStr;
    }

    /// <summary>
    /// Value = base battle value × power coefficient. For example, 100 × 1.5 gives 150, truncated
    /// to an int.
    /// </summary>
    public static int GAUnitBattleValue(Unit p_unit, bool p_maxLevel)
    {
        VariableFloat l_coef = p_unit.m_variableBundle.Get("coef.power") as VariableFloat;
        float l_value = l_coef.Value;

        if (p_maxLevel)
        {
            if (_coefMaxLevel == -1)
            {
                _coefMaxLevel = MutagenDataBase.Mutagen("PW_20").m_value;
            }
            l_value = _coefMaxLevel;
        }

        return (int)(p_unit.m_unitData.m_battleValue * l_value);
    }

    /// <summary>
    /// Maps the ratio to 1..10, and Lerp clamps values past 1. For example, 50/100 gives 5, shown
    /// as "Power 05". A max of 1 or less gives "Power 00".
    /// </summary>
    public static string GAArmyPower(int p_battleValue, int p_battleValueMax)
    {
        int l_power = 0;

        if (p_battleValueMax > 1)
        {
            l_power = (int)Mathf.Lerp(1, 10, (float)p_battleValue / (float)p_battleValueMax);
        }

        string l_id = string.Format("Power {0:00}", l_power);
        return l_id;
    }

    /// <summary>
    /// Sums hero levels over at most NbTurtleUnlocked heroes. It needs at least one hero, because
    /// index 0 sets the max of evolutions × 6.
    /// </summary>
    public static string GAHeroGrind
    {
        get
        {
            List<UnitStock> l_heroesStock = Session.UserCurrent.UnitRoster.Heroes();
            int l_maxLevel = l_heroesStock[0].UnitData.m_evolutions.Count * 6;
            int l_currentLevel = 0;
            int l_iHero = 0;

            foreach (UnitStock l_heroStock in l_heroesStock)
            {
                int l_heroMax = Session.UserCurrent.UnitRoster.NumberOfUnit(l_heroStock.UnitData);

                for (int i = 0; i < l_heroMax; ++i)
                {
                    l_currentLevel += UnitEvolutionsContainer.GetUnitLevel(l_heroStock.UnitData, SortType.All);
                    ++l_iHero;

                    if (l_iHero >= Session.UserCurrent.NbTurtleUnlocked)
                    {
                        break;
                    }
                }

                if (l_iHero >= Session.UserCurrent.NbTurtleUnlocked)
                {
                    break;
                }
            }

            int l_power = 0;

            // Below 6 the value stays 0. Otherwise, for example, level 33 with a max of 60 gives
            // Lerp(1, 10, 0.5), which is 5.
            if (l_currentLevel >= 6)
            {
                l_power = (int)Mathf.Lerp(1, 10, (float)(l_currentLevel - 6) / (float)(l_maxLevel - 6));
            }

            string l_id = string.Format("Hero Grind {0:00}", l_power);
            return l_id;
        }
    }

    public static string GABoss
    {
        get
        {
            string l_id = string.Format("Boss {0:00}", Session.UserCurrent.MasterLockLevel);
            return l_id;
        }
    }

    public static string GACampaignStage
    {
        get
        {
            CampaignStage l_campaignStage = Session.CampaignCurrent;
            // During a campaign battle, the battle's stage replaces the current campaign stage.
            if (Session.BattleCurrent != null && Session.BattleCurrent.GetBattleType() == BattleType.Campaign)
            {
                l_campaignStage = Session.BattleCurrent as CampaignStage;
            }

            string l_id = string.Empty;

            if (l_campaignStage != null)
            {
                string l_boss = (l_campaignStage.m_masterlockLevel > 0) ? " Boss " : " ";
                // Formats as ordering, then an optional "Boss", then the name key, for example "03
                // Boss key".
                l_id = string.Format("{0:00}{1}{2}", l_campaignStage.m_ordering, l_boss, l_campaignStage.m_nameKey);
            }

            return l_id;
        }
    }

    public static string GAMap
    {
        get
        {
            // The current map name is the default. It is kept for battle types not listed and for
            // PvP without an opponent army.
            string l_id = Session.MapCurrent.m_nameKey;

            if (Session.BattleCurrent != null)
            {
                BattleType l_battleType = Session.BattleCurrent.GetBattleType();

                if (l_battleType == BattleType.Campaign)
                {
                    l_id = GAKey.GACampaignStage;
                }
                else if (l_battleType == BattleType.RaidPVE)
                {
                    l_id = (Session.BattleCurrent as PVEStage).Data.m_name;
                }
                else if (l_battleType == BattleType.ConquestPVE || l_battleType == BattleType.ConquestPVP)
                {
                    l_id = (Session.BattleCurrent as Outpost).Data.m_mapNameKey;
                }
                else if (l_battleType == BattleType.RaidPVP && Session.OpponentArmyCurrent != null)
                {
                    l_id = Session.OpponentArmyCurrent.m_map.m_nameKey;
                }
            }

            return l_id;
        }
    }

    /// <summary>
    /// Difference relative to the larger value. For example, 80 vs 100 gives -0.2, which is "Easy".
    /// Both being 0 or less gives "Fair".
    /// </summary>
    public static string Fairness(int p_battleValue, int p_oppBattleValue)
    {
        string l_fairness = null;
        float l_battleValueMax = Mathf.Max(p_battleValue, p_oppBattleValue);
        if (l_battleValueMax <= 0)
        {
            l_battleValueMax = 1;
        }
        float l_diff = (p_battleValue - p_oppBattleValue) / l_battleValueMax;

        if (l_diff <= -0.26f)
        {
            l_fairness = "Dumb";
        }
        else if (l_diff <= -0.18f)
        {
            l_fairness = "Easy";
        }
        else if (l_diff <= 0.18f)
        {
            l_fairness = "Fair";
        }
        else if (l_diff <= 0.26)
        {
            l_fairness = "Unfair";
        }
        else
        {
            l_fairness = "Atrocious";
        }

        return l_fairness;
    }
}
