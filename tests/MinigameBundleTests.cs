using BbhGame;
using BelviMex;
using BelviMex.BundleManager;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The minigame mode loads the bundle of the chosen minigame by the name the boot registered
    /// it under, Tire Fire's and Shooting Shack's included.
    /// </summary>
    [Collection("Engine")]
    public class MinigameBundleTests
    {
        [Fact]
        public void MinigameModeLoadsTireFireAndShootingShackBundles()
        {
            GameBoot boot = GameBoot.StartAndLogin();
            try
            {
                ILgBundleManager bundles = LgCoreLoader.GetCore().GetManager<ILgBundleManager>();
                Assert.True(boot.RunUntil(() => bundles.IsBundleLoaded("BundleName_SharedHuntStuff") && !bundles.IsBusyLoading(), 10));

                foreach (ActivityType minigame in new[] { ActivityType.Minigame_TireFire, ActivityType.Minigame_ShootingShack })
                {
                    string bundleName = minigame == ActivityType.Minigame_TireFire ? "BundleName_MiniGame_TireFire" : "BundleName_MiniGame_ShootingShack";
                    Assert.False(bundles.IsBundleLoaded(bundleName));

                    // As the main fsm's MinigameModeState starts the mode for the chosen minigame.
                    Bbh.CurrentMinigame.MinigameType = minigame;
                    BbhMinigameModeFsm mode = new BbhMinigameModeFsm(false);
                    Assert.True(boot.RunUntil(() => bundles.IsBundleLoaded(bundleName), 10), bundleName + "\n" + boot.Tail(20));

                    // The mode goes on to the minigame's authored prefabs, which are not here.
                    mode.DestroySafe();
                    Assert.Null(Bbh.MiniGameModeFsm);
                }
            }
            finally
            {
                Bbh.MiniGameModeFsm = null;
                boot.Stop();
            }
        }
    }
}
