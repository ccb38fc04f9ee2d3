/*
 * Runs the logged-in node server manager's currency calls against the in-process game server and
 * checks both sides: the client's balances and response messages, and the server user's stored
 * currencies and transactions. Each test logs in through GameServices.Login, takes the server-side
 * user record, and passes a MessageListenerFsm's InstanceId as the reply target of every call.
 * boot.RunUntil runs frames until the expected message arrives or the frame limit is hit. The
 * server-side record is edited directly to stand for changes made while the player was away, and
 * GameServices.Stop runs in finally even when an assert fails.
 */
using System.Linq;
using System.Text.Json.Nodes;
using BbhGame;
using BelviMex.CoreClasses;
using GameServer;
using Xunit;
using static BbhGame.BbhFsmMessages.Server;
using Reason = BbhGame.IBbhNodeServerManager.CurrencyGainReason;

namespace Tests
{
    /// <summary>
    /// The currencies through the node server manager the login set up (Bbh.Server): adds and
    /// spends of jugs and cash on /currency/*, the balance check (error 106), and the missed
    /// transactions read from /transactions/*/get and marked seen as the title and lodge screens
    /// do it.
    /// </summary>
    [Collection("Engine")]
    public class CurrencyTests
    {
        [Fact]
        public void AddsAndSpendsReachTheServerAndMissedCreditsAreReadThenMarkedSeen()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.Later);
            try
            {
                GameServerData.User player = GameServices.Player(boot);
                // Balances are read after login and the expectations are relative to them, so the
                // test holds for any starting amounts.
                int jugs = Bbh.Server.Jugs, cash = Bbh.Server.Cash;
                // The listener exists before the calls are made, so it collects every response
                // sent to its id.
                MessageListenerFsm inbox = new MessageListenerFsm();
                Bbh.Server.AddJugs(inbox.InstanceId, 30, Reason.HuntReward, "hunt", true);
                Bbh.Server.SpendJugs(inbox.InstanceId, 10, Reason.WeaponUpgrade, "barrel", true);
                Bbh.Server.AddCash(inbox.InstanceId, 200, Reason.QuestComplete, "quest", true);
                // The three responses arrive in send order: jugs +30, jugs −10, then the cash add
                // with no jug change, so jugs net 30 − 10 = 20 on both client and server.
                Assert.True(boot.RunUntil(() => inbox.All<CurrencyModifyResponse>().Count == 3, 10));
                Assert.Equal(new[] { 30, -10, 0 }, inbox.All<CurrencyModifyResponse>().Select(m => m.JugsChanged));
                Assert.Equal(200, inbox.All<CurrencyModifyResponse>()[2].CashChanged);
                Assert.Equal(jugs + 20, Bbh.Server.Jugs);
                Assert.Equal(jugs + 20, player.Currency["jugs"]);
                Assert.Equal(cash + 200, player.Currency["cash"]);

                // A credit the server gave while the player was away.
                player.Currency["jugs"] += 50;
                // The entry uses the server's stored shape, with the reason as the enum's int and
                // seen false, so that the Single(!Seen) lookup below finds exactly this entry.
                player.Transactions.Add(new JsonObject { ["_id"] = "cs1", ["currency"] = "jugs", ["note"] = "Sorry", ["reason"] = (int)Reason.CustomerServiceCredit, ["value"] = 50, ["seen"] = false, ["data"] = new JsonObject() });
                Bbh.Server.JugsGetTransactions(inbox.InstanceId, false, 50);
                Assert.True(boot.RunUntil(() => inbox.Last<TransactionResponse>() != null, 10));
                LgJsonArray<TransactionEntry> found = inbox.Last<TransactionResponse>().Transactions;
                // LgJsonArray is walked by index; Single fails if no unseen entry or more than one
                // comes back.
                TransactionEntry credit = Enumerable.Range(0, found.Count).Select(i => found[i]).Single(t => !t.Seen);
                Assert.Equal(Reason.CustomerServiceCredit, credit.ReasonType);
                Assert.Equal("Sorry", credit.Message);
                Assert.Equal(50, credit.Amount);

                // Write permission lets Add put the id into the array.
                LgJsonArray<string> toMark = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.Write);
                toMark.Add(credit.Id);
                Bbh.Server.MarkJugsTransactions(inbox.InstanceId, toMark);
                Assert.True(boot.RunUntil(() => inbox.Last<MarkTransactionResponse>() != null, 10));
                // The flag now true on the server-side record shows that the mark reached the
                // server.
                Assert.True((bool)player.Transactions.Single(t => (string)t["_id"] == "cs1")["seen"]);
                // The client never heard of the +50 credit; a sync brings it to jugs + 20 + 50 =
                // jugs + 70.
                Bbh.Server.SynchCurrencies();
                Assert.True(boot.RunUntil(() => Bbh.Server.Jugs == jugs + 70, 10));
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }

        [Fact]
        public void ABalanceMovedOnTheServerEndsTheSessionAtTheNextChange()
        {
            GameBoot boot = GameServices.Login(FacebookAnswer.Later);
            try
            {
                GameServerData.User player = GameServices.Player(boot);
                int jugs = Bbh.Server.Jugs;
                MessageListenerFsm inbox = new MessageListenerFsm();
                // The server balance moves by 50 without the client knowing, so the client's next
                // change is sent against a stale balance.
                player.Currency["jugs"] += 50;

                // The server refuses the add (106) again when it is sent a second time; the
                // currency fsm then gives up and raises the fatal error, and nothing is added.
                Bbh.Server.AddJugs(inbox.InstanceId, 5, Reason.HuntReward, "hunt", false);
                Assert.True(boot.RunUntil(() => inbox.Last<BbhFsmMessages.Application.FatalError>() != null, 15));
                Assert.Equal("Currency out of sync", inbox.Last<BbhFsmMessages.Application.FatalError>().ErrorMessage);
                Assert.Empty(inbox.All<CurrencyModifyResponse>());
                // The server keeps the +50 but not the refused 5, and the client, never synced,
                // keeps its old balance.
                Assert.Equal(jugs + 50, player.Currency["jugs"]);
                Assert.Equal(jugs, Bbh.Server.Jugs);
            }
            finally
            {
                GameServices.Stop(boot);
            }
        }
    }
}
