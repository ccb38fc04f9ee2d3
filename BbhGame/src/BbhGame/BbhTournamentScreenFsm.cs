/*
 * Runs the tournament leaderboard screen as a chain of states. The init state loads the screen
 * prefab, finds its widgets, builds three row pools and collects the unlocked tournament areas.
 * The screen then fades in and settles in the idle state. In idle, choosing an area clears the
 * pools and, after a short delay, requests the friend leaderboard for that area and for each of
 * its primary hunts. The LeaderboardRetrieved handler turns each reply into ranked rows,
 * inactive-friend rows or hunt cards, and a timed check copies cached Facebook pictures into the
 * rows. Closing fades the screen out, destroys the machine, its pools and the prefab, and
 * broadcasts ScreenClosed.
 */
using UnityEngine;
using System;
using BelviMex;
using BelviMex.CoreClasses;
using static BbhGame.BbhFsmMessages;
using static BbhGame.BbhFsmMessages.Leaderboards;
using static BbhGame.BbhFsmMessages.Server;
using static BbhGame.BbhFsmMessages.Gui;
using LgFacebookManager;
using System.Collections.Generic;

namespace BbhGame
{
	/// <summary>
	/// Every nested state reads and writes the fields below through parentFsm, so the widget
	/// references set in InitState must exist before any idle handler runs.
	/// </summary>
	public class BbhTournamentScreenFsm : LgFsm
	{
		GameObject _MainPrefab;
		GameObject _MainRoot;
		GameObject _CloseButton;
		GameObject _Fade;
		
		GameObject _NoFriends_Root;
		GameObject _NoFriends_InviteButton;
		
		UILabel _AreaLabel;
		GameObject _ArrowButton_Left;
		GameObject _ArrowButton_Right;
		
		UILabel _DurationLabel;
		
		GameObject _Leaderboard_Scrollbar;
		GameObject _Leaderboard_Scrollview;
		GameObject _Leaderboard_Template;
		LgGameObjectPool _Leaderboard_Pool;
		/// <summary>
		/// Maps a ranked player's Facebook id to that player's leaderboard row. LeaderBoardCheck
		/// walks it to assign profile pictures.
		/// </summary>
		Dictionary<string, GameObject> _Leaderboard_Dict = new Dictionary<string, GameObject>();
		
		GameObject _InactivePlayers_Template;
		LgGameObjectPool _InactiveFriend_Pool;
		/// <summary>
		/// Maps an inactive friend's id to that friend's row. ClickedButton_AskFriend gets the
		/// friend id back by matching the clicked row's instance id against the values.
		/// </summary>
		Dictionary<string, GameObject> _InactiveFriend_Dict = new Dictionary<string, GameObject>();
		GameObject _InviteFriendButton;
		GameObject _Leaderboard_NotRanked; 
		
		GameObject _Hunts_NotRanked;
		
		UIGrid _Hunts_Grid;
		GameObject _Hunts_Template;
		LgGameObjectPool _Hunts_Pool;
		
		UILabel _Hunts_RankLabel;
		UILabel _Hunts_TotalLabel;
		
		GameObject _Hunts_YourRoot;
		UITexture _Hunts_YourTexture;
		UILabel _Hunts_YourNameLabel;
		
		UILabel _CurrentPrizeLabel;
		
		GameObject _SpinRoot;
		GameObject _HuntSpinner;
		
		/// <summary>
		/// The latest area leaderboard reply. UpdateReward reads it, so LeaderBoardHandler stores
		/// it before calling SetLeaderboard.
		/// </summary>
		LgJsonArray<LeaderboardEntry> _LeaderboardEntries;
		/// <summary>
		/// Only the four tournament area ids the player has unlocked, kept in the order
		/// AreaData.GetAllAreas returns them.
		/// </summary>
		List<string> _AllAreaIds = new List<string>();
		int _CurrentAreaIndex;
		
		
		/// <summary>
		/// Resolved in SetArea. SetHunt and SetLeaderboard compare hunts and taunt keys against its
		/// UniqueId.
		/// </summary>
		AreaData.AreaInfo _CurrentAreaInfo;
		
		/// <summary>
		/// Hunt ids requested for the current area. LeaderBoardHandler uses this list to tell hunt
		/// replies from area replies.
		/// </summary>
		List<string> _CurrentHuntId_List = new List<string>();
		
		/// <summary>
		/// Hunts that already have a card, so a repeated reply for the same hunt does not add a
		/// second card.
		/// </summary>
		List<string> _HuntsCreated_List = new List<string>();
		
		List<HuntData.HuntInfo> _AllHunts;
		
		#region CONSTRUCTION - DESTRUCTION

		/// <summary>
		/// Private so that instances come only from Create. Every new machine starts in InitState.
		/// </summary>
		private BbhTournamentScreenFsm() : base()
		{
			SwapState(new InitState());
		}
		
		/// <summary>
		/// Keeps a single instance in Bbh.TournamentScreenFsm. A second call returns the live
		/// screen without running InitState again.
		/// </summary>
		public static BbhTournamentScreenFsm Create()
		{
			if (Bbh.TournamentScreenFsm == null)
			{
				Bbh.TournamentScreenFsm = new BbhTournamentScreenFsm();
			}
			
			return Bbh.TournamentScreenFsm;
		}
		
