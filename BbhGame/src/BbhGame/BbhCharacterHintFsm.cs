/*
 * Shows queued character hints one at a time in a UI panel, each with a portrait, a title and a
 * message. InitState builds the panel under the UI screen root, caches its parts by UID and maps
 * each CharacterType to its portrait. WaitOnQueue runs only while the public bCanShowHints flag is
 * set: it pulls pending messages from Bbh.CharacterMessages into the queue through AddToQueue and
 * starts the front hint. AnimatingInState fades, slides and scales the panel in, IdleState counts
 * down the hint's duration, and AnimatingOutState animates out before returning to WaitOnQueue.
 * Create keeps one instance in Bbh.CharacterHintFsm, and Destroy clears it and broadcasts
 * ScreenClosed.
 */
using System;
using System.Collections.Generic;
using BelviMex;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using BelviMex.CoreClasses;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BbhGame
{
	public class BbhCharacterHintFsm : LgFsm
	{
		//*************************************************************************
		//*************************BASES STATES
		//*************************************************************************
		private class BaseState : LgNguiFsmState<BbhCharacterHintFsm>
		{
		}




		//*************************************************************************
		//*************************INIT 
		//*************************************************************************
		private class InitState : BaseState
		{
			/// <summary>
			/// Loads the CharacterHint prefab from GuiMainBundle and parents it under
			/// BbhMainFsm._UiScreenRoot. It then resets the local position, rotation and scale so
			/// the panel sits at the root's origin whatever transform the prefab was saved with.
			/// </summary>
			protected override void EnterState()
			{
				base.EnterState();

				Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "CharacterHint", typeof(GameObject));
				GameObject go = AssetManager.InstantiatePrefab(prefab);
				go.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;
				
				// These UID lookups find objects inside the prefab that was just instantiated, so
				// they must come after InstantiatePrefab. Root alpha 0 and window scale zero keep
				// the panel invisible until AnimatingInState plays the fade and the scale-up.
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1430938741);
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1430938742);
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;
				parentFsm._MessageWindow = AssetManager.FindGameObjectByUID(1430938744);
				parentFsm._MessageWindow.transform.localScale = Vector3.zero;
				parentFsm._MessageLabel = AssetManager.FindGameObjectByUID(1430938745).GetComponent<UILabel>();
				parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(1430938746).GetComponent<UILabel>();
				parentFsm._Character01 = AssetManager.FindGameObjectByUID(1430938757);
				parentFsm._Character02 = AssetManager.FindGameObjectByUID(1430938758);
				parentFsm._Character03 = AssetManager.FindGameObjectByUID(1430938759);
				parentFsm._Character04 = AssetManager.FindGameObjectByUID(1430938760);
				parentFsm._Character05 = AssetManager.FindGameObjectByUID(1430938761);
				parentFsm._Character06 = AssetManager.FindGameObjectByUID(1430938762);
				parentFsm._Character07 = AssetManager.FindGameObjectByUID(1430938763);
				parentFsm._Character08 = AssetManager.FindGameObjectByUID(1430938764);
				parentFsm._Character09 = AssetManager.FindGameObjectByUID(1430938765);
				parentFsm._Pappy = AssetManager.FindGameObjectByUID(1430938766);
				
				// Dictionary.Add throws on a duplicate key, so this block can run only once per
				// instance. Leave later walks these entries to pick which portrait to show.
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
				
				SwapState(new WaitOnQueue());
			}
		}

		private class WaitOnQueue : BaseState
		{
			/// <summary>
			/// Counts seconds while hints are allowed. Each entry into this state creates a new
			/// WaitOnQueue, so the count starts at zero every time. Once it passes 1 second the
			/// queue is checked on every later frame, not once per second.
			/// </summary>
			float _CheckDelay;
			protected override void EnterState(){}
			
			protected override void FrameUpdate()
			{
				if(parentFsm.bCanShowHints)
				{
					_CheckDelay += Time.deltaTime;
					if(_CheckDelay > 1f)
					{
						// A null result means nothing is pending. A non-null message is added to
						// the back of the queue, so hints that AddToQueue added earlier still show
						// first.
						var message = Bbh.CharacterMessages.GetNextMessage();
						if(message != null)
						{
							Bbh.CharacterHintFsm.AddToQueue(
								message.Character, 
								message.Title,
								message.Message,
								message.DisplayTime
							);
						}
						
						// Only the front hint is taken here. Any others wait until
						// AnimatingOutState returns to a fresh WaitOnQueue, which adds at least
						// one more second between hints.
						if(parentFsm._CharacterHintList.Count > 0)
						{
							Leave(parentFsm._CharacterHintList[0]);
						}
					}
				}
			}
			
			/// <summary>
			/// Copies the front hint into the FSM's current-hint fields and fills in a default
			/// title if needed. It then shows only the matching portrait, writes both labels, pops
			/// the hint and starts animating in.
			/// </summary>
			void Leave(CharacterHint hint)
			{
				parentFsm._CharacterType = hint.characterType;
				parentFsm._TitleText = hint.titleText;
				
				// A null or empty title falls back to a localized title chosen by character type.
				// Ranger01 through Ranger09 share one key and CharacterType.Pappy uses another.
				// Any other type asserts and leaves the title empty.
				if(string.IsNullOrEmpty(hint.titleText))
				{
					string title = string.Empty;
					switch(parentFsm._CharacterType) 
					{
					case CharacterType.Ranger01:
						title = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
						break;
					case CharacterType.Ranger02:
						title = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
						break;
					case CharacterType.Ranger03:
						title = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
						break;
					case CharacterType.Ranger04:
						title = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
						break;
					case CharacterType.Ranger05:
						title = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
						break;
					case CharacterType.Ranger06:
						title = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
						break;
					case CharacterType.Ranger07:
						title = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
						break;
					case CharacterType.Ranger08:
						title = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
						break;
					case CharacterType.Ranger09:
						title = Bbh.Strings.Lookup("TITLE_RANGERSARAH");
						break;
					case CharacterType.Pappy:
						title = Bbh.Strings.Lookup("TITLE_PAPPY");
						break;
					default:
						DebugAssert(false, "Add support for this character type: "+parentFsm._CharacterType);
						break;
					}
					parentFsm._TitleText = title;
				}
				
				parentFsm._MessageText = hint.messageText;
				parentFsm._Duration = hint.duration;
				
				// The matching portrait is activated and placed at x = -3000, far to the left, so
				// Slide_Left_In can bring it into view. Every other portrait is deactivated, so a
				// type with no entry shows no portrait at all.
				foreach (KeyValuePair<CharacterType,GameObject> item in parentFsm._CharacterDict)
				{
					if(item.Key == parentFsm._CharacterType)
					{
						parentFsm._CurrentCharacterGo = item.Value;
						parentFsm._CurrentCharacterGo.SetActive(true);
						parentFsm._CurrentCharacterGo.transform.localPosition = new Vector3(-3000f,0f,0f);
					}
					else
					{
						item.Value.SetActive(false);
					}
					
				}
				
				parentFsm._TitleLabel.text = parentFsm._TitleText;
				parentFsm._MessageLabel.text = parentFsm._MessageText;

				// The hint is removed only after its values have been copied, so the list acts as
				// a first-in, first-out queue.
				parentFsm._CharacterHintList.RemoveAt(0);
				SwapState(new AnimatingInState());
			}
		}




		//*************************************************************************
		//*************************ANIMATING IN 
		//*************************************************************************
		private class AnimatingInState : BaseState
		{
			/// <summary>
			/// Each step plays one animation, delays the next frame update and hands over to the
			/// next step. The root fade, the portrait slide and the window scale-up are therefore
			/// spaced 0.25 s and then 0.5 s apart, and IdleState follows 0.25 s after the window.
			/// </summary>
			protected override void EnterState()
			{
				AnimationManager.PlayAnimation(parentFsm._MainRoot,BbhGuiAnimBank.Animations.Fade_In);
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
				DelayFrameUpdate(0.25f);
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
			/// Seconds left for the current hint, seeded from its duration. With the default 2.0
			/// from AddToQueue at 60 frames per second, this takes about 120 frames to reach zero.
			/// </summary>
			float _DurationDelay;
			protected override void EnterState()
			{
				_DurationDelay = parentFsm._Duration;
			}
			
			protected override void FrameUpdate()
			{
				// bDoDestroyMe is read only here, so a CloseThisScreen call made during any other
				// state takes effect only once a hint reaches IdleState.
				if(parentFsm.bDoDestroyMe)
				{
					bBlockInteraction = true;
					SwapState(null);
					parentFsm.Destroy();
				}
				
				WaitToLeave();
			}
			
			void WaitToLeave()
			{
				_DurationDelay -= Time.deltaTime;
				// The test is <= 0, so a hint with a zero or negative duration starts animating
				// out on its first idle frame.
				if(_DurationDelay <=0)
				{
					SwapState(new AnimatingOutState());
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
			/// All three out animations start on the same frame. After a 0.01 s delay the root's
			/// Animation component is polled every frame.
			/// </summary>
			protected override void EnterState()
			{
				base.EnterState();
				AnimationManager.PlayAnimation(parentFsm._CurrentCharacterGo, BbhGuiAnimBank.Animations.Slide_Left_Out);
				AnimationManager.PlayAnimation(parentFsm._MessageWindow, BbhGuiAnimBank.Animations.ScaleDown_SuperFast);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			void WaitOnAnimation()
			{
				// Only the root fade is awaited; the portrait and window animations are not
				// checked before the next hint can start.
				if(!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
				{
					SwapState(new WaitOnQueue());
				}
			}
		}


		//*************************************************************************
		//*************************DATA
		//*************************************************************************
		public bool bCanShowHints;
		/// <summary>
		/// Set by CloseThisScreen and acted on only by IdleState.
		/// </summary>
		private bool bDoDestroyMe;
		
		/// <summary>
		/// Fields of the hint being shown, copied from the queue by WaitOnQueue.Leave.
		/// </summary>
		private CharacterType _CharacterType;
		private string _TitleText;
		private string _MessageText;
		private float _Duration;
		
		/// <summary>
		/// The instantiated panel, found by UID; Destroy destroys it.
		/// </summary>
		private GameObject _MainPrefab;
		private GameObject _MainRoot;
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
		/// <summary>
		/// Maps each CharacterType to its portrait; filled once by InitState.
		/// </summary>
		private Dictionary<CharacterType,GameObject> _CharacterDict = new Dictionary<CharacterType, GameObject>();
		
		private class CharacterHint : LgBaseClass
		{
			public CharacterType characterType;
			public string titleText;
			public string messageText;
			public float duration;
		}
		/// <summary>
		/// The pending hints, in order; AddToQueue appends to it and WaitOnQueue.Leave removes from
		/// the front.
		/// </summary>
		private List<CharacterHint> _CharacterHintList = new List<CharacterHint>();




		//*************************************************************************
		//*************************CONSTRUCTOR 
		//*************************************************************************
		private BbhCharacterHintFsm()
		{
			// The constructor is private, so the only way to get an instance is through Create.
			SwapState(new InitState());
		}
		




		//*************************************************************************
		//*************************PUBLIC STATIC METHOD 
		//*************************************************************************
		public static BbhCharacterHintFsm Create() 
		{
			// Builds an instance only when Bbh.CharacterHintFsm is null; otherwise it returns the
			// existing one. Destroy resets the field so a later call builds again.
			if (Bbh.CharacterHintFsm == null)
			{
				Bbh.CharacterHintFsm = new BbhCharacterHintFsm();
			}
			
			return Bbh.CharacterHintFsm;
		}
		
		
		
		
		//*************************************************************************
		//*************************PUBLIC
		//*************************************************************************
		public void AddToQueue(CharacterType characterType,string titleText,string messageText,float duration = 2.0f)
		{
			// A null or empty titleText makes Leave use the character's default title. With
			// duration left at 2.0, the hint stays idle for two seconds.
			CharacterHint hint = new CharacterHint();
			hint.characterType = characterType;
			hint.titleText = titleText;
			hint.messageText = messageText;
			hint.duration = duration;
			
			if(hint != null && _CharacterHintList != null)
			{
				_CharacterHintList.Add(hint);
			}
		}
		
		public void CloseThisScreen() 
		{
			// Only raises a flag; the panel is torn down the next time IdleState runs its frame
			// update.
			bDoDestroyMe = true;
		}
		
		/// <summary>
		/// Destroys the panel, tells AssetManager that assets were deleted and clears the static
		/// field so Create can build again. It then broadcasts ScreenClosed with false.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			
			Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();
			Bbh.CharacterHintFsm = null;
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhCharacterHintFsm>(), false), false);
		}
		
		
	}
}
