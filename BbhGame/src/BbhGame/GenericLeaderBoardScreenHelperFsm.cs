/*
 * Runs a leaderboard screen as a state machine. An init state finds the UI objects and builds a
 * row pool. Each filter state then requests a top board, and after that a board relative to the
 * local player, turns the entries into pooled scroll rows, fades them in one at a time and opens a
 * stats window when a row is clicked. SetFilter switches between boards: it tears down the current
 * rows and data and swaps to the matching filter state through a DelaySwapState. All states share
 * the helper's fields (the two entry arrays, the row list, the pool and the UI objects), so
 * InitState has to fill them before any filter state uses them.
 */
using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using LgPlayfab;
using UnityEngine;
using LitJson;

namespace BbhGame {
	using PlayfabLeaderboardEntry = BbhFsmMessages.Server.PlayfabLeaderboardEntry;
	using PlayfabLeaderboardResult = BbhFsmMessages.Server.PlayfabLeaderboardResult;
	using PlayfabLeaderboardImageResult = BbhFsmMessages.Server.PlayfabLeaderboardImageResult;

	/// <summary>
	/// Holds the state shared by every leaderboard state, which reach it through parentFsm. Callers
	/// read CurrentFilter, call SetFilter to switch boards, call UpdatePlayerIcon to refresh the
	/// local player's row icon, and call Destroy when the screen closes.
	/// </summary>
	class GenericLeaderBoardScreenHelperFsm : LgFsm {
		//=================================================
		//-- Helper
		//=================================================
		private BbhGenericLeaderBoardScreenFsm	_ControllingFsm		= null;
		/// <summary>
		/// Starts as None, so the first SetFilter call from InitState always differs from it and
		/// runs the full reset and state swap.
		/// </summary>
		private LeaderboardFilter				_CurrentFilter		= LeaderboardFilter.None;
		private bool							_bUpdateBoard		= false;
		/// <summary>
		/// SetupBoard sets this once the relative board is in. A filter state's AnimatingEntries
		/// clears it after the last row fades in, and SetFilter clears it to stop a fade run part
		/// way.
		/// </summary>
		private bool							_bAnimatingEntries	= false;
		//-- Main Window Items        
        private UILabel							_TitleLabel			= null;
		private GameObject						_ScrollSeperator	= null;
		private GameObject						_Spinner			= null;
		private GameObject						_ScrollTemplate		= null;
		private GameObject						_ScrollView			= null;
		/// <summary>
		/// Supplies row objects built from _ScrollTemplate. SetFilter returns all of them at once,
		/// and Destroy destroys the pool.
		/// </summary>
		private LgGameObjectPool				_ScrollPool			= null;
		private UIProgressBar					_Scrollbar			= null;

		/// <summary>
		/// Number of rows asked of the top board. It stays 0 until InitState reads the
		/// Leaderboard_TopEntryMax tunable, whose default is 10.
		/// </summary>
		private int								_TopEntriesMax		= 0;

		/// <summary>
		/// Entries of the top board from the latest accepted top request. SetupBoard reads them,
		/// and SetFilter clears them before the next filter state fills them again.
		/// </summary>
		private LgJsonArray<PlayfabLeaderboardEntry>					_Leaderboard_Top		= null;
		/// <summary>
		/// Entries around the local player. Each filter state sends this request only after its top
		/// board has been turned into rows.
		/// </summary>
		private LgJsonArray<PlayfabLeaderboardEntry>					_Leaderboard_Relative	= null;

		/// <summary>
		/// Rows currently on screen, in the order they were created: top rows first, then any
		/// appended relative rows. Both the fade-in order and click lookups follow this list.
		/// </summary>
		private List<LeaderboardItem>									_LeaderboardItemList	= new List<LeaderboardItem>();


		/// <summary>
		/// Starts in InitState, which wires up the UI and picks the first filter.
		/// </summary>
		public GenericLeaderBoardScreenHelperFsm(BbhGenericLeaderBoardScreenFsm controllingFsm) {
			this._ControllingFsm = controllingFsm;
			
			SwapState(new InitState());
		}

		public LeaderboardFilter CurrentFilter() {
			return this._CurrentFilter;
		}


		/// <summary>
		/// Does nothing when the filter is already current. Otherwise it resets in this order: show
		/// the spinner, drop pending image requests, stop fades, hide and forget each row, return
		/// pooled objects, hide the separator, clear both entry arrays, then swap to the filter's
		/// state. Each swap builds a new state object, so its request ids and fade counters start
		/// again from zero.
		/// </summary>
		public void SetFilter(LeaderboardFilter filter) {
			if (_CurrentFilter != filter) {
				_bUpdateBoard = true;
				_CurrentFilter = filter;

				if (_Spinner != null) {
					_Spinner.SetActive(true);
				}
				Bbh.Server.PlayfabLeaderboardKillCurrentImageRequests();

				_bAnimatingEntries = false;
				
				// Each row is stopped, set to alpha 0 and deactivated before the list is cleared,
				// so no row stays visible mid-animation while the next board loads.
				for (int i=0; i<_LeaderboardItemList.Count; i++) {
					GameObject go = _LeaderboardItemList[i].ItemGo;
					if (go.GetComponent<Animation>() != null) {
						go.GetComponent<Animation>().Stop();
					}
					
					_LeaderboardItemList[i].ItemGo.GetComponent<AnimatedAlpha>().alpha = 0f;
					_LeaderboardItemList[i].ItemGo.SetActive(false);
					
				}
				_LeaderboardItemList.Clear();


				if (_ScrollPool != null) {
					_ScrollPool.ReturnAll();
				}
				if (_ScrollSeperator != null) {
					_ScrollSeperator.SetActive(false);
				}

				if (_Leaderboard_Top != null) {
					_Leaderboard_Top.Clear();
				}
				if (_Leaderboard_Relative != null) {
					_Leaderboard_Relative.Clear();
				}

				// Each filter has its own state class. A filter with no case here hits the debug
				// assert, and no new state is entered.
				switch (filter) {
				case LeaderboardFilter.Stars:
					SwapState(new LgFsmHelperStates.DelaySwapState(new Filter_Stars_State(), 0.02f));
					break;
				case LeaderboardFilter.Level:
					SwapState(new LgFsmHelperStates.DelaySwapState(new Filter_Level_State(), 0.02f));
					break;
				case LeaderboardFilter.Hunts:
					SwapState(new LgFsmHelperStates.DelaySwapState(new Filter_Hunts_State(), 0.02f));
					break;
				case LeaderboardFilter.HuntScore:
					SwapState(new LgFsmHelperStates.DelaySwapState(new Filter_HuntScore_State(), 0.02f));
					break;

				case LeaderboardFilter.SafariTrophies:
					SwapState(new LgFsmHelperStates.DelaySwapState(new Filter_SafariTrophies_State(), 0.02f));
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this filter type: " + filter.ToString(), 2);
					break;
				}
			}
		}

