/*
 * Shows a board-transition overlay that slides boards in and out over the screen, with a hint or
 * hunt objectives, a progress bar and a start-hunt button. Only one instance exists at a time,
 * held in Bbh.BoardTransition. InitState loads the prefab from GuiMainBundle and caches its child
 * objects. After a short delay, IdleState polls every frame: it plays the In or Out animation to
 * match _bShowBoards, updates the progress bar and the button, and sets _bBoardsViewable. Callers
 * only set flags and labels through ShowBoardTransition, SetForHunt and EnableHuntStartButton;
 * IdleState acts on them. Destroy removes the prefab and broadcasts ScreenClosed.
 */
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using UnityEngine;

namespace BbhGame
{
	public class BbhBoardTransitionFsm : LgFsm
	{
		//--------------------------------------------------------------
		static public float _CurrentProgress = 0;
		/// <summary>
		/// True while the boards are wanted or any board animation is playing; false only after the
		/// Out animation has finished.
		/// </summary>
		bool _bBoardsViewable;
		//--------------------------------------------------------------
		bool bSetForHunt;
		/// <summary>
		/// A request flag, so that IdleState can show the button even if it was hidden when the
		/// request came in.
		/// </summary>
		bool _bShowStartButton;
		/// <summary>
		/// The wanted board state; IdleState compares it with the last animation it played.
		/// </summary>
		bool _bShowBoards;
		GameObject _MainPrefab;
		GameObject _MainRoot;
		GameObject _BoardAnimObj;
		UISlider _Progressbar;
		UILabel _HintLabel;

		GameObject _Hunt_TitleLabel;
		GameObject _Hunt_ObjectiveBg;
		GameObject _NormalRoot;
		GameObject _HuntRoot;
		UILabel _Hunt_ObjectiveLabel;
		GameObject _Hunt_StartButton;
		GameObject _Hunt_Texture;

		//--------------------------------------------------------------
		public BbhBoardTransitionFsm()
		{
			SwapState (new InitState ());

		}
		//--------------------------------------------------------------
		static public BbhBoardTransitionFsm Create()
		{
			if(Bbh.BoardTransition == null)
			{
				Bbh.BoardTransition = new BbhBoardTransitionFsm();
			}
			return Bbh.BoardTransition;
		}

		public bool AreBoardsViewable()
		{
			return _bBoardsViewable;
		}
		//--------------------------------------------------------------
		public void ShowBoardTransition(bool b, string hintText = "")
		{
			// The hint changes only on a hidden-to-shown request; an empty hintText picks a random
			// hint, and repeated show calls keep the current hint.
			if(b && !_bShowBoards)
			{
				if(hintText != string.Empty)
				{
					SetHintLabel(hintText);
				}
				else
				{
					SetHintLabel(HintsData.GetRandomHint());
				}
			}
			_bShowBoards = b;
		}

		public void SetHintLabel(string hint)
		{
			if(_HintLabel != null)
			{
				_HintLabel.text = hint;
			}
		}

