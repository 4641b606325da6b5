/*
 * Button that offers an instant troop refill for premium and shows its price, the refill time and
 * the icon of the unit involved. `UpdateDisplay` runs on `Start`, every frame, and on
 * `WorldmapDisplayEvent` notifications, and recomputes the price and the `CanRefill` flag that the
 * refill popup and the optional `UIManager` appearance check read. `OnBuy` opens the refill popup
 * when the premium is affordable and the in-app purchase popup otherwise.
 */
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;

public class RefillTroopButton : MonoBehaviour {

    public Image m_icon;
    public Text m_time;
    public GameObject m_button;
    public Text m_buttonPriceLabel;

    private int _premiumForRefill;
    private bool _canRefill = true;

    public int PremiumForRefill {
        get {
            return _premiumForRefill;
        }
    }

    public bool CanRefill {
        get {
            return _canRefill;
        }
    }
	// Use this for initialization
	void Start() {
        // This subscription is what routes `WorldmapDisplayEvent` to `HandleEvent`.
        NotificationSystem.Subscribe(this, false);
        UpdateDisplay();

        UIManager manager = GetComponent<UIManager>();
        if (manager != null) {
            // The lambda reads `_canRefill` at call time, so `UIManager` always sees the latest
            // frame's value.
            manager.m_checkAppearanceMethod = () => { 
                return _canRefill;
            };
        }
    }

	// Update is called once per frame
	void Update () {        
        UpdateDisplay ();
    }

    private void UpdateDisplay() {
        UnitData unitData = null;
        double time = FillSquadSystem.GetTimeToRefillSquads(out unitData);

        // The same refill time is passed as both time left and total duration.
        _premiumForRefill = EconomyContent.GetPremiumPriceForTime((int)time, (int)time);
        // Refilling needs a positive price and either active editing or the world map on screen.
        _canRefill = _premiumForRefill > 0 && (Session.State == UserState.EditingActive || OpenWorldmap.WorldmapDisplayed);
        // Labels are written only while a refill is possible, so they keep stale values while
        // hidden.
        if (_canRefill) {
            if (m_icon != null && unitData != null) {
                m_icon.sprite = unitData.m_iconHead;
            }
            if (m_buttonPriceLabel != null) {
                m_buttonPriceLabel.text = _premiumForRefill.ToString();
            }
            if (m_time != null) {
                m_time.text = TimerDisplay.StringForTime(time);
            }
        }

        if (m_button != null) {
            m_button.SetActive (_canRefill);
        }
    }

    public void OnBuy() {
        if (BankAccount.Bankable (new Money(CurrencyType.Premium, _premiumForRefill))) {
            GameObject popupRefill = Resources.Load<GameObject>("UIPopupRefillTroops");
            PopupSystem.CreateAndShowPopup(popupRefill, BlurMode.Normal);
        } else {            
            GameObject popupInApp = Resources.Load("UIPopupInApp") as GameObject;                         
            PopupSystem.CreateAndShowPopup(popupInApp, BlurMode.Normal);
        }
    }

    public void HandleEvent(WorldmapDisplayEvent p_event) {
        UpdateDisplay();
    }
}
