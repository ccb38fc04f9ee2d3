/*
 * Fills a scrolling leaderboard for the current safari event and keeps it in step with the server.
 * The constructor enters InitState, which fetches the scene objects, builds a pool of row objects
 * from a template, reads the top-entry limit and calls SetLeaderboard. SetLeaderboard hides and
 * forgets every row, clears the cached entry lists and, after a short delay, enters a fresh
 * GetLeaderboardState. That state asks for the top list, builds rows from it, and only then asks
 * for the entries around the player. It then places the player among the rows, fades the rows in
 * one per tick, applies player images as they arrive and opens a stats window on click.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;



using LgPlayfab;
using static LgPlayfab.ILgPlayfabManager;

using BelviMex;
using static BelviMex.LgFsm;
using static BelviMex.LgFsmHelperStates;
using BelviMex.CoreClasses;


namespace BbhGame
{
	using static BbhFsmMessages.Server;
	
	class SafariEntranceHelperFsm : LgFsm
	{
	    #region Fields
		
	    /// <summary>
	    /// Pairs a pooled row object with the entry it shows; PlayerImage stays null until an image
	    /// arrives, which lets ApplyImage fill each row only once.
	    /// </summary>
	    private class LeaderboardItem
	    {
		public GameObject ItemGo;
		public PlayfabLeaderboardEntry Info;
		public string DisplayName;
		public Texture PlayerImage;
		public UITexture PlayerUiTexture;
		public GameObject UserHighlight;
	    }
		
		private BbhSafariEntranceFsm _ControllingFsm;

		
		private bool _bUpdateBoard;
		/// <summary>
		/// Set once SetupBoard(false) has finished the rows; while true, GetLeaderboardState fades
		/// rows in each frame, and SetLeaderboard clears it.
		/// </summary>
		private bool _bAnimatingEntries;

		private GameObject _ScrollSeperator;
		private GameObject _Spinner;
		
		private GameObject _ScrollTemplate;
		private GameObject _ScrollView;
		private LgGameObjectPool _ScrollPool;
		private UIProgressBar _Scrollbar;
		private int _TopEntriesMax;
		
		/// <summary>
		/// Filled by the first server answer (top entries) and the second (entries near the
		/// player); both are only read through SetupBoard.
		/// </summary>
		private LgJsonArray<PlayfabLeaderboardEntry> _Leaderboard_Top;
		private LgJsonArray<PlayfabLeaderboardEntry> _Leaderboard_Relative;
		
		/// <summary>
		/// Rows currently on screen in the order they were built; that order also drives the
		/// fade-in sequence.
		/// </summary>
		private List<LeaderboardItem> _LeaderboardItemList = new List<LeaderboardItem>();
    
	    #endregion
	    
	    
		public SafariEntranceHelperFsm(BbhSafariEntranceFsm controllingFsm)
		{
	    	_ControllingFsm = controllingFsm;
			SwapState(new InitState());
		}
		
		/// <summary>
		/// Resets the board and re-requests both lists; it can be called again at any time to
		/// refresh.
		/// </summary>
		public void SetLeaderboard()
		{
			_bUpdateBoard = true;
			
			if(_Spinner != null)
			{
				_Spinner.SetActive(true);
			}
			
			Bbh.Server.PlayfabLeaderboardKillCurrentImageRequests();
			
			_bAnimatingEntries = false;
			// Each row's animation is stopped and its alpha zeroed before it is hidden, so a
			// pooled row reused later does not show up mid-fade.
			for(int i = 0; i < _LeaderboardItemList.Count; ++i)
			{
				GameObject entryGo = _LeaderboardItemList[i].ItemGo;
				
				if(entryGo.GetComponent<Animation>() != null)
				{
					entryGo.GetComponent<Animation>().Stop();
				}
				
				_LeaderboardItemList[i].ItemGo.GetComponent<AnimatedAlpha>().alpha = 0.0f;
				_LeaderboardItemList[i].ItemGo.SetActive(false);
			}
			
			_LeaderboardItemList.Clear();
			if(_ScrollPool != null)
			{
				_ScrollPool.ReturnAll();
			}
			
			if(_ScrollSeperator != null)
			{
				_ScrollSeperator.SetActive(false);
			}
			
			if(_Leaderboard_Top != null)
			{
				_Leaderboard_Top.Clear();
			}
			
			if(_Leaderboard_Relative != null)
			{
				_Leaderboard_Relative.Clear();
			}
			
			//call playfab to re-issue request based on uid
			SwapState(new DelaySwapState(new GetLeaderboardState(), 0.02f));
		}
		
		/// <summary>
		/// Only for rows whose entry is the local player's and that already carry an icon id: the
		/// "IconDeco" child named after the player's current icon is shown and its siblings hidden.
		/// </summary>
		public void UpdatePlayerIcon()
		{
			for(int i = 0; i < _LeaderboardItemList.Count; ++i)
			{
				LeaderboardItem item = _LeaderboardItemList[i];
				if(item.Info.UID == PlayfabManager.PlayfabId)
				{
					if(!string.IsNullOrEmpty(item.Info.IconId))
					{
						IconData.IconInfo info = IconData.GetIconById(Bbh.CurrentPlayer.CurrentIconId);
						
						if(info != null)
						{
							GameObject iconDecoGo = LgBaseClass.GameObjectFindChild(item.ItemGo, "IconDeco");
							
							for(int t = 0; t < iconDecoGo.transform.childCount; ++t)
							{
								if(iconDecoGo.transform.GetChild(t).gameObject.name != info.ImageName)
								{
									iconDecoGo.transform.GetChild(t).gameObject.SetActive(false);
								}
							}
							
							GameObject iconGo = LgBaseClass.GameObjectFindChild(iconDecoGo, info.ImageName);
							if(iconGo != null)
							{
								iconGo.SetActive(true);
							}
						}
					}
				}
			}
		}
		
		public override void Destroy()
		{
			base.Destroy();
			
			if(_ScrollPool != null)	_ScrollPool.Destroy();
			if(_Leaderboard_Top != null) _Leaderboard_Top.Clear();
			if(_Leaderboard_Relative != null) _Leaderboard_Relative.Clear();
			_LeaderboardItemList.Clear();
			
			Bbh.Server.PlayfabLeaderboardKillCurrentImageRequests();
		}

		#region BaseState
		
		/// <summary>
		/// Row-building helpers shared by the states; they all read and write the parent's row list
		/// and entry lists.
		/// </summary>
		private class BaseState : LgNguiFsmState<SafariEntranceHelperFsm>
		{
			/// <summary>
			/// Fills one row from item.Info; the row must have children named as looked up here,
			/// since the found objects are used without null checks.
			/// </summary>
			protected void SetScrollItem(LeaderboardItem item)
			{
				UILabel rankText = LgBaseClass.GameObjectFindChild(item.ItemGo,"RankLabel").GetComponent<UILabel>();
				UILabel nameText = LgBaseClass.GameObjectFindChild(item.ItemGo,"NameLabel").GetComponent<UILabel>();
				UILabel scoreText = LgBaseClass.GameObjectFindChild(item.ItemGo,"ScoreLabel").GetComponent<UILabel>();
				UILabel rewardText = LgBaseClass.GameObjectFindChild(item.ItemGo,"RewardLabel").GetComponent<UILabel>();
				GameObject firstBg = LgBaseClass.GameObjectFindChild(item.ItemGo, "1stPlaceBg");
				GameObject secondBg = LgBaseClass.GameObjectFindChild(item.ItemGo, "2ndPlaceBg");
				GameObject thirdBg = LgBaseClass.GameObjectFindChild(item.ItemGo, "3rdPlaceBg");
				
				item.UserHighlight = LgBaseClass.GameObjectFindChild(item.ItemGo, "PlayerOutline");

				item.PlayerUiTexture = LgBaseClass.GameObjectFindChild(item.ItemGo,"PlayerImage").GetComponent<UITexture>();
				item.PlayerUiTexture.gameObject.SetActive(false);
				
				item.UserHighlight.SetActive(PlayfabManager.PlayfabId == item.Info.UID);
				
				GameObject iconCont = LgBaseClass.GameObjectFindChild(item.ItemGo, "IconDeco");
				IconData.IconInfo info = IconData.GetIconById(item.Info.IconId);
				
				// When the icon id matches no icon info, the row's icon children keep whatever
				// state they had.
				if(info != null)
				{
					for(int t = 0; t < iconCont.transform.childCount; ++t)
					{
						if(iconCont.transform.GetChild(t).gameObject.name != info.ImageName)
						{
							iconCont.transform.GetChild(t).gameObject.SetActive(false);
						}
					}

					if(!string.IsNullOrEmpty(item.Info.IconId))
					{
						GameObject iconGo = LgBaseClass.GameObjectFindChild(iconCont, info.ImageName);
						if(iconGo != null)
						{
							iconGo.SetActive(true);
						}
					}
				}
				
				// Builds a short name: characters are copied up to and including the first
				// whitespace, then, if the next character is not whitespace, it and a period are
				// added and copying stops. "Ab Cd" becomes "Ab C.", "Ab" stays "Ab", and "Ab  Cd"
				// becomes "Ab ".
				string playerName = string.Empty;
				for(int i = 0; i < item.Info.Name.Length; ++i)
				{
					char cha = item.Info.Name[i];
					playerName += cha;
					
					if(char.IsWhiteSpace(cha) == true)
					{
						if(item.Info.Name.Length > i+1)
						{
							char space = item.Info.Name[i+1];
							if(char.IsWhiteSpace(space) == false)
							{
								playerName += item.Info.Name[i+1];
								playerName += ".";
							}
						}
						break;
					}
				}
				item.DisplayName = playerName;
				
				// Position is zero-based, so rank text and reward lookup use Position + 1 and the
				// three place backgrounds match positions 0, 1 and 2.
				rankText.text = LgString.NumberToStringWithCommas(item.Info.Position + 1);
				nameText.text = item.DisplayName;
				scoreText.text = LgString.NumberToStringWithCommas(item.Info.Score);
				firstBg.SetActive(item.Info.Position == 0);
				secondBg.SetActive(item.Info.Position == 1);
				thirdBg.SetActive(item.Info.Position == 2);
				
				rewardText.text = "+" + LgString.NumberToStringWithCommas(Bbh.CurrentPlayer.SafariProgress.TrophyRewardByRank(item.Info.Position + 1));
			}
			
			
			/// <summary>
			/// With true, builds rows from the top list; with false, places the player among those
			/// rows using both lists and then starts the fade-in.
			/// </summary>
			protected void SetupBoard(bool bCreatingTop)
			{
				bool bPlayerOnBoard = false;
				
				if(bCreatingTop)
				{
					for(int i = 0; i < parentFsm._Leaderboard_Top.Count; ++i)
					{
						PlayfabLeaderboardEntry info = parentFsm._Leaderboard_Top[i];
						// Entries with a score of zero or less get no row, so there can be fewer
						// rows than entries.
						if(info.Score > 0)
						{
							GameObject leaderPoolGo = parentFsm._ScrollPool.UseElement();
							// Row names combine a group prefix ("1_" for top rows, "3_" for rows
							// near the player) with the position padded to nine digits, e.g.
							// position 12 gives "1_000000012".
							leaderPoolGo.name = "1_" + info.Position.ToString("000000000");
							leaderPoolGo.SetActive(true);

							leaderPoolGo.GetComponent<AnimatedAlpha>().alpha = 0.0f;
							
							LeaderboardItem item = new LeaderboardItem();
							item.ItemGo = leaderPoolGo;
							item.Info = info;
							SetScrollItem(item);
							
							if(PlayfabManager.PlayfabId == item.Info.UID)
							{
								bPlayerOnBoard = true;
							}
							
							parentFsm._LeaderboardItemList.Add(item);
						}
					}
				}
				else
				{
					for(int i = 0; i < parentFsm._Leaderboard_Top.Count; ++i)
					{
						PlayfabLeaderboardEntry entry = parentFsm._Leaderboard_Top[i];
						
						if(entry.Score > 0 && PlayfabManager.PlayfabId == entry.UID)
						{
							bPlayerOnBoard = true;
						}
					}
					
					// Finds the player's index in the top list, then gives the player's entry to
					// the first row that has the same score and a lower position. The row at the
					// player's index then receives the displaced entry. Example: positions 3 and 4
					// both score 500 and the player is at 4, so the player shows at 3 and the
					// other entry at 4.
					if(bPlayerOnBoard == true)
					{
						//this accounts for ties being held from top grouping into relative list, but username not being located
						//this also means reward isn't being applied to the user stats
						PlayfabLeaderboardEntry tiedEntry = null;
						int tiedPosition = 0;
						for(int i = 0; i < parentFsm._Leaderboard_Top.Count; ++i)
						{
							PlayfabLeaderboardEntry entry = parentFsm._Leaderboard_Top[i];
							
							if(entry.Score > 0 && PlayfabManager.PlayfabId == entry.UID)
							{
								tiedEntry = entry;
								tiedPosition = i;
								break;
							}
						}
						
						PlayfabLeaderboardEntry swappedEntry = null;
						int swappedPosition = 0;
						bool swappedAssigned = false;
						for(int i = 0; i < parentFsm._LeaderboardItemList.Count; ++i)
						{
							LeaderboardItem item = parentFsm._LeaderboardItemList[i];
							
							if(swappedAssigned == false && item.Info.Score == tiedEntry.Score && item.Info.Position < tiedEntry.Position)
							{
								// The displaced entry is cloned because this row's Info is
								// replaced next.
								swappedEntry = item.Info.CloneForReal() as PlayfabLeaderboardEntry;
								// Read before the player's entry has its Position overwritten just
								// below.
								swappedPosition = tiedEntry.Position;
								
								int itemPos = item.Info.Position;
								item.Info = tiedEntry;
								
								// This changes the player's entry object itself, which is the same
								// object held in the top list.
								item.Info.Position = itemPos;
								
								bPlayerOnBoard = true;
								
								SetScrollItem(item);
								
								item.UserHighlight.SetActive(true);
								swappedAssigned = true;
							}
							
							if(tiedPosition == i && swappedEntry != null)
							{
								item.Info = swappedEntry;
								
								item.Info.Position = swappedPosition;
								
								SetScrollItem(item);
								
								item.UserHighlight.SetActive(false);
								break;
							}
						}
					}
					
					bool topScoreSet = false;
					// The player is not in the top list, so their first positive-score entry is
					// taken from the list of entries near the player; topScoreSet records that one
					// was found.
					if(bPlayerOnBoard == false)
					{
						PlayfabLeaderboardEntry topScore = null;
						for(int i = 0; i < parentFsm._Leaderboard_Relative.Count; ++i)
						{
							PlayfabLeaderboardEntry info = parentFsm._Leaderboard_Relative[i];
							if(info.Score > 0 && PlayfabManager.PlayfabId == info.UID)
							{
								topScore = info;
								if(topScore.Score > 0)
								{
									topScoreSet = true;
								}
								break;
							}
						}
						
						// If a top row has the same score, the player's entry takes over that row
						// and keeps its position, so a tied player shows inside the top group; the
						// entry that row showed is no longer displayed.
						if(topScore != null)
						{
							for(int t = 0; t < parentFsm._LeaderboardItemList.Count; ++t)
							{
								LeaderboardItem item = parentFsm._LeaderboardItemList[t];
								
								if(item.Info.Score == topScore.Score)
								{
									int oldPos = item.Info.Position;
									item.Info = topScore;
									item.Info.Position = oldPos;

									bPlayerOnBoard = true;
									
									SetScrollItem(item);
									
									item.UserHighlight.SetActive(true);
									
									break;
								}
							}
						}
					}
					
					// Only when the player has a positive score outside the top rows: the
					// separator is shown and every positive-score entry near the player is added
					// below it.
					if(bPlayerOnBoard == false && topScoreSet == true)
					{
						parentFsm._ScrollSeperator.SetActive(true);
						
						for(int i = 0; i < parentFsm._Leaderboard_Relative.Count; ++i)
						{
							PlayfabLeaderboardEntry entry = parentFsm._Leaderboard_Relative[i];
							if(entry.Score > 0)
							{
								GameObject leaderPoolGo = parentFsm._ScrollPool.UseElement();
								leaderPoolGo.name = "3_" + entry.Position.ToString("000000000");
								leaderPoolGo.SetActive(true);

								leaderPoolGo.GetComponent<AnimatedAlpha>().alpha = 0.0f;
								
								LeaderboardItem item = new LeaderboardItem();
								item.ItemGo = leaderPoolGo;
								item.Info = entry;
								parentFsm._LeaderboardItemList.Add(item);
								SetScrollItem(item);
							}
						}
					}
					
					for(int i = 0; i < parentFsm._LeaderboardItemList.Count; ++i)
					{
						GameObject entryGo = parentFsm._LeaderboardItemList[i].ItemGo;
						if(entryGo.GetComponent<Animation>() != null)
						{
							entryGo.GetComponent<Animation>().Stop();
						}
					}
					
					parentFsm._Spinner.SetActive(false);

					// Reposition lays the rows out in the grid and ResetPosition scrolls back to
					// the start before the fade begins.
					parentFsm._ScrollView.GetComponent<UIGrid>().Reposition();
					parentFsm._ScrollView.GetComponent<UIScrollView>().ResetPosition();
					
					parentFsm._bAnimatingEntries = true;
				}
			}
			
			/// <summary>
			/// Every row for the uid that has no image yet receives the texture at 70 by 70 and
			/// depth 20; later images for the same uid are ignored.
			/// </summary>
			protected void ApplyImage(string uid, Texture tex)
			{
				bool processed = false;
				for(int i = 0; i < parentFsm._LeaderboardItemList.Count; ++i)
				{
					LeaderboardItem item = parentFsm._LeaderboardItemList[i];
					
					if(item.Info.UID == uid && item.PlayerImage == null)
					{
						processed = true;
						item.PlayerImage = tex;

						item.PlayerUiTexture.mainTexture = tex;
						item.PlayerUiTexture.gameObject.SetActive(true);
						item.PlayerUiTexture.width = 70;
						item.PlayerUiTexture.height = 70;
						item.PlayerUiTexture.depth = 20;
					}
				}
			}
		}
		#endregion
		
		#region InitState
		
		private class InitState : BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();
				
				// Each scene object is fetched by a fixed asset id; the scroll view must carry a
				// UIScrollView, and the separator starts hidden until SetupBoard needs it.
				parentFsm._ScrollView = AssetManager.FindGameObjectByUID(1453929539);
				parentFsm._Scrollbar = parentFsm._ScrollView.GetComponent<UIScrollView>().verticalScrollBar;
				
				parentFsm._ScrollTemplate = AssetManager.FindGameObjectByUID(1453929540);
				parentFsm._ScrollPool = new LgGameObjectPool("_Pool", parentFsm._ScrollTemplate, false, 10, 100);

				parentFsm._ScrollSeperator = AssetManager.FindGameObjectByUID(1453929544);
				parentFsm._ScrollSeperator.SetActive(false);
				
				
				parentFsm._Spinner = AssetManager.FindGameObjectByUID(1453929545);
				
				// Falls back to 10 top entries when the tunable is missing.
				parentFsm._TopEntriesMax = Bbh.GameTunables.TryGetValue<int>("Leaderboard_TopEntryMax",10);
				
				parentFsm.SetLeaderboard();
			}
		}
		#endregion
		
		#region GetLeaderboardState
		
		private class GetLeaderboardState : BaseState
		{
			/// <summary>
			/// The flags and request ids pair each answer with the request that caused it, since
			/// the handlers receive every leaderboard result.
			/// </summary>
			bool bAskingForTop = false;
			bool bAskingForRelative = false;
			
			int currentAnimIndex = 0;
			float animDelay = 0.0f;
			
	    	#region Fields

		    private int _RequestId_Top = 0;
		    private int _RequestId_Relative = 0;

	    	#endregion
	    	
			protected override void EnterState()
			{
		    	AddMessageHandler<PlayfabLeaderboardResult>(GetLeaderBoardResult, false);
		    	AddMessageHandler<PlayfabLeaderboardImageResult>(ImagesLeaderBoardResult, false);
				
				Get_Top();
			}
			
			private void ImagesLeaderBoardResult(PlayfabLeaderboardImageResult obj)
			{
				if(obj.Success == true)
				{
					ApplyImage(obj.UID, obj.Image);
				}
			}
			
			protected override void FrameUpdate()
			{
				AnimatingEntries();
			}

			/// <summary>
			/// Each time the accumulated delay passes 0.05 seconds, the next row fades in, so ten
			/// rows take a little over half a second. With no rows, the flag clears on the first
			/// tick.
			/// </summary>
			private void AnimatingEntries()
			{
				if(parentFsm._bAnimatingEntries == true)
				{
					animDelay += Time.deltaTime;
					if(animDelay > 0.05f)
					{
						animDelay = 0.0f;
						
						if(currentAnimIndex < parentFsm._LeaderboardItemList.Count)
						{
							AnimationManager.PlayAnimation(parentFsm._LeaderboardItemList[currentAnimIndex].ItemGo, BbhGuiAnimBank.Animations.Fade_In);
						}

						currentAnimIndex++;
						if(currentAnimIndex >= parentFsm._LeaderboardItemList.Count)
						{
							parentFsm._bAnimatingEntries = false;
						}
					}
				}
			}

			/// <summary>
			/// Flashes the clicked row, finds its entry by row object and opens the stats window
			/// with its uid, short name and image, which is null if none has arrived yet.
			/// </summary>
			private void ClickedButton_Icon(GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);

				for(int i = 0; i < parentFsm._LeaderboardItemList.Count; ++i)
				{
					if(parentFsm._LeaderboardItemList[i].ItemGo == go)
					{
						LeaderboardItem item = parentFsm._LeaderboardItemList[i];
		    				
		    				if(item.Info != null && !string.IsNullOrEmpty(item.Info.UID))
		    				{
							BbhPlayerStatsWindowFsm.Create(item.Info.UID, item.DisplayName, item.PlayerImage);
		    				}
		    				
						break;
					}
				}
			}
			
			private void Get_Top()
			{
				bAskingForTop = true;
				
				// Asks for _TopEntriesMax entries starting at position zero of today's safari
				// leaderboard.
				_RequestId_Top = Bbh.Server.PlayfabLeaderboardGetLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_TodaysSafariEvent, parentFsm._TopEntriesMax, 0);
				LgBaseClass.LogError("Asking for LB for event: " + Bbh.LeaderboardId_TodaysSafariEvent + ", the endDate: " + Bbh.SafariEndDate);
			}

			private void Get_Relative()
			{
				bAskingForRelative = true;
				
				_RequestId_Relative = Bbh.Server.PlayfabLeaderboardGetRelativeLeaderboard(parentFsm.InstanceId, Bbh.LeaderboardId_TodaysSafariEvent, 3);
			}
		
			/// <summary>
			/// A failed answer is dropped without a retry, so the spinner stays on.
			/// </summary>
			private void GetLeaderBoardResult(PlayfabLeaderboardResult obj)
			{
				if( obj.Success)
				{
					if(bAskingForTop == true && obj.RequestId == _RequestId_Top)
					{
						bAskingForTop = false;
						
						parentFsm._Leaderboard_Top = obj.Leaderboard;
						// The top rows must exist before the second step, because
						// SetupBoard(false) matches the player against them; that is why the
						// second request is only sent here.
						SetupBoard(true);
						
						Get_Relative();
					}
					else if(bAskingForRelative == true && obj.RequestId == _RequestId_Relative)
					{
						bAskingForRelative = false;
						
						parentFsm._Leaderboard_Relative = obj.Leaderboard;
						SetupBoard(false);
						
						// Click handlers are attached only after the second answer, once every row
						// is in the list.
						for(int i = 0; i < parentFsm._LeaderboardItemList.Count; ++i)
						{
							SetClickHandler(parentFsm._LeaderboardItemList[i].ItemGo, ClickedButton_Icon);
						}
					}
				}
			}
		}
		#endregion
	}
}
