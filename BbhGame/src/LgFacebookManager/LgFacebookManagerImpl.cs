using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;
using Fb = LocalFacebook;

namespace LgFacebookManager
{
    /// <summary>
    /// The Facebook manager over the SDK. Every SDK answer is turned into a message of
    /// LgFacebookManagerMessages and queued, so it reaches the caller on the next message
    /// delivery even when the SDK answered inside the call. Calls that take an fsm id answer that
    /// fsm; the others broadcast. Until InitFacebook has run, every call answers at once with
    /// FacebookResponded false.
    /// </summary>
    public class LgFacebookManagerImpl : ILgFacebookManager
    {
        #region Nested types
        /// <summary>
        /// One app request addressed to the logged in user.
        /// </summary>
        public class RequestCache : LgJsonDictionary
        {
            /// <summary>
            /// Who sent the request.
            /// </summary>
            public class SenderInfo : LgJsonDictionary
            {
                public SenderInfo() { }

                public string Id
                {
                    get { return GetValue("Id", string.Empty); }
                    set { SetValue("Id", value); }
                }
            }

            public RequestCache() { }

            /// <summary>
            /// The id RequestsRemove and RequestsRetrieve take.
            /// </summary>
            public string RequestId
            {
                get { return GetValue("RequestId", string.Empty); }
                set { SetValue("RequestId", value); }
            }

            /// <summary>
            /// The data the sender attached (the game sends serialized json); empty if none.
            /// </summary>
            public string Data
            {
                get { return GetValue("Data", string.Empty); }
                set { SetValue("Data", value); }
            }

            public SenderInfo Sender
            {
                get { return GetNode<SenderInfo>("Sender"); }
                set { SetNode("Sender", value); }
            }
        }

        /// <summary>
        /// A picture being loaded into one of the two texture caches.
        /// </summary>
        private class PictureDownload
        {
            public string PictureId;
            public WWW Loader;
            public bool bInvitable;
        }
        #endregion

        private const string NOT_INITIALIZED = "Facebook is not initialized";

        /// <summary>
        /// How long RequestsRetrieveList answers from the cached list before reading it again.
        /// </summary>
        private const double REQUEST_CACHE_SECONDS = 10.0;

        private bool _bInitialized;
        private LgFacebookManagerMessages.MeResult _Me;
        private LgJsonArray<string> _CachedFriendList;
        private LgJsonArray<LgFacebookManagerMessages.InviteFriendNode> _CachedInvitables;
        private List<Fb.AppRequest> _RequestCache;
        private DateTime _RequestCacheTime;

        /// <summary>
        /// Pictures of users by Facebook id, and pictures of invitable friends by picture id.
        /// </summary>
        private Dictionary<string, Texture> _CachedTextures;
        private Dictionary<string, Texture> _InvitableTextures;
        private List<PictureDownload> _Downloads;

        public LgFacebookManagerImpl()
        {
            _Me = LgFacebookManagerMessages.MeResult.CreateEmpty();
            _CachedFriendList = CreateStringArray();
            _CachedTextures = new Dictionary<string, Texture>();
            _InvitableTextures = new Dictionary<string, Texture>();
            _Downloads = new List<PictureDownload>();
        }

        #region Init and login
        /// <summary>
        /// Empty (no id) while nobody is logged in.
        /// </summary>
        public override LgFacebookManagerMessages.MeResult Me
        {
            get { return _Me; }
        }

        /// <summary>
        /// Broadcasts FacebookMessages.InitializationComplete. cookie, logging,
        /// frictionlessRequests and authResponse are options of the web SDK and change nothing
        /// here; with status, a session the SDK still holds is picked up, so Me is filled again.
        /// </summary>
        public override void InitFacebook(string appId, bool cookie = true, bool logging = true, bool status = true,
                                          bool frictionlessRequests = true, string authResponse = null)
        {
            Fb.FacebookSdk.Init(appId, () =>
            {
                _bInitialized = true;
                if (status && Fb.FacebookSdk.IsLoggedIn)
                {
                    Fb.FacebookSdk.GetMe(result =>
                    {
                        if (result.Succeeded)
                        {
                            _Me = CreateMe(result.Profile);
                        }
                    });
                }
                BroadcastMessage(LgFsmMessages.FacebookMessages.InitializationComplete.Create(true));
            });
        }