		/// <summary>
		/// Touches only rows whose UID equals the local PlayFab id, and only when that row already
		/// has an icon id. The icon shown comes from Bbh.CurrentPlayer.CurrentIconId instead of the
		/// row's entry, and item.Info.IconId is left unchanged. If the new id maps to no IconInfo,
		/// the row keeps its current decoration.
		/// </summary>
		public void UpdatePlayerIcon() {
			for (int i=0; i<_LeaderboardItemList.Count; i++) {
				LeaderboardItem item = _LeaderboardItemList[i];
				if (item.Info.UID == ILgPlayfabManager.PlayfabManager.PlayfabId) {
					//update icon for current player to make things seem a little less laggy
					if (!string.IsNullOrEmpty(item.Info.IconId)) {
						IconData.IconInfo iconInfo = IconData.GetIconById(Bbh.CurrentPlayer.CurrentIconId);
						if (iconInfo != null)
						{
							GameObject iconContainer = LgBaseClass.GameObjectFindChild(item.ItemGo, "IconDeco");
							
							// Hides every IconDeco child not named after the new icon, then shows
							// the one that is, if it exists.
							for (int j=0; j<iconContainer.transform.childCount; j++) {
								if (iconContainer.transform.GetChild(j).gameObject.name != iconInfo.ImageName) {
									iconContainer.transform.GetChild(j).gameObject.SetActive(false);
								}
							}
							
							GameObject topHat = LgBaseClass.GameObjectFindChild(iconContainer, iconInfo.ImageName);
							if (topHat != null) {
								topHat.SetActive(true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Base teardown runs first. Then the pool is destroyed, both entry arrays and the row list
		/// are cleared, and outstanding image requests are cancelled.
		/// </summary>
		public override void Destroy ()
		{
			base.Destroy ();

			//=================================================
			//-- Clean up Lists
			//=================================================
			if (_ScrollPool != null) {
				_ScrollPool.Destroy();
			}

			if (_Leaderboard_Top != null) {
				_Leaderboard_Top.Clear();
			}
			if (_Leaderboard_Relative != null) {
				_Leaderboard_Relative.Clear();
			}

			_LeaderboardItemList.Clear();

			Bbh.Server.PlayfabLeaderboardKillCurrentImageRequests();
		}











		// PRIVATE CLASSES
		class LeaderboardItem {
			/// <summary>
			/// Filter the row was built for. SetScrollItem uses it to choose which value icon to
			/// show.
			/// </summary>
			public LeaderboardFilter				Filter						= LeaderboardFilter.None;
			public GameObject						ItemGo						= null;
			/// <summary>
			/// Entry shown by the row. SetupBoard may replace it with the local player's entry or
			/// with a cloned entry while keeping the row's original Position, which drives the rank
			/// label.
			/// </summary>
			public PlayfabLeaderboardEntry			Info						= null;
            public string							DisplayName					= null;
            
            /// <summary>
            /// Null until ApplyImage receives this row's player image. ApplyImage fills only rows
            /// where it is still null, and the click handler passes it on even when it is null.
            /// </summary>
            public Texture							PlayerImage					= null;
            public UITexture						PlayerUiTexture				= null;
			/// <summary>
			/// PlayerOutline object, shown on the local player's row.
			/// </summary>
			public GameObject						UserHighlight				= null;
		}

		//Base State
		class BaseState : LgNguiFsmState<GenericLeaderBoardScreenHelperFsm> {

			#region LeaderBoard Item Setup
			/// <summary>
			/// Fills a pooled row from item.Info and item.Filter: value icon and label placement,
			/// highlight, avatar slot, icon decoration, shortened name, rank and score. It also
			/// stores UserHighlight and PlayerUiTexture on the item, so it must run before
			/// ApplyImage or any highlight change for that item. The avatar is hidden here and
			/// reappears only when ApplyImage gets an image.
			/// </summary>
			protected void SetScrollItem(LeaderboardItem item) {
				UILabel rankLabel		= LgBaseClass.GameObjectFindChild(item.ItemGo, "RankLabel").GetComponent<UILabel>();
				UILabel playerLabel		= LgBaseClass.GameObjectFindChild(item.ItemGo, "PlayerLabel").GetComponent<UILabel>();
				UILabel valueLabel		= LgBaseClass.GameObjectFindChild(item.ItemGo, "ValueLabel").GetComponent<UILabel>();
				GameObject valueIcon	= LgBaseClass.GameObjectFindChild(item.ItemGo, "ValueIcon");
				
				
				GameObject subIconObj = null;
				
				string newStr = string.Empty;
				// Maps the filter to the name of the ValueIcon child to show. HuntScore maps to
				// the empty string, which means no icon.
				switch (item.Filter) {
				case LeaderboardFilter.Stars:
					newStr = "Star";
					break;
				case LeaderboardFilter.Level:
					newStr = "Level";
					break;
				case LeaderboardFilter.Hunts:
					newStr = "Hunt";
					break;
				case LeaderboardFilter.HuntScore:
					newStr = string.Empty;
					break;
				case LeaderboardFilter.SafariTrophies:
					newStr = "Trophy";
					break;
				default:
					LgBaseClass.DebugAssert(false, "Add support for this filter type: " + item.Filter.ToString(), 2);
					break;
				}

				// Without an icon the value label moves to x 52; with one it sits at x 0. Both
				// placements use y 4.
				if (newStr == string.Empty) {
					valueLabel.transform.localPosition = new Vector3(52f, 4f, 0f);
				} else {
					valueLabel.transform.localPosition = new Vector3(0f, 4f, 0f);
					subIconObj = LgBaseClass.GameObjectFindChild(valueIcon, newStr);
				}

				// Each ValueIcon child is active only when its name equals the chosen string, so
				// icons switched on for an earlier filter on a reused row are turned off.
				for (int i=0; i<valueIcon.transform.childCount; i++) {
					GameObject childGo = valueIcon.transform.GetChild(i).gameObject;
					childGo.SetActive(childGo.name == newStr);
				}

				item.UserHighlight		= LgBaseClass.GameObjectFindChild(item.ItemGo, "PlayerOutline");


				item.PlayerUiTexture	= LgBaseClass.GameObjectFindChild(item.ItemGo, "PlayerImage").GetComponent<UITexture>();
				item.PlayerUiTexture.gameObject.SetActive(false);
				// The highlight is on only when the row's UID is the local PlayFab id. SetupBoard
				// may change this after it swaps entries between rows.
				item.UserHighlight.SetActive(ILgPlayfabManager.PlayfabManager.PlayfabId == item.Info.UID);



				//=================================================
				//-- Config Icon Deco
				//=================================================
				
				GameObject iconContainer = LgBaseClass.GameObjectFindChild(item.ItemGo, "IconDeco");
				
				// An IconId that resolves to no IconInfo leaves the IconDeco children as they are.
				// Otherwise every child not named after the icon is hidden, and the named one is
				// shown only when IconId is non-empty.
				IconData.IconInfo iconInfo = IconData.GetIconById(item.Info.IconId);
				if (iconInfo != null) {
					for (int j = 0; j < iconContainer.transform.childCount; j++) {
						if (iconContainer.transform.GetChild(j).gameObject.name != iconInfo.ImageName) {
							iconContainer.transform.GetChild(j).gameObject.SetActive(false);
						}
					}
					
					if (!string.IsNullOrEmpty(item.Info.IconId)) {
						GameObject topHat = LgBaseClass.GameObjectFindChild(iconContainer, iconInfo.ImageName);
						if (topHat != null) {
							topHat.SetActive(true);
						}
					}
				}
			



				// Builds the shown name from the characters up to and including the first
				// whitespace. If the next character is not whitespace, it is added followed by a
				// dot. For example, "Ab Cd" gives "Ab C.", "Ab  Cd" with two spaces gives "Ab ",
				// and a name with no whitespace is copied whole.
				string dispName = string.Empty;

				for (int i = 0; i < item.Info.Name.Length; i ++) {
					char c = item.Info.Name[i];
					dispName += c;
					if (char.IsWhiteSpace(c)) {
						if (item.Info.Name.Length > i + 1) {
							char c2 = item.Info.Name[i + 1];
							if (!char.IsWhiteSpace(c2)) {
								dispName += item.Info.Name[i + 1];
								dispName += ".";
							}
						}
						break;
					}
				}



				item.DisplayName = dispName;
				
				// Position is zero-based, so position 0 shows rank 1. A row whose entry SetupBoard
				// swapped keeps its slot's position and therefore its rank.
				rankLabel.text	= LgString.NumberToStringWithCommas((item.Info.Position + 1));
				playerLabel.text = item.DisplayName;
				valueLabel.text = LgString.NumberToStringWithCommas(item.Info.Score);

			}
			#endregion
			
			#region Setup board
			/// <summary>
			/// Called twice by each filter state, top first, because the second pass edits rows
			/// made by the first. With bCreatingTop it adds a row for every top entry scoring above
			/// 0, at alpha 0. Without it, it places the local player among those rows or below
			/// them, then hides the spinner, lays out the grid, resets the scroll view and starts
			/// the fade-in.
			/// </summary>
			protected void SetupBoard(LeaderboardFilter filter, bool bCreatingTop) {
				bool bSelfFound = false;
				
				if (bCreatingTop) {
					for (int i = 0; i < parentFsm._Leaderboard_Top.Count; i++) {
						PlayfabLeaderboardEntry entry = parentFsm._Leaderboard_Top[i];
						if (entry.Score > 0) {
							LeaderboardItem newItem = new LeaderboardItem();
							newItem.ItemGo = parentFsm._ScrollPool.UseElement();
							// The nine-digit padding makes names follow position order, so
							// position 42 gives "1_000000042".
							newItem.ItemGo.name = "1_" + entry.Position.ToString("000000000");
							newItem.ItemGo.SetActive(true);
							newItem.ItemGo.GetComponent<AnimatedAlpha>().alpha = 0f;
							newItem.Info = entry;
							newItem.Filter = filter;
							SetScrollItem(newItem);
							
							if (ILgPlayfabManager.PlayfabManager.PlayfabId == newItem.Info.UID) {
								bSelfFound = true;
							}
							
							parentFsm._LeaderboardItemList.Add(newItem);
						}
					}

				} else {
					// The local player counts as on the top board only when listed there with a
					// score above 0.
					for (int i = 0; i < parentFsm._Leaderboard_Top.Count; i++) {
						PlayfabLeaderboardEntry entry = parentFsm._Leaderboard_Top[i];
						if (entry.Score > 0 && ILgPlayfabManager.PlayfabManager.PlayfabId == entry.UID) {
							bSelfFound = true;
						}
					}

					// Moves the local player to the front of a tie. Example: rows A (pos 0, score
					// 50), B (pos 1, score 30) and the player (pos 2, score 30). At i 1, B ties
					// and is ahead, so B is cloned, row 1 takes the player's entry at position 1,
					// and lastBoardIndex keeps 2. At i 2, which equals indexInBoard, row 2 gets
					// B's clone at position 2, so the ranks read A 1, player 2, B 3.
					if (bSelfFound) {
						PlayfabLeaderboardEntry self = null;
						int indexInBoard = 0;
						for (int i = 0; i < parentFsm._Leaderboard_Top.Count; i++) {
							PlayfabLeaderboardEntry entry = parentFsm._Leaderboard_Top[i];
							if (ILgPlayfabManager.PlayfabManager.PlayfabId == entry.UID) {
								self = entry;
								indexInBoard = i;
								break;
							}
						}
						
						PlayfabLeaderboardEntry lastBoardEntry = null;
						int lastBoardIndex = 0;
						
						bool bFound = false;
						
						for (int i = 0; i < parentFsm._LeaderboardItemList.Count; i++) {
							LeaderboardItem item = parentFsm._LeaderboardItemList[i];
							
							// have same score?
							
							if (!bFound && item.Info.Score == self.Score && item.Info.Position < self.Position) {// in front?
								
								// The clone gets a new Position later, which leaves the entry
								// stored in _Leaderboard_Top untouched.
								lastBoardEntry = item.Info.CloneForReal(LgJsonNode.Permissions.ReadWrite) as PlayfabLeaderboardEntry;
								lastBoardIndex = self.Position;
								
								int origPos = item.Info.Position;
								// item.Info and self are now the same object, so this Position
								// change also changes self inside _Leaderboard_Top. bFound stops
								// later rows from being compared against the changed value.
								item.Info = self;
								item.Info.Position = origPos;
								
								bSelfFound = true;
								SetScrollItem(item);
								
								item.UserHighlight.SetActive(true);
								bFound = true;
							}
							
							// indexInBoard, an index into _Leaderboard_Top, is compared with the
							// row index i. That row, which held the player's entry, takes the
							// displaced clone, loses its highlight, and the pass ends.
							if (indexInBoard == i && lastBoardEntry != null) {
								item.Info = lastBoardEntry;
								item.Info.Position = lastBoardIndex;
								SetScrollItem(item);
								item.UserHighlight.SetActive(false);
								
								break;
							}
						}
					}
					
					// The player is not on the top board, so look for a scored entry of theirs in
					// the relative board.
					PlayfabLeaderboardEntry myLow = null;
					if (!bSelfFound) {
						for (int i = 0; i < parentFsm._Leaderboard_Relative.Count; i++) {
							PlayfabLeaderboardEntry entry = parentFsm._Leaderboard_Relative[i];
							if (entry.Score > 0 && ILgPlayfabManager.PlayfabManager.PlayfabId == entry.UID) {
								myLow = entry;
								break;
							}
						}
						
						// The first top row with exactly the player's score takes the player's
						// entry, keeps its own position and is highlighted. The entry that row
						// showed before is no longer displayed.
						if (myLow != null) {
							for (int i = 0; i < parentFsm._LeaderboardItemList.Count; i++) {
								LeaderboardItem item = parentFsm._LeaderboardItemList[i];
								if (item.Info.Score == myLow.Score) {
									int origPos = item.Info.Position;
									item.Info = myLow;
									item.Info.Position = origPos;
									
									bSelfFound = true;
									SetScrollItem(item);
									
									item.UserHighlight.SetActive(true);
									break;
								}
							}
						}
					}
					
					
					
					// The player is still not placed, so show the separator and append a row for
					// each relative entry scoring above 0. The "3_" prefix makes these names come
					// after the "1_" top rows. If the player has no scored relative entry, nothing
					// is appended.
					if (!bSelfFound && myLow != null) {
						parentFsm._ScrollSeperator.SetActive(true);
						
						for (int i = 0; i < parentFsm._Leaderboard_Relative.Count; i++) {
							PlayfabLeaderboardEntry entry = parentFsm._Leaderboard_Relative[i];
							
							if (entry.Score > 0) {
								LeaderboardItem newItem = new LeaderboardItem();
								newItem.ItemGo = parentFsm._ScrollPool.UseElement();
								newItem.ItemGo.name = "3_" + entry.Position.ToString("000000000");
								newItem.ItemGo.SetActive(true);
								newItem.ItemGo.GetComponent<AnimatedAlpha>().alpha = 0f;
								
								newItem.Info = entry;
								newItem.Filter = filter;
								
								parentFsm._LeaderboardItemList.Add(newItem);
								SetScrollItem(newItem);
							}
						}
					}
					
					
					// Stops any animation still playing on the rows before the staggered fade-in
					// starts again from the first row.
					for(int i = 0; i < parentFsm._LeaderboardItemList.Count; i++) {
						GameObject go = parentFsm._LeaderboardItemList[i].ItemGo;
						if (go.GetComponent<Animation>() != null) {
							go.GetComponent<Animation>().Stop();
						}
					}
					
					parentFsm._Spinner.SetActive(false);
					
					// Lays out the grid again after rows were added or given new entries, and
					// returns the scroll view to its starting position.
					parentFsm._ScrollView.GetComponent<UIGrid>().Reposition();
					parentFsm._ScrollView.GetComponent<UIScrollView>().ResetPosition();
					
					// Fading starts only here, so top rows built earlier stay at alpha 0 until the
					// relative result arrives.
					parentFsm._bAnimatingEntries = true;
				}
			}
			#endregion
			
			#region images
			/// <summary>
			/// Fills every row for the given UID whose image is still null, so one result can cover
			/// both a top row and a relative row for the same player. A later result for an already
			/// filled row is ignored. The avatar is shown at 70 by 70 with depth 20.
			/// </summary>
			protected void ApplyImage(string uid, Texture tex) {
				bool bSomeWithNullImages = false;
				for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
					LeaderboardItem item = parentFsm._LeaderboardItemList[i];
					if (item.Info.UID == uid && item.PlayerImage == null) {
						bSomeWithNullImages = true;
						item.PlayerImage = tex;
						item.PlayerUiTexture.mainTexture = tex;
						item.PlayerUiTexture.gameObject.SetActive(true);
						item.PlayerUiTexture.width = 70;
						item.PlayerUiTexture.height = 70;
						item.PlayerUiTexture.depth = 20;
					}
				}
			}
			#endregion
			
		}




		// STATES


		class InitState : BaseState {
			protected override void EnterState ()
			{
				base.EnterState ();
				// UI objects come from fixed asset UIDs and are stored on the helper for every
				// later state to use.
				parentFsm._TitleLabel = AssetManager.FindGameObjectByUID(1449383759).GetComponent<UILabel>();
				
				parentFsm._ScrollView = AssetManager.FindGameObjectByUID(1449252871);
				parentFsm._Scrollbar = parentFsm._ScrollView.GetComponent<UIScrollView>().verticalScrollBar;
				parentFsm._ScrollTemplate = AssetManager.FindGameObjectByUID(1449252872);
				// Created before the first SetFilter call so that SetupBoard can take rows from
				// it.
				parentFsm._ScrollPool = new LgGameObjectPool("_Pool", parentFsm._ScrollTemplate, false, 10, 100);
				parentFsm._ScrollSeperator = AssetManager.FindGameObjectByUID(1449252873);
				parentFsm._ScrollSeperator.SetActive(false);

				// Found before SetFilter, so that call can switch the spinner on.
				parentFsm._Spinner = AssetManager.FindGameObjectByUID(1449254076);
				
				parentFsm._TopEntriesMax = Bbh.GameTunables.TryGetValue("Leaderboard_TopEntryMax", 10);
				
				// Safari Trophies is the first board unless the tunable turns it off, in which
				// case Stars is used. Either call passes SetFilter's change check because the
				// filter is still None.
				if (Bbh.GameTunables.TryGetValue("LeaderBoardEnabled_SafariTrophies", true))
				{
					parentFsm.SetFilter(LeaderboardFilter.SafariTrophies);
				} else {
					parentFsm.SetFilter(LeaderboardFilter.Stars);
				}
			}
		}

		/// <summary>
		/// Sets the title, registers result handlers and requests the top board. On that result it
		/// builds top rows and requests the relative board; on the relative result it places the
		/// player and attaches click handlers. Each frame it fades rows in one after another. The
		/// Stars, Hunts, Level and HuntScore states repeat this with their own title and
		/// leaderboard id.
		/// </summary>
		class Filter_SafariTrophies_State : BaseState {
			private bool bAskingForTop = false;
			private bool bAskingForRelative = false;
			
			/// <summary>
			/// Ids returned by the server calls. A result must match both the id and its pending
			/// flag, so results for any other request are dropped.
			/// </summary>
			int _RequestId_Top = 0;
			int _RequestId_Relative = 0;
			
			
			/// <summary>
			/// Fade progress for this state instance. The new instance that SetFilter creates
			/// starts again at row 0.
			/// </summary>
			private int		currentAnimIndex		= 0;
			private float	animDelay				= 0;
			
			protected override void EnterState ()
			{
				parentFsm._TitleLabel.text = "Global Leaderboard - Safari Trophies";
				
				// Handlers are registered before the request goes out, so the top result has
				// somewhere to go.
				AddMessageHandler<PlayfabLeaderboardResult>(GetLeaderBoardResult);
				AddMessageHandler<PlayfabLeaderboardImageResult>(ImagesLeaderBoardResult);
				
				
				Get_Top();
			}
			
			void ImagesLeaderBoardResult (PlayfabLeaderboardImageResult obj)
			{
				if (obj.Success) {
					ApplyImage(obj.UID, obj.Image);
				}
			}

			protected override void FrameUpdate() {
				AnimatingEntries();
			}

			/// <summary>
			/// Once _bAnimatingEntries is set, fades in one row each time more than 0.05 seconds
			/// have built up, then discards the remainder. At about 60 frames a second that is one
			/// row every third or fourth frame. An empty list clears the flag on the first tick.
			/// </summary>
			void AnimatingEntries () {
				if (parentFsm._bAnimatingEntries) {
					animDelay += Time.deltaTime;
					
					if (animDelay > 0.05f) {
						animDelay = 0f;
						
						if (currentAnimIndex < parentFsm._LeaderboardItemList.Count) {
							AnimationManager.PlayAnimation(parentFsm._LeaderboardItemList[currentAnimIndex].ItemGo, BbhGuiAnimBank.Animations.Fade_In);
						}
						
						currentAnimIndex++;
						
						if (currentAnimIndex >= parentFsm._LeaderboardItemList.Count) {
							parentFsm._bAnimatingEntries = false;
						}
					}
				}
			}

			/// <summary>
			/// Click handler for every row. It plays the Flash fade, finds the row by its object
			/// and opens the stats window for its UID, passing the shortened name and whatever
			/// image has arrived so far.
			/// </summary>
			private void ClickedButton_Icon(GameObject go) {
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(
					LgBaseClass.GameObjectFindChild(go, "Flash"),
					BbhGuiAnimBank.Animations.Fade_Out
				);

				for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
					if (parentFsm._LeaderboardItemList[i].ItemGo == go) {
						LeaderboardItem item = parentFsm._LeaderboardItemList[i];
						if (item.Info != null && !string.IsNullOrEmpty(item.Info.UID)) {
							BbhPlayerStatsWindowFsm.Create(item.Info.UID, item.DisplayName, item.PlayerImage);
						}
						break;
					}
				}
			}
			
			
			/// <summary>
			/// Asks for _TopEntriesMax entries of the Safari Trophy board, tagged with this FSM's
			/// InstanceId.
			/// </summary>
			private void Get_Top () {
				bAskingForTop = true;
				
				_RequestId_Top = Bbh.Server.PlayfabLeaderboardGetLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_SafariTrophy, parentFsm._TopEntriesMax, 0);
			}
			
			/// <summary>
			/// Sent only after the top result is processed, because the relative pass works on the
			/// top rows.
			/// </summary>
			private void Get_Relative() {
				bAskingForRelative = true;
				
				_RequestId_Relative = Bbh.Server.PlayfabLeaderboardGetRelativeLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_SafariTrophy, 3);
			}

			/// <summary>
			/// Failed results are ignored, so a failed top request is never followed by a relative
			/// request. The relative result places the player, then attaches click handlers to
			/// every row, including appended relative rows.
			/// </summary>
			private void GetLeaderBoardResult (PlayfabLeaderboardResult obj)
			{

				if (obj.Success) {
					if (bAskingForTop && obj.RequestId == _RequestId_Top) {
						bAskingForTop = false;
						parentFsm._Leaderboard_Top = obj.Leaderboard;
						
						SetupBoard(LeaderboardFilter.SafariTrophies, true);
						
						Get_Relative();
					} else if (bAskingForRelative && obj.RequestId == _RequestId_Relative) {
						bAskingForRelative = false;
						parentFsm._Leaderboard_Relative = obj.Leaderboard;
						
						SetupBoard(LeaderboardFilter.SafariTrophies, false);
						
						for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
							SetClickHandler(parentFsm._LeaderboardItemList[i].ItemGo, ClickedButton_Icon);
						}
					}
				}
			}
		}



		/// <summary>
		/// Stars Earned board. It follows the same flow as Filter_SafariTrophies_State, using
		/// LeaderboardId_StarsEarned and the Star value icon.
		/// </summary>
		class Filter_Stars_State : BaseState {
			private bool bAskingForTop = false;
			private bool bAskingForRelative = false;

			int _RequestId_Top = 0;
			int _RequestId_Relative = 0;

			
			private int		currentAnimIndex		= 0;
			private float	animDelay				= 0;

			protected override void EnterState ()
			{
				parentFsm._TitleLabel.text = "Global Leaderboard - Stars Earned";
				
				AddMessageHandler<PlayfabLeaderboardResult>(GetLeaderBoardResult);
				AddMessageHandler<PlayfabLeaderboardImageResult>(ImagesLeaderBoardResult);
				
				
				Get_Top();
			}

			void ImagesLeaderBoardResult (PlayfabLeaderboardImageResult obj)
			{
				if (obj.Success) {
					ApplyImage(obj.UID, obj.Image);
				}
			}
			
			protected override void FrameUpdate() {
				AnimatingEntries();
			}
			
			/// <summary>
			/// Same stagger as the Safari Trophies state: one row for each 0.05 seconds that pass.
			/// </summary>
			void AnimatingEntries () {
				if (parentFsm._bAnimatingEntries) {
					animDelay += Time.deltaTime;
					
					if (animDelay > 0.05f) {
						animDelay = 0f;
						
						if (currentAnimIndex < parentFsm._LeaderboardItemList.Count) {
							AnimationManager.PlayAnimation(parentFsm._LeaderboardItemList[currentAnimIndex].ItemGo, BbhGuiAnimBank.Animations.Fade_In);
						}
						
						currentAnimIndex++;
						
						if (currentAnimIndex >= parentFsm._LeaderboardItemList.Count) {
							parentFsm._bAnimatingEntries = false;
						}
					}
				}
			}

			private void ClickedButton_Icon(GameObject go) {
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(
					LgBaseClass.GameObjectFindChild(go, "Flash"),
					BbhGuiAnimBank.Animations.Fade_Out
				);
				
				for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
					if (parentFsm._LeaderboardItemList[i].ItemGo == go) {
						LeaderboardItem item = parentFsm._LeaderboardItemList[i];
						if (item.Info != null && !string.IsNullOrEmpty(item.Info.UID)) {
							BbhPlayerStatsWindowFsm.Create(item.Info.UID, item.DisplayName, item.PlayerImage);
						}
						break;
					}
				}
			}


			private void Get_Top () {
				bAskingForTop = true;

				// Asks for _TopEntriesMax entries of the Stars Earned board.
				_RequestId_Top = Bbh.Server.PlayfabLeaderboardGetLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_StarsEarned, parentFsm._TopEntriesMax, 0);
			}

			private void Get_Relative() {
				bAskingForRelative = true;

				_RequestId_Relative = Bbh.Server.PlayfabLeaderboardGetRelativeLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_StarsEarned, 3);
			}