		/// <summary>
		/// Clearing Bbh.TournamentScreenFsm lets the next Create build a fresh screen. The pool
		/// null checks cover a machine destroyed before InitState created the pools.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
			GameObject.Destroy(_MainPrefab);
			AssetManager.NotifyAssetsDeleted();
			
			Bbh.TournamentScreenFsm = null;
			
			if (_Leaderboard_Pool != null)
			{
				_Leaderboard_Pool.Destroy();
			}
			
			if (_InactiveFriend_Pool != null)
			{
				_InactiveFriend_Pool.Destroy();
			}
			
			if (_Hunts_Pool != null)
			{
				_Hunts_Pool.Destroy();
			}
			
			BroadcastMessage(ScreenClosed.Create(LgObject.GetDefaultName<BbhTournamentScreenFsm>()), false);
		}

		#endregion
		#region BASE STATE
		
		/// <summary>
		/// Holds the list-building helpers that IdleState calls when leaderboard replies arrive.
		/// </summary>
		private class BaseState : LgNguiFsmState<BbhTournamentScreenFsm>
		{
			public BaseState() : base() { }
			
			/// <summary>
			/// Adds one hunt card for huntId. A null Leaderboard means the player has no score on
			/// that hunt, so the card shows 0 and "not ranked".
			/// </summary>
			protected void SetHunt(LgJsonArray<LeaderboardEntry> Leaderboard, string huntId)
			{
				HuntData.HuntInfo hunt = HuntData.GetHuntById(huntId);
				// The area check drops hunt replies that arrive after the player has switched to
				// another area. The Contains check stops a repeated reply from adding a duplicate
				// card.
				if ((hunt.GetAreaInfo().UniqueId == parentFsm._CurrentAreaInfo.UniqueId) && (!parentFsm._HuntsCreated_List.Contains(huntId)))
				{
					parentFsm._HuntsCreated_List.Add(huntId);
					// The hunt spinner hides only once a fourth card exists.
					if (parentFsm._HuntsCreated_List.Count == 4)
					{
						parentFsm._HuntSpinner.SetActive(false);
					}
					
					int mine = 0;
					int rank = 0;
					string rankString = string.Empty;
					
					if (Leaderboard != null)
					{
						// Rank comes from list position: the first entry whose FBId matches the
						// player gives rank i + 1 and that entry's score.
						for (int i = 0; i < Leaderboard.Count; ++i)
						{
							if (Leaderboard[i].FBId == LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id)
							{
								mine = Leaderboard[i].Score;
								rank = i + 1;
								string prizeString = string.Empty;
								string rankBase = string.Empty;
								// Only the top three get a place suffix. For example, index 1
								// gives "2nd Place" and index 6 gives "Rank 7", with commas once
								// the rank passes 999.
								switch (i)
								{
									case 0:
										prizeString = "st Place";
										break;
									case 1:
										prizeString = "nd Place";
										break;
									case 2:
										prizeString = "rd Place";
										break;
									default:
										prizeString = string.Empty;
										rankBase = "Rank ";
										break;
								}
								
								rankString = rankBase + LgString.NumberToStringWithCommas(rank) + prizeString;
								
								break;
							}
						}
					}
					else
					{
					}
					
					
					
					// The pooled card is named by hunt id.
					GameObject go = parentFsm._Hunts_Pool.UseElement();
					go.name = hunt.UniqueId;
					go.GameObjectFindChild("ScoreLabel").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(mine);
					go.GameObjectFindChild("NameLabel").GetComponent<UILabel>().text = hunt.DisplayName;
					if (rank > 0)
					{
						go.GameObjectFindChild("RankLabel").GetComponent<UILabel>().text = rankString;
					}
					else
					{
						go.GameObjectFindChild("RankLabel").GetComponent<UILabel>().text = "[i]not ranked";
					}
					
					bool unlocked = false;
					bool unlocked2 = false;
					bool unlocked3 = false;
					bool unlocked4 = false;
					
					// Exactly one star object ends up active. It is 0Star without a one-star
					// completion, otherwise 3Star, 2Star or 1Star. Three-star is tested before
					// two-star, so the highest completion wins.
					if (Bbh.CurrentPlayer.HuntProgress.HasCompletedOneStarHunt(hunt.UniqueId))
					{
						if (Bbh.CurrentPlayer.HuntProgress.HasCompletedThreeStarHunt(hunt.UniqueId))
						{
							unlocked4 = true;
						}
						else if (Bbh.CurrentPlayer.HuntProgress.HasCompleted2StarHunt(hunt.UniqueId))
						{
							unlocked3 = true;
						}
						else
						{
							unlocked2 = true;
						}
					}
					else
					{
						unlocked = true;
					}
					
					
					go.GameObjectFindChild("0Star").SetActive(unlocked);
					go.GameObjectFindChild("1Star").SetActive(unlocked2);
					go.GameObjectFindChild("2Star").SetActive(unlocked3);
					go.GameObjectFindChild("3Star").SetActive(unlocked4);
					
					
					
					// The grid is repositioned after each card so the newly used pool element
					// takes its slot.
					parentFsm._Hunts_Grid.Reposition();	
					
				}
				
			}
			
