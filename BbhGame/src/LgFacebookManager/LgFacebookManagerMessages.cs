using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;

namespace LgFacebookManager
{
    /// <summary>
    /// Messages of the Facebook manager. Answers to calls that take an fsm id go to that fsm only;
    /// the others (init, login, me, friends, pictures, invitables, invite dialog, purchase and
    /// link share) are broadcast, so every screen waiting on them sees them.
    /// </summary>
    public static class LgFacebookManagerMessages
    {
        /// <summary>
        /// Common base: how the SDK answered. FacebookResponded is false when the call never
        /// reached the SDK (not initialized or not logged in).
        /// </summary>
        public abstract class LgFacebookManagerMessage : LgFsmMessage
        {
            protected LgFacebookManagerMessage() { }

            public bool FacebookResponded
            {
                get { return GetValue("FacebookResponded", false); }
                set { SetValue("FacebookResponded", value); }
            }

            public bool Success
            {
                get { return GetValue("Success", false); }
                set { SetValue("Success", value); }
            }

            public bool Cancelled
            {
                get { return GetValue("Cancelled", false); }
                set { SetValue("Cancelled", value); }
            }

            /// <summary>
            /// The error text; empty on success and on a plain cancel.
            /// </summary>
            public string Error
            {
                get { return GetValue("Error", string.Empty); }
                set { SetValue("Error", value); }
            }
        }

        /// <summary>
        /// The logged in user's profile. Also kept by the manager as ILgFacebookManager.Me, where
        /// Token and Expiry are filled from the login.
        /// </summary>
        public class MeResult : LgFacebookManagerMessage
        {
            public MeResult() { }

            public string Id
            {
                get { return GetValue("Id", string.Empty); }
                set { SetValue("Id", value); }
            }

            public string FirstName
            {
                get { return GetValue("FirstName", string.Empty); }
                set { SetValue("FirstName", value); }
            }

            public string LastName
            {
                get { return GetValue("LastName", string.Empty); }
                set { SetValue("LastName", value); }
            }

            public string Name
            {
                get { return GetValue("Name", string.Empty); }
                set { SetValue("Name", value); }
            }

            /// <summary>
            /// Empty when the user has no picture.
            /// </summary>
            public string PictureUrl
            {
                get { return GetValue("PictureUrl", string.Empty); }
                set { SetValue("PictureUrl", value); }
            }

            public string Token
            {
                get { return GetValue("Token", string.Empty); }
                set { SetValue("Token", value); }
            }

            /// <summary>
            /// Token expiry, in seconds since 1970-01-01 UTC as decimal text.
            /// </summary>
            public string Expiry
            {
                get { return GetValue("Expiry", string.Empty); }
                set { SetValue("Expiry", value); }
            }

            public static MeResult Create(string id, string firstName, string lastName, string name, string pictureUrl)
            {
                MeResult message = CreateMessage<MeResult>();
                message.FacebookResponded = true;
                message.Success = true;
                message.Id = id;
                message.FirstName = firstName;
                message.LastName = lastName;
                message.Name = name;
                message.PictureUrl = pictureUrl;

                return message;
            }

            /// <summary>
            /// The profile of nobody: what Me holds while logged out.
            /// </summary>
            public static MeResult CreateEmpty()
            {
                return CreateMessage<MeResult>();
            }

            public static MeResult CreateError(bool bFacebookResponded, string error)
            {
                MeResult message = CreateMessage<MeResult>();
                message.FacebookResponded = bFacebookResponded;
                message.Error = error;

                return message;
            }
        }

        public class LoginComplete : LgFacebookManagerMessage
        {
            public LoginComplete() { }

            public bool IsLoggedIn
            {
                get { return GetValue("IsLoggedIn", false); }
                set { SetValue("IsLoggedIn", value); }
            }

            public string UserId
            {
                get { return GetValue("UserId", string.Empty); }
                set { SetValue("UserId", value); }
            }

            public string AccessToken
            {
                get { return GetValue("AccessToken", string.Empty); }
                set { SetValue("AccessToken", value); }
            }

            /// <summary>
            /// Seconds since 1970-01-01 UTC, as decimal text.
            /// </summary>
            public string ExpiresAt
            {
                get { return GetValue("ExpiresAt", string.Empty); }
                set { SetValue("ExpiresAt", value); }
            }

            /// <summary>
            /// Why the login did not succeed ("cancelled" or the error text); empty on success.
            /// </summary>
            public string Reason
            {
                get { return GetValue("Reason", string.Empty); }
                set { SetValue("Reason", value); }
            }

            /// <summary>
            /// The profile of the user who logged in: the same object as ILgFacebookManager.Me.
            /// </summary>
            public MeResult User
            {
                get { return GetNode<MeResult>("User"); }
                set { SetNode("User", value); }
            }

            public static LoginComplete Create(MeResult user)
            {
                LoginComplete message = CreateMessage<LoginComplete>();
                message.FacebookResponded = true;
                message.Success = true;
                message.IsLoggedIn = true;
                message.UserId = user.Id;
                message.AccessToken = user.Token;
                message.ExpiresAt = user.Expiry;
                message.User = user;

                return message;
            }

