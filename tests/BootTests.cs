using System.Collections.Generic;
using BbhGame;
using BelviMex;
using BelviMex.BundleManager;
using GameServer;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class BootTests
    {
        /// <summary>
        /// BbhCoreLoader on a scene object, then frames: the workbook is loaded, the config service
        /// is asked, the bundles are registered and the GUI bundle loaded (a placeholder), the
        /// device signs in through the account stand-in and the node server, a new player is made
        /// and saved on the server, currencies are read from the server; the main fsm stops where
        /// the authored GUI prefabs are needed.
        /// </summary>
        [Fact]
        public void BootFromCoreLoaderThroughLogin()
        {
            GameBoot boot = GameBoot.Start(FacebookAnswer.Later);
            try
            {
                // The server makes the user when the device signs in; it is given a balance before
                // the login gets to the currency sync, so the client can only have it from there.
                Assert.True(boot.RunUntil(() => boot.ServerUser != null, 20), boot.Tail(30));
                GameServerData.User user = boot.ServerUser;
                user.Currency["jugs"] = 25;
                user.Currency["cash"] = 1200;
                Assert.True(boot.RunUntil(() => boot.bLoginFinished, 20), boot.Tail(30));
                boot.RunUntil(() => boot.MainState == "MenuModeState", 5);

                // Data sheets: the copy's workbook, its EngineParams pointing at the stand-in, tables made.
                Assert.True(boot.Logged("Imported xls data succesfully."));
                Assert.Equal(boot.Server.Url, LgCoreLoader.GetCore().GetParams().GetValue<string>("BbhFacebookProductionLoginServer"));
                Assert.Equal("Default5", Bbh.GameTunables.GetValue<string>("NewUserSegmentName"));
                Assert.NotNull(GunData.GetGunById(Bbh.CurrentPlayer.PrimaryWeaponId));

                // Config: one fetch for this product and version from this device, answered.
                Dictionary<string, string> fetch = Assert.Single(boot.Server.Data.Products.Fetches);
                Assert.Equal("HuntingGame", fetch["ProductName"]);
                Assert.Equal("1.0.0", fetch["ProductVersion"]);
                Assert.Equal(UnityEngine.StandInEngine.DeviceUniqueIdentifier, fetch["DeviceId"]);
                Assert.False(boot.Watcher.Last<LeviathanProductsAccessor.AccessorMessage>().FailedToRetrieve);

                // Bundles: the control file's bundles registered, the GUI bundle and the background ones loaded.
                ILgBundleManager bundles = LgCoreLoader.GetCore().GetManager<ILgBundleManager>();
                Assert.NotNull(bundles.GetBundleInfo(BbhMainFsm.BundleName_Hunt_Wyoming));
                Assert.True(bundles.IsBundleLoaded(BbhMainFsm.BundleName_Gui));
                Assert.True(boot.RunUntil(() => bundles.IsBundleLoaded(BbhMainFsm.BundleName_Sounds_Core), 5));

                // Login: device id to the account stand-in, its ticket to the node server.
                Assert.True(Bbh.Server.IsAuthenticated());
                Assert.True(Bbh.Server.IsLoggedIn());
                Assert.Equal(user.Uid, Bbh.Server.UserId);
                Assert.NotNull(boot.Watcher.Last<BbhFsmMessages.Server.LoginNodeServerResponse>());

                // A new player, made and saved on the server.
                Assert.Equal(1, Bbh.CurrentPlayer.Guns.Count);
                Assert.Contains("\"OnlyPlayerAccount\"", user.SaveData);
                Assert.Contains("\"" + Bbh.CurrentPlayer.PrimaryWeaponId + "\"", user.SaveData);
                Assert.Equal("Default5", (string)user.Fields["Segment"]);
                Assert.True(Bbh.CurrentPlayer.DoOwnIcon(IconData.GetIconById("Icon_1None")));
                Assert.Equal("Icon_1None", Bbh.CurrentPlayer.CurrentIconId);
                Assert.True(Bbh.CurrentPlayer.AreaProgress.IsAreaUnlocked("Area_0001"));

                // Currencies from the server, and the user's id.
                Assert.True(Bbh.Server.IsCurrencySynched());
                Assert.Equal(25, Bbh.Server.Jugs);
                Assert.Equal(1200, Bbh.Server.Cash);
                Assert.Equal((string)user.Fields["_id"], Bbh.Server.MDBID);

                // Where it stops: SetupGuiState looks up the GUI root (id 0x53FFAF93) in the
                // UIRoot prefab; past it (the fixture's step), the menu mode needs the same root.
                Assert.True(boot.bSteppedOverGuiSetup);
                Assert.Contains(boot.Errors, e => e.Contains("Expected gameobject not found using id: " + 0x53FFAF93) && e.Contains("SetupGuiState"));
                Assert.Equal("MenuModeState", boot.MainState);
                Assert.Contains(boot.Errors, e => e.Contains("BbhMenuModeFsm+InitState"));
            }
            finally
            {
                boot.Stop();
            }
        }
    }
}
