/*
 * Queues Facebook story shares and posts them one at a time. The three Prompt methods each build a
 * query dictionary and hand it to OGHelperFsm.ShareStory, which only enqueues it. The FSM's single
 * state polls the queue. When a story is waiting, it dequeues it, appends the escaped parameters
 * to the story URL and calls ShareLink. It then stops polling until the ShareLinkResult message
 * arrives, records metrics and resumes, so at most one share is outstanding.
 */
using System;
using System.Collections.Generic;

using BelviMex;
using BelviMex.CoreClasses;

using LgFacebookManager;

namespace BbhGame
{
	class BbhOpenGraphManagerImpl : IBbhOpenGraphManager
	{
		// ----------------------------------------------------------------------
		class OGHelperFsm : LgFsm
		{
			// ------------------------------------------------------------------
			class BaseState : LgFsmState<OGHelperFsm>
			{
			}
				
			// ------------------------------------------------------------------
			class StoryInfo
			{
				public string StoryName;
				public string StoryUrl;
				public Dictionary<string, string> QueryParams;
			}
			
			// ------------------------------------------------------------------
			class OnlyState : BaseState
			{
				private StoryInfo _story = null;
				/// <summary>
				/// Registers the result handler and starts polling with a delay of 3.0 before the
				/// first check.
				/// </summary>
				protected override void EnterState()
				{
					base.EnterState();
					
					this.AddMessageHandler<LgFacebookManagerMessages.ShareLinkResult>(ShareLinkResponse, false);
					this.SetFrameUpdateHandler(CheckToShareStory );
					this.DelayFrameUpdate( 3.0f );
				}
					
				// ------------------------------------------------------------------
				private void ShareLinkResponse(LgFacebookManagerMessages.ShareLinkResult obj)
				{
                    // _story is still the story whose share produced this result, because
                    // CheckToShareStory does not dequeue another one until polling resumes below.
                    Bbh.Metrics.AddProperty("StoryLinkSharedName", _story.StoryName);
                    Bbh.Metrics.AddProperty("StoryLinkSharedSuccess", obj.Success);
                    // Cancelled takes precedence over an error string. For example, Cancelled true
                    // with Error "x" reports "cancelled", and Cancelled false with an empty Error
                    // reports "none".
                    string error = obj.Cancelled ? "cancelled" :
                                  !String.IsNullOrEmpty(obj.Error) ? "error" :
                                  "none";
                    Bbh.Metrics.AddProperty("StoryLinkSharedError", error);
                    Bbh.Metrics.AddProperty("StoryLinkSharedErrorString", obj.Error);
				    Bbh.Metrics.TrackEvent( "StoryLinkShared" );

                    //  Go back to waiting
					SetFrameUpdateHandler(CheckToShareStory);
					// Clearing the pending story and re-enabling the poll lets the next queued
					// story go out after a delay of 1.0.
					_story = null;
					DelayFrameUpdate(1.0f);
				}
					
				// ------------------------------------------------------------------
				private void CheckToShareStory()
				{
					// The poll re-arms itself every 1.0 while the queue is empty, and stops only
					// once a share is sent.
					if ( parentFsm._queuedStories.Count > 0 )
					{
                        //  Try to share the story
						_story = parentFsm._queuedStories.Dequeue();

                        //  Construct the query parameters out of the dictionary
                        string queryString = "?";
                        // Keys and values are escaped for the URL, then joined. For example,
                        // FirstName=Ann and Level=5 give "?FirstName=Ann&Level=5&" before the
                        // trim.
                        foreach (KeyValuePair<string, string> kvp in _story.QueryParams)
                        {
                            // Null values are sent as empty strings, so a key is never dropped for
                            // lacking a value.
                            queryString += Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(kvp.Value ?? string.Empty) + "&";
                        }

                        //  Trim the extra & off the end
                        queryString = queryString.Substring(0, queryString.Length - 1);
						
						// The link is the story URL plus the query. For example, FirstName "This
						// Hunter" and Level "5" append "?FirstName=This%20Hunter&Level=5". With no
						// parameters the lone "?" is trimmed away and the bare URL is shared.
						ILgFacebookManager.FacebookManager.ShareLink(parentFsm.InstanceId,
									_story.StoryUrl + queryString,
                                    string.Empty,
                                    string.Empty);
                        
						// Removing the update handler halts polling while this share is pending;
						// ShareLinkResponse restores it.
						SetFrameUpdateHandler(null);
					}
					else
					{
                        //  Just waiting
                        DelayFrameUpdate(1.0f);
					}
				}
			}
				
