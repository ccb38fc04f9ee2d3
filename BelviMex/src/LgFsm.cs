// Symbol defined by Sharp Develop
#if (PLATFORM_X86 && UNITY_EDITOR)
#define BELVIMEX_DEBUG_ASSERT
#endif

using System;
using BelviMex.CoreClasses;

namespace BelviMex
{
    public class LgFsm : LgObject
    {
        private float _nextUpdate;
        private bool _bExitState;
        internal LgFsmStateBase _CurrentState;
        private LgFsmStateBase _NextState;
        private float _deltaTimeSinceLastState;
        internal bool _IsDebugEnabled;

        public LgFsm(LgFsmStateBase initialState) : this()
        {
            if (initialState != null)
            {
                SwapState(initialState);
            }
        }

        public LgFsm()
        {
            FsmManagerImplementation._ActiveList.Add(this);
            this._IsDebugEnabled = FsmManagerImplementation.IsFsmBeingDebugged(this);
        }

        public override void Destroy()
        {
            DebugAssert(!WasDestroyed(), "Don't call destroy on an fsm that was already desroyed: " + GetName(), 2);
            if (this._CurrentState != null)
            {
                try
                {
                    LgFsmStateBase exitingState = this._CurrentState;
                    this._CurrentState = null;
                    exitingState._DoExitState();
                }
                catch (Exception e)
                {
                    if (Core.IsRunning())
                    {
                        LogException(e, string.Empty);
                    }
                }
            }
            this._NextState = null;
            this._CurrentState = null;
            FsmManagerImplementation._ClearAllUpdates(this);
            FsmManagerImplementation._ActiveList.Remove(this);
            base.Destroy();
        }

        public void DestroySafe()
        {
            if (!WasDestroyed())
            {
                try
                {
                    Destroy();
                }
                catch (Exception e)
                {
                    LogError("Exeption thrown trying to destroy fsm: " + e.Message);
                }
            }
        }

        protected virtual void SwapState(LgFsmStateBase nextState)
        {
            this._bExitState = true;
            this._NextState = nextState;
            if (nextState != null)
            {
                nextState._SetParent(this);
            }
            FsmManagerImplementation._ClearAllUpdates(this);
        }

        protected void SwapState<T>() where T : LgFsmStateBase, new()
        {
            SwapState(new T());
        }

        public bool IsExitingState()
        {
            return this._bExitState;
        }

        public bool IsCurrentState(Type state)
        {
            bool bIsCurrent = false;
            if (this._CurrentState != null)
            {
                Type currentType = this._CurrentState.GetType();
                if (state == currentType || currentType.IsSubclassOf(state))
                {
                    bIsCurrent = true;
                }
            }
            return bIsCurrent;
        }

        public bool IsCurrentState<T>() where T : LgFsmStateBase
        {
            return IsCurrentState(typeof(T));
        }

        public bool IsCurrentStateInstance(LgFsmStateBase stateInstance)
        {
            return (object)stateInstance == (object)this._CurrentState;
        }

        public bool IsNullState()
        {
            return this._CurrentState == null && this._NextState == null;
        }

        protected bool BroadcastMessage(LgFsmMessages.LgFsmMessage message, bool bInstantDelivery = false)
        {
            if (message.SendersInstanceId == 0)
            {
                message.SendersInstanceId = InstanceId;
            }
            message.ReceiversInstanceIds.Clear();
            if (bInstantDelivery)
            {
                FsmManagerImplementation._DeliverMessageToFsms(message);
            }
            else
            {
                FsmManagerImplementation._AddToNewMessageQueue(message);
            }
            return FsmManagerImplementation._IsAnyoneListening(message);
        }

        public bool SendMessage(LgFsmMessages.LgFsmMessage message, int recieverInstanceId, bool bInstantDelivery = false)
        {
            if (message.SendersInstanceId == 0)
            {
                message.SendersInstanceId = InstanceId;
            }
            message.AddReceiver(recieverInstanceId);
            if (bInstantDelivery)
            {
                FsmManagerImplementation._DeliverMessageToFsms(message);
            }
            else
            {
                FsmManagerImplementation._AddToNewMessageQueue(message);
            }
            return FsmManagerImplementation._IsAnyoneListening(message);
        }

        protected T GetCurrentState<T>() where T : LgFsmStateBase
        {
            return this._CurrentState as T;
        }

        internal void _SwapState(LgFsmStateBase state)
        {
            SwapState(state);
        }

        internal void _DoHighFrequencyUpdate()
        {
            if (this._CurrentState != null && !this._bExitState)
            {
                this._CurrentState._DoHighFrequencyUpdateHandler();
            }
        }

        internal void _DoUnityGuiUpdate()
        {
            if (this._CurrentState != null && !this._bExitState)
            {
                this._CurrentState._DoUnityGuiHandler();
            }
        }

        internal void _DoFrameUpdate()
        {
            if (this._CurrentState != null && !this._bExitState)
            {
                this._CurrentState._DoFrameUpdateHandler();
            }
        }

        internal bool _BroadcastMessage(LgFsmMessages.LgFsmMessage message, bool bInstantDelivery = false)
        {
            return BroadcastMessage(message, bInstantDelivery);
        }

        internal void _DoLateUpdate()
        {
            if (this._bExitState)
            {
                if (this._CurrentState != null)
                {
                    LgFsmStateBase exitingState = this._CurrentState;
                    this._CurrentState = null;
                    exitingState._DoExitState();
                    exitingState.Destroy();
                }
                this._bExitState = false;
                this._CurrentState = null;
            }
            if (this._NextState != null)
            {
                this._CurrentState = this._NextState;
                this._NextState = null;
                if (this._CurrentState != null)
                {
                    this._deltaTimeSinceLastState = 0f;
                    this._CurrentState._DoEnterState();
                }
            }
        }
    }

