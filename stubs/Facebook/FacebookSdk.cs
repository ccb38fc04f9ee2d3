// Stand-in for the Facebook SDK entry point: signs in one local user and keeps friends, app requests, payments, posts and app events in memory; every answer comes back at once through the callback.
using System;
using System.Collections.Generic;

namespace LocalFacebook
{
    public static class FacebookSdk
    {
        /// <summary>Id of the local user every sign-in signs in as; the same on every run.</summary>
        public const string LocalUserId = "100000000000000";

        /// <summary>How long a sign-in stays valid.</summary>
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(60);

        private static int _NextId = 1;

        static FacebookSdk()
        {
            LocalUser = new UserProfile(LocalUserId, "Local", "Player");
            Friends = new List<UserProfile>();
            InvitableFriends = new List<InvitableFriend>();
            AppRequests = new List<AppRequest>();
            Posts = new List<SharedPost>();
            AppEvents = new List<AppEvent>();
        }

        #region State
        public static string AppId { get; private set; }
        public static bool IsInitialized { get; private set; }

        /// <summary>Null while nobody is signed in.</summary>
        public static AccessToken CurrentToken { get; private set; }

        public static bool IsLoggedIn
        {
            get { return CurrentToken != null && CurrentToken.ExpirationTime > DateTime.UtcNow; }
        }

        /// <summary>The user a sign-in signs in as.</summary>
        public static UserProfile LocalUser { get; private set; }

        /// <summary>Friends of the local user who use the app; none unless a test adds some.</summary>
        public static List<UserProfile> Friends { get; private set; }

        /// <summary>Friends who can be invited; none unless a test adds some.</summary>
        public static List<InvitableFriend> InvitableFriends { get; private set; }

        /// <summary>Every app request sent, one entry per recipient, until it is deleted.</summary>
        public static List<AppRequest> AppRequests { get; private set; }

        /// <summary>Every link, feed or story shared.</summary>
        public static List<SharedPost> Posts { get; private set; }

        /// <summary>Every app event logged.</summary>
        public static List<AppEvent> AppEvents { get; private set; }

        /// <summary>
        /// The pay dialog answers "cancelled" (nothing paid) unless a test sets this to true.
        /// </summary>
        public static bool bAnswerPaid { get; set; }
        #endregion