            public static LoginComplete CreateFailed(bool bFacebookResponded, bool bCancelled, string error)
            {
                LoginComplete message = CreateMessage<LoginComplete>();
                message.FacebookResponded = bFacebookResponded;
                message.Cancelled = bCancelled;
                message.Error = error ?? string.Empty;
                message.Reason = bCancelled ? "cancelled" : message.Error;

                return message;
            }
        }

        public class PictureResult : LgFacebookManagerMessage
        {
            public PictureResult() { }

            /// <summary>
            /// The Facebook id whose picture this is; the key of GetCachedTexture.
            /// </summary>
            public string PictureId
            {
                get { return GetValue("PictureId", string.Empty); }
                set { SetValue("PictureId", value); }
            }

            /// <summary>
            /// Success is true only when a picture was loaded into the texture cache.
            /// </summary>
            public static PictureResult Create(string pictureId, bool bFacebookResponded, bool bSuccess, string error)
            {
                PictureResult message = CreateMessage<PictureResult>();
                message.PictureId = pictureId;
                message.FacebookResponded = bFacebookResponded;
                message.Success = bSuccess;
                message.Error = error ?? string.Empty;

                return message;
            }
        }

        public class PurchaseComplete : LgFacebookManagerMessage
        {
            public PurchaseComplete() { }

            public string Product
            {
                get { return GetValue("Product", string.Empty); }
                set { SetValue("Product", value); }
            }

            /// <summary>
            /// Empty unless the purchase was paid.
            /// </summary>
            public string PaymentId
            {
                get { return GetValue("PaymentId", string.Empty); }
                set { SetValue("PaymentId", value); }
            }

            public static PurchaseComplete Create(string product, bool bFacebookResponded, bool bCancelled, string error, string paymentId)
            {
                PurchaseComplete message = CreateMessage<PurchaseComplete>();
                message.Product = product;
                message.FacebookResponded = bFacebookResponded;
                message.Cancelled = bCancelled;
                message.Error = error ?? string.Empty;
                message.PaymentId = paymentId ?? string.Empty;
                message.Success = bFacebookResponded && !bCancelled && string.IsNullOrEmpty(error);

                return message;
            }
        }

        public class RequestSent : LgFacebookManagerMessage
        {
            public RequestSent() { }

            public string RequestId
            {
                get { return GetValue("RequestId", string.Empty); }
                set { SetValue("RequestId", value); }
            }

            /// <summary>
            /// The ids the request actually went to; empty when it was cancelled or failed.
            /// </summary>
            public LgJsonArray<string> Recipients
            {
                get { return GetNode<LgJsonArray<string>>("Recipients"); }
                set { SetNode("Recipients", value); }
            }

            public static RequestSent Create(bool bFacebookResponded, bool bCancelled, string error, string requestId, LgJsonArray<string> recipients)
            {
                RequestSent message = CreateMessage<RequestSent>();
                message.FacebookResponded = bFacebookResponded;
                message.Cancelled = bCancelled;
                message.Error = error ?? string.Empty;
                message.Success = bFacebookResponded && !bCancelled && string.IsNullOrEmpty(error);
                message.RequestId = requestId ?? string.Empty;
                message.Recipients = recipients;

                return message;
            }
        }

        public class RequestDeleted : LgFacebookManagerMessage
        {
            public RequestDeleted() { }

            public string RequestId
            {
                get { return GetValue("RequestId", string.Empty); }
                set { SetValue("RequestId", value); }
            }

            public static RequestDeleted Create(string requestId, bool bFacebookResponded, string error)
            {
                RequestDeleted message = CreateMessage<RequestDeleted>();
                message.RequestId = requestId;
                message.FacebookResponded = bFacebookResponded;
                message.Error = error ?? string.Empty;
                message.Success = bFacebookResponded && string.IsNullOrEmpty(error);

                return message;
            }
        }

        public class RequestsListRetrieved : LgFacebookManagerMessage
        {
            public RequestsListRetrieved() { }

            /// <summary>
            /// The app requests addressed to the logged in user, oldest first; empty on failure.
            /// </summary>
            public LgJsonArray<LgFacebookManagerImpl.RequestCache> Requests
            {
                get { return GetNode<LgJsonArray<LgFacebookManagerImpl.RequestCache>>("Requests"); }
                set { SetNode("Requests", value); }
            }

            public static RequestsListRetrieved Create(bool bFacebookResponded, string error, LgJsonArray<LgFacebookManagerImpl.RequestCache> requests)
            {
                RequestsListRetrieved message = CreateMessage<RequestsListRetrieved>();
                message.FacebookResponded = bFacebookResponded;
                message.Error = error ?? string.Empty;
                message.Success = bFacebookResponded && string.IsNullOrEmpty(error);
                message.Requests = requests;

                return message;
            }
        }

        public class GetFriendsWithAppResult : LgFacebookManagerMessage
        {
            public GetFriendsWithAppResult() { }