		public void SetForHunt(bool bSet)
		{
			LgBaseClass.LogError("Setting for hunt: "+ bSet);
			bSetForHunt = bSet;
			if(_NormalRoot != null)
			{
				_NormalRoot.SetActive(!bSetForHunt);
			}
			// Without a current hunt, only the normal root is switched.
			if(Bbh.CurrentHunt.HuntInfo != null)
			{
				if(_HuntRoot != null)
				{
					_HuntRoot.SetActive(bSetForHunt);
				}
				if(_Hunt_ObjectiveLabel != null)
				{
					_Hunt_TitleLabel.SetActive(true);
					_Hunt_ObjectiveBg.SetActive(true);
					// NGUI markup: a hex colour tag and [i] italics, closed by [-] and [/i].
					string primary = "- [FFFF66][i]"+Bbh.CurrentHunt.HuntInfo.GetPrimaryObjective().Description+"[-][/i]";
					string secondary = "- [FFFF66][i]"+Bbh.CurrentHunt.HuntInfo.GetSecondaryObjective().Description+"[-][/i]";
					string activeSpecialObjective = string.Empty;
					string activeMonsterBuckObjective = string.Empty;
					LgJsonArray<BbhAreaUpdaterFsm.SpecialAnimalSpawnData> result = Bbh.AreaFsm.GetSpecialAnimalStatus(Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId);

					// Takes the first active special animal whose spawn location resolves to this
					// same hunt.
					for(int i = 0; i < result.Count; i++)
					{
						if(result[i].IsActive)
						{
							HuntData.HuntInfo hunt = HuntData.GetHuntById(result[i].SpawnLocation);
							if(hunt.UniqueId == Bbh.CurrentHunt.HuntInfo.UniqueId)
							{
								activeSpecialObjective = "- [i][FF6600]"+ result[i].ObjectiveText +"[-][/i]";
								break;
							}
						}
					}
					BbhAreaUpdaterFsm.MonsterBuckSpawnData data = Bbh.AreaFsm.GetAreaMonsterBuckStatus(Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId);
					// The monster-buck line is added only when it is active and spawned at this
					// hunt.
					if(data.IsActive && data.SpawnLocation == Bbh.CurrentHunt.HuntInfo.UniqueId)
					{
						activeMonsterBuckObjective = "- [i][FF6600]"+Bbh.Strings.Lookup("PREVIEW_OBJECTIVE_SPECIAL_DESCRIPTION")+" "+ AnimalData.GetAnimalByType(data.MonsterType).DisplayName+".[-][/i]";
					}
					string hintText = primary +"\n"+ secondary;
					// Special and monster-buck lines are added only when Bbh.SafariModeFsm exists;
					// for example, the text becomes "primary\nsecondary\nspecial".
					bool bIsSafari = true;
					if(Bbh.SafariModeFsm == null)
					{
						bIsSafari = false;
					}
					if(bIsSafari)
					{
						if(activeSpecialObjective != string.Empty)
						{
							hintText += "\n"+ activeSpecialObjective;
						}
						if(activeMonsterBuckObjective != string.Empty)
						{
							hintText += "\n"+ activeMonsterBuckObjective;
						}
					}
					_Hunt_ObjectiveLabel.text = hintText;

					if(_Hunt_Texture != null)
					{
						string localTexName = string.Empty;
						// Areas not listed here log an error.
						switch(Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId)
						{
							case "Area_0001":
								localTexName = "ui_dialog_bg_wv";
								break;
							case "Area_0002":
								localTexName = "ui_dialog_bg_wv";
								break;
							case "Area_0003":
								localTexName = "ui_dialog_bg_il";
								break;
							case "Area_0004":
								localTexName = "ui_dialog_bg_bc";
								break;
							case "Area_0005":
								localTexName = "ui_dialog_bg_mn";
								break;
							default:
								LgBaseClass.LogError("Add texture support for this area: "+ Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId);
								break;
						}
						// Picks the texture by name from the LgMaterialHolder list; if none
						// matches, the UITexture keeps its current texture.
						Texture[] texHolder = _Hunt_Texture.GetComponent<LgMaterialHolder>().textures;
						for(int i = 0; i < texHolder.Length; i++)
						{
							if(texHolder[i].name == localTexName)
							{
								_Hunt_Texture.GetComponent<UITexture>().mainTexture = texHolder[i];
								break;
							}
						}
					}
				}
			}
		}

		public void EnableHuntStartButton()
		{
			// The flag is set even if the button is not cached yet, so IdleState shows it once it
			// is.
			_bShowStartButton = true;
			if(_Hunt_StartButton != null)
			{
				Bbh.ScreenBlockerFsm.EnableBlocker(false, false, string.Empty);
				_Hunt_StartButton.SetActive(true);
				_Hunt_StartButton.transform.localPosition = new Vector3(0, 0, 0);
			}
		}

