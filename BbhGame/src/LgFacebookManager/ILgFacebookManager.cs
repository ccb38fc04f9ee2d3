/*
 * Declares the abstract Facebook manager the game talks to: login and profile lookup, friend lists
 * and invitable-friend pictures, purchases, requests, feed posts, sharing and event tracking, plus
 * a cached friend list and textures. It is itself a core manager FSM. The static Load and the
 * accessors below tie it to the core's manager registry, where LgFacebookManagerImpl is the
 * concrete instance registered. The calls grouped under FSM take an fsmid as their first argument
 * alongside their payload.
 */
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.WebplayerManager;
using UnityEngine;

namespace LgFacebookManager
{
    public abstract class ILgFacebookManager : LgCoreManagerFsm
    {
        public abstract LgFacebookManagerMessages.MeResult Me { get; }

        /// <summary>
        /// Every option flag defaults to true and authResponse to null, so a caller normally passes
        /// only appId.
        /// </summary>
        public abstract void InitFacebook(string appId,
                                          bool cookie = true,
                                          bool logging = true,
                                          bool status = true,
                                          bool frictionlessRequests = true,
                                          string authResponse = null);

        public abstract void Purchase(string product,
                                         int quantity = 1,
                                         int min = -1,
                                         int max = -1,
                                         string requestId = null,
                                         string pricepointId = null,
                                         string testCurrency = null);

        public abstract void GetFriendListWithinApp();
        public abstract void Login(string scope = "");
        public abstract void Logout();
        public abstract void GetMe();
        public abstract void GetPicture(string fbid);
        public abstract void GetPictures(LgJsonArray<string> fbids);
        public abstract void InvitableFriendsRequest(bool forceDL = false, int requestCount = 25);
        public abstract void InvitableFriendsImageRequest(int fsmid, LgJsonArray<string> ids);
        public abstract void InvitableFriendsImagePurge();
        public abstract void InvitableFriendsStopImageRequest();
        public abstract Texture InvitableFriendsCachedTexture(string id);
        public abstract Texture GetCachedTexture(string textureId);
        public abstract void PresentFriendInvitationDialog(string message, string title);
        public abstract bool IsLoggedIn();
        public abstract LgJsonArray<string> CachedFriendList { get; }
        public abstract void SendMessageToFriends(LgJsonArray<string> fbids,
                                                  string message,
                                                  string title,
                                                  string objectId);
        public abstract void TrackEvent(string eventName, float? valueToSum, Dictionary<string, object> properties);

        // FSM
        public abstract void PostFeed(int fsmid, LgJsonDictionary vals);
        public abstract void PostOpenGraphStory(int fsmid, Dictionary<string, string> storyProperties);
        public abstract void ShareLink(int fsmid, string link, string title, string description);
        public abstract void RequestsRetrieveList(int fsmid, bool forceRefresh = false);
        public abstract void RequestsRetrieve(int fsmid, string requestId);
        public abstract void RequestsRemove(int fsmid, string id);
        public abstract void RequestsSend(int fsmid, LgJsonArray<string> toIds, string message, string title, string data = "");

        #region Singleton
        /// <summary>
        /// Loads the webplayer manager first, then registers a LgFacebookManagerImpl only if no
        /// ILgFacebookManager is registered yet, so repeated calls leave the first instance in
        /// place.
        /// </summary>
        public static void Load()
        {
            ILgWebplayerManager.Load();
            if (LgCoreLoader.GetCore().TryGetManager<ILgFacebookManager>() != null) return;

            var fbManager = new LgFacebookManagerImpl();
            LgCoreLoader.GetCore().RegisterManager(fbManager);
        }

        /// <summary>
        /// Looks the manager up in the core registry on each access instead of caching it; the as
        /// cast yields null if the registered object is not an ILgFacebookManager.
        /// </summary>
        public static ILgFacebookManager FacebookManager
        {
            get { return LgCoreLoader.GetCore().GetManager<ILgFacebookManager>() as ILgFacebookManager; }
        }

        /// <summary>
        /// Internal view of the same registered manager as the concrete class, giving null through
        /// the as cast when the registered manager is a different subclass.
        /// </summary>
        internal static LgFacebookManagerImpl FacebookManagerImpl
        {
            get { return LgCoreLoader.GetCore().GetManager<ILgFacebookManager>() as LgFacebookManagerImpl; }
        }
        #endregion
    }
}
