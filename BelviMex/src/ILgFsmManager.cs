/*
 * Declares, as abstract members only, what an FSM manager provides: logging, snapshotting and
 * counting active FSMs, creating one from a type, handling an FSM's exception, and broadcasting or
 * sending messages.
 */
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.CoroutineManager;

namespace BelviMex
{
    public abstract class ILgFsmManager : LgCoreManagerObj
    {
        public abstract void LogActiveFsms();

        public abstract void TakeFsmSnapshot();

        public abstract void CompareFsmSnapshot();

        public abstract int GetActiveFsmCount();

        public abstract LgFsm CreateFsmByType(System.Type fsmType);

        public abstract void HandleFsmException(LgFsm thisFsm, System.Exception e, bool bFatal);

        public abstract bool IsFsmBeingDebugged(LgFsm fsm);

        /// <summary>
        /// For both message calls, bInstantDelivery defaults to false, so callers that leave it out
        /// take the non-instant path.
        /// </summary>
        public abstract bool BroadcastMessage(LgFsmMessages.LgFsmMessage message, bool bInstantDelivery = false);
        public abstract bool SendMessage(LgFsmMessages.LgFsmMessage message, int recieverInstanceId, bool bInstantDelivery = false);
        public abstract void SetMessageQueueExpectedSize(int size);
    }
}
