/*
 * Saves the active army and the edited battle plan to the server in batched requests. A coroutine
 * calls TriggerSave every Session.Data.m_autoSaveFrequency; a save only runs while Dirty is set.
 * Saving blocks overlapping saves until SaveHandler clears it, and only a successful reply clears
 * Dirty.
 */
using UnityEngine;
using System.Collections;

public class AutoSaveSystem : MonoBehaviour
{
	private static AutoSaveSystem _instance = null;

	void Awake()
	{
		_instance = this;

		Saving = false;
		// Dirty starts true, so the first coroutine tick attempts a save.
		Dirty = true;
	}

	void Start()
	{
		StartCoroutine(AutoSave());
	}

	void OnDestroy()
	{
		// Pending changes are force-saved when the object is destroyed.
		if (Dirty)
		{
			TriggerSave(true);
		}

		StopAllCoroutines();
	}

	public static bool Saving
	{
		get;
		set;
	}

	public static bool Dirty
	{
		get;
		set;
	}

	public static void ForceSave()
	{
		if (!ReferenceEquals(_instance, null))
			_instance.Save(true);
	}

	public static void TriggerSave(bool p_forceSave = false)
	{
		if (!ReferenceEquals(_instance, null) && Dirty)
			_instance.Save(p_forceSave);
	}

	public static void BatchArmyUpdate()
	{
		if( !ReferenceEquals( _instance, null ) )
		{
			Saving = true;
			EVDENIX.Unity.RequestManager.BatchEvent("army_update", Session.UserCurrent.ActiveArmy.JSON(), _instance.SaveHandler);
		}
	}

	void Save(bool p_forceSave=false)
	{
		// Nothing is saved while a save is in flight or before the tutorial is done. p_forceSave
		// sends both the army and the plan whatever the editing state.
		if (!Saving && Session.UserCurrent.TutoState == TutorialState.Done){
			if (Session.State == UserState.EditingActive || p_forceSave)
			{
				if (Session.UserCurrent.ActiveArmy != null)
				{
					BatchArmyUpdate();
					EVDENIX.Unity.RequestManager.BatchSend();
				}
			}
			
			if (Session.State == UserState.EditingPassive || p_forceSave)
			{
				if (Session.PlanEdited != null && !string.IsNullOrEmpty(Session.PlanEdited.m_id))
				{
					EVDENIX.Unity.RequestManager.BatchEvent("user_battleplans_update", Session.PlanEdited.JSON(true, 0), SaveHandler);
					EVDENIX.Unity.RequestManager.BatchSend();
					
					Saving = true;				
				}
			}
		}
	}
	
	IEnumerator AutoSave()
	{
		while(true)
		{
			TriggerSave();
			
			yield return new WaitForSeconds(Session.Data.m_autoSaveFrequency);
		}
	}

	void SaveHandler(System.Collections.IDictionary p_values, bool p_success)
	{
		if (p_success)
		{
			// A failed save leaves Dirty set, so the next tick retries.
			Dirty = false;
		}

		Saving = false;
	}
}
