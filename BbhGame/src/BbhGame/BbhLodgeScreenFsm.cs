/*
 * Runs the lodge menu screen as a state machine. InitState loads the menu GUI and the lodge scene,
 * AnimatingInState starts the fade-in, and DecideState picks which pending item to show before the
 * screen settles in IdleState. Missed currency transactions, safari results, a server message,
 * one-off notices, a tournament recap and a skin award each run as their own state. Each hands
 * control back to DecideState when its popup closes, so several can be shown in turn.
 * AnimatingOutState fades out, broadcasts the chosen menu mode and destroys the screen, and
 * Destroy frees the loaded objects and announces the close.
 */
using UnityEngine;
using System.Collections.Generic;

using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmHelperStates;

using static BbhGame.BbhFsmMessages;


namespace BbhGame {
	/// <summary>
	/// The nested states reach this object's fields through parentFsm and move between each other
	/// with SwapState.
	/// </summary>
	public class BbhLodgeScreenFsm : LgFsm {

		/// <summary>
		/// Set from outside through DoCloseThisScreen and polled every frame by IdleState, which
		/// then starts the fade-out.
		/// </summary>
		private bool bDoCloseThisScreen;
		/// <summary>
		/// Passed as the cancel flag of the ScreenClosed message broadcast from Destroy.
		/// </summary>
		private bool bCanceled;

		/// <summary>
		/// The menu GUI object looked up by UID in InitState; Destroy removes it.
		/// </summary>
		private GameObject _MainPrefab;
		/// <summary>
		/// Root that fades in and out; AnimatingOutState polls its Animation component to learn
		/// when the fade has ended.
		/// </summary>
		private GameObject _MainRoot;
		private GameObject _HuntButton;
		private GameObject _StatsButton;
		private GameObject _StoreButton;
		private UILabel _PlayButtonLabel;
		private UILabel _WeaponsUpgradesLabel;
		private UILabel _StoreButtonLabel;
		private GameObject _SettingsButton;
		/// <summary>
		/// Menu mode sent in the OpenMenu broadcast when the screen leaves; in this file only the
		/// Play button sets it.
		/// </summary>
		private BbhMenuModeFsm.MenuMode _SelectedMenu;
		/// <summary>
		/// Scene objects created here that are not children of the menu GUI, so Destroy frees them
		/// separately.
		/// </summary>
		private List<GameObject> _DestroyList = new List<GameObject>();

	//=====================================================================

		public BbhLodgeScreenFsm() {	// CTOR
			// Construction starts the load at once, so calling Create is all a caller needs to do.
			SwapState(new InitState());
    	}


		public static BbhLodgeScreenFsm Create() {
			return new BbhLodgeScreenFsm();
		}
		
		
		/// <summary>
		/// Only raises a flag, which stays set: the close happens on the next IdleState frame, or
		/// once IdleState is reached again if another state is active.
		/// </summary>
		public void DoCloseThisScreen() {
			bDoCloseThisScreen = true;
		}
		

