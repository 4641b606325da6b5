/*
 * Drives the plan tabs of the current map: one tab per saved plan, an add button and option
 * popups, with create, copy and delete requests sent through the batched RequestManager. Fields
 * carry state between calls: _popupPlanIndex names the open popup, _request holds the last request
 * kind so a RetryMultiplanRequest notification replays it, and _newArmy keeps the army built for a
 * create call until its handler stores it. Each request shows a loading object that its handler
 * destroys; success updates the session plans and reloads the outpost, and failure opens one error
 * popup. UpdateDisplay rebuilds the view after every change.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using UnityEngine.UI;
using EVDENIX.Unity;

public class Multiplan : MonoBehaviour {

    private enum RequestMultiplan {
        CreateEmpty,
        CreateCopy,
        Delete,
    }

    public Canvas m_canvas;
    public Sprite m_normal;
    public Sprite m_selected;
    public List<Button> m_buttonsPlans;
    public GameObject m_add;
    public Transform m_popupOption;
    public Transform m_popupOptionSimple;
    public Transform m_popupCreate;
    public GameObject m_popupCancel;
    public GameObject m_popupError;
    public GameObject m_buttonPlanTools;

    // Internal
    private RequestMultiplan _request;
    /// <summary>
    /// Plan slots allowed, 1 to 3, recomputed from unlocked options by UpdateDisplay.
    /// </summary>
    private int _maxPlan = 1;
    /// <summary>
    /// Open popup: -1 means none, 100 means the create popup at the add button, and any other value
    /// is the tab index whose options are shown.
    /// </summary>
    private int _popupPlanIndex = -1;
    private Army _newArmy;
    private GameObject _error;
    private GameObject _loading;
    /// <summary>
    /// Current map's plans, fetched once in Start and edited in place by ErasePlanHandler.
    /// </summary>
    private Battleplan _battleplan;

    private void Start() {
        NotificationCenter.AddObserver("RetryMultiplanRequest", RetryRequest);
        NotificationSystem.Subscribe(this);
        _battleplan = Session.UserCurrent.GetBattleplan(Session.MapCurrent.m_nameKey);
        UpdateDisplay();
    }

    private void OnDestroy() {
        NotificationCenter.RemoveObserver("RetryMultiplanRequest", RetryRequest);
    }

    /// <summary>
    /// Refreshes only for results carrying an unlock, which may change the options that set the
    /// slot limit.
    /// </summary>
    public void HandleEvent(LeagueResultEvent p_event) {
        if (p_event.m_result != null && p_event.m_result.m_unlock != null) {
            UpdateDisplay();
        }
    }

    public void HandleEvent(TutorialStateUpdateEvent p_event) {
        UpdateDisplay();
    }

    public void OpenPlan() {
        Army army = Session.UserCurrent.GetPlan(Session.MapCurrent.m_nameKey, _popupPlanIndex);
        if (army != null) {
            Session.UserCurrent.IndexPlanSelected = _popupPlanIndex;
            Session.LoadUserOutpost(army);
        }
    }

    private void DisplayPopupError() {
        if (_error == null) {
            _error = Instantiate(m_popupError);
        }
    }

    /// <summary>
    /// The replay uses whatever _popupPlanIndex holds at that moment, so a retried delete targets
    /// the currently open tab.
    /// </summary>
    public void RetryRequest(Notification p_notification) {
        // Each request is replayed as the same kind of request.
        if (_request == RequestMultiplan.Delete) {
            ErasePlan();
        } else if (_request == RequestMultiplan.CreateCopy) {
            CreateCopy();
        } else {
            CreatePlan();
        }
    }

    public void ErasePlan() {
        // Needs a valid tab index and at least two plans, so the last plan cannot be deleted; a
        // plan without a server id sends nothing.
        if (_popupPlanIndex >= 0 && _popupPlanIndex < _battleplan.m_plans.Count && _battleplan.m_plans.Count > 1) {
            Army army = _battleplan.m_plans[_popupPlanIndex];
            if (!string.IsNullOrEmpty(army.m_id)) {
                if (_loading == null) {
                    _loading = Instantiate(Prefabs.LoadingBattleResult);
                }
                _request = RequestMultiplan.Delete;
                Dictionary<string, object> dictDelete = new Dictionary<string, object>();
                dictDelete.Add("id", army.m_id);
                EVDENIX.Unity.RequestManager.BatchEvent("user_battleplans_delete", dictDelete, ErasePlanHandler);
                EVDENIX.Unity.RequestManager.BatchSend();
            }
        }
    }

    public void ErasePlanHandler(System.Collections.IDictionary p_values, bool p_success) {
        if (_loading != null) {
            Destroy(_loading);
        }
        if (p_success) {
            if (_popupPlanIndex >= 0 && _popupPlanIndex < _battleplan.m_plans.Count && _battleplan.m_plans.Count > 1) {
                NotificationSystem.Publish(new EditMultiplanEvent(true));
                _battleplan.m_plans.RemoveAt(_popupPlanIndex);
                Session.UserCurrent.UpdatePlanIndex(Session.MapCurrent.m_nameKey);

                bool current = false;
                // Keeps the selection on the same army: with three plans and selection 2, deleting
                // index 0 moves it to 1; deleting index 2 clamps it to 1, the new last plan, which
                // is then loaded; deleting a higher index changes nothing.
                if (_popupPlanIndex == Session.UserCurrent.IndexPlanSelected) {
                    current = true;
                    Session.UserCurrent.IndexPlanSelected = Mathf.Clamp(Session.UserCurrent.IndexPlanSelected, 0, _battleplan.m_plans.Count - 1);
                } else if (_popupPlanIndex < Session.UserCurrent.IndexPlanSelected) {
                    Session.UserCurrent.IndexPlanSelected = Mathf.Clamp(Session.UserCurrent.IndexPlanSelected - 1, 0, _battleplan.m_plans.Count - 1);
                }
                if (current) {
                    Army army = Session.UserCurrent.GetPlan(Session.MapCurrent.m_nameKey, Session.UserCurrent.IndexPlanSelected);
                    if (army != null) {
                        Session.LoadUserOutpost(army);
                    }
                }
                _popupPlanIndex = -1;
                UpdateDisplay();
            }
        } else {
            // An existing error popup is reused instead of stacking a second one, and the plan
            // list stays as it was.
            DisplayPopupError();
        }
    }

    public void CreatePlan() {
        if (_loading == null) {
            _loading = Instantiate(Prefabs.LoadingBattleResult);
        }
        _request = RequestMultiplan.CreateEmpty;
        _newArmy = new Army(Session.MapCurrent);
        // Index is the current plan count, so the plan goes in the next slot: with two plans it
        // gets index 2.
        _newArmy.m_index = Session.UserCurrent.GetBattleplan(Session.MapCurrent.m_nameKey).m_plans.Count;

        EVDENIX.Unity.RequestManager.BatchEvent("user_battleplans_new", _newArmy.JSON(), CreatePlanHandler);
        EVDENIX.Unity.RequestManager.BatchSend();
    }

    public void CreateCopy() {
        if (_loading == null) {
            _loading = Instantiate(Prefabs.LoadingBattleResult);
        }
        _request = RequestMultiplan.CreateCopy;
        // The kept copy is a passive-team copy of the session army, while the request body is that
        // army's own JSON with only its index replaced.
        _newArmy = Army.CopyArmy(Session.UserArmy, TeamPlayer.Passive);
        _newArmy.m_index = Session.UserCurrent.GetBattleplan(Session.MapCurrent.m_nameKey).m_plans.Count;
        Dictionary<string, object> dict = Session.UserArmy.JSON();
        dict["index"] = _newArmy.m_index;
        EVDENIX.Unity.RequestManager.BatchEvent("user_battleplans_new", dict, CreatePlanHandler);
        EVDENIX.Unity.RequestManager.BatchSend();
    }
    
    public void CreatePlanHandler(System.Collections.IDictionary p_values, bool p_success) {
        if (_loading != null) {
            Destroy(_loading);
        }
        if (p_success) {
            // A successful reply without battle_plan_id only removes the loading overlay.
            if (p_values.Contains("battle_plan_id")) {
                NotificationSystem.Publish(new EditMultiplanEvent(false));
                Session.UserCurrent.IndexPlanSelected = _newArmy.m_index;
                _newArmy.m_id = p_values["battle_plan_id"].ToString();
                Session.UserCurrent.AddPlan(_newArmy);
                Session.LoadUserOutpost(_newArmy);
            }
        } else {
            DisplayPopupError();
        }
    }

    public void ClosePopup() {
        _popupPlanIndex = -1;
        UpdateDisplay();
    }

    public void DisplayPopup(int p_index) {
        _popupPlanIndex = p_index;
        UpdateDisplay();
    }

    private void UpdateDisplay() {
        // The highest unlocked option wins: multi_plan_3 gives 3 slots even without multi_plan_2.
        if (Session.UserCurrent.OptionsUnlocked.Contains("multi_plan_3")) {
            _maxPlan = 3;
        } else if (Session.UserCurrent.OptionsUnlocked.Contains("multi_plan_2")) {
            _maxPlan = 2;
        } else {
            _maxPlan = 1;
        }
        if (m_buttonPlanTools != null) {
            // The plan tools button shows only with a single slot after the first_conquest
            // tutorial; the tab canvas shows only with more than one slot.
            m_buttonPlanTools.SetActive(Tutorial.TutorialCompleted("first_conquest") && _maxPlan == 1);
        }
        if (m_canvas != null) {
            m_canvas.enabled = _battleplan != null && _maxPlan > 1;
        }
        if (_battleplan != null) {
            if (m_add != null) {
                // Hidden once plans fill every slot, e.g. 2 plans with _maxPlan 2.
                m_add.SetActive(_battleplan.m_plans.Count < _maxPlan);
            }
            for (int i = 0; i < m_buttonsPlans.Count; i++) {
                Button tab = m_buttonsPlans[i];
                if (i < _battleplan.m_plans.Count) {
                    tab.gameObject.SetActive(true);
                    if (i == Session.UserCurrent.IndexPlanSelected) {
                        tab.image.sprite = m_selected;
                    } else {
                        tab.image.sprite = m_normal;
                    }
                    // With a single plan its tab is shown but cannot be clicked; tabs past the
                    // plan count are hidden.
                    tab.interactable = _battleplan.m_plans.Count > 1;
                } else {
                    tab.gameObject.SetActive(false);
                }
            }
        }

        if (m_popupCancel != null) {
            m_popupCancel.SetActive(_popupPlanIndex >= 0);
        }

        // Each popup is moved to the height of the control that opened it: the add button for 100,
        // otherwise that plan's tab.
        float currentY = 0;
        if (_popupPlanIndex == 100) {
            currentY = m_add.transform.position.y;
        } else if (_popupPlanIndex >= 0) {
            currentY = m_buttonsPlans[_popupPlanIndex].transform.position.y;
        }

        if (m_popupOption != null) {
            Vector3 position = m_popupOption.transform.position;
            position.y = currentY;
            // The full option popup is for a plan other than the selected one, and the simple one
            // is for the selected plan.
            m_popupOption.gameObject.SetActive(_popupPlanIndex >= 0 && _popupPlanIndex < 100 && _popupPlanIndex != Session.UserCurrent.IndexPlanSelected);
            m_popupOption.transform.position = position;
        }
        if (m_popupOptionSimple != null) {
            Vector3 position = m_popupOptionSimple.transform.position;
            position.y = currentY;
            m_popupOptionSimple.gameObject.SetActive(_popupPlanIndex >= 0 && _popupPlanIndex < 100 && _popupPlanIndex == Session.UserCurrent.IndexPlanSelected);
            m_popupOptionSimple.transform.position = position;
        }
        if (m_popupCreate != null) {
            Vector3 position = m_popupCreate.transform.position;
            position.y = currentY;
            m_popupCreate.gameObject.SetActive(_popupPlanIndex == 100);
            m_popupCreate.transform.position = position;
        }
    }
}
