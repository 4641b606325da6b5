/*
 * Keeps a carousel's cells in step with the session's replays. A cell is removed when it shows no
 * replay or a replay that is no longer listed, and a cell is added for each replay that is not
 * shown yet.
 */
using System;
using System.Collections.Generic;
using EVDENIX;
using UnityEngine;

/// <summary>
/// Datasource for battle reports.
/// </summary>
public class CarouselDataSourceReport : CarouselDataSource
{
	public Carousel m_carousel;
	
	void Start()
	{
		if (m_carousel != null)
		{
			m_carousel.Refresh();
		}
	}
	
    public override void UpdateCarouselData(Carousel p_carousel)
    {
		// The work is done on a copy, so Session.Replays is left untouched. Entries still in the
		// copy after the loop are the replays that have no cell.
		var replays = new List<Replay>();
		replays.AddRange(Session.Replays);
		
		// remove replays that are no longer there
		for (int i = 0; i < p_carousel.m_list.childCount; i++)
		{
			var carouselCell = p_carousel.m_list.GetChild(i).gameObject;
			if (carouselCell != null)
            {
				ReplayDisplay replayDisplay = carouselCell.GetComponent<ReplayDisplay>();
				if(replayDisplay != null && replayDisplay.m_replay != null)
				{
					if (replays.Contains(replayDisplay.m_replay))
					{
						// Removing the matched replay from the copy keeps the add loop below from
						// giving it a second cell.
						replays.Remove(replayDisplay.m_replay);
					}
					else
					{
						p_carousel.RemoveCell(carouselCell);
					}
				}
				else
				{
					p_carousel.RemoveCell(carouselCell);
				}
            }
		}

		// now add cells for replays not shown yet
		foreach(var replay in replays) 
		{
			var go = p_carousel.AddCell();
			go.GetComponent<ReplayDisplay>().SetReplay(replay);
		}
    }
}
