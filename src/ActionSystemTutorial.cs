/*
 * Static step actions for a tutorial or scripted sequence, plus a small event payload type. Each
 * public method of ActionSystemTutorial takes a Sequence and CustomStep first and an optional
 * NotificationParameter last, followed by step-specific arguments. They change session state
 * (armies, replays, bank, tutorial state), toggle UI and input systems, and highlight battle
 * objects. Several read values from the sequence's m_context dictionary ("delay", "campaign",
 * "troop", "hero"), which earlier steps must have filled. All dialog steps end in ShowDialogHero,
 * which reuses or creates a single object named "Dialog" that HideDialog later finds by the same
 * name.
 */
using System;
using System.Collections.Generic;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Event payload that holds one unit; the constructor stores the given reference unchanged.
/// </summary>
public class SpawnUnitEvent
{
	public UnitData m_unit;

	public SpawnUnitEvent(UnitData p_unit)
	{
		this.m_unit = p_unit;
	}
}

public static class ActionSystemTutorial
{
	public static void DisplayBattleResult(Sequence p_sequence, CustomStep p_step, NotificationParameter p_notificationParameter = null)
	{
		// The "delay" key must already be in the sequence context, or the indexer throws. Its
		// value is turned into a string and parsed with the current culture's number format.
		float delay = float.Parse(p_sequence.m_context["delay"].ToString());
		BattleSystem.DelayedPopupBattleResult(delay);
	}

	public static void AddFakeReplay(Sequence p_sequence, CustomStep p_step, PVEStageData p_stage, NotificationParameter p_notificationParameter = null)
	{
		// The name check makes this step run only once: a second call sees the replay it added
		// before and does nothing.
		if (!Session.Replays.Exists((Replay r) => r.m_userActiveName == "Raider77"))
		{
			Session.UserCurrent.m_replayNew = true;
			Replay replay = new Replay(string.Empty, Utils.Timestamp(true), "Raider77", "Vindil", true);
			// Zero Freemium1 loot, so the replay shows a raid that took nothing.
			replay.m_passiveUserLoot = new Price(CurrencyType.Freemium1, 0);
			replay.m_battleType = BattleType.RaidPVP;
			replay.m_fakeReplay = p_stage;
			Session.Replays.Add(replay);
		}
	}

	public static void AddFakePremiumForHeroBuy(Sequence p_sequence, CustomStep p_step, NotificationParameter p_notificationParameter = null)
	{
		// Uses the first hero in Session.AllUnits with Availability.Yes, so at least one such hero
		// must exist. The user is credited that hero's full price, and only the premium part is
		// announced in the event.
		Price priceForUnit = UnitContent.PriceForUnit(Session.AllUnits.Find((UnitData u) => u.m_isHero && u.m_availability == Availability.Yes).m_nameKey);
		Session.UserCurrent.Bank.Add(priceForUnit);
		NotificationSystem.Publish(new FakeCollectEvent(priceForUnit.Value(CurrencyType.Premium)));
	}

	public static void EnableOpenCamp(Sequence p_sequence, CustomStep p_step, bool p_enable, NotificationParameter p_notificationParameter = null)
	{
		// Both flags are static and are set to the inverse of p_enable, so true unlocks both
		// displays together.
		PlayerDetailsDisplay.m_disabled = !p_enable;
		OpenCamp.m_disabled = !p_enable;
	}

	public static void WorldmapFocus(Sequence p_sequence, CustomStep p_step, Vector2 p_dest, NotificationParameter p_notificationParameter = null)
	{
		WorldMapPopup.AnimatePosition(p_dest, true);
	}

	public static void DisplayWorldmap(Sequence p_sequence, CustomStep p_step, bool p_display, NotificationParameter p_notificationParameter = null)
	{
		OpenWorldmap.DisplayWorldMap(p_display);
	}

	public static void ClearActiveSquad(Sequence p_sequence, CustomStep p_step, NotificationParameter p_notificationParameter = null)
	{
		Session.UserCurrent.ActiveArmy.Clear();
	}