        /// <summary>
        /// scope is a comma separated list of permissions. Broadcasts LoginComplete; on success
        /// Me holds the profile with the token and its expiry.
        /// </summary>
        public override void Login(string scope = "")
        {
            if (!_bInitialized)
            {
                BroadcastMessage(LgFacebookManagerMessages.LoginComplete.CreateFailed(false, false, NOT_INITIALIZED));
                return;
            }

            List<string> permissions = new List<string>();
            foreach (string permission in (scope ?? string.Empty).Split(','))
            {
                if (permission.Trim().Length > 0)
                {
                    permissions.Add(permission.Trim());
                }
            }

            Fb.FacebookSdk.LogIn(permissions, LoginHandler);
        }

        private void LoginHandler(Fb.LoginResult login)
        {
            if (!login.Succeeded)
            {
                BroadcastMessage(LgFacebookManagerMessages.LoginComplete.CreateFailed(true, login.Cancelled, login.Error));
                return;
            }

            Fb.FacebookSdk.GetMe(result =>
            {
                if (!result.Succeeded)
                {
                    BroadcastMessage(LgFacebookManagerMessages.LoginComplete.CreateFailed(true, false, "Could not read the profile: " + result.Error));
                    return;
                }

                _Me = CreateMe(result.Profile);
                BroadcastMessage(LgFacebookManagerMessages.LoginComplete.Create(_Me));
            });
        }

        /// <summary>
        /// Forgets the user and everything cached for them.
        /// </summary>
        public override void Logout()
        {
            Fb.FacebookSdk.LogOut();
            _Me = LgFacebookManagerMessages.MeResult.CreateEmpty();
            _CachedFriendList = CreateStringArray();
            _CachedInvitables = null;
            _RequestCache = null;
            InvitableFriendsImagePurge();
            StopDownloads(false);
            _CachedTextures.Clear();
        }

        public override bool IsLoggedIn()
        {
            return _bInitialized && Fb.FacebookSdk.IsLoggedIn;
        }

        /// <summary>
        /// Reads the profile again into Me and broadcasts it as a MeResult.
        /// </summary>
        public override void GetMe()
        {
            if (!_bInitialized)
            {
                BroadcastMessage(LgFacebookManagerMessages.MeResult.CreateError(false, NOT_INITIALIZED));
                return;
            }

            Fb.FacebookSdk.GetMe(result =>
            {
                if (!result.Succeeded)
                {
                    BroadcastMessage(LgFacebookManagerMessages.MeResult.CreateError(true, result.Error));
                    return;
                }

                _Me = CreateMe(result.Profile);
                BroadcastMessage(CreateMe(result.Profile));
            });
        }

        /// <summary>
        /// The profile with the current token and expiry.
        /// </summary>
        private LgFacebookManagerMessages.MeResult CreateMe(Fb.UserProfile profile)
        {
            LgFacebookManagerMessages.MeResult me = LgFacebookManagerMessages.MeResult.Create(profile.Id, profile.FirstName, profile.LastName, profile.Name, profile.PictureUrl);
            Fb.AccessToken token = Fb.FacebookSdk.CurrentToken;
            if (token != null)
            {
                me.Token = token.TokenString;
                me.Expiry = token.ExpirationSeconds;
            }
            return me;
        }
        #endregion

        #region Friends
        /// <summary>
        /// The ids of the last GetFriendListWithinApp answer; empty before it and after Logout.
        /// </summary>
        public override LgJsonArray<string> CachedFriendList
        {
            get { return _CachedFriendList; }
        }

        /// <summary>
        /// Broadcasts GetFriendsWithAppResult. Each answer carries its own copy of the ids, so a
        /// receiver may change it.
        /// </summary>
        public override void GetFriendListWithinApp()
        {
            if (!_bInitialized)
            {
                BroadcastMessage(LgFacebookManagerMessages.GetFriendsWithAppResult.CreateFailed(false, NOT_INITIALIZED));
                return;
            }

            Fb.FacebookSdk.GetFriends(result =>
            {
                if (!result.Succeeded)
                {
                    BroadcastMessage(LgFacebookManagerMessages.GetFriendsWithAppResult.CreateFailed(true, result.Error));
                    return;
                }

                List<string> ids = new List<string>();
                foreach (Fb.UserProfile friend in result.Friends)
                {
                    ids.Add(friend.Id);
                }
                _CachedFriendList = CreateStringArray(ids);
                BroadcastMessage(LgFacebookManagerMessages.GetFriendsWithAppResult.Create(CreateStringArray(ids)));
            });
        }

