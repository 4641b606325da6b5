/*
 * Drives one UI cell for a unit evolution, showing its icon, level, lock, shade, progress circle,
 * upgrade timer and tutorial arrow. SetUnitEvolution stores the evolution and its UnitData and
 * calls UpdateDisplay. UpdateDisplay recomputes the shared state flags that every Update helper
 * then reads, so the flags must be set before the helpers run. Update refreshes only the timer and
 * upgradable icon each frame. Buy either speeds up a running upgrade with premium currency or
 * starts the next level, opening popups when another evolution is training or resources are
 * missing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using EVDENIX.Unity;

public class UnitEvolutionDisplay : MonoBehaviour
{
    public Button m_button;
    public Image m_icon;
    public GameObject m_levelRoot;
    public Text m_level;
    public Text m_levelOnMax;
    public Text m_levelLeadership;
    public Image m_levelIcon;
    public Sprite m_levelIconCompleted;
    public Color m_levelColorCompleted;
    public GameObject m_timeRoot;
    public Text m_time;
    public Text m_lock;
    public GameObject m_lockIcon;
    public GameObject m_upgradableIcon;
    public GameObject m_shade;
    public Image m_circleImage;
    public GameObject m_circleGold;
    public Sprite m_circleSpriteNormal;
    public Sprite m_circleSpriteLightGray;
    public GameObject m_tutorialArrow;

    /// <summary>
    /// Cached from the evolution in SetUnitEvolution and read for the hero flag by the level and
    /// lock helpers.
    /// </summary>
    protected UnitData _unitData;
    protected UnitEvolution _unitEvolution;
    /// <summary>
    /// Holds the price of the last purchase attempt: the next level's price in BuyEvolution, or a
    /// premium-only price built in Accelerate.
    /// </summary>
    protected Price _upgradePrice;

    protected bool _unlocked;
    
    /// <summary>
    /// These flags are recomputed on every UpdateDisplay and read by the helpers and
    /// UpdateTimeDisplay. Until the first UpdateDisplay they keep their default false values.
    /// </summary>
    protected bool _masterLocked;
    protected bool _locked;

    protected bool _userCanBuy;
    protected bool _firstLevelBought;
    protected bool _availableNotBought;
    protected bool _notAvailableNotBought;

    protected bool _completed;
    
    public UnitEvolution UnitEvolution
    {
        get
        {
            return _unitEvolution;
        }
    }

    /// <summary>
    /// Accepts null, in which case _unitData keeps its previous value and UpdateDisplay hides the
    /// cell through HideInfo.
    /// </summary>
    public void SetUnitEvolution(UnitEvolution p_unitEvolution)
    {
        _unitEvolution = p_unitEvolution;
        
        if (_unitEvolution != null)
        {
            _unitData = _unitEvolution.UnitData;
        }

        UpdateDisplay();        
    }

    /// <summary>
    /// Handles a tap on the cell. A running upgrade is accelerated, otherwise the next level is
    /// bought, and nothing happens without an evolution.
    /// </summary>
    public virtual void Buy()
    {
        if (_unitEvolution != null)
        {
            if (_unitEvolution.Upgrading)
            {
                Accelerate();
            }
            else
            {
                BuyEvolution();
            }
        }
    }

    protected virtual void Awake()
    {
        NotificationSystem.Subscribe(this, false);

        // If the material is shared, it means a change in it affects all instances of the material
        // Example: A change in HUDCards affects ALL cards
        // This is a big problem because all cards are desaturated at the same time, for example
        // For solving this, HUDCards get instantiated so everyone has their own copy
        // Anyways, the problem persists if you create a card, pass the shared material and then extract the material
        // That's why Instantiating the material here is the best way to avoid errors.
        if (m_icon != null && m_icon.material != null)
        {
            m_icon.material = GameObject.Instantiate(m_icon.material) as Material;
        }
    }
    
    /// <summary>
    /// Runs every frame so the countdown and the upgradable badge follow the remaining time and the
    /// bank balance. The full display is rebuilt only on events or purchases.
    /// </summary>
    private void Update()
    {
        UpdateTimeDisplay();
    }

    public void HandleEvent(HeroUpgradeEvent p_event)
    {
        // Only the finishing event of an upgrade triggers a full redraw.
        if (p_event.m_finish)
        {
            UpdateDisplay();
        }
    }

    public void HandleEvent(CellSelectionEvent p_event)
    {
        if (m_tutorialArrow != null &&
            _unitEvolution != null &&
            _unitEvolution.ShowTutorialArrow)
        {
            // Hides the arrow while this cell's evolution is the selected object and shows it for
            // any other selection. The object cast makes this a reference comparison.
            m_tutorialArrow.SetActive(p_event.m_object != (object)_unitEvolution);
        }
    }

    protected virtual void UpdateDisplay()
    {
        if (_unitEvolution != null)
        {
            UnitEvolutionData l_currentEvo = _unitEvolution.CurrentEvolution;

            UnitEvolutionData l_nextEvo = null;

            // Before any level is owned, the next evolution is the first in the list. With an
            // empty list it stays null, which also keeps the lock icon off.
            if (l_currentEvo != null)
                l_nextEvo = _unitEvolution.NextEvolution;
            else if (_unitEvolution.Evolutions.Count > 0)
                l_nextEvo = _unitEvolution.Evolutions[0];

            _masterLocked = _unitEvolution.MasterLocked;
            _locked = _unitEvolution.Locked;
            _userCanBuy = l_nextEvo != null && BankAccount.Bankable(l_nextEvo.m_upgrade.m_price);
            _firstLevelBought = _unitEvolution.UserBought;
            _availableNotBought = l_nextEvo != null && !_firstLevelBought && !_locked;
            _notAvailableNotBought = !_firstLevelBought && _locked == true;
            _completed = _unitEvolution.IsCompleted;

            // Order matters here: the flags above must be set first. UpdateLock must also run
            // before UpdateTimeDisplay, because the upgradable badge reads whether the lock icon
            // is active.
            UpdateTutorialArrow();
            UpdateIcon();

            if (m_shade != null)
            {
                bool l_activeShade = _notAvailableNotBought || _locked == true;
                m_shade.SetActive(l_activeShade);
            }

            UpdateCircleImage();
            UpdateLock(l_nextEvo);
            UpdateLevel(l_currentEvo);
            UpdateTimeDisplay();            
        }
        else
        {
            HideInfo();
        }
    }

    private void UpdateTutorialArrow()
    {
        if (m_tutorialArrow != null)
        {
            bool selected = _unitEvolution.ShowTutorialArrow;
            // If the cell also has a CellSelectionDisplay, the arrow stays hidden while the cell
            // is selected.
            CellSelectionDisplay cellSelectionDisplay = GetComponent<CellSelectionDisplay>();
            if (cellSelectionDisplay != null)
            {
                selected = selected && !cellSelectionDisplay.Selected;
            }

            m_tutorialArrow.SetActive(selected);
        }
    }

    private void UpdateIcon()
    {
        if (m_icon != null)
        {
            // A missing sprite makes the icon fully transparent, so the old sprite is not left
            // visible.
            Sprite l_icon = SpriteCollection.Get(_unitEvolution.IconName);
            if (l_icon != null)
            {
                m_icon.sprite = l_icon;
                m_icon.color = Color.white;

                // Desaturation applies only when the shader exposes _Desaturate. It affects this
                // cell alone because Awake gave the icon its own material copy.
                if (m_icon.material.HasProperty("_Desaturate"))
                {
                    m_icon.material.SetFloat("_Desaturate", (_notAvailableNotBought || _locked == true) ? 1 : 0);
                }
            }
            else
            {
                m_icon.color = new Color(0, 0, 0, 0f);
            }
        }
    }

    private void UpdateCircleImage()
    {
        if (m_circleImage != null)
        {
            // A completed evolution swaps the normal circle for the gold one. Otherwise the circle
            // is grey when locked and normal when not.
            if (!_completed)
            {
                m_circleImage.gameObject.SetActive(true);

                m_circleImage.color = new Color(1f, 1f, 1f, 1f);
                if (_notAvailableNotBought || _locked == true)
                    m_circleImage.sprite = m_circleSpriteLightGray;
                else
                    m_circleImage.sprite = m_circleSpriteNormal;
            }
            else
            {
                m_circleImage.gameObject.SetActive(false);
            }
        }        

        if (m_circleGold != null)
        {
            m_circleGold.SetActive(_completed == true);
        }
    }

    private void UpdateLock(UnitEvolutionData p_nextEvo)
    {
        if (m_lockIcon != null)
        {
            // The lock icon needs a next level and a locked, unbought evolution that is locked by
            // camp level or master lock. It also needs either leadership sorting or a non-hero
            // unit.
            bool l_state = p_nextEvo != null && _notAvailableNotBought && (_unitEvolution.CampLevelLocked || _unitEvolution.MasterLocked)
                           && (_unitEvolution.SortType == SortType.Leadership || !_unitData.m_isHero);
            m_lockIcon.SetActive(l_state);                        
        }
        if (m_lock != null)
        {
            m_lock.text = _unitEvolution.LockedString;
        }
    }
    
    private void UpdateLevel(UnitEvolutionData p_currentEvo)
    {
        // There are three cases: an owned level shows its number (blank for heroes), an unlocked
        // unowned evolution shows 0, and a locked unowned one hides the level.
        if (p_currentEvo != null)
        {
            if (m_level != null)
            {
                if (!_unitData.m_isHero)
                {
                    m_level.text = p_currentEvo.m_upgrade.m_level.ToString();
                    // Only the completed case writes a color; otherwise the text keeps whatever
                    // color it already has.
                    m_level.color = _completed ? m_levelColorCompleted : m_level.color;
                }
                else
                {
                    m_level.text = string.Empty;
                }                
            }
            if (m_levelRoot != null)
            {
                m_levelRoot.SetActive(true);
            }            
        }
        else if (!_locked)
        {
            if (m_level != null)
            {
                m_level.text = _unitData.m_isHero ? string.Empty : "0";
            }
            if (m_levelRoot != null)
            {
                m_levelRoot.SetActive(true);
            }
        }
        else
        {
            if (m_levelRoot != null)
            {
                m_levelRoot.SetActive(false);
            }
        }

        if (m_levelOnMax != null)
        {
            // A skull-locked evolution the user has not bought shows no progress text.
            if (_unitEvolution.SkullsLocked && !_unitEvolution.UserBought)
            {
                m_levelOnMax.text = string.Empty;
            }
            else if (_unitEvolution.SortType == SortType.Stat && _unitData.m_isHero || _unitEvolution.SortType == SortType.Leadership)
            {
                int l_evoCount = 0;

                if (p_currentEvo != null)
                {
                    l_evoCount = p_currentEvo.m_upgrade.m_level;
                }

                m_levelOnMax.text = "<size=40>" + l_evoCount + "</size>/" + _unitEvolution.Evolutions.Count;
            }
            else
            {
                m_levelOnMax.text = string.Empty;
            }           
        }

        if (m_levelIcon != null)
        {
            // Heroes hide the level icon entirely. For other units the completed sprite replaces
            // the current one only on completion, the same way as the level color.
            if (_unitData.m_isHero)
                m_levelIcon.gameObject.SetActive(false);
            else
                m_levelIcon.sprite = _completed ? m_levelIconCompleted : m_levelIcon.sprite;
        }
    }

    /// <summary>
    /// Used when no evolution is set: hides the cell's status elements and makes the icon
    /// transparent instead of deactivating it.
    /// </summary>
    private void HideInfo()
    {
        if (m_icon != null)
        {
            m_icon.color = new Color(0, 0, 0, 0f);
        }
        if (m_timeRoot != null)
        {
            m_timeRoot.SetActive(false);
        }        
        if (m_levelOnMax != null)
        {
            m_levelOnMax.text = string.Empty;
        }
        if (m_levelRoot != null)
        {
            m_levelRoot.SetActive(false);
        }
        if (m_lockIcon != null)
        {
            m_lockIcon.SetActive(false);
        }
        if (m_upgradableIcon != null)
        {
            m_upgradableIcon.SetActive(false);
        }
        if (m_circleImage != null)
        {
            m_circleImage.gameObject.SetActive(false);
        }
        if (m_shade != null)
        {
            m_shade.gameObject.SetActive(false);
        }
        if (m_tutorialArrow != null)
        {
            m_tutorialArrow.SetActive(false);
        }
    }

    protected virtual void UpdateTimeDisplay()
    {
        if (_unitEvolution != null)
        {
            if (m_timeRoot != null)
            {
                // The timer root is visible only while upgrading, but the time text below is
                // rewritten every frame regardless.
                m_timeRoot.SetActive(_unitEvolution.Upgrading == true);
            }

            if (m_time != null)
            {
                m_time.text = TimerDisplay.StringForTime(_unitEvolution.UpgradeTimeLeft, false);
            }

            if (m_upgradableIcon != null)
            {
                UnitEvolutionData l_nextEvo = _unitEvolution.NextEvolution;

                // The upgradable badge shows only when the evolution is unlocked and idle, the
                // lock icon is hidden, and the next level is affordable right now. It uses _locked
                // from the last UpdateDisplay.
                m_upgradableIcon.SetActive(!_locked
                    && !_unitEvolution.Upgrading 
                    && (m_lockIcon == null || !m_lockIcon.activeSelf)
                    && l_nextEvo != null && BankAccount.Bankable(l_nextEvo.m_upgrade.m_price));
            }
        }
    }

    /// <summary>
    /// p_completeWithPremium skips the affordability check after the missing-resources popup. If
    /// another evolution is training, a popup offers to accelerate it. An affordable price builds
    /// the next level, and otherwise the missing-resources popup opens. At max level nothing
    /// happens.
    /// </summary>
    private void BuyEvolution(bool p_completeWithPremium = false)
    {
        if (_unitEvolution.NextEvolution != null)
        {
            _upgradePrice = _unitEvolution.NextEvolution.m_upgrade.m_price;
            // While this static slot holds an evolution, buying is deferred to a popup whose
            // accelerate callback clears the slot and retries.
            UnitEvolution l_evoInTraining = TimerBuildingSystem.m_evolutionTraining;
            if (l_evoInTraining != null)
            {
                GameObject l_popupPrefab = Resources.Load("UIPopupAccelerateOtherHero") as GameObject;
                GameObject l_popup = GameObject.Instantiate(l_popupPrefab) as GameObject;
                if (l_popup != null)
                {
                    PopupAccelerateHero l_popupComponent = l_popup.GetComponent<PopupAccelerateHero>();
                    l_popupComponent.OnAccelerate = AccelerateOtherHero;
                    l_popupComponent.UpdateFor(l_evoInTraining, _unitEvolution);
                    PopupSystem.ShowPopup(l_popup, BlurMode.Normal, false);
                }
            }
            else if (BankAccount.Bankable(_upgradePrice) || p_completeWithPremium)
            {
                // The local build and redraw happen first. The server batch request is queued and
                // sent only once the tutorial is done.
                _unitEvolution.BuildNextLevel(_upgradePrice);
                UpdateDisplay();
                
                if (Session.UserCurrent.TutoState == TutorialState.Done)
                {
                    _unitEvolution.BatchBuyRequest(p_completeWithPremium);
                    RequestManager.BatchSend();
                }
                
                PopupSystem.CloseAllPopups();
            }
            else
            {
                GameObject l_popupPrefab = Resources.Load("UIPopupBuyMissingResources") as GameObject;
                GameObject l_popup = GameObject.Instantiate(l_popupPrefab) as GameObject;
                if (l_popup != null)
                {
                    PopupMissingResources l_popupComponent = l_popup.GetComponent<PopupMissingResources>();
                    l_popupComponent.OnBuy = PrepareBuyWithPremium;
                    l_popupComponent.UpdateMissingResources(_upgradePrice, MissingResourcesType.Unit, _unitEvolution);
                    PopupSystem.ShowPopup(l_popup, BlurMode.Normal, false);
                }
            }
        }
    }

    private void AccelerateOtherHero()
    {
        // Clearing the slot lets the retried BuyEvolution reach the purchase branch instead of
        // reopening this popup.
        TimerBuildingSystem.m_evolutionTraining = null;
        BuyEvolution();
    }

    private void PrepareBuyWithPremium()
    {
        // Redraws first, then buys with the affordability check bypassed.
        UpdateDisplay();
        BuyEvolution(true);
    }

    private void Accelerate()
    {
        // Ignores taps when 0.1 seconds or less remain.
        if (_unitEvolution.UpgradeTimeLeft > 0.1f)
        {
            // The premium cost comes from the remaining time, truncated to whole seconds, and the
            // next level's full duration.
            int l_premiumPrice = EconomyContent.GetPremiumPriceForTime((int)_unitEvolution.UpgradeTimeLeft, _unitEvolution.NextEvolution.m_upgrade.m_duration);
            _upgradePrice = new Price();
            _upgradePrice.m_values = new List<Money> { new Money(CurrencyType.Premium, l_premiumPrice) };
            if (BankAccount.Bankable(new Money(CurrencyType.Premium, l_premiumPrice))) 
            {
                _unitEvolution.AccelerateBuild(l_premiumPrice);
                UpdateDisplay();
                
                if (Session.UserCurrent.TutoState == TutorialState.Done)
                {                    
                    _unitEvolution.BatchAccelerateRequest();
                    RequestManager.BatchSend();
                }

                PopupSystem.CloseAllPopups();
            }
            else
            {
                // Without enough premium currency, the in-app purchase popup opens instead.
                GameObject l_popupPrefab = Resources.Load("UIPopupInApp") as GameObject;
                PopupSystem.CreateAndShowPopup(l_popupPrefab, BlurMode.Normal);
            }
        }
    }
}