			/// <summary>
			/// Accepts the top result first, then the relative one. A result with another request
			/// id, or with no request pending, is dropped.
			/// </summary>
			private void GetLeaderBoardResult (PlayfabLeaderboardResult obj)
			{
				
				if (obj.Success) {
					if (bAskingForTop && obj.RequestId == _RequestId_Top) {
						bAskingForTop = false;
						parentFsm._Leaderboard_Top = obj.Leaderboard;

						SetupBoard(LeaderboardFilter.Stars, true);

						Get_Relative();
					} else if (bAskingForRelative && obj.RequestId == _RequestId_Relative) {
						bAskingForRelative = false;
						parentFsm._Leaderboard_Relative = obj.Leaderboard;

						SetupBoard(LeaderboardFilter.Stars, false);

						for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
							SetClickHandler(parentFsm._LeaderboardItemList[i].ItemGo, ClickedButton_Icon);
						}
					}
				}
			}
		}


		/// <summary>
		/// Hunts Played board. It follows the same flow, using LeaderboardId_HuntsPlayed and the
		/// Hunt value icon.
		/// </summary>
		class Filter_Hunts_State : BaseState {
			private bool bAskingForTop = false;
			private bool bAskingForRelative = false;
			
			int _RequestId_Top = 0;
			int _RequestId_Relative = 0;
			
			
			private int		currentAnimIndex		= 0;
			private float	animDelay				= 0;
			
			protected override void EnterState ()
			{
				parentFsm._TitleLabel.text = "Global Leaderboard - Hunts Played";
				
				AddMessageHandler<PlayfabLeaderboardResult>(GetLeaderBoardResult);
				AddMessageHandler<PlayfabLeaderboardImageResult>(ImagesLeaderBoardResult);
				
				
				Get_Top();
			}
			
			void ImagesLeaderBoardResult (PlayfabLeaderboardImageResult obj)
			{
				if (obj.Success) {
					ApplyImage(obj.UID, obj.Image);
				}
			}
			
			protected override void FrameUpdate() {
				AnimatingEntries();
			}
			
			/// <summary>
			/// Fades one row in per 0.05 seconds, then clears the shared flag after the last row.
			/// </summary>
			void AnimatingEntries () {
				if (parentFsm._bAnimatingEntries) {
					animDelay += Time.deltaTime;
					
					if (animDelay > 0.05f) {
						animDelay = 0f;
						
						if (currentAnimIndex < parentFsm._LeaderboardItemList.Count) {
							AnimationManager.PlayAnimation(parentFsm._LeaderboardItemList[currentAnimIndex].ItemGo, BbhGuiAnimBank.Animations.Fade_In);
						}
						
						currentAnimIndex++;
						
						if (currentAnimIndex >= parentFsm._LeaderboardItemList.Count) {
							parentFsm._bAnimatingEntries = false;
						}
					}
				}
			}
			
			private void ClickedButton_Icon(GameObject go) {
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(
					LgBaseClass.GameObjectFindChild(go, "Flash"),
					BbhGuiAnimBank.Animations.Fade_Out
				);
				
				for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
					if (parentFsm._LeaderboardItemList[i].ItemGo == go) {
						LeaderboardItem item = parentFsm._LeaderboardItemList[i];
						if (item.Info != null && !string.IsNullOrEmpty(item.Info.UID)) {
							BbhPlayerStatsWindowFsm.Create(item.Info.UID, item.DisplayName, item.PlayerImage);
						}
						break;
					}
				}
			}
			
			
			private void Get_Top () {
				bAskingForTop = true;
				
				_RequestId_Top = Bbh.Server.PlayfabLeaderboardGetLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_HuntsPlayed, parentFsm._TopEntriesMax, 0);
			}
			
			private void Get_Relative() {
				bAskingForRelative = true;
				
				_RequestId_Relative = Bbh.Server.PlayfabLeaderboardGetRelativeLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_HuntsPlayed, 3);
			}
			
			/// <summary>
			/// Relative rows get click handlers only after SetupBoard has appended them, so every
			/// row can be clicked.
			/// </summary>
			private void GetLeaderBoardResult (PlayfabLeaderboardResult obj)
			{
				
				if (obj.Success) {
					if (bAskingForTop && obj.RequestId == _RequestId_Top) {
						bAskingForTop = false;
						parentFsm._Leaderboard_Top = obj.Leaderboard;
						
						SetupBoard(LeaderboardFilter.Hunts, true);
						
						Get_Relative();
					} else if (bAskingForRelative && obj.RequestId == _RequestId_Relative) {
						bAskingForRelative = false;
						parentFsm._Leaderboard_Relative = obj.Leaderboard;
						
						SetupBoard(LeaderboardFilter.Hunts, false);

						for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
							SetClickHandler(parentFsm._LeaderboardItemList[i].ItemGo, ClickedButton_Icon);
						}
					}
				}
			}
		}






		/// <summary>
		/// Player Level board. It follows the same flow, using LeaderboardId_PlayerLevel and the
		/// Level value icon.
		/// </summary>
		class Filter_Level_State : BaseState {
			private bool bAskingForTop = false;
			private bool bAskingForRelative = false;
			
			int _RequestId_Top = 0;
			int _RequestId_Relative = 0;
			
			
			private int		currentAnimIndex		= 0;
			private float	animDelay				= 0;
			
			protected override void EnterState ()
			{
				parentFsm._TitleLabel.text = "Global Leaderboard - Player Level";
				
				AddMessageHandler<PlayfabLeaderboardResult>(GetLeaderBoardResult);
				AddMessageHandler<PlayfabLeaderboardImageResult>(ImagesLeaderBoardResult);
				
				
				Get_Top();
			}
			
			void ImagesLeaderBoardResult (PlayfabLeaderboardImageResult obj)
			{
				if (obj.Success) {
					ApplyImage(obj.UID, obj.Image);
				}
			}
			
			protected override void FrameUpdate() {
				AnimatingEntries();
			}
			
			/// <summary>
			/// Fades one row in per 0.05 seconds, then clears the shared flag after the last row.
			/// </summary>
			void AnimatingEntries () {
				if (parentFsm._bAnimatingEntries) {
					animDelay += Time.deltaTime;
					
					if (animDelay > 0.05f) {
						animDelay = 0f;
						
						if (currentAnimIndex < parentFsm._LeaderboardItemList.Count) {
							AnimationManager.PlayAnimation(parentFsm._LeaderboardItemList[currentAnimIndex].ItemGo, BbhGuiAnimBank.Animations.Fade_In);
						}
						
						currentAnimIndex++;
						
						if (currentAnimIndex >= parentFsm._LeaderboardItemList.Count) {
							parentFsm._bAnimatingEntries = false;
						}
					}
				}
			}
			
			private void ClickedButton_Icon(GameObject go) {
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(
					LgBaseClass.GameObjectFindChild(go, "Flash"),
					BbhGuiAnimBank.Animations.Fade_Out
				);
				
				for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
					if (parentFsm._LeaderboardItemList[i].ItemGo == go) {
						LeaderboardItem item = parentFsm._LeaderboardItemList[i];
						if (item.Info != null && !string.IsNullOrEmpty(item.Info.UID)) {
							BbhPlayerStatsWindowFsm.Create(item.Info.UID, item.DisplayName, item.PlayerImage);
						}
						break;
					}
				}
			}
			
			private void Get_Top () {
				bAskingForTop = true;
				
				_RequestId_Top = Bbh.Server.PlayfabLeaderboardGetLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_PlayerLevel, parentFsm._TopEntriesMax, 0);
			}
			
			private void Get_Relative() {
				bAskingForRelative = true;
				
				_RequestId_Relative = Bbh.Server.PlayfabLeaderboardGetRelativeLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_PlayerLevel, 3);
			}
			
			/// <summary>
			/// Top result builds rows and triggers the relative request; the relative result
			/// finishes placement and wires clicks.
			/// </summary>
			private void GetLeaderBoardResult (PlayfabLeaderboardResult obj)
			{
				
				if (obj.Success) {
					if (bAskingForTop && obj.RequestId == _RequestId_Top) {
						bAskingForTop = false;
						parentFsm._Leaderboard_Top = obj.Leaderboard;
						
						SetupBoard(LeaderboardFilter.Level, true);
						
						Get_Relative();
					} else if (bAskingForRelative && obj.RequestId == _RequestId_Relative) {
						bAskingForRelative = false;
						parentFsm._Leaderboard_Relative = obj.Leaderboard;
						
						SetupBoard(LeaderboardFilter.Level, false);

						for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
							SetClickHandler(parentFsm._LeaderboardItemList[i].ItemGo, ClickedButton_Icon);
						}
					}
				}
			}
		}
		/// <summary>
		/// Hunt Score board. It follows the same flow with LeaderboardId_HuntScore; its rows have
		/// no value icon, so SetScrollItem moves the value label to x 52.
		/// </summary>
		class Filter_HuntScore_State : BaseState {
			private bool bAskingForTop = false;
			private bool bAskingForRelative = false;
			
			int _RequestId_Top = 0;
			int _RequestId_Relative = 0;
			
			
			private int		currentAnimIndex		= 0;
			private float	animDelay				= 0;
			
			protected override void EnterState ()
			{
				parentFsm._TitleLabel.text = "Global Leaderboard - Hunt Score";
				
				AddMessageHandler<PlayfabLeaderboardResult>(GetLeaderBoardResult);
				AddMessageHandler<PlayfabLeaderboardImageResult>(ImagesLeaderBoardResult);
				
				
				Get_Top();
			}
			
			void ImagesLeaderBoardResult (PlayfabLeaderboardImageResult obj)
			{
				if (obj.Success) {
					ApplyImage(obj.UID, obj.Image);
				}
			}
			
			protected override void FrameUpdate() {
				AnimatingEntries();
			}
			
			/// <summary>
			/// Fades one row in per 0.05 seconds, then clears the shared flag after the last row.
			/// </summary>
			void AnimatingEntries () {
				if (parentFsm._bAnimatingEntries) {
					animDelay += Time.deltaTime;
					
					if (animDelay > 0.05f) {
						animDelay = 0f;
						
						if (currentAnimIndex < parentFsm._LeaderboardItemList.Count) {
							AnimationManager.PlayAnimation(parentFsm._LeaderboardItemList[currentAnimIndex].ItemGo, BbhGuiAnimBank.Animations.Fade_In);
						}
						
						currentAnimIndex++;
						
						if (currentAnimIndex >= parentFsm._LeaderboardItemList.Count) {
							parentFsm._bAnimatingEntries = false;
						}
					}
				}
			}
			
			private void ClickedButton_Icon(GameObject go) {
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(
					LgBaseClass.GameObjectFindChild(go, "Flash"),
					BbhGuiAnimBank.Animations.Fade_Out
				);
				
				for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
					if (parentFsm._LeaderboardItemList[i].ItemGo == go) {
						LeaderboardItem item = parentFsm._LeaderboardItemList[i];
						if (item.Info != null && !string.IsNullOrEmpty(item.Info.UID)) {
							BbhPlayerStatsWindowFsm.Create(item.Info.UID, item.DisplayName, item.PlayerImage);
						}
						break;
					}
				}
			}
			
			
			private void Get_Top () {
				bAskingForTop = true;
				
				_RequestId_Top = Bbh.Server.PlayfabLeaderboardGetLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_HuntScore, parentFsm._TopEntriesMax, 0);
			}
			
			private void Get_Relative() {
				bAskingForRelative = true;
				
				_RequestId_Relative = Bbh.Server.PlayfabLeaderboardGetRelativeLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_HuntScore, 3);
			}
			
			private void GetLeaderBoardResult (PlayfabLeaderboardResult obj)
			{
				
				if (obj.Success) {
					if (bAskingForTop && obj.RequestId == _RequestId_Top) {
						bAskingForTop = false;
						parentFsm._Leaderboard_Top = obj.Leaderboard;
						
						SetupBoard(LeaderboardFilter.HuntScore, true);
						
						Get_Relative();
					} else if (bAskingForRelative && obj.RequestId == _RequestId_Relative) {
						bAskingForRelative = false;
						parentFsm._Leaderboard_Relative = obj.Leaderboard;
						
						// The relative pass places the player, hides the spinner and starts the
						// fade before click handlers are attached.
						SetupBoard(LeaderboardFilter.HuntScore, false);

						for (int i=0; i<parentFsm._LeaderboardItemList.Count; i++) {
							SetClickHandler(parentFsm._LeaderboardItemList[i].ItemGo, ClickedButton_Icon);
						}
					}
				}
			}
		}
	}
}
