/*
 * Shows a single store offer as a popup, lets the player buy it or close it, and then removes its
 * UI. Create keeps at most one instance in Bbh.DiscountScreen, and the constructor starts in
 * InitState. InitState builds the prefab, picks an item id from tunable pools using the player's
 * jugs, cash, rifle ownership, purchase history and offer cooldown, and fills the labels through
 * SetOffer. After the fade-in, ShowBonusDiscountState waits for clicks: buying goes to
 * PurchaseState, and closing goes through AnimatingOutState to Destroy. Destroy clears the
 * singleton and broadcasts ScreenClosed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using BbhGame;

namespace BbhGame
{
   public class BbhDiscountOfferFsm : LgFsm
    {
		//==============================
		// GameObject Vars
		//==============================
       private GameObject _MainPrefab;
       private GameObject _MainRoot;
       private GameObject _CloseButton;
       private GameObject _DiscountOfferDetails;
       private GameObject _ItemRoot;
	   private GameObject _Fade;
	   private GameObject _DiscountMenu;
		private UILabel	  _MainTitleLabel;
		//==============================
		// Other needed vars
		//==============================
       private	bool bCanceled = false;
	   /// <summary>
	   /// Set by InitState only for the two cooldown-gated item ids; ShowSuccess reads it to decide
	   /// whether to restart the offer cooldown.
	   /// </summary>
	   private  bool            _bIsDiscount;
	   /// <summary>
	   /// Store item id chosen in InitState; SetOffer does nothing while this is null or empty.
	   /// </summary>
	   private	string			_SelectedItem;
	   /// <summary>
	   /// Resolved from _SelectedItem in SetOffer, then handed to PurchaseState when the item is
	   /// clicked.
	   /// </summary>
	   private  StoreData.StoreInfo	_ItemOffer;
	   private  GameObject		_ItemOfferObject;
	   private  GameObject		_AdButton;

       /// <summary>
       /// Private, so instances come only through Create; each construction counts one more store
       /// opening before entering InitState.
       /// </summary>
       private BbhDiscountOfferFsm() : base()
       {
			Bbh.CurrentPlayer.Metrics.OpenedStoreCount += 1;
			SwapState(new InitState());
       }

       /// <summary>
       /// Returns the open instance if there is one, so a second call neither builds another popup
       /// nor counts another opening.
       /// </summary>
       public static BbhDiscountOfferFsm Create()
       {
           if (Bbh.DiscountScreen == null)
           {
               Bbh.DiscountScreen = new BbhDiscountOfferFsm();
           }
           return Bbh.DiscountScreen;
       }

       public void CloseThisScreen()
       {
		   
       }

		#region States
		//==============================
		// States
		//==============================

		private class BaseState : LgNguiFsmState<BbhDiscountOfferFsm>
		{
			/// <summary>
			/// Fills the item widget under _ItemRoot from _SelectedItem. The price is shown twice,
			/// struck through as the previous cost and plain as the discount cost, and the regular
			/// cost and amount labels are hidden.
			/// </summary>
			protected void SetOffer()
			{
				if ( ! string.IsNullOrEmpty(parentFsm._SelectedItem))
				{
					parentFsm._ItemOffer = StoreData.GetItemById(parentFsm._SelectedItem);
					
					GameObject itemher = parentFsm._ItemRoot;
					itemher.name = parentFsm._ItemOffer.DisplayName;
					GameObject itemBonus = null;
					bool bShowBonus = false;
					bool bDrawingSale = false;
					
					// A positive SecondaryQuantity marks a sale: the struck-through original
					// amount and the SaleLabel are shown, and the title label keeps its prefab
					// text.
					if(parentFsm._ItemOffer.SecondaryQuantity > 0)
						bDrawingSale = true;
					
					// Only direct children are checked; if several are named BonusSign, the last
					// one wins.
					foreach(Transform child in itemher.transform)
					{
						if(child.name == "BonusSign")
							itemBonus = child.gameObject;
					}
					int amount_discount = 0;
					amount_discount = parentFsm._ItemOffer.DiscountAmount;

					if(itemBonus != null)
					{
					
						// The bonus sign shows only for a nonzero DiscountAmount; for example, 500
						// gives the text "Get", "500", "FREE!" on three lines.
						if(amount_discount != 0)
						{
							bShowBonus = true;
							LgBaseClass.GameObjectFindChild(itemBonus, "InfoLabel").GetComponent<UILabel>().text = "Get\n" + LgString.NumberToStringWithCommas(amount_discount) + "\nFREE!";
						}

						itemBonus.SetActive(bShowBonus);
					}
					
					//--- Get Main Labels ---
					LgBaseClass.GameObjectFindChild(itemher, "TitleLabel").GetComponent<UILabel>().text = parentFsm._ItemOffer.DisplayName;
					LgBaseClass.GameObjectFindChild(itemher, "AmountLabel").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(parentFsm._ItemOffer.Quantity);
					string costtype = string.Empty;

					// Jugs and Cash prices are floored and followed by the localized currency
					// word, so a price of 49.7 shows 49. RealMoney uses the "C" format of the
					// current culture.
					switch(parentFsm._ItemOffer.PriceType)
					{
						case CurrencyType.Jugs:
							costtype = LgString.NumberToStringWithCommas(Mathf.FloorToInt(parentFsm._ItemOffer.Price)) +" "+ Bbh.Strings.Lookup("POPUPS_JUGS");
							break;
						case CurrencyType.Cash:
							costtype = LgString.NumberToStringWithCommas(Mathf.FloorToInt(parentFsm._ItemOffer.Price)) +" "+Bbh.Strings.Lookup("POPUPS_CASH");
							break;
						case CurrencyType.RealMoney:
							costtype = parentFsm._ItemOffer.Price.ToString("C");
							break;
						default:
							LgBaseClass.DebugAssert(false, "Add support for this type: " + parentFsm._ItemOffer.PriceType, 2);
							break;
					}
					
					// [s]…[/s] is NGUI strikethrough markup, so the same price text appears
					// crossed out here and plain in DiscountCostLabel.
					LgBaseClass.GameObjectFindChild(itemher, "PreviousCostLabel").GetComponent<UILabel>().text = "[s]" + costtype + "[/s]";
					
					//--- Toggle On and Off offering labels ---
                    GameObject ItemPrice_BonusIncrease = LgBaseClass.GameObjectFindChild(itemher, "BonusCostSignIncreaseItems");
                    ItemPrice_BonusIncrease.SetActive(true);
                    LgBaseClass.GameObjectFindChild(ItemPrice_BonusIncrease, "SaleLabel").SetActive(bDrawingSale);

					// These two labels are hidden because DiscountCostLabel and
					// DiscountAmountLabel take their place in the offer layout.
					LgBaseClass.GameObjectFindChild(itemher, "CostLabel").SetActive(false);
					LgBaseClass.GameObjectFindChild(itemher, "AmountLabel").SetActive(false);
					LgBaseClass.GameObjectFindChild(itemher, "DiscountCostLabel").GetComponent<UILabel>().text = costtype;

					UILabel OldAmount_Label = LgBaseClass.GameObjectFindChild(itemher, "OrignalAmountLabel").GetComponent<UILabel>();
					OldAmount_Label.text = "[s]" + LgString.NumberToStringWithCommas(parentFsm._ItemOffer.SecondaryQuantity) + "[/s]";
					OldAmount_Label.gameObject.SetActive(bDrawingSale);
					
					LgBaseClass.GameObjectFindChild(itemher, "DiscountAmountLabel").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(parentFsm._ItemOffer.Quantity);
					
					string checkForSprite = string.Empty;
					// Picks the icon sprite by item type and, for non-sale items, replaces the
					// main title with a jug or cash offer heading.
					switch(parentFsm._ItemOffer.ItemType)
					{
						case StoreItemType.HardCurrency:
							checkForSprite = "Jug";
							if(!bDrawingSale)
								parentFsm._MainTitleLabel.text = "JUG OFFER";
							break;
						case StoreItemType.SoftCurrency:
							checkForSprite = "hud_shotreport_cash_large";
							if(!bDrawingSale)
								parentFsm._MainTitleLabel.text = "CASH OFFER";
							break;
						default:
							LgBaseClass.DebugAssert(false, "Add support for this type: " + parentFsm._ItemOffer.PriceType, 2);
							break;
					}

                    // Popup bonus info
                    //
                    {
                        // The details popup gets the bonus text even when amount_discount is zero,
                        // unlike the bonus sign above.
                        var info = LgBaseClass.GameObjectFindChild(parentFsm._DiscountOfferDetails, "InfoLabel").GetComponent<UILabel>();
                        info.text = "Get\n" + LgString.NumberToStringWithCommas(amount_discount) + "\nFREE!";
                    }


					LgBaseClass.GameObjectFindChild(itemher, "Icon").GetComponent<UISprite>().spriteName = checkForSprite;
					LgBaseClass.GameObjectFindChild(itemher, "Icon").GetComponent<UISprite>().MakePixelPerfect();
					// The icon moves 5 units left when the bonus sign is visible.
					Vector3 pos = new Vector3(0,35,0);
					if(bShowBonus)
						pos = new Vector3(-5,35,0);

					LgBaseClass.GameObjectFindChild(itemher, "Icon").transform.localPosition = pos;
				}
			}
		}

		private class InitState : BaseState
		{
			/// <summary>
			/// Builds the popup UI, chooses the offer and fills it in, then moves on to the
			/// fade-in. The UID lookups below only succeed after the prefab has been instantiated
			/// here.
			/// </summary>
			protected override void EnterState()
			{
				base.EnterState();

				var asset_bundle = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", 
																		  "DiscountOffer", 
																		  typeof(GameObject));

				GameObject clone = AssetManager.InstantiatePrefab(asset_bundle);
				clone.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				clone.transform.localPosition = Vector3.zero;
				clone.transform.localRotation = Quaternion.identity;
				clone.transform.localScale = Vector3.one;

				int layer = LayerMask.NameToLayer("GUI_Engine");
				// NGUITools.SetLayer applies the layer to the clone and all of its children.
				NGUITools.SetLayer(clone, layer);
				
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1435175674);
				parentFsm._DiscountOfferDetails = AssetManager.FindGameObjectByUID(1434737769);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1434662957);
				// Starts fully transparent so nothing shows before AnimatingInState plays the
				// fade-in.
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0.0f;
				
				//-- Load out other major gameobject parents ---
				parentFsm._ItemRoot = AssetManager.FindGameObjectByUID(1434667295);
				parentFsm._Fade = AssetManager.FindGameObjectByUID(1435087845);
				parentFsm._CloseButton = AssetManager.FindGameObjectByUID(1434662958);

				
				//-- Get title label ---
				for(var i = 0; i < parentFsm._MainRoot.transform.childCount; i++)
				{
					GameObject child = parentFsm._MainRoot.transform.GetChild(i).gameObject;
					if(child.name == "Title")
                        parentFsm._MainTitleLabel = LgBaseClass.GameObjectFindChild(child, "TitleLabel").GetComponent<UILabel>();
				}

				// Chooses the jug pool or the cash pool. The cash pool is used only when jugs are
				// at least 100, cash is below 100000, and the player either has at least 900 jugs
				// or owns the rifle. For example, 950 jugs with 50000 cash gives the cash pool;
				// 950 jugs with exactly 100000 cash, or only 50 jugs, gives the jug pool.
				bool isMoreJugs = true;

				if((Bbh.Server.Jugs >= 900 || (Bbh.CurrentPlayer.DoOwnGun(GunData.GetGunByModel(GunModel.Rifle_MSG)))) &&
				   (Bbh.Server.Jugs >= 100 && Bbh.Server.Cash <= 100000))
				{
					if(Bbh.Server.Cash < 100000 )
						isMoreJugs = false;
				}
				//-- Determine the pool of discounts to use ---
				bool bAddDiscountToPool = false;
				// The discount item joins the pool when no cooldown was ever set (zero) or when
				// the stored next-offer time is not later than the latest server timestamp.
				if(Bbh.CurrentPlayer.NextEpochTime_DiscountOffer <= Bbh.Server.GetMostRecentServerTimestamp() || Bbh.CurrentPlayer.NextEpochTime_DiscountOffer == 0)
					bAddDiscountToPool = true;


				LgBaseClass.LogError("Adding a DISCOUNT to the pool: " + bAddDiscountToPool);
				// Placeholder id that each of the four branches below replaces.
				parentFsm._SelectedItem = "StoreItem_0018";

				if(isMoreJugs)
				{
					// Buyers draw from the tunable after-purchase list plus the cooldown-gated
					// item when bAddDiscountToPool is set; non-buyers draw only from the
					// before-purchase list. Both lists are '|' separated, with defaults used when
					// the tunable is absent.
					if(Bbh.CurrentPlayer.Metrics.HasPurchasedAnything)
					{
						string room = Bbh.GameTunables.TryGetValue<string>("JugDiscountPopupOffers_AfterPurchase", "StoreItem_0008|StoreItem_0025|StoreItem_0027");
						string[] list = room.Split('|');
						
						List<string> list2 = new List<string>();
						if(bAddDiscountToPool)
						{
							list2.Add("StoreItem_0017");
						}
						
						for(int i = 0; i < list.Length; i++)
						{
							list2.Add (list[i]);
						}
						
						// The random index is bounded by the size of the combined pool, so the
						// gated item only competes when it was added.
						parentFsm._SelectedItem = list2[LgRandom.RandomInt(0,list2.Count-1)];
					}
					else
					{
						string room2 = Bbh.GameTunables.TryGetValue<string>("JugDiscountPopupOffers_BeforePurchase", "StoreItem_0014|StoreItem_0016|StoreItem_0037");
						string[] list = room2.Split ('|');
						parentFsm._SelectedItem = list[LgRandom.RandomInt(0, list.Length - 1)];
					}
				}
				else
				{
					if(Bbh.CurrentPlayer.Metrics.HasPurchasedAnything)
					{
						string room = Bbh.GameTunables.TryGetValue<string>("CashDiscountPopupOffers_AfterPurchase", "StoreItem_0007|StoreItem_0019|StoreItem_0021");
						string[] list = room.Split('|');
						
						List<string> list2 = new List<string>();
						if(bAddDiscountToPool)
						{
							list2.Add("StoreItem_0018");
						}
						
						for(int i = 0; i < list.Length; i++)
						{
							list2.Add (list[i]);
						}
						
						parentFsm._SelectedItem = list2[LgRandom.RandomInt(0,list2.Count-1)];
					}
					else
					{
						string room2 = Bbh.GameTunables.TryGetValue<string>("CashDiscountPopupOffers_BeforePurchase", "StoreItem_0011|StoreItem_0015|StoreItem_0031");
						string[] list = room2.Split ('|');
						parentFsm._SelectedItem = list[LgRandom.RandomInt(0, list.Length - 1)];
					}
				}

				LgBaseClass.DebugAssert(!string.IsNullOrEmpty(parentFsm._SelectedItem), "Selected Discount offer wasnt found! check that one can be selected", 2);

				// Only these two ids, the ones added through the cooldown check, count as
				// discounts, so only buying one of them restarts the cooldown.
				if(parentFsm._SelectedItem == "StoreItem_0017" || parentFsm._SelectedItem == "StoreItem_0018")
					parentFsm._bIsDiscount = true;

				SetOffer();
				Bbh.PlayerProgression.ResetCount_DiscountOffer();
				// The fade-in starts after a 0.01 delay through DelaySwapState.
				SwapState(new DelaySwapState(new AnimatingInState(), 0.01f));
			}
		}

		private class AnimatingInState : BaseState
		{
			/// <summary>
			/// Starts both fades and moves on at once, so the click handlers are set while the fade
			/// is still playing.
			/// </summary>
			protected override void EnterState()
			{
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In);

				
				SwapState(new ShowBonusDiscountState());
			}
		}

		private class ShowBonusDiscountState : BaseState
		{
			/// <summary>
			/// Also re-entered after a cancelled or failed purchase, which sets the close and buy
			/// handlers again.
			/// </summary>
			protected override void EnterState()
			{
				SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
				SetClickHandler(parentFsm._ItemRoot, ClickedButton_BuyItem);
			}

			private void ClickedButton_Close(GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				CloseBonusDiscountMenu();
			}
			/// <summary>
			/// Flashes the clicked item, then passes the resolved offer to PurchaseState.
			/// </summary>
			private void ClickedButton_BuyItem(GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);

				SwapState(new PurchaseState(parentFsm._ItemOffer));
			}
			private void CloseBonusDiscountMenu()
			{
				SwapState(new AnimatingOutState());
			}
		}

		private class PurchaseState : BaseState
		{
			private StoreData.StoreInfo _ItemInfo;
			private bool bPurchaseComplete;
			private bool bIsStoreEnabled;
			
			public PurchaseState(StoreData.StoreInfo info) : base()
			{
				_ItemInfo = info;
			}
			
			/// <summary>
			/// The ScreenClosed handler is registered before either popup is created, so closing
			/// the error popup or the confirm dialog comes back to MenuClosedHandler.
			/// </summary>
			protected override void EnterState()
			{
				bIsStoreEnabled = Bbh.GameTunables.GetValue<bool>("PurchasesEnabled", true);
				
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler);
				
				// When the PurchasesEnabled tunable is false, which is not its default, a
				// character popup with an error replaces the confirm dialog.
				if (!bIsStoreEnabled)
				{
					// Store disabled
					//
					string pop_title = "Error";
					string pop_info = "Purchases are currently not available. Please try again later.";
					string pop_okButton = "OK";
					
					BbhCharacterPopupFsm.Create(CharacterType.Ranger01, pop_title, pop_info, pop_okButton, string.Empty, 0.25f);
				}
				else
				{
					// Store enabled
					//
					string decisionQuestion1 = Bbh.Strings.Lookup("POPUPS_PURCHASE") + " " + _ItemInfo.DisplayName;
					string decisionQuestion2 = Bbh.Strings.Lookup("POPUPS_PURCHASE2") + " [FFFF66]" + _ItemInfo.DisplayName + "[-]?";
					string decisionAcceptButtonText = Bbh.Strings.Lookup("POPUPS_YES");
					string decisionCancelButtonText = Bbh.Strings.Lookup("POPUPS_NO");
					BbhDialogPromptFsm.Create(decisionQuestion1, decisionQuestion2, decisionAcceptButtonText, decisionCancelButtonText, true, true);
				}
			}
		
			/// <summary>
			/// Tells the two popups apart by their default screen names. A dialog closed as
			/// cancelled, or closed while bPurchaseComplete is set, is tracked as PurchaseCancelled
			/// and returns to the offer.
			/// </summary>
			private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if(m.ScreenName == LgObject.GetDefaultName<BbhDialogPromptFsm>() )
				{
					if(bPurchaseComplete || m.Cancelled == true)
					{
						Bbh.Metrics.AddProperty("ItemName", _ItemInfo.DisplayName);
						Bbh.Metrics.AddProperty("ItemPrice", _ItemInfo.Price);
						Bbh.Metrics.AddProperty("PopupOffer", true);
						Bbh.Metrics.TrackEvent("PurchaseCancelled");
						SwapState(new ShowBonusDiscountState());
					}
					else // The button was "Yes".
					{
						//Enable the blocker
						Bbh.ScreenBlockerFsm.EnableBlocker(true, true, string.Empty);
						
						Bbh.ShowTransactionSpinner(true);
						
						if(LgBaseClass.IsEditor())
						{
							// In the editor, the currency is granted directly through the server
							// with the DevelopmentCheat reason, and the CurrencyModifyResponse
							// message is taken as success.
							AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(EditorPurchaseResult, true);
							
							switch(_ItemInfo.ItemType)
							{
								case StoreItemType.SoftCurrency:
									Bbh.Server.AddCash(parentFsm.InstanceId, _ItemInfo.Quantity, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat, "Buying: " + _ItemInfo.ItemType.ToString(), true);
								break;
								case StoreItemType.HardCurrency:
									Bbh.Server.AddJugs(parentFsm.InstanceId, _ItemInfo.Quantity, IBbhNodeServerManager.CurrencyGainReason.DevelopmentCheat, "Buying: " + _ItemInfo.ItemType.ToString(), true);
								break;
								default:
									LgBaseClass.DebugAssert(false, "Add support for this store purchase: " + _ItemInfo.ItemType.ToString(), 2);
								break;
							}
						}
						else
						{
							// On devices, buys one unit by UniqueId, and the result arrives as a
							// PurchaseComplete message.
							AddMessageHandler<BbhFsmMessages.Purchase.PurchaseComplete>(PurchaseHandler);
							Bbh.Purchase.MakePurchase(_ItemInfo.UniqueId, 1);	
						}
					}
				}
				else if(m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
				{
					// The character popup appears only when the store is disabled, so closing it
					// closes the whole offer.
					SwapState(new AnimatingOutState());
				}
			}
			
			private void PurchaseHandler(BbhFsmMessages.Purchase.PurchaseComplete obj)
			{
				if(obj.Success)
				{
					// The purchase is reported with the item price, the currency code USD, the
					// item type, the id and the player's level.
					LgAppsFlyer.ILgAppsFlyerManager.AFManager.ReportPurchase(_ItemInfo.Price, "USD", _ItemInfo.ItemType.ToString(), _ItemInfo.UniqueId, Bbh.CurrentPlayer.LevelInfo.Level, -1);
					ShowSuccess();
				}
				else
				{
					ShowFailure("Unable to complete purchase.");
				}
			}
			
			private void EditorPurchaseResult(BbhFsmMessages.Server.CurrencyModifyResponse  m)
			{
				ShowSuccess();
			}
			
			private void SynchCurrenciesResponse(BbhFsmMessages.Server.CurrencySynchedResponse m)
			{
				ShowSuccess();
			}
			
			/// <summary>
			/// Ends a purchase: clears the blocker, shows a one-button result dialog, possibly
			/// restarts the cooldown, records metrics and closes the popup.
			/// </summary>
			private void ShowSuccess()
			{
				bPurchaseComplete = true;
				
				Bbh.ShowTransactionSpinner(false);
				Bbh.ScreenBlockerFsm.EnableBlocker(false, false, string.Empty);
				
				//-------------------------------------
				// Show popup success message.
				//-------------------------------------
				string successTitle = Bbh.Strings.Lookup("POPUPS_SUCCESS");
				string successInfo = Bbh.Strings.Lookup("POPUPS_SUCCESS3") + " [FFFF66]" + _ItemInfo.DisplayName + "[-] " + Bbh.Strings.Lookup("POPUPS_SUCCESS4");
				string successButtonText = Bbh.Strings.Lookup("OK");
				string cancelButtonText = string.Empty; //Down to just 1 button.
				BbhDialogPromptFsm.Create(successTitle, successInfo, successButtonText, cancelButtonText, true, true);
				
				if(parentFsm._bIsDiscount)
				{
					// Next offer time is the server timestamp plus the interval in minutes times
					// 60, truncated to int. For example, 1000000 with an interval of 30 gives
					// 1001800, which InitState later compares with the server time.
					var time = Bbh.Server.GetMostRecentServerTimestamp() + Bbh.GameTunables.GetValue<float>("DiscountOfferIntervalMins") * 60f;
					Bbh.CurrentPlayer.NextEpochTime_DiscountOffer = (int)time;
				}
				
				Bbh.Metrics.AddProperty("ItemName", _ItemInfo.DisplayName);
				Bbh.Metrics.AddProperty("ItemPrice", _ItemInfo.Price);
				Bbh.Metrics.UserMetrics_AddRevenue(_ItemInfo.Price);
				Bbh.Metrics.AddProperty("PopupOffer", true);
				Bbh.Metrics.AddProperty("CameFrom", BbhStoreScreenFsm.RefLocation.DiscountOfferPopup.ToString());
				Bbh.Metrics.TrackEvent("PurchaseSuccess");
				
				// Once set, later popups draw from the AfterPurchase pools.
				if(Bbh.CurrentPlayer.Metrics.HasPurchasedAnything == false)
					Bbh.CurrentPlayer.Metrics.HasPurchasedAnything = true;
				
				SwapState(new AnimatingOutState());
			}
			
			/// <summary>
			/// Same teardown as ShowSuccess, but it tracks the error and returns to the offer
			/// screen, so the player can try again or close.
			/// </summary>
			private void ShowFailure(string error)
			{
				bPurchaseComplete = true;
				
				Bbh.ShowTransactionSpinner(false);
				Bbh.ScreenBlockerFsm.EnableBlocker(false, false, string.Empty);
				
				//-------------------------------------
				// Show popup failure message.
				//-------------------------------------
				string successTitle = Bbh.Strings.Lookup("POPUPS_FAILED");
				string successInfo = Bbh.Strings.Lookup("POPUPS_SUCCESS3") + " [FFFF66]" + _ItemInfo.DisplayName + "[-] [FF0000]" + Bbh.Strings.Lookup("POPUPS_FAILED3") + "[-].";
				string successButtonText = Bbh.Strings.Lookup("OK");
				string cancelButtonText = string.Empty; //Down to just 1 button.
				BbhDialogPromptFsm.Create(successTitle, successInfo, successButtonText, cancelButtonText, true, true);
				
				Bbh.Metrics.AddProperty("ItemName", _ItemInfo.DisplayName);
				Bbh.Metrics.AddProperty("ItemPrice", _ItemInfo.Price);
				Bbh.Metrics.AddProperty("Error", error);
				Bbh.Metrics.AddProperty("PopupOffer", true);
				Bbh.Metrics.TrackEvent("PurchaseFailure");
				
				SwapState(new ShowBonusDiscountState());
			}
		}

		private class AnimatingOutState : BaseState
		{
			protected override void EnterState()
			{
				// Saves the game, fades out only _Fade, and after a 0.01 delay checks each frame
				// for the end of the animation.
				base.EnterState();
				Bbh.Server.SaveGame();
				
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, true);
				
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			private void WaitOnAnimation()
			{
				// Needs an Animation component on _MainRoot; teardown happens on the first frame
				// it is no longer playing.
				if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
				{
					SetFrameUpdateHandler(null);			
					parentFsm.Destroy();
				}
			}
		}
		#endregion
        #region DestroyFunction

		/// <summary>
		/// Destroys the object stored in _MainPrefab, clears Bbh.DiscountScreen so the next Create
		/// builds a fresh popup, and broadcasts ScreenClosed under this class's default name.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			UnityEngine.Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();
			Bbh.DiscountScreen = null;
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhDiscountOfferFsm>(), bCanceled), false);
		}

		#endregion
    }
}