        /// <summary>
        /// Answered from the cache unless forceDL, or nothing is cached yet. Broadcasts
        /// InvitableFriendsResult.
        /// </summary>
        public override void InvitableFriendsRequest(bool forceDL = false, int requestCount = 25)
        {
            if (!forceDL && _CachedInvitables != null)
            {
                BroadcastMessage(LgFacebookManagerMessages.InvitableFriendsResult.Create(true, null, _CachedInvitables));
                return;
            }
            if (!_bInitialized)
            {
                BroadcastMessage(LgFacebookManagerMessages.InvitableFriendsResult.Create(false, NOT_INITIALIZED, CreateInvitableArray()));
                return;
            }

            Fb.FacebookSdk.GetInvitableFriends(requestCount, result =>
            {
                if (!result.Succeeded)
                {
                    BroadcastMessage(LgFacebookManagerMessages.InvitableFriendsResult.Create(true, result.Error, CreateInvitableArray()));
                    return;
                }

                LgJsonArray<LgFacebookManagerMessages.InviteFriendNode> invitables = CreateInvitableArray();
                foreach (Fb.InvitableFriend friend in result.Friends)
                {
                    LgFacebookManagerMessages.InviteFriendNode node = invitables.AddNew();
                    node.Token = friend.Token;
                    node.Name = friend.Name;
                    // The invite token is unique per friend, so it also keys the picture.
                    node.PictureId = friend.Token;
                    node.PictureUrl = friend.PictureUrl;
                }
                _CachedInvitables = invitables;
                BroadcastMessage(LgFacebookManagerMessages.InvitableFriendsResult.Create(true, null, invitables));
            });
        }

        /// <summary>
        /// The invite dialog, with the friend picker. Broadcasts InviteFriendDialogResult.
        /// </summary>
        public override void PresentFriendInvitationDialog(string message, string title)
        {
            if (!_bInitialized)
            {
                BroadcastMessage(LgFacebookManagerMessages.InviteFriendDialogResult.Create(false, false, NOT_INITIALIZED, null, CreateStringArray()));
                return;
            }

            Fb.FacebookSdk.AppRequest(message, null, null, title, result =>
            {
                BroadcastMessage(LgFacebookManagerMessages.InviteFriendDialogResult.Create(true, result.Cancelled, result.Error, result.RequestId, CreateStringArray(result.To)));
            });
        }

        /// <summary>
        /// Sends a request to each id, with objectId as its data. Nobody waits on the answer, so
        /// it is only logged.
        /// </summary>
        public override void SendMessageToFriends(LgJsonArray<string> fbids, string message, string title, string objectId)
        {
            if (!_bInitialized)
            {
                LgBaseClass.LogError("SendMessageToFriends: " + NOT_INITIALIZED);
                return;
            }

            Fb.FacebookSdk.AppRequest(message, ToList(fbids), objectId, title, result =>
            {
                if (!result.Succeeded)
                {
                    LgBaseClass.LogWarning("SendMessageToFriends did not send: " + (result.Cancelled ? "cancelled" : result.Error));
                }
            });
        }
        #endregion

        #region Pictures
        /// <summary>
        /// Loads the user's picture into the cache of GetCachedTexture, then broadcasts
        /// PictureResult. A user without a picture is answered at once, with Success false.
        /// </summary>
        public override void GetPicture(string fbid)
        {
            if (!_bInitialized)
            {
                BroadcastMessage(LgFacebookManagerMessages.PictureResult.Create(fbid, false, false, NOT_INITIALIZED));
                return;
            }

            Fb.FacebookSdk.GetPictureUrl(fbid, result =>
            {
                if (!result.Succeeded)
                {
                    BroadcastMessage(LgFacebookManagerMessages.PictureResult.Create(fbid, true, false, result.Error));
                }
                else if (string.IsNullOrEmpty(result.Url))
                {
                    BroadcastMessage(LgFacebookManagerMessages.PictureResult.Create(fbid, true, false, "No picture"));
                }
                else
                {
                    StartDownload(fbid, result.Url, false);
                }
            });
        }

