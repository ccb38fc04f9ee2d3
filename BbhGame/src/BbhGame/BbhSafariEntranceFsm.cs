/*
 * Runs the safari event entrance screen as a state machine: InitState builds and fills the UI,
 * AnimateInState slides it in, and IdleState waits for Close or Start. Without a ticket, Start
 * leads to NeedTicketState, which branches to AskFriendState or BuyTicketState. A successful
 * purchase plays ShowRecieveTicketState before returning to IdleState. Every exit passes through
 * AnimatingOutState, which waits for the slide-out to finish and then calls Destroy. The states
 * share their widget references through the outer instance's fields, and Destroy reports the
 * result through `_bCancelled`.
 */
using UnityEngine;
using System;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using BelviMex;
using static BelviMex.LgFsmHelperStates;
using LitJson;


namespace BbhGame
{
	public class BbhSafariEntranceFsm : LgFsm
	{
		/// <summary>
		/// Created in InitState after the widgets are found; Destroy disposes of it only if it was
		/// created.
		/// </summary>
		SafariEntranceHelperFsm _HelperFsm = null;

		//main
		GameObject _MainPrefab = null;
		/// <summary>
		/// Widget references for the main window, filled by InitState from fixed asset UIDs and
		/// then used by every later state.
		/// </summary>
		GameObject _MainRoot = null;
		GameObject _Fade = null;
		GameObject _CloseButton = null;
		GameObject _StartButton = null;
		GameObject _RewardCover = null;
		UILabel _TitleLabel = null;
		UILabel _RewardLabel = null;
		UILabel _TimerLabel = null;
		GameObject _RangerRoot = null;

		//need_ticket
		GameObject _Need_Panel = null;
		/// <summary>
		/// Widget references for the "need ticket" window, also filled in InitState; it starts
		/// parked off screen and slides in only in NeedTicketState.
		/// </summary>
		GameObject _Need_Window = null;
		GameObject _Need_Fade = null;
		GameObject _Need_CloseButton = null;
		GameObject _Need_BuyButton = null;
		GameObject _Need_AskButton = null;
		GameObject _Need_TicketRoot = null;
		UILabel _Need_DescriptionLabel = null;

		/// <summary>
		/// Starts true, so every exit counts as cancelled unless IdleState.StartSafari clears it;
		/// Destroy sends the value in the ScreenClosed broadcast.
		/// </summary>
		bool _bCancelled = true;

		/// <summary>
		/// Private so instances only come from Create; construction goes straight into InitState,
		/// which loads and shows the screen.
		/// </summary>
		private BbhSafariEntranceFsm()
		{
			SwapState( new InitState() );
		}
		/// <summary>
		/// Keeps one instance in Bbh.SafariEntranceFsm; a repeat call returns the existing screen
		/// until Destroy clears the slot.
		/// </summary>
		public static BbhSafariEntranceFsm Create()
		{
			if( Bbh.SafariEntranceFsm == null )
				Bbh.SafariEntranceFsm = new BbhSafariEntranceFsm();
			return Bbh.SafariEntranceFsm;
		}

		/// <summary>
		/// Forwards to the helper; calls made before InitState creates the helper, or after it is
		/// gone, do nothing.
		/// </summary>
		public void UpdatePlayerIcon()
		{
			if( _HelperFsm != null )
				_HelperFsm.UpdatePlayerIcon();
		}

