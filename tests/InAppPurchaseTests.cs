using System.Text.Json.Nodes;
using BbhGame;
using GameServer;
using LocalFacebook;
using Prime31;
using Xunit;
using static BbhGame.BbhFsmMessages;

namespace Tests
{
    /// <summary>
    /// The in-app purchase manager (BbhPurchaseManager) as the login starts it: Google billing on
    /// Android, Facebook pay on the web, the server's receipt check and the server confirmation of
    /// a paid product. No store here takes money: only a test's own call makes one answer paid.
    /// </summary>
    [Collection("Engine")]
    public class InAppPurchaseTests
    {
        private const string NotSupported = "Purchases are currently not supported. Please restart application and try again.";

        private static Purchase.PurchaseComplete Buy(GameBoot boot, MessageListenerFsm messages, string productId, double maxSeconds = 10)
        {
            int before = messages.All<Purchase.PurchaseComplete>().Count;
            Bbh.Purchase.MakePurchase(productId);
            boot.RunUntil(() => messages.All<Purchase.PurchaseComplete>().Count > before, maxSeconds);
            return messages.All<Purchase.PurchaseComplete>().Count > before ? messages.Last<Purchase.PurchaseComplete>() : null;
        }

        [Fact]
        public void PurchaseOnADeviceWithoutBillingFailsAsNotSupported()
        {
            GoogleIAB.ResetStandIn();
            GameBoot boot = GameBoot.StartAndLogin();
            try
            {
                // The login went on only once the purchase manager had started.
                Assert.True(boot.Watcher.Messages.IndexOf(boot.Watcher.Last<Purchase.InitComplete>())
                    < boot.Watcher.Messages.IndexOf(boot.Watcher.Last<MainFsmLoginHelper.BbhLoginHelperMessages.LoginFinished>()));
                Assert.False(GoogleIAB.isInitialized);

                MessageListenerFsm messages = new MessageListenerFsm();
                Purchase.PurchaseComplete result = Buy(boot, messages, "StoreItem_0005");

                Assert.False(result.Success);
                Assert.Equal(NotSupported, result.ErrorMessage);
                Assert.Null(GoogleIAB.lastPurchaseSku);
                Assert.Equal(0, Bbh.Server.Jugs);
                Assert.Equal(0, boot.ServerUser.Currency["jugs"]);
            }
            finally
            {
                boot.Stop();
            }
        }

        [Fact]
        public void GoogleBillingSendsOldAndPaidPurchasesToTheServersReceiptCheckAndCreditsNothing()
        {
            GoogleIAB.ResetStandIn();
            GoogleIAB.SetBillingSupported(true);
            GoogleIAB.AddOwnedPurchase(new GooglePurchase { productId = "storeitem_0001", signature = "c2ln", originalJson = "{\"productId\":\"storeitem_0001\",\"purchaseToken\":\"t1\"}" });
            GameBoot boot = GameBoot.Start();
            try
            {
                Assert.True(boot.RunUntil(() => boot.Watcher != null, 10));
                MessageListenerFsm messages = new MessageListenerFsm();
                Assert.True(boot.RunUntil(() => boot.bLoginFinished, 30), boot.Tail(30));

                // The purchase left over from an earlier run went to the server, which refuses
                // every receipt here, and was used up in the store; nothing was credited.
                Assert.Equal(Bbh.GameTunables.GetValue("BbhAndroidPublicKey", "YOUR_GOOGLE_PLAY_LICENSE_KEY"), GoogleIAB.publicKey);
                Assert.False(GoogleIAB.autoVerifySignatures);
                Assert.True(boot.RunUntil(() => messages.Last<Server.PlayPurchaseVerified>() != null, 10));
                Assert.Equal("Receipt could not be verified", messages.Last<Server.PlayPurchaseVerified>().ErrorMessage);
                Assert.True(boot.Logged("consuming for purchase: storeitem_0001"));
                Assert.False(boot.Logged("Unable to consume purchase"));

                // A new purchase asks the store for the product in lower case, for this user; the
                // store does not sell it and says why.
                Purchase.PurchaseComplete result = Buy(boot, messages, "StoreItem_0005");
                Assert.Equal("storeitem_0005", GoogleIAB.lastPurchaseSku);
                Assert.Equal(Bbh.Server.UserId, (string)JsonNode.Parse(GoogleIAB.lastDeveloperPayload)["uid"]);
                Assert.False(result.Success);
                Assert.Equal("Purchase of storeitem_0005 was not completed.", result.ErrorMessage);

                // Paid in the store (this test's answer): its receipt goes to the server, which
                // refuses it, the product is used up, and with no transaction on the server for it
                // the purchase fails and nothing is credited.
                GoogleIAB.bAnswerPaid = true;
                int checks = messages.All<Server.PlayPurchaseVerified>().Count;
                Purchase.PurchaseComplete paid = Buy(boot, messages, "StoreItem_0005", 40);
                Assert.Equal(checks + 1, messages.All<Server.PlayPurchaseVerified>().Count);
                Assert.Equal("Receipt could not be verified", messages.Last<Server.PlayPurchaseVerified>().ErrorMessage);
                Assert.True(boot.Logged("successful consume"));
                Assert.False(paid.Success);
                Assert.Equal("Unable to communicate with server.", paid.ErrorMessage);
                Assert.Equal(0, Bbh.Server.Jugs);
                Assert.Equal(0, boot.ServerUser.Currency["jugs"]);
                Assert.Equal(0, boot.ServerUser.Currency["cash"]);
            }
            finally
            {
                GoogleIAB.ResetStandIn();
                boot.Stop();
            }
        }

