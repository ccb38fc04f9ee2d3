#define BELVIMEX_DEBUG_ASSERT

using System;
using System.Diagnostics;
using UnityEngine;

using BelviMex.AnimationManager;
using BelviMex.AssetManager;
using BelviMex.BundleManager;
using BelviMex.CoroutineManager;
using BelviMex.DataSourceManager;
using BelviMex.HttpManager;
using BelviMex.MetricsManager;
using BelviMex.NodeServerManager;
using BelviMex.WebplayerManager;

using Debug = UnityEngine.Debug;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Root of every framework and game class: logging, asserts, platform tests, scene helpers
    /// and the shortcuts to the core and its managers.
    ///
    /// The manager shortcuts (Core, AssetManager, ...) are instance properties that ask the
    /// running core for the manager (ILgCore.GetManager, which asserts when it is not loaded).
    /// The internal ...Implementation shortcuts are static and answer null while the core is not
    /// running or the manager is not loaded.
    /// </summary>
    public class LgBaseClass
    {
        #region Types

        /// <summary>
        /// How much is logged. Each level drops one more kind of output:
        /// Level_0 logs everything, Level_1 drops plain logs, Level_2 keeps only errors,
        /// Level_3 logs nothing.
        /// </summary>
        public enum LogLevel
        {
            Level_0 = 0,
            Level_1 = 1,
            Level_2 = 2,
            Level_3 = 3,
        }

        /// <summary>
        /// Exception carrying the place it is about: Sf is the stack frame the assert or error
        /// points at (null when it wraps another exception) and StackTraceString the trace that
        /// was current when it was raised.
        /// </summary>
        public class LgContextException : Exception
        {
            private StackFrame _Sf;
            private string _StackTraceString;

            /// <summary>
            /// Wraps an exception, keeping it as the inner exception and its trace as the trace.
            /// </summary>
            public LgContextException(string message, Exception innerException)
                : base(message, innerException)
            {
                if (innerException != null)
                {
                    _StackTraceString = innerException.StackTrace;
                }
            }

            /// <summary>
            /// An exception raised at a known frame, with the stack trace as text.
            /// </summary>
            public LgContextException(string message, StackFrame sf, string stackTraceString)
                : base(message)
            {
                _Sf = sf;
                _StackTraceString = stackTraceString;
            }

            public StackFrame Sf
            {
                get
                {
                    return _Sf;
                }
            }

            public string StackTraceString
            {
                get
                {
                    return _StackTraceString;
                }
            }

            public override string StackTrace
            {
                get
                {
                    string trace = base.StackTrace;
                    if (string.IsNullOrEmpty(trace))
                    {
                        trace = _StackTraceString;
                    }
                    return trace;
                }
            }
        }

        #endregion

        #region Static Variables
        private static LogLevel _LogLevel = LogLevel.Level_0;
        private static Action<Exception> _FatalExceptionCallback = null;
        #endregion

        public LgBaseClass()
        {
        }

        #region Core and manager access

        /// <summary>
        /// The running core. Throws when no core has been created.
        /// </summary>
        public ILgCore Core
        {
            get
            {
                return LgCoreLoader.GetCore();
            }
        }

        internal LgCoreImplementation CoreImplementation
        {
            get
            {
                return LgCoreLoader.GetCoreImplementation();
            }
        }

        public ILgFsmManager FsmManager
        {
            get
            {
                return Core.GetManager<ILgFsmManager>();
            }
        }

        public ILgAssetManager AssetManager
        {
            get
            {
                return Core.GetManager<ILgAssetManager>();
            }
        }

        public ILgAnimationManager AnimationManager
        {
            get
            {
                return Core.GetManager<ILgAnimationManager>();
            }
        }

        public ILgBundleManager BundleManager
        {
            get
            {
                return Core.GetManager<ILgBundleManager>();
            }
        }

        public ILgNodeServerManager NodeServerManager
        {
            get
            {
                return Core.GetManager<ILgNodeServerManager>();
            }
        }

        public ILgMetricsManager MetricsManager
        {
            get
            {
                return Core.GetManager<ILgMetricsManager>();
            }
        }

        public ILgWebplayerManager WebplayerManager
        {
            get
            {
                return Core.GetManager<ILgWebplayerManager>();
            }
        }

        public ILgHttpManager HttpManager
        {
            get
            {
                return Core.GetManager<ILgHttpManager>();
            }
        }

        public LgIDataSourceManager DataSourceManager
        {
            get
            {
                return Core.GetManager<LgIDataSourceManager>();
            }
        }

        internal static LgFsmManagerImplementation FsmManagerImplementation
        {
            get
            {
                return _TryGetManager<LgFsmManagerImplementation>();
            }
        }

        internal static LgAssetManagerImplementation AssetManagerImplementation
        {
            get
            {
                return _TryGetManager<LgAssetManagerImplementation>();
            }
        }

        internal static LgCoroutineManagerImplementation CoroutineManagerImplementation
        {
            get
            {
                return _TryGetManager<LgCoroutineManagerImplementation>();
            }
        }

        internal static LgNodeServerManagerImpementation NodeServerManagerImplementation
        {
            get
            {
                return _TryGetManager<LgNodeServerManagerImpementation>();
            }
        }

        internal static LgHttpManagerImplementation HttpManagerImplementation
        {
            get
            {
                return _TryGetManager<LgHttpManagerImplementation>();
            }
        }

        /// <summary>
        /// The registered manager of type T, or null while no core runs or none is registered.
        /// </summary>
        private static T _TryGetManager<T>() where T : class, ILgCoreManager
        {
            T manager = null;
            LgCoreImplementation core = (LgCoreLoader._CoreLoader != null) ? LgCoreLoader._CoreLoader._Core : null;
            if (core != null && core.IsRunning())
            {
                manager = core.TryGetManager<T>();
            }
            return manager;
        }

        #endregion

        #region Logging

        /// <summary>
        /// Sets how much is logged from now on (see LogLevel).
        /// </summary>
        public static void SetLogLevel(LogLevel level)
        {
            _LogLevel = level;
        }

        public static void Log(System.Object message)
        {
            if (_LogLevel <= LogLevel.Level_0)
            {
                Debug.Log(message);
            }
        }

        public static void LogWarning(System.Object message)
        {
            if (_LogLevel <= LogLevel.Level_1)
            {
                Debug.LogWarning(message);
            }
        }

        public static void LogError(System.Object message)
        {
            if (_LogLevel <= LogLevel.Level_2)
            {
                Debug.LogError(message);
            }
        }

        /// <summary>
        /// Logs an exception as an error line (message, then its stack trace). It is logged as an
        /// error rather than as an exception, since the debug log treats logged exceptions as
        /// uncaught, fatal ones.
        /// </summary>
        public static void LogException(Exception e)
        {
            LogException(e, string.Empty);
        }

        public static void LogException(Exception e, string prependMessage)
        {
            if (e != null)
            {
                LogError(prependMessage + _DescribeException(e));
            }
        }

        private static string _DescribeException(Exception e)
        {
            string text = e.GetType().Name + ": " + e.Message;
            LgContextException lgEx = e as LgContextException;
            if (lgEx != null && lgEx.Sf != null)
            {
                text += "\n at " + _DescribeFrame(lgEx.Sf);
            }
            string trace = e.StackTrace;
            if (!string.IsNullOrEmpty(trace))
            {
                text += "\n" + trace;
            }
            if (e.InnerException != null)
            {
                text += "\n--- inner: " + _DescribeException(e.InnerException);
            }
            return text;
        }

        private static string _DescribeFrame(StackFrame sf)
        {
            string text = "unknown";
            if (sf != null)
            {
                System.Reflection.MethodBase method = sf.GetMethod();
                if (method != null)
                {
                    text = (method.DeclaringType != null ? method.DeclaringType.FullName + "." : string.Empty) + method.Name;
                }
                if (!string.IsNullOrEmpty(sf.GetFileName()))
                {
                    text += " (" + sf.GetFileName() + ":" + sf.GetFileLineNumber() + ")";
                }
            }
            return text;
        }

        #endregion

        #region Asserts

        /// <summary>
        /// Returns true when debug asserts are compiled into the framework.
        /// </summary>
        public static bool IsDebugAssertsEnabled()
        {
#if BELVIMEX_DEBUG_ASSERT
            return true;
#else
            return false;
#endif
        }

        /// <summary>
        /// Debug assert, compiled into the calls of the files that define BELVIMEX_DEBUG_ASSERT:
        /// when the condition fails, throws an LgContextException, which halts the
        /// current fsm update (the fsm manager and core turn it into a fatal error in debug
        /// builds). contextLevel picks the stack frame reported: 2 is the code that called
        /// DebugAssert, 3 its caller, and so on.
        /// </summary>
        [Conditional("BELVIMEX_DEBUG_ASSERT")]
        public static void DebugAssert(bool bCondition, string message, int contextLevel = 2)
        {
            if (!bCondition)
            {
                _AssertFailed(message, contextLevel);
            }
        }

        /// <summary>
        /// Debug assert whose message is tagged with the channel it belongs to, e.g. "[Bbh] ...".
        /// </summary>
        [Conditional("BELVIMEX_DEBUG_ASSERT")]
        public static void DebugAssert(bool bCondition, string message, LgDebugChannel channel)
        {
            if (!bCondition)
            {
                _AssertFailed("[" + channel + "] " + message, 2);
            }
        }

        /// <summary>
        /// Assert that stays in every build. A failure is reported as an error, with the frame
        /// picked by contextLevel (as for DebugAssert), and execution continues.
        /// </summary>
        public static void Assert(bool bCondition, string message, int contextLevel = 2)
        {
            if (!bCondition)
            {
                StackFrame sf = new StackFrame(Math.Max(1, contextLevel - 1), true);
                LogError("Assert failed: " + message + "\n at " + _DescribeFrame(sf));
            }
        }

        private static void _AssertFailed(string message, int contextLevel)
        {
            // Frame 0 is this method and 1 is the DebugAssert overload, so level 2 is its caller.
            int skipFrames = Math.Max(0, contextLevel);
            StackFrame sf = new StackFrame(skipFrames, true);
            string stackTrace = new StackTrace(Math.Min(skipFrames, 2), true).ToString();
            throw new LgContextException("Assert failed: " + message, sf, stackTrace);
        }

        /// <summary>
        /// In the editor, reminds that the scene must be part of the build; elsewhere the player
        /// could not load it anyway, so nothing is done. An empty name means scene 0. (The engine
        /// here offers no list of the build's scenes and loads any scene by name, so there is
        /// nothing to check the name against.)
        /// </summary>
        public static void EditorAssertSceneIsAvailable(string sceneName)
        {
            if (IsEditor() && !string.IsNullOrEmpty(sceneName))
            {
                Log("Scene needed in the build settings: " + sceneName);
            }
        }

        #endregion

        #region Fatal exceptions

        /// <summary>
        /// Installs the handler that HandleFatalException hands fatal errors to; null restores the
        /// default (log, show the debug console and destroy the core).
        /// </summary>
        public static void SetFatalExceptionHandler(Action<Exception> handler)
        {
            _FatalExceptionCallback = handler;
        }

        /// <summary>
        /// Reports an exception the application cannot go on from: to the installed handler, or
        /// else to the core, which logs it, shows the debug console and destroys itself.
        /// </summary>
        public static void HandleFatalException(Exception e)
        {
            if (_FatalExceptionCallback != null)
            {
                _FatalExceptionCallback(e);
            }
            else
            {
                LgCoreImplementation core = (LgCoreLoader._CoreLoader != null) ? LgCoreLoader._CoreLoader._Core : null;
                if (core != null && core.IsRunning())
                {
                    core._FatalExceptionHandler(e);
                }
                else
                {
                    LogException(e, "Fatal exception: ");
                }
            }
        }

        /// <summary>
        /// Text for an error screen: the message, where it happened and, in the editor, the stack
        /// trace too.
        /// </summary>
        public static string EditorExceptionHandler(Exception e)
        {
            string text = string.Empty;
            if (e != null)
            {
                text = e.Message;
                LgContextException lgEx = e as LgContextException;
                if (lgEx != null && lgEx.Sf != null)
                {
                    text += "\n at " + _DescribeFrame(lgEx.Sf);
                }
                if (IsEditor() && !string.IsNullOrEmpty(e.StackTrace))
                {
                    text += "\n" + e.StackTrace;
                }
            }
            return text;
        }

        /// <summary>
        /// Asks the developer a question. There is no editor dialog to show here, so the question
        /// is logged and answered the only safe way: a prompt offering only OK counts as
        /// acknowledged (true), one that offers a cancel button answers cancel (false).
        /// </summary>
        public static bool EditorPromptUser(string title, string message, string ok, string cancel = null)
        {
            LogWarning("[" + title + "] " + message + " (" + ok + (cancel != null ? "/" + cancel : string.Empty) + ")");
            return string.IsNullOrEmpty(cancel);
        }

        #endregion

        #region Platform

        public static bool IsEditor()
        {
            RuntimePlatform platform = Application.platform;
            return platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.LinuxEditor;
        }

        public static bool IsIos()
        {
            return Application.platform == RuntimePlatform.IPhonePlayer;
        }

        public static bool IsAndroid()
        {
            return Application.platform == RuntimePlatform.Android;
        }

        /// <summary>
        /// Android on an Amazon device (those report a model starting with "Amazon").
        /// </summary>
        public static bool IsAmazon()
        {
            string model = SystemInfo.deviceModel;
            return IsAndroid() && model != null && model.StartsWith("Amazon", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Android outside the Amazon store.
        /// </summary>
        public static bool IsGooglePlay()
        {
            return IsAndroid() && !IsAmazon();
        }

        public static bool IsMobile()
        {
            return IsIos() || IsAndroid();
        }

        /// <summary>
        /// The browser plug-in player (not WebGL).
        /// </summary>
        public static bool IsWeb()
        {
            RuntimePlatform platform = Application.platform;
            return platform == RuntimePlatform.OSXWebPlayer || platform == RuntimePlatform.WindowsWebPlayer;
        }

        public static bool IsWebGL()
        {
            return Application.platform == RuntimePlatform.WebGLPlayer;
        }

        /// <summary>
        /// True in a debug environment: the editor. (The engine here has no development-build
        /// flag, so players count as release builds.)
        /// </summary>
        public static bool IsDebug()
        {
            return IsEditor();
        }

        public static bool IsUnity5()
        {
            string version = Application.unityVersion;
            return !string.IsNullOrEmpty(version) && version.StartsWith("5");
        }

        #endregion

        #region Scene helpers

        /// <summary>
        /// See LgGameObjectExtensions.GameObjectFindChild.
        /// </summary>
        public static GameObject GameObjectFindChild(GameObject parent, string name)
        {
            return LgGameObjectExtensions.GameObjectFindChild(parent, name);
        }

        /// <summary>
        /// See LgGameObjectExtensions.GameObjectChildCallback.
        /// </summary>
        public static void GameObjectChildCallback(GameObject root, Action<GameObject> callback)
        {
            LgGameObjectExtensions.GameObjectChildCallback(root, callback);
        }

        /// <summary>
        /// True for objects that live in the loaded scene, false for assets (bundle prefabs and
        /// other objects the engine keeps out of every scene). Only active objects are found in
        /// the scene, so an inactive scene object also answers false.
        /// </summary>
        public static bool _EditorIsSceneObject(GameObject go)
        {
            bool bInScene = false;
            if (go != null)
            {
                UnityEngine.Object[] sceneObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
                bInScene = Array.IndexOf(sceneObjects, go) >= 0;
            }
            return bInScene;
        }

        #endregion

        /// <summary>
        /// Class name without namespace or outer classes, e.g. "IdleState".
        /// </summary>
        public string ShortClassName()
        {
            return GetType().ToString().TrimToLastIndexOf(".").TrimToLastIndexOf("+");
        }
    }
}
