/*
 * Declares small message classes for world, UI and battle; all but ReplayUploadInfo carry no data,
 * and it holds an upload URL and file name set by its constructor.
 */
using UnityEngine;

using EVDENIX.Unity;
using MiniJSON;

#region world

public class WorldmapUpdateEvent
{
	public WorldmapUpdateEvent()
	{
	}
}

public class CampaignCurrentUpdateEvent
{
    public CampaignCurrentUpdateEvent()
    {
    }
}

#endregion

#region UI

public class RebootEvent
{
	public RebootEvent(){}	
}
#endregion

#region battle
public class ReplayUploadInfo
{
    public string m_uploadURL;

    public string m_uploadFileName;

    public ReplayUploadInfo(string p_uploadURL, string p_uploadFileName)
    {
        m_uploadURL = p_uploadURL;
        m_uploadFileName = p_uploadFileName;
    }
}
#endregion