		/// <summary>
		/// Public and also called once by InitState; it does nothing until InitState has set
		/// `_TimerLabel`.
		/// </summary>
		public void SetTimer()
		{
			if( _TimerLabel != null )
			{
				string strTime = "event ends in ";
				// x holds hours and y holds minutes; both are truncated to int and made
				// non-negative with Abs before display.
				Vector2 currTime = Bbh.SafariProgressFsm.GetTimeLeft_HrsMins();

				int hours = Mathf.Abs((int)currTime.x);
				int mins = Mathf.Abs((int)currTime.y);

				// The hours part is left out when it is zero, e.g. (2, 15) gives "event ends in 2
				// hours 15 mins" and (0, 5) gives "event ends in 5 mins".
				if( hours > 0 )
					strTime += hours.ToString() + " hours ";

				strTime += mins.ToString() + " mins";

				_TimerLabel.text = strTime;

				// Once no safari event is current, the screen closes itself and the hunt map's
				// safari button is refreshed.
				if( Bbh.CurrentSafariEventInfo == null )
				{
					SwapState( new AnimatingOutState() );

					if( Bbh.HuntMapScreenFsm != null )
						Bbh.HuntMapScreenFsm.SetSafariButton();
				}
			}
		}

		// OVERRIDEN FUNCTIONS ///////////////////////////
		public override void Destroy()
		{
			// Teardown order: destroy the UI prefab, notify the asset manager, clear the singleton
			// slot so Create builds a fresh screen, release the helper, then announce the close.
			base.Destroy();

			UnityEngine.Object.Destroy( _MainPrefab );

			AssetManager.NotifyAssetsDeleted();
			Bbh.SafariEntranceFsm = null;

			if( _HelperFsm != null )
				_HelperFsm.DestroySafe();

			// Listeners such as the hunt flow learn here whether the player started a safari
			// (false) or left (true).
			BroadcastMessage( BbhFsmMessages.Gui.ScreenClosed.Create( LgObject.GetDefaultName<BbhSafariEntranceFsm>(), _bCancelled ) );
		}
		// END OVERRIDEN FUNCTIONS ///////////////////////


		//======================================================
		// State Base
		private class BaseState : LgNguiFsmState<BbhSafariEntranceFsm>
		{
			public BaseState() { }

			/// <summary>
			/// Shows exactly one of the start button's two children, the "HaveTicket" or the
			/// "BuyTicket" version, based on the player's ticket state; it runs at init and again
			/// after a bought ticket lands.
			/// </summary>
			protected void SetStartButton()
			{
				bool bHaveTicket = Bbh.CurrentPlayer.SafariProgress.HaveTicket();
				GameObject HaveTicket = parentFsm._StartButton.GameObjectFindChild( "HaveTicket" );
				GameObject BuyTicket = parentFsm._StartButton.GameObjectFindChild( "BuyTicket" );

				HaveTicket.SetActive( bHaveTicket );
				BuyTicket.SetActive( !bHaveTicket );
			}
		}
		//======================================================
		// InitState ==========================================
		private class InitState : BaseState
		{
			public InitState() {}

			/// <summary>
			/// Builds the whole screen in one pass and ends by scheduling the slide-in, so every
			/// widget field is set before any other state reads it.
			/// </summary>
			protected override void EnterState()
			{
				base.EnterState();

				//create prefab
				UnityEngine.Object prefab = AssetManager.LoadObjectFromAssetBundle( "GuiMainBundle", "SafariEntrance", typeof( GameObject ) );
				// The instance is parented under the UI screen root and given an identity local
				// transform so it lines up with the root.
				GameObject obj = AssetManager.InstantiatePrefab(prefab);
				obj.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localRotation = Quaternion.identity;
				obj.transform.localScale = Vector3.one;

				//basic
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1453929533);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1453929534);
				// Both windows are parked at y = -5000 and their fades set to alpha 0, so the
				// Slide_Bottom_In and Fade_In animations start from hidden.
				parentFsm._MainRoot.transform.localPosition = new Vector3(0,-5000,0);
				parentFsm._Fade = AssetManager.FindGameObjectByUID(1453929535);
				parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0.0f;
				parentFsm._CloseButton = AssetManager.FindGameObjectByUID(1453929537);
				parentFsm._StartButton = AssetManager.FindGameObjectByUID(1453929536);
				parentFsm._RewardCover = AssetManager.FindGameObjectByUID(1453929543);
				parentFsm._RewardCover.SetActive(false);
				parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(1453929538).GetComponent<UILabel>();
				parentFsm._RewardLabel = AssetManager.FindGameObjectByUID(1453929542).GetComponent<UILabel>();
				parentFsm._TimerLabel = AssetManager.FindGameObjectByUID(1453929541).GetComponent<UILabel>();
				parentFsm._RangerRoot = parentFsm._MainRoot.GameObjectFindChild("Rangers");


