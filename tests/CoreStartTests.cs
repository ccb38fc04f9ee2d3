using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A small main fsm: one state that notes its entry and exit and the ids of the generic
    /// messages it gets.
    /// </summary>
    public class TestMainFsm : LgFsm
    {
        public static TestMainFsm Instance;

        public bool bEnteredFirstState;
        public bool bExitedFirstState;
        public List<int> ReceivedIds = new List<int>();

        public TestMainFsm() : base(new FirstState())
        {
            Instance = this;
        }

        private class FirstState : LgFsmState<TestMainFsm>
        {
            protected override void EnterState()
            {
                parentFsm.bEnteredFirstState = true;
                AddMessageHandler<LgFsmMessages.LgFsmMessage.GenericMessage>(GenericHandler);
            }

            protected override void ExitState()
            {
                parentFsm.bExitedFirstState = true;
            }

            private void GenericHandler(LgFsmMessages.LgFsmMessage.GenericMessage message)
            {
                parentFsm.ReceivedIds.Add(message.Id);
            }
        }
    }

    /// <summary>
    /// An fsm whose one state relays each generic message as an instant PreloadComplete
    /// broadcast, counts its frame updates and enters itself again at the second.
    /// </summary>
    public class RelayFsm : LgFsm
    {
        public int FrameUpdates;

        public RelayFsm() : base(new RelayState()) { }

        private class RelayState : LgFsmState<RelayFsm>
        {
            protected override void EnterState()
            {
                AddMessageHandler<LgFsmMessages.LgFsmMessage.GenericMessage>(Relay);
            }

            protected override void FrameUpdate()
            {
                if (++parentFsm.FrameUpdates == 2)
                {
                    SwapState(this);
                }
            }

            private void Relay(LgFsmMessages.LgFsmMessage.GenericMessage message)
            {
                BroadcastMessage(LgFsmMessages.ApplicationMessages.PreloadComplete.Create(), true);
            }
        }
    }

    [Collection("Engine")]
    public class CoreStartTests
    {
        [Fact]
        public void CoreRunsMainFsmDeliversMessagesAndTearsDown()
        {
            StandInEngine.Reset();
            TestMainFsm.Instance = null;
            GameObject loaderGo = new GameObject("CoreLoader");

            // As the loader behaviour does in OnEnable; the core starts in the next frame's Start.
            LgCoreLoader.CreateCore(loaderGo, typeof(TestMainFsm));
            Assert.True(StandInEngine.RunUntil(() => TestMainFsm.Instance != null && TestMainFsm.Instance.bEnteredFirstState, 10));
            TestMainFsm fsm = TestMainFsm.Instance;
            Assert.True(LgCoreLoader.IsRunning());

            // A message sent to the fsm is queued and handed to its state after the late update.
            ILgFsmManager fsmManager = LgCoreLoader.GetCore().GetManager<ILgFsmManager>();
            fsmManager.SendMessage(LgFsmMessages.LgFsmMessage.GenericMessage.Create(42), fsm.InstanceId);
            Assert.Empty(fsm.ReceivedIds);
            StandInEngine.Frame();
            Assert.Equal(new[] { 42 }, fsm.ReceivedIds);

            LgCoreLoader.DestroyCore();
            StandInEngine.Frame();

            Assert.False(LgCoreLoader.IsRunning());
            Assert.Null(LgCoreLoader.GetCoreGameObject());
            Assert.True(fsm.bExitedFirstState);
            Assert.True(fsm.WasDestroyed());
            Assert.True(loaderGo.GetComponent<MonoBehaviour>() == null);
            StandInEngine.Reset();
        }

        [Fact]
        public void AnInstantBroadcastFromAHandlerLeavesTheOuterDeliveryWhole()
        {
            TestCore.Start();
            try
            {
                // The relay's instant broadcast comes amid the delivery to the fsms registered after it.
                new RelayFsm();
                TestMainFsm later = new TestMainFsm();
                MessageListenerFsm listener = new MessageListenerFsm();
                StandInEngine.Frame();
                LgCoreLoader.GetCore().GetManager<ILgFsmManager>().BroadcastMessage(LgFsmMessages.LgFsmMessage.GenericMessage.Create(7), false);
                StandInEngine.Frame();
                Assert.Equal(new[] { 7 }, later.ReceivedIds);
                Assert.NotNull(listener.Last<LgFsmMessages.ApplicationMessages.PreloadComplete>());
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void AStateThatEntersItselfAgainKeepsItsFrameUpdates()
        {
            TestCore.Start();
            try
            {
                RelayFsm relay = new RelayFsm();
                StandInEngine.RunFrames(10);
                Assert.True(relay.FrameUpdates > 4, "frame updates: " + relay.FrameUpdates);
            }
            finally
            {
                TestCore.Stop();
            }
        }
    }
}
