using UnityEngine;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
	/// <summary>
	/// Screen state machine for the park's hunt map. Only one instance lives at a time, held in
	/// Bbh.HuntMapScreenFsm; use Create rather than the constructor. The map shows one node per
	/// hunt (found by the hunt's MapNodeId), lets the player move between unlocked nodes and opens
	/// the hunt preview for the node they stand on. Panning, zooming, the player marker and the
	/// blur belong to its HuntMapHelperFsm. While the player progression has story steps for the
	/// map, the map waits on them before it takes clicks. Once it does, a player with the XP for
	/// the next level levels up, and a player back from a safari sees its leaderboard.
	/// </summary>
	public class BbhHuntMapScreenFsm : LgFsm
	{
		#region Data
		/// <summary>
		/// One hunt's node on the map.
		/// </summary>
		private class MapNode
		{
			public HuntData.HuntInfo HuntInfo;
			public GameObject NodeGo;
			public MapNodeHelper NodeHelper;
		}

		private HuntMapHelperFsm _HelperFsm;

		/// <summary>
		/// Set by CloseThisScreen; every state polls it and starts the close.
		/// </summary>
		private bool bDoDestroyMe = false;

		/// <summary>
		/// True while the map must ask the player progression whether it still holds the map
		/// (WaitOnHuntScreenLoaded). It is set on every load and again by
		/// ResetHuntMapLoadingBlocker, and cleared once the progression lets the map go.
		/// </summary>
		private bool _bHuntMapLoadingBlocker = true;

		private GameObject _MainPrefab;
		private GameObject _UserPositionRoot;

		private List<MapNode> _MapNodeList = new List<MapNode>();

		/// <summary>
		/// The progression destination the node highlights were last set for.
		/// </summary>
		private string _ShownDestination = string.Empty;
		#endregion Data

		#region Initialization
		private BbhHuntMapScreenFsm()
		{
			SwapState(new InitState());
		}

		/// <summary>
		/// Returns the existing screen when one is open, so calling this twice does not load the
		/// map twice.
		/// </summary>
		public static BbhHuntMapScreenFsm Create()
		{
			if (Bbh.HuntMapScreenFsm == null)
			{
				Bbh.HuntMapScreenFsm = new BbhHuntMapScreenFsm();
			}
			return Bbh.HuntMapScreenFsm;
		}
		#endregion Initialization

		#region Use
		/// <summary>
		/// Only raises a flag. The close itself happens on the next frame update of whatever state
		/// the map is in.
		/// </summary>
		public void CloseThisScreen()
		{
			bDoDestroyMe = true;
		}

		/// <summary>
		/// A new area was unlocked, so its hunts' nodes open up.
		/// </summary>
		public void NewAreaUpdate()
		{
			SetNodes();
		}

		/// <summary>
		/// A monster spawned. The progression may point its destination at the monster's hunt, so
		/// the node highlights are read again.
		/// </summary>
		public void NewMonstersUpdate()
		{
			SetNodes();
		}

		/// <summary>
		/// Screens opened over the map block its scroll and pinch zoom; the map lets it go again
		/// when they close.
		/// </summary>
		public void BlockMapZoom(bool bBlock)
		{
			if (_HelperFsm != null)
			{
				_HelperFsm.bBlockZoom = bBlock;
			}
		}

		/// <summary>
		/// Ramps the map camera's blur in or out, for screens opened over the map.
		/// </summary>
		public void Blur(bool bBlur)
		{
			if (_HelperFsm != null)
			{
				_HelperFsm.bBlur = bBlur;
			}
		}

		/// <summary>
		/// Shows the player's chosen icon decoration on the map's player marker.
		/// </summary>
		public void SetPlayerIcon()
		{
			if (_UserPositionRoot != null)
			{
				IconData.IconInfo decoIcon = IconData.GetIconById(Bbh.CurrentPlayer.CurrentIconId);
				GameObject iconDeco = LgBaseClass.GameObjectFindChild(_UserPositionRoot, "IconDeco");
				if (iconDeco != null)
				{
					for (int j = 0; j < iconDeco.transform.childCount; j++)
					{
						GameObject iconDecoGo = iconDeco.transform.GetChild(j).gameObject;
						iconDecoGo.SetActive(decoIcon != null && iconDecoGo.name == decoIcon.ImageName);
					}
				}
			}
		}

		/// <summary>
		/// The safari button lives on the menu HUD and shows only while the hunt map exists and a
		/// safari event runs, so it is refreshed whenever either changes.
		/// </summary>
		public void SetSafariButton()
		{
			if (Bbh.MenuHudFsm != null)
			{
				Bbh.MenuHudFsm.SetSafariTicket();
			}
		}

		/// <summary>
		/// Opens the safari entrance over the map, unless a safari is already running. Starting the
		/// safari from there is the entrance's own business.
		/// </summary>
		public void ShowSafariEntrance()
		{
			if (Bbh.SafariModeFsm == null)
			{
				BbhSafariEntranceFsm.Create();
				BlockMapZoom(true);
			}
		}

		/// <summary>
		/// Makes the map ask the player progression again whether it holds the map, so a story
		/// step queued while the map is open gets its turn.
		/// </summary>
		public void ResetHuntMapLoadingBlocker()
		{
			_bHuntMapLoadingBlocker = true;
		}
		#endregion Use

		#region Map Nodes
		/// <summary>
		/// A node is highlighted as a place to go. While the progression names a destination only
		/// that hunt's node glows; otherwise every unlocked node other than the one the player
		/// stands on does.
		/// </summary>
		internal static bool IsNodeHighlighted(HuntData.HuntInfo hunt, string destination, string currentPosition)
		{
			bool bHighlighted = false;
			if (!string.IsNullOrEmpty(destination))
			{
				bHighlighted = hunt.UniqueId == destination;
			}
			else
			{
				bHighlighted = hunt.IsUnlocked() && hunt.UniqueId != currentPosition;
			}
			return bHighlighted;
		}

		/// <summary>
		/// Finds each hunt's node by its MapNodeId. Hunts without a node id have no place on the
		/// map and are left out, as are ids this map prefab does not hold.
		/// </summary>
		private void FindNodes()
		{
			List<HuntData.HuntInfo> hunts = HuntData.GetAllHuntInfos();
			for (int i = 0; i < hunts.Count; i++)
			{
				if (!string.IsNullOrEmpty(hunts[i].MapNodeId))
				{
					GameObject nodeGo = AssetManager.TryFindGameObjectByUID(int.Parse(hunts[i].MapNodeId));
					if (nodeGo != null)
					{
						MapNode node = new MapNode();
						node.HuntInfo = hunts[i];
						node.NodeGo = nodeGo;
						node.NodeHelper = nodeGo.GetComponent<MapNodeHelper>();
						_MapNodeList.Add(node);
					}
				}
			}
		}

		/// <summary>
		/// Sets every node's unlocked, completed and highlight look from the player's progress.
		/// </summary>
		private void SetNodes()
		{
			_ShownDestination = Bbh.PlayerProgression.GetCurrentTaskDestination();
			string currentPosition = Bbh.CurrentPlayer.MapPositionHuntUid;

			for (int i = 0; i < _MapNodeList.Count; i++)
			{
				MapNode node = _MapNodeList[i];
				bool bHighlighted = IsNodeHighlighted(node.HuntInfo, _ShownDestination, currentPosition);

				if (node.NodeHelper != null)
				{
					node.NodeHelper.bIsUnlocked = node.HuntInfo.IsUnlocked();
					node.NodeHelper.bIsCompleted = Bbh.CurrentPlayer.HuntProgress.HasCompletedOneStarHunt(node.HuntInfo.UniqueId);

					if (node.NodeHelper.SelectableHighlight != null)
					{
						node.NodeHelper.SelectableHighlight.SetActive(bHighlighted);
					}
				}
			}
		}

		private MapNode GetMapNode(GameObject go)
		{
			MapNode result = null;
			for (int i = 0; i < _MapNodeList.Count; i++)
			{
				if (_MapNodeList[i].NodeGo == go)
				{
					result = _MapNodeList[i];
					break;
				}
			}
			return result;
		}
		#endregion Map Nodes

		#region Shutdown
		/// <summary>
		/// Frees the helper and the prefab, clears the singleton so Create can build a new map,
		/// refreshes the menu HUD's safari button, then broadcasts ScreenClosed last so listeners
		/// see the map already gone.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();

			if (_HelperFsm != null)
			{
				_HelperFsm.DestroySafe();
			}

			UnityEngine.Object.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();

			Bbh.HuntMapScreenFsm = null;
			SetSafariButton();

			BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhHuntMapScreenFsm>()));
		}
		#endregion Shutdown

		#region States
		private class BaseState : LgNguiFsmState<BbhHuntMapScreenFsm>
		{
			/// <summary>
			/// Every state leaves for AnimatingOutState once CloseThisScreen was called.
			/// </summary>
			protected bool CheckForClose()
			{
				bool bClosing = false;
				if (parentFsm.bDoDestroyMe)
				{
					bClosing = true;
					SwapState(new AnimatingOutState());
				}
				return bClosing;
			}

			/// <summary>
			/// Plays the node's hunt. A hunt opens its preview; a minigame node starts its minigame
			/// straight away, and the menu mode takes it from there.
			/// </summary>
			protected void PlayNode(HuntData.HuntInfo hunt)
			{
				if (hunt.ActivityType == ActivityType.Hunt)
				{
					SwapState(new PreviewHuntState(hunt));
				}
				else
				{
					BroadcastMessage(BbhFsmMessages.MenuMode.StartMinigame.Create(hunt.UniqueId, BbhMenuModeFsm.MenuMode.HuntMapScreen));
					SwapState(new WaitToCloseState());
				}
			}
		}

		#region InitState
		private class InitState : BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();

				// Loads and instantiates the map prefab under the UI root. Local position,
				// rotation and scale are reset afterward so the parent's transform does not
				// offset it.
				UnityEngine.Object prefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "HuntMap", typeof(GameObject));
				parentFsm._MainPrefab = AssetManager.InstantiatePrefab(prefab);
				parentFsm._MainPrefab.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				parentFsm._MainPrefab.transform.localPosition = Vector3.zero;
				parentFsm._MainPrefab.transform.localRotation = Quaternion.identity;
				parentFsm._MainPrefab.transform.localScale = Vector3.one;

				// The player marker, the same object the helper moves between nodes.
				parentFsm._UserPositionRoot = AssetManager.FindGameObjectByUID(1429206168);

				parentFsm.FindNodes();
				parentFsm.SetNodes();
				parentFsm.SetPlayerIcon();

				// The helper pans the camera onto the player's node as it starts.
				parentFsm._HelperFsm = new HuntMapHelperFsm(parentFsm);

				// Menu HUD clicks stay blocked until the map is idle.
				Bbh.bAllowMenuHudClicks = false;

				SwapState(new AnimatingInState());
			}
		}
		#endregion

		#region AnimatingInState
		private class AnimatingInState : BaseState
		{
			protected override void EnterState()
			{
				// The map comes into view as the board transition slides away.
				Bbh.BoardTransition.ShowBoardTransition(false, string.Empty);

				// The menu HUD's safari button shows now that the map exists.
				parentFsm.SetSafariButton();

				SwapState(new LoadingState());
			}
		}
		#endregion

		#region LoadingState
		/// <summary>
		/// Holds the map while the player progression has story steps for it, such as a character
		/// popup shown when the map loads. The progression answers each frame until it lets go.
		/// </summary>
		private class LoadingState : BaseState
		{
			protected override void EnterState()
			{
				Bbh.bAllowMenuHudClicks = false;
			}

			protected override void FrameUpdate()
			{
				if (CheckForClose())
				{
					return;
				}

				// The boards must be gone first, so a story popup is not shown under them.
				if (!Bbh.BoardTransition.AreBoardsViewable() && !Bbh.PlayerProgression.WaitOnHuntScreenLoaded())
				{
					parentFsm._bHuntMapLoadingBlocker = false;
					SwapState(new IdleState());
				}
			}
		}
		#endregion

		#region IdleState
		private class IdleState : BaseState
		{
			/// <summary>
			/// Set once leaving starts, so a click during the change cannot start a second one.
			/// </summary>
			private bool bBlockInteraction = false;

			protected override void EnterState()
			{
				// Back on the map with the XP for the next level, the player levels up first.
				if (Bbh.CurrentPlayer.LevelInfo.HasEnoughXpToLevel())
				{
					SwapState(new LevelUpState());
					return;
				}

				// Back from a safari, its leaderboard opens over the map.
				if (Bbh.bOpenSafariLeaderboard)
				{
					Bbh.bOpenSafariLeaderboard = false;
					parentFsm.BlockMapZoom(true);
					BbhGenericLeaderBoardScreenFsm.Create();
				}

				Bbh.bAllowMenuHudClicks = true;

				parentFsm.SetNodes();

				for (int i = 0; i < parentFsm._MapNodeList.Count; i++)
				{
					SetClickHandler(parentFsm._MapNodeList[i].NodeGo, ClickedButton_Node);
				}

				AddMessageHandler<BbhFsmMessages.PlayerProgress.ForceCurrentHunt>(ForceCurrentHuntHandler);
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
			}

			#region UI_Events
			/// <summary>
			/// Locked nodes do nothing. The node the player stands on is played; any other
			/// unlocked node is travelled to. The player progression may hold either for a story
			/// step.
			/// </summary>
			private void ClickedButton_Node(GameObject go)
			{
				MapNode node = parentFsm.GetMapNode(go);
				if (!bBlockInteraction && node != null && node.HuntInfo.IsUnlocked())
				{
					Bbh.SoundPlayer.ButtonClick();

					if (node.HuntInfo.UniqueId == Bbh.CurrentPlayer.MapPositionHuntUid)
					{
						if (!Bbh.PlayerProgression.WaitOnHuntSelected(node.HuntInfo.UniqueId))
						{
							bBlockInteraction = true;
							PlayNode(node.HuntInfo);
						}
					}
					else
					{
						bBlockInteraction = true;
						SwapState(new MoveToNodeState(node.HuntInfo));
					}
				}
			}
			#endregion UI_Events

			/// <summary>
			/// The progression forces the hunt the player stands on.
			/// </summary>
			private void ForceCurrentHuntHandler(BbhFsmMessages.PlayerProgress.ForceCurrentHunt m)
			{
				if (!bBlockInteraction)
				{
					bBlockInteraction = true;
					PlayNode(HuntData.GetHuntById(Bbh.CurrentPlayer.MapPositionHuntUid));
				}
			}

			/// <summary>
			/// A screen opened over the map closed, so the map may zoom again.
			/// </summary>
			private void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (m.ScreenName != LgObject.GetDefaultName<BbhHuntMapScreenFsm>())
				{
					parentFsm.BlockMapZoom(false);
				}
			}

			protected override void FrameUpdate()
			{
				if (CheckForClose())
				{
					bBlockInteraction = true;
					return;
				}

				// A story step queued while the map is open gets its turn.
				if (parentFsm._bHuntMapLoadingBlocker)
				{
					bBlockInteraction = true;
					SwapState(new LoadingState());
					return;
				}

				// The progression can move its destination at any time, for example to follow a
				// monster, and the highlights follow it.
				if (Bbh.PlayerProgression.GetCurrentTaskDestination() != parentFsm._ShownDestination)
				{
					parentFsm.SetNodes();
				}
			}

			/// <summary>
			/// Every way out of idle blocks the HUD again.
			/// </summary>
			protected override void ExitState()
			{
				Bbh.bAllowMenuHudClicks = false;
			}
		}
		#endregion

		#region LevelUpState
		/// <summary>
		/// Shows the level-up screen over the map. The screen shows the level being reached and
		/// pays its reward; once it closes the player goes up that level and the game is saved.
		/// Idle then checks again, so XP for several levels shows the screen once a level.
		/// </summary>
		private class LevelUpState : BaseState
		{
			protected override void EnterState()
			{
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);

				parentFsm.BlockMapZoom(true);
				BbhLevelUpScreenFsm.Create();
			}

			private void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (m.ScreenName == LgObject.GetDefaultName<BbhLevelUpScreenFsm>())
				{
					parentFsm.BlockMapZoom(false);
					Bbh.CurrentPlayer.LevelInfo.LevelUp();
					Bbh.Server.SaveGame();
					SwapState(new IdleState());
				}
			}

			protected override void FrameUpdate()
			{
				CheckForClose();
			}
		}
		#endregion

		#region MoveToNodeState
		/// <summary>
		/// Moves the player to another hunt's node: the position is stored, listeners hear
		/// MovedToNewNode, and the helper pans the camera and the marker there. Once the camera
		/// arrives the hunt is played, unless the player progression holds the move for a story
		/// step; a step that then forces the hunt plays it all the same.
		/// </summary>
		private class MoveToNodeState : BaseState
		{
			private HuntData.HuntInfo _HuntInfo;
			private bool bHeldByProgression;
			private bool bForced;

			public MoveToNodeState(HuntData.HuntInfo hunt)
			{
				_HuntInfo = hunt;
			}

			protected override void EnterState()
			{
				AddMessageHandler<BbhFsmMessages.PlayerProgress.ForceCurrentHunt>(ForceCurrentHuntHandler);

				Bbh.CurrentPlayer.Previous_MapPositionHuntUid = Bbh.CurrentPlayer.MapPositionHuntUid;
				Bbh.CurrentPlayer.MapPositionHuntUid = _HuntInfo.UniqueId;

				BroadcastMessage(BbhFsmMessages.HuntMap.MovedToNewNode.Create(_HuntInfo));

				parentFsm._HelperFsm.MovingToNewMapNode();
				parentFsm.SetNodes();

				bHeldByProgression = Bbh.PlayerProgression.WaitOnHuntSelected(_HuntInfo.UniqueId);
			}

			private void ForceCurrentHuntHandler(BbhFsmMessages.PlayerProgress.ForceCurrentHunt m)
			{
				bForced = true;
			}

			protected override void FrameUpdate()
			{
				if (CheckForClose())
				{
					return;
				}

				if (parentFsm._HelperFsm.IsCamAtTargetPos())
				{
					if (!bHeldByProgression || bForced)
					{
						PlayNode(_HuntInfo);
					}
					else
					{
						SwapState(new IdleState());
					}
				}
			}
		}
		#endregion

		#region PreviewHuntState
		/// <summary>
		/// Shows the hunt preview. Closing it returns to the map; starting from it tells the menu
		/// mode to start the hunt, which then closes the map.
		/// </summary>
		private class PreviewHuntState : BaseState
		{
			private HuntData.HuntInfo _HuntInfo;

			public PreviewHuntState(HuntData.HuntInfo hunt)
			{
				_HuntInfo = hunt;
			}

			protected override void EnterState()
			{
				AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);

				parentFsm.BlockMapZoom(true);
				BbhHuntPreviewScreenFsm.Create(_HuntInfo);
			}

			private void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
			{
				if (m.ScreenName == LgObject.GetDefaultName<BbhHuntPreviewScreenFsm>())
				{
					parentFsm.BlockMapZoom(false);

					// Backing out of the preview returns to the map.
					if (m.Cancelled)
					{
						SwapState(new IdleState());
					}
					else
					{
						Bbh.CurrentHunt.HuntInfo = _HuntInfo;
						Bbh.BoardTransition.SetForHunt(true);

						BroadcastMessage(BbhFsmMessages.MenuMode.StartHunt.Create(_HuntInfo.UniqueId));
						SwapState(new WaitToCloseState());
					}
				}
			}

			protected override void FrameUpdate()
			{
				CheckForClose();
			}
		}
		#endregion

		#region WaitToCloseState
		/// <summary>
		/// A hunt or minigame was started; the menu mode closes the map.
		/// </summary>
		private class WaitToCloseState : BaseState
		{
			protected override void FrameUpdate()
			{
				CheckForClose();
			}
		}
		#endregion

		#region AnimatingOutState
		private class AnimatingOutState : BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();

				// The 0.7 second wait gives the board transition or the next screen time to cover
				// the map before it is destroyed.
				DelayFrameUpdate(0.7f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}

			private void WaitOnAnimation()
			{
				Bbh.bAllowMenuHudClicks = true;
				SetFrameUpdateHandler(null);
				parentFsm.Destroy();
			}
		}
		#endregion
		#endregion States
	}
}