				// Fallbacks: area "Area_0002" is used when there is no event or it has no areaId,
				// and the header stays "SAFARI EVENT" if the area lookup returns null.
				string strHeader = "SAFARI EVENT";
				string strAreaId = "Area_0002";

				if( Bbh.CurrentSafariEventInfo != null &&
					!string.IsNullOrEmpty( Bbh.CurrentSafariEventInfo.areaId ))
				{
					strAreaId = Bbh.CurrentSafariEventInfo.areaId;
				}

				AreaData.AreaInfo info = AreaData.GetAreaInfo( strAreaId );
				if( info != null )
				{
					strHeader = info.Name + " SAFARI";
				}

				parentFsm._TitleLabel.text = strHeader.ToUpper();

				//need ticket
				parentFsm._Need_Panel = AssetManager.FindGameObjectByUID(1454701791);
				parentFsm._Need_Window = AssetManager.FindGameObjectByUID(1454701786);
				parentFsm._Need_Window.transform.localPosition = new Vector3(0,-5000,0);
				parentFsm._Need_Fade = AssetManager.FindGameObjectByUID(1454701785);
				parentFsm._Need_Fade.GetComponent<AnimatedAlpha>().alpha = 0.0f;
				parentFsm._Need_CloseButton = AssetManager.FindGameObjectByUID(1454701790);
				parentFsm._Need_BuyButton = AssetManager.FindGameObjectByUID(1454701789);
				// The buy button and the description both show the ticket cost formatted with
				// commas, e.g. 1500 becomes "1,500".
				parentFsm._Need_BuyButton.GameObjectFindChild("Label").GetComponent<UILabel>().text = Bbh.CurrentPlayer.SafariProgress.TicketCost.NumberToStringWithCommas();
				parentFsm._Need_AskButton = AssetManager.FindGameObjectByUID(1454104460);
				parentFsm._Need_TicketRoot = AssetManager.FindGameObjectByUID(1454701788);
				parentFsm._Need_DescriptionLabel = AssetManager.FindGameObjectByUID(1454701787).GetComponent<UILabel>();
				parentFsm._Need_DescriptionLabel.text = "Ask your friends for FREE tickets or buy one for [FFFF66]" + Bbh.CurrentPlayer.SafariProgress.TicketCost.NumberToStringWithCommas() + " JUGS[-]!";

				// Moves the need-ticket panel and its children onto the GUI_Engine layer.
				int needWindowLayer = LayerMask.NameToLayer("GUI_Engine");
				NGUITools.SetLayer( parentFsm._Need_Panel, needWindowLayer );


				// The helper gets the parent instance and must exist before SetTimer and any
				// UpdatePlayerIcon call.
				parentFsm._HelperFsm = new SafariEntranceHelperFsm( parentFsm );
				parentFsm.SetTimer();

				SetStartButton();
				SetSpecialReward();
				
				// The intro counts as seen as soon as the screen is built, before the slide-in
				// plays.
				Bbh.CurrentPlayer.SafariProgress.bHaveSeenIntroduction = true;

				//intro animation
				SwapState( new DelaySwapState( new AnimateInState(), 0.01f ) );
			}		
		
			/// <summary>
			/// A reward already collected shows the cover first; ParseReward may also show it for
			/// an owned item, and it sets the cover's text.
			/// </summary>
			void SetSpecialReward()
			{
				//set the cover
				if( Bbh.CurrentPlayer.SafariProgress.bGotSpecialReward )
					parentFsm._RewardCover.SetActive( true );


				//set reward in the reward spot
				ParseReward();
			}

