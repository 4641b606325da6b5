/*
 * Presents one hero for recruitment and performs the purchase. Init stores the unit and carousel,
 * builds the button label from the owned count and switches between unlocked and locked visuals.
 * Buy checks that the unit is unlocked and, before the first-purchase tutorial is done, may block
 * the purchase. It then either sends a heroes_buy batch or completes that tutorial, and updates
 * the local bank and roster at once without waiting for a reply. BuyHandler lowers the stock again
 * when the server reports failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;
using EVDENIX;

public class BuyHeroEvent
{
    public bool m_tutoShop;
    public UnitData m_unit;

    public BuyHeroEvent(UnitData p_unit, bool p_tutoShop)
    {
        m_unit = p_unit;
        m_tutoShop = p_tutoShop;
    }
}

public class BuyUnit : MonoBehaviour 
{
    public GameObject m_button;
    public Text m_buttonLabel;
    public Image m_buttonBackground;
    public Shadow m_buttonShadow;
    public List<GameObject> m_unlocked;
    public List<GameObject> m_locked;

    private UnitData _unit;
    private Carousel _carousel;
    /// <summary>
    /// Sprite captured in Awake so the unlocked look can restore it after the locked sprite was
    /// applied.
    /// </summary>
    private Sprite originalSprite;

    void Awake()
    {
        if (m_buttonBackground != null && m_buttonBackground.materialForRendering != null)
        {
            originalSprite = m_buttonBackground.sprite;
            // Gives this button its own material copy, so setting _Desaturate later does not
            // change the shared material of other buttons.
            m_buttonBackground.material = Instantiate(m_buttonBackground.materialForRendering);
        }
    }

    public void Init(UnitData p_data, Carousel p_carousel)
    {
        if (p_data != null && Session.UserCurrent.TutoState == TutorialState.Done)
        {
            GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder()
                                .SetScreenName("Hero Recruit")
				                .SetCustomDimension(4, p_data.m_nameKey));
        }

        Popup popup = GetComponent<Popup>();
        if (popup != null)
        {
            popup.m_hideMenuCategory |= MenuCategory.FreemiumBars;
        }

        _carousel = p_carousel;
        _unit = p_data;
        
        // With no unit the count is 0. The rank key is offset by one, so owning 0 gives
        // league.rank.1.
        int numberUnit = _unit != null ? Session.UserCurrent.UnitRoster.NumberOfUnit(_unit) : 0;
        string rank = LanguageManager.GetStringForKey("league.rank." + (1 + numberUnit));
        // The label names the unit only when unit data is given.
        if (_unit != null)
        {
            m_buttonLabel.text = LanguageManager.GetStringForKey("buyhero.button").Replace("[1]", rank).Replace("[UNIT]", _unit.LocalizedName);
        }

        // Runs after the label above and overrides it: an available unit the user has not unlocked
        // shows the campaign-locked text instead.
        if (_unit != null
			&& _unit.m_availability == Availability.Available
            && !Session.UserCurrent.m_unlockedUnits.Contains(_unit))
        {
            m_buttonLabel.text = CampaignStage.CampaignLockedString(_unit);
        }

        if (m_button != null)
        {
            // The buy button only shows while the user owns none of this unit.
            m_button.SetActive(numberUnit == 0);
        }

        if (m_buttonBackground != null)
        {
            if (m_buttonBackground.material != null && m_buttonBackground.material.HasProperty("_Desaturate"))
            {
                m_buttonBackground.material.SetFloat("_Desaturate", 0);
            }
            
            // While the tutorial is running, the unlocked look is used even for units that are not
            // unlocked.
            if(Session.UserCurrent.m_unlockedUnits.Contains(_unit) || Session.UserCurrent.TutoState != TutorialState.Done)
            {
                m_buttonBackground.sprite = originalSprite;
                m_buttonBackground.color = Color.white;

                if (m_buttonShadow != null)
                {
                    m_buttonShadow.effectColor = new Color(.5019608f, .5019608f, .5019608f);
                }

                for(int i = 0, max = m_unlocked.Count; i < max; i++)
                {
                    GameObject go = m_unlocked[i];
                    go.SetActive(true);
                }

                for (int i = 0, max = m_locked.Count; i < max; i++)
                {
                    GameObject go = m_locked[i];
                    go.SetActive(false);
                }
            }
            else
            {
                m_buttonBackground.sprite = SpriteCollection.Get("button_square_05");
                m_buttonBackground.color = new Color(.4627451f, .48235294f, .56078434f);

                if (m_buttonShadow != null)
                {
                    m_buttonShadow.effectColor = new Color(.22352941f, .23137255f, .27058825f);
                }
                    
                for (int i = 0, max = m_unlocked.Count; i < max; i++)
                {
                    GameObject go = m_unlocked[i];
                    go.SetActive(false);
                }

                for(int i = 0, max = m_locked.Count; i < max; i++)
                {
                    GameObject go = m_locked[i];
                    go.SetActive(true);
                }
            }
        }
    }

    public void Close()
    {
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    void PrepareBuyWithPremium()
    {
        Buy(true);
    }

    public void Buy(bool p_completeWithPremium)
    {
        // A null or not-yet-unlocked unit goes to the else branch, which shows the locked text
        // when a unit exists and plays the negative sound.
        if (_unit != null && Session.UserCurrent.m_unlockedUnits.Contains(_unit))
        {

            AudioGlobalEmitter.PostEvent("UI_Generic_Light");

            // Until the first-purchase tutorial is done, this compares the heroes in the roster
            // with all available, unlocked heroes. For example, with 4 such heroes and 3 owned, 3
            // >= 3 holds, and the purchase is refused while the current campaign stage is not past
            // the stage that unlocks the hero shop.
            if (!Tutorial.TutorialCompleted("hero_shop_first_purchase"))
            {
                int count = Session.UserCurrent.UnitRoster.Heroes().Count;
                int total = 0;
                for(int i = 0, max = Session.AllUnits.Count; i < max; i++)
                {
                     UnitData data = Session.AllUnits[i];
                    if (data.m_isHero && data.m_availability == Availability.Available && Session.UserCurrent.m_unlockedUnits.Contains(data))
                    {
                        total++;
                    }
                }

                if (count >= total - 1)
                {
                    CampaignStage stage = CampaignStage.CampaignStageUnlockingHeroShop();
                    // The error popup names that stage and the hero, and the method returns before
                    // any price is checked.
                    if (stage != null && Session.CampaignCurrent.m_ordering <= stage.m_ordering)
                    {
						ErrorDisplay display = ErrorDisplay.ShowErrorPopup();

						display.SetTitleString(LanguageManager.GetStringForKey("tuto.recruit.blockPurchaseTitle"));

						string text = LanguageManager.GetStringForKey("tuto.recruit.blockPurchaseText")
							.Replace("[STAGE_NAME]", stage.Data.m_name)
							.Replace("[HERO_NAME]", LanguageManager.GetStringForKey(_unit.m_nameKey));
						display.SetErrorString(text);
                        return;
                    }
                }
            }

            Price price = UnitContent.PriceForUnit(_unit.m_nameKey);

            // With premium completion, the purchase proceeds even when the bank cannot cover the
            // price.
            if (BankAccount.Bankable(price) || p_completeWithPremium)
            {
                bool tuto = Session.UserCurrent.TutoShop;

                // Outside the shop tutorial, the purchase is a batched heroes_buy request with a
                // money fetch. Inside it, completing the tutorial with the hero's name key takes
                // its place and the bank is refreshed.
                if (!tuto)
                {
                    Dictionary<string, object> macroTransactionData = new Dictionary<string, object>();

                    if (p_completeWithPremium)
                    {
                        macroTransactionData.Add("complete_with_premium", true);
                    }

                    macroTransactionData.Add("name_key", _unit.m_nameKey);
                    macroTransactionData.Add("quantity", 1);

                    RequestManager.BatchEvent("heroes_buy", macroTransactionData, this.BuyHandler);
                    RequestManager.BatchEvent("user_money_get");
                    RequestManager.BatchSend();
                }
                else
                {
                    Dictionary<string, object> macroTutorialData = new Dictionary<string, object>();
                    macroTutorialData.Add("data", _unit.m_nameKey);
                    Tutorial.CompleteTutorial("hero_shop_first_purchase", TutoHandler, macroTutorialData);

                    Session.RefreshBank();
                }

                // The price is deducted locally on both paths, before any reply arrives.
                Session.UserCurrent.Bank.Sub(price);

				// An existing stock gains one unit. A new stock starts at 1 and gets a single
				// starting evolution entry completed at 0.
				UnitStock stock = Roster.GetStock(_unit);
				if (stock != null)
				{
					stock.SetNumber(stock.Number + 1);
				}
				else
				{
					Session.UserCurrent.UnitRoster.SetStock(_unit, 1);
					List<object> levels = new List<object>()
					{
						new Dictionary<string, object>()
						{
							{ "name_key", "leadership_peasant_1" },
							{ "completed_at", 0 }
						}
					};
					UnitEvolutionsContainer.ParseUnitEvolutions(_unit, levels);
				}

                NotificationSystem.Publish(new BuyHeroEvent(_unit, tuto));

                // The carousel case also closes the BuySystem popup before this object and all
                // popups are closed.
                if (_carousel != null)
                {
                    _carousel.Refresh();
                    BuySystem.Close();
                }

                Close();
                PopupSystem.CloseAllPopups();
            }
            else
            {
                // Reached when funds are short and there is no premium completion: the in-app
                // purchase popup is loaded from Resources and shown.
                GameObject NotEnoughToBuy = Resources.Load("UIPopupInApp") as GameObject;
                PopupSystem.CreateAndShowPopup(NotEnoughToBuy);
            }
        }
        else
        {

			if (_unit != null)
            {
                Tutorial.DisplayError(CampaignStage.CampaignLockedString(_unit), true);
            }

            AudioGlobalEmitter.PostEvent("UI_Negative");
        }
    }

    public void TutoHandler(IDictionary p_values, bool p_success)
    {
        if (!p_success)
        {
            Session.Reboot(false, false, false);
        }
    }

    public void BuyHandler(IDictionary p_values, bool p_success)
    {
        // On failure, the unit added to an existing stock in Buy is taken away again, if the stock
        // is still found.
        if (!p_success)
        {
			UnitStock stock = Roster.GetStock(_unit);
			if (stock != null)
			{
				stock.SetNumber(stock.Number - 1);
			}	
        }
    }
}