	public static void Instantiate(Sequence p_sequence, CustomStep p_step, GameObject p_prefab, NotificationParameter p_notificationParameter = null)
	{
		PopupSystem.CreateAndShowPopup(p_prefab, BlurMode.Normal);
	}

	public static void SetActiveSquad(Sequence p_sequence, CustomStep p_step, int p_index, UnitData p_hero, UnitData p_troop, NotificationParameter p_notificationParameter = null)
	{
		// Removing and then adding at the same index replaces that slot. The hero is set before
		// Fill so the squad has its leader when troops are added.
		Session.UserCurrent.ActiveArmy.RemoveSquad(p_index);
		Squad squad = Session.UserCurrent.ActiveArmy.AddSquad(TeamPlayer.Active, p_index);
		squad.m_hero = p_hero;
		squad.Fill(p_troop, Session.UserCurrent.ActiveArmy, false);
	}

	public static void SetPassiveSquad(Sequence p_sequence, CustomStep p_step, int p_index, UnitData p_hero, UnitData p_troop, NotificationParameter p_notificationParameter = null)
	{
		// Does nothing when no plan is being edited.
		if (Session.PlanEdited != null)
		{
			Session.PlanEdited.RemoveSquad(p_index);
			Squad squad = Session.PlanEdited.AddSquad(TeamPlayer.Passive, p_index);
			// The deploy position is computed from the index that AddSquad gave the squad, so this
			// must come after AddSquad.
			Vector3 deployPosition = DeploymentSystem.Position(squad.m_index, TeamPlayer.Passive);
			squad.SetDeployPosition(deployPosition, true, false);
			squad.AddUnit(p_hero, true, true);
			squad.Fill(p_troop, Session.PlanEdited, true);
		}
	}

	public static void EnableSquadControl(Sequence p_sequence, CustomStep p_step, bool p_enable, NotificationParameter p_notificationParameter = null)
	{
		GroupSelectionSystem.Enable(p_enable);
	}

	public static void EnableSpecificSquadControl(Sequence p_sequence, CustomStep p_step, int p_index, NotificationParameter p_notificationParameter = null)
	{
		GroupSelectionSystem.EnableOnlyForSquad(p_index);
	}

	public static void EnableOrderControl(Sequence p_sequence, CustomStep p_step, bool p_enable, NotificationParameter p_notificationParameter = null)
	{
		// Only groups that have a squad are changed; groups without one keep their current
		// CanEditOrder.
		for (int i = 0; i < Group.m_allGroups.Count; i++)
		{
			Group group = Group.m_allGroups[i];
			if (group.m_squad != null)
			{
				group.m_squad.CanEditOrder = p_enable;
			}
		}
	}

	/// <summary>
	/// Exclusive toggle across all groups, and the index check ignores team. Example with p_index 2
	/// and p_enable true: squad 2 becomes editable and squads 0, 1 and 3 are locked. With p_enable
	/// false it is the reverse: squad 2 is locked and every other squad is editable.
	/// </summary>
	public static void EnableSpecificOrderControl(Sequence p_sequence, CustomStep p_step, bool p_enable, int p_index, NotificationParameter p_notificationParameter = null)
	{
		for (int i = 0; i < Group.m_allGroups.Count; i++)
		{
			Group group = Group.m_allGroups[i];
			if (group.m_squad != null)
			{
				if (group.m_squad.m_index == p_index)
				{
					group.m_squad.CanEditOrder = p_enable;
				}
				else
				{
					group.m_squad.CanEditOrder = !p_enable;
				}
			}
		}
	}

	public static void GlowObjective(Sequence p_sequence, CustomStep p_step, int p_index, bool p_enable, NotificationParameter p_notificationParameter = null)
	{
		// Looks the objective up by m_id, not by list position as FocusOnObjective does. A missing
		// objective or display leaves the step a no-op.
		Objective objective = Objective.m_allObjectives.Find((Objective o) => o.m_id == p_index);
		if (objective != null && objective.m_objectiveDisplay != null)
		{
			objective.m_objectiveDisplay.Glow(p_enable);
		}
	}

