using System.Collections.Generic;
using BbhGame;
using BelviMex;
using static BelviMex.LgFsmMessages;

namespace Tests
{
    /// <summary>
    /// Keeps, in order, the broadcast messages the purchase and cheats tests look for: purchase
    /// results, receipt checks, saves and closed screens.
    /// </summary>
    public class JobMessagesFsm : LgFsm
    {
        public List<LgFsmMessage> Messages = new List<LgFsmMessage>();

        public JobMessagesFsm() : base(new ListenState()) { }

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
            return found.Count > 0 ? found[found.Count - 1] : null;
        }

        private class ListenState : LgFsmState<JobMessagesFsm>
        {
            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Purchase.PurchaseComplete>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.PlayPurchaseVerified>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.SaveComplete>(Keep);
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(Keep);
            }

            private void Keep<T>(T message) where T : LgFsmMessage
            {
                parentFsm.Messages.Add(message);
            }
        }
    }
}