			/// <summary>
			/// Rebuilds both friend lists from one area reply. Leaderboard must not be null because
			/// its Count is read directly.
			/// </summary>
			protected void SetLeaderboard(LgJsonArray<LeaderboardEntry> Leaderboard)
			{
				
				// Pools and dictionaries are emptied first so a refresh leaves no stale rows. The
				// dictionaries use Add, which throws on a key that is already present.
				parentFsm._Leaderboard_Pool.ReturnAll();
				parentFsm._Leaderboard_Dict.Clear();
				
				parentFsm._InactiveFriend_Pool.ReturnAll();
				parentFsm._InactiveFriend_Dict.Clear();
				
				parentFsm._Leaderboard_Scrollview.SetActive(true);
				parentFsm._Leaderboard_NotRanked.SetActive(false);
				
				// Collects every id with no cached texture so that one GetPictures call at the end
				// fetches them all.
				LgJsonArray<string> pictureIds = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.ReadOnly);
				List<string> activeIds = new List<string>();
				
				for (int i = 0; i < Leaderboard.Count; ++i)
				{
					bool me = false;
					if (Leaderboard[i].FBId == LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id)
					{
						me = true;
					}
					
					activeIds.Add(Leaderboard[i].FBId); //so we know who is not active
					
					
					GameObject go = parentFsm._Leaderboard_Pool.UseElement();
					// The zero-padded index makes names compare in rank order; for example, index
					// 12 becomes "A_Rank_0012".
					go.name = "A_Rank_" + i.ToString("0000");
					
					Texture cachedTexture = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(Leaderboard[i].FBId);
					if (cachedTexture == null)
					{
						pictureIds.Add(Leaderboard[i].FBId, -1);
					}
					
					
					go.GameObjectFindChild("NameLabel").GetComponent<UILabel>().text = Leaderboard[i].UserName;
					
					string scoreString = LgString.NumberToStringWithCommas(Leaderboard[i].Score);
					string rankText = LgString.NumberToStringWithCommas(i + 1);
					string prizeString = string.Empty;
					string rankBase = string.Empty;
					bool first = false;
					bool second = false;
					bool third = false;
					bool other = false;
					
					// Exactly one of the four background flags is set, chosen by position in the
					// same way as the rank text.
					switch (i)
					{
					case 0:
						first = true;
							prizeString = "st Place";
						break;
					case 1:
						second = true;
						prizeString = "nd Place";
						break;
					case 2:
						third = true;
						prizeString = "rd Place";
						break;
					default:
						other = true;
						prizeString = string.Empty;
						rankBase = "Rank ";
						break;
					}
					
					go.GameObjectFindChild("1stPlaceBg").SetActive(first);
             		go.GameObjectFindChild("2ndPlaceBg").SetActive(second);
					go.GameObjectFindChild("3rdPlaceBg").SetActive(third);
					go.GameObjectFindChild("OtherBg").SetActive(other);
					
					go.GameObjectFindChild("RankLabel").GetComponent<UILabel>().text = rankBase + rankText + prizeString;
					
					// The player's own row gets a yellow outlined score with the NGUI "[b]" bold
					// prefix. Its rank and score are also copied to the summary panel, which shows
					// the same place background.
					if (me)
					{
						
						parentFsm._Hunts_YourRoot.SetActive(true);
						parentFsm._Hunts_YourRoot.GameObjectFindChild("1stPlaceBg").SetActive(first);
             			parentFsm._Hunts_YourRoot.GameObjectFindChild("2ndPlaceBg").SetActive(second);
						parentFsm._Hunts_YourRoot.GameObjectFindChild("3rdPlaceBg").SetActive(third);
						parentFsm._Hunts_YourRoot.GameObjectFindChild("OtherBg").SetActive(other);
						
						go.GameObjectFindChild("ScoreLabel").GetComponent<UILabel>().color = Color.yellow; 
						go.GameObjectFindChild("ScoreLabel").GetComponent<UILabel>().effectStyle = UILabel.Effect.Outline;
						go.GameObjectFindChild("ScoreLabel").GetComponent<UILabel>().effectDistance = new Vector2(2, 2);
						scoreString = "[b]" + scoreString;
						
						parentFsm._Hunts_TotalLabel.text = scoreString;
						parentFsm._Hunts_TotalLabel.effectDistance = new Vector2(2, 2);
						parentFsm._Hunts_RankLabel.text = go.GameObjectFindChild("RankLabel").GetComponent<UILabel>().text;
					}
					else
					{
						// Pooled rows are reused, so rows for other players must reset the style a
						// previous refresh may have left highlighted.
						go.GameObjectFindChild("ScoreLabel").GetComponent<UILabel>().color = new Color(0f, 0f, 0f); 
						go.GameObjectFindChild("ScoreLabel").GetComponent<UILabel>().effectStyle = UILabel.Effect.None;
						go.GameObjectFindChild("ScoreLabel").GetComponent<UILabel>().effectDistance = new Vector2(1, 1);
					}
					
					
					go.GameObjectFindChild("ScoreLabel").GetComponent<UILabel>().text = scoreString;
					
					
					parentFsm._Leaderboard_Dict.Add(Leaderboard[i].FBId, go);
				}
				