			// ------------------------------------------------------------------
			readonly Queue<StoryInfo>	_queuedStories;
			
			// ------------------------------------------------------------------
			public OGHelperFsm()
			{
				// The queue is created before the state is swapped in, so it exists by the time
				// the state starts polling it.
				_queuedStories = new Queue<StoryInfo>();
				SwapState(new OnlyState());
			}
				
			// ------------------------------------------------------------------
			public void ShareStory( string story, string url, Dictionary<string, string> queryParams )
			{
				// Stories are posted in the order queued; nothing is sent here, only on a later
				// poll.
				_queuedStories.Enqueue( new StoryInfo()
				{
					StoryName = story,
                    StoryUrl = url,
					QueryParams = queryParams
				});
			}
		}
		
		// ----------------------------------------------------------------------
		OGHelperFsm _helper;
        /// <summary>
        /// Both gun dictionaries use the same gun ids as keys and are read together in
        /// PromptGunStory.
        /// </summary>
        Dictionary<string, string> _gunNames;
        Dictionary<string, string> _gunImages;
        string _hunterName;

		internal BbhOpenGraphManagerImpl()
		{
            _gunNames = new Dictionary<string, string>()
            {
                {"Rifle_Pinpoint", "Renington M250 Rifle"},
                {"Rifle_Huntmaster", "Huntmaster Rifle" },
                {"Shotgun_Havok", "Havok Shotgun"},
                {"Rifle_MSG", "MSG Rifle"},
                {"Shotgun_Spaz",  "Spaz Shotgun"}
            };
            _gunImages = new Dictionary<string, string>()
            {
                {"Rifle_Pinpoint", "https://files.example/Images/StoryIcon_ReningtonM250Rifle.png" },
                {"Rifle_Huntmaster", "https://files.example/Images/StoryIcon_HuntMasterRifle.png"},
                {"Shotgun_Havok", "https://files.example/Images/StoryIcon_HavokShotgun.png"},
                {"Rifle_MSG", "https://files.example/Images/StoryIcon_MsgRifle.png"},
                {"Shotgun_Spaz",  "https://files.example/Images/StoryIcon_SpazShotgun.png"}
            };
            // Read once at construction, so later changes to the tunable do not affect stories
            // queued afterwards.
            _hunterName = Bbh.GameTunables.GetValue<string>("ShareStoryFirstName", "This Hunter"); 
			_helper = new OGHelperFsm();
		}
			
		// ----------------------------------------------------------------------
		public override void PromptMonsterBuckStory(string areaId)
        {
            //  Setup the query parameter dictionary
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("FirstName", _hunterName);

            //  Hopefully we have one...
            if (Bbh.CurrentHunt.HuntInfo != null)
            {
                // Without hunt info the story is queued with FirstName only.
                paramDict.Add("AreaName", Bbh.CurrentHunt.HuntInfo.GetAreaInfo().Name);
            }

            // The share URL comes from a tunable, with a built-in default used when it is not set.
            _helper.ShareStory("BagMonsterBuck",
                               Bbh.GameTunables.GetValue<string>("FacebookMonsterBuckStoryShareUrl", "https://api.example:29019/facebook/monster_buck"),
                               paramDict);
		}
			
		// ----------------------------------------------------------------------
        public override void PromptLevelUpStory(string level)
		{
            //  Setup the query parameter dictionary
            Dictionary<string, string> paramDict = new Dictionary<string, string>();

            paramDict.Add("FirstName", _hunterName);
            paramDict.Add("Level", level);

            _helper.ShareStory("LevelUp",
                               Bbh.GameTunables.GetValue<string>("FacebookLevelUpStoryShareUrl", "https://api.example:29019/facebook/level_up"),
                               paramDict);
         }
			
		// ----------------------------------------------------------------------
        public override void PromptGunStory(string gun)
        {
            //  Setup the query parameter dictionary
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict.Add("FirstName", _hunterName);
            // The indexers throw KeyNotFoundException unless gun is one of the five ids in both
            // dictionaries.
            paramDict.Add("GunName", _gunNames[gun]);
            paramDict.Add("GunImage", _gunImages[gun]);

            _helper.ShareStory("ReceivedGun",
                               Bbh.GameTunables.GetValue<string>("FacebookReceivedGunStoryShareUrl", "https://api.example:29019/facebook/new_gun"),
                               paramDict);
        }
	}
}
