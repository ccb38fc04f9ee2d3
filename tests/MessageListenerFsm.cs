/*
 * An fsm whose one state registers the same Keep handler for a fixed list of engine and game
 * message types. Each message received is appended to Messages in arrival order, and its Time.time
 * is stored in Times. Tests read the record back with All or Last, or with WaitFor, which pumps
 * frames through TestCore.RunUntil until a message of the type arrives. Message types that are not
 * on the list are ignored.
 */
using System.Collections.Generic;
using BbhGame;
using BelviMex;
using BelviMex.BundleManager;
using static BelviMex.LgFsmMessages;

namespace Tests
{
    /// <summary>
    /// An fsm that keeps every service message it gets (broadcast or sent to it), in order, for
    /// the asset, bundle, audio, animation and web player tests, and the game's purchase results,
    /// receipt checks, saves and closed screens.
    /// </summary>
    public class MessageListenerFsm : LgFsm
    {
        /// <summary>
        /// Append-only and in the order the handlers ran. Nothing here clears it.
        /// </summary>
        public List<LgFsmMessage> Messages = new List<LgFsmMessage>();

        /// <summary>The play time (Time.time) each message came at.</summary>
        public Dictionary<LgFsmMessage, float> Times = new Dictionary<LgFsmMessage, float>();

        /// <summary>
        /// ListenState is the starting state, and its handlers are registered when it is entered,
        /// not in this constructor.
        /// </summary>
        public MessageListenerFsm() : base(new ListenState()) { }

        /// <summary>
        /// The "is" test also matches subclasses of T. A new list is returned in arrival order, and
        /// it is empty when nothing matches.
        /// </summary>
        public List<T> All<T>() where T : LgFsmMessage
        {
            List<T> found = new List<T>();
            foreach (LgFsmMessage m in Messages)
            {
                if (m is T)
                {
                    found.Add((T)m);
                }
            }
            return found;
        }

        public T Last<T>() where T : LgFsmMessage
        {
            List<T> found = All<T>();
            // Null when no message of the type has come yet.
            return found.Count > 0 ? found[found.Count - 1] : null;
        }

        /// <summary>
        /// Runs frames until a message of the type has come, and returns the last one (or null).
        /// </summary>
        public T WaitFor<T>(int maxFrames = 300) where T : LgFsmMessage
        {
            // The result of RunUntil is ignored, so when maxFrames run out without a match the
            // caller gets null from Last.
            TestCore.RunUntil(() => Last<T>() != null, maxFrames);
            return Last<T>();
        }

        private class ListenState : LgFsmState<MessageListenerFsm>
        {
            protected override void EnterState()
            {
                // Only these exact message types reach Keep; each registration passes the same
                // generic method, closed over that type.
                AddMessageHandler<AssetManagerMessages.StreamingFileLoaded>(Keep);
                AddMessageHandler<AssetManagerMessages.AssetsRefreshed>(Keep);
                AddMessageHandler<AssetManagerMessages.BundleLoaded>(Keep);
                AddMessageHandler<AssetManagerMessages.DownloadProgress>(Keep);
                AddMessageHandler<BundleManagerMessages.BundleLoaded>(Keep);
                AddMessageHandler<ApplicationMessages.PreloadComplete>(Keep);
                AddMessageHandler<AudioManagerMessenger.FinishedLoadingBundle>(Keep);
                AddMessageHandler<AnimationManagerMessages.AnimationComplete>(Keep);
                AddMessageHandler<WebplayerManagerMessages.RequestComplete>(Keep);
                AddMessageHandler<WebplayerManagerMessages.JsMessage>(Keep);
                AddMessageHandler<SimpleLoaderFsm.CompleteMessage>(Keep);
                AddMessageHandler<BbhFsmMessages.Purchase.PurchaseComplete>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.PlayPurchaseVerified>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.SaveComplete>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.PfUserUpdated>(Keep);
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(Keep);
                AddMessageHandler<BbhFsmMessages.Leaderboards.LeaderboardRetrieved>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.TransactionResponse>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.MarkTransactionResponse>(Keep);
                AddMessageHandler<BbhFsmMessages.Application.FatalError>(Keep);
                AddMessageHandler<BbhFsmMessages.PlayerProgress.AreaUnlocked>(Keep);
                AddMessageHandler<BbhFsmMessages.PlayerProgress.ForceCurrentHunt>(Keep);
                AddMessageHandler<BbhFsmMessages.QuestProgress.QuestComplete>(Keep);
                AddMessageHandler<BbhFsmMessages.Area.MonsterSpawned>(Keep);
                AddMessageHandler<BbhFsmMessages.Area.PappyReady>(Keep);
                AddMessageHandler<BbhFsmMessages.Area.DuckHuntReady>(Keep);
                AddMessageHandler<BbhFsmMessages.Area.TireFireReady>(Keep);
                AddMessageHandler<BbhFsmMessages.Area.NightOfTheGnomesReady>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.LoadComplete>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.ArchiveLoadResponse>(Keep);
            }

            /// <summary>
            /// One generic method serves every registered type, so every kept message goes down the
            /// same path.
            /// </summary>
            private void Keep<T>(T message) where T : LgFsmMessage
            {
                parentFsm.Messages.Add(message);
                // Times is keyed by the message instance, so if the same object arrives twice its
                // time is overwritten, while Messages holds it twice.
                parentFsm.Times[message] = UnityEngine.Time.time;
            }
        }
    }
}
