using System.Collections.Generic;
using BbhGame;
using LocalFacebook;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Facebook stories (IBbhOpenGraphManager, loaded when the main fsm enters the menus): each
    /// story is shared as a link through the Facebook manager, one at a time, in the order asked.
    /// </summary>
    [Collection("Engine")]
    public class OpenGraphStoryTests
    {
        [Fact]
        public void StoriesAreSharedInTurnAsLinksCarryingTheirValues()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.LoggedIn, settings: new Dictionary<string, object>
            {
                { "GameTunables/FacebookLevelUpStoryShareUrl", "http://127.0.0.1/story/level_up" },
                { "GameTunables/FacebookReceivedGunStoryShareUrl", "http://127.0.0.1/story/new_gun" },
            });
            try
            {
                Bbh.OpenGraph.PromptLevelUpStory("10");
                Bbh.OpenGraph.PromptGunStory("Shotgun_Havok");
                Assert.True(boot.RunUntil(() => FacebookSdk.Posts.Count == 1, 10));
                Assert.Equal("http://127.0.0.1/story/level_up?FirstName=This%20Hunter&Level=10", FacebookSdk.Posts[0].Link);

                Assert.True(boot.RunUntil(() => FacebookSdk.Posts.Count == 2, 10));
                Assert.Equal("http://127.0.0.1/story/new_gun?FirstName=This%20Hunter&GunName=Havok%20Shotgun&GunImage=https%3A%2F%2Ffiles.example%2FImages%2FStoryIcon_HavokShotgun.png",
                    FacebookSdk.Posts[1].Link);
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }
    }
}