		//--------------------------------------------------------------
		public override void Destroy()
		{
			// Cleared before base.Destroy and before the prefab is removed.
			_bShowBoards = false;
			base.Destroy();
			GameObject.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();
			Bbh.BoardTransition = null;
			// Broadcast after the singleton reference is cleared.
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhBoardTransitionFsm>(), false));
		}

		//--------------------------------------------------------------
		class BaseState : LgNguiFsmState<BbhBoardTransitionFsm>
		{
		}

		//--------------------------------------------------------------
		class InitState : BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();
				// Instantiates the prefab under the UI screen root and resets its local transform,
				// so it sits exactly on that root.
				Object BoardPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "BoardTransition", typeof(GameObject));
				GameObject BoardObject = AssetManager.InstantiatePrefab(BoardPrefab);
				BoardObject.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				BoardObject.transform.localPosition = Vector3.zero;
				BoardObject.transform.localRotation = Quaternion.identity;
				BoardObject.transform.localScale = Vector3.one;

				//-------------------------------------------------------
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(0x54F8AD09);
				int LayerID = LayerMask.NameToLayer("GUI_Transition");
				// Sets the whole prefab onto the GUI_Transition layer.
				NGUITools.SetLayer (parentFsm._MainPrefab, LayerID);

				//-------------------------------------------------------
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(0x54F8AD0A);
				parentFsm._BoardAnimObj = AssetManager.FindGameObjectByUID(0x54F8AD0B); 
				parentFsm._Progressbar = AssetManager.FindGameObjectByUID(0x5507400A).GetComponent<UISlider>(); 
				parentFsm._HintLabel = AssetManager.FindGameObjectByUID(0x553FFE39).GetComponent<UILabel>(); 
				parentFsm._HintLabel.text = string.Empty;

				parentFsm._NormalRoot = AssetManager.FindGameObjectByUID(0x55C1A4B8);
				parentFsm._HuntRoot = AssetManager.FindGameObjectByUID(0x55C1A4B9);
				parentFsm._Hunt_ObjectiveLabel = AssetManager.FindGameObjectByUID(0x55C1A4BA).GetComponent<UILabel>(); 
				parentFsm._Hunt_ObjectiveLabel.text = string.Empty;
				parentFsm._Hunt_StartButton = AssetManager.FindGameObjectByUID(0x55C1A4BB); 
				// The start button and the hunt title and background stay hidden until
				// EnableHuntStartButton or SetForHunt turns them on.
				parentFsm._Hunt_StartButton.SetActive(false);
				parentFsm._Hunt_Texture = AssetManager.FindGameObjectByUID(0x55C24BF3); 

				parentFsm._Hunt_TitleLabel = AssetManager.FindGameObjectByUID(0x55C37B9D);
				parentFsm._Hunt_ObjectiveBg = AssetManager.FindGameObjectByUID(0x55C37B9E);

				parentFsm._Hunt_TitleLabel.SetActive(false);
				parentFsm._Hunt_ObjectiveBg.SetActive(false);

				// Moves to IdleState after a 0.01-second DelaySwapState.
				SwapState(new DelaySwapState(new IdleState(), 0.01f));
			}
		}

		//--------------------------------------------------------------
		class IdleState : BaseState
		{
			AnimatedAlpha _AnimatedAlpha;
			float targetAlpha;
			float currentAlpha;
			float deltaTime;
			bool _bshowing = false;
			protected override void EnterState()
			{
				// A click hides the button, clears the request flag and broadcasts
				// HuntReadyClicked.
				SetClickHandler(parentFsm._Hunt_StartButton, ClickedButton_StartHunt);
			}
			void ClickedButton_StartHunt(GameObject go)
			{
				parentFsm._bShowStartButton = false;
				Bbh.SoundPlayer.ButtonClick();
				go.SetActive(false);
				BroadcastMessage(BbhFsmMessages.HuntHud.HuntReadyClicked.Create());
			}
			protected override void FrameUpdate()
			{
				// While the start button is visible, the progress bar is hidden; otherwise it is
				// shown only for progress above 0.
				if(parentFsm._Hunt_StartButton.activeSelf)
				{
					parentFsm._Progressbar.gameObject.SetActive(false);
				}
				else
				{
					if(parentFsm._bShowStartButton)
					{
						parentFsm._Hunt_StartButton.SetActive(true);
					}
					if(_CurrentProgress > 0.0f)
					{
						parentFsm._Progressbar.gameObject.SetActive(true);
						parentFsm._Progressbar.value = _CurrentProgress;
					}
					else
					{
						parentFsm._Progressbar.gameObject.SetActive(false);
					}
				}
				// A new animation starts only when none is playing, and _bshowing changes only
				// then. For example, show then hide at once: In plays to the end, then Out starts
				// on a later frame.
				if(parentFsm._bShowBoards != _bshowing)
				{
					if(parentFsm._bShowBoards && !parentFsm._BoardAnimObj.GetComponent<Animation>().isPlaying)
					{
						_bshowing = parentFsm._bShowBoards;
						AnimationManager.PlayAnimation(parentFsm._BoardAnimObj, BbhGuiAnimBank.Animations.BoardTransition_In, false, false);
					}
					else if(!parentFsm._bShowBoards && !parentFsm._BoardAnimObj.GetComponent<Animation>().isPlaying)
					{
						_bshowing = parentFsm._bShowBoards;
						AnimationManager.PlayAnimation(parentFsm._BoardAnimObj, BbhGuiAnimBank.Animations.BoardTransition_Out, false, false);
						_CurrentProgress = 0.0f;
					}
				}
				// Unused assets are unloaded at most once per request, and only while the boards
				// are viewable.
				if(parentFsm._BoardAnimObj.GetComponent<Animation>() != null)
				{
					if(!parentFsm._bShowBoards && !parentFsm._BoardAnimObj.GetComponent<Animation>().isPlaying)
					{
						parentFsm._bBoardsViewable = false;
					}
					else
					{
						parentFsm._bBoardsViewable = true;
						if(Bbh.bNeedToUnloadAssetsOnNextTransition)
						{
							Bbh.bNeedToUnloadAssetsOnNextTransition = false;
							Resources.UnloadUnusedAssets ();
						}
					}
				}
			}
		}

		//--------------------------------------------------------------
		class AnimatingOutState : BaseState
		{
			/// <summary>
			/// Entering this state destroys the whole FSM.
			/// </summary>
			protected override void EnterState()
			{
				parentFsm.Destroy();
			}
		}
	}
}
