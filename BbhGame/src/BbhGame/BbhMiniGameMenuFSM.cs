/*
 * Builds and runs a scrollable mini-game menu as a small state machine. The constructor enters
 * InitState, which loads the menu prefab, caches its widgets, fills one pooled row per enabled
 * mini-game and then hands over to IdleState. From IdleState, the close button and Play both lead
 * to ExitMiniGameMenuState. A buy click leads to PurchaseState. After a successful purchase,
 * ReloadState rebuilds the rows. All states share the parent's cached widgets, the pool and
 * _MinigameObjectList, and the global Bbh.MiniGameMenuFsm points at the live instance until the
 * exit state clears it.
 */
using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
	/// <summary>
	/// Each state reaches the shared widgets through parentFsm, so InitState must fill the cached
	/// fields before any other state touches them.
	/// </summary>
	public class BbhMiniGameMenuFsm : LgFsm {
		
		/// <summary>
		/// Ties a pooled row to the mini-game it shows and to the button whose clicks are matched
		/// back to that row by instance ID.
		/// </summary>
		private class MinigameObject {
			public GameObject ScrollObject;
			public MinigameData.MinigameInfo MinigameInfo;
			public GameObject BuyButton;
		}
		
		private GameObject _MiniGameTemplete;
		private GameObject _SliderView;
		private GameObject _CloseButton;
		private GameObject _StorePurchaseBlocker;
		private LgGameObjectPool _Pool;
		private GameObject _MiniGameInstanceRoot;
		/// <summary>
		/// Holds rows in the order they were pulled from the pool. ClearMenuObjects empties it
		/// together with the pool, so both must be rebuilt together.
		/// </summary>
		private List<MinigameObject> _MinigameObjectList = new List<MinigameObject>();
		
		public BbhMiniGameMenuFsm () {
			SwapState(new InitState());
		}
		
		/// <summary>
		/// Returns the existing menu while Bbh.MiniGameMenuFsm is set, so a second call does not
		/// build a second menu. ExitMiniGameMenuState nulls that reference so the next call starts
		/// fresh.
		/// </summary>
		public static BbhMiniGameMenuFsm Create() {
			if(Bbh.MiniGameMenuFsm == null)
			{
				Bbh.MiniGameMenuFsm = new BbhMiniGameMenuFsm();
			}
			return Bbh.MiniGameMenuFsm;
		}
		
		/// <summary>
		/// Tears down in this order: base FSM cleanup, pooled rows back to the pool, the
		/// instantiated prefab root, then asset bookkeeping. Only after that does it broadcast
		/// ScreenClosed so listeners learn the menu has gone.
		/// </summary>
		public override void Destroy () {
			base.Destroy();
			ClearMenuObjects();
			UnityEngine.Object.Destroy(_MiniGameInstanceRoot);
			AssetManager.NotifyAssetsDeleted();
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhMiniGameMenuFsm>(), false));
		}
		
		/// <summary>
		/// Called both on destroy and by ReloadState before rows are rebuilt; the list is cleared
		/// so stale buttons no longer match click lookups.
		/// </summary>
		public void ClearMenuObjects() {
			_Pool.ReturnAll();
			_MinigameObjectList.Clear();
		}

		private class BaseState : LgNguiFsmState<BbhMiniGameMenuFsm>
		{
			/// <summary>
			/// Builds every row from scratch and appends it to _MinigameObjectList, so callers must
			/// clear the pool and list first, as ReloadState does, or rows would be duplicated.
			/// </summary>
			public void InitAllMiniGameObjects()
			{
				List<MinigameData.MinigameInfo> allMinigames = MinigameData.GetAllMinigames();
				List<string> unlockedMinigames = new List<string>();
				
				for(int i = 0; i < Bbh.CurrentPlayer.MiniGamesUnlocked.Count; i++)
				{
					unlockedMinigames.Add(Bbh.CurrentPlayer.MiniGamesUnlocked[i]);
				}
				
				// A mini-game is shown when Enabled is set, or when EditorEnabled is set and the
				// game runs in the editor; anything else gets no row at all.
				for(int i = 0; i < allMinigames.Count; i++)
				{
					if( allMinigames[i].Enabled ||
						(allMinigames[i].EditorEnabled && LgBaseClass.IsEditor()) )
					{
						// Each shown mini-game consumes one pooled copy of the row template and
						// fills the named child widgets found inside it.
						GameObject scrollObject = parentFsm._Pool.UseElement();
						MinigameData.MinigameInfo info = allMinigames[i];
						
						MinigameObject minigameObject = new MinigameObject();
						minigameObject.ScrollObject = scrollObject;
						minigameObject.MinigameInfo = info;
						
						GameObject buyButton = scrollObject.GameObjectFindChild("BuyButton");
						LgBaseClass.DebugAssert(buyButton != null, "buyButton is Null");
						
						GameObject titleLabel = scrollObject.GameObjectFindChild("TitleLabel");
						LgBaseClass.DebugAssert(titleLabel != null, "titleLabel is Null");
						
						GameObject discriptionLabel = scrollObject.GameObjectFindChild("DescriptionLabel");
						LgBaseClass.DebugAssert(discriptionLabel != null, "discriptionLabel is Null");
						
						GameObject previewImage = scrollObject.GameObjectFindChild("PreviewImage");
						LgBaseClass.DebugAssert(previewImage != null, "previewImage is Null");
						
						GameObject lockedStuff = scrollObject.GameObjectFindChild("LockedStuff");

						GameObject highScoreAmountLabel = scrollObject.GameObjectFindChild("HighScoreAmountLabel");
						LgBaseClass.DebugAssert(highScoreAmountLabel != null, "highScoreAmountLabel is Null");
						
						GameObject gunType = scrollObject.GameObjectFindChild("GunType");
						LgBaseClass.DebugAssert(gunType != null, "GunType is Null");

						GameObject playAgainLabel = scrollObject.GameObjectFindChild("PlayAgainLabel");
						LgBaseClass.DebugAssert(playAgainLabel != null, "playAgainLabel is Null");
						
						GameObject playAgainTimer = scrollObject.GameObjectFindChild("PlayAgainTimer");
						LgBaseClass.DebugAssert(playAgainTimer != null, "playAgainTimer is Null");
						
						string buyLabel = string.Empty;
						string highScoreLabel = string.Empty;
						string highScoreAmount = string.Empty;
						string notUnlockedLabel = string.Empty;
						
						// Unlocked decides locked versus unlocked layout; CanPlayMinigame then
						// decides, for unlocked games only, between a PLAY button and the "Play
						// again tomorrow" text.
						bool unlocked = Bbh.CurrentPlayer.IsMinigameUnlocked(info.UniqueId);
						bool minigameAvailable = Bbh.CurrentPlayer.CanPlayMinigame(info.UniqueId);
						
						if(unlocked)
						{
							lockedStuff.SetActive(false);
							
							highScoreLabel = "High Score: ";
							highScoreAmount = "0";
							
							// Stays 0 for an unhandled type after the debug assert, so the label
							// then shows the zero score.
							int highScore = 0;
							switch(info.MiniGameType)
							{
								case ActivityType.Minigame_Pappys:
									highScore = Bbh.CurrentPlayer.Metrics.BestScorePappys;
									break;
								
								case ActivityType.Minigame_DuckHunt:
									highScore = Bbh.CurrentPlayer.Metrics.BestScoreDuckHunt;
									break;
								
								case ActivityType.Minigame_SodaPult:
									highScore = Bbh.CurrentPlayer.Metrics.BestScoreSodaPult;
									break;
									
								default:
									LgBaseClass.DebugAssert(false, "Add support for this minigame type: " + info.MiniGameType);
									break;
							}
							
							highScoreAmount = highScore.NumberToStringWithCommas();
							
							// The buy button is shown only in this branch; it is hidden for locked
							// games and for unlocked games that cannot be played now.
							if(minigameAvailable)
							{
								buyButton.SetActive(true);
								buyLabel = "PLAY";
								
								playAgainLabel.SetActive(false);
								playAgainTimer.SetActive(false);
							}
							else
							{
								buyButton.SetActive(false);
								playAgainLabel.SetActive(true);
								playAgainTimer.SetActive(true);
								
								playAgainLabel.GetComponent<UILabel>().text = "Play again";
								playAgainTimer.GetComponent<UILabel>().text = "tomorrow";
							}
						}
						else
						{
							// For a locked game, highScoreLabel and highScoreAmount stay empty, so
							// the concatenated score label becomes empty.
							buyButton.SetActive(false);
							lockedStuff.SetActive(true);

							playAgainLabel.SetActive(true);
							playAgainTimer.SetActive(true);
							
							playAgainLabel.GetComponent<UILabel>().text = "Not yet";
							playAgainTimer.GetComponent<UILabel>().text = "unlocked";
							
							highScoreLabel = string.Empty;
							highScoreAmount = string.Empty;
						}
						
						// Stored so IdleState can attach click handlers and find this row again
						// from the clicked object.
						minigameObject.BuyButton = buyButton;
						
						titleLabel.GetComponent<UILabel>().text = info.DisplayName;
						buyButton.GameObjectFindChild("ButtonLabel").GetComponent<UILabel>().text = buyLabel;
						highScoreAmountLabel.GetComponent<UILabel>().text = highScoreLabel + highScoreAmount;
						// Turns the two-character sequence backslash-n stored in the data into a
						// real line break, so "Aim\\nFire" shows as two lines.
						discriptionLabel.GetComponent<UILabel>().text = info.Description.Replace("\\n","\n");
						
						Texture gunTypeTexture = null;
						Texture screenShotTexture = null;
						var matHolder = parentFsm._SliderView.GetComponent<LgMaterialHolder>();
						// Scans every texture on the slider's material holder without stopping
						// early; if several textures share a name, the last one wins.
						for(int j = 0; j < matHolder.textures.Length; j++)
						{
							if(matHolder.textures[j].name == info.IconName)
							{
								screenShotTexture = matHolder.textures[j];
							}
							if(matHolder.textures[j].name == info.AmmoIconName)
							{
								gunTypeTexture = matHolder.textures[j];
							}
						}
						
						// Both textures are applied even when the asserts fail, so a missing name
						// leaves the widget with a null texture.
						LgBaseClass.DebugAssert(screenShotTexture != null, "ScreenShotTexture is Null");
						previewImage.GetComponent<UITexture>().mainTexture = screenShotTexture;
						previewImage.GetComponent<UITexture>().MakePixelPerfect();
						
						LgBaseClass.DebugAssert(gunTypeTexture != null, "GunTypeTexture is Null");
						gunType.GetComponent<UITexture>().mainTexture = gunTypeTexture;
						gunType.GetComponent<UITexture>().MakePixelPerfect();
						// Height is fixed after MakePixelPerfect, and the aspect lock keeps the
						// icon's width in proportion to that height.
						gunType.GetComponent<UITexture>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
						gunType.GetComponent<UITexture>().height = 64;
						
						parentFsm._MinigameObjectList.Add(minigameObject);
					}
				}
				
				// Runs once after all rows are added so the table lays them out and the scroll
				// view returns to its start.
				parentFsm._SliderView.GetComponent<UITable>().Reposition();
				parentFsm._SliderView.GetComponent<UIScrollView>().ResetPosition();
			}
		}
		
		private class InitState : BaseState
		{
			public InitState() {}
			
			protected override void EnterState()
			{
				base.EnterState();
				
				// The prefab is parented under the shared UI root with an identity local transform
				// so it sits exactly at the root's origin and scale.
				UnityEngine.Object miniGameMenu = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "MiniGameMenu", typeof(GameObject));
				GameObject tempUiRef = (GameObject)AssetManager.InstantiatePrefab(miniGameMenu);
				
				tempUiRef.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				tempUiRef.transform.localPosition = Vector3.zero;
				tempUiRef.transform.localRotation = Quaternion.identity;
				tempUiRef.transform.localScale = Vector3.one;
				
				parentFsm._MiniGameInstanceRoot = tempUiRef;
				
				// cache gameobjects
				parentFsm._MiniGameTemplete	= AssetManager.FindGameObjectByUID(1436200374);
				parentFsm._SliderView 		= AssetManager.FindGameObjectByUID(1436200372);
				parentFsm._CloseButton 		= AssetManager.FindGameObjectByUID(1436200373);	
				parentFsm._StorePurchaseBlocker = AssetManager.FindGameObjectByUID(1436214999);
				// The pool is created from the cached template, so the template lookup above must
				// succeed first.
				parentFsm._Pool = new LgGameObjectPool("_Pool", parentFsm._MiniGameTemplete, false, 0, 100);
				
				// Rows are built before the swap to IdleState, because IdleState attaches its
				// click handlers to the rows already in the list.
				InitAllMiniGameObjects();
				SwapState(new IdleState());
			}
		}
		
		private class IdleState : BaseState
		{
			private bool bBlockInteraction = false;
			
			public IdleState() {}
			
			protected override void EnterState()
			{
				base.EnterState();
				
				// Handlers are set on every entry of the current row list, so rows added later
				// need IdleState to be entered again, which ReloadState does.
				SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
				
				for(int i = 0; i < parentFsm._MinigameObjectList.Count; i++)
				{
					// The unlock check happens again here rather than reading the row layout.
					// Unlocked rows get Play and locked rows get BuyItem.
					if(Bbh.CurrentPlayer.IsMinigameUnlocked(parentFsm._MinigameObjectList[i].MinigameInfo.UniqueId) == true)
					{
						SetClickHandler(parentFsm._MinigameObjectList[i].BuyButton, ClickedButton_Play);
					}
					else
					{
						SetClickHandler(parentFsm._MinigameObjectList[i].BuyButton, ClickedButton_BuyItem);
					}
				}
			}
			
			protected override void ExitState()
			{
				base.ExitState();
			}
			
			/// <summary>
			/// Finds the clicked row by comparing instance IDs, re-reads that mini-game by ID and
			/// publishes it as the current selection before broadcasting the start request.
			/// </summary>
			private void ClickedButton_Play(GameObject go)
			{
				for(int i = 0; i < parentFsm._MinigameObjectList.Count; i++)
				{
					if (go.GetInstanceID() == parentFsm._MinigameObjectList[i].BuyButton.GetInstanceID())
					{				
						MinigameData.MinigameInfo data = MinigameData.GetMinigameById(parentFsm._MinigameObjectList[i].MinigameInfo.UniqueId);
						
						Bbh.CurrentMiniGameSelected = data;
						
						Bbh.CurrentMinigame.MinigameType = data.MiniGameType;
						Bbh.Metrics.AddProperty("MiniGameName", data.UniqueId);
						Bbh.Metrics.TrackEvent("Starting MiniGame");
						
						// The start message carries the hunt ID and the current menu mode, and the
						// menu then destroys itself through ExitMiniGameMenuState.
						BroadcastMessage(BbhFsmMessages.MenuMode.StartMinigame.Create (data.HuntId, Bbh.MenuModeFsm.CurrentMenuMode()));
						
                        SwapState(new ExitMiniGameMenuState());
						break;
					}
				}	
			}
			
			/// <summary>
			/// Matches the clicked button to its row, then branches on the currency type; a type
			/// other than Jugs or Cash does nothing after the click sound and flash.
			/// </summary>
			private void ClickedButton_BuyItem(GameObject go)
			{
				if(!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out);
					
					int i = 0;
					for(i = 0; i < parentFsm._MinigameObjectList.Count; i++)
					{
						if(parentFsm._MinigameObjectList[i].BuyButton.GetInstanceID() == go.GetInstanceID())
						{
							MinigameData.MinigameInfo foundMInfo = parentFsm._MinigameObjectList[i].MinigameInfo;
							
							if(foundMInfo.CostType == CurrencyType.Jugs)
							{
								if(Bbh.Server.Jugs >= foundMInfo.Cost)
								{
									// The currency is spent here, before PurchaseState shows its
									// confirmation dialog.
									Bbh.Server.SpendJugs(parentFsm.InstanceId, foundMInfo.Cost, IBbhNodeServerManager.CurrencyGainReason.Minigame, "Buying " + foundMInfo.UniqueId);
									
									Bbh.Metrics.AddProperty("MiniGameName", foundMInfo.UniqueId);
									Bbh.Metrics.AddProperty("MiniGamePrice", foundMInfo.Cost);
									Bbh.Metrics.TrackEvent("BuyingMiniGame");

									SwapState(new PurchaseState(foundMInfo));
								}
								else
								{
									BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.MinigameMenu, BbhStoreScreenFsm.StoreTab.SoftCurrency);
									
									// Shortfall shown to the player, for example a cost of 500
									// with 320 Jugs gives 180. The store screen is opened
									// alongside the dialog.
									int difference = foundMInfo.Cost - Bbh.Server.Jugs;
									BbhDialogPromptFsm.Create(Bbh.Strings.Lookup("POPUPS_AFFORD4"), Bbh.Strings.Lookup("POPUPS_AFFORD5") + " [FFFF66]" + difference.NumberToStringWithCommas() + "[-] " + Bbh.Strings.Lookup("POPUPS_AFFORD6"), Bbh.Strings.Lookup("OK"), string.Empty, true, true);
								}
							}
							else if(foundMInfo.CostType == CurrencyType.Cash)
							{
								if(Bbh.Server.Cash >= foundMInfo.Cost)
								{
									Bbh.Server.SpendCash(parentFsm.InstanceId, foundMInfo.Cost, IBbhNodeServerManager.CurrencyGainReason.Minigame, "Buying " + foundMInfo.UniqueId);
									
									Bbh.Metrics.AddProperty("MiniGameName", foundMInfo.UniqueId);
									Bbh.Metrics.AddProperty("MiniGamePrice", foundMInfo.Cost);
									Bbh.Metrics.TrackEvent("BuyingMiniGame");

									SwapState(new PurchaseState(foundMInfo));
								}
								else
								{
									BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.MinigameMenu, BbhStoreScreenFsm.StoreTab.SoftCurrency);
									
									int difference = foundMInfo.Cost - Bbh.Server.Cash;
									BbhDialogPromptFsm.Create(Bbh.Strings.Lookup("POPUPS_AFFORD4"), Bbh.Strings.Lookup("POPUPS_AFFORD5") + " [FFFF66]" + difference.NumberToStringWithCommas() + "[-] " + Bbh.Strings.Lookup("POPUPS_AFFORD6"), Bbh.Strings.Lookup("OK"), string.Empty, true, true);
								}
							}
							break;
						}
					}				
				}
			}
			
			private void ClickedButton_Close(GameObject go)
			{
                SwapState(new ExitMiniGameMenuState());
			}
		}
		
		private class ReloadState : BaseState
		{
			public ReloadState() {}
			
			protected override void EnterState()
			{
				base.EnterState();

				parentFsm.ClearMenuObjects();
				InitAllMiniGameObjects();
				
				SwapState(new IdleState());
			}
		}
		
		private class PurchaseState : BaseState
		{
			private MinigameData.MinigameInfo _mInfo;
			private bool bPurchaseComplete = false;
			int selectedMiniGame;
			
			public PurchaseState(MinigameData.MinigameInfo mInfo)
			{
				_mInfo = mInfo;
			}
			
			/// <summary>
			/// Fades in the blocker, then opens a yes/no prompt and waits for that prompt's
			/// ScreenClosed message. ExitState fades the blocker out again on any swap away.
			/// </summary>
			protected override void EnterState()
			{
				//show the purchase blocker
				AnimationManager.PlayAnimation(parentFsm._StorePurchaseBlocker, BbhGuiAnimBank.Animations.Fade_In);
				
				string title = Bbh.Strings.Lookup("POPUPS_PURCHASE") + " " + _mInfo.DisplayName;
				string buyText = Bbh.Strings.Lookup("POPUPS_PURCHASE2") + " [FFFF66]" + _mInfo.DisplayName + "[-]?";
				string yes = Bbh.Strings.Lookup("POPUPS_YES");
				string no = Bbh.Strings.Lookup("POPUPS_NO");
				
				BbhDialogPromptFsm.Create(title, buyText, yes, no, true, true);
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler);
			}
			
			private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				// Other screens' ScreenClosed messages are ignored; only the dialog prompt closing
				// moves this state on.
				if(m.ScreenName == GetDefaultName<BbhDialogPromptFsm>())
				{
					// A cancelled prompt, or one closing after the purchase was already marked
					// complete, returns to IdleState; otherwise the purchase is treated as
					// confirmed.
					if(bPurchaseComplete || m.Cancelled)
					{
						Bbh.Metrics.AddProperty("ItemName", _mInfo.DisplayName);
						Bbh.Metrics.AddProperty("ItemPrice", _mInfo.Cost);
						Bbh.Metrics.TrackEvent("MiniGamePurchaseCancelled");
						
						SwapState(new IdleState());
					}
					else
					{
						Bbh.ScreenBlockerFsm.EnableBlocker(true, true, string.Empty);
						Bbh.ShowTransactionSpinner(true);
					
						ShowSuccess();
					}
				}
			}
			
			private void EditorPurchaseResult(BbhFsmMessages.Server.CurrencyModifyResponse m)
			{
				ShowSuccess();
			}
			
			//success
			private void ShowSuccess()
			{
				// Unlocks the game locally and saves right away, so the rebuilt rows in
				// ReloadState see it as unlocked.
				Bbh.CurrentPlayer.MiniGamesUnlocked.Add(_mInfo.UniqueId, -1);
				
				Bbh.Server.SaveGame();
				
				bPurchaseComplete = true;
				Bbh.ShowTransactionSpinner(false);
				Bbh.ScreenBlockerFsm.EnableBlocker(false, false, string.Empty);
				
				string title = Bbh.Strings.Lookup("POPUPS_SUCCESS");
				string desc = Bbh.Strings.Lookup("POPUPS_SUCCESS3") + " [FFFF66]" + _mInfo.DisplayName + "[-] " + Bbh.Strings.Lookup("POPUPS_SUCCESS4");
				string purchase = Bbh.Strings.Lookup("OK");
				string yes = string.Empty;
	
				BbhDialogPromptFsm.Create(title, desc, purchase, yes, true, true);
				
				Bbh.Metrics.AddProperty("MiniGameName", _mInfo.DisplayName);
				Bbh.Metrics.AddProperty("MiniGamePrice", _mInfo.Cost);
				Bbh.Metrics.TrackEvent("MiniGamePurchaseSuccess");
				
				// ReloadState clears and rebuilds all rows so the bought game switches to its
				// unlocked layout and IdleState rebinds its button to Play.
				SwapState(new ReloadState());
			}
			
			/// <summary>
			/// Mirrors ShowSuccess but unlocks nothing, records the error text in metrics and
			/// returns straight to IdleState without rebuilding rows.
			/// </summary>
			private void ShowFailure(string error)
			{
				bPurchaseComplete = true;
				Bbh.ShowTransactionSpinner(false);
				Bbh.ScreenBlockerFsm.EnableBlocker(false, false, string.Empty);
				
				string title = Bbh.Strings.Lookup("POPUPS_FAILED");
				string desc = Bbh.Strings.Lookup("POPUPS_SUCCESS3") + " [FFFF66]" + _mInfo.DisplayName + "[-] [FF0000]" + Bbh.Strings.Lookup("POPUPS_FAILED3") + "[-].";
				string purchase = Bbh.Strings.Lookup("OK");
				string yes = string.Empty;
	
				BbhDialogPromptFsm.Create(title, desc, purchase, yes, true, true);
				
				Bbh.Metrics.AddProperty("MiniGameName", _mInfo.DisplayName);
				Bbh.Metrics.AddProperty("MiniGamePrice", _mInfo.Cost);
				Bbh.Metrics.AddProperty("Error", error);
				Bbh.Metrics.TrackEvent("MiniGamePurchaseFailure");
				
				SwapState(new IdleState());
			}
			
			protected override void ExitState()
			{
				AnimationManager.PlayAnimation(parentFsm._StorePurchaseBlocker, BbhGuiAnimBank.Animations.Fade_Out);
			}
		}

		private class ExitMiniGameMenuState : BaseState
		{
			public ExitMiniGameMenuState() {}
			
			/// <summary>
			/// The global reference is cleared before Destroy so Create will build a new menu next
			/// time, and frame updates are stopped before the teardown.
			/// </summary>
			protected override void EnterState()
			{
				base.EnterState();
				
				Bbh.MiniGameMenuFsm = null;
				SetFrameUpdateHandler(null);
				parentFsm.Destroy();
			}
		}
	}
}