				//now to find out which friends are not active...
				LgJsonArray<string> friends = (LgJsonArray<string>)LgFacebookManager.ILgFacebookManager.FacebookManager.CachedFriendList;
				for (int i = 0; i < friends.Count; ++i)
				{
					string id = friends[i];
					
					if (!activeIds.Contains(id))
					{
						GameObject go = parentFsm._InactiveFriend_Pool.UseElement();
						// The name uses the friend-list index, not a count of inactive rows, so
						// the numbers can have gaps.
						go.name = "I_Friend" + i.ToString("0000");
						
						BbhFriendsFsm.BbhFriend friend = Bbh.FriendFsm.GetFriend(id);
						if (friend != null)
						{
							go.GameObjectFindChild("NameLabel").GetComponent<UILabel>().text = friend.DisplayName;
						}
						
						Texture cachedTexture = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(id);
						if (cachedTexture == null)
						{
							pictureIds.Add(id, -1);
						}
						else
						{
							
						}
						
						// A taunt is allowed unless FriendsSentNotificationsTo already holds
						// "friendId_areaId". For example, friend 42 in Area_0003 is blocked by
						// "42_Area_0003", which allows one ask per friend per area.
						bool bEnableTaunt = true;
						
						for (int s = 0; s < Bbh.CurrentPlayer.FriendsSentNotificationsTo.Count; ++s)
						{
							if (Bbh.CurrentPlayer.FriendsSentNotificationsTo[s] == id + "_" + parentFsm._CurrentAreaInfo.UniqueId)
							{
								bEnableTaunt = false;
								break;
							}
						}
						
						// The collider and the AskButton are switched together, so a friend who
						// was already asked cannot be clicked.
						go.GetComponent<BoxCollider>().enabled = bEnableTaunt;
						go.GameObjectFindChild("AskButton").SetActive(bEnableTaunt);
						
						
						
						parentFsm._InactiveFriend_Dict.Add(id, go);
					}
				}
				//end of who is not active...
				
				
				if (pictureIds.Count > 0)
				{
					// The pictures arrive later. LeaderBoardCheck keeps reassigning textures so
					// they appear once they are cached.
					LgFacebookManager.ILgFacebookManager.FacebookManager.GetPictures(pictureIds);
				}
				
				
				// UpdateReward depends on _LeaderboardEntries already holding this reply.
				UpdateReward();
				
				
				// The grid is repositioned before the scroll view resets so the scroll bounds
				// match the rebuilt rows.
				parentFsm._Leaderboard_Scrollview.GetComponent<UIGrid>().Reposition();
				parentFsm._Leaderboard_Scrollview.GetComponent<UIScrollView>().ResetPosition();
				
				if (Leaderboard.Count > 0)
				{
					parentFsm._SpinRoot.SetActive(false);
				}
				else
				{
					parentFsm._SpinRoot.SetActive(false);
				}
				
				
				// Handlers are cleared before being added because pooled rows survive refreshes
				// and would otherwise fire once for every past refresh.
				foreach(KeyValuePair<string, GameObject> c in parentFsm._InactiveFriend_Dict)
				{
					UIEventListener.Get(c.Value).onClick = null;
					UIEventListener.Get(c.Value).onClick += this.ClickedButton_AskFriend;
				}
				
				
			}
			
			/// <summary>
			/// Finds the friend id behind the clicked row, sends a Facebook notification naming the
			/// current area, and then locks that row for the area.
			/// </summary>
			protected void ClickedButton_AskFriend(GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				
				foreach(KeyValuePair<string, GameObject> c in parentFsm._InactiveFriend_Dict)
				{

					
					if (c.Value.GetInstanceID() == go.GetInstanceID())
					{
						string id = c.Key;
						
						// This gives the same area as _CurrentAreaInfo, because SetArea sets both
						// the index and the info together.
						AreaData.AreaInfo info = AreaData.GetAreaInfo(parentFsm._AllAreaIds[parentFsm._CurrentAreaIndex]);
						
						string c1 = LgFacebookManager.ILgFacebookManager.FacebookManager.Me.FirstName;
						
						
						string message = c1 + " wants you to come play in the " + info.Name + " Tournament!";
						
						Bbh.Server.RegisterFacebookNotification(id, message, 0, 86400, 999, string.Empty, "default", "general_client");
						
						go.GameObjectFindChild("AskButton").SetActive(false);
						go.GetComponent<BoxCollider>().enabled = false;
						// The recorded key uses the same "friendId_areaId" format that
						// SetLeaderboard checks. SaveGame persists it, so the lock holds on later
						// visits.
						Bbh.CurrentPlayer.FriendsSentNotificationsTo.Add(id + "_" + info.UniqueId);
						Bbh.Metrics.TrackEvent("AskFriendToPlayTournament");
						Bbh.Server.SaveGame();
						
						
						
					}
				}

			}
			
