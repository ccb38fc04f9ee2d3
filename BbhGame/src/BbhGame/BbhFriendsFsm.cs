/*
 * Keeps the Facebook friends who use the app, plus the player, together with their names, pictures
 * and icon decorations. When Facebook is enabled, IdleState asks for the friends list and the
 * invitable friends and registers response handlers. The friends-list handler stores the ids,
 * appends the player's own id, adds a BbhFriend for each new id, requests pictures and server user
 * info, and sets bUpdateFriendData. FrameUpdate then requests user data for one id at a time,
 * waiting for each GetUserDataResponse before sending the next. CloseThisScreen leads to
 * DoneState, which destroys the machine and empties Bbh.FriendFsm.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using LgFacebookManager;

namespace BbhGame
{
	public class BbhFriendsFsm : LgFsm
	{

		/// <summary>
		/// UpdateFriendsList creates each entry with only FBId set. DisplayName, Icon, PicId and
		/// IconDecoId arrive later through separate responses, so any of them may still be null.
		/// </summary>
		public class BbhFriend:LgBaseClass
		{
			public string FBId = null;
			public string DisplayName = null;
			public string PicId = null;
			public Texture Icon = null;
			public int Level = 0; //unused
			public string IconDecoId = null;

		}

		private bool bDoDestroyMe = false;

		private bool bUpdateFriends = false;
		private bool bUpdateFriendData = false;

		/// <summary>
		/// Null until the first friends-list result arrives; once set, it also holds the player's
		/// own id.
		/// </summary>
		private LgJsonArray<string> _AllFriendFBIds = null;

		private List<BbhFriend> _FriendsList = new List<BbhFriend>();
		/// <summary>
		/// Starts as an empty read-write array and is replaced whenever an InvitableFriendsResult
		/// arrives.
		/// </summary>
		private LgJsonArray<LgFacebookManagerMessages.InviteFriendNode> _InvitableFriends = LgJsonNode.Create<LgJsonArray<LgFacebookManagerMessages.InviteFriendNode>>(LgJsonNode.Permissions.ReadWrite);

		public BbhFriendsFsm() 
		{
			SwapState(new InitState());
		}
		
		public static BbhFriendsFsm Create()
		{
			if(Bbh.FriendFsm == null)
			{
				Bbh.FriendFsm = new BbhFriendsFsm();
			}
			return Bbh.FriendFsm;
		}

		public LgJsonArray<LgFacebookManagerMessages.InviteFriendNode> GetCachedInvitables()
		{
			// Logs the problem but still returns the null value.
			if(null == _InvitableFriends)
			{
				LogError("_InvitableFriends == null");
			}

			return _InvitableFriends;
		}
		

		public void UpdateFriends()
		{
			bUpdateFriends = true;
		}

		/// <summary>
		/// Returns null before the first friends-list result.
		/// </summary>
		public LgJsonArray<string> GetAllFriendFBIds()
		{
			return _AllFriendFBIds;
		}

		/// <summary>
		/// Linear search by id; returns null when no entry has that id.
		/// </summary>
		public BbhFriend GetFriend(string id)
		{
			BbhFriend f = null;
			for (int m = 0; m < _FriendsList.Count; m++)
			{
				if (_FriendsList[m].FBId == id)
				{
					f = _FriendsList[m];
					break;
				}
			}

			return f;
		}

		/// <summary>
		/// Orders ids by display name. With ids [a, b] and names a = "Zoe", b = "Ann", sorting
		/// gives ["Ann", "Zoe"] and the result is [b, a]. Ids already in the list are skipped, so
		/// equal names each match a different id.
		/// </summary>
		public List<string> GetSortedFriendIds()
		{
			List<string> list = new List<string>();
			if(null != _AllFriendFBIds)
			{
				List<string> friendNames = new List<string>();
				for(int m = 0; m < _AllFriendFBIds.Count; ++m)
				{
					BbhFriend f = GetFriend(_AllFriendFBIds[m]);
					if(null != f)
					{
						friendNames.Add(f.DisplayName);
					}
				}
				if(friendNames.Count > 0)
				{
					friendNames.Sort();
					for(int m = 0; m < friendNames.Count; ++m)
					{
						for(int n = 0; n < _AllFriendFBIds.Count; ++n)
						{
							if(!list.Contains(_AllFriendFBIds[n]))
							{
								BbhFriend f = GetFriend(_AllFriendFBIds[n]);
								if(null != f && friendNames[m] == f.DisplayName)
								{
									list.Add(_AllFriendFBIds[n]);
									break;
								}
							}
						}
					}
				}
				friendNames.Clear();
			}
			return list;
		}

		public void CloseThisScreen()
		{
			bDoDestroyMe = true;
		}

		override public void Destroy()
		{
			base.Destroy();	
			
			//allow another creation
			Bbh.FriendFsm = null;
		}

		private class BaseState:LgFsmState<BbhFriendsFsm>
		{

			/// <summary>
			/// Adds an entry for each id not yet present and never removes existing entries. It
			/// requires _AllFriendFBIds to be non-null.
			/// </summary>
			protected void UpdateFriendsList()
			{
				for(int j = 0; j < parentFsm._AllFriendFBIds.Count; ++j)
				{
					bool bNewFriend = true;
					for (int m = 0; m < parentFsm._FriendsList.Count; m++)
					{
						if (parentFsm._FriendsList[m].FBId == parentFsm._AllFriendFBIds[j])
						{
							bNewFriend = false;
							break;
						}
					}
					
					if(bNewFriend)
					{
						BbhFriend newFriend = new BbhFriend();
						newFriend.FBId = parentFsm._AllFriendFBIds[j];
						parentFsm._FriendsList.Add(newFriend);
					}
				}
			}
		}
		
		private class InitState:BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();
				SwapState(new IdleState());
			}
		}


		private class IdleState:BaseState
		{
			private bool bBlockInteraction = false;
			private bool bWaitingForFriendData = false;

			private int currentFriendGettingData = -1;

			protected override void EnterState()
			{
				// With Facebook disabled, no request or handler is set up and the state simply
				// idles.
				if(Bbh.bFacebookEnabled)
				{
					ILgFacebookManager.FacebookManager.GetFriendListWithinApp();

					AddMessageHandler<LgFacebookManagerMessages.GetFriendsWithAppResult>(GetFriendListWithinApp_Handler, false);
					AddMessageHandler<LgFacebookManagerMessages.PictureResult>(PictureResult_Handler, false);
					AddMessageHandler<BbhFsmMessages.Server.GetUsersInfoResponse>(GetInfoResponse, false);

					// The count comes from the FacebookInviteFriendCount tunable, with 500 passed
					// as its default.
					ILgFacebookManager.FacebookManager.InvitableFriendsRequest(false, Bbh.GameTunables.GetValue<int>("FacebookInviteFriendCount", 500));
					AddMessageHandler<LgFacebookManagerMessages.InvitableFriendsResult>(InvitableFriendsResult, false);

					AddMessageHandler<BbhFsmMessages.Server.GetUserDataResponse>(GetUserDataResponse, false);
				}
			}

			private void InvitableFriendsResult(LgFacebookManagerMessages.InvitableFriendsResult m)
			{
				parentFsm._InvitableFriends = m.Invitables;
			}

			
			protected override void FrameUpdate()
			{
				// There is no return after SwapState, so the checks below still run during this
				// frame.
				if(parentFsm.bDoDestroyMe)
				{
					bBlockInteraction = true;
					SwapState(new DoneState());
				}

				// The friends-list handler removes itself after each result, so it is added again
				// here before the new request.
				if(parentFsm.bUpdateFriends && Bbh.bFacebookEnabled)
				{
					parentFsm.bUpdateFriends = false;
					AddMessageHandler<LgFacebookManagerMessages.GetFriendsWithAppResult>(GetFriendListWithinApp_Handler, true);
					ILgFacebookManager.FacebookManager.GetFriendListWithinApp();
				}

				// The index advances only after the previous response clears
				// bWaitingForFriendData. With 3 ids, requests go out for 0, 1 and 2; then index 3
				// is not below the count, so the loop stops and resets to -1.
				if(parentFsm.bUpdateFriendData)
				{
					if(!bWaitingForFriendData)
					{
						currentFriendGettingData++;

						if(parentFsm._AllFriendFBIds.Count > currentFriendGettingData)
						{
							Bbh.Server.GetUserData(parentFsm.InstanceId, parentFsm._AllFriendFBIds[currentFriendGettingData]);
							bWaitingForFriendData = true;
						}
						else
						{
							parentFsm.bUpdateFriendData = false;
							currentFriendGettingData = -1;
						}
					}
				}
			}

			private void GetFriendListWithinApp_Handler(LgFacebookManagerMessages.GetFriendsWithAppResult m)
			{
				// Unregisters so that only one result is handled per request.
				RemoveMessageHandler<LgFacebookManagerMessages.GetFriendsWithAppResult>();

				parentFsm._AllFriendFBIds = m.FBIds;
				
				// Add player (this should never get the picture, except when restarting the game after soft exit)
				parentFsm._AllFriendFBIds.Add(ILgFacebookManager.FacebookManager.Me.Id);
				
				UpdateFriendsList();
				
				ILgFacebookManager.FacebookManager.GetPictures(parentFsm._AllFriendFBIds);

				Bbh.Server.GetUsersInfo(parentFsm.InstanceId, parentFsm._AllFriendFBIds);
				parentFsm.bUpdateFriendData = true;
			}

			private void GetUserDataResponse(BbhFsmMessages.Server.GetUserDataResponse m)
			{
				if(m.Success && null != m.UserData)
				{	
					for(int k = 0; k < parentFsm._FriendsList.Count; ++k)
					{
						BbhFriend f = parentFsm._FriendsList[k];
						// This works because only one user-data request is in flight, so
						// currentFriendGettingData still points at the requested id.
						if(f.FBId == parentFsm._AllFriendFBIds[currentFriendGettingData])
						{
							PlayerData.Player p = null;
							if(m.UserData.ProfilesArray.Count > 0)
							{
								p = m.UserData.ProfilesArray[0];
								f.IconDecoId = p.CurrentIconId;
							}
							else
							{
								LogError("m.UserData.ProfilesArray.Count = 0");
							}
							break;
						}
					}
				}
				else
				{
					LogError("Could not get user data!");
				}

				// Cleared on failure as well, so the sequence moves on to the next id.
				bWaitingForFriendData = false;
			}

			private void GetInfoResponse(BbhFsmMessages.Server.GetUsersInfoResponse m)
			{
				for(int k = 0; k < parentFsm._FriendsList.Count; ++k)
				{
					BbhFriend f = parentFsm._FriendsList[k];
					// Only missing names are filled. The inner loop has no break, so if ids
					// repeat, the last matching user wins.
					if(string.IsNullOrEmpty(f.DisplayName))
					{
						for(int n = 0; n < m.Users.Count; ++n)
						{
							BbhFsmMessages.Server.UserInfo user = m.Users[n];
							if(user.FbId == f.FBId)
							{
								parentFsm._FriendsList[k].DisplayName = user.Name;
							}
						}
					}
				}
			}

			private void PictureResult_Handler(LgFacebookManagerMessages.PictureResult m)
			{
				for (int j = 0; j < parentFsm._FriendsList.Count; j++)
				{
					// A picture is matched to a friend by comparing its PictureId with FBId.
					if (parentFsm._FriendsList[j].FBId == m.PictureId)
					{
						parentFsm._FriendsList[j].Icon = ILgFacebookManager.FacebookManager.GetCachedTexture(m.PictureId);
						parentFsm._FriendsList[j].PicId = m.PictureId;

						break;
					}
				}
			}
				 
			protected override void ExitState()
			{
			}
		}
		
		
		private class DoneState:BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();
			
				// Destroy runs from Leave on the first frame update after the short delay, not
				// inside EnterState.
				DelayFrameUpdate(0.01f);
				SetFrameUpdateHandler(Leave);
			}
			
			private void Leave()
			{
				SetFrameUpdateHandler(null);
				parentFsm.Destroy();
			}
		}		
	}
}
