using System;
using System.Linq;
using System.Text.Json.Nodes;
using BbhGame;
using BelviMex;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Job A4, the save game: Bbh.Server.SaveGame() hands the account to the node server manager's
    /// background saver (SaveInBackgroundFsm: /user/save, one save at a time, requests made
    /// meanwhile merged into one later save, SaveComplete with the ticket saved) and LoadGame reads
    /// it back (/user/load, LoadComplete).
    /// </summary>
    [Collection("Engine")]
    public class SaveGameTests
    {
        private static bool Saved(MessageListenerFsm listener, int ticket)
        {
            return listener.All<BbhFsmMessages.Server.SaveComplete>().Any(m => m.Version >= ticket);
        }

        [Fact]
        public void SaveGameSendsTheAccountAndAnswersWithItsTicket()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                Bbh.CurrentPlayer.Metrics.OpenedStoreCount = 7;
                int ticket = Bbh.Server.SaveGame();
                Assert.True(boot.RunUntil(() => Saved(listener, ticket), 20));
                Assert.Equal(7, (int)LogicJobs.SavedPlayer(boot)["Metrics"]["OpenedStoreCount"]);
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void SavesAskedForDuringASaveAreMergedIntoOneLaterSave()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                // The saver is idle once a save and its interval are over.
                int earlier = Bbh.Server.SaveGame();
                Assert.True(boot.RunUntil(() => Saved(listener, earlier), 20));
                StandInEngine.RunFrames(60, 0.1f);

                Bbh.CurrentPlayer.Metrics.OpenedStoreCount = 1;
                int first = Bbh.Server.SaveGame();
                Bbh.CurrentPlayer.Metrics.OpenedStoreCount = 2;
                int second = Bbh.Server.SaveGame();
                Bbh.CurrentPlayer.Metrics.OpenedStoreCount = 3;
                int third = Bbh.Server.SaveGame();
                Assert.Equal(new[] { first + 1, first + 2 }, new[] { second, third });

                Assert.True(boot.RunUntil(() => Saved(listener, third), 30));
                // The first goes at once; the later tickets are saved together, once, with what the
                // account held then, when the interval (5 s) after the first is over.
                BbhFsmMessages.Server.SaveComplete[] saves = listener.All<BbhFsmMessages.Server.SaveComplete>().Where(m => m.Version >= first).ToArray();
                Assert.Equal(new[] { first, third }, saves.Select(m => m.Version));
                Assert.InRange(listener.Times[saves[1]] - listener.Times[saves[0]], 5f, 6f);
                Assert.Equal(3, (int)LogicJobs.SavedPlayer(boot)["Metrics"]["OpenedStoreCount"]);
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }

        [Fact]
        public void LoadAnswersTheSavedAccountAndAFailedSaveIsTriedAgainAfterItsInterval()
        {
            GameBoot boot = LogicJobs.Boot();
            try
            {
                MessageListenerFsm listener = new MessageListenerFsm();
                int saved = Bbh.Server.SaveGame();
                Assert.True(boot.RunUntil(() => Saved(listener, saved), 20));
                Bbh.Server.LoadGame(listener.InstanceId);
                Assert.True(boot.RunUntil(() => listener.All<BbhFsmMessages.Server.LoadComplete>().Count == 1, 20));
                BbhFsmMessages.Server.LoadComplete loaded = listener.All<BbhFsmMessages.Server.LoadComplete>()[0];
                Assert.True(loaded.Success);
                Assert.True(JsonNode.DeepEquals(JsonNode.Parse(boot.ServerUser.SaveData), JsonNode.Parse(loaded.Data.Serialize())));

                // The server drops the user: the save and the load fail (after the manager's one retry).
                GameServerData.User user = boot.ServerUser;
                boot.Server.Data.Users.Remove(user.Uid);
                Bbh.CurrentPlayer.Metrics.OpenedStoreCount = 9;
                int ticket = Bbh.Server.SaveGame();
                Bbh.Server.LoadGame(listener.InstanceId);
                Assert.True(boot.RunUntil(() => listener.All<BbhFsmMessages.Server.LoadComplete>().Count == 2, 20));
                Assert.False(listener.All<BbhFsmMessages.Server.LoadComplete>()[1].Success);
                Assert.False(Saved(listener, ticket));

                // Once the server answers again, the saver's next try stores the pending save.
                boot.Server.Data.Users[user.Uid] = user;
                Assert.True(boot.RunUntil(() => Saved(listener, ticket), 30));
                Assert.Equal(9, (int)LogicJobs.SavedPlayer(boot)["Metrics"]["OpenedStoreCount"]);
            }
            finally
            {
                LogicJobs.Stop(boot);
            }
        }
    }
}