        [Fact]
        public void FacebookPayIsCreditedOnlyWhenTheServerHoldsTheProductsTransaction()
        {
            GameBoot boot = GameBoot.Start(FacebookAnswer.LoggedIn);
            GamePage page = GamePage.Open();
            try
            {
                Assert.True(boot.RunUntil(page.Until(() => boot.bLoginFinished), 30), boot.Tail(30));
                MessageListenerFsm messages = new MessageListenerFsm();
                GameServerData.User user = boot.ServerUser;

                // The pay dialog is closed without paying.
                Purchase.PurchaseComplete cancelled = Buy(boot, messages, "StoreItem_0005");
                Assert.False(cancelled.Success);
                Assert.Equal("Purchase was cancelled.", cancelled.ErrorMessage);

                // Paid, but the server holds a transaction of another product only: after its
                // tries the purchase is reported as failed and nothing is credited.
                FacebookSdk.bAnswerPaid = true;
                JsonObject other = new JsonObject { ["_id"] = "t-pay-0", ["currency"] = "jugs", ["value"] = 50, ["seen"] = false, ["data"] = new JsonObject { ["productId"] = "StoreItem_0006" } };
                user.Transactions.Add(other);
                Purchase.PurchaseComplete unconfirmed = Buy(boot, messages, "StoreItem_0005", 40);
                Assert.False(unconfirmed.Success);
                Assert.Equal("Unable to communicate with server.", unconfirmed.ErrorMessage);
                Assert.False((bool)other["seen"]);
                Assert.Equal(0, Bbh.Server.Jugs);

                // The server's payment callback credited the product: the purchase finds its
                // transaction, marks it seen and takes the new balance from the server.
                JsonObject credit = new JsonObject { ["_id"] = "t-pay-1", ["currency"] = "jugs", ["value"] = 20, ["seen"] = false, ["data"] = new JsonObject { ["productId"] = "StoreItem_0005" } };
                user.Currency["jugs"] = 20;
                user.Transactions.Add(credit);
                Purchase.PurchaseComplete paid = Buy(boot, messages, "StoreItem_0005", 40);
                Assert.True(paid.Success, paid.ErrorMessage);
                Assert.True((bool)credit["seen"]);
                Assert.Equal(20, Bbh.Server.Jugs);
            }
            finally
            {
                FacebookSdk.bAnswerPaid = false;
                page.Close();
                boot.Stop();
            }
        }
    }
}