        public override void GetPictures(LgJsonArray<string> fbids)
        {
            for (int i = 0; i < fbids.Count; i++)
            {
                GetPicture(fbids[i]);
            }
        }

        /// <summary>
        /// Null until GetPicture has loaded it.
        /// </summary>
        public override Texture GetCachedTexture(string textureId)
        {
            Texture texture;
            return _CachedTextures.TryGetValue(textureId ?? string.Empty, out texture) ? texture : null;
        }

        /// <summary>
        /// Loads the pictures of the given invitable friends (by picture id) in the background.
        /// Nothing is sent when they arrive: the caller reads InvitableFriendsCachedTexture. The
        /// fsm id is not needed for that.
        /// </summary>
        public override void InvitableFriendsImageRequest(int fsmid, LgJsonArray<string> ids)
        {
            if (_CachedInvitables == null) return;

            for (int i = 0; i < ids.Count; i++)
            {
                string pictureId = ids[i];
                for (int n = 0; n < _CachedInvitables.Count; n++)
                {
                    LgFacebookManagerMessages.InviteFriendNode friend = _CachedInvitables[n];
                    if (friend.PictureId == pictureId && !string.IsNullOrEmpty(friend.PictureUrl))
                    {
                        StartDownload(pictureId, friend.PictureUrl, true);
                        break;
                    }
                }
            }
        }

        public override void InvitableFriendsImagePurge()
        {
            InvitableFriendsStopImageRequest();
            _InvitableTextures.Clear();
        }

        public override void InvitableFriendsStopImageRequest()
        {
            StopDownloads(true);
        }

        /// <summary>
        /// Null until InvitableFriendsImageRequest has loaded it.
        /// </summary>
        public override Texture InvitableFriendsCachedTexture(string id)
        {
            Texture texture;
            return _InvitableTextures.TryGetValue(id ?? string.Empty, out texture) ? texture : null;
        }

        /// <summary>
        /// Does nothing when the picture is cached or already loading.
        /// </summary>
        private void StartDownload(string pictureId, string url, bool bInvitable)
        {
            Dictionary<string, Texture> cache = bInvitable ? _InvitableTextures : _CachedTextures;
            if (cache.ContainsKey(pictureId))
            {
                if (!bInvitable)
                {
                    BroadcastMessage(LgFacebookManagerMessages.PictureResult.Create(pictureId, true, true, null));
                }
                return;
            }
            for (int i = 0; i < _Downloads.Count; i++)
            {
                if (_Downloads[i].PictureId == pictureId && _Downloads[i].bInvitable == bInvitable) return;
            }

            PictureDownload download = new PictureDownload();
            download.PictureId = pictureId;
            download.Loader = new WWW(url);
            download.bInvitable = bInvitable;
            _Downloads.Add(download);
        }