			/// <summary>
			/// Turns the reward code in Bbh.SafariSpecialReward into label text by prefix: "Jug_"
			/// and "Cash_" take an integer amount, e.g. "Cash_500" shows "500 CASH". "Skin_",
			/// "Gun_" and "Icon_" take an id that is looked up in the item data. A missing code, an
			/// unparsable amount or a failed lookup leaves "no special reward".
			/// </summary>
			void ParseReward()
			{
				string rewardDisplayString = "no special reward";
				string str = string.Empty;
				string strEnd = string.Empty;
				int cash = 0;
				int jugs = 0;
				bool bOwn = false;
				GunSkinData.GunSkinInfo tempSkinInfo = null;
				GunData.GunInfo tempGunInfo = null;
				IconData.IconInfo tempIconInfo = null;



				str = Bbh.SafariSpecialReward;
				string GotLabel = "Claimed";

				if( !string.IsNullOrEmpty( str ) )
				{
					if( str.StartsWith("Jug_") )
					{
						// The substring index equals the prefix length, 4 for "Jug_" and 5 for
						// "Cash_", so only the number is parsed.
						strEnd = str.Substring(4);

						if( int.TryParse( strEnd, out jugs ) )
						{
							rewardDisplayString = jugs.NumberToStringWithCommas() + " JUGS";
						}
					}
					else if( str.StartsWith("Cash_") )
					{
						strEnd = str.Substring(5);

						if( int.TryParse( strEnd, out cash ) )
						{
							rewardDisplayString = cash.NumberToStringWithCommas() + " CASH";
						}
					}
					else if( str.StartsWith("Skin_") )
					{
						strEnd = str.Substring(5);
						// The skin name only shows if the gun model it belongs to can also be
						// found; ownership is still checked when that lookup fails.
						if( !string.IsNullOrEmpty( strEnd ) )
						{
							tempSkinInfo = GunSkinData.GetSkinById( strEnd );
						}
						if( tempSkinInfo != null )
						{
							bOwn = Bbh.CurrentPlayer.DoOwnSkin( tempSkinInfo );

							GunData.GunInfo gunInfo = GunData.GetGunByModel( tempSkinInfo.GunModel );

							if( gunInfo != null )
							{
								rewardDisplayString = gunInfo.DisplayName + " " + tempSkinInfo.DisplayName;
							}

						}
					}
					else if( str.StartsWith("Gun_") )
					{
						strEnd = str.Substring(4);
						if( !string.IsNullOrEmpty( strEnd ) )
						{
							tempGunInfo = GunData.GetGunById( strEnd );
						}
						if( tempGunInfo != null )
						{
							bOwn = Bbh.CurrentPlayer.DoOwnGun( tempGunInfo );
							rewardDisplayString = tempGunInfo.DisplayName;
						}
					}
					else if( str.StartsWith("Icon_") )
					{
						strEnd = str.Substring(5);
						if( !string.IsNullOrEmpty( strEnd ) )
						{
							tempIconInfo = IconData.GetIconById( strEnd );
						}
						if( tempIconInfo != null )
						{
							bOwn = Bbh.CurrentPlayer.DoOwnIcon( tempIconInfo );
							rewardDisplayString = tempIconInfo.DisplayName;
						}
					}
					else
					{
						// Unknown prefixes assert in debug and keep the default text.
						LgBaseClass.DebugAssert( false, "Code Not supported: " + str );
					}
				}

				parentFsm._RewardLabel.text = rewardDisplayString;

				// Only the skin, gun and icon branches can set bOwn, so currency rewards never
				// show the cover through this check.
				if( bOwn )
				{
					parentFsm._RewardCover.SetActive(true);
				}

				// An owned item reads "already own" only while the special reward has not been
				// collected; otherwise the cover keeps "Claimed".
				if( !Bbh.CurrentPlayer.SafariProgress.bGotSpecialReward && bOwn )
				{
					GotLabel = "already own";
				}

				// The cover may have been turned on earlier by SetSpecialReward, so its label is
				// set whenever it is visible for either reason.
				if( parentFsm._RewardCover.activeSelf )
				{
					UILabel lbl = parentFsm._RewardCover.GameObjectFindChild("GotLabel").GetComponent<UILabel>();
					lbl.text = GotLabel;
				}
			}
		}
		//==================================================
		// AnimateInState ==========================================
		private class AnimateInState : BaseState
		{
			public AnimateInState() {}

			protected override void EnterState()
			{
				// Fade and main window animate together; the 0.5 s delay below lets them play
				// before any button can be clicked.
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);

				SwapState( new DelaySwapState( new IdleState(), 0.5f ) );
			}
		}

		private class IdleState : BaseState
		{
			public IdleState() {}

			protected override void EnterState()
			{
				// Click handlers are wired on entering this state, so the buttons react only after
				// the slide-in delay and each time the state returns from another one.
				SetClickHandler( parentFsm._CloseButton, ClickedButton_Close );
				SetClickHandler( parentFsm._StartButton, ClickedButton_Start );

			}
			void ClickedButton_Close( GameObject go )
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation( go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out );
				SwapState( new AnimatingOutState() );
			}

			/// <summary>
			/// With a ticket, the safari starts at once; without one, the need-ticket window opens
			/// and the main screen stays where it is.
			/// </summary>
			void ClickedButton_Start( GameObject go )
			{
				Bbh.SoundPlayer.ButtonClick();

				AnimationManager.PlayAnimation( go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out );

				//check to see it they have a ticket
				if( Bbh.CurrentPlayer.SafariProgress.HaveTicket() )
				{
					//disable the normal hud
					AssetManager.FindGameObjectByUID(1454616683).SetActive(false);
					// Turns off one fixed-UID object and turns on another, done just before the
					// safari starts.
					AssetManager.FindGameObjectByUID(1454616684).SetActive(true);

					StartSafari();

					//update the ticket on the menu hud?
					Bbh.MenuHudFsm.SetSafariTicket();
				}
				else//she don't have a ticket!
				{
					//go start the other state
					SwapState( new NeedTicketState() );
				}
			}

			/// <summary>
			/// Clearing `_bCancelled` makes Destroy report the screen as not cancelled. The
			/// StartSafari broadcast goes out right away, and the close waits 0.5 s so the button
			/// flash can finish.
			/// </summary>
			void StartSafari()
			{
				parentFsm._bCancelled = false;
				Bbh.CurrentPlayer.SafariProgress.StartSafari();
				BroadcastMessage( BbhFsmMessages.MenuMode.StartSafari.Create() );
				SwapState( new DelaySwapState( new AnimatingOutState(), 0.5f ) );
			}
		}

		private class NeedTicketState : BaseState
		{
			public NeedTicketState() {}

			protected override void EnterState()
			{
				SetClickHandler( parentFsm._Need_CloseButton, ClickedButton_Close );
				SetClickHandler( parentFsm._Need_AskButton, ClickedButton_Ask );
				SetClickHandler( parentFsm._Need_BuyButton, ClickedButton_Buy );

				//animate window in
				if( parentFsm._Need_Window.transform.localPosition.y != 0 )
				{
					// The slide-in plays only when the window is away from y = 0. A return from
					// BuyTicketState while the window is already showing does not replay it.
					AnimationManager.PlayAnimation(parentFsm._Need_Fade, BbhGuiAnimBank.Animations.Fade_In);
					AnimationManager.PlayAnimation(parentFsm._Need_Window, BbhGuiAnimBank.Animations.Slide_Bottom_In);
				}
			}

			/// <summary>
			/// Close and Ask slide the window out before moving on; Buy leaves it showing while the
			/// purchase is handled.
			/// </summary>
			void ClickedButton_Close( GameObject go )
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation( go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out );
				CloseThisNeedWindow();
				SwapState( new IdleState() );
			}
			void ClickedButton_Ask( GameObject go )
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation( go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out );
				CloseThisNeedWindow();
				SwapState( new AskFriendState() );
			}
			void ClickedButton_Buy( GameObject go )
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation( go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out );
				SwapState( new BuyTicketState() );
			}

			/// <summary>
			/// Plays the fade and slide-out animations for the need-ticket window.
			/// </summary>
			void CloseThisNeedWindow()
			{
				AnimationManager.PlayAnimation( parentFsm._Need_Fade, BbhGuiAnimBank.Animations.Fade_Out );
				AnimationManager.PlayAnimation( parentFsm._Need_Window, BbhGuiAnimBank.Animations.Slide_Bottom_Out );
			}

		}
		private class AskFriendState : BaseState
		{
			public AskFriendState() {}

			protected override void EnterState()
			{
				// The rangers are hidden while the invite screen or login popup is up and shown
				// again when that screen reports closing.
				parentFsm._RangerRoot.SetActive( false );

				if( Bbh.bFacebookEnabled )
				{
					BbhCustomInviteFsm.Create( false, false );
				}
				else
				{
					//create them popup
					string strTitle = "Requires Facebook Login";
					string strMessage = "Please login with Facebook to use this.";
					string strLeftButton = "LOGIN";
					string strRightButton = "LATER";

					BbhCharacterPopupFsm.Create( CharacterType.Ranger01, strTitle, strMessage, strLeftButton, strRightButton, 0.25f );
				}

				// The handler is added after the invite screen or popup is created; it picks out
				// that screen's ScreenClosed by name.
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>( Handler );
			}

			/// <summary>
			/// Only the screen opened in EnterState is matched, chosen again from the current
			/// bFacebookEnabled value. Closing the invite screen returns to IdleState. Closing the
			/// popup returns to IdleState when cancelled and calls FacebookLoginReloadCore
			/// otherwise.
			/// </summary>
			void Handler( BbhFsmMessages.Gui.ScreenClosed m )
			{
				if( Bbh.bFacebookEnabled )
				{
					if( m.ScreenName == LgObject.GetDefaultName<BbhCustomInviteFsm>() )
					{
						SwapState( new IdleState() );
						parentFsm._RangerRoot.SetActive( true );
					}
				}
				else
				{
					if( m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>() )
					{
						if( m.Cancelled )
						{
							SwapState( new IdleState() );
						}
						else
						{
							Bbh.FacebookLoginReloadCore();
						}

						parentFsm._RangerRoot.SetActive( true );
					}
				}


			}
		}

		private class ShowRecieveTicketState : BaseState
		{
			/// <summary>
			/// Flight state for the bought ticket, which moves from the need-ticket window to a
			/// fixed-UID target and shrinks on the way.
			/// </summary>
			Vector3 startPos;
			Vector3 targetPos;
			Vector3 currentPos;
			float percentage;
			float totalDis;

			/// <summary>
			/// Growth factors that raise the fraction of the remaining gap covered each frame, so
			/// the ticket speeds up as it flies.
			/// </summary>
			float xAttenuation = 0.001f;
			float yAttenuation = 0.001f;

			public ShowRecieveTicketState() {}

			protected override void EnterState()
			{
				//reparent her
				parentFsm._Need_TicketRoot.transform.parent = parentFsm._Need_Panel.transform;
				// The window is slid out while the ticket, now parented to the panel, flies clear
				// of it.
				CloseThisNeedWindow();

				// World positions are used because the ticket and its target sit under different
				// parents.
				startPos = parentFsm._Need_TicketRoot.transform.position;
				targetPos = AssetManager.FindGameObjectByUID(1454616683).transform.position;
				currentPos = startPos;

				// Stored once, so progress below is measured against the starting gap.
				totalDis = Vector3.Distance (startPos, targetPos);
			}
			protected override void FrameUpdate()
			{
				MoveTicket();
			}

			void MoveTicket()
			{
				// Each frame moves the ticket by a growing fraction of the vector still left to
				// its target; z is dropped from the step.
				currentPos = parentFsm._Need_TicketRoot.transform.position;

				xAttenuation += (Time.deltaTime * 0.035f);
				xAttenuation *= (1.0f + (Time.deltaTime * 5.0f));

				yAttenuation += (Time.deltaTime * 0.025f);
				yAttenuation *= (1.0f + (Time.deltaTime + 3.0f));



				float vecx = ((targetPos - currentPos) * xAttenuation).x;
				float vecy = ((targetPos - currentPos) * xAttenuation).y;
				parentFsm._Need_TicketRoot.transform.position = new Vector3( vecx, vecy, 0 ) + currentPos;


				float currentDis = Vector3.Distance(currentPos,targetPos);
				// Progress is taken from the position read before this frame's move, clamped to
				// 0..1; e.g. totalDis 10 and currentDis 4 give 0.6.
				percentage = 1.0f - Mathf.Clamp( (currentDis / totalDis), 0, 1 );

				// Scale runs from 2 at the start down toward 1 on arrival; at 0.6 progress it is
				// 1.4.
				float scale = 2.0f - percentage;
				parentFsm._Need_TicketRoot.transform.localScale = new Vector3( scale, scale, scale );


				// Over 99 % of the way counts as arrival: the start button and hud show the new
				// ticket, the flying copy is hidden, and the target plays a bounce.
				if( percentage > .99f )
				{
					//check to see if she has a ticket, this will reset the world BUY Ticket to a ticket
					SetStartButton();

					//set it on the hud too
					if( Bbh.MenuHudFsm != null )
					{
						Bbh.MenuHudFsm.SetSafariTicket();
					}
					

					//deactivate
					parentFsm._Need_TicketRoot.SetActive(false);

					//animate the target ticket
					GameObject target = parentFsm._StartButton.GameObjectFindChild("TicketRoot");
					AnimationManager.PlayAnimation( target, BbhGuiAnimBank.Animations.ScoreLabelBounce );
					AnimationManager.PlayAnimation( parentFsm._StartButton.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out_SuperSlow );

					SwapState( new IdleState() );
				}

			}
			void CloseThisNeedWindow()
			{
				AnimationManager.PlayAnimation( parentFsm._Need_Fade, BbhGuiAnimBank.Animations.Fade_Out );
				AnimationManager.PlayAnimation( parentFsm._Need_Window, BbhGuiAnimBank.Animations.Slide_Bottom_Out );
			}
		}

		private class BuyTicketState : BaseState
		{
			/// <summary>
			/// Only Jugs is set in EnterState, so the Cash branches below are never taken as
			/// written.
			/// </summary>
			int cost;
			CurrencyType type;
			public BuyTicketState() {}

			protected override void EnterState()
			{
				//listen for a modification
				AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>( PurchaseTicketResponse );
				// Both handlers are registered before any spend request goes out, so the server
				// reply arrives at a listening state.
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>( Handler );

				cost = Bbh.CurrentPlayer.SafariProgress.TicketCost;
				type = CurrencyType.Jugs;


				//send packets to spend, if we can
				if( Bbh.Server.Jugs >= Bbh.CurrentPlayer.SafariProgress.TicketCost )
				{
					// Enough Jugs: the spend request is sent with this instance's id and a spinner
					// shows until PurchaseTicketResponse runs.
					Bbh.Metrics.TrackEvent( "Safari_TicketPurchased" );

					Bbh.ShowTransactionSpinner(true);

					//only handling this currently
					if( type == CurrencyType.Jugs )
					{
						Bbh.Server.SpendJugs( parentFsm.InstanceId, cost, IBbhNodeServerManager.CurrencyGainReason.HuntReward, "Safari Ticket", true );
					}
					else if( type == CurrencyType.Cash )
					{
						Bbh.Server.SpendCash( parentFsm.InstanceId, cost, IBbhNodeServerManager.CurrencyGainReason.HuntReward, "Safari Ticket", true );
					}
				}
				else//we cant afford it
				{
					// Not enough: the shortfall is shown and the store opens on the matching tab.
					// For example, cost 50 with 30 Jugs gives "You need 20 more Jugs".
					int neededCollect = 0;
					BbhStoreScreenFsm.StoreTab store = BbhStoreScreenFsm.StoreTab.None;
					if( type == CurrencyType.Jugs )
					{
						neededCollect = cost - Bbh.Server.Jugs;
						store = BbhStoreScreenFsm.StoreTab.HardCurrency;
					}
					else if( type == CurrencyType.Cash )
					{
						neededCollect = cost - Bbh.Server.Cash;
						store = BbhStoreScreenFsm.StoreTab.SoftCurrency;
					}

					string strTitle = "Can't Afford";
					string strMessage = "You need [FFFF66]"+ neededCollect.NumberToStringWithCommas() + " more " + type.ToString() + "[-]";
					string strRight = "OK";


					BbhDialogPromptFsm.Create( strTitle, strMessage, strRight, string.Empty, true, true );

					BbhStoreScreenFsm.Create( BbhStoreScreenFsm.RefLocation.SafariEntrance, store );

					// Goes back to the need-ticket window right away; the window is still at y =
					// 0, so its slide-in does not replay.
					SwapState( new NeedTicketState() );
				}
			}
			/// <summary>
			/// A closed dialog prompt sends the flow to IdleState, and a closed character popup,
			/// such as the failure popup below, returns to NeedTicketState.
			/// </summary>
			void Handler( BbhFsmMessages.Gui.ScreenClosed m )
			{
				if( m.ScreenName == LgObject.GetDefaultName<BbhDialogPromptFsm>() )
				{
					SwapState( new IdleState() );
				}
				else if( m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>() )
				{
					SwapState( new NeedTicketState() );
				}
			}
			void PurchaseTicketResponse( BbhFsmMessages.Server.CurrencyModifyResponse m )
			{
				// The reply handler removes itself first, so one request is handled once, and the
				// spinner is hidden whether or not the spend worked.
				RemoveMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>();
				Bbh.ShowTransactionSpinner(false);

				if( !m.Error )
				{
					// On success the ticket is given, the purchase is recorded in metadata and the
					// game is saved before the flight animation starts.
					Bbh.CurrentPlayer.SafariProgress.SetTicket( string.Empty );

					Bbh.SafariProgressFsm.SetMeta_TicketsPurchased();

					//save game state
					Bbh.Server.SaveGame();

					SwapState( new ShowRecieveTicketState() );
				}
				else//you failed to purchase
				{
					string strTitle = "FAILURE!";
					string strMessage = "You failed to purchased a ticket!";
					string strRightButton = "OK";

					// The failure popup stays in this state; its ScreenClosed is caught by Handler
					// above.
					BbhCharacterPopupFsm.Create( CharacterType.Ranger01, strTitle, strMessage, strRightButton, string.Empty, 0.250f );
				}
			}
		}

		// animating out unloads the scene
		private class AnimatingOutState : BaseState
		{
			public AnimatingOutState() {}

			protected override void EnterState()
			{
				// If a safari game is now in progress, the board transition is shown while this
				// screen closes.
				if( Bbh.CurrentPlayer.SafariProgress.IsSafariGameInProgress() )
				{
					Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);
				}

				// Fade and main window slide out together, and completion is detected by polling
				// their Animation components.
				AnimationManager.PlayAnimation( parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out );
				AnimationManager.PlayAnimation( parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out );

				// The short delay gives the animations a moment to start, so the first poll does
				// not see them as already stopped.
				DelayFrameUpdate( 0.01f );

				SetFrameUpdateHandler( WaitOnAnimation );
			}
			/// <summary>
			/// Runs each frame until both animations have stopped, then tears the screen down.
			/// </summary>
			private void WaitOnAnimation()
			{
				if( !parentFsm._MainRoot.GetComponent<Animation>().isPlaying &&
					!parentFsm._Fade.GetComponent<Animation>().isPlaying )
				{
	
					//This is us
					SetFrameUpdateHandler( null );
					// The frame handler is cleared first so the poll cannot run again after
					// Destroy.
					parentFsm.Destroy();
				}
			}
		}
	}
}
