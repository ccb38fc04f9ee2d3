/*
 * Shows one modal character popup with a portrait, a title, message text and up to two buttons,
 * and reports which button closed it. InitState builds the CharacterPopup prefab on the GUI_Engine
 * layer, caches its parts by UID, shows only the requested portrait, lays out the buttons and sets
 * the first message. AnimatingInState fades the root and the _Fade object in, slides the portrait
 * and scales up the window. IdleState reveals the buttons after a delay; a click either moves to
 * the next message in an array or records bCanceled and animates out. AnimatingOutState waits for
 * both fades, then Destroy clears Bbh.CharacterPopupFsm and broadcasts ScreenClosed with
 * bCanceled.
 */
using System;
using System.Collections.Generic;
using BelviMex;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using BelviMex.CoreClasses;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BbhGame
{
	public class BbhCharacterPopupFsm : LgFsm
	{
		//*************************************************************************
		//*************************BASES STATES
		//*************************************************************************
		private class BaseState : LgNguiFsmState<BbhCharacterPopupFsm>
		{
		}




		//*************************************************************************
		//*************************INIT 
		//*************************************************************************
		private class InitState : BaseState
		{
			/// <summary>
			/// The constructors store every Create argument before entering this state, so the
			/// title, texts, button labels and delay read below are already set.
			/// </summary>
			protected override void EnterState()
			{
				base.EnterState();

				Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "CharacterPopup", typeof(GameObject));
				GameObject go = AssetManager.InstantiatePrefab(prefab);
				go.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;

				// NGUITools.SetLayer sets the layer on the object and all its children, so the
				// whole popup renders on the GUI_Engine layer.
				int guiLayer = LayerMask.NameToLayer("GUI_Engine");
				NGUITools.SetLayer(go,guiLayer);
				
				
				// These UID lookups resolve objects inside the prefab instantiated just above.
				// Setting both alphas to 0 and the window scale to zero hides the popup until
				// AnimatingInState plays.
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1429540573);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1429540574);
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0;
				parentFsm._Fade = AssetManager.FindGameObjectByUID(1429540575);
				parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0;
				parentFsm._Button1 = AssetManager.FindGameObjectByUID(1429541461);
				parentFsm._Button2 = AssetManager.FindGameObjectByUID(1429541462);
				parentFsm._MessageWindow = AssetManager.FindGameObjectByUID(1429540586);
				parentFsm._MessageWindow.transform.localScale = Vector3.zero;
				parentFsm._MessageLabel = AssetManager.FindGameObjectByUID(1429540585).GetComponent<UILabel>();
				parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(1429543142).GetComponent<UILabel>();
				parentFsm._Character01 = AssetManager.FindGameObjectByUID(1429540576);
				parentFsm._Character02 = AssetManager.FindGameObjectByUID(1429540577);
				parentFsm._Character03 = AssetManager.FindGameObjectByUID(1429540578);
				parentFsm._Character04 = AssetManager.FindGameObjectByUID(1429540579);
				parentFsm._Character05 = AssetManager.FindGameObjectByUID(1429540580);
				parentFsm._Character06 = AssetManager.FindGameObjectByUID(1429540581);
				parentFsm._Character07 = AssetManager.FindGameObjectByUID(1429540582);
				parentFsm._Character08 = AssetManager.FindGameObjectByUID(1429540583);
				parentFsm._Character09 = AssetManager.FindGameObjectByUID(1429540584);
				parentFsm._Pappy = AssetManager.FindGameObjectByUID(1429731476);
				
				// Dictionary.Add throws on a duplicate key, so this mapping runs once per
				// instance.
				parentFsm._CharacterDict.Add(CharacterType.Ranger01,parentFsm._Character01);
				parentFsm._CharacterDict.Add(CharacterType.Ranger02,parentFsm._Character02);
				parentFsm._CharacterDict.Add(CharacterType.Ranger03,parentFsm._Character03);
				parentFsm._CharacterDict.Add(CharacterType.Ranger04,parentFsm._Character04);
				parentFsm._CharacterDict.Add(CharacterType.Ranger05,parentFsm._Character05);
				parentFsm._CharacterDict.Add(CharacterType.Ranger06,parentFsm._Character06);
				parentFsm._CharacterDict.Add(CharacterType.Ranger07,parentFsm._Character07);
				parentFsm._CharacterDict.Add(CharacterType.Ranger08,parentFsm._Character08);
				parentFsm._CharacterDict.Add(CharacterType.Ranger09,parentFsm._Character09);
				parentFsm._CharacterDict.Add(CharacterType.Pappy,parentFsm._Pappy);
				
				// The popup shows a single character, so the portrait is chosen once here. The
				// match is placed at x = -3000 for Slide_Left_In, and any type without an entry
				// shows no portrait.
				foreach (KeyValuePair<CharacterType,GameObject> item in parentFsm._CharacterDict)
				{
					if(item.Key == parentFsm._CharacterType)
					{
						parentFsm._CurrentCharacterGo = item.Value;
						parentFsm._CurrentCharacterGo.SetActive(true);
						parentFsm._CurrentCharacterGo.transform.localPosition = new Vector3(-3000,0f,0f);
					}
					else
					{
						item.Value.SetActive(false);
					}
					
				}

				parentFsm._TitleLabel.text = parentFsm._TitleText;

				GameObjectFindChild(parentFsm._Button1,"Label").GetComponent<UILabel>().text = parentFsm._Button1Text;
				GameObjectFindChild(parentFsm._Button2,"Label").GetComponent<UILabel>().text = parentFsm._Button2Text;

				// An empty text hides that button and moves the other one to (0, -130, 0), the
				// centre position used when only one button shows.
				if(string.IsNullOrEmpty(parentFsm._Button1Text))
				{
					parentFsm._Button1.SetActive(false);
					parentFsm._Button2.transform.localPosition = new Vector3(0,-130,0);
				}

				if(string.IsNullOrEmpty(parentFsm._Button2Text))
				{
					parentFsm._Button2.SetActive(false);
					parentFsm._Button1.transform.localPosition = new Vector3(0,-130,0);
				}

				// The message label gets the first array entry, or the single text. Replace turns
				// the two characters backslash and n into a real line break, so "A\nB" typed that
				// way is shown on two lines.
				if(parentFsm.bMulitMessage)
				{
					parentFsm.currentMessageArrayIndex = 0;
					parentFsm._MessageLabel.text = parentFsm._MessageTextArray[parentFsm.currentMessageArrayIndex].Replace(@"\n","\n");
				}
				else
				{
					parentFsm._MessageLabel.text = parentFsm._MessageText.Replace(@"\n","\n");
				}

				
				// Both buttons start fully transparent; ButtonDelay in IdleState makes them
				// visible.
				parentFsm._Button1.GetComponent<AnimatedAlpha>().alpha = 0f;
				parentFsm._Button2.GetComponent<AnimatedAlpha>().alpha = 0f;

				SwapState(new AnimatingInState());
			}
		}




		//*************************************************************************
		//*************************ANIMATING IN 
		//*************************************************************************
		private class AnimatingInState : BaseState
		{
			/// <summary>
			/// The steps are staged like the hint panel's but with the _Fade object fading too. The
			/// root and _Fade fade in at 0 s, the portrait slides at 0.25 s, the window scales up
			/// at 0.75 s, and IdleState starts 0.5 s later.
			/// </summary>
			protected override void EnterState()
			{
				AnimationManager.PlayAnimation(parentFsm._MainRoot,BbhGuiAnimBank.Animations.Fade_In);
				AnimationManager.PlayAnimation(parentFsm._Fade,BbhGuiAnimBank.Animations.Fade_In);
				DelayFrameUpdate(0.25f);
				SetFrameUpdateHandler(ShowCharacter);
			}


			void ShowCharacter()
			{
				AnimationManager.PlayAnimation(parentFsm._CurrentCharacterGo,BbhGuiAnimBank.Animations.Slide_Left_In);
				DelayFrameUpdate(0.5f);
				SetFrameUpdateHandler(ShowMessage);
			}

			void ShowMessage()
			{
				AnimationManager.PlayAnimation(parentFsm._MessageWindow,BbhGuiAnimBank.Animations.ScaleUp_Fast);
				DelayFrameUpdate(0.5f);
				SetFrameUpdateHandler(Leave);
			}

			void Leave()
			{
				SwapState(new IdleState());
			}
		}

		
		//*************************************************************************
		//*************************IDLE 
		//*************************************************************************
		private class IdleState : BaseState
		{
			bool bBlockInteraction;
			/// <summary>
			/// bDelayForNextMessage and currentDelayTime time the 0.5 s pause after moving to the
			/// next message. currentButtonDelay and bHaveShownButton control when the buttons are
			/// revealed.
			/// </summary>
			bool bDelayForNextMessage;
			float currentDelayTime;
			float currentButtonDelay;
			bool bHaveShownButton;

			/// <summary>
			/// Both buttons share one click handler; ClickedButton_Close tells them apart by
			/// instance ID.
			/// </summary>
			protected override void EnterState()
			{
				currentButtonDelay = parentFsm._ShowButtonDelay;
				SetClickHandler( parentFsm._Button1, ClickedButton_Close );
				SetClickHandler( parentFsm._Button2, ClickedButton_Close );
			
			}
			
			/// <summary>
			/// After bBlockInteraction is set, clicks are ignored. Otherwise a click plays the
			/// click sound, fades the clicked button's Flash child, hides both buttons by alpha and
			/// shrinks the clicked one.
			/// </summary>
			void ClickedButton_Close(GameObject go)
			{
				if(!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					
					AnimationManager.PlayAnimation(GameObjectFindChild(go,"Flash"),BbhGuiAnimBank.Animations.Fade_Out);
					parentFsm._Button1.GetComponent<AnimatedAlpha>().alpha = 0f;
					parentFsm._Button2.GetComponent<AnimatedAlpha>().alpha = 0f;
					AnimationManager.PlayAnimation(go,BbhGuiAnimBank.Animations.ScaleDown_SuperFast);

					// In multi-message mode only a click on the last entry closes the popup;
					// earlier clicks move to the next entry. With three entries, clicks at index 0
					// and 1 advance, and the click at index 2 closes.
					if(parentFsm.bMulitMessage)
					{
						if(parentFsm.currentMessageArrayIndex == parentFsm._MessageTextArray.Length-1)
						{
							// Button1 means not canceled and any other button means canceled. The
							// value is sent in the ScreenClosed broadcast from Destroy.
							if(go.GetInstanceID() == parentFsm._Button1.GetInstanceID())
							{
								parentFsm.bCanceled = false;
							}
							else
							{
								parentFsm.bCanceled = true;
							}
							Leave();
						}
						else
						{
							// The next message is set on the label while it is scaled to zero, and
							// ScaleUp_SuperFast grows it back. bDelayForNextMessage starts the 0.5
							// s pause that FrameUpdate uses before showing the buttons again.
							parentFsm.currentMessageArrayIndex++;
							parentFsm._MessageLabel.gameObject.transform.localScale = Vector3.zero;
							parentFsm._MessageLabel.text = string.Empty;
							AnimationManager.PlayAnimation(parentFsm._MessageLabel.gameObject,BbhGuiAnimBank.Animations.ScaleUp_SuperFast);
							parentFsm._MessageLabel.text = parentFsm._MessageTextArray[parentFsm.currentMessageArrayIndex].Replace(@"\n","\n");
							bDelayForNextMessage = true;
						}
					}
					else
					{
						if(go.GetInstanceID() == parentFsm._Button1.GetInstanceID())
						{
							parentFsm.bCanceled = false;
						}
						else
						{
							parentFsm.bCanceled = true;
						}
						Leave();
					}

				}
			}
			
			void Leave()
			{
				// Wraps AnimatingOutState in a DelaySwapState with a 0.01 s delay rather than
				// switching to it directly.
				SwapState(new DelaySwapState(new AnimatingOutState(),0.01f));
			}
			
			protected override void FrameUpdate()
			{
				// CloseThisScreen closes the popup through the same animation as a click.
				// bCanceled keeps its current value, which is false unless a button was clicked
				// earlier.
				if(parentFsm.bDoDestroyMe)
				{
					bBlockInteraction = true;
					SwapState( new AnimatingOutState() );
				}
				
				// After 0.5 s, clearing bHaveShownButton lets ButtonDelay count down again, so the
				// buttons reappear one _ShowButtonDelay after the pause.
				if(bDelayForNextMessage)
				{
					currentDelayTime += Time.deltaTime;
					if(currentDelayTime > 0.5f)
					{
						bHaveShownButton = false;
						bDelayForNextMessage = false;
						currentDelayTime = 0f;
						AnimationManager.PlayAnimation(parentFsm._Button1,BbhGuiAnimBank.Animations.ScaleUp_SuperFast);
					}
				}

				ButtonDelay();
			}

			/// <summary>
			/// Counts currentButtonDelay down until it drops below zero, then makes both buttons
			/// visible and scales them up. It resets the countdown for the next message. With the
			/// default 0.25, the buttons appear about 0.25 s after IdleState starts.
			/// </summary>
			void ButtonDelay()
			{
				if(!bHaveShownButton)
				{
					currentButtonDelay -= Time.deltaTime;
					if(currentButtonDelay < 0f)
					{
						parentFsm._Button1.GetComponent<AnimatedAlpha>().alpha = 1f;
						AnimationManager.PlayAnimation(parentFsm._Button1,BbhGuiAnimBank.Animations.ScaleUp_SuperFast);
						parentFsm._Button2.GetComponent<AnimatedAlpha>().alpha = 1f;
						AnimationManager.PlayAnimation(parentFsm._Button2,BbhGuiAnimBank.Animations.ScaleUp_SuperFast);
						bHaveShownButton = true;
						currentButtonDelay = parentFsm._ShowButtonDelay;
					}
				}
			}

			protected override void ExitState()
			{
				
			}
		}





		//*************************************************************************
		//*************************ANIMATING OUT 
		//*************************************************************************
		private class AnimatingOutState : BaseState
		{
			/// <summary>
			/// Starts all four out animations together and, after a 0.01 s delay, polls for their
			/// end.
			/// </summary>
			protected override void EnterState()
			{
				base.EnterState();
				AnimationManager.PlayAnimation(parentFsm._CurrentCharacterGo, BbhGuiAnimBank.Animations.Slide_Left_Out);
				AnimationManager.PlayAnimation(parentFsm._MessageWindow, BbhGuiAnimBank.Animations.ScaleDown_SuperFast);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, true);
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			void WaitOnAnimation()
			{
				// Both fades must finish. Clearing the handler first stops the polling so Destroy
				// runs only once.
				if(!parentFsm._MainRoot.GetComponent<Animation>().isPlaying && 
				   !parentFsm._Fade.GetComponent<Animation>().isPlaying)
				{
					SetFrameUpdateHandler(null);
					parentFsm.Destroy();
				}
			}
		}


		//*************************************************************************
		//*************************DATA
		//*************************************************************************
		private bool bDoDestroyMe;
		/// <summary>
		/// Reported in ScreenClosed. It stays at its default false when no button set it.
		/// </summary>
		private bool bCanceled;
		/// <summary>
		/// Chooses between _MessageTextArray and _MessageText; only the string-array constructor
		/// sets it.
		/// </summary>
		private bool bMulitMessage;
		
		private CharacterType _CharacterType;
		private string _TitleText;
		private string _MessageText;
		private string[] _MessageTextArray;
		/// <summary>
		/// Index into _MessageTextArray of the entry being shown. InitState sets it to 0 and each
		/// click below the last entry adds one.
		/// </summary>
		private int currentMessageArrayIndex;
		private string _Button1Text;
		private string _Button2Text;
		/// <summary>
		/// Seconds before the buttons appear, taken from Create's _Delay, which defaults to 0.25.
		/// </summary>
		private float _ShowButtonDelay;
		
		private GameObject _MainPrefab;
		private GameObject _MainRoot;
		private GameObject _Fade;
		private GameObject _Button1;
		private GameObject _Button2;
		private GameObject _MessageWindow;
		private UILabel _MessageLabel;
		private UILabel _TitleLabel;
		
		private GameObject _Character01;
		private GameObject _Character02;
		private GameObject _Character03;
		private GameObject _Character04;
		private GameObject _Character05;
		private GameObject _Character06;
		private GameObject _Character07;
		private GameObject _Character08;
		private GameObject _Character09;
		private GameObject _Pappy;
		
		private GameObject _CurrentCharacterGo;
		private Dictionary<CharacterType,GameObject> _CharacterDict = new Dictionary<CharacterType, GameObject>();
		
		
		
		//*************************************************************************
		//*************************CONSTRUCTOR 
		//*************************************************************************
		private BbhCharacterPopupFsm(CharacterType characterType,
		                             string titleText,
		                             string messageText,
		                             string button1Text,
		                             string button2Text,
		                             float showButtonDelay)
		{
			// Stores the single-message settings; bMulitMessage stays false.
			this._TitleText = titleText;
			this._CharacterType = characterType;
			this._MessageText = messageText;
			this._Button1Text = button1Text;
			this._Button2Text = button2Text;
			this._ShowButtonDelay = showButtonDelay;
			SwapState(new InitState());
		}

		private BbhCharacterPopupFsm(CharacterType characterType,
		                             string titleText,
		                             string[] messageText,
		                             string button1Text,
		                             string button2Text,
		                             float showButtonDelay)
		{
			// Stores the message array and sets bMulitMessage, so InitState and the click handler
			// step through the entries.
			bMulitMessage = true;
			this._TitleText = titleText;
			this._CharacterType = characterType;
			this._MessageTextArray = messageText;
			this._Button1Text = button1Text;
			this._Button2Text = button2Text;
			this._ShowButtonDelay = showButtonDelay;
			SwapState(new InitState());
		}



		//*************************************************************************
		//*************************PUBLIC STATIC METHOD 
		//*************************************************************************
		public static BbhCharacterPopupFsm Create(CharacterType characterType,
		                                          string titleText,
		                                          string messageText,
		                                          string button1Text = "",
		                                          string button2Text = "",
		                                          float _Delay = 0.25f) 
		{
			// Builds a popup only when Bbh.CharacterPopupFsm is null. While one is open, this
			// returns the existing popup and ignores every argument. The _Delay argument becomes
			// _ShowButtonDelay.
			if (Bbh.CharacterPopupFsm == null)
			{
				Bbh.CharacterPopupFsm = new BbhCharacterPopupFsm(
					characterType,
					titleText,
					messageText,
					button1Text,
					button2Text,
					_Delay
					);
			}
			
			return Bbh.CharacterPopupFsm;
		}

		public static BbhCharacterPopupFsm Create(CharacterType characterType,
		                                          string titleText,
		                                          string[] messageText,
		                                          string button1Text = "",
		                                          string button2Text = "",
		                                          float _Delay = 0.25f) 
		{
			// Same single-instance rule as the other Create, but with an array of messages shown
			// one per click.
			if (Bbh.CharacterPopupFsm == null)
			{
				Bbh.CharacterPopupFsm = new BbhCharacterPopupFsm(
					characterType,
					titleText,
					messageText,
					button1Text,
					button2Text,
					_Delay
					);
			}
			
			return Bbh.CharacterPopupFsm;
		}
		
		
		
		//*************************************************************************
		//*************************PUBLIC
		//*************************************************************************
		
		public void CloseThisScreen() 
		{
			// Only raises a flag; IdleState.FrameUpdate blocks clicks and starts
			// AnimatingOutState.
			bDoDestroyMe = true;
		}
		
		/// <summary>
		/// Destroys the prefab, tells AssetManager that assets were deleted and clears the static
		/// field so Create can build a new popup. It then broadcasts ScreenClosed with bCanceled,
		/// so listeners learn which button closed the popup.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();

			Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();
			Bbh.CharacterPopupFsm = null;
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhCharacterPopupFsm>(),bCanceled), false);
		}
		
		
	}
}