    // Some helpful states to use in your FSMs
    public class LgFsmHelperStates
    {
        public class DelaySwapState : LgFsmStateBase
        {
            private LgFsmStateBase _NextState;
            private float _Delay;

            public DelaySwapState(LgFsmStateBase nextState, float delay = 0f)
            {
                DebugAssert(nextState != null, "Null state passed to DelaySwapState", 2);
                this._Delay = delay;
                this._NextState = nextState;
            }
            protected override void EnterState()
            {
                base.EnterState();
                DelayFrameUpdate(_Delay);
                this.SetFrameUpdateHandler(NextStateHandler);
            }
            void NextStateHandler()
            {
                SwapState(_NextState);
            }
        }

        public class LoadStreamingAssetFileState<T> : LgFsmState<T> where T : LgFsm
        {
            StreamingFileResultState<T> _NextState;
            bool _bFailSilent;
            string fileWithPath;

            public LoadStreamingAssetFileState(StreamingFileResultState<T> nextState, string filename, bool bFailSilent = false)
            {
                this._NextState = nextState;
                DebugAssert(this._NextState != null, "Must provide a state for handling the result", 2);

                this.fileWithPath = filename;
                this._bFailSilent = bFailSilent;

                BelviMex.CoroutineManager.LgCoroutine coroutine = new BelviMex.CoroutineManager.LgCoroutine(loadingFile(), Completed,
                                                                                              Cancelled);
            }

            System.Collections.IEnumerator loadingFile()
            {
                UnityEngine.WWW loader = new UnityEngine.WWW(fileWithPath);

                yield return loader;

                if (string.IsNullOrEmpty(loader.error) && !string.IsNullOrEmpty(loader.text))
                {
                    // Success
                    this._NextState.fileContents = loader.text;
                    this._NextState.error = null;
                    this._NextState.bSuccess = true;
                }
                else
                {
                    // Fail
                    this._NextState.fileContents = null;
                    this._NextState.error = loader.error;
                    this._NextState.bSuccess = false;
                }
            }

            void Completed(BelviMex.CoroutineManager.LgCoroutine rt)
            {
                if (!_bFailSilent)
                {
                    DebugAssert(_NextState.bSuccess, "Unable to load streaming assets file from path: " + fileWithPath, 2);
                }
                if (string.IsNullOrEmpty(this._NextState.fileContents))
                {
                    this._NextState.fileContents = string.Empty;
                }
                SwapState(_NextState);
            }

            void Cancelled(BelviMex.CoroutineManager.LgCoroutine rt)
            {
                DebugAssert(false, "We may need to implement a resume if you paused the game and this triggers...", 2);
            }
        }

        // State to be passed into the LoadStreamingAssetFileState 
        public class StreamingFileResultState<T> : LgFsmState<T> where T : LgFsm
        {
            public bool bSuccess;
            public string fileContents;
            public string error;
        }

        // Simple state that draw a default menu
        public abstract class SimpleMenuState<T> : LgFsmState<T> where T : LgFsm
        {
            private System.Collections.Generic.Dictionary<string, Action<string>> _ButtonDictionary;
            private string _CurrentMenuName;
            private bool _bDrawButtons;

             private UnityEngine.Vector2 _ScrollPosition = UnityEngine.Vector2.zero;

            public SimpleMenuState()
            {
                _bDrawButtons = true;
                this._CurrentMenuName = "Default Menu Name";
                this._ButtonDictionary = new System.Collections.Generic.Dictionary<string, Action<string>>();
            }

            protected override void UnityGuiUpdate()
            {
                // OnGUI example
                UnityEngine.GUI.Label(new UnityEngine.Rect(0,0,100,100), _CurrentMenuName);
                if (_bDrawButtons)
                {
					_ScrollPosition = UnityEngine.GUI.BeginScrollView(
						new UnityEngine.Rect(0, 30, UnityEngine.Screen.width / 2, UnityEngine.Screen.height), _ScrollPosition,
						new UnityEngine.Rect(0, 0, 220, 200));
					
					UnityEngine.Rect buttonRect = new UnityEngine.Rect(0, 0, UnityEngine.Screen.width/2, 45);
					
                    if (_ButtonDictionary != null && _ButtonDictionary.Count > 0)
                    {
                        string[] keys = new string[_ButtonDictionary.Count];
                        _ButtonDictionary.Keys.CopyTo(keys, 0);

                        for (int keyIter = 0; keyIter < keys.Length; ++keyIter)
                        {
                            if (UnityEngine.GUI.Button(buttonRect, keys[keyIter]) && _ButtonDictionary[keys[keyIter]] != null)
                            {
                                _ButtonDictionary[keys[keyIter]](keys[keyIter]);
                            }
                            buttonRect.y += buttonRect.height + 5;
                        }
                    }
					UnityEngine.GUI.EndScrollView();
                }
                LgDebugConsoleUI.DrawConsole();
                // OnGUI example
            }
            protected void SetMenuName(string menuTitle)
            {
                this._CurrentMenuName = menuTitle;
            }
            protected void RegisterButton(string buttonName, Action<string> callback)
            {
                this._ButtonDictionary.Add(buttonName, callback);
            }
            protected void DeregisterButton(string buttonName)
            {
                this._ButtonDictionary.Remove(buttonName);
            }
            protected void DrawButtons(bool bDraw)
            {
                this._bDrawButtons = bDraw;
            }
        }
    }


}