	public static void EnableOrderOption(Sequence p_sequence, CustomStep p_step, bool p_enable, NotificationParameter p_notificationParameter = null)
	{
		// Disable takes the inverse, so p_enable true turns order options on.
		OrderOptionSystem.Disable(!p_enable);
	}

	public static void SetSpecificTimeOrderOption(Sequence p_sequence, CustomStep p_step, int p_time, NotificationParameter p_notificationParameter = null)
	{
		OrderOptionSystem.SetCloseOnlyTime(p_time);
	}

	public static void EnableGameObjectChildren(Sequence p_sequence, CustomStep p_step, string p_tag, bool p_enable, NotificationParameter p_notificationParameter = null)
	{
		// Only the first object with the tag is used, and only its direct children are switched.
		// The tagged object itself and deeper descendants are not touched directly.
		GameObject gameObject = GameObject.FindGameObjectWithTag(p_tag);
		if (gameObject != null)
		{
			Transform transform = gameObject.transform;
			for (int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				child.gameObject.SetActive(p_enable);
			}
		}
	}

	public static void SetSquadDestination(Sequence p_sequence, CustomStep p_step, string p_tag, int p_index, TeamPlayer p_team, NotificationParameter p_notificationParameter = null)
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag(p_tag);
		// The group must match both squad index and team, since both sides can use the same
		// indices.
		Group group = Group.m_allGroups.Find((Group g) => g.m_squad != null && g.m_squad.m_index == p_index && g.m_squad.m_team == p_team);
		if (gameObject != null && group != null)
		{
			// Gives the group a live order to the tagged object's position.
			// SetSquadOrderDestination below moves the order-editing banner instead.
			group.SetActiveOrder(gameObject.transform.position);
		}
	}

	public static void SetSquadOrderDestination(Sequence p_sequence, CustomStep p_step, string p_tag, int p_index, TeamPlayer p_team, NotificationParameter p_notificationParameter = null)
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag(p_tag);
		Group group = Group.m_allGroups.Find((Group g) => g.m_squad != null && g.m_squad.m_index == p_index && g.m_squad.m_team == p_team);
		if (gameObject != null && group != null && group.m_squad != null)
		{
			// Moves the banner of the group's OrderEdition component to the tagged position.
			group.m_groupEdition.OrderGameObject.GetComponent<OrderEdition>().ForcePosition(gameObject.transform.position);
		}
	}

	public static void SetMinTime(Sequence p_sequence, CustomStep p_step, float p_time, NotificationParameter p_notificationParameter = null)
	{
		TimerSystem.SetMinTime(p_time);
	}

	public static void ClearPassiveMap(Sequence p_sequence, CustomStep p_step, Map p_map, NotificationParameter p_notificationParameter = null)
	{
		// Clears every army in every battleplan the current user holds.
		for (int i = 0; i < Session.UserCurrent.m_plans.Count; i++)
		{
			Battleplan battleplan = Session.UserCurrent.m_plans[i];
			for (int j = 0; j < battleplan.m_plans.Count; j++)
			{
				Army army = battleplan.m_plans[j];
				army.Clear();
			}
		}
	}

	public static void EnableChildren(Sequence p_sequence, CustomStep p_step, bool p_enable, bool p_onGroup, NotificationParameter p_notificationParameter = null)
	{
		// Acts on the direct children of the sequence agent's transform. If the agent or its
		// transform is null, the step does nothing.
		SequenceAgent agent = p_sequence.Agent;
		if (agent != null && agent.m_transform != null)
		{
			for (int i = 0; i < agent.m_transform.childCount; i++)
			{
				Transform child = agent.m_transform.GetChild(i);
				child.gameObject.SetActive(p_enable);
			}
		}
	}

	public static void ShowInfo(Sequence p_action, CustomStep p_step, string p_text, NotificationParameter p_notificationParameter = null)
	{
		Tutorial.DisplayInfo(p_text, true, null, false, false);
	}

	public static void HideInfo(Sequence p_action, CustomStep p_step, NotificationParameter p_notificationParameter = null)
	{
		// GameObject.Find matches by name and returns only an active object, so a hidden
		// "HelpInfo" is left in place.
		GameObject gameObject = GameObject.Find("HelpInfo");
		if (gameObject != null)
		{
			UnityEngine.Object.DestroyObject(gameObject);
		}
	}

	public static void ShowCampaignDialog(Sequence p_action, CustomStep p_step, bool p_after, string p_indexKey, string p_eventOnSkip, NotificationParameter p_notificationParameter = null)
	{
		// Runs only when a PVE stage is current and either the tutorial is not done or the stage
		// is a campaign stage. Both p_indexKey and "campaign" must be in the context.
		if (Session.PVEStageDataCurrent != null && (Session.UserCurrent.TutoState != TutorialState.Done || Session.PVEStageDataCurrent.IsCampaign))
		{
			if (p_action.m_context.ContainsKey(p_indexKey) && p_action.m_context.ContainsKey("campaign"))
			{
				string keyPrefix = "dialog.masterlock";
				// The campaign value is appended directly to "masterlock" with no dot. With
				// campaign 3, index 2 and p_after false, the prefix is
				// "dialog.masterlock3.before.2".
				keyPrefix = keyPrefix + p_action.m_context["campaign"].ToString() + ".";
				if (p_after)
				{
					keyPrefix += "after.";
				}
				else
				{
					keyPrefix += "before.";
				}
				keyPrefix += p_action.m_context[p_indexKey].ToString();
				// Takes a full localization key that starts with the prefix. Its last two
				// dot-separated parts choose the speaker and the side.
				string keyStartingWith = LanguageManager.GetKeyStartingWith(keyPrefix);
				if (keyStartingWith != null)
				{
					string[] keyParts = keyStartingWith.Split(new char[]
					{
						'.'
					});
					if (keyParts.Length > 1)
					{
						// Example key "dialog.masterlock3.before.2.left.archer": the last part
						// gives name key "unit.archer.name". If no unit matches, unitData stays
						// null and the dialog is still shown.
						UnitData unitData = Session.AllUnits.Find((UnitData u) => u.m_nameKey == "unit." + keyParts[keyParts.Length - 1] + ".name");
						DialogType dialogType = DialogType.Right;
						// Only the exact part "left" selects DialogType.Left; any other value
						// falls back to Right.
						string side = keyParts[keyParts.Length - 2].ToString();
						if (side == "left")
						{
							dialogType = DialogType.Left;
						}
						// The full key found above is passed as the dialog text.
						ActionSystemTutorial.ShowDialogHero(p_action, dialogType, unitData, keyStartingWith, p_eventOnSkip, null, 0f);
					}
				}
			}
		}
	}

	public static void ShowDialog(Sequence p_action, CustomStep p_step, DialogType p_type, UnitData p_unit, string p_text, string p_eventOnSkip, float p_delay, NotificationParameter p_notificationParameter = null)
	{
		ActionSystemTutorial.ShowDialogHero(p_action, p_type, p_unit, p_text, p_eventOnSkip, null, p_delay);
	}

	public static void ShowDialogContext(Sequence p_action, CustomStep p_step, DialogType p_type, string p_key, string p_text, string p_eventOnSkip, float p_delay, NotificationParameter p_notificationParameter = null)
	{
		// The context indexer throws if p_key is missing. If the value is not a UnitData, no
		// dialog is shown.
		UnitData unitData = p_action.m_context[p_key] as UnitData;
		if (unitData != null)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			if (p_action.m_context.ContainsKey("troop"))
			{
				UnitData troop = p_action.m_context["troop"] as UnitData;
				// "[UNITS]" in the text is replaced with the troop's plural localized name.
				dictionary.Add("[UNITS]", troop.LocalizedNamePlural);
			}
			ActionSystemTutorial.ShowDialogHero(p_action, p_type, unitData, p_text, p_eventOnSkip, dictionary, p_delay);
		}
	}

	public static void ShowDialogGeneric(Sequence p_action, CustomStep p_step, DialogType p_type, int p_index, string p_text, string p_eventOnSkip, float p_delay, NotificationParameter p_notificationParameter = null)
	{
		UnitData unitData = null;
		// Only the upper bound is checked. With no user army, an index past the squad count or a
		// squad without a hero, the dialog is shown with a null unit.
		if (Session.UserArmy != null && p_index < Session.UserArmy.m_squads.Count)
		{
			Squad squad = Session.UserArmy.m_squads[p_index];
			if (squad.m_hero != null)
			{
				unitData = squad.m_hero;
			}
		}
		ActionSystemTutorial.ShowDialogHero(p_action, p_type, unitData, p_text, p_eventOnSkip, null, p_delay);
	}

	public static void ShowDialogSquad(Sequence p_action, CustomStep p_step, DialogType p_type, string p_text, string p_eventOnSkip, float p_delay, NotificationParameter p_notificationParameter = null)
	{
		// Both "troop" and "hero" must be in the context; otherwise no dialog appears.
		if (p_action.m_context.ContainsKey("troop") && p_action.m_context.ContainsKey("hero"))
		{
			UnitData troop = p_action.m_context["troop"] as UnitData;
			UnitData hero = p_action.m_context["hero"] as UnitData;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add("[UNITS]", troop.LocalizedNamePlural);
			ActionSystemTutorial.ShowDialogHero(p_action, p_type, hero, p_text, p_eventOnSkip, dictionary, p_delay);
		}
	}

	private static void ShowDialogHero(Sequence p_action, DialogType p_type, UnitData p_unitData, string p_text, string p_eventOnSkip, Dictionary<string, string> p_replaceDic, float p_delay)
	{
		// Reusing an existing "Dialog" object means repeated calls update one dialog instead of
		// stacking copies.
		GameObject gameObject = GameObject.Find("Dialog");
		if (gameObject == null)
		{
			GameObject dialog = Session.Data.m_dialog;
			if (Session.Data.m_dialog != null)
			{
				gameObject = UnityEngine.Object.Instantiate<GameObject>(dialog);
				// The clone is renamed from Unity's "(Clone)"-suffixed name so that later lookups
				// here and in HideDialog find it. If the prefab is null, nothing is shown.
				gameObject.name = "Dialog";
			}
		}
		if (gameObject != null)
		{
			DialogDisplay dialogDisplay = gameObject.GetComponent<DialogDisplay>();
			if (dialogDisplay != null)
			{
				// The sequence agent is passed along with the skip event name, so the display can
				// refer back to the running sequence.
				dialogDisplay.SetDialog(p_action.Agent, p_type, p_text, p_unitData, p_eventOnSkip, p_replaceDic, p_delay);
			}
		}
	}

	public static void HideDialog(Sequence p_action, CustomStep p_step, float p_delay, NotificationParameter p_notificationParameter = null)
	{
		GameObject gameObject = GameObject.Find("Dialog");
		if (gameObject != null)
		{
			DialogDisplay dialogDisplay = gameObject.GetComponent<DialogDisplay>();
			if (dialogDisplay != null)
			{
				// Only hides the dialog after the delay. The object stays in the scene and is
				// reused by the next ShowDialogHero.
				dialogDisplay.Hide(p_delay);
			}
		}
	}

	public static void CompleteTutorial(Sequence p_action, CustomStep p_step, string p_tutorialName, NotificationParameter p_notificationParameter = null)
	{
		Tutorial.CompleteTutorial(p_tutorialName, null, null);
	}

	public static void SetTutorialState(Sequence p_action, CustomStep p_step, TutorialState p_newState, NotificationParameter p_notificationParameter = null)
	{
		// Also changes the condition that ShowCampaignDialog checks, so setting Done limits
		// dialogs to campaign stages.
		Session.UserCurrent.TutoState = p_newState;
	}

	public static void FocusOnSquad(Sequence p_action, CustomStep p_step, TeamPlayer p_team, int p_index, bool p_animate, NotificationParameter p_notificationParameter = null)
	{
		// Does not stop at the first match; every matching group's units have their selection
		// animated.
		for (int i = 0; i < Group.m_allGroups.Count; i++)
		{
			Group group = Group.m_allGroups[i];
			if (group != null && group.m_team == p_team && group.m_squad != null && group.m_squad.m_index == p_index)
			{
				for (int j = 0; j < group.m_units.Count; j++)
				{
					Unit unit = group.m_units[j];
					unit.m_selection.Animate(p_animate);
				}
			}
		}
	}

	public static void FocusOnAnyBannerWithOrder(Sequence p_action, CustomStep p_step, float p_animationTime, AnimationCurve p_curve, NotificationParameter p_notificationParameter = null)
	{
		// Picks the first active-team group whose squad has an order, in m_allGroups order.
		Group group = Group.m_allGroups.Find((Group g) => g.m_team == TeamPlayer.Active && g.m_squad != null && g.m_squad.m_order != null);
		OrderEdition orderEdition = null;
		if (group != null && group.m_groupEdition != null && group.m_groupEdition.OrderGameObject != null)
		{
			orderEdition = group.m_groupEdition.OrderGameObject.GetComponent<OrderEdition>();
		}
		if (orderEdition != null)
		{
			orderEdition.m_selection.SetActive(true);
			orderEdition.AnimateSelection(true);
			if (orderEdition.m_animator != null)
			{
				// The parameter name must match the one defined in the banner's animator
				// controller.
				orderEdition.m_animator.SetBool("IsHighlighed", true);
			}
			if (Camera.main != null)
			{
				CameraPan cameraPan = Camera.main.GetComponent<CameraPan>();
				if (cameraPan != null)
				{
					// The camera goes to 20 units above and 20 units behind the banner on z, over
					// p_animationTime along p_curve.
					cameraPan.SetDestination(orderEdition.gameObject.transform.position + new Vector3(0f, 20f, -20f), true, p_animationTime, p_curve);
				}
			}
		}
	}

	public static void RemoveFocusOnAllBanners(Sequence p_action, CustomStep p_step, NotificationParameter p_notificationParameter = null)
	{
		for (int i = 0; i < Group.m_allGroups.Count; i++)
		{
			Group group = Group.m_allGroups[i];
			OrderEdition orderEdition = null;
			if (group != null && group.m_groupEdition != null && group.m_groupEdition.OrderGameObject != null)
			{
				orderEdition = group.m_groupEdition.OrderGameObject.GetComponent<OrderEdition>();
			}
			if (orderEdition != null)
			{
				// Turns off selection and highlight on every banner but does not call
				// AnimateSelection, unlike FocusOnBanner with p_enable false.
				orderEdition.m_selection.SetActive(false);
				if (orderEdition.m_animator != null)
				{
					orderEdition.m_animator.SetBool("IsHighlighed", false);
				}
			}
		}
	}

	public static void FocusOnBanner(Sequence p_action, CustomStep p_step, TeamPlayer p_team, int p_index, bool p_enable, bool p_animate, NotificationParameter p_notificationParameter = null)
	{
		Group group = Group.m_allGroups.Find((Group g) => g.m_team == p_team && g.m_squad != null && g.m_squad.m_index == p_index);
		OrderEdition orderEdition = null;
		if (group != null && group.m_groupEdition != null && group.m_groupEdition.OrderGameObject != null)
		{
			orderEdition = group.m_groupEdition.OrderGameObject.GetComponent<OrderEdition>();
		}
		if (orderEdition != null)
		{
			orderEdition.m_selection.SetActive(p_enable);
			// p_animate only controls the selection animation; the selection object and the
			// highlight are always set to p_enable.
			if (p_animate)
			{
				orderEdition.AnimateSelection(p_enable);
			}
			if (orderEdition.m_animator != null)
			{
				orderEdition.m_animator.SetBool("IsHighlighed", p_enable);
			}
		}
	}

	public static void FocusOnObjective(Sequence p_action, CustomStep p_step, int p_index, bool p_enable = true, NotificationParameter p_notificationParameter = null)
	{
		// Indexes the list by position, unlike GlowObjective, which matches m_id. An index outside
		// the list throws.
		Objective objective = Objective.m_allObjectives[p_index];
		objective.m_objectiveDisplay.Focus(p_enable);
	}
}
