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
    }
}
