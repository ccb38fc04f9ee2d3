/*
 * Drives the safari event map screen as a state machine. InitState loads the map GUI, binds its
 * objects and builds one node per safari hunt, then hands off to an intro popup on a fresh event
 * or to revealing the node that was just completed. From there the ATV marker drives to the next
 * node, and a preview or minigame popup launches that activity before the screen animates out and
 * destroys itself. When every hunt is done, the tallied total awards bullets, metrics and the
 * leaderboard are updated, and a reward grid or a no-bullets popup leads back to the lodge. All
 * states share the parent FSM's fields (GameNodeList, _JustPlayedNode, _NextNode) and the player's
 * SafariProgress, whose CurrentHuntIndex decides which nodes count as completed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using BelviMex;
using BelviMex.CoreClasses;


namespace BbhGame
{
	public class BbhSafariMapFsm : LgFsm
	{
//===============================================================================
// GAME DATA ICLASSES
//===============================================================================
		class GameNode
		{
			/// <summary>
			/// The button root for one hunt on the map. The other GameObjects are its named
			/// children, found in SetNodes.
			/// </summary>
			public GameObject ButtonGo;
			public GameObject SelectGo;
			public GameObject CompletedGo;
			public GameObject EffectsGo;
			/// <summary>
			/// Stays 0 unless the hunt index is below CurrentHuntIndex and the score list has an
			/// entry for it.
			/// </summary>
			public int Score;
			public UILabel ScoreLabel;
			
			/// <summary>
			/// Looked up from Bbh.SafariHuntIds at the same index as the node, so PreviewGameState
			/// knows which activity to start.
			/// </summary>
			public HuntData.HuntInfo hInfo;
		}		
	
//===============================================================================
// FSM STATE CLASSES
//===============================================================================	
		class BaseState : LgNguiFsmState<BbhSafariMapFsm>
		{
			/// <summary>
			/// Builds one GameNode per safari hunt id and appends it to GameNodeList, so list index
			/// equals hunt index. It must run after the _Button_Game fields are assigned, and it
			/// only appends, so a second call would duplicate the nodes. Example: with
			/// CurrentHuntIndex 2 and scores [1200, 3400], nodes 0 and 1 show "1,200" and "3,400"
			/// as completed, node 2 becomes _NextNode, and nodes 3 to 5 show nothing. If the index
			/// has passed the last hunt, _NextNode is left unset.
			/// </summary>
			protected void SetNodes()
			{
				// Get the scores list 0 represent no score
				List<int> scoreList = Bbh.CurrentPlayer.SafariProgress.GetScores();
				
				for (int i=0;i<Bbh.SafariHuntIds.Length;i++)
				{
					GameNode gn = new GameNode();
					
					// Only six buttons exist, so a seventh hunt id reaches the default branch with
					// ButtonGo still null.
					switch (i)
					{
					case 0:
						gn.ButtonGo = parentFsm._Button_Game1;
						break;
					case 1:
						gn.ButtonGo = parentFsm._Button_Game2;
						break;
					case 2:
						gn.ButtonGo = parentFsm._Button_Game3;
						break;
					case 3:
						gn.ButtonGo = parentFsm._Button_Game4;
						break;
					case 4:
						gn.ButtonGo = parentFsm._Button_Game5;
						break;
					case 5:
						gn.ButtonGo = parentFsm._Button_Game6;
						break;
					default:
						LgBaseClass.DebugAssert(false, "Add support for this safari index: " + i, 2);
						break;
					}
					
					gn.SelectGo = LgBaseClass.GameObjectFindChild(gn.ButtonGo, "Selectable");
					gn.CompletedGo = LgBaseClass.GameObjectFindChild(gn.ButtonGo, "Completed");
					gn.EffectsGo = LgBaseClass.GameObjectFindChild(gn.ButtonGo, "Effects");
					// Effects start hidden and are only switched on for the just-played node in
					// ShowCompletedNodeState.
					gn.EffectsGo.SetActive(false);
					gn.ScoreLabel = LgBaseClass.GameObjectFindChild(gn.CompletedGo,"ScoreLabel").GetComponent<UILabel>();
					gn.Score = 0;
					
					// Scores are read only for hunts before the current index. This keeps the -1
					// that PreviewGameState writes at the current index off the map.
					if (i < Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex &&
						scoreList.Count > i)
					{
						gn.Score = scoreList[i];
					}
					
					
					gn.ScoreLabel.text = LgString.NumberToStringWithCommas(gn.Score);
					
					bool isCompleted = false;
					bool isSelected = false;
					if (i < Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex )
					{
						isCompleted = true;
					}
					else if (i == Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex )
					{
						// The current node's highlight is zeroed in alpha so the intro, idle or
						// move states can fade or set it in later.
						parentFsm._NextNode = gn;
						parentFsm._NextNode.SelectGo.GetComponent<AnimatedAlpha>().alpha = 0f;
					}
					
					gn.CompletedGo.SetActive(isCompleted);
					// isSelected is never set to true, so every node's highlight starts inactive
					// here. The states that follow switch on the one they need.
					gn.SelectGo.SetActive(isSelected);
					
					gn.ScoreLabel.gameObject.SetActive(isCompleted);
					gn.hInfo = HuntData.GetHuntById( Bbh.SafariHuntIds[i] );
					
					parentFsm.GameNodeList.Add( gn );
				}
			}
		}
		
		//-------------------------------------------------------------------------------
		class InitState : BaseState
		{
			protected override void EnterState()
			{
				// Children ("Selectable", "Completed", "Effects", "ScoreLabel") are looked up
				// under these buttons, so the prefab must be in the scene before SetNodes runs.
				base.EnterState();
				
				// LOAD THE GUI =====================================================
				UnityEngine.Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "SafariMap", typeof(GameObject));
				GameObject guiGo = AssetManager.InstantiatePrefab(prefab);
				// Parenting to the UI root and then resetting the local transform places the
				// loaded map exactly on that root.
				guiGo.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				guiGo.transform.localPosition = Vector3.zero;
				guiGo.transform.localRotation = Quaternion.identity;
				guiGo.transform.localScale = Vector3.one;

				parentFsm._MainPrefab  = AssetManager.FindGameObjectByUID(1453318963);
				parentFsm._MainRoot  = AssetManager.FindGameObjectByUID(1453318964);
				parentFsm._ScoreRoot  = AssetManager.FindGameObjectByUID(1453318974);
				// The score panel stays hidden until ShowCompletedNodeState or
				// ShowBulletsEarnedState shows it.
				parentFsm._ScoreRoot.SetActive(false);
				
				parentFsm._Atv       = AssetManager.FindGameObjectByUID(1453318965);
				// The ATV marker starts invisible; MoveToNodeState fades it in when it starts
				// driving.
				parentFsm._Atv.GetComponent<AnimatedAlpha>().alpha = 0f;
				parentFsm._Button_Game1    = AssetManager.FindGameObjectByUID(1453318968);
				parentFsm._Button_Game2    = AssetManager.FindGameObjectByUID(1453318969);
				parentFsm._Button_Game3    = AssetManager.FindGameObjectByUID(1453318970);
				parentFsm._Button_Game4    = AssetManager.FindGameObjectByUID(1453318971);
				parentFsm._Button_Game5    = AssetManager.FindGameObjectByUID(1453318972);
				parentFsm._Button_Game6    = AssetManager.FindGameObjectByUID(1453318973);
				parentFsm._Bullets_Panel    = AssetManager.FindGameObjectByUID(1454011664);
				
				parentFsm._BulletTemplate = AssetManager.FindGameObjectByUID(1454011665);
				// Bullet objects shown in ShowBulletsEarnedState are taken from this pool, which
				// clones _BulletTemplate.
				parentFsm._BulletPool = new LgGameObjectPool("BulletPool",parentFsm._BulletTemplate ,false,10, 100);
				parentFsm._BulletReqLabel = AssetManager.FindGameObjectByUID(1454011663).GetComponent<UILabel>();
				parentFsm._BulletReqLabel.gameObject.SetActive(false);
				SetNodes();
				
				// Created after SetNodes. The states call it to tally the total score and to read
				// the running tally.
				parentFsm._HelperFsm = new SafariMapHelperFsm(parentFsm);
				
				
				// Set the currentHunt node
				int currentHunt = Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex;
				// Picks the node before the current hunt, clamped into range. CurrentHuntIndex 0
				// gives node 0, 3 gives node 2, and 6 with six hunts gives node 5.
				parentFsm._JustPlayedNode = parentFsm.GameNodeList[ Mathf.Clamp(currentHunt-1,0,Bbh.SafariHuntIds.Length-1)];
				// The just-played node's completed visuals are hidden and its highlight shown, so
				// ShowCompletedNodeState can reveal them with an animation.
				parentFsm._JustPlayedNode.CompletedGo.SetActive(false);
				parentFsm._JustPlayedNode.ScoreLabel.gameObject.SetActive(false);
				parentFsm._JustPlayedNode.SelectGo.SetActive(true);
				
				
				// Show the transition out
				Bbh.BoardTransition.ShowBoardTransition(false, string.Empty);
				// Menu HUD clicks stay off through the scripted states and are turned on by
				// IdleState and FinishedSafariState.
				Bbh.bAllowMenuHudClicks = false;
				
				// Actually starting a new event
				if (currentHunt == 0)
				{
					// An index of 0 means no hunt has been played yet, so the welcome popup runs
					// instead of a completed-node reveal.
					SwapState(new IntroState());
				}
				else
				{
					SwapState(new ShowCompletedNodeState());
				}
			}
		}	
		
		//-------------------------------------------------------------------------------
		class IntroState : BaseState
		{
			protected override void EnterState()
			{
				string popupHeader =  "Ranger Sarah";
				
				
				// The park name comes from the area of the current safari event and is put into
				// the first welcome line.
				string curSafariParkId = AreaData.GetAreaInfo( Bbh.CurrentSafariEventInfo.areaId ).Name;
				List<string> popupMessages = new List<string>();
				
				popupMessages.Add("Welcome to the " + curSafariParkId + " SAFARI event!");
				popupMessages.Add("Try to score the highest you can in all the hunts!");
				
				string button1Text = "OK";
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, popupHeader, popupMessages.ToArray(), button1Text, string.Empty, 0.25f);
				
				// The popup reports its closing through a broadcast ScreenClosed message. The
				// handler filters by screen name because other screens send the same message.
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(Handler);
				
			}
			
			void Handler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
				{
					// The next node's highlight fades in from zero before the preview opens half a
					// second later.
					if (parentFsm._NextNode != null)
					{
						parentFsm._NextNode.SelectGo.SetActive(true);
						parentFsm._NextNode.SelectGo.GetComponent<AnimatedAlpha>().alpha = 0f;
						AnimationManager.PlayAnimation(parentFsm._NextNode.SelectGo,BbhGuiAnimBank.Animations.Fade_In_Slow,false,false);
					}
					SwapState( new LgFsmHelperStates.DelaySwapState(new PreviewGameState(),0.5f) );
				}
			}
		}
		
		//-------------------------------------------------------------------------------
		class IdleState : BaseState
		{
			protected override void EnterState()
			{
				// Clicks are re-enabled only while idle, and ExitState turns them off again
				// whatever state comes next.
				Bbh.bAllowMenuHudClicks = true;
				
				if (parentFsm._NextNode != null)
				{
					parentFsm._NextNode.SelectGo.SetActive(true);
					// Alpha is set straight to 1 here rather than faded, because this state can be
					// re-entered from a cancelled preview or forfeit.
					parentFsm._NextNode.SelectGo.GetComponent<AnimatedAlpha>().alpha = 1f;
					
	                SetClickHandler(parentFsm._NextNode.ButtonGo,ClickedButton_NextNode);
				}
				
				// The HUD back button leads to the forfeit confirmation instead of leaving the
				// screen directly.
				AddMessageHandler<BbhFsmMessages.MenuHud.Button_Back>(QuitHandler);
			}
			
			void QuitHandler(BbhFsmMessages.MenuHud.Button_Back m)
			{
				SwapState( new ForfeitState() );
			}
			
			protected override void FrameUpdate ()
			{
				// Dev-only shortcut: resets the index to 0, writes random scores for seven hunt
				// slots and moves the index to 7. It then tallies the total and jumps straight to
				// the bullet award.
				if (Bbh.bIsDevUser && Input.GetKeyDown(KeyCode.P))
				{
					Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex = 0;
					for (int i=0;i<7;i++)
					{
						Bbh.CurrentPlayer.SafariProgress.SetGameScore(LgRandom.RandomInt(2000,5000),Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex);
						Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex++;
					}
					
					
					parentFsm._HelperFsm.TallyTotalScore();
					SwapState( new ShowBulletsEarnedState() );
				}
			}
			
			private void ClickedButton_NextNode(GameObject go)
			{
				SwapState( new PreviewGameState() );
			}
			
			protected override void ExitState ()
			{
				Bbh.bAllowMenuHudClicks = false;
			}
		}
		
		//-------------------------------------------------------------------------------
		class ForfeitState : BaseState
		{
			protected override void EnterState()
			{

				string popupHeader =  "FORFEIT SAFARI";
				
				// The [FF0000] prefix colours the warning line in the label markup.
				string popupMessage = "Are you sure you want to forfeit this safari?\n\n[FF0000]You will need a new TICKET to enter again!";

				string button1Text = "STAY";
				string button2Text = "GIVE UP";
				BbhCharacterPopupFsm.Create(CharacterType.Ranger01, popupHeader, popupMessage, button1Text, button2Text, 0.25f);
				
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(Handler);
			}
			
			void Handler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
				{
					// A close flagged Cancelled forfeits the safari. Any other close returns to
					// IdleState and re-enables clicks.
					if (m.Cancelled)
					{
						// The safari progress is cleared and the forfeit recorded before saving,
						// so the saved game no longer holds a safari in progress.
						Bbh.CurrentPlayer.SafariProgress.ClearLast();
						Bbh.SafariProgressFsm.SetMeta_Forfeits();
						
						Bbh.Server.SaveGame();
						
						BroadcastMessage( BbhFsmMessages.MenuMode.OpenMenu.Create(BbhMenuModeFsm.MenuMode.LodgeScreen) );
						Bbh.BoardTransition.SetForHunt(false);
						Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);
						// The board transition is started first, and AnimatingOutState then waits
						// for it before destroying this FSM.
						SwapState( new AnimatingOutState() );
					}
					else
					{
						SwapState( new IdleState() );
					}
					
				}
			}
			
		}
		
		//-------------------------------------------------------------------------------
		class ShowCompletedNodeState : BaseState
		{
			protected override void EnterState()
			{
				// The reveal runs from the frame-update handler so it can poll the board
				// transition every frame.
				SetFrameUpdateHandler(ShowScore);
			}
			
			void ShowScore()
			{
				// Nothing happens while the transition boards still cover the screen; the reveal
				// starts on the first frame they are gone.
				if (!Bbh.BoardTransition.AreBoardsViewable())
				{
					// While hunts remain, the score panel is shown with a fresh tally. After the
					// last hunt, ShowBulletsEarnedState positions and shows it instead.
					if (Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex < Bbh.SafariHuntIds.Length)
					{
						parentFsm._HelperFsm.TallyTotalScore();
						parentFsm._ScoreRoot.SetActive(true);
					}

					AnimationManager.PlayAnimation(parentFsm._JustPlayedNode.ButtonGo,BbhGuiAnimBank.Animations.ScoreLabelBounce,false,false);

					parentFsm._JustPlayedNode.CompletedGo.SetActive(true);
					parentFsm._JustPlayedNode.ScoreLabel.gameObject.SetActive(true);
					parentFsm._JustPlayedNode.SelectGo.SetActive(false);
					
					parentFsm._JustPlayedNode.EffectsGo.SetActive(true);
					AnimationManager.PlayAnimation(parentFsm._JustPlayedNode.EffectsGo,BbhGuiAnimBank.Animations.SafariNodeComplete,false,false);
					
					// Waits one second so the bounce and completion effect can play before Leave
					// chooses the next state.
					DelayFrameUpdate(1f);
					SetFrameUpdateHandler(Leave);
				}
				
			}
			
			void Leave()
			{
				// An index at or past the hunt count means every hunt is done, which leads to the
				// bullet award. Otherwise the ATV drives to the next node after a half-second
				// pause.
				if (Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex >= Bbh.SafariHuntIds.Length)
				{
					SwapState( new ShowBulletsEarnedState() );
				}
				else
				{
					SwapState( new LgFsmHelperStates.DelaySwapState( new MoveToNodeState(), 0.5f) );
				}
			}
		}
		
		//-------------------------------------------------------------------------------
		class MoveToNodeState : BaseState
		{
			/// <summary>
			/// Starts at 0, but the first Move call clamps it up to the 0.08 minimum.
			/// </summary>
			float curSpeed;
			
			/// <summary>
			/// Speed is kept between 0.08 and this value; at the cap, distance grows by 0.18 × 1.8
			/// = 0.324 units per second.
			/// </summary>
			float maxSpeed = 0.18f;
            float Acceleration = 1.8f;
			
			float distanceTotal;
			
			GameObject atv;
			GameObject target;
			Vector3 startPos;
			
			Vector3 endPos;

			float distanceTraveled;
			/// <summary>
			/// The ATV's starting local rotation. It is restored every frame so the marker moves
			/// toward the target without visibly turning.
			/// </summary>
			Quaternion rot;
			
			protected override void EnterState()
			{
				atv = parentFsm._Atv;
				// Needs _NextNode set. ShowCompletedNodeState only comes here when hunts remain,
				// which is when SetNodes assigned it.
				target = parentFsm._NextNode.ButtonGo;
				startPos = parentFsm._JustPlayedNode.ButtonGo.transform.position;
				
				endPos = target.transform.position;
				
				// The run ends once distanceTraveled reaches this straight-line distance between
				// the two node buttons.
				distanceTotal = Vector3.Distance(startPos,endPos);
				
				rot = atv.transform.localRotation;
				
				AnimationManager.PlayAnimation(atv,BbhGuiAnimBank.Animations.Fade_In,false,false);
			}
			
			protected override void FrameUpdate ()
			{
				Move();
			}
			
			void Move()
			{				
				float Direction = 1;
				// Accelerates for the first half of the route and eases off for the second half.
				if (distanceTraveled > distanceTotal/2)
				{
					Direction = -0.5f;
					
					// On passing halfway, the destination highlight fades in once; the activeSelf
					// check stops it restarting on later frames.
					if (parentFsm._NextNode != null && !parentFsm._NextNode.SelectGo.activeSelf)
					{
						parentFsm._NextNode.SelectGo.SetActive(true);
						parentFsm._NextNode.SelectGo.GetComponent<AnimatedAlpha>().alpha = 0f;
						AnimationManager.PlayAnimation(parentFsm._NextNode.SelectGo,BbhGuiAnimBank.Animations.Fade_In_Slow,false,false);
					}

				}
				else
				{
					Direction = 1;
				}
								
				// Each frame speed is multiplied by (1 + 1.8·dt) before halfway and by (1 −
				// 0.9·dt) after it. At 60 fps, that is about 3% more or 1.5% less per frame before
				// clamping.
				curSpeed = curSpeed + (Direction*curSpeed*(Acceleration*Time.deltaTime));
				curSpeed = Mathf.Clamp(curSpeed, 0.08f, maxSpeed);
				
				
				distanceTraveled = distanceTraveled + curSpeed*(Acceleration*Time.deltaTime);
				
				// The position is rebuilt from the start each frame. The ATV is aimed at the
				// target, pushed forward along its own z axis by the total distance, and then has
				// its rotation restored.
				atv.transform.position = startPos;
				atv.transform.LookAt(target.transform.position);
				atv.transform.Translate(0, 0, distanceTraveled);
				atv.transform.localRotation = rot;
				
				// The last step can slightly overshoot the target; the state still switches on the
				// first frame at or beyond the total.
				if (distanceTraveled >= distanceTotal)
				{
					SwapState( new PreviewGameState() );
				}
			}

		}
		
		//-------------------------------------------------------------------------------
		class ShowBulletsEarnedState : BaseState
		{
			/// <summary>
			/// Holds the score panel's original world y, taken before the panel is moved, and used
			/// as the offset for its final spot.
			/// </summary>
			private float scorePosY;
			private Vector3 _OriginalStarRootPos;
			private int totalScore;

			private int nextTargetScore;
			
			Vector3 bulletSpot1;
			Vector3 bulletSpot2;
			Vector3 bulletSpot3;
			
			protected override void EnterState()
			{
				Bbh.SafariBulletsEarned  = 0;
				totalScore = Bbh.CurrentPlayer.SafariProgress.CurrentTotalScore;
				nextTargetScore = Bbh.CurrentPlayer.SafariProgress.BulletScoreReq_1;

				scorePosY = parentFsm._ScoreRoot.transform.position.y;
				
				parentFsm._ScoreRoot.SetActive(true);
				parentFsm._ScoreRoot.transform.position = parentFsm._MainRoot.transform.position;
				// Moves the score panel 1000 local units above the map's centre so it can slide
				// down into view.
				parentFsm._ScoreRoot.transform.localPosition += new Vector3(0f, 1000f, 0f);
				_OriginalStarRootPos = parentFsm._ScoreRoot.transform.position;
				
				// Bullet slots are spread to match the number of bullets that can be won: three at
				// −150, 0 and 150, two at −75 and 75, otherwise one centred slot.
				if (Bbh.CurrentPlayer.SafariProgress.RewardBullets == 3)
				{
					bulletSpot1 = new Vector3(-150,-75,0);
					bulletSpot2 = new Vector3(0,-75,0);
					bulletSpot3 = new Vector3(150,-75,0);
				}
				else if (Bbh.CurrentPlayer.SafariProgress.RewardBullets == 2)
				{
					bulletSpot1 = new Vector3(-75,-75,0);
					bulletSpot2 = new Vector3(75,-75,0);
				}
				else
				{
					bulletSpot1 = new Vector3(0,-75,0);	
				}
	
				SetFrameUpdateHandler(MoveScoreCenter);
			}
			
			protected override void FrameUpdate ()
			{
			}

			
			void SetBulletReqLabel()
			{
				parentFsm._BulletReqLabel.text =  "Next    at " + LgString.NumberToStringWithCommas(nextTargetScore);
			}
			
			// moves the ScoreRoot to align to MainRoot
			void MoveScoreCenter()
			{
				Vector3 startPos = parentFsm._ScoreRoot.transform.position;
				
				Vector3 endPos = parentFsm._MainRoot.transform.position + new Vector3(0,scorePosY,0); 
				
				Vector3 fullPosDiff = endPos - startPos;

				parentFsm._ScoreRoot.transform.position = fullPosDiff *(Time.deltaTime*10f) + startPos;
				
				if (Vector3.Distance(endPos,parentFsm._ScoreRoot.transform.position) < 0.001f)
				{
					parentFsm._BulletReqLabel.gameObject.SetActive(true);
					SetBulletReqLabel();
					
					parentFsm._HelperFsm.TallyTotalScore();
					SetFrameUpdateHandler(WaitForScoreTally);
				}
			}
			
			void WaitForScoreTally()
			{
				int currentScore = parentFsm._HelperFsm.GetCurrentTalliedScore();
				
				// Keeps going while the tally is still counting up or has reached the next bullet
				// threshold; stops once the tally has finished below the next threshold.
				if (currentScore < Bbh.CurrentPlayer.SafariProgress.CurrentTotalScore || currentScore >= nextTargetScore)
				{
					// The threshold moves on before the bullet is shown: after the first bullet to
					// requirement 2, after the second to requirement 3. After the third it stays
					// at requirement 3, so the next frame lands in ShowBullets' else branch.
					// Example with requirements 1000/2000/3000 and a total of 2500: bullets at
					// 1000 and 2000, then the tally stops at 2500.
					if (currentScore >= nextTargetScore)
					{
						if (Bbh.SafariBulletsEarned == 0)
						{
							nextTargetScore = Bbh.CurrentPlayer.SafariProgress.BulletScoreReq_2;
						}
						else if (Bbh.SafariBulletsEarned == 1)
						{
							nextTargetScore = Bbh.CurrentPlayer.SafariProgress.BulletScoreReq_3;
						}
						
						ShowBullets();
						SetBulletReqLabel();
					}
				}
				else
				{
					// The tally is finished without reaching another threshold, so Done runs after
					// a one-second pause.
					DelayFrameUpdate(1f);
					SetFrameUpdateHandler(Done);
				}
			}
			
			void ShowBullets()
			{
				// At most RewardBullets bullets are awarded. Once that many are shown, reaching
				// another threshold ends the sequence instead.
				if (Bbh.SafariBulletsEarned < Bbh.CurrentPlayer.SafariProgress.RewardBullets)
				{
					Bbh.SafariBulletsEarned++;
					
					GameObject newStar = parentFsm._BulletPool.UseElement();
					newStar.name = "Bullet_" + Bbh.SafariBulletsEarned;
					
					Vector3 starSpot = Vector3.zero;
					
					// The earned count picks the slot laid out in EnterState, so the first bullet
					// always takes bulletSpot1.
					switch (Bbh.SafariBulletsEarned)
					{
					case 1:
						starSpot = bulletSpot1;
						break;
					case 2:
						starSpot = bulletSpot2;
						break;
					case 3:
						starSpot = bulletSpot3;
						break;
					default:
						LgBaseClass.DebugAssert(false,"Add support for this bullet shown: " + Bbh.SafariBulletsEarned, 2);
						break;
					}
					
					newStar.transform.localPosition = starSpot;
					// Shown bullets are kept in _BulletGoList on the parent FSM.
					parentFsm._BulletGoList.Add(newStar);
					
					
					Bbh.SoundPlayer.ChamberRound();
					Bbh.SoundPlayer.RecievedStarSound();
					
					AnimationManager.PlayAnimation(newStar,BbhGuiAnimBank.Animations.ScoreLabelBounce,false,false);
				}
				else
				{
					DelayFrameUpdate(1f);
					SetFrameUpdateHandler(Done);
				}
			}
			
			
			void Done()
			{
				
				SwapState(  new LgFsmHelperStates.DelaySwapState(new FinishedSafariState(),0.5f) );
			}
		}
		
		//-------------------------------------------------------------------------------
		class FinishedSafariState : BaseState
		{
			float hideBulletDelay;
			
			BbhHuntInstanceFsm.RewardSpace specialReward;
			
			protected override void EnterState()
			{
				List<int> scoreList = Bbh.CurrentPlayer.SafariProgress.GetScores();
				
				string[] huntIds = Bbh.SafariHuntIds;
				
				// Round up the scores to show in metrics
				for (int i=0;i<6;i++)
				{
					string huntId = "default";
					int score = 0;
					if (huntIds.Length > i)
					{
						huntId = huntIds[i];
					}
					if (scoreList.Count > i)
					{
						score = scoreList[i];
					}
					
					Bbh.Metrics.AddProperty("GameId_"+huntId, score);
				}
				
				
				Bbh.Metrics.AddProperty("BulletsEarned", Bbh.SafariBulletsEarned);
				Bbh.Metrics.AddProperty("SafariId", Bbh.CurrentPlayer.SafariProgress.SafariId.ToString());
				Bbh.Metrics.TrackEvent("Safari_Completed");
				
				Bbh.SafariProgressFsm.SetMeta_BulletsEarned(Bbh.SafariBulletsEarned);
				
				Bbh.BoardTransition.ShowBoardTransition(false, string.Empty);
				Bbh.bAllowMenuHudClicks = true;
				
				// record high score to global leaderboard
				if (Bbh.IsSafariActive())
				{
					if (Bbh.CurrentPlayer.SafariProgress.CurrentTotalScore > Bbh.CurrentPlayer.SafariProgress.BestTotalScore)
					{
						Bbh.CurrentPlayer.SafariProgress.BestTotalScore = Bbh.CurrentPlayer.SafariProgress.CurrentTotalScore;
						LgPlayfab.ILgPlayfabManager.PlayfabManager.UpdateLeaderboardStatistic(Bbh.LeaderboardId_TodaysSafariEvent,Bbh.CurrentPlayer.SafariProgress.BestTotalScore);
						Bbh.Server.SaveGame();
						
						LgBaseClass.LogError("Sending best score of: " + Bbh.CurrentPlayer.SafariProgress.BestTotalScore);
					}
					else
					{
						LgBaseClass.LogError("Not sending score: " + Bbh.CurrentPlayer.SafariProgress.CurrentTotalScore);
					}
				}
				
				
				
				// Reward screen
				if (Bbh.SafariBulletsEarned > 0)
				{
					// The reward grid is built in order: an optional special reward, an optional
					// jug space, then cash spaces until there are nine.
					List<BbhHuntInstanceFsm.RewardSpace> spaceList = new List<BbhHuntInstanceFsm.RewardSpace>();
					
					// Parse any special reward.
					if (!Bbh.CurrentPlayer.SafariProgress.bGotSpecialReward)
					{
						ParseSpecialReward();
						if (specialReward != null)
						{
							spaceList.Add(specialReward);
						}
					}
					
					// Create 1 or 2 jug space
					string jugRewardValues = Bbh.GameTunables.TryGetValue<string>("SafariRewards_JugRewards","0,10");
					string[] vals = jugRewardValues.Split(',');
					int jugMax = 0;
					int jugMin = 0;
					for (int i=0;i<vals.Length;i++)
					{
						string val = vals[i];
						
						if ( i == 0)
						{
							int.TryParse(val,out jugMin);
						}
						else if ( i == 1)
						{
							int.TryParse(val,out jugMax);
						}
					}
					
					// The loop runs exactly one iteration, so there is at most one jug space. It
					// is added only when the random amount is above zero.
					for (int i=0, j = 1;i<j;i++)
					{
						BbhHuntInstanceFsm.RewardSpace newSpace = null;
						
						int reward = LgRandom.RandomInt(jugMin, jugMax);

						if (reward > 0)
						{
							newSpace = new BbhHuntInstanceFsm.RewardSpace( reward, RewardType.Jugs, string.Empty );
							
							spaceList.Add(newSpace);
						}
					}
					
					// Create some money spaces
					string cashRewardValues = Bbh.GameTunables.TryGetValue<string>("SafariRewards_CashRewards","100,5000");
					vals = cashRewardValues.Split(',');
					// These starting values only survive when the tunable has fewer than two
					// fields, since TryParse overwrites them even when parsing fails.
					int cashMax = 5000;
					int cashMin = 100;
					for (int i=0;i<vals.Length;i++)
					{
						string val = vals[i];
						
						if ( i == 0)
						{
							int.TryParse(val,out cashMin);
						}
						else if ( i == 1)
						{
							int.TryParse(val,out cashMax);
						}						
					}
					
					// Starts at the current count, so special and jug spaces take grid slots and
					// the grid always ends with nine spaces.
					for (int i=spaceList.Count;i<9;i++)
					{
						BbhHuntInstanceFsm.RewardSpace newSpace = null;
						
						int reward = LgRandom.RandomInt(cashMin, cashMax);
						// Rounds down to a whole hundred with a floor of 100; for example, 4378
						// becomes 4300 and 57 becomes 100.
						int hundred = Mathf.FloorToInt(reward/100f);
						int cash = Mathf.FloorToInt(hundred*100);
						
						cash = Mathf.Max(100,cash);
						
						newSpace = new BbhHuntInstanceFsm.RewardSpace( cash, RewardType.Cash, string.Empty );
						
						
						spaceList.Add(newSpace);
					}
					
					
					
					BbhHuntRewardScreenFsm.Create(spaceList.ToArray());
					
					// Clear the skrike this way
					Bbh.CurrentPlayer.SafariProgress.ClearLast();
					Bbh.Server.SaveGame();
				} // No bullets just show an ooops screen
				else
				{
					string popupHeader =  "Ranger Sarah";
					
					// The [FF6666]...[-] markup colours the first bullet requirement in the popup
					// text.
					string popupMessage = "Awe, you didn't earn any bullets! Try again and score at least [FF6666]" + LgString.NumberToStringWithCommas(Bbh.CurrentPlayer.SafariProgress.BulletScoreReq_1) + "[-] points to get 1 bullet.";
					
					string button1Text = "OK";
					BbhCharacterPopupFsm.Create(CharacterType.Ranger01, popupHeader, popupMessage, button1Text, string.Empty, 0.25f);
				}
				
				// Both branches open a screen, and this handler sends the player back to the lodge
				// when either one closes.
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
			}

			

			/// <summary>
			/// Reads Bbh.SafariSpecialReward as a prefix and a value, for example "Cash_1500" gives
			/// 1500 cash. Skin, gun and icon rewards are only offered when the player does not
			/// already own them, and a skin also needs its gun model to resolve. Otherwise
			/// specialReward stays null and no special space is added.
			/// </summary>
			void ParseSpecialReward()
			{
				string type = string.Empty;
				string value = string.Empty;
				
				int jugAmt = 0;
				int cashAmt = 0;
				
				GunSkinData.GunSkinInfo skinData = null;
				GunData.GunInfo gunData = null;
				IconData.IconInfo iconData = null;
				
				type = Bbh.SafariSpecialReward;
				
				if (!string.IsNullOrEmpty(type))
				{
					if (type.StartsWith("Jug_"))
					{
						value = type.Substring(4);
						
						// Jugs
						if (int.TryParse(value,out jugAmt))
						{
							specialReward = new BbhHuntInstanceFsm.RewardSpace(jugAmt, RewardType.Jugs, "jugs");
						}
					}
					else if (type.StartsWith("Cash_"))
					{
						value = type.Substring(5);
						
						// Cash
						if (int.TryParse(value,out cashAmt))
						{
							specialReward = new BbhHuntInstanceFsm.RewardSpace(cashAmt, RewardType.Cash, "cash");
						}
					}
					else if (type.StartsWith("Skin_"))
					{
						
						value = type.Substring(5);
						
						// Do the rewards
						if (!string.IsNullOrEmpty(value))
						{
							skinData = GunSkinData.GetSkinById(value);
						}
						
						if (skinData != null )
						{
							if (!Bbh.CurrentPlayer.DoOwnSkin(skinData))
							{
								GunData.GunInfo skinsGunInfo = GunData.GetGunByModel( skinData.GunModel );
								if (skinsGunInfo != null)
								{
									specialReward = new BbhHuntInstanceFsm.RewardSpace(1, RewardType.Skin, skinData.UniqueId);
								}
							}
						}
					}
					else if (type.StartsWith("Gun_"))
					{
						value = type.Substring(4);
						
						// Do the rewards
						if (!string.IsNullOrEmpty(value))
						{
							gunData = GunData.GetGunById(value);
						}
						
						if (gunData != null)
						{
							if (!Bbh.CurrentPlayer.DoOwnGun(gunData))
							{
								specialReward = new BbhHuntInstanceFsm.RewardSpace(1, RewardType.Gun, gunData.UniqueId);
							}
						}
					}
					else if (type.StartsWith("Icon_"))
					{
						value = type.Substring(5);
						
						// Do the rewards
						if (!string.IsNullOrEmpty(value))
						{
							iconData = IconData.GetIconById(value);
						}
						
						
						if (iconData != null)
						{
							if (!Bbh.CurrentPlayer.DoOwnIcon(iconData))
							{
								specialReward = new BbhHuntInstanceFsm.RewardSpace(1, RewardType.Icon, iconData.UniqueId);
							}
						}
					}
					else
					{
						// An unknown prefix produces no reward and only a debug assertion.
						LgBaseClass.DebugAssert(false,"special Not supported: " + type,2);
					}
					
					
					if (specialReward == null)
					{
						LgBaseClass.LogError("specialReward is null!");
					}
				}
			}
			
			protected override void FrameUpdate ()
			{
				// The timer starts when this state is entered, so the score and bullet panels stay
				// up for one second before they are hidden.
				hideBulletDelay += Time.deltaTime;
				
				if (hideBulletDelay > 1f)
				{
					// Only hides things when bullets were earned. The activeSelf check makes this
					// run once, because the panel is switched off inside.
					if (parentFsm._Bullets_Panel.activeSelf && Bbh.SafariBulletsEarned > 0)
					{
						parentFsm._ScoreRoot.SetActive(false);
						parentFsm._ScoreRoot.transform.localScale = Vector3.one;
						parentFsm._BulletReqLabel.gameObject.SetActive(false);
						parentFsm._Bullets_Panel.SetActive(false);
					}
				}
			}
			
			/// <summary>
			/// Either screen closing leads to the lodge after a half-second delay; only the
			/// no-bullets popup also clears progress and saves here.
			/// </summary>
			void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (m.ScreenName == LgObject.GetDefaultName<BbhHuntRewardScreenFsm>() )
				{
					BroadcastMessage( BbhFsmMessages.MenuMode.OpenMenu.Create(BbhMenuModeFsm.MenuMode.LodgeScreen) );
					Bbh.BoardTransition.SetForHunt(false);
					Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);
					SwapState( new LgFsmHelperStates.DelaySwapState(new AnimatingOutState(),0.5f) );
				}
				else if (m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>())
				{
					Bbh.CurrentPlayer.SafariProgress.ClearLast();
					Bbh.Server.SaveGame();
					
					BroadcastMessage( BbhFsmMessages.MenuMode.OpenMenu.Create(BbhMenuModeFsm.MenuMode.LodgeScreen) );
					Bbh.BoardTransition.SetForHunt(false);
					Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);
					SwapState( new LgFsmHelperStates.DelaySwapState(new AnimatingOutState(),0.5f) );
				}
			}
		}
		
		//-------------------------------------------------------------------------------
		class PreviewGameState : BaseState
		{
			HuntData.HuntInfo _hInfo;
			
			bool bIsHunt;
			
			protected override void EnterState()
			{
				// Uses the _NextNode hunt, so it needs a current node and cannot follow the last
				// completed hunt.
				_hInfo = parentFsm._NextNode.hInfo;
				
				bIsHunt = _hInfo.ActivityType == ActivityType.Hunt;
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
				
				// The preview opens 0.1 s after entry, and the handler is cleared so it opens only
				// once.
				DelayFrameUpdate(0.1f);
				SetFrameUpdateHandler(ShowPreview);
			}
			
			void ShowPreview()
			{
				SetFrameUpdateHandler(null);
				
				if (bIsHunt)
				{
					BbhHuntPreviewScreenFsm.Create(_hInfo);
				}
				else
				{
					// Non-hunt activities get a character popup whose text names what is shot in
					// that minigame type.
					string popupHeader =  "Pappy";
					
					string type = "stuff";
								
					switch (_hInfo.ActivityType)
					{
					case ActivityType.Minigame_Pappys:
						type = "JUGS";
						break;
					case ActivityType.Minigame_DuckHunt:
						type = "DUCKS";
						break;
					case ActivityType.Minigame_SodaPult:
						type = "SODA CANS";
						break;
					default:
						LgBaseClass.DebugAssert(false,"Add support for this activity type: " + _hInfo.ActivityType, 2);
						break;
					}
					
					string popupMessage = "Wanna shoot some " + type + "?";
					
					string button1Text = "YES";
					
					BbhCharacterPopupFsm.Create(CharacterType.Pappy, popupHeader, popupMessage, button1Text, string.Empty, 0.25f);
				}
			}
			
			void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (m.ScreenName == LgObject.GetDefaultName<BbhHuntPreviewScreenFsm>() )
				{
					// Cancelling the hunt preview goes back to IdleState so the node can be
					// clicked again.
					if (m.Cancelled)
					{
				    	SwapState( new IdleState() );
					}
					else
					{
						BroadcastMessage( BbhFsmMessages.MenuMode.StartHunt.Create(_hInfo.UniqueId) );
						
						Bbh.CurrentHunt.HuntInfo = _hInfo;
						Bbh.BoardTransition.SetForHunt(true);
						
						Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);
						// −1 is written as the score at the current index before saving; the map
						// never shows it because SetNodes only reads earlier indices.
						Bbh.CurrentPlayer.SafariProgress.SetGameScore(-1,Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex);
						
						Bbh.Server.SaveGame();
						
						SwapState( new AnimatingOutState() );
					}				
				}
				else if (m.ScreenName == LgObject.GetDefaultName<BbhCharacterPopupFsm>() && !bIsHunt)
				{
					// The start message names SafariMap as the mode to return to after the
					// minigame.
					BroadcastMessage( BbhFsmMessages.MenuMode.StartMinigame.Create(_hInfo.UniqueId,BbhMenuModeFsm.MenuMode.SafariMap) );
					
					Bbh.CurrentMiniGameSelected = MinigameData.GetMinigameByType(_hInfo.ActivityType );
					Bbh.CurrentMinigame.MinigameType = _hInfo.ActivityType;
					
					Bbh.BoardTransition.SetForHunt(false);
					Bbh.BoardTransition.ShowBoardTransition(true, string.Empty);
					
					Bbh.CurrentPlayer.SafariProgress.SetGameScore(-1,Bbh.CurrentPlayer.SafariProgress.CurrentHuntIndex);
					
					Bbh.Server.SaveGame();
					
					SwapState( new AnimatingOutState() );
				}
			}
		}
		
		//-------------------------------------------------------------------------------
		class AnimatingOutState : BaseState
		{
			protected override void EnterState()
			{
				// The 0.7 s wait gives the board transition started by the previous state time to
				// cover the screen before teardown.
				DelayFrameUpdate(0.7f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			void WaitOnAnimation()
			{
				// Clicks are re-enabled before destruction, since IdleState's ExitState and the
				// scripted states left them off.
				Bbh.bAllowMenuHudClicks = true;
				SetFrameUpdateHandler(null);
				
				// Destroy clears Bbh.SafariMapFsm and broadcasts this screen's ScreenClosed
				// message.
				parentFsm.Destroy();
			}
		}
		
		
//===============================================================================
// FSM VARIABLES
//===============================================================================
		SafariMapHelperFsm _HelperFsm;
		
		bool bDoDestroyMe = false;
		
		
		GameObject _MainPrefab;
		GameObject _MainRoot;
		GameObject _ScoreRoot;
		GameObject _Atv;
		
		/// <summary>
		/// The node whose completion is revealed on entry and the start point of the ATV's drive.
		/// </summary>
		GameNode _JustPlayedNode;
		/// <summary>
		/// The node at CurrentHuntIndex: the ATV's destination and the hunt the preview launches.
		/// It stays null once every hunt is done.
		/// </summary>
		GameNode _NextNode;
		
		/// <summary>
		/// Filled by SetNodes in hunt order, so the index into this list matches the index in
		/// Bbh.SafariHuntIds.
		/// </summary>
		List<GameNode> GameNodeList = new List<GameNode>();
		
		GameObject _Button_Game1;
		GameObject _Button_Game2;
		GameObject _Button_Game3;
		GameObject _Button_Game4;
		GameObject _Button_Game5;
		GameObject _Button_Game6;
		
		GameObject _Bullets_Panel;
	    GameObject _BulletTemplate;
	    LgGameObjectPool _BulletPool;
		List<GameObject> _BulletGoList = new List<GameObject>();
		UILabel _BulletReqLabel;
	
//===============================================================================
// FSM FUNCTIONS
//===============================================================================	
		public BbhSafariMapFsm()
		{
			// SET DEFAULT FSM STATE
			SwapState(new InitState());
		}
		
		/// <summary>
		/// Returns the existing map FSM if one is registered on Bbh and builds a new one only when
		/// none is. Destroy clears the registration, so the next call starts again from InitState.
		/// </summary>
		public static BbhSafariMapFsm Create()
		{
			// IF THERE IS NO CURRENT SAFARI MAP FSM, DO CONSTRUCTION
			if (Bbh.SafariMapFsm == null)
			{
				Bbh.SafariMapFsm = new BbhSafariMapFsm();			
			}

			// RETURN THE CURRENT FSM FROM THE BBH OBJECT
			return Bbh.SafariMapFsm;
		}

		public void CloseThisScreen()
		{
			bDoDestroyMe = true;
		}

		public override void Destroy()
		{						
			// The base teardown runs first, then the helper FSM, the map prefab and the global
			// reference are released.
			base.Destroy();
			
			if (_HelperFsm != null)
				_HelperFsm.DestroySafe();
			
			UnityEngine.Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();
			
			Bbh.SafariMapFsm = null;
			// The closing is broadcast under this FSM's default name so listeners can tell the
			// safari map has gone.
			BroadcastMessage( BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhSafariMapFsm>()) );
		}
	}
}
