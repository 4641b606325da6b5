/*
 * Advances mine production every ten seconds once paths are initialized, covering mines in
 * outposts the player owns and the user's standalone mines. It publishes a notification event
 * whenever a mine's update reports one. MineCampGenerateEvent carries the currency type and index
 * of a standalone mine for those notifications.
 */
using UnityEngine;
using System.Collections;

public class MineCampGenerateEvent
{
    public int m_index;
    public CurrencyType m_currencyType;

    public MineCampGenerateEvent(CurrencyType p_currencyType, int p_index)
    {
        m_index = p_index;
        m_currencyType = p_currencyType;
    }
}

public class FreemiumGenerator : MonoBehaviour
{
	void Awake()
	{
		GameObject.DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// Waits for path initialization before the first production update.
	/// </summary>
	IEnumerator Start()
	{
		do
		{
			yield return new WaitForEndOfFrame();
		}
		while (!PathManager.IsInitialized);

		StartCoroutine(UpdateFreemiumGeneration());
	}

	IEnumerator UpdateFreemiumGeneration()
	{
		while (true)
		{
            // Managed Outpost Mines
            for (int i = 0; i < StagesContainer.Outposts.Count; ++i)
            {
                Outpost l_outpost = StagesContainer.Outposts[i];
                Mine l_mine = l_outpost.Mine;

                // Outposts without a mine or owned by anyone else are skipped.
                if (l_mine != null && l_outpost.Owner == OutpostOwner.Me)
                {
                    bool l_notify = l_mine.UpdateProduction();

                    if (l_notify)
                    {
                        NotificationSystem.Publish(new MineOutpostGenerateEvent(l_outpost));
                    }
                }
            }

            // Managed Mines (not in an outpost)
            if (Session.UserCurrent.m_mines != null)
            {
                for (int i = 0; i < Session.UserCurrent.m_mines.Count; i++)
                {
                    Mine l_mine = Session.UserCurrent.m_mines[i];

                    bool l_notify = false;

                    // Uninitialized mines are neither advanced nor notified.
                    if (l_mine.Initialized)
                    {
                        l_notify = l_mine.UpdateProduction();
                    }

                    if (l_notify)
                    {
                        NotificationSystem.Publish(new MineCampGenerateEvent(l_mine.m_type, l_mine.Index));
                    }
                }
            }

            // The ten-second wait follows both passes, so each pass of the loop visits every mine
            // once.
            yield return new WaitForSeconds(10f);
		}
	}
}
