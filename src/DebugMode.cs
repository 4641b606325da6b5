/*
 * Exposes the debug switches kept on Session.Debug as static properties and manages per-hero level
 * overrides. SetCustomHeroLevel records a level for a hero, and CustomHeroLevel reads it back only
 * while debug mode and custom hero levels are both switched on.
 */
using UnityEngine;

public class DebugMode
{
    public static bool BypassTokenAuth
    {
        get { return Session.Debug.m_bypassTokenAuth; }
        set { Session.Debug.m_bypassTokenAuth = value; }
    }
    public static bool IsDebugMode
    {
        get { return Session.Debug.m_isDebug; }
        set { Session.Debug.m_isDebug = value; }
    }
    public static bool SendPlanAnyway
    {
        get { return Session.Debug.m_sendPlanAnyway; }
        set { Session.Debug.m_sendPlanAnyway = value; }
    }
    public static bool BypassTutorial
    {
        get { return Session.Debug.m_bypassTutorial; }
        set { Session.Debug.m_bypassTutorial = value; }
    }
    public static bool UseCustomHeroesLevel
    {
        get { return Session.Debug.m_useCustomHeroesLevel; }
        set { Session.Debug.m_useCustomHeroesLevel = value; }
    }

    /// <summary>
    /// Creates an entry only if none matches the hero's data by ==, so repeated calls update one
    /// entry instead of adding duplicates.
    /// </summary>
    public static void SetCustomHeroLevel(UnitData p_hero, int p_level)
    {
        DebugHeroLevel l_heroLevel = Session.Debug.m_heroesLevel.Find((h) => h.m_data == p_hero);

        if (l_heroLevel == null)
        {
            l_heroLevel = new DebugHeroLevel();
            l_heroLevel.m_data = p_hero;
            Session.Debug.m_heroesLevel.Add(l_heroLevel);
        }

        l_heroLevel.m_level = p_level;
    }

    /// <summary>
    /// Returns -1 unless both debug flags are on. With them on, a hero without an entry gets 1, and
    /// a hero given an override of 7 earlier gets 7.
    /// </summary>
    public static int CustomHeroLevel(UnitData p_hero)
    {
        int l_level = -1;

        if (Session.Debug.m_isDebug == true && Session.Debug.m_useCustomHeroesLevel == true)
        {
            DebugHeroLevel l_heroLevel = Session.Debug.m_heroesLevel.Find((h) => h.m_data == p_hero);

            if (l_heroLevel != null)
            {
                l_level = l_heroLevel.m_level;
            }
            else
            {
                l_level = 1;
            }
        }

        return l_level;
    }
}
