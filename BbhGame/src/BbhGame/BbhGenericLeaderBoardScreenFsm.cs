/*
 * Builds and runs a single leaderboard popup as a state machine that loads its prefab, slides it
 * in, lets the player switch the leaderboard filter, then slides out and tears itself down.
 * Control moves from InitState to AnimateInState, IdleState and AnimatingOutState, each swap made
 * by the current state. The states share the outer machine's cached scene objects and a helper
 * machine, which holds the active filter and is told of each change before the button highlights
 * are updated. Only one instance exists at a time, kept in Bbh.GenericLeaderboardScreenFsm and
 * cleared on Destroy.
 */
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
	public class BbhGenericLeaderBoardScreenFsm : LgFsm
	{
		private GenericLeaderBoardScreenHelperFsm _HelperFsm;

		private GameObject _MainPrefab;

		private GameObject _MainRoot;

		private GameObject _Fade;

		private GameObject _CloseButton;

		private UISprite _FilterBgSprite;

		private UIGrid _FilterButtonGrid;

		private GameObject _FilterButton_Hunts;

		private GameObject _FilterButton_Level;

		private GameObject _FilterButton_Stars;

		private GameObject _FilterButton_HuntScore;

		private GameObject _FilterButton_SafariTrophies;

		/// <summary>
		/// Filled by InitState with the Hunts, Level, Stars and HuntScore buttons, in that order.
		/// </summary>
		private System.Collections.Generic.List<GameObject> _FilterButtonList = new System.Collections.Generic.List<GameObject>();

		/// <summary>
		/// Private so instances come only from Create; the machine starts in InitState, which loads
		/// the screen at once.
		/// </summary>
		private BbhGenericLeaderBoardScreenFsm()
		{
			SwapState((LgFsmStateBase)new InitState());
		}

		/// <summary>
		/// Returns the live instance if one exists, so repeated calls never open a second screen;
		/// after Destroy clears the static slot, the next call builds a fresh screen.
		/// </summary>
		public static BbhGenericLeaderBoardScreenFsm Create()
		{
			if ((object)Bbh.GenericLeaderboardScreenFsm == null)
			{
				Bbh.GenericLeaderboardScreenFsm = new BbhGenericLeaderBoardScreenFsm();
			}
			return Bbh.GenericLeaderboardScreenFsm;
		}

		public void UpdatePlayerIcon()
		{
			// The helper exists only once InitState has run, so a call before that does nothing.
			if ((object)_HelperFsm != null)
			{
				_HelperFsm.UpdatePlayerIcon();
			}
		}

		public override void Destroy()
		{
			// Teardown order: base cleanup, destroying the instantiated prefab, telling the asset
			// manager, clearing the singleton slot so Create can rebuild, destroying the helper,
			// and finally announcing the screen as closed.
			base.Destroy();
			UnityEngine.Object.Destroy(_MainPrefab);
			base.AssetManager.NotifyAssetsDeleted();
			Bbh.GenericLeaderboardScreenFsm = null;
			if ((object)_HelperFsm != null)
			{
				_HelperFsm.DestroySafe();
			}
			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhGenericLeaderBoardScreenFsm>(), false), false);
		}

		private class BaseState : LgNguiFsmState<BbhGenericLeaderBoardScreenFsm>
		{
			/// <summary>
			/// The helper is told of the new filter first, then each button's "Selected" child is
			/// set so only the matching button shows as selected. An unsupported filter raises a
			/// debug assert and leaves every highlight off.
			/// </summary>
			protected void SetSelectedFilterHighlight(LeaderboardFilter filter)
			{
				base.parentFsm._HelperFsm.SetFilter(filter);
				bool active = false;
				bool active2 = false;
				bool active3 = false;
				bool active4 = false;
				bool active5 = false;
				switch (filter)
				{
				case LeaderboardFilter.Stars:
					active3 = true;
					break;
				case LeaderboardFilter.Level:
					active2 = true;
					break;
				case LeaderboardFilter.Hunts:
					active = true;
					break;
				case LeaderboardFilter.HuntScore:
					active4 = true;
					break;
				case LeaderboardFilter.SafariTrophies:
					active5 = true;
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this filter type: " + filter, 2);
					break;
				}
				LgBaseClass.GameObjectFindChild(base.parentFsm._FilterButton_Hunts, "Selected").SetActive(active);
				LgBaseClass.GameObjectFindChild(base.parentFsm._FilterButton_Level, "Selected").SetActive(active2);
				LgBaseClass.GameObjectFindChild(base.parentFsm._FilterButton_Stars, "Selected").SetActive(active3);
				LgBaseClass.GameObjectFindChild(base.parentFsm._FilterButton_HuntScore, "Selected").SetActive(active4);
				LgBaseClass.GameObjectFindChild(base.parentFsm._FilterButton_SafariTrophies, "Selected").SetActive(active5);
			}
		}

		private class InitState : BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();
				// Loads the screen prefab from the GUI bundle and parents it under the shared UI
				// root with an identity local transform, so it keeps the root's layout.
				Object original = base.AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "GenericLeaderBoard", typeof(GameObject));
				GameObject gameObject = base.AssetManager.InstantiatePrefab(original);
				gameObject.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localRotation = Quaternion.identity;
				gameObject.transform.localScale = Vector3.one;
				// Scene objects are looked up by fixed asset UIDs rather than by path, so these
				// numbers must match the prefab.
				base.parentFsm._MainPrefab = base.AssetManager.FindGameObjectByUID(1449252868);
				base.parentFsm._MainRoot = base.AssetManager.FindGameObjectByUID(1449252869);
				// Parks the content 5000 units below its parent and zeroes the fade's alpha, so
				// nothing shows until AnimateInState runs its animations.
				base.parentFsm._MainRoot.transform.localPosition = new Vector3(0f, -5000f, 0f);
				base.parentFsm._Fade = base.AssetManager.FindGameObjectByUID(1449252870);
				base.parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0f;
				base.parentFsm._CloseButton = base.AssetManager.FindGameObjectByUID(1449252874);
				base.parentFsm._FilterBgSprite = base.AssetManager.FindGameObjectByUID(1449252878).GetComponent<UISprite>();
				base.parentFsm._FilterButtonGrid = base.AssetManager.FindGameObjectByUID(1449260027).GetComponent<UIGrid>();
				base.parentFsm._FilterButton_Hunts = base.AssetManager.FindGameObjectByUID(1449252876);
				base.parentFsm._FilterButton_Level = base.AssetManager.FindGameObjectByUID(1449252875);
				base.parentFsm._FilterButton_Stars = base.AssetManager.FindGameObjectByUID(1449252877);
				base.parentFsm._FilterButton_HuntScore = base.AssetManager.FindGameObjectByUID(1449677058);
				base.parentFsm._FilterButton_SafariTrophies = base.AssetManager.FindGameObjectByUID(1454628283);
				base.parentFsm._FilterButtonList.Add(base.parentFsm._FilterButton_Hunts);
				base.parentFsm._FilterButtonList.Add(base.parentFsm._FilterButton_Level);
				base.parentFsm._FilterButtonList.Add(base.parentFsm._FilterButton_Stars);
				base.parentFsm._FilterButtonList.Add(base.parentFsm._FilterButton_HuntScore);
				// Each tunable defaults to true when passed here. A disabled filter hides its
				// button and takes 85 from the background height; with two disabled, the
				// background is 170 shorter. Stars has no tunable and always stays visible.
				if (!Bbh.GameTunables.TryGetValue<bool>("LeaderBoardEnabled_HuntsPlayed", true))
				{
					base.parentFsm._FilterBgSprite.height = base.parentFsm._FilterBgSprite.height - 85;
					base.parentFsm._FilterButton_Hunts.SetActive(false);
				}
				if (!Bbh.GameTunables.TryGetValue<bool>("LeaderBoardEnabled_PlayerLevel", true))
				{
					base.parentFsm._FilterBgSprite.height = base.parentFsm._FilterBgSprite.height - 85;
					base.parentFsm._FilterButton_Level.SetActive(false);
				}
				if (!Bbh.GameTunables.TryGetValue<bool>("LeaderBoardEnabled_HuntScore", true))
				{
					base.parentFsm._FilterBgSprite.height = base.parentFsm._FilterBgSprite.height - 85;
					base.parentFsm._FilterButton_HuntScore.SetActive(false);
				}
				if (!Bbh.GameTunables.TryGetValue<bool>("LeaderBoardEnabled_SafariTrophies", true))
				{
					base.parentFsm._FilterBgSprite.height = base.parentFsm._FilterBgSprite.height - 85;
					base.parentFsm._FilterButton_SafariTrophies.SetActive(false);
				}
				// Re-lays out the grid after hiding buttons so the remaining ones close up the
				// gaps.
				base.parentFsm._FilterButtonGrid.Reposition();
				base.parentFsm._HelperFsm = new GenericLeaderBoardScreenHelperFsm(base.parentFsm);
				// SetFirst runs after a 0.1 delay rather than in this frame.
				DelayFrameUpdate(0.1f);
				SetFrameUpdateHandler(SetFirst);
			}

			private void SetFirst()
			{
				// Safari trophies is the starting filter when enabled; otherwise Stars, which
				// cannot be disabled, is used.
				if (Bbh.GameTunables.TryGetValue<bool>("LeaderBoardEnabled_SafariTrophies", true))
				{
					SetSelectedFilterHighlight(LeaderboardFilter.SafariTrophies);
				}
				else
				{
					SetSelectedFilterHighlight(LeaderboardFilter.Stars);
				}
				SwapState(new LgFsmHelperStates.DelaySwapState(new AnimateInState(), 0.01f));
			}
		}

		private class AnimateInState : BaseState
		{
			protected override void EnterState()
			{
				// The fade and slide-in play together; IdleState follows after 0.5, so no button
				// responds until then.
				base.AnimationManager.PlayAnimation(base.parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In, false, false);
				base.AnimationManager.PlayAnimation(base.parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In, false, false);
				SwapState(new LgFsmHelperStates.DelaySwapState(new IdleState(), 0.5f));
			}
		}

		private class IdleState : BaseState
		{
			/// <summary>
			/// Seconds since entering idle or since the last accepted filter change, capped at 2.
			/// It starts at 0, so filter clicks are ignored for the first 2 seconds of idle.
			/// </summary>
			private float filterDelay;

			protected override void EnterState()
			{
				// Click handlers are bound only here, so buttons do nothing during loading and
				// animation.
				SetClickHandler(base.parentFsm._CloseButton, ClickedButton_Close);
				SetClickHandler(base.parentFsm._FilterButton_Stars, ClickedButton_Stars);
				SetClickHandler(base.parentFsm._FilterButton_Level, ClickedButton_Level);
				SetClickHandler(base.parentFsm._FilterButton_Hunts, ClickedButton_Hunts);
				SetClickHandler(base.parentFsm._FilterButton_HuntScore, ClickedButton_HuntScore);
				SetClickHandler(base.parentFsm._FilterButton_SafariTrophies, ClickedButton_Safari);
			}

			protected override void FrameUpdate()
			{
				// Stops counting at 2 because only reaching 2 matters to the click checks.
				if (filterDelay < 2f)
				{
					filterDelay += Time.deltaTime;
				}
			}

			private void ClickedButton_Close(GameObject go)
			{
				// Close is not throttled by filterDelay; it flashes the button and starts the exit
				// at once.
				base.AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
				SwapState(new AnimatingOutState());
			}

			private void ClickedButton_Safari(GameObject go)
			{
				// Clicking the filter already shown does nothing and does not reset the timer. An
				// accepted switch resets it, so the next switch waits another 2 seconds; a click
				// at 1.5 seconds after a switch is dropped. The other filter handlers below follow
				// the same rule.
				if (base.parentFsm._HelperFsm.CurrentFilter() != LeaderboardFilter.SafariTrophies && filterDelay >= 2f)
				{
					filterDelay = 0f;
					base.AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					SetSelectedFilterHighlight(LeaderboardFilter.SafariTrophies);
				}
			}

			private void ClickedButton_Stars(GameObject go)
			{
				if (base.parentFsm._HelperFsm.CurrentFilter() != LeaderboardFilter.Stars && filterDelay >= 2f)
				{
					filterDelay = 0f;
					base.AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					SetSelectedFilterHighlight(LeaderboardFilter.Stars);
				}
			}

			private void ClickedButton_Level(GameObject go)
			{
				if (base.parentFsm._HelperFsm.CurrentFilter() != LeaderboardFilter.Level && filterDelay >= 2f)
				{
					filterDelay = 0f;
					base.AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					SetSelectedFilterHighlight(LeaderboardFilter.Level);
				}
			}

			private void ClickedButton_Hunts(GameObject go)
			{
				if (base.parentFsm._HelperFsm.CurrentFilter() != LeaderboardFilter.Hunts && filterDelay >= 2f)
				{
					filterDelay = 0f;
					base.AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					SetSelectedFilterHighlight(LeaderboardFilter.Hunts);
				}
			}

			private void ClickedButton_HuntScore(GameObject go)
			{
				if (base.parentFsm._HelperFsm.CurrentFilter() != LeaderboardFilter.HuntScore && filterDelay >= 2f)
				{
					filterDelay = 0f;
					base.AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out, false, false);
					SetSelectedFilterHighlight(LeaderboardFilter.HuntScore);
				}
			}
		}

		private class AnimatingOutState : BaseState
		{
			protected override void EnterState()
			{
				// Exit mirrors AnimateInState: fade out and slide to the bottom together.
				base.AnimationManager.PlayAnimation(base.parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, false, false);
				base.AnimationManager.PlayAnimation(base.parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out, false, false);
				// WaitOnAnimation starts after a 0.01 delay, then runs each frame.
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}

			private void WaitOnAnimation()
			{
				// Waits until both the slide and the fade Animation components have stopped.
				if (!base.parentFsm._MainRoot.GetComponent<Animation>().isPlaying && !base.parentFsm._Fade.GetComponent<Animation>().isPlaying)
				{
					// The handler is removed before Destroy so this check cannot run again and
					// destroy the screen twice.
					SetFrameUpdateHandler(null);
					base.parentFsm.Destroy();
				}
			}
		}
	}
}