			/// <summary>
			/// Shows the prize for the player's standing in the current area, read from the weekly
			/// reward entry "Rewards_" + area id.
			/// </summary>
			protected void UpdateReward()
			{
				WeeklyRewardData.WeeklyRewardInfo weeklyReward = WeeklyRewardData.GetRewardById("Rewards_" + parentFsm._CurrentAreaInfo.UniqueId);
				LgBaseClass.DebugAssert(weeklyReward != null, "Could not find WeeklyRewardData.WeeklyRewardInfo by id: " + "Rewards_" + parentFsm._CurrentAreaInfo.UniqueId);
				
				
				int mePosition = 0;
				
				string myId = LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id;
				int myRanking = -1;
				// myRanking is the player's 1-based position, or -1 if absent. mePosition counts
				// every other entry.
				for (int i = 0; i < parentFsm._LeaderboardEntries.Count; ++i)
				{
					if (parentFsm._LeaderboardEntries[i].FBId != myId)
					{
						mePosition++;
					}
					else
					{
						myRanking = i + 1;
					}
				}
				int myWorth = 0;
				
				
				
				// For example, 5 entries with the player second gives myRanking 2 and SecondPlace.
				// mePosition is 4, so with SecondPlace 10 the shown amount is 40.
				switch (myRanking)
				{
				case -1:
					myWorth = 0;
					break;
				case 1:
					myWorth = weeklyReward.FirstPlace;
					break;
				case 2:
					myWorth = weeklyReward.SecondPlace;
					break;
				case 3:
					myWorth = weeklyReward.ThirdPlace;
					break;
				default:
					myWorth = weeklyReward.EveryoneElse;
					break;
				}
				
				
				
				string resultString = string.Empty;
				
				int amount = (myWorth * mePosition);
				
				// A player missing from the board sees the no-rank string in red and both
				// not-ranked markers. Otherwise both markers are hidden.
				if (myRanking == -1)
				{
					// "[FF2222]" is an NGUI inline colour code, which makes the text red.
					resultString = "[FF2222]" + Bbh.Strings.Lookup("LEADERBOARD_NORANK");
					
					parentFsm._Leaderboard_NotRanked.SetActive(true);
					parentFsm._Hunts_NotRanked.SetActive(true);
				}
				else
				{
					resultString = LgString.NumberToStringWithCommas(amount);
					
					parentFsm._Leaderboard_NotRanked.SetActive(false);
					parentFsm._Hunts_NotRanked.SetActive(false);
				}
				
				
				
				parentFsm._CurrentPrizeLabel.text = resultString;
			}
		}

		#endregion
		#region INIT
		
		/// <summary>
		/// Builds the screen once and then hands over to AnimatingInState.
		/// </summary>
		private class InitState : BaseState
		{
			public InitState() : base() { }
			
			protected override void EnterState()
			{
				GameObject prefab = (GameObject)AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "TournamentScreen", typeof(GameObject));
				
				GameObject inst = AssetManager.InstantiatePrefab(prefab);
				
				// The instance is parented under the shared UI root, and its transform is reset so
				// it sits exactly on that root.
				inst.transform.parent = BbhMainFsm._UiScreenRoot.transform;
				inst.transform.localPosition = Vector3.zero;
				inst.transform.localRotation = Quaternion.identity;
				inst.transform.localScale = Vector3.one;
				
				// Every widget is looked up by a fixed asset UID, so these numbers must match the
				// TournamentScreen prefab in GuiMainBundle.
				parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1434679331);
				
				parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1434679333);
				// Main root and fade start at alpha 0 so the fade-in animation begins from
				// invisible.
				parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0f;
				
				parentFsm._CloseButton = AssetManager.FindGameObjectByUID(1434679336);
				
				parentFsm._Fade = AssetManager.FindGameObjectByUID(1434679334);
				parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0f;
				
				parentFsm._NoFriends_Root = AssetManager.FindGameObjectByUID(1435337042);
				parentFsm._NoFriends_Root.SetActive(false);
				parentFsm._NoFriends_InviteButton = AssetManager.FindGameObjectByUID(1435337041);
				
				parentFsm._ArrowButton_Left = AssetManager.FindGameObjectByUID(1434679338);
				parentFsm._ArrowButton_Right = AssetManager.FindGameObjectByUID(1434679339);
				
				parentFsm._AreaLabel = AssetManager.FindGameObjectByUID(1434679337).GetComponent<UILabel>();
				
				parentFsm._DurationLabel = AssetManager.FindGameObjectByUID(1434679353).GetComponent<UILabel>();
				parentFsm._Leaderboard_Scrollbar = AssetManager.FindGameObjectByUID(1434679341);
				parentFsm._Leaderboard_Scrollview = AssetManager.FindGameObjectByUID(1434679340);
				parentFsm._Leaderboard_Template = AssetManager.FindGameObjectByUID(1434679342);
				
				// Each pool clones its template row. The template objects themselves are not shown
				// as rows.
				parentFsm._Leaderboard_Pool = new LgGameObjectPool("_Leaderboard_Pool", parentFsm._Leaderboard_Template, false, 10, 100);
				
				
				parentFsm._InactivePlayers_Template = AssetManager.FindGameObjectByUID(1434679343);
				parentFsm._InactiveFriend_Pool = new LgGameObjectPool("_InactivePlayers_Pool", parentFsm._InactivePlayers_Template, false, 10, 100);
				
				parentFsm._InviteFriendButton = AssetManager.FindGameObjectByUID(1434679344);
				
				parentFsm._Leaderboard_NotRanked = AssetManager.FindGameObjectByUID(1434744368);
				
				
				parentFsm._Hunts_Grid = AssetManager.FindGameObjectByUID(1434679348).GetComponent<UIGrid>();
				parentFsm._Hunts_Template = AssetManager.FindGameObjectByUID(1434679349);
				
				parentFsm._Hunts_Pool = new LgGameObjectPool("_Hunts_Pool", parentFsm._Hunts_Template, false, 10, 100);
				parentFsm._Hunts_RankLabel = AssetManager.FindGameObjectByUID(1434679347).GetComponent<UILabel>();
				parentFsm._Hunts_TotalLabel = AssetManager.FindGameObjectByUID(1434679345).GetComponent<UILabel>();
				parentFsm._Hunts_NotRanked = AssetManager.FindGameObjectByUID(1434744367);
				
				parentFsm._Hunts_YourRoot = AssetManager.FindGameObjectByUID(1434734848);
				parentFsm._Hunts_YourTexture = AssetManager.FindGameObjectByUID(1434734849).GetComponent<UITexture>();
				parentFsm._Hunts_YourNameLabel = AssetManager.FindGameObjectByUID(1434734847).GetComponent<UILabel>();
				parentFsm._Hunts_YourNameLabel.text = LgFacebookManager.ILgFacebookManager.FacebookManager.Me.FirstName;
				
				parentFsm._CurrentPrizeLabel = AssetManager.FindGameObjectByUID(1434679351).GetComponent<UILabel>();
				
				parentFsm._SpinRoot = AssetManager.FindGameObjectByUID(1434681009);
				parentFsm._HuntSpinner = AssetManager.FindGameObjectByUID(1434733716);
                        	
				// Only these four area ids can hold tournaments, and each is kept only if the
				// player has unlocked it.
				foreach (AreaData.AreaInfo info in AreaData.GetAllAreas())
				{
					if (info.UniqueId == "Area_0002"
					    || info.UniqueId == "Area_0003"
					    || info.UniqueId == "Area_0004"
					    || info.UniqueId == "Area_0005")
					{
						if (Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked(info.UniqueId))
						{
							parentFsm._AllAreaIds.Add(info.UniqueId);
						}
					}
				}
				
				// Index 0 is the first unlocked area. With no areas the index stays at its default
				// of 0, and SetArea then requests nothing.
				if (parentFsm._AllAreaIds.Count > 0)
				{
					parentFsm._CurrentAreaIndex = 0;
					
					
				}
				
				parentFsm._AllHunts = HuntData.GetAllHuntInfos();
				
				
				
				
				// With fewer than two areas there is nothing to cycle through, so both arrows are
				// hidden.
				if (parentFsm._AllAreaIds.Count < 1)
				{
					parentFsm._ArrowButton_Left.SetActive(false);
					parentFsm._ArrowButton_Right.SetActive(false);
					parentFsm._AreaLabel.text = "No Tournaments Unlocked";
				}
				else if (parentFsm._AllAreaIds.Count == 1)
				{
					parentFsm._ArrowButton_Left.SetActive(false);
					parentFsm._ArrowButton_Right.SetActive(false);
				}
				
				int friendsCount = LgFacebookManager.ILgFacebookManager.FacebookManager.CachedFriendList.Count;
				
				// With no cached friends, the no-friends panel is shown and the arrows are hidden
				// whatever the area count.
				if (friendsCount < 1)
				{
					parentFsm._NoFriends_Root.SetActive(true);
					parentFsm._ArrowButton_Left.SetActive(false);
					parentFsm._ArrowButton_Right.SetActive(false);
				}
				
				
				SwapState(new AnimatingInState());
			}
		}

		#endregion
		#region ANIMATING IN
		
		/// <summary>
		/// Starts both fade-in animations and swaps straight to IdleState without waiting, so the
		/// screen can be used while it fades.
		/// </summary>
		private class AnimatingInState : BaseState
		{
			public AnimatingInState() : base() { }
			
			protected override void EnterState()
			{
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_In, false);
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In, false);
				
				SwapState(new IdleState());
			}
		}

		#endregion
		#region IDLE
		
		/// <summary>
		/// Owns the interaction and the network traffic: button handlers, the delayed area request,
		/// reply routing and picture refresh.
		/// </summary>
		private class IdleState : BaseState
		{
			bool bBlockInteraction = false;
			
			/// <summary>
			/// The area id of the most recent area request. Only an area reply with this name
			/// rebuilds the leaderboard.
			/// </summary>
			private string _CurrentAreaName;
			
			private int _LeaderboardRequestIndex = 0;
			
			float _RequestAreaDelay = 0f;
			/// <summary>
			/// Starts true so nothing is requested until SetArea clears it.
			/// </summary>
			bool bHaveRequestedArea = true;
			
			float _LeaderBoardCheckDelay = 0f;
			
			public IdleState() : base() { }
			
			/// <summary>
			/// Registers the close and arrow handlers and the reply handler before SetArea, so no
			/// reply can arrive unhandled.
			/// </summary>
			protected override void EnterState()
			{
				SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
				
				SetClickHandler(parentFsm._ArrowButton_Left, ClickedButton_Arrow);
				SetClickHandler(parentFsm._ArrowButton_Right, ClickedButton_Arrow);
				
				AddMessageHandler<LeaderboardRetrieved>(LeaderBoardHandler);
				
				SetArea(parentFsm._CurrentAreaIndex);
				
				
				
				SetClickHandler(parentFsm._InviteFriendButton, ClickedButton_InviteFriend);
				
				SetClickHandler(parentFsm._NoFriends_InviteButton, ClickedButton_InviteFriend);
				
				int friendsCount = LgFacebookManager.ILgFacebookManager.FacebookManager.CachedFriendList.Count;
				
				// Shows the tutorial popup only on the first visit, then marks the event as done.
				// Its last line depends on whether the player has friends.
				if (!Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.Tutorial_TournamentScreen))
				{
					List<string> lines = new List<string>();
					lines.Add("This is the TOURNAMENT overview screen!");
					lines.Add("Here you can get a view of all the Tournaments that are going on.");
					lines.Add("Tournaments are between you and your friends and end every SUNDAY.");
					
					if (friendsCount > 0)
					{
						lines.Add("Make sure you TAUNT inactive friends so you get more JUGS!");
					}
					else
					{
						lines.Add("Oh no!\nYou do not have any friends yet!\nTry inviting some now!");
					}
					
					BbhCharacterPopupFsm.Create(CharacterType.Ranger01, "Ranger Sarah", lines.ToArray(), "OK", string.Empty, 0.25f);
					
					
					Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.Tutorial_TournamentScreen);
				}
			}
			
			protected override void FrameUpdate()
			{
				LeaderBoardCheck();
				
				AreaRequest();
				
			}
			
			/// <summary>
			/// Debounces area changes. SetArea resets the timer, so quick arrow clicks restart the
			/// 0.25 s wait and only the area finally shown is requested.
			/// </summary>
			void AreaRequest()
			{
				if (!bHaveRequestedArea)
				{
					if (_RequestAreaDelay < 0.25f)
					{
						_RequestAreaDelay += Time.deltaTime;
					}
					else
					{
						bHaveRequestedArea = true;
						
						
						
						
						
						// _CurrentAreaName is set before the request so LeaderBoardHandler can
						// match the reply.
						_CurrentAreaName = parentFsm._AllAreaIds[parentFsm._CurrentAreaIndex];
						bool success;
						bool timeout;
                        // The results come back as LeaderboardRetrieved messages, not through
                        // these out values.
                        Bbh.Leaderboards.GetFriendAreaLeaderboard(parentFsm.InstanceId, _CurrentAreaName, out success, out timeout);
						
						
						for (int i = 0; i < parentFsm._AllHunts.Count; ++i)
						{
							HuntData.HuntInfo hunt = parentFsm._AllHunts[i];
							// Only primary hunts of the current area get cards. A hunt the player
							// has scored on is requested from the server; any other gets its card
							// at once through SetHunt(null, ...).
							if (hunt.MustBeatPrimary)
							{
								if (hunt.GetAreaInfo().UniqueId == parentFsm._CurrentAreaInfo.UniqueId)
								{
									// The id is listed before the request goes out so
									// LeaderBoardHandler can route the reply.
									parentFsm._CurrentHuntId_List.Add(hunt.UniqueId);
									
									int huntScore = Bbh.CurrentPlayer.HuntProgress.BestScores.GetScoreForHunt(hunt.UniqueId);
									if (huntScore > 0)
									{
										Bbh.Leaderboards.GetFriendHuntNodeLeaderboard(parentFsm.InstanceId, hunt.UniqueId, out success, out timeout);
									}
									else
									{
										SetHunt(null, hunt.UniqueId);
									}
								}
								
								
							}
						}
						
						
						
					}
				}
				
			}
			
			/// <summary>
			/// Opens the invite screen from either invite button, records the invite for
			/// progression and metrics, and advances the invite tutorial if it is waiting.
			/// </summary>
			void ClickedButton_InviteFriend(GameObject go)
			{
				
				parentFsm._CloseButton.SetActive(true);
				
				Bbh.PlayerProgression.IncreaseTotalNumberFriendInvites();
				
				Bbh.SoundPlayer.ButtonClick();
				AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out, false);
				BbhCustomInviteFsm.Create(true, false);
				
				Bbh.Metrics.AddProperty("FromLeaderboard", true);
				Bbh.Metrics.TrackEvent("InviteFriend");
				
				if (Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.WaitingForInviteAFriend))
				{
					LgBaseClass.LogWarning("opened invite a friend as part of tutorial");
					Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.OpenedInviteAFriend);
				}
			}
			
			/// <summary>
			/// About every tenth of a second, reassigns each row's texture from the Facebook cache,
			/// including the summary picture for the player's own row.
			/// </summary>
			void LeaderBoardCheck()
			{
				_LeaderBoardCheckDelay += Time.deltaTime;
				if (_LeaderBoardCheckDelay > 0.1f)
				{
					_LeaderBoardCheckDelay = 0f;
					
					foreach(KeyValuePair<string, GameObject> c in parentFsm._Leaderboard_Dict)
					{
						UITexture texture = c.Value.GameObjectFindChild("Texture").GetComponent<UITexture>();
						if (texture != null)
						{
							texture.gameObject.SetActive(true);
							texture.mainTexture = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(c.Key);
							
							if (c.Key == LgFacebookManager.ILgFacebookManager.FacebookManager.Me.Id)
							{
								parentFsm._Hunts_YourTexture.mainTexture = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(c.Key);
							}
						}
					}
					
					foreach(KeyValuePair<string, GameObject> i in parentFsm._InactiveFriend_Dict)
					{
						UITexture texture = i.Value.GameObjectFindChild("Texture").GetComponent<UITexture>();
						if (texture != null)
						{
							texture.gameObject.SetActive(true);
							texture.mainTexture = LgFacebookManager.ILgFacebookManager.FacebookManager.GetCachedTexture(i.Key);
						}
					}
				}
			}
			
			/// <summary>
			/// Resets every list, pool and label for a new area, then shows the spinners and arms
			/// the delayed request. With no unlocked areas the request is never armed.
			/// </summary>
			void SetArea(int index)
			{
				_LeaderboardRequestIndex++;
				
				parentFsm._CurrentHuntId_List.Clear();
				parentFsm._HuntsCreated_List.Clear();
				
				parentFsm._Hunts_Pool.ReturnAll();
				parentFsm._InactiveFriend_Pool.ReturnAll();
				parentFsm._Leaderboard_Pool.ReturnAll();
				parentFsm._Leaderboard_Scrollview.SetActive(false);
				parentFsm._Hunts_RankLabel.text = string.Empty;
				parentFsm._Hunts_TotalLabel.text = string.Empty;
				parentFsm._SpinRoot.SetActive(true);
				parentFsm._HuntSpinner.SetActive(true);
				
				parentFsm._Hunts_Grid.Reposition();	
				
				parentFsm._CurrentPrizeLabel.text = string.Empty;
				
				parentFsm._Hunts_YourRoot.SetActive(false);
				
				parentFsm._CurrentAreaIndex = index;
				
				if (parentFsm._AllAreaIds.Count > 0)
				{
					parentFsm._CurrentAreaInfo = AreaData.GetAreaInfo(parentFsm._AllAreaIds[parentFsm._CurrentAreaIndex]);
					parentFsm._AreaLabel.text = parentFsm._CurrentAreaInfo.Name;
					
					
					if (parentFsm._AllAreaIds.Contains(parentFsm._CurrentAreaInfo.UniqueId))
					{
						bHaveRequestedArea = false;
						_RequestAreaDelay = 0f;
					}
				}
				
			}
			
			/// <summary>
			/// Wraps at both ends. For example, with 3 areas, left from index 0 goes to 2 and right
			/// from index 2 goes to 0.
			/// </summary>
			void ClickedButton_Arrow(GameObject go)
			{
				Bbh.SoundPlayer.ButtonClick();
				
				//just so it does not refresh if they press the same direction after already wrapping
				int startedFrom = parentFsm._CurrentAreaIndex;
				
				AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out, false);
				
				if (go.GetInstanceID() == parentFsm._ArrowButton_Left.GetInstanceID())
				{
					int dir = parentFsm._CurrentAreaIndex;
					dir--;
					if (dir < 0)
					{
						dir = parentFsm._AllAreaIds.Count - 1;
					}
					
					parentFsm._CurrentAreaIndex = dir;
					
					if (parentFsm._CurrentAreaIndex != startedFrom)
					{
						SetArea(parentFsm._CurrentAreaIndex);
					}
					
				}
				else if (go.GetInstanceID() == parentFsm._ArrowButton_Right.GetInstanceID())
				{
					int dir = parentFsm._CurrentAreaIndex;
					dir++;
					if (dir >= parentFsm._AllAreaIds.Count)
					{
						dir = 0;
					}
					
					parentFsm._CurrentAreaIndex = dir;
					
					if (parentFsm._CurrentAreaIndex != startedFrom)
					{
						SetArea(parentFsm._CurrentAreaIndex);
					}
				}
			}
			
			/// <summary>
			/// Area and hunt leaderboards share this message and are told apart by m.Name. Replies
			/// for an area the player has left match neither check and are dropped, because SetArea
			/// clears the hunt list.
			/// </summary>
			void LeaderBoardHandler(LeaderboardRetrieved m)
			{
				if (m.IsError == false)
				{
					if (m.Name == _CurrentAreaName)
					{
						parentFsm._LeaderboardEntries = m.Leaderboard;
						
						SetLeaderboard(m.Leaderboard);
					}
					
					if (parentFsm._CurrentHuntId_List.Contains(m.Name))
					{
						
						SetHunt(m.Leaderboard, m.Name);
					}
				}
				else
				{
					// Any failed request, area or hunt, replaces the spinner with the error text.
					LgBaseClass.LogError("Problem getting area leader board: " + m.Name);
					
					parentFsm._SpinRoot.GameObjectFindChild("SpinIcon").SetActive(false);
					parentFsm._SpinRoot.GameObjectFindChild("SpinLabel").GetComponent<UILabel>().text = Bbh.Strings.Lookup("LEADERBOARD_ERROR");
					
				}
			}
			
			/// <summary>
			/// The swap to AnimatingOutState goes through a 0.01 s delay state.
			/// </summary>
			void ClickedButton_Close(GameObject go)
			{
				if (!bBlockInteraction)
				{
					Bbh.SoundPlayer.ButtonClick();
					AnimationManager.PlayAnimation(go.GameObjectFindChild("Flash"), BbhGuiAnimBank.Animations.Fade_Out, false);
					SwapState(new LgFsmHelperStates.DelaySwapState(new AnimatingOutState(), 0.01f));
				}
			}
		}

		#endregion
		#region ANIMATING OUT
		
		/// <summary>
		/// Plays both fade-outs, then polls each frame until the main root's animation stops before
		/// destroying the screen.
		/// </summary>
		private class AnimatingOutState : BaseState
		{
			public AnimatingOutState() : base() { }
			
			protected override void EnterState()
			{
				AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, true);
				AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Fade_Out, true);
				
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(WaitOnAnimation);
			}
			
			void WaitOnAnimation()
			{
				if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
				{
					SetFrameUpdateHandler(null);
					// The frame handler is cleared first so polling stops before the machine and
					// its prefab are destroyed.
					parentFsm.Destroy();
				}
			}
		}

		#endregion
		
	}
}