        #region Setup and sign-in
        public static void Init(string appId, Action onInitComplete)
        {
            AppId = appId;
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        /// <summary>
        /// Signs in the local user with the asked permissions. The token text is the same for the
        /// same user on every run.
        /// </summary>
        public static void LogIn(IEnumerable<string> permissions, Action<LoginResult> callback)
        {
            LoginResult result = new LoginResult();
            if (!IsInitialized)
            {
                result.Error = "The SDK is not initialized";
            }
            else
            {
                CurrentToken = new AccessToken
                {
                    UserId = LocalUser.Id,
                    TokenString = "local-" + LocalUser.Id,
                    ExpirationTime = DateTime.UtcNow + TokenLifetime,
                    Permissions = new List<string>(permissions ?? new string[0])
                };
                result.Token = CurrentToken;
            }
            callback(result);
        }

        public static void LogOut()
        {
            CurrentToken = null;
        }
        #endregion

        #region Profiles and friends
        public static void GetMe(Action<ProfileResult> callback)
        {
            ProfileResult result = new ProfileResult();
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else
            {
                result.Profile = LocalUser;
            }
            callback(result);
        }

        public static void GetFriends(Action<FriendsResult> callback)
        {
            FriendsResult result = new FriendsResult();
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else
            {
                result.Friends = new List<UserProfile>(Friends);
            }
            callback(result);
        }

        public static void GetInvitableFriends(int limit, Action<InvitableFriendsResult> callback)
        {
            InvitableFriendsResult result = new InvitableFriendsResult();
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else
            {
                int count = limit < 0 ? InvitableFriends.Count : Math.Min(limit, InvitableFriends.Count);
                result.Friends = InvitableFriends.GetRange(0, count);
            }
            callback(result);
        }

        /// <summary>
        /// Answers the picture address of the local user or of a friend; empty when that user has
        /// no picture.
        /// </summary>
        public static void GetPictureUrl(string userId, Action<PictureResult> callback)
        {
            PictureResult result = new PictureResult();
            UserProfile user = FindUser(userId);
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else if (user == null)
            {
                result.Error = "Unknown user: " + userId;
            }
            else
            {
                result.Url = user.PictureUrl;
            }
            callback(result);
        }
        #endregion

        #region App requests
        /// <summary>
        /// Sends one request to each recipient. With no recipients the friend picker would have
        /// to open; nobody can pick here, so the dialog answers cancelled.
        /// </summary>
        public static void AppRequest(string message, IList<string> to, string data, string title, Action<AppRequestResult> callback)
        {
            AppRequestResult result = new AppRequestResult();
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else if (to == null || to.Count == 0)
            {
                result.Cancelled = true;
            }
            else
            {
                string requestId = (_NextId++).ToString();
                result.RequestId = requestId;
                result.To = new List<string>();
                foreach (string toId in to)
                {
                    AppRequests.Add(new AppRequest
                    {
                        Id = requestId + "_" + toId,
                        FromId = LocalUser.Id,
                        FromName = LocalUser.Name,
                        ToId = toId,
                        Message = message,
                        Title = title,
                        Data = data
                    });
                    result.To.Add(toId);
                }
            }
            callback(result);
        }

        /// <summary>Answers the requests addressed to the signed-in user.</summary>
        public static void GetAppRequests(Action<AppRequestsResult> callback)
        {
            AppRequestsResult result = new AppRequestsResult();
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else
            {
                result.Requests = AppRequests.FindAll(r => r.ToId == CurrentToken.UserId);
            }
            callback(result);
        }

        public static void DeleteAppRequest(string id, Action<FacebookResult> callback)
        {
            FacebookResult result = new FacebookResult();
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else if (AppRequests.RemoveAll(r => r.Id == id) == 0)
            {
                result.Error = "Unknown request: " + id;
            }
            callback(result);
        }
        #endregion

        #region Pay, share and events
        /// <summary>
        /// The pay dialog. Nothing is paid (the answer is "cancelled") unless bAnswerPaid is set.
        /// </summary>
        public static void Pay(string product, int quantity, int quantityMin, int quantityMax, string requestId,
                               string pricepointId, string testCurrency, Action<PayResult> callback)
        {
            PayResult result = new PayResult();
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else if (!bAnswerPaid)
            {
                result.Cancelled = true;
            }
            else
            {
                result.PaymentId = "local-payment-" + (_NextId++);
            }
            callback(result);
        }

        public static void ShareLink(string link, string title, string description, Action<ShareResult> callback)
        {
            ShareResult result = new ShareResult();
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else
            {
                result.PostId = AddPost(link, title, description, new Dictionary<string, string>());
            }
            callback(result);
        }

        /// <summary>Posts a feed entry or a story made of the given values.</summary>
        public static void ShareFeed(Dictionary<string, string> properties, Action<ShareResult> callback)
        {
            ShareResult result = new ShareResult();
            if (!IsLoggedIn)
            {
                result.Error = "Not signed in";
            }
            else
            {
                result.PostId = AddPost(string.Empty, string.Empty, string.Empty, new Dictionary<string, string>(properties));
            }
            callback(result);
        }

        public static void LogAppEvent(string name, float? valueToSum, Dictionary<string, object> parameters)
        {
            AppEvents.Add(new AppEvent
            {
                Name = name,
                ValueToSum = valueToSum,
                Parameters = parameters != null ? new Dictionary<string, object>(parameters) : new Dictionary<string, object>()
            });
        }
        #endregion

        private static string AddPost(string link, string title, string description, Dictionary<string, string> properties)
        {
            SharedPost post = new SharedPost
            {
                PostId = LocalUser.Id + "_" + (_NextId++),
                Link = link,
                Title = title,
                Description = description,
                Properties = properties
            };
            Posts.Add(post);
            return post.PostId;
        }

        private static UserProfile FindUser(string userId)
        {
            if (userId == LocalUser.Id) return LocalUser;
            return Friends.Find(f => f.Id == userId);
        }
    }
}
