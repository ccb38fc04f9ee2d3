/*
 * Checks BbhFriendsFsm after GameServices.Login: Facebook friends are listed with the names and
 * icons of their server profiles, and invitable friends are cached. Without Facebook the list is
 * null and a friend board request comes back as an error. Tests wait on boot.RunUntil and always
 * stop the boot in finally.
 */
using System.Collections.Generic;
using BbhGame;
using LocalFacebook;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The friends list (BbhFriendsFsm) as the main fsm starts it after the login: Facebook
    /// friends who play, their names from /user/getInfo and their icons from /user/getData.
    /// </summary>
    [Collection("Engine")]
    public class FriendsTests
    {
        /// <summary>
        /// The player's own Facebook id, listed in the friend ids after the friends.
        /// </summary>
        private const string Me = FacebookSdk.LocalUserId;

        [Fact]
        public void FriendsGetTheNamesAndIconsOfTheirGameProfiles()
        {
            // Two Facebook friends: only Ann (200) gets a server profile, Bo (201) has none. "Cy
            // Elm" is added as an invitable friend.
            GameBoot boot = GameServices.Login(FacebookAnswer.LoggedIn,
                new[] { new UserProfile("200", "Ann", "Oak"), new UserProfile("201", "Bo", "Ash") },
                setUp: b =>
                {
                    GameServices.AddPlayer(b, "pf-ann", "200", "Ann Oak", "Icon_5Elk");
                    FacebookSdk.InvitableFriends.Add(new InvitableFriend("invite-1", "Cy Elm"));
                });
            try
            {
                BbhFriendsFsm friends = Bbh.FriendFsm;
                // Waits until the player's own entry has an icon before the asserts below run.
                Assert.True(boot.RunUntil(() => friends.GetFriend(Me) != null && friends.GetFriend(Me).IconDecoId != null, 10));

                // The player is listed after the friends; Bo has no game profile on the server.
                Assert.Equal(new[] { "200", "201", Me }, ToList(friends.GetAllFriendFBIds()));
                Assert.Equal("Ann Oak", friends.GetFriend("200").DisplayName);
                Assert.Equal("Icon_5Elk", friends.GetFriend("200").IconDecoId);
                // Bo has no game profile, so both his display name and his icon stay null.
                Assert.Null(friends.GetFriend("201").DisplayName);
                Assert.Null(friends.GetFriend("201").IconDecoId);
                // The player's icon comes from the current player's CurrentIconId.
                Assert.Equal(Bbh.CurrentPlayer.CurrentIconId, friends.GetFriend(Me).IconDecoId);
                Assert.Equal("Cy Elm", friends.GetCachedInvitables()[0].Name);
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }

        [Fact]
        public void WithoutFacebookThereAreNoFriendsAndFriendBoardsAnswerWithAnError()
        {
            // FacebookAnswer.Later: there is no Facebook sign-in, so Facebook is off for the whole
            // test.
            GameBoot boot = GameServices.Login(FacebookAnswer.Later, new[] { new UserProfile("200", "Ann", "Oak") });
            try
            {
                MessageListenerFsm inbox = new MessageListenerFsm();
                bool bCached, bWillRequest;
                Bbh.Leaderboards.GetFriendHuntNodeLeaderboard(inbox.InstanceId, "Hunt_0001", out bCached, out bWillRequest);
                Assert.True(boot.RunUntil(() => inbox.Last<BbhFsmMessages.Leaderboards.LeaderboardRetrieved>() != null, 10));

                Assert.False(Bbh.bFacebookEnabled);
                // Without Facebook the friend id array is null, while the sorted list is empty
                // rather than null.
                Assert.Null(Bbh.FriendFsm.GetAllFriendFBIds());
                Assert.Empty(Bbh.FriendFsm.GetSortedFriendIds());
                // The friend board request still gets an answer, marked IsError.
                Assert.True(inbox.Last<BbhFsmMessages.Leaderboards.LeaderboardRetrieved>().IsError);
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }

        /// <summary>
        /// Copies the LgJsonArray by index into a List so Assert.Equal can compare it with a string
        /// array.
        /// </summary>
        private static List<string> ToList(BelviMex.CoreClasses.LgJsonArray<string> ids)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < ids.Count; i++)
            {
                list.Add(ids[i]);
            }
            return list;
        }
    }
}
