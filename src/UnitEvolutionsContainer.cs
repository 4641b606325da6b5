/*
 * Tracks a unit's upgrade tracks, one per evolution category. UnitEvolution holds one category's
 * entries sorted by level, its current and next entries, an upgrade timer and the lock checks on
 * the next entry, and it applies the mutagens of bought levels to the unit's bundle. The static
 * container builds one UnitEvolution per category for each unit name key, either on first request
 * or when ParseUnitEvolutions reads server data, and it keeps a key list for iteration. UpdateTime
 * has to be called repeatedly so that finished timers promote levels. m_upgradingEvolution is
 * shared state that SetCompletedAt sets and clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EVDENIX.Engine;
using EVDENIX.Unity;

/// <summary>
/// Upgrade track of one unit for a single category; its levels are the unit's evolution entries
/// with that category.
/// </summary>
public class UnitEvolution
{
    public UnitData UnitData
    {
        get;
        private set;
    }
    
    public SortType SortType
    {
        get;
        private set;
    }

    public string Category
    {
        get;
        private set;
    }

    public bool IsStarter
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Entry whose level equals the current level; null when nothing at that level is bought, e.g.
    /// at level 0.
    /// </summary>
    private UnitEvolutionData _currentEvolutionData;
    /// <summary>
    /// First entry above the current level, which is the next one because the list is sorted; null
    /// once the track is complete.
    /// </summary>
    private UnitEvolutionData _nextEvolutionData;
    private List<UnitEvolutionData> _evolutions;
    /// <summary>
    /// Completion timestamp of a running upgrade, or a non-positive value such as -1 when none
    /// runs.
    /// </summary>
    private int _nextLevelAt;
    /// <summary>
    /// Cached result of the LeadershipTroop lookup.
    /// </summary>
    private UnitData _leadershipTroop;

    public UnitEvolution(UnitData p_unitData, string p_category, int p_level, int p_nextLevelAt)
    {
        UnitData = p_unitData;
        // Runs before _evolutions is filled; with -1 from the container it changes nothing,
        // because a new instance cannot already be the registered upgrading evolution.
        SetCompletedAt(p_nextLevelAt);
        _evolutions = p_unitData.m_evolutions.FindAll(e => e.m_category == p_category);
        // Sorting ascending by level makes the last entry the top level and lets UpdateLevel's
        // Find return the nearest higher level.
        _evolutions.Sort((a, b) => a.m_upgrade.m_level.CompareTo(b.m_upgrade.m_level));
                
        // With no entries in the category, SortType, Category and IsStarter keep their default
        // values.
        if (_evolutions.Count > 0)
        {
            SortType = _evolutions[0].m_sortType;
            Category = _evolutions[0].m_category;
            // A track counts as a starter only if every entry in it is marked starter.
            if (_evolutions.FindAll(e => e.m_isStarter == true).Count == _evolutions.Count)
            {
                IsStarter = true;
            }
            else
            {
                IsStarter = false;
            }
        }

        UpdateLevel(p_level);
    }
    
    public UnitData LeadershipTroop
    {
        get
        {
            // Looked up lazily and only for leadership tracks; e.g. category leadership_peasant
            // searches for a unit whose name key contains peasant.name. A failed lookup stays null
            // and is tried again on the next read.
            if (_leadershipTroop == null && SortType == SortType.Leadership)
            {
                var findString = Category.Replace("leadership_", string.Empty) + ".name";
                _leadershipTroop = Session.AllUnits.Find(u => u.m_nameKey.Contains(findString));
            }
            return _leadershipTroop;
        }
    }

    public string NameKey
    {
        get
        {
            var key = Category;
            // Power tracks add the lowercased unit name to the category, so each unit gets its own
            // key; other types share the category key.
            if (SortType == SortType.Power)
            {
                key += "_" + UnitData.name.ToLower();
            }
            return key;
        }
    }

    public string DescriptionKey
    {
        get
        {
            return NameKey + ".description";
        }
    }

    public string IconName
    {
        get
        {
            var iconName = "icon." + NameKey;
            // Stat tracks append the lowercased unit name here, while Power tracks already carry
            // it through NameKey, so both end in the unit name and other types do not.
            if (SortType == SortType.Stat)
            {
                iconName += "_" + UnitData.name.ToLower();
            }
            return iconName;
        }
    }

    public bool MasterLocked
    {
        get
        {
            var evolution = _nextEvolutionData;
            // Compares the next entry's required master lock level with the user's; a completed
            // track is never master locked.
            return evolution != null && evolution.m_minMasterLockLevel > Session.UserCurrent.MasterLockLevel;
        }
    }

    public bool HeroLevelLocked
    {
        get
        {
            var locked = false;
            if (_nextEvolutionData != null)
            {
                // Uses the unit's total level summed over all categories, not this track's own
                // level.
                var unitLevel = UnitEvolutionsContainer.GetUnitLevel(UnitData, SortType.All);
                var neededUnitLevel = _nextEvolutionData.m_minUnitLevel;
                // During tutorial step 08 the requirement for Stat tracks is replaced by 4;
                // LevelLockedString applies the same override so the message matches the check.
                if (SortType == SortType.Stat &&
                    Session.UserCurrent.TutoState == TutorialState.Step08_TrainingHero)
                {
                    neededUnitLevel = 4;
                } 
                locked = neededUnitLevel > unitLevel;
            }
            return locked;
        }
    }

    public bool CampLevelLocked
    {
        get
        {
            var locked = false;
            // Heroes skip this check. The camp level is 0 when the user has no camp stocking this
            // unit or the camp has no current evolution, so any positive requirement locks.
            if (_nextEvolutionData != null && !UnitData.m_isHero)
            {
                var currentCampLevel = 0;
                var camp = Session.UserCurrent.m_camps.Find(c => c.Stock.UnitData == UnitData);
                if (camp != null && camp.EvolutionCurrent != null)
                {
                    currentCampLevel = camp.EvolutionCurrent.m_upgrade.m_level;
                }
                var neededCampLevel = _nextEvolutionData.m_minCampLevel;
                locked = neededCampLevel > currentCampLevel;
            }
            return locked;
        }
    }

    public bool SkullsLocked
    {
        get
        {
            var locked = false;
            if (_nextEvolutionData != null)
            {
                UnitData troop = null;
                // Hero leadership tracks need a camp for the led troop, and troop tracks need a
                // camp for the unit itself; other hero tracks have no troop and are never locked
                // here.
                if (UnitData.m_isHero && SortType == SortType.Leadership)
                {
                    troop = LeadershipTroop;
                }
                else if (!UnitData.m_isHero)
                {
                    troop = UnitData;
                }
                
                if (troop != null)
                {
                    locked = !Session.UserCurrent.m_camps.Exists(c => c.Stock.UnitData == troop);
                }
            }
            return locked;
        }
    }
    
    public bool Locked
    {
        get
        {
            // True if any of the four checks blocks the next entry.
            return MasterLocked || HeroLevelLocked || CampLevelLocked || SkullsLocked;
        }
    }

    public bool UserBought
    {
        get
        {
            return _currentEvolutionData != null;
        }
    }

    public bool IsCompleted
    {
        get
        {
            return UserBought && _nextEvolutionData == null;
        }
    }
    
    public bool Unlocked
    {
        get
        {
            // Considers only the hero and camp level checks, unlike Locked.
            return !HeroLevelLocked && !CampLevelLocked;
        }
    }

    public string LockedString
    {
        get
        {
            var reason = string.Empty;

            // Reasons are tried in this order, so only the first failing check is described; the
            // result is empty when nothing locks.
            if (MasterLocked)
            {
                reason = MasterlockedString;
            }
            else if (SkullsLocked)
            {
                reason = SkullsLockedString;
            }
            else if (CampLevelLocked)
            {
                reason = CampLockedString;
            }
            else if (HeroLevelLocked)
            {
                reason = LevelLockedString;
            }
            
            return reason;
        }
    }

    public string MasterlockedString
    {
        get
        {
            var reason = string.Empty;

            if (MasterLocked)
            {
                // The campaign stage whose master lock level matches the requirement supplies its
                // ordering for the [N] placeholder; with no match the string stays empty.
                var campaignStage = Session.Data.m_campaign.Find(c => c.m_masterlockLevel == NextEvolution.m_minMasterLockLevel);
                if (campaignStage != null)
                {
                    reason = LanguageManager.GetStringForKey("label.lockcampaign").Replace("[N]", campaignStage.m_ordering.ToString());
                }
            }

            return reason;
        }
    }
    
    public string CampLockedString
    {
        get
        {
            var reason = string.Empty;

            if (CampLevelLocked)
            {
                // [1] receives the localized camp name and [2] the camp level required by the next
                // entry.
                var campNameKey = Session.Data.m_campDataBase.m_unitCamps.Find(c => c.m_unit == UnitData).m_nameKey;
                reason = LanguageManager.GetStringForKey("upgrade.camplevelrequired").Replace("[1]", LanguageManager.GetStringForKey(campNameKey)).Replace("[2]", NextEvolution.m_minCampLevel.ToString());
            }

            return reason;
        }
    }
    
    public string LevelLockedString
    {
        get
        {
            var reason = string.Empty;

            if (HeroLevelLocked)
            {
                var neededUnitLevel = NextEvolution.m_minUnitLevel;
                if (SortType == SortType.Stat &&
                    Session.UserCurrent.TutoState == TutorialState.Step08_TrainingHero)
                {
                    neededUnitLevel = 4;
                } 
                reason = LanguageManager.GetStringForKey("upgrade.levelrequired").Replace("[1]", LanguageManager.GetStringForKey(UnitData.m_nameKey)).Replace("[2]", neededUnitLevel.ToString());
            }

            return reason;
        }
    }
    
    public string SkullsLockedString
    {
        get
        {
            var reason = string.Empty;

            if (SkullsLocked)            
            {
                // Mirrors the troop choice in SkullsLocked, where a hero outside a leadership
                // track never locks.
                var troop = UnitData.m_isHero ? LeadershipTroop : UnitData;
                if (troop != null)
                {
                    reason = CampaignStage.CampaignLockedString(troop);
                }
                else
                {
                    Debug.LogError("troop is null");
                }
            }

            return reason;
        }
    }

    public bool ShowTutorialArrow
    {
        get
        {
            var tutorialArrow = false;
            
            var trainingState = Session.UserCurrent.TutoState;
            // Shown only for the leadership_peasant track during tutorial step 08.
            if (trainingState == TutorialState.Step08_TrainingHero && Category == "leadership_peasant")
            {
                tutorialArrow = true;
            }

            return tutorialArrow;
        }
    }

    public UnitEvolutionData CurrentEvolution
    {
        get
        {
            return _currentEvolutionData;
        }
    }

    public UnitEvolutionData NextEvolution
    {
        get
        {
            return _nextEvolutionData;
        }
    }

    public List<UnitEvolutionData> Evolutions
    {
        get
        {
            return _evolutions;
        }
    }

    public double UpgradeTimeLeft
    {
        get
        {
            // Negative once the completion timestamp has passed.
            return _nextLevelAt - Utils.TimestampDouble();
        }
    }

    public bool Upgrading
    {
        get
        {
            // Both -1 and 0 mean no upgrade is running.
            return _nextLevelAt > 0;
        }
    }

    /// <summary>
    /// Starts or stops the timer and keeps the upgrade animation entry and the container's
    /// m_upgradingEvolution in step with it.
    /// </summary>
    public void SetCompletedAt(int p_value)
    {
        _nextLevelAt = p_value;
        // A positive time registers the forge or hero tent animation for this unit and makes this
        // the single upgrading evolution, replacing any earlier one.
        if (p_value > 0)
        {
            if (UnitData.m_isHero)
            {
                Session.UserCurrent.AddAnimationUpgradeData("hero_tent_anim_" + UnitData.m_nameKey, p_value);
            }
            else
            {
                Session.UserCurrent.AddAnimationUpgradeData("forge_anim_" + UnitData.m_nameKey, p_value);
            }
            UnitEvolutionsContainer.m_upgradingEvolution = this;
        }
        else if (UnitEvolutionsContainer.m_upgradingEvolution == this)
        {
            // Stopping clears state only when this evolution is the registered one; the animation
            // entry is then set to -1 and the container reference released.
            if (UnitData.m_isHero)
            {
                Session.UserCurrent.AddAnimationUpgradeData("hero_tent_anim_" + UnitData.m_nameKey, -1);
            }
            else
            {
                Session.UserCurrent.AddAnimationUpgradeData("forge_anim_" + UnitData.m_nameKey, -1);
            }
            
            UnitEvolutionsContainer.m_upgradingEvolution = null;
        }
    }

    public void UpdateLevel(int p_level)
    {
        // Exact match gives the current entry and the first higher level gives the next; e.g. with
        // levels 1 to 5, p_level 0 gives no current entry and level 1 as next, and p_level 5 gives
        // entry 5 and no next.
        _currentEvolutionData = _evolutions.Find(u => u.m_upgrade.m_level == p_level);
        _nextEvolutionData = _evolutions.Find(u => u.m_upgrade.m_level > p_level);

        // Must follow the two lookups because the bundle rebuild reads the new current entry.
        UpdateVariableBundle();
    }

    private void UpdateVariableBundle()
    {
        // Nothing is applied when no level is bought or the unit has no bundle.
        if (_currentEvolutionData != null)
        {
            var unitBundle = UnitsBundleManager.GetUnitBundle(UnitData.m_nameKey, false);
            if (unitBundle != null)
            {
                // Removes the mutagens of every level first, so a lower level or a repeated call
                // leaves none from levels no longer owned.
                for (var i = 0; i < _evolutions.Count; i++)
                {
                    var evolution = _evolutions[i];
                    for (var j = 0; j < evolution.m_mutagens.Count; j++)
                    {
                        var mutagen = evolution.m_mutagens[j];
                        unitBundle.RemoveMutagen(mutagen);
                    }
                }

                var currentLevel = _currentEvolutionData.m_upgrade.m_level;
                // Then adds the mutagens of the first currentLevel entries in sorted order; e.g.
                // level 3 adds those of entries 0, 1 and 2.
                for (int k = 0; k < currentLevel; k++)
                {
                    for (int m = 0; m < _evolutions[k].m_mutagens.Count; m++)
                    {
                        var mutagen = _evolutions[k].m_mutagens[m];
                        unitBundle.AddMutagen(mutagen);
                    }
                }
            }
        }
    }

    public void UpdateTime()
    {
        // Promotes to the next level once the timer has run out, then clears the timer.
        // UpdateLevel must come first because it reads _nextEvolutionData.
        if (Upgrading && UpgradeTimeLeft <= 0)
        {
            UpdateLevel(_nextEvolutionData.m_upgrade.m_level);
            SetCompletedAt(-1);
            NotificationSystem.Publish(new HeroUpgradeEvent(UnitData, true, null, null));
        }
    }

    public void BuildNextLevel(Price p_upgradePrice)
    {
        // The price is deducted before the check; the timer starts at now plus the next entry's
        // duration only when a next entry exists.
        Session.UserCurrent.Bank.Sub(p_upgradePrice);
        if (_nextEvolutionData != null)
        {
            SetCompletedAt(Utils.Timestamp() + _nextEvolutionData.m_upgrade.m_duration);
            NotificationSystem.Publish(new HeroUpgradeEvent(UnitData, false, this, p_upgradePrice));
        }
    }

    public void AccelerateBuild(int p_premiumAcceleration)
    {
        Session.UserCurrent.Bank.Sub(CurrencyType.Premium, p_premiumAcceleration);
        // The event is published before the timer is zeroed, so it carries the time that was left.
        NotificationSystem.Publish(new HeroAccelerateEvent(UpgradeTimeLeft, this, p_premiumAcceleration));
        if (_nextEvolutionData != null)
        {
            if (Upgrading)
            {
                // Setting the completion time to now makes the next UpdateTime see no time left
                // and finish the upgrade.
                _nextLevelAt = Utils.Timestamp();
            }
        }
    }

    /// <summary>
    /// Queues a server purchase of the next entry, keyed as hero or troop, followed by a money
    /// request; a next entry must exist.
    /// </summary>
    public void BatchBuyRequest(bool p_completeWithPremium)
    {
        var variables = new Dictionary<string, object>();
        variables.Add("evolution_name_key", _nextEvolutionData.m_name);
        var evolutionNameKey = "hero_name_key";
        if (!UnitData.m_isHero)
        {
            evolutionNameKey = "troop_name_key";
        }
        variables.Add(evolutionNameKey, UnitData.m_nameKey);
        if (p_completeWithPremium)
        {
            variables.Add("complete_with_premium", true);
        }

        var eventLabel = "heroes_upgrade";
        if (!UnitData.m_isHero)
        {
            eventLabel = "troops_upgrade";
        }
        RequestManager.BatchEvent(eventLabel, variables, BuyHandler);
        RequestManager.BatchEvent("user_money_get");
    }
    
    /// <summary>
    /// Same payload as BatchBuyRequest without the premium flag, sent under the accelerate event
    /// names.
    /// </summary>
    public void BatchAccelerateRequest()
    {
        var variables = new Dictionary<string, object>();
        variables.Add("evolution_name_key", _nextEvolutionData.m_name);
        var evolutionNameKey = "hero_name_key";
        if (!UnitData.m_isHero)
        {
            evolutionNameKey = "troop_name_key";
        }
        variables.Add(evolutionNameKey, UnitData.m_nameKey);

        var eventLabel = "heroes_accelerate";
        if (!UnitData.m_isHero)
        {
            eventLabel = "troops_accelerate";
        }
        RequestManager.BatchEvent(eventLabel, variables, BuyHandler);
        RequestManager.BatchEvent("user_money_get");
    }

    /// <summary>
    /// A failed response reboots the session; success needs no handling here.
    /// </summary>
    private void BuyHandler(IDictionary p_values, bool p_success)
    {
        if (!p_success)
        {
            Session.Reboot();
        }
    }
}

/// <summary>
/// Shared per-unit cache of UnitEvolution lists.
/// </summary>
public static class UnitEvolutionsContainer
{
    /// <summary>
    /// One list per unit name key, ordered by the session's evolution ordering.
    /// </summary>
    private static Dictionary<string, List<UnitEvolution>> _evolutionsPerUnitNameKey = new Dictionary<string, List<UnitEvolution>>();
    /// <summary>
    /// Keys in insertion order, kept in sync with the dictionary so the loops below visit units in
    /// a stable order.
    /// </summary>
    private static List<string> _evolutionsKey = new List<string>();
    /// <summary>
    /// The evolution whose timer is running, set and cleared by UnitEvolution.SetCompletedAt.
    /// </summary>
    public static UnitEvolution m_upgradingEvolution = null;
    
    public static void Clear()
    {
        _evolutionsPerUnitNameKey.Clear();
        _evolutionsKey.Clear();
    }
    
    public static List<UnitEvolution> GetEvolutions(UnitData p_unit)
    {        
        // Builds the lists on first request, with every track at level 0 and no timer.
        if (!_evolutionsPerUnitNameKey.ContainsKey(p_unit.m_nameKey))
        {
            PopulateEvolutionsPerUnitNameKey(p_unit);
        }
        
        List<UnitEvolution> evolutions;
        if (_evolutionsPerUnitNameKey.ContainsKey(p_unit.m_nameKey))
        {
            evolutions = _evolutionsPerUnitNameKey[p_unit.m_nameKey];
        }
        else
        {
            evolutions = new List<UnitEvolution>();
        }

        return evolutions;
    }

    public static void ResetMutagens()
    {
        // Reapplies each bought level, which rebuilds the unit bundle's mutagens; tracks at level
        // 0 are skipped.
        for (var i = 0; i < _evolutionsKey.Count; i++)
        {
            var key = _evolutionsKey[i];
            var unitEvolutions = _evolutionsPerUnitNameKey[key];
            for (var j = 0; j < unitEvolutions.Count; j++)
            {
                var unitEvolution = unitEvolutions[j];
                if (unitEvolution.CurrentEvolution != null)
                {
                    unitEvolution.UpdateLevel(unitEvolution.CurrentEvolution.m_upgrade.m_level);
                }
            }
        }
    }

    /// <summary>
    /// Extension method that sums the current levels of tracks whose SortType shares a flag with
    /// p_sortType, or of every track for All; e.g. tracks at levels 2 and 3 give 5.
    /// </summary>
    public static int GetUnitLevel(this UnitData p_unit, SortType p_sortType = SortType.All)
    {
        int totalLevel = 0;
        var unitEvolutions = GetEvolutions(p_unit);
        for (var j = 0; j < unitEvolutions.Count; j++)
        {
            var unitEvolution = unitEvolutions[j];
            if (p_sortType == SortType.All || (p_sortType & unitEvolution.SortType) != 0)
            {
                if (unitEvolution.CurrentEvolution != null)
                {
                    totalLevel += unitEvolution.CurrentEvolution.m_upgrade.m_level;
                }
            }
        }
        return totalLevel;
    }
    
    public static int GetUnitMaxLevel(UnitData p_unit, SortType p_sortType = SortType.All)
    {
        int maxLevel = 0;
        var unitEvolutions = GetEvolutions(p_unit);
        for (var j = 0; j < unitEvolutions.Count; j++)
        {
            var unitEvolution = unitEvolutions[j];
            if (p_sortType == SortType.All || (p_sortType & unitEvolution.SortType) != 0)
            {
                if (unitEvolution.Evolutions != null && unitEvolution.Evolutions.Count > 0)
                {
                    // The entries are sorted ascending, so the last one holds the track's top
                    // level.
                    maxLevel += unitEvolution.Evolutions[unitEvolution.Evolutions.Count - 1].m_upgrade.m_level;
                }
            }
        }
        return maxLevel;
    }

    /// <summary>
    /// True when every track is completed, and also for a unit with no tracks.
    /// </summary>
    public static bool MaxLevelReached(UnitData p_unit)
    {
        var unitEvolutions = GetEvolutions(p_unit);
        for (var j = 0; j < unitEvolutions.Count; j++)
        {
            var unitEvolution = unitEvolutions[j];
            if (unitEvolution.IsCompleted == false)
            {
                return false;
            }
        }
        return true;
    }
    
    public static List<UnitEvolution> GetUpgradableEvolutions(UnitData p_unit)
    {
        List<UnitEvolution> prioritizedEvolutions = new List<UnitEvolution>();
        var unitEvolutions = GetEvolutions(p_unit);
        for (var j = 0; j < unitEvolutions.Count; j++)
        {
            var unitEvolution = unitEvolutions[j];
            // Keeps tracks that are neither locked nor completed, in container order.
            if (unitEvolution.Locked == false && unitEvolution.IsCompleted == false)
            {
                prioritizedEvolutions.Add(unitEvolution);
            }
        }
        return prioritizedEvolutions;
    }

    public static UnitEvolution GetUpgradingEvolution()
    {
        return m_upgradingEvolution;
    }

    public static List<UnitEvolution> GetUnitEvolutions(UnitData p_unit, SortType p_type, bool p_includeStarters = false)
    {
        List<UnitEvolution> unitEvolutions = null;      
        var evolutions = GetEvolutions(p_unit);      
        
        if (evolutions != null)
        {
            // Starter tracks are left out unless p_includeStarters is true.
            unitEvolutions = evolutions.FindAll(e => (e.SortType & p_type) != 0 && (!e.IsStarter || p_includeStarters == true));
        }
        
        return unitEvolutions;
    }

    public static UnitEvolution GetLeadershipEvolution(UnitData p_hero, UnitData p_troop)
    {
        UnitEvolution evolution = null;
        
        if (p_hero != null && p_troop != null)
        {
            // Strips the unit. prefix and the .name suffix from the troop's name key, e.g.
            // unit.peasant.name becomes peasant.
            var troopName = p_troop.m_nameKey.Replace("unit.", string.Empty).Replace(".name", string.Empty);
            var leadershipEvolutions = GetUnitEvolutions(p_hero, SortType.Leadership, true);
            evolution = leadershipEvolutions.Find(e => 
            { 
                bool res = false;
                // Matches the hero's leadership track whose current level carries a mutagen with
                // the troop name in its variable name; tracks at level 0 never match.
                if (e.CurrentEvolution != null)
                {
                    res = e.CurrentEvolution.m_mutagens.Exists(m => MutagenDataBase.Mutagen(m).m_variableName.Contains(troopName)) == true; 
                }
                return res;
            });
        }
        
        return evolution;
    }

    public static void UpdateTime()
    {
        // Advances the timer of every cached track.
        for (var i = 0; i < _evolutionsKey.Count; i++)
        {
            var key = _evolutionsKey[i];
            var unitEvolutions = _evolutionsPerUnitNameKey[key];
            for (var j = 0; j < unitEvolutions.Count; j++)
            {
                var unitEvolution = unitEvolutions[j];
                unitEvolution.UpdateTime();
            }
        }
    }

    public static void ParseUnitEvolutions(UnitData p_unit, List<object> p_evolutions)
    {        
        // Discards the cached tracks so the server data is applied to fresh ones at level 0.
        if (_evolutionsPerUnitNameKey.ContainsKey(p_unit.m_nameKey))
        {
            _evolutionsPerUnitNameKey.Remove(p_unit.m_nameKey);
            _evolutionsKey.Remove(p_unit.m_nameKey);
        }
        PopulateEvolutionsPerUnitNameKey(p_unit);

        if (p_evolutions != null)
        {
            var currentEvolutions = _evolutionsPerUnitNameKey[p_unit.m_nameKey];

            var currentTimestamp = Utils.Timestamp();

            Dictionary<string, int> categoryLevels = new Dictionary<string, int>();            
            for (int i = 0, max = p_evolutions.Count; i < max; ++i)
            {
                var upgradeDic = p_evolutions[i] as IDictionary;
                
                var upgradeData = p_unit.m_evolutions.Find(e => e.m_name == upgradeDic["name_key"].ToString());
                // Entries with an unknown name key or no completed_at are ignored.
                if (upgradeData != null && upgradeDic.Contains("completed_at") && upgradeDic["completed_at"] != null)
                {
                    var category = upgradeData.m_category;
                    var unitEvolution = currentEvolutions.Find(e => e.Category == category);

                    if (unitEvolution != null)
                    {
                        int completedAt = int.Parse(upgradeDic["completed_at"].ToString());
                        // A finished upgrade sets the category to that entry's level; a later
                        // entry of the same category overwrites an earlier one.
                        if (completedAt < currentTimestamp)
                        {
                            if (!categoryLevels.ContainsKey(category))
                            {
                                categoryLevels[category] = 0;
                            }
                            categoryLevels[category] = upgradeData.m_upgrade.m_level;
                        }
                        else
                        {
                            // An unfinished upgrade sets the category one level lower, never below
                            // 0, and restarts its timer; e.g. level 3 due in the future gives
                            // level 2 with the timer pending.
                            categoryLevels[category] = Math.Max(0, upgradeData.m_upgrade.m_level - 1);
                            unitEvolution.SetCompletedAt(completedAt);
                        }
                    }
                }
            }
            
            // Categories absent from the data stay at level 0.
            foreach (var categoryLevel in categoryLevels)
            {
                var evolution = currentEvolutions.Find(e => e.Category == categoryLevel.Key);                
                evolution.UpdateLevel(categoryLevel.Value);
            }
        }
        else
        {
            var unitEvolutions = _evolutionsPerUnitNameKey[p_unit.m_nameKey];
            for (int i = 0; i < unitEvolutions.Count; i++)
            {
                var unitEvolution = unitEvolutions[i];
                // Without server data each track starts at its number of starter entries, e.g. two
                // starter entries give level 2.
                var startingLevel = unitEvolution.Evolutions.FindAll(e => e.m_isStarter == true).Count;
                unitEvolution.UpdateLevel(startingLevel);
            }
        }
    }

    private static void PopulateEvolutionsPerUnitNameKey(UnitData p_unit)
    {        
        // Does nothing if the unit is already cached.
        if (!_evolutionsPerUnitNameKey.ContainsKey(p_unit.m_nameKey))
        {
            _evolutionsPerUnitNameKey[p_unit.m_nameKey] = new List<UnitEvolution>();
            _evolutionsKey.Add(p_unit.m_nameKey);

            var categories = new List<string>();
            for (var e = 0; e < p_unit.m_evolutions.Count; e++)
            {
                var evolutionData = p_unit.m_evolutions[e];
                if (!categories.Contains(evolutionData.m_category))
                {
                    categories.Add(evolutionData.m_category);
                }
            }
            // Categories are collected in first-seen order, then sorted by their index in the
            // session's evolution ordering; a category missing from it gets -1 and sorts first.
            categories.Sort((c1, c2) => Session.Data.m_evolutionsOrdering.IndexOf(c1).CompareTo(Session.Data.m_evolutionsOrdering.IndexOf(c2)));

            for (var i = 0; i < categories.Count; i++)
            {
                var category = categories[i];
                // Level 0 and completion -1 mean no level bought and no timer.
                UnitEvolution unitEvolution = new UnitEvolution(p_unit, category, 0, -1);
                _evolutionsPerUnitNameKey[p_unit.m_nameKey].Add(unitEvolution);               
            }
        }
    }
}
