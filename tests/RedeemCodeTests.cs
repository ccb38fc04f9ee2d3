using System;
using System.Collections.Generic;
using System.Linq;
using BbhGame;
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.CoreClasses;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The redeem-code screen (BbhRedeemCodeFsm) after the login: a code typed on its keys is
    /// looked up as the tunable CODE_&lt;code&gt;, paid through the currency service and kept in
    /// the player's CodesUsed. The screen's authored prefab (and the blocker and transaction bar
    /// of the GUI the main fsm would have built) are stood in for by objects carrying the UIDs the
    /// screen looks up, put into the bundle's placeholders before the screen instantiates them.
    /// </summary>
    [Collection("Engine")]
    public class RedeemCodeTests
    {
        [Fact]
        public void ACodeOfTheTunablesPaysItsCashAndIsKeptInTheSave()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.Later);
            try
            {
                StandInGui();
                GameServerData.User player = GameServices.Player(boot);
                int cash = player.Currency["cash"];

                Redeem(boot, "WELCOME");
                Assert.True(boot.RunUntil(() => player.Currency["cash"] == cash + 500, 10));
                Assert.True(boot.RunUntil(() => player.SaveData != null && player.SaveData.Contains("\"CODE_WELCOME\""), 10));
                Assert.True(Bbh.CurrentPlayer.HaveUsedCode("CODE_WELCOME"));
                Assert.NotNull(Bbh.CharacterPopupFsm);
                Assert.True(boot.RunUntil(() => Bbh.RedeemCodeFsm == null, 10));
            }
            finally
            {
                GameTestCore.ClearGui();
                GameServices.Stop(boot);
            }
        }

        [Fact]
        public void UnknownUsedAndUnreadableCodesPayNothing()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.Later, settings: new Dictionary<string, object> { { "GameTunables/CODE_LOTS", "Cash_lots" } });
            try
            {
                StandInGui();
                GameServerData.User player = GameServices.Player(boot);
                int cash = player.Currency["cash"];
                Bbh.CurrentPlayer.CodesUsed.Add("CODE_WELCOME", -1);

                Assert.Equal("[FF5555]INVALID CODE", Redeem(boot, "NOPE"));
                Clear(boot, 4);
                Assert.Equal("[FF5555]ALREADY REDEEMED", Redeem(boot, "WELCOME"));
                Clear(boot, 7);
                Assert.Equal("[FF5555]NOTHING TO REDEEM", Redeem(boot, "LOTS"));

                GameServices.WaitEngineSeconds(boot, 2);
                Assert.Equal(cash, player.Currency["cash"]);
                Assert.False(Bbh.CurrentPlayer.HaveUsedCode("CODE_NOPE"));
                Assert.False(Bbh.CurrentPlayer.HaveUsedCode("CODE_LOTS"));
            }
            finally
            {
                GameTestCore.ClearGui();
                GameServices.Stop(boot);
            }
        }

        #region The screen's keys
        /// <summary>Opens the screen if it is closed, types the code on its keys, presses REDEEM and gives the result label.</summary>
        private static string Redeem(GameBoot boot, string code)
        {
            if (Bbh.RedeemCodeFsm == null)
            {
                BbhRedeemCodeFsm.Create();
                GameServices.WaitEngineSeconds(boot, 1);
            }
            foreach (char key in code)
            {
                Click(boot, Key(key.ToString()));
            }
            Click(boot, Assets.FindGameObjectByUID(0x563B8DF6));
            return Assets.FindGameObjectByUID(0x563B8DF5).GetComponent<UILabel>().text;
        }

        /// <summary>Presses DELETE count times.</summary>
        private static void Clear(GameBoot boot, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Click(boot, Assets.FindGameObjectByUID(0x563BA55C));
            }
        }

        private static GameObject Key(string text)
        {
            GameObject screen = Assets.FindGameObjectByUID(0x563B8DEA);
            return screen.GetComponentsInChildren<UILabel>(true).First(l => l.gameObject.name == "Label" && l.text == text).transform.parent.gameObject;
        }

        private static void Click(GameBoot boot, GameObject button)
        {
            button.GetComponent<UIEventListener>().OnClick();
            GameServices.WaitEngineSeconds(boot, 0.1f);
        }
        #endregion

        #region Stand-ins for the authored GUI
        private static ILgAssetManager Assets
        {
            get { return LgCoreLoader.GetCore().GetManager<ILgAssetManager>(); }
        }

        /// <summary>
        /// The screen root, transaction bar, screen blocker and animation bank the main fsm's
        /// GUI set-up would have made, and the RedeemCode prefab's widgets.
        /// </summary>
        private static void StandInGui()
        {
            GameTestCore.ScreenRoot("Fade_In", "Fade_Out", "Slide_Bottom_In", "Slide_Bottom_Out");
            Bbh.TransactionBar = new GameObject("TransactionLoadingBar");
            GameTestCore.Widget(Bbh.TransactionBar, "Shine", 0, typeof(LabelShine)).GetComponent<LabelShine>().enabled = false;

            GameObject blocker = GameTestCore.Placeholder("ScreenBlocker", 1430840577, typeof(AnimatedAlpha));
            GameTestCore.Widget(blocker, "Fade", 1430841259);
            GameTestCore.Widget(blocker, "Label", 1441897456, typeof(UILabel));
            BbhScreenBlockerFsm.Create();

            GameObject redeem = GameTestCore.Placeholder("RedeemCode", 0x563B8DEA);
            GameObject root = GameTestCore.Widget(redeem, "Root", 0x563B8DEB);
            GameTestCore.Widget(redeem, "Fade", 0x563B8DEC, typeof(AnimatedAlpha));
            foreach (int uid in new[] { 0x563B8DF7, 0x563B8DF6, 0x563BA55C })
            {
                GameTestCore.Widget(GameTestCore.Widget(root, "Button", uid), "Flash", 0);
            }
            GameTestCore.Widget(root, "Result", 0x563B8DF5, typeof(UILabel));
            GameTestCore.Widget(root, "Input", 0x563B8DFA, typeof(UILabel));
            GameObject key = GameTestCore.Widget(root, "Key", 0x563BA55B);
            GameTestCore.Widget(key, "Label", 0, typeof(UILabel));
            GameTestCore.Widget(key, "Flash", 0);
        }

        #endregion
    }
}