        private void StopDownloads(bool bInvitable)
        {
            for (int i = _Downloads.Count - 1; i >= 0; i--)
            {
                if (_Downloads[i].bInvitable == bInvitable)
                {
                    _Downloads[i].Loader.Dispose();
                    _Downloads.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Moves finished pictures into their cache; a user's picture is then announced with
        /// PictureResult.
        /// </summary>
        public override void DoUpdate()
        {
            base.DoUpdate();

            for (int i = _Downloads.Count - 1; i >= 0; i--)
            {
                PictureDownload download = _Downloads[i];
                if (!download.Loader.isDone) continue;

                _Downloads.RemoveAt(i);
                string error = download.Loader.error;
                bool bLoaded = string.IsNullOrEmpty(error) && download.Loader.texture != null;
                if (bLoaded)
                {
                    (download.bInvitable ? _InvitableTextures : _CachedTextures)[download.PictureId] = download.Loader.texture;
                }
                download.Loader.Dispose();

                if (!download.bInvitable)
                {
                    BroadcastMessage(LgFacebookManagerMessages.PictureResult.Create(download.PictureId, true, bLoaded,
                                                                                   bLoaded ? null : "Could not load the picture: " + error));
                }
            }
        }
        #endregion

        #region Purchase and events
        /// <summary>
        /// The pay dialog for a product (its payment object url). Broadcasts PurchaseComplete.
        /// </summary>
        public override void Purchase(string product, int quantity = 1, int min = -1, int max = -1, string requestId = null,
                                      string pricepointId = null, string testCurrency = null)
        {
            if (!_bInitialized)
            {
                BroadcastMessage(LgFacebookManagerMessages.PurchaseComplete.Create(product, false, false, NOT_INITIALIZED, null));
                return;
            }

            Fb.FacebookSdk.Pay(product, quantity, min, max, requestId, pricepointId, testCurrency, result =>
            {
                BroadcastMessage(LgFacebookManagerMessages.PurchaseComplete.Create(product, true, result.Cancelled, result.Error, result.PaymentId));
            });
        }

        /// <summary>
        /// Events before InitFacebook are dropped: the SDK cannot take them yet.
        /// </summary>
        public override void TrackEvent(string eventName, float? valueToSum, Dictionary<string, object> properties)
        {
            if (!_bInitialized) return;

            Fb.FacebookSdk.LogAppEvent(eventName, valueToSum, properties);
        }
        #endregion

        #region Sharing
        /// <summary>
        /// Posts the values of vals to the feed (objects and arrays as their json text). Answers
        /// ShareLinkResult to fsmid only.
        /// </summary>
        public override void PostFeed(int fsmid, LgJsonDictionary vals)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            string[] keys = vals.GetKeys();
            for (int i = 0; i < keys.Length; i++)
            {
                properties[keys[i]] = vals.GetValue<string>(keys[i], string.Empty);
            }
            ShareFeed(fsmid, properties);
        }

        /// <summary>
        /// Posts a story made of storyProperties. Answers ShareLinkResult to fsmid only.
        /// </summary>
        public override void PostOpenGraphStory(int fsmid, Dictionary<string, string> storyProperties)
        {
            ShareFeed(fsmid, storyProperties);
        }

        private void ShareFeed(int fsmid, Dictionary<string, string> properties)
        {
            if (!_bInitialized)
            {
                SendMessage(LgFacebookManagerMessages.ShareLinkResult.Create(false, false, NOT_INITIALIZED, null), fsmid);
                return;
            }

            Fb.FacebookSdk.ShareFeed(properties, result =>
            {
                SendMessage(LgFacebookManagerMessages.ShareLinkResult.Create(true, result.Cancelled, result.Error, result.PostId), fsmid);
            });
        }

        /// <summary>
        /// The share dialog for a link. The ShareLinkResult is broadcast, not only sent to fsmid:
        /// the screens that asked for the story wait on it as well as the fsm that shares it.
        /// </summary>
        public override void ShareLink(int fsmid, string link, string title, string description)
        {
            if (!_bInitialized)
            {
                BroadcastMessage(LgFacebookManagerMessages.ShareLinkResult.Create(false, false, NOT_INITIALIZED, null));
                return;
            }

            Fb.FacebookSdk.ShareLink(link, title, description, result =>
            {
                BroadcastMessage(LgFacebookManagerMessages.ShareLinkResult.Create(true, result.Cancelled, result.Error, result.PostId));
            });
        }
        #endregion

        #region App requests
        /// <summary>
        /// Answers RequestsListRetrieved to fsmid with the requests addressed to the user. The list
        /// is read again when forceRefresh is set or the cached one is older than
        /// REQUEST_CACHE_SECONDS.
        /// </summary>
        public override void RequestsRetrieveList(int fsmid, bool forceRefresh = false)
        {
            WithRequests(forceRefresh, (bFacebookResponded, error, requests) =>
            {
                SendMessage(LgFacebookManagerMessages.RequestsListRetrieved.Create(bFacebookResponded, error, CreateRequestArray(requests)), fsmid);
            });
        }

        /// <summary>
        /// Answers RequestsListRetrieved to fsmid holding only that request (none if it is not
        /// addressed to the user).
        /// </summary>
        public override void RequestsRetrieve(int fsmid, string requestId)
        {
            WithRequests(false, (bFacebookResponded, error, requests) =>
            {
                List<Fb.AppRequest> found = requests.FindAll(r => r.Id == requestId);
                if (error == null && found.Count == 0)
                {
                    error = "Unknown request: " + requestId;
                }
                SendMessage(LgFacebookManagerMessages.RequestsListRetrieved.Create(bFacebookResponded, error, CreateRequestArray(found)), fsmid);
            });
        }

        /// <summary>
        /// Deletes the request and answers RequestDeleted to fsmid.
        /// </summary>
        public override void RequestsRemove(int fsmid, string id)
        {
            if (!_bInitialized)
            {
                SendMessage(LgFacebookManagerMessages.RequestDeleted.Create(id, false, NOT_INITIALIZED), fsmid);
                return;
            }

            Fb.FacebookSdk.DeleteAppRequest(id, result =>
            {
                if (_RequestCache != null)
                {
                    _RequestCache.RemoveAll(r => r.Id == id);
                }
                SendMessage(LgFacebookManagerMessages.RequestDeleted.Create(id, true, result.Error), fsmid);
            });
        }

        /// <summary>
        /// Sends a request with data to each id and answers RequestSent to fsmid.
        /// </summary>
        public override void RequestsSend(int fsmid, LgJsonArray<string> toIds, string message, string title, string data = "")
        {
            if (!_bInitialized)
            {
                SendMessage(LgFacebookManagerMessages.RequestSent.Create(false, false, NOT_INITIALIZED, null, CreateStringArray()), fsmid);
                return;
            }

            Fb.FacebookSdk.AppRequest(message, ToList(toIds), data, title, result =>
            {
                SendMessage(LgFacebookManagerMessages.RequestSent.Create(true, result.Cancelled, result.Error, result.RequestId, CreateStringArray(result.To)), fsmid);
            });
        }

        /// <summary>
        /// Calls back with the requests addressed to the user, from the cache while it is fresh.
        /// error is null on success; on failure the list is empty.
        /// </summary>
        private void WithRequests(bool forceRefresh, Action<bool, string, List<Fb.AppRequest>> callback)
        {
            if (!forceRefresh && _RequestCache != null && (DateTime.UtcNow - _RequestCacheTime).TotalSeconds < REQUEST_CACHE_SECONDS)
            {
                callback(true, null, new List<Fb.AppRequest>(_RequestCache));
                return;
            }
            if (!_bInitialized)
            {
                callback(false, NOT_INITIALIZED, new List<Fb.AppRequest>());
                return;
            }

            Fb.FacebookSdk.GetAppRequests(result =>
            {
                if (!result.Succeeded)
                {
                    callback(true, result.Error, new List<Fb.AppRequest>());
                    return;
                }

                _RequestCache = new List<Fb.AppRequest>(result.Requests);
                _RequestCacheTime = DateTime.UtcNow;
                callback(true, null, new List<Fb.AppRequest>(_RequestCache));
            });
        }

        /// <summary>
        /// A new array each time: receivers remove requests while walking the list they got.
        /// </summary>
        private static LgJsonArray<RequestCache> CreateRequestArray(List<Fb.AppRequest> requests)
        {
            LgJsonArray<RequestCache> array = LgJsonNode.Create<LgJsonArray<RequestCache>>(LgJsonNode.Permissions.CREATABLE);
            foreach (Fb.AppRequest request in requests)
            {
                RequestCache entry = array.AddNew();
                entry.RequestId = request.Id;
                entry.Data = request.Data ?? string.Empty;
                entry.Sender.Id = request.FromId;
            }
            return array;
        }
        #endregion

        #region Json helpers
        private static LgJsonArray<string> CreateStringArray(IEnumerable<string> values = null)
        {
            LgJsonArray<string> array = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.CREATABLE);
            if (values != null)
            {
                foreach (string value in values)
                {
                    array.Add(value);
                }
            }
            return array;
        }

        private static LgJsonArray<LgFacebookManagerMessages.InviteFriendNode> CreateInvitableArray()
        {
            return LgJsonNode.Create<LgJsonArray<LgFacebookManagerMessages.InviteFriendNode>>(LgJsonNode.Permissions.CREATABLE);
        }

        private static List<string> ToList(LgJsonArray<string> array)
        {
            List<string> list = new List<string>();
            if (array != null)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    list.Add(array[i]);
                }
            }
            return list;
        }
        #endregion
    }
}