		public override void Destroy() {
			// The state machine is torn down before the objects it used are destroyed.
			base.Destroy();
			
			Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();
			
			// Unity reports destroyed objects as null, so entries that are already gone are
			// skipped.
			for (int i = 0; i < _DestroyList.Count; ++i) {
				if (_DestroyList[i] != null) {
					Object.Destroy(_DestroyList[i]);	
				}
			}
			_DestroyList.Clear();
			
			// Listeners match this screen by its default name, the same way this screen's own
			// handlers use GetDefaultName to recognise other screens.
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhLodgeScreenFsm>(), bCanceled));
		}	//KEEP!!!
		

	//=====================================================================
		private class BaseState : LgNguiFsmState<BbhLodgeScreenFsm> {
		}


		private class InitState : BaseState {	//KEEP
			protected override void EnterState() {
				// The menu GUI is parented under the shared UI root, and its local transform is
				// reset so it sits exactly on that root.
				Object guiPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "LodgeMenu", typeof(GameObject));
				GameObject prefabClone = AssetManager.InstantiatePrefab(guiPrefab);
				prefabClone.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				prefabClone.transform.localPosition = Vector3.zero;
				prefabClone.transform.localRotation = Quaternion.identity;
				prefabClone.transform.localScale = Vector3.one;
				
				
				// The lodge scene is left unparented; only this object goes into _DestroyList,
				// while the GUI is freed through _MainPrefab.
				Object prefab = AssetManager.LoadObjectFromAssetBundle("LodgeBundle", "Lodge", typeof(GameObject));
				prefabClone = AssetManager.InstantiatePrefab(prefab);
				prefabClone.transform.localPosition = Vector3.zero;
				prefabClone.transform.localRotation = Quaternion.identity;
				prefabClone.transform.localScale = Vector3.one;
				
				parentFsm._DestroyList.Add(prefabClone);
				
				
				// Starts the slow camera move on the scene child named LodgeCamera.
				AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(prefabClone, "LodgeCamera"), BbhGuiAnimBank.Animations.LodgeCameraAnim1_Slow, false, false);
				
				
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID((int)1425489443); // "GuiMainBundle.LodgeMenu"
				
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID((int)1425489445);
				// Starting at zero alpha makes the Fade_In played in AnimatingInState begin from
				// invisible.
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0.0f;

				parentFsm._HuntButton = AssetManager.FindGameObjectByUID((int)1425489446);
				parentFsm._StatsButton = AssetManager.FindGameObjectByUID((int)1425489447);
				// The stats button's label text is replaced at load time.
				LgBaseClass.GameObjectFindChild(parentFsm._StatsButton, "Label").GetComponent<UILabel>().text = "STATS";
				
				parentFsm._StoreButton = AssetManager.FindGameObjectByUID((int)1425489449);

				parentFsm._SettingsButton = AssetManager.FindGameObjectByUID((int)1434751223);
				
			
				// Optional object: TryFind may return null, and then the tunable is ignored;
				// otherwise the object is active only when the tunable is true, which defaults to
				// false.
				GameObject holiday = AssetManager.TryFindGameObjectByUID((int)1435783603);
				bool flag = Bbh.GameTunables.GetValue("Enable4thJulyEffects", false);
				
				if (holiday != null) {
					holiday.SetActive(flag);
				}
				
				// Every load here returns directly, so the whole setup finishes within this one
				// EnterState before the fade state begins.
				SwapState(new AnimatingInState());
			}
		}



		private class AnimatingInState : BaseState {	//KEEP
			protected override void EnterState() {
				// Hides the board transition while the menu fades in; AnimatingOutState shows it
				// again on the way out.
				Bbh.BoardTransition.ShowBoardTransition(false, string.Empty);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In, false, false);
				// Does not wait for the fade: the animation keeps playing while DecideState takes
				// over.
				SwapState(new DecideState());
			}
		}




		/// <summary>
		/// Acts as the dispatcher that every popup flow returns to. Pending transactions come
		/// first, then safari results, and only when neither applies does the screen go idle.
		/// </summary>
		private class DecideState : BaseState {	//KEEP
			protected override void EnterState() {				
					// The news feed is created on every pass through this state once more than one
					// hunt has been played, e.g. 2 hunts qualifies and 1 does not.
					if (Bbh.CurrentPlayer.Metrics.TotalHuntsPlayed > 1.0) {
						BbhNewsFeedHudFsm.Create();
					}
					
					// Either list being non-null is enough. ShowTransactionsState skips entries
					// already marked Seen and nulls both lists in Leave, so the next pass falls
					// through.
					if (Bbh._MissedTransactions_Jugs != null || Bbh._MissedTransactions_Cash != null) {
						SwapState(new ShowTransactionsState());
					}else {
						if (!string.IsNullOrEmpty(Bbh.CurrentPlayer.SafariProgress.SafariResultsId)) {
							SwapState(new ShowSafariResultsSate());
						}else {
							SwapState(new IdleState());
						}
					}
			}
		}

		private class ShowSafariResultsSate : BaseState {
			protected override void EnterState() {
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(Handler);			
				BbhSafariResultsFsm.Create();
			}
			
			/// <summary>
			/// Only the close of the generic leaderboard screen moves on; other screens closing
			/// here are ignored. DelaySwapState re-enters DecideState after 0.01 seconds.
			/// </summary>
			private void Handler(BbhFsmMessages.Gui.ScreenClosed m) {

				if (m.ScreenName == GetDefaultName<BbhGenericLeaderBoardScreenFsm>()) {
					SwapState(new DelaySwapState(new DecideState(),0.01f));
				}
			}
		}

		/// <summary>
		/// Gathers unseen jug and cash transactions into three message groups and shows each group
		/// as one multi-page character popup, in the order customer service, leaderboard, webhook.
		/// The bShowing flags record which popup is open so ScreenClosedHandler knows which group
		/// comes next.
		/// </summary>
		private class ShowTransactionsState : BaseState {
			
			/// <summary>
			/// At most one of these flags is true at a time: a Show method sets one, and the
			/// handler clears it before showing the next group.
			/// </summary>
			private bool bShowing_CustomerService;
			private bool bShowing_LeaderBoard;
			private bool bShowing_Webhook;
			private List<string> leaderboard_TitleList = new List<string>();
			private List<string> leaderboard_MessageList = new List<string>();
			private List<string> customerService_MessageList = new List<string>();
			private List<string> webhook_MessageList = new List<string>();

			protected override void EnterState() {
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
				
				// Each unseen jug transaction becomes a message for its reason and is then marked
				// on the server. A reason other than the three handled produces no message but is
				// still marked.
				if (Bbh._MissedTransactions_Jugs != null) {
					for (int i = 0; i < Bbh._MissedTransactions_Jugs.Count; i++) {
						if (!Bbh._MissedTransactions_Jugs[i].Seen) {
							
							string new_message = string.Empty;
							if (Bbh._MissedTransactions_Jugs[i].ReasonType == IBbhNodeServerManager.CurrencyGainReason.CustomerServiceCredit) {
								new_message += Bbh._MissedTransactions_Jugs[i].Message;
								// NGUI colour tags wrap the amount: [FFFF66] starts the colour and
								// [-] ends it. The amount is formatted by
								// NumberToStringWithCommas.
								new_message += "\n" + Bbh.Strings.Lookup("MESSAGE_YOURECEVIED") + " [FFFF66]"+Bbh._MissedTransactions_Jugs[i].Amount.NumberToStringWithCommas()+"[-] " + Bbh.Strings.Lookup("MESSAGE_JUGS");
								customerService_MessageList.Add(new_message);
							}else if (Bbh._MissedTransactions_Jugs[i].ReasonType == IBbhNodeServerManager.CurrencyGainReason.LeaderboardAward) {
								// The rank is the 1-based position of the current Facebook user in
								// the award's leaderboard, e.g. a match at index 2 gives rank 3.
								// If the id is not found, the rank stays 1.
								int ourIndex = 1;
								for (int j=0; j<Bbh._MissedTransactions_Jugs[i].LeaderboardData.Leaderboard.Count; ++j) {
									if (Bbh._MissedTransactions_Jugs[i].LeaderboardData.Leaderboard[j].FBId == LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id) {
										ourIndex = j + 1;
										break;
									}
								}
								if (ourIndex > -1) {
									// With an amount of zero or less, the message stays empty; the
									// rank is still tracked, and the empty message is still added
									// to the group.
									if (Bbh._MissedTransactions_Jugs[i].Amount > 0) {
										new_message =
											Bbh.Strings.Lookup("LEADERBOARD_MESSAGE1") + 
											" [FF6622]" +
											ourIndex.NumberToStringWithCommas() + 
											"[-]!\n"
										;
										
										new_message +=
											Bbh.Strings.Lookup("MESSAGE_YOURECEVIED") + 
											" [FFFF66]" + 
											Bbh._MissedTransactions_Jugs[i].Amount.NumberToStringWithCommas() +
											"[-] " + Bbh.Strings.Lookup("MESSAGE_JUGS")
										;
									}
	
									Bbh.Metrics.AddProperty("Rank", ourIndex.NumberToStringWithCommas());
									Bbh.Metrics.TrackEvent("ReturnedTournamentResults");
								
									leaderboard_MessageList.Add(new_message);
																
									// Tournament data is credited with the jug amount here,
									// whereas the cash branch passes 0.
									Bbh.CurrentPlayer.Metrics.IncrementTournamentData(Bbh._MissedTransactions_Jugs[i].Amount);
								}								
							}else if (Bbh._MissedTransactions_Jugs[i].ReasonType == IBbhNodeServerManager.CurrencyGainReason.MixpanelWebhook) {
								new_message += Bbh._MissedTransactions_Jugs[i].Message;
								new_message += "\n" + Bbh.Strings.Lookup("MESSAGE_YOURECEVIED") + " [FFFF66]"+Bbh._MissedTransactions_Jugs[i].Amount.NumberToStringWithCommas()+"[-] " + Bbh.Strings.Lookup("MESSAGE_JUGS");
								webhook_MessageList.Add(new_message);
							}
							
							
							
							// Each transaction gets its own single-id array, sent as soon as its
							// message is built and tagged with this screen's instance id.
							LgJsonArray<string> toMark = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.Write);
							toMark.Add(Bbh._MissedTransactions_Jugs[i].Id);
							Bbh.Server.MarkJugsTransactions(parentFsm.InstanceId, toMark);						
						}
					}
				}
				
				// Cash transactions follow the same pattern with cash wording, checking the three
				// reasons in a different order.
				if (Bbh._MissedTransactions_Cash != null) {
					for (int i = 0; i < Bbh._MissedTransactions_Cash.Count; i++) {
						if (!Bbh._MissedTransactions_Cash[i].Seen) {
							
							string new_message = string.Empty;
							if (Bbh._MissedTransactions_Cash[i].ReasonType == IBbhNodeServerManager.CurrencyGainReason.CustomerServiceCredit) {
								new_message += Bbh._MissedTransactions_Cash[i].Message;
								new_message += "\n" + Bbh.Strings.Lookup("MESSAGE_YOURECEVIED") + " [FFFF66]"+Bbh._MissedTransactions_Cash[i].Amount.NumberToStringWithCommas()+"[-] " + Bbh.Strings.Lookup("MESSAGE_CASH");
								customerService_MessageList.Add(new_message);
							}else if (Bbh._MissedTransactions_Cash[i].ReasonType == IBbhNodeServerManager.CurrencyGainReason.MixpanelWebhook) {
								new_message += Bbh._MissedTransactions_Cash[i].Message;
								new_message += "\n" + Bbh.Strings.Lookup("MESSAGE_YOURECEVIED") + " [FFFF66]"+Bbh._MissedTransactions_Cash[i].Amount.NumberToStringWithCommas()+"[-] " + Bbh.Strings.Lookup("MESSAGE_CASH");
								webhook_MessageList.Add(new_message);
							}else if (Bbh._MissedTransactions_Cash[i].ReasonType == IBbhNodeServerManager.CurrencyGainReason.LeaderboardAward) {
								
								int ourIndex = 1;
								for (int j=0; j<Bbh._MissedTransactions_Cash[i].LeaderboardData.Leaderboard.Count; ++j) {
									if (Bbh._MissedTransactions_Cash[i].LeaderboardData.Leaderboard[j].FBId == LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id) {
										ourIndex = j + 1;
										break;
									}
								}
								if (ourIndex > -1) {
									
									if (Bbh._MissedTransactions_Cash[i].Amount > 0) {
										new_message =
											Bbh.Strings.Lookup("LEADERBOARD_MESSAGE1") + 
											" [FF6622]" +
											ourIndex.NumberToStringWithCommas() + 
											"[-]!\n"
										;
										// The cash leaderboard message shows the tunable
										// LeaderboardReward_NoFriendsCashReward (1000 by default)
										// instead of the transaction amount, then appends a second
										// text line.
										new_message +=
											Bbh.Strings.Lookup("MESSAGE_YOURECEVIED") + 
											" [FFFF66]" + 
											Bbh.GameTunables.GetValue("LeaderboardReward_NoFriendsCashReward", 1000).NumberToStringWithCommas() +
											"[-] " + Bbh.Strings.Lookup("MESSAGE_CASH")
										;
										new_message += "\n" + Bbh.Strings.Lookup("LEADERBOARD_MESSAGE2");
									}

									Bbh.Metrics.AddProperty("Rank", ourIndex.NumberToStringWithCommas());
									Bbh.Metrics.TrackEvent("ReturnedTournamentResults");
								
									leaderboard_MessageList.Add(new_message);
																
									Bbh.CurrentPlayer.Metrics.IncrementTournamentData(0);
								}
							}
							
							
							
							LgJsonArray<string> toMark = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.Write);
							toMark.Add(Bbh._MissedTransactions_Cash[i].Id);
							Bbh.Server.MarkCashTransactions(parentFsm.InstanceId, toMark);

						}
					}
				}
				
				// Only the first non-empty group is shown now, and ScreenClosedHandler chains the
				// rest. When all three groups are empty, Leave runs at once.
				if (customerService_MessageList.Count > 0) {
					ShowCustomerService();
				}else {
					if (leaderboard_MessageList.Count > 0) {
						ShowLeaderBoard();
					}else {
						if (webhook_MessageList.Count > 0) {
							ShowWebHook();
						}else {
							Leave();
						}
					}
				}
			}
			
			
			/// <summary>
			/// Shows every customer service message as pages of one popup with a single OK button.
			/// </summary>
			private void ShowCustomerService() {
				bShowing_CustomerService = true;
				
				string bold = Bbh.Strings.Lookup("CUTOMERSERVICE_TITLE1");
				string[] values = customerService_MessageList.ToArray();
				string button1 = Bbh.Strings.Lookup("OK");
				string button2 = string.Empty;
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, bold, values, button1, button2);
			}		
			
			
			private void ShowLeaderBoard() {
				bShowing_LeaderBoard = true;
				
				string bold = Bbh.Strings.Lookup("LEADERBOARD_MESSAGE1");
				string[] values = leaderboard_MessageList.ToArray();
				string button1 = Bbh.Strings.Lookup("OK");
				string button2 = string.Empty;
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, bold, values, button1, button2);
			}		
			
			
			private void ShowWebHook() {
				bShowing_Webhook = true;
				
				// The title is a fixed English string rather than a Strings lookup.
				string bold = "Event Reward!";
				string[] values = webhook_MessageList.ToArray();
				string button1 = Bbh.Strings.Lookup("OK");
				string button2 = string.Empty;
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, bold, values, button1, button2);
			}		
			
			
			private void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m) {

				// Only character-popup closes count. The flag set by the Show method tells which
				// group just closed, and the next non-empty group follows. Example: customer
				// service and webhook groups filled, leaderboard empty: closing customer service
				// opens the webhook popup, and closing that calls Leave.
				if (m.ScreenName == GetDefaultName<BbhCharacterPopupFsm>()) {
					if (bShowing_CustomerService) {
						bShowing_CustomerService = false;
						
						if (leaderboard_MessageList.Count > 0) {
							ShowLeaderBoard();
						}else if (webhook_MessageList.Count > 0) {
							ShowWebHook();
						}else {
							Leave();							
						}
					}else if (bShowing_LeaderBoard) {
						bShowing_LeaderBoard = false;
						
						if (webhook_MessageList.Count > 0) {
							ShowWebHook();
						}else {
							Leave();
						}
					}else if (bShowing_Webhook) {
						bShowing_Webhook = false;	
						
						Leave();
					}
				
					
				}
			}
			
			/// <summary>
			/// Drops both transaction lists so DecideState stops routing here, saves, and re-enters
			/// DecideState after a 0.01 second delay.
			/// </summary>
			private void Leave() {
				if (Bbh._MissedTransactions_Jugs != null) {
					Bbh._MissedTransactions_Jugs.Clear();
					Bbh._MissedTransactions_Jugs = null;
				}
				if (Bbh._MissedTransactions_Cash != null) {
					Bbh._MissedTransactions_Cash.Clear();
					Bbh._MissedTransactions_Cash = null;
				}
				Bbh.Server.SaveGame();

				SwapState(new DelaySwapState(new DecideState(),0.01f));
			}
		}




		/// <summary>
		/// The resting state. It wires the four buttons and first routes to any pending one-off
		/// notice. Otherwise it shows at most one like, rate or feedback prompt and waits for a
		/// button click or a close request.
		/// </summary>
		private class IdleState : BaseState {	//KEEP
			
			/// <summary>
			/// Checked by every click handler; cleared when the cheats menu closes.
			/// </summary>
			private bool bBlockInteraction;
			private BbhCheatsMenuFsm _DebugFsm;
			
			/// <summary>
			/// Seconds spent in this state, used by PromptUpdate to close prompts after 20 seconds.
			/// </summary>
			private float _PromptDelta;
			private bool _bPromptClosed = false;


			protected override void EnterState() {

				// Lets menu HUD clicks through while idle; ExitState turns this off again.
				Bbh.bAllowMenuHudClicks = true;
				
				SetClickHandler(parentFsm._HuntButton, ClickedButton_Play);
				SetClickHandler(parentFsm._StatsButton, ClickedButton_Stats);
				SetClickHandler(parentFsm._StoreButton, ClickedButton_Store);
				SetClickHandler(parentFsm._SettingsButton, ClickedButton_Settings);
				
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);

				// Championship skins are offered only when all three hold: the server time falls
				// inside the tunable start and end window, the award has never been given, and the
				// player owns a skin whose id ends with _Championship.
				bool showChampionshipSkinDialogue = false;
				double currentTimestamp = Bbh.Server.GetMostRecentServerTimestamp();
				double championshipSkinStart = Bbh.GameTunables.GetValue("ChampionshipSkinEventStart", 0.0);
				double championshipSkinEnd = Bbh.GameTunables.GetValue("ChampionshipSkinEventEnd", 0.0);
				if (currentTimestamp >= championshipSkinStart && currentTimestamp <= championshipSkinEnd) {
					if (!Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.GivenChampionShipSkins)) {
						for (int i=0; i<Bbh.CurrentPlayer.GunSkinsOwned.Count; ++i) {
							if (Bbh.CurrentPlayer.GunSkinsOwned[i].EndsWith("_Championship")) {
								showChampionshipSkinDialogue = true;
								break;
							}
						}
					}
				}
				
				int currentDay = Bbh.PlayerProgression.WhenWasLastReoccuring(BbhPlayerProgressionFsm.ReoccuringEvent.PappyUpgradeGunPrompt).EpochToDayOfYear();
				int dayRightNow = Bbh.Server.GetMostRecentServerTimestamp().EpochToDayOfYear();
				
				// Priority order: server message, fast play notice, tournament recap, championship
				// skins. Each one leaves IdleState for a state that returns through DecideState,
				// so the next item is checked on return. Only when none applies do the keybind
				// check and prompts run.
				if (BbhMainFsm.CurrentServerMessage.IsEnabled && !Bbh.SeenServerMessage) {
					SwapState(new ServerMessageState());
				}else if (Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.NeedToSeeFastPlaySwitch) && !Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasSeenFastPlaySwitch)) {
					// Marked seen and saved before the popup appears, so the notice is shown only
					// once even if the popup is not finished.
					Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasSeenFastPlaySwitch);
					Bbh.Server.SaveGame();
					
					List<string> messages = new List<string>();
					messages.Add("Welcome back! We've just made some big changes to the way guns work!");
					messages.Add("Reloading and aiming is now much more responsive, and no longer needs to be upgraded.");
					messages.Add("We hope you enjoy this change and will continue to listen to any feedback posted on our forums. Enjoy!");
					SwapState(new ShowImportantThingState(messages));
				}else if (Bbh.bFacebookEnabled && Bbh.CurrentPlayer.LevelInfo.Level > 1 && Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.Tutorial_TournamentScreen) && !Bbh.CurrentPlayer.bHaveSeenTournamentRecap) {
					SwapState(new TournamentRecapState());
				}else if (showChampionshipSkinDialogue) {
					SwapState(new ShowTournamentSkinState());
				}else {
					// If any of the shoot, reload or weapon-swap bindings is KeyCode.None, the
					// settings screen opens; the prompt logic still runs afterwards.
					List<KeyCode> mouseKeys = new List<KeyCode>() {
						Bbh.CurrentPlayer.Keybind_Shoot,
						Bbh.CurrentPlayer.Keybind_Reload,
						Bbh.CurrentPlayer.Keybind_WeaponSwap
					};
					if (mouseKeys.Contains(KeyCode.None)) {
						BbhSettingsScreenFsm.Create();
					}
					
						ShowPrompt();
				}
			}
			
			
			/// <summary>
			/// The close request is checked before the prompt timer on each frame, and PromptUpdate
			/// still runs on the frame the swap is requested.
			/// </summary>
			protected override void FrameUpdate() {
				if (parentFsm.bDoCloseThisScreen) {
					SwapState(new AnimatingOutState());
				}
				
				PromptUpdate();
			}

			/// <summary>
			/// Runs only on Web and WebGL builds. The tunables hold login counts separated by '|'.
			/// The like prompt shows when the player's login count matches the first list,
			/// otherwise the rate prompt for the second list, e.g. "2|5|7" with 5 logins shows the
			/// like prompt.
			/// </summary>
			private void ShowPrompt() {
				if (LgBaseClass.IsWeb() || LgBaseClass.IsWebGL()) {
					string commaSepListOfSessions = Bbh.GameTunables.TryGetValue("LikePromptSessions", "2|5|7");
					string commaSepListOfSessions2 = Bbh.GameTunables.TryGetValue("FacebookRatePromptSessions", "3|6|8");
					int currentSessionNumber = Bbh.CurrentPlayer.Metrics.TotalNumberOfLogins;
					
					bool madePrompt = false;
					if (!madePrompt) {
						if (!string.IsNullOrEmpty(commaSepListOfSessions)) {
							string[] splitData = commaSepListOfSessions.Split(new char[] {'|'});
							for (int i=0; i<splitData.Length; ++i) {
								int thisValue = -1;
								string thisString = splitData[i];
								// A piece that fails to parse sets thisValue to 0, as int.TryParse
								// does, rather than keeping -1.
								int.TryParse(thisString, out thisValue);
								
								if (currentSessionNumber == thisValue) {
									madePrompt = true;
									BbhLikePromptFsm.Create();
									break;
								}
							}
						}
					}
					
					if (!madePrompt) {
						if (!string.IsNullOrEmpty(commaSepListOfSessions2)) {
							string[] splitData = commaSepListOfSessions2.Split(new char[] {'|'});
							for (int i=0; i<splitData.Length; ++i) {
								int thisValue = -1;
								string thisString = splitData[i];
								int.TryParse(thisString, out thisValue);
								
								if (currentSessionNumber == thisValue) {
									madePrompt = true;
									BbhFacebookRatePromptFsm.Create();
									break;
								}
							}
						}
						
						// From 10 logins on, the rate prompt shows until its seen event is
						// recorded, independent of the session list.
						if (currentSessionNumber >= 10 && !Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasSeenFacebookRatePrompt)) {
							madePrompt = true;
							BbhFacebookRatePromptFsm.Create();
							
							LgBaseClass.LogError("Showing rate prompt to old user");
						}
					}
					
					// The feedback prompt appears only when nothing else was shown and the level
					// is above 2. It is guarded by a global flag that is set here.
					if (!madePrompt && !Bbh.bHaveSeenFeedbackPrompt && Bbh.CurrentPlayer.LevelInfo.Level > 2) {
						madePrompt = true;
						Bbh.bHaveSeenFeedbackPrompt = true;
						BbhFeedbackPromptFsm.Create();
					}
				}
			}
			
			/// <summary>
			/// Adds frame time until 20 seconds have passed, then closes whichever prompts are open
			/// and stops counting, so a prompt stays up for about 20 seconds of idle time at most.
			/// </summary>
			private void PromptUpdate() {
				if (!_bPromptClosed) {
					_PromptDelta += Time.deltaTime;
					if (_PromptDelta > 20) {
						_bPromptClosed = true;
						if (Bbh.LikePromptFsm != null) {
							Bbh.LikePromptFsm.CloseScreen();
						}
						if (Bbh.FacebookLikePromptFsm != null) {
							Bbh.FacebookLikePromptFsm.CloseScreen();
						}
						if (Bbh.FeedbackPromptFsm != null) {
							Bbh.FeedbackPromptFsm.CloseScreen();
						}		
					}
				}
			}
			
			/// <summary>
			/// Closing the cheats menu re-enables clicks and hides the board transition.
			/// </summary>
			private void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m) {
				if (m.ScreenName == GetDefaultName<BbhCheatsMenuFsm>()) {
					bBlockInteraction = false;
					_DebugFsm = null;
					Bbh.BoardTransition.ShowBoardTransition(false, string.Empty);
				}
			}
			
			
		//---------------------------------------------------------------------
			private void ClickedButton_Play(GameObject go) {
				// Play records HuntMapScreen as the mode to open and leaves through
				// AnimatingOutState after a 0.01 second delay. The other buttons open overlay
				// screens and stay idle.
				if (!bBlockInteraction) {
					Bbh.SoundPlayer.ButtonClick();
					
					parentFsm._SelectedMenu = BbhMenuModeFsm.MenuMode.HuntMapScreen;
					AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					SwapState(new DelaySwapState(new AnimatingOutState(),0.01f));
				}
			}

			private void ClickedButton_Stats(GameObject go) {
				if (!bBlockInteraction) {
					Bbh.SoundPlayer.ButtonClick();
					AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					
					// Opens the stats window for the current Facebook user.
					BbhPlayerStatsWindowFsm.Create("",LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id);
				}
			}
			
			private void ClickedButton_Store(GameObject go) {
				if (!bBlockInteraction) {
					Bbh.SoundPlayer.ButtonClick();
					AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					
					BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.LodgeScreenButton, BbhStoreScreenFsm.StoreTab.None);
				}
			}
			
			private void ClickedButton_Settings(GameObject go) {
				if (!bBlockInteraction) {
					Bbh.SoundPlayer.ButtonClick();
					AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					
					BbhSettingsScreenFsm.Create();
				}
			}
		//---------------------------------------------------------------------
		
			protected override void ExitState() {
				// Prompts are closed on exit so none stays open over a notice state or the
				// fade-out.
				if (Bbh.LikePromptFsm != null) {
					Bbh.LikePromptFsm.CloseScreen();
				}
				
				if (Bbh.FeedbackPromptFsm != null) {
					Bbh.FeedbackPromptFsm.CloseScreen();
				}
				
				if (Bbh.FacebookLikePromptFsm != null) {
					Bbh.FacebookLikePromptFsm.CloseScreen();
				}	
				
				Bbh.bAllowMenuHudClicks = false;
			}
			
						
		}		
		
		
		
		
		/// <summary>
		/// Shows the current server message. A non-blocking message gets both button texts. A
		/// blocking message with a link gets no cancel, the Button1 text, and a DevUser Button2 for
		/// dev users only. A blocking message without a link gets only a DevUser Button1, for dev
		/// users.
		/// </summary>
		private class ServerMessageState : BaseState {
			protected override void EnterState() {
				string bold = BbhMainFsm.CurrentServerMessage.Title;
				string reg = BbhMainFsm.CurrentServerMessage.Message;
				bool showCancel = true;
				string button1 = string.Empty;
				string button2 = string.Empty;
				if (!BbhMainFsm.CurrentServerMessage.IsBlocking) {
					button1 = BbhMainFsm.CurrentServerMessage.Button1Text;
					button2 = BbhMainFsm.CurrentServerMessage.Button2Text;
				}else {
					
					if (BbhMainFsm.CurrentServerMessage.IsBlocking && !string.IsNullOrEmpty(BbhMainFsm.CurrentServerMessage.ExternalLink)) {
						showCancel = false;
						button1 = BbhMainFsm.CurrentServerMessage.Button1Text;
						if (Bbh.bIsDevUser) {
							button2 = "DevUser";
						}
						
					}else if (BbhMainFsm.CurrentServerMessage.IsBlocking) {
						if (Bbh.bIsDevUser) {
							button1 = "DevUser";
						}
					}else {
						LgBaseClass.Assert(false, "Logic fallacy in if/else block. Should not be here.");
					}
				}
				
				// Set before the dialog opens so IdleState does not route here again when it is
				// re-entered.
				Bbh.SeenServerMessage = true;
				BbhDialogPromptFsm.Create(bold,reg,button1,button2,true,showCancel);
				
				AddMessageHandler<BbhFsmMessages.Gui.PopupDialogueInteraction>(PopupResponseHandler);
			}
			
			private void PopupResponseHandler(BbhFsmMessages.Gui.PopupDialogueInteraction m) {
				LgBaseClass.Log("PopupResponseHandler "+m.Serialize());
				// Blocking with a link: Button1 opens the link and stays in this state, while
				// Button2 leaves. Blocking without a link: Button1 leaves. Non-blocking: any
				// response leaves, and Button2 first opens the link when one is set.
				if (BbhMainFsm.CurrentServerMessage.IsBlocking && !string.IsNullOrEmpty(BbhMainFsm.CurrentServerMessage.ExternalLink)) {
					if (m.ButtonClickType == BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button1) {
						// A link containing "http" opens as a URL; anything else is passed to
						// OpenReviewPage together with fixed title and body text.
						if (BbhMainFsm.CurrentServerMessage.ExternalLink.Contains("http")) {
							LgCoreLoader.GetCore().GetManager<LgPrime31Manager.LgPrime31ManagerImpl>().OpenUrl(BbhMainFsm.CurrentServerMessage.ExternalLink);
						}else {
							LgCoreLoader.GetCore().GetManager<LgPrime31Manager.LgPrime31ManagerImpl>().OpenReviewPage(BbhMainFsm.CurrentServerMessage.ExternalLink, "Please Rate Big Buck Hunter!","Hope you have been enjoying the game!", LgBaseClass.IsAmazon());
						}
					}else if (m.ButtonClickType == BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button2) {
						SwapState(null);
					}
				}else if (BbhMainFsm.CurrentServerMessage.IsBlocking) {
					if (m.ButtonClickType == BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button1) {
						SwapState(null);
					}
				}else {
					if (!string.IsNullOrEmpty(BbhMainFsm.CurrentServerMessage.ExternalLink)) {
						if (m.ButtonClickType == BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button2) {
							if (BbhMainFsm.CurrentServerMessage.ExternalLink.Contains("http")) {
								LgCoreLoader.GetCore().GetManager<LgPrime31Manager.LgPrime31ManagerImpl>().OpenUrl(BbhMainFsm.CurrentServerMessage.ExternalLink);
							}else {
								LgCoreLoader.GetCore().GetManager<LgPrime31Manager.LgPrime31ManagerImpl>().OpenReviewPage(BbhMainFsm.CurrentServerMessage.ExternalLink, "Please Rate Big Buck Hunter!","Hope you have been enjoying the game!", LgBaseClass.IsAmazon());
							}
							SwapState(null);
						}else {
							SwapState(null);
						}
					}else {
						SwapState(null);
					}
				}				
			}
			
			/// <summary>
			/// Every exit, including SwapState(null) from the handler, continues into DecideState
			/// from here.
			/// </summary>
			protected override void ExitState() {
				SwapState(new DecideState());
			}
		}
		
		/// <summary>
		/// Shows a list of message pages from the ranger character and returns to DecideState when
		/// that popup closes.
		/// </summary>
		private class ShowImportantThingState : BaseState {
			
			private List<string> _MessageText;
			
			public ShowImportantThingState(List<string> multiMessage) {
				_MessageText = multiMessage;
			}
			
			protected override void EnterState() {
				string bold = "Ranger Sarah";
				List<string> messages = _MessageText;
				string button1 = "OK";
				string button2 = string.Empty;
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, bold, messages.ToArray(), button1, button2, 1f);
				
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
			}
			
			private void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m) {
				
				if (m.ScreenName == GetDefaultName<BbhCharacterPopupFsm>()) {
					SwapState(new DecideState());
				}
			}
		}
		
		/// <summary>
		/// Equips the championship skins on the economy rifle and shotgun the player owns, then
		/// runs the award flow: intro popup, rifle receive screen, shotgun receive screen. The two
		/// flags step through the receive screens, and the blocker covers the screen between them.
		/// </summary>
		private class ShowTournamentSkinState : BaseState {
			
			private bool bSeenRifle;
			private bool bSeenShotgun;
			
			protected override void EnterState() {
				string bold = "   2015 Big Buck Hunter Championship!";
				string regular = "Thanks for playing as we celebrate the BIG BUCK HUNTER CHAMPIONSHIP!";
				string button1 = "OK";
				string button2 = string.Empty;
				BbhCharacterPopupFsm.Create(CharacterType.Pappy, bold, regular, button1, button2);
				
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
				
				var rifle = GunData.GetGunByModel(GunModel.Rifle_Economy);
				// Only owned guns get the skin equipped, but the receive screens below are shown
				// for both guns regardless.
				if (Bbh.CurrentPlayer.DoOwnGun(rifle)) {
					var riflePlayerInfo = Bbh.CurrentPlayer.GetGunById(rifle.UniqueId);
					riflePlayerInfo.CurrentSkin = "GunSkin_Rifle_Economy_Championship";
				}
				
				var shotgun = GunData.GetGunByModel(GunModel.Shotgun_Economy);
				if (Bbh.CurrentPlayer.DoOwnGun(shotgun)) {
					var shotgunPlayerInfo = Bbh.CurrentPlayer.GetGunById(shotgun.UniqueId);
					shotgunPlayerInfo.CurrentSkin = "GunSkin_Shotgun_Economy_Championship";
				}
			}
			
			private void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m) {
				if (m.ScreenName == GetDefaultName<BbhCharacterPopupFsm>()) {
					var rifleSkin = GunSkinData.GetSkinById("GunSkin_Rifle_Economy_Championship");
					BbhReceiveWeaponScreenFsm.Create(GunModel.Rifle_Economy, rifleSkin);
					Bbh.ScreenBlockerFsm.EnableBlocker(true, false);
				}
				
				// The first receive-screen close opens the shotgun screen. The second records the
				// one-time event, saves, drops the blocker and returns to DecideState.
				if (m.ScreenName == GetDefaultName<BbhReceiveWeaponScreenFsm>()) {
					if (!bSeenRifle) {
						bSeenRifle = true;
						var shotgunSkin = GunSkinData.GetSkinById("GunSkin_Shotgun_Economy_Championship");
						BbhReceiveWeaponScreenFsm.Create(GunModel.Shotgun_Economy, shotgunSkin);
					}else if (!bSeenShotgun) {
						bSeenShotgun = true;
						Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.GivenChampionShipSkins);
						Bbh.Server.SaveGame();
						Bbh.ScreenBlockerFsm.EnableBlocker(false, false);
						SwapState(new DecideState());
					}
				}
			}
		}
		
		/// <summary>
		/// Shows the tournament recap: a welcome popup, then the tournament screen together with
		/// either a standings popup or a no-friends popup.
		/// </summary>
		private class TournamentRecapState : BaseState {
			
			private bool bSeenDialog_1;
			private bool bSeenDialog_3;
			
			protected override void EnterState() {
				
				// Set on entry so IdleState does not route here again; ExitState saves it.
				Bbh.CurrentPlayer.bHaveSeenTournamentRecap = true;
				
				string bold = "Ranger Sarah";
				string regular = "Welcome back to Big Buck Hunter!";
				string button1 = "THANKS";
				string button2 = string.Empty;
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, bold, regular, button1, button2);
				
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(closedHandler);

			}
			
			private void closedHandler(BbhFsmMessages.Gui.ScreenClosed m) {
				
				if (m.ScreenName == GetDefaultName<BbhCharacterPopupFsm>()) {

					// Only the first popup close opens the tournament screen and the follow-up
					// popup.
					if (!bSeenDialog_1) {
						bSeenDialog_1 = true;
						BbhTournamentScreenFsm.Create();
						int friendCount = LgFacebookManager.ILgFacebookManager.FacebookManager.CachedFriendList.Count;
						if (friendCount < 1) {
							BbhCharacterPopupFsm.Create(CharacterType.Ranger01, 
								"Ranger Sarah", "Oh no!\nYou do not have any friends yet!\nTry inviting some now!",
								"OK");							
						}else {							
							string bold = string.Empty;
							string regular = "Ranger Sarah";
							
							string dayLeftString = string.Empty;
							// Example: 4 days left gives "There are 4 days left." followed by "Try
							// to get the highest scores you can!". A value outside 1 to 7 leaves
							// the page list empty.
							if (Bbh.DaysLeftInTournament > 1) {
								dayLeftString = "There are [22FF22]"+Bbh.DaysLeftInTournament+"[-] days left.";
							}else {
								dayLeftString = "This is the [22FF22]LAST[-] day!";
							}
							
							string button1 = "OK";
							
							List<string> dataBits = new List<string>();

							string bottomString = "Here's your Tournament Standings.\n" + dayLeftString;
							
							switch (Bbh.DaysLeftInTournament) {
							case 7:
								dataBits.Add("All Tournaments have restarted!");
								dataBits.Add(bottomString);
								break;
							case 6:
							case 5:
							case 4:
							case 3:
								dataBits.Add(bottomString);							
								dataBits.Add("Try to get the highest scores you can!");							
								break;
							case 2:
								dataBits.Add(bottomString);							
								dataBits.Add("Get all your friends to participate!");							
								break;
							case 1:
								dataBits.Add(bottomString);							
								dataBits.Add("Try to beat your friends and get the top RANK!");							
								break;
							}
							
							BbhCharacterPopupFsm.Create(CharacterType.Ranger01, regular, dataBits.ToArray(), button1, string.Empty);
						}
					}
					
					if (bSeenDialog_3) {
						if (m.Cancelled) {
						}else {
							Bbh.Metrics.AddProperty("FromDailyRecap", true);
							Bbh.Metrics.TrackEvent("InviteFriend");
							BbhCustomInviteFsm.Create(true, false);
						}	
						
						SwapState(new DecideState());
					}
				}else if (m.ScreenName == GetDefaultName<BbhTournamentScreenFsm>()) {
					SwapState(new DecideState());		
				}

			}
			/// <summary>
			/// Persists the recap flag set on entry.
			/// </summary>
			protected override void ExitState() {
				Bbh.Server.SaveGame();
			}
		}
		
		/// <summary>
		/// Fades the menu out behind the board transition, waits for the fade to finish, then hands
		/// over to the chosen menu and destroys this screen.
		/// </summary>
		private class AnimatingOutState : BaseState {	//KEEP
			protected override void EnterState() {
				base.EnterState();
				Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true, false);
				DelayFrameUpdate(1.0f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			private void WaitOnAnimation() {
				// Polls the root's Animation every frame. When nothing is playing, it cleans up
				// the minigame notification and news feed and broadcasts OpenMenu with
				// _SelectedMenu. It clears the handler before Destroy so this block runs only
				// once.
				if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying) {
					if (Bbh.MinigameNotificationFsm != null) {
						Bbh.MinigameNotificationFsm.Destroy();
					}
					
					if (Bbh.NewsFeedHud != null) {
						Bbh.NewsFeedHud.CloseNewsFeed();
					}
					
					BroadcastMessage(BbhFsmMessages.MenuMode.OpenMenu.Create(parentFsm._SelectedMenu));
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}

	}
	
}