            /// <summary>
            /// Facebook ids of the friends who play. A null node (IsNull) when the list could not
            /// be read; an empty list when there are none.
            /// </summary>
            public LgJsonArray<string> FBIds
            {
                get { return GetNode<LgJsonArray<string>>("FBIds"); }
                set { SetNode("FBIds", value); }
            }

            /// <summary>
            /// Why the list could not be read; empty on success.
            /// </summary>
            public string Reason
            {
                get { return GetValue("Reason", string.Empty); }
                set { SetValue("Reason", value); }
            }

            public static GetFriendsWithAppResult Create(LgJsonArray<string> fbIds)
            {
                GetFriendsWithAppResult message = CreateMessage<GetFriendsWithAppResult>();
                message.FacebookResponded = true;
                message.Success = true;
                message.FBIds = fbIds;

                return message;
            }

            public static GetFriendsWithAppResult CreateFailed(bool bFacebookResponded, string reason)
            {
                GetFriendsWithAppResult message = CreateMessage<GetFriendsWithAppResult>();
                message.FacebookResponded = bFacebookResponded;
                message.Error = reason;
                message.Reason = reason;
                message.FBIds = null;

                return message;
            }
        }

        /// <summary>
        /// One friend who can be invited to the game.
        /// </summary>
        public class InviteFriendNode : LgJsonDictionary
        {
            public InviteFriendNode() { }

            /// <summary>
            /// Addresses an invite to this friend; not a Facebook user id.
            /// </summary>
            public string Token
            {
                get { return GetValue("Token", string.Empty); }
                set { SetValue("Token", value); }
            }

            public string Name
            {
                get { return GetValue("Name", string.Empty); }
                set { SetValue("Name", value); }
            }

            /// <summary>
            /// Key of the friend's picture for InvitableFriendsImageRequest and
            /// InvitableFriendsCachedTexture.
            /// </summary>
            public string PictureId
            {
                get { return GetValue("PictureId", string.Empty); }
                set { SetValue("PictureId", value); }
            }

            /// <summary>
            /// Where the picture is loaded from; empty when the friend has none.
            /// </summary>
            public string PictureUrl
            {
                get { return GetValue("PictureUrl", string.Empty); }
                set { SetValue("PictureUrl", value); }
            }
        }

        public class InvitableFriendsResult : LgFacebookManagerMessage
        {
            public InvitableFriendsResult() { }

            /// <summary>
            /// Empty when the list could not be read.
            /// </summary>
            public LgJsonArray<InviteFriendNode> Invitables
            {
                get { return GetNode<LgJsonArray<InviteFriendNode>>("Invitables"); }
                set { SetNode("Invitables", value); }
            }

            public static InvitableFriendsResult Create(bool bFacebookResponded, string error, LgJsonArray<InviteFriendNode> invitables)
            {
                InvitableFriendsResult message = CreateMessage<InvitableFriendsResult>();
                message.FacebookResponded = bFacebookResponded;
                message.Error = error ?? string.Empty;
                message.Success = bFacebookResponded && string.IsNullOrEmpty(error);
                message.Invitables = invitables;

                return message;
            }
        }

        public class InviteFriendDialogResult : LgFacebookManagerMessage
        {
            public InviteFriendDialogResult() { }

            public string RequestId
            {
                get { return GetValue("RequestId", string.Empty); }
                set { SetValue("RequestId", value); }
            }

            /// <summary>
            /// Who was invited; empty when the dialog was cancelled or failed.
            /// </summary>
            public LgJsonArray<string> InvitedIds
            {
                get { return GetNode<LgJsonArray<string>>("InvitedIds"); }
                set { SetNode("InvitedIds", value); }
            }

            public static InviteFriendDialogResult Create(bool bFacebookResponded, bool bCancelled, string error, string requestId, LgJsonArray<string> invitedIds)
            {
                InviteFriendDialogResult message = CreateMessage<InviteFriendDialogResult>();
                message.FacebookResponded = bFacebookResponded;
                message.Cancelled = bCancelled;
                message.Error = error ?? string.Empty;
                message.Success = bFacebookResponded && !bCancelled && string.IsNullOrEmpty(error);
                message.RequestId = requestId ?? string.Empty;
                message.InvitedIds = invitedIds;

                return message;
            }
        }

        /// <summary>
        /// Answer to ShareLink, PostFeed and PostOpenGraphStory.
        /// </summary>
        public class ShareLinkResult : LgFacebookManagerMessage
        {
            public ShareLinkResult() { }

            /// <summary>
            /// Empty unless something was posted.
            /// </summary>
            public string PostId
            {
                get { return GetValue("PostId", string.Empty); }
                set { SetValue("PostId", value); }
            }

            public static ShareLinkResult Create(bool bFacebookResponded, bool bCancelled, string error, string postId)
            {
                ShareLinkResult message = CreateMessage<ShareLinkResult>();
                message.FacebookResponded = bFacebookResponded;
                message.Cancelled = bCancelled;
                message.Error = error ?? string.Empty;
                message.Success = bFacebookResponded && !bCancelled && string.IsNullOrEmpty(error);
                message.PostId = postId ?? string.Empty;

                return message;
            }
        }
    }
}
