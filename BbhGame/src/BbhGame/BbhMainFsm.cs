/*
 * Runs the game's startup and its top-level mode switching as a chain of states on one LgFsm.
 * Startup loads the local spreadsheet data, fetches build and server override data, loads bundles,
 * builds the GUI, shows any blocking server message, waits for login, sets up metrics and
 * notifications, and creates the gameplay helper FSMs. After that the machine moves among the
 * menu, hunt, safari and minigame states. Most states advance by calling SwapState from EnterState
 * or from a message handler, and several record profiler samples that the first MenuModeState
 * reports as load metrics. Nested FSMs handle background work: a helper for browser callbacks and
 * app pause, a tracker that polls for highscore resets, and a fatal-error listener that shows a
 * reload screen.
 */
using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.AnimationManager;
using BelviMex.AssetManager;
using BelviMex.AudioManager;
using BelviMex.CoreClasses;
using BelviMex.FirebaseManager;
using BelviMex.HttpManager;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmMessages.AssetManagerMessages;
using static BelviMex.LgFsmMessages.NodeServerManagerMessages;
using BelviMex.MetricsManager;
using BelviMex.NodeServerManager;
using UnityEngine;
using BbhGame;
using LgFacebookManager;
using static BelviMex.LgFsmMessages.WebplayerManagerMessages;
using LgPlayfab;
using LgPrime31Manager;
using static BelviMex.LgFsmMessages.ApplicationMessages;
using LgFyber;
using LgAppsFlyer;


namespace BbhGame
{
    /// <summary>
    /// The constructor starts the machine in InitState, and each later state hands control on
    /// through SwapState. Several of the static fields below are filled in along the way and read
    /// by other classes through public accessors.
    /// </summary>
    public class BbhMainFsm : LgFsm
    {
        //bundle names------------------------------

        public const string BundleName_Gui = "GuiMainBundle";
        public const string BundleName_Sounds_Core = "Sounds_Core";
        public const string BundleName_MainMenuSounds_Core = "MainMenuSounds_Core";
        
        public const string BundleName_Lodge = "LodgeBundle";
        public const string BundleName_Animals = "AnimalsBundle";

        public const string BundleName_Hunt_BritishColumbia = "BundleName_Hunt_BritishColumbia";
        public const string BundleName_Hunt_Idaho = "BundleName_Hunt_Idaho";
        public const string BundleName_Hunt_Illinois = "BundleName_Hunt_Illinois";
        public const string BundleName_Hunt_Minnesota = "BundleName_Hunt_Minnesota";
        public const string BundleName_Hunt_Montana = "BundleName_Hunt_Montana";
        public const string BundleName_Hunt_Nevada = "BundleName_Hunt_Nevada";
        public const string BundleName_Hunt_Saskatchewan = "BundleName_Hunt_Saskatchewan";
        public const string BundleName_Hunt_WestVirginia = "BundleName_Hunt_WestVirginia";
        public const string BundleName_Hunt_Wyoming = "BundleName_Hunt_Wyoming";

        public const string BundleName_MiniGame_Pappy = "BundleName_MiniGame_Pappy";
        public const string BundleName_MiniGame_DuckHunt = "BundleName_MiniGame_DuckHunt";
        public const string BundleName_MiniGame_NightOfTheGnomes = "BundleName_MiniGame_NightOfTheGnomes";
        public const string BundleName_MiniGame_TireFire = "BundleName_MiniGame_TireFire";
        public const string BundleName_MiniGame_ShootingShack = "BundleName_MiniGame_ShootingShack";
        public const string BundleName_MiniGame_SodaPult = "BundleName_MiniGame_SodaPult";
        public const string BundleName_SharedHuntStuff = "BundleName_SharedHuntStuff";

        //-------------

        public const string SPLASHTEXT_CONNECTINGSERVER = "LoadingText_ConnectingServer";
        public const string SPLASHTEXT_NEWPLAYERINSTALL = "LoadingText_NewPlayerInstall";
        public const string SPLASHTEXT_LOADINGBUNDLES = "LoadingText_LoadingBundles";
        public const string SPLASHTEXT_RETRIEVINGSAVEGAME = "LoadingText_RetrievingSaveGame";
        public const string SPLASHTEXT_SYNCCURRENCIES = "LoadingText_SyncCurrencies";
        public const string SPLASHTEXT_TRANSACTIONLOG = "LoadingText_TransactionLog";


        /// <summary>
        /// Holds the instance of the "UIRoot" prefab from the GUI bundle. It stays unset until
        /// SetupGuiState runs.
        /// </summary>
        public GameObject _UiRoot;
        /// <summary>
        /// Holds the raw "DevDevices" value from the products accessor. ServerMessageState tests it
        /// with a substring Contains against this device's unique id, so it can list several ids in
        /// any format that keeps each one intact.
        /// </summary>
        public string _DevDevices;
        /// <summary>
        /// Both are set in SetupGuiState. They stay null while loading runs before that state.
        /// </summary>
        public static GameObject _UiScreenRoot;
        public static GameObject _SplashSpinner;
        /// <summary>
        /// A read view over the server's message node. Every getter has a default: the text fields
        /// default to empty, Button1 to "ok", and both flags to false. So an empty node, which is
        /// what GetServerSerializedState creates when no message is found, counts as disabled and
        /// non-blocking.
        /// </summary>
        public class ServerMessage : LgJsonDictionary
        {
            public ServerMessage() : base() {}
            public string Message { get { return GetValue("Message", string.Empty); } }
            public string Title { get { return GetValue("Title", string.Empty); } }
            public string Button1Text { get { return GetValue("Button1", "ok"); } }
            public string Button2Text { get { return GetValue("Button2", string.Empty); } }
            public string ExternalLink { get { return GetValue("ExternalLink", string.Empty); } }
            public bool IsEnabled { get { return GetValue("Enabled", false); } }
            public bool IsBlocking { get { return GetValue("Blocking", false); } }
        }

        /// <summary>
        /// Set in SetupGuiState. Until then AudioFsm is null, so the helper's "mutebutton" callback
        /// does nothing.
        /// </summary>
        public static AudioListener mainCameraAudioListener;
        public static BbhAudioListenerFsm AudioFsm;
        /// <summary>
        /// Keyed by the lowercased device name from the "DeviceData" sheet. InitXlsData rebuilds it
        /// from scratch on each call.
        /// </summary>
        private static Dictionary<string, DeviceInfo> _AllDevicesById;
        /// <summary>
        /// Static, so every instance shares it. It maps the override keys that begin with "Sheet"
        /// to merged row dictionaries, and GetOverrideSheet reads it.
        /// </summary>
        private static Dictionary<string, LgJsonDictionary> _OverrideSheets;

        private ScoreResetTrackerFsm _ScoreResetTrackerFsm;
        /// <summary>
        /// Stays null until CreateHelperFsmsState runs. While it is null, both
        /// FatalExceptionHandler and ApplicationFatalErrorState report errors themselves. Once it
        /// exists, they broadcast a FatalError message for it to handle.
        /// </summary>
        private FatalErrorsFsm _FatalErrorsFsm;
        private HelperFsm _HelperFsm;
        /// <summary>
        /// Assigned in the GetServerSerializedState handler. Any read of CurrentServerMessage
        /// before that point returns null.
        /// </summary>
        private static ServerMessage _serverMessage;
        /// <summary>
        /// Records which menu a minigame must return to. MenuModeState writes it from OpenMenu and
        /// StartMinigame messages, and MinigameModeState reads it.
        /// </summary>
        private BbhMenuModeFsm.MenuMode _LastMenuModeState;
        private GUIText _ProgressText, _BuildVersionText;
        
        private MainFsmBundleHelper _bundleHelper;
        private bool bNeedToSet_ShowFastPlaySwitch;
        /// <summary>
        /// Stays false until MenuModeState is entered. TrackLoadingProgress copies it into the web
        /// page, so the page can tell a finished load from one stuck partway.
        /// </summary>
        private bool _LoadSuccess;

        /// <summary>
        /// Created in InitState and nulled by the first MenuModeState. StartSample and EndSample
        /// dereference it, so they only work between those two points.
        /// </summary>
        private LgCodeProfiler LoadingProfiler;
        /// <summary>
        /// May be created early in StartBundleHelperFsmState, or later in StartLoginHelperFsmState
        /// when a blocking server message delayed it. SetNotificationState reads its state to know
        /// whether login has finished.
        /// </summary>
        private MainFsmLoginHelper _loginHelper;

        /// <summary>
        /// Replaces the static override dictionary, so each new main FSM starts with no sheet
        /// overrides from an earlier run. It then enters InitState, which begins the load chain.
        /// </summary>
        public BbhMainFsm()
        {
            _LoadSuccess = false;
            _HelperFsm = new HelperFsm();

            _OverrideSheets = new Dictionary<string, LgJsonDictionary>();

            SwapState(new InitState());
        }

        /// <summary>
        /// Tears down the helper FSMs this instance owns. It also clears and nulls the shared
        /// override sheets, after which GetOverrideSheet returns null for every name.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            // The score tracker only exists once LoadHelperFsmsState has run, so a destroy during
            // loading skips it.
            if(_ScoreResetTrackerFsm != null)
            {
                _ScoreResetTrackerFsm.DestroySafe();   
            }

            _HelperFsm.DestroySafe();

            if (_OverrideSheets != null)
            {
                _OverrideSheets.Clear();
                _OverrideSheets = null;
            }
        }

        //helper fsm-------------------
        private class HelperFsm : LgFsm
        {
            /// <summary>
            /// Holds the epoch seconds at which the app was paused, and 0 while it is running. The
            /// resume path compares the current time against it.
            /// </summary>
            private double _BackgroundTimeout;

            public HelperFsm() : base()
            {
                SwapState(new IdleState());
            }

        //States-------------------
            public class IdleState : LgFsmState<HelperFsm>
            {
                /// <summary>
                /// Registers the handlers and subscribes to the "mutebutton" and "gearbutton"
                /// browser messages under the parent's instance id. That id is how WebplayerManager
                /// routes JsMessage objects back to this FSM.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    AddMessageHandler<BelviMex.LgFsmMessages.AudioManagerMessenger.FinishedLoadingBundle>(AudioBundleMessages );
                    AddMessageHandler<JsMessage>(JsCallbackHandler);
                    AddMessageHandler<ApplicationPaused>(PausedHandler);

                    WebplayerManager.AddJsMessageReceiver("mutebutton", parentFsm.InstanceId);
                    WebplayerManager.AddJsMessageReceiver("gearbutton", parentFsm.InstanceId);

                }

                /// <summary>
                /// On pause it stores the current epoch seconds. On resume it reloads the "BbhMain"
                /// core if the gap is greater than the "SuspendTimeout" tunable, which defaults to
                /// 20*60 = 1200 seconds. For example, a pause at 1000 and a resume at 2300 gives a
                /// gap of 1300, which is over 1200, so the core reloads. A resume at 2100 gives
                /// 1100 and only resets the stamp.
                /// </summary>
                private void PausedHandler(ApplicationPaused m)
                {
                    if (m.IsPaused)
                    {
                        parentFsm._BackgroundTimeout = LgDateTime.GetSecondsFromEpoch();
                    }
                    else
                    {
                        // This reads Bbh.GameTunables, so it assumes InitXlsData has already
                        // filled that sheet by the time any pause event arrives.
                        if ((LgDateTime.GetSecondsFromEpoch() - parentFsm._BackgroundTimeout) > Bbh.GameTunables.TryGetValue<double>("SuspendTimeout", 20.0 * 60.0))
                        {
                            LgCoreLoader.ReloadCore("BbhMain");
                        }
                        parentFsm._BackgroundTimeout = 0;
                    }

                    LgBaseClass.LogWarning("App paused is now: "+ m.IsPaused);
                }


                /// <summary>
                /// The settings screen is built from GUI-bundle prefabs, so "gearbutton" is ignored
                /// until that bundle is loaded. "mutebutton" is likewise ignored until
                /// SetupGuiState has created AudioFsm.
                /// </summary>
                private void JsCallbackHandler(JsMessage obj)
                {
                    if (obj.Message == "gearbutton" && BundleManager.IsBundleLoaded(BbhMainFsm.BundleName_Gui))
                    {
                        BbhSettingsScreenFsm.Create();
                    }
                    else if( obj.Message == "mutebutton" && BbhMainFsm.AudioFsm != null)
                    {
                        BbhMainFsm.AudioFsm.ToggleMute();
                    }
                }

                protected override void FrameUpdate() 
                {
                    base.FrameUpdate();
                }


                /// <summary>
                /// Menu music starts only when the main-menu sound bundle reports that it has
                /// finished loading, so the music never plays before its bank exists. Other
                /// bundles' finish messages are ignored here.
                /// </summary>
                private void AudioBundleMessages(BelviMex.LgFsmMessages.AudioManagerMessenger.FinishedLoadingBundle obj)
                {
                    if (obj.bundleName == BundleName_MainMenuSounds_Core)
                    {
                        Bbh.SoundPlayer.MenuMusic(true); 
                    }  
                }
            }




        }
        //-------------------


    //Main Fsm below---------------------


        public class DeviceInfo : LgJsonParamsDictionary
        {
            /// <summary>
            /// A row of the "DeviceData" sheet. InitXlsData builds one through GetRow for each
            /// device name.
            /// </summary>
            public DeviceInfo() : base(){}

            /// <summary>
            /// The resolution and scale values default to 1.0 when the row lacks the column. Each
            /// setter writes back under the same short key that the getter reads.
            /// </summary>
            public float ScreenWidthResolution { get { return GetValue("WidthRes", 1.0f); } set { SetValue("WidthRes", value); } }
            public float ScreenHeightResolution { get { return GetValue("HeightRes", 1.0f); } set { SetValue("HeightRes", value); } }

            public float ScreenWidthScale { get { return GetValue("WidthScale", 1.0f); } set { SetValue("WidthScale", value); } }
            public float ScreenHeightScale { get { return GetValue("HeightScale", 1.0f); } set { SetValue("HeightScale", value); } }

            /// <summary>
            /// A row without a "Support" column counts as supported.
            /// </summary>
            public bool DeviceSupported { get { return GetValue("Support", true); } set { SetValue("Support", value); } }


            /// <summary>
            /// Falls back to ScreenSize.Default when the row has no "ScreenSize" entry.
            /// </summary>
            public ScreenSize ScreenSize
            {
                get { return GetValue<ScreenSize>("ScreenSize", ScreenSize.Default); }
                set { SetValue<ScreenSize>("ScreenSize", value); }
            }
        }

        /// <summary>
        /// The common base for the main FSM's states. It gives each of them a typed parentFsm that
        /// points back to BbhMainFsm.
        /// </summary>
        private class BaseState : LgFsmState<BbhMainFsm>
        {
        }


        /// <summary>
        /// Player segment names. LoadHelperFsmsState compares Bbh.CurrentPlayer.Segment with
        /// Segment_LinearMap to decide whether the linear map is on.
        /// </summary>
        public static string Segment_TestAds = "TestAds";
        public static string Segment_LinearMap = "TestLinearMap";
        public static string Segment_FastPlay = "TestFastPlay";
        public static string Segment_CurrentDefault = "Default";


        /// <summary>
        /// Null until GetServerSerializedState has handled the products accessor reply. After that
        /// it is never null, because a missing message is replaced by an empty, disabled one.
        /// </summary>
        public static ServerMessage CurrentServerMessage
        {
            get { return _serverMessage; }
        }


        /// <summary>
        /// Adds the "Sheet_" prefix before looking up, so callers pass the bare sheet name.
        /// ApplyGameParam stores overrides under their raw tunable key. For example, a tunable key
        /// "Sheet_Animals" is found by GetOverrideSheet("Animals"). An unknown name, or a call
        /// after Destroy, returns null.
        /// </summary>
        public static LgJsonDictionary GetOverrideSheet(string sheetName)
        {
            LgJsonDictionary sheet = null;
            if(_OverrideSheets != null)
            {
                _OverrideSheets.TryGetValue ("Sheet_" + sheetName, out sheet);
            }
            return sheet;
        }

        /// <summary>
        /// Sends one leaderboard entry when reporting is enabled. The default display name is
        /// "User_" plus the last five characters of the PlayFab id; for example, an id "A1B2C3D4E5"
        /// gives "User_3D4E5". Ids of five characters or fewer are used whole. When Facebook is
        /// enabled, the Facebook name and picture URL replace the default name and empty URL.
        /// </summary>
        public static void UpdatePlayFabStats()
        {
            if(Bbh.LeaderboardReportingEnabled)
            {
                string picUrl = string.Empty;

                string end = ILgPlayfabManager.PlayfabManager.PlayfabId;
                if (end.Length > 5) { end = end.Substring(end.Length - 5); }
                string nameAlias = "User_" + end;

                if (Bbh.bFacebookEnabled)
                {
                    picUrl = ILgFacebookManager.FacebookManager.Me.PictureUrl;
                    nameAlias = ILgFacebookManager.FacebookManager.Me.Name;
                }

                Bbh.Server.PlayfabLeaderboardUpdateUserEntry(0, ILgPlayfabManager.PlayfabManager.PlayfabId, picUrl, nameAlias, Bbh.CurrentPlayer.CurrentIconId);
            }
        }

        /// <summary>
        /// Wraps the GUIText found in InitState. If "LoadingProgressText" was missing,
        /// _ProgressText is null and both accessors throw.
        /// </summary>
        public string ProgressText
        {
            get { return _ProgressText.text; }
            set { _ProgressText.text = value; }
        }

        /// <summary>
        /// Builds Bbh.XlsData from serialized spreadsheet text, then derives the tunables, the
        /// engine params and the device table from it. It runs once for the local file and again if
        /// the server sends replacement data. Each run replaces GameTunables with a fresh sheet, so
        /// any overrides applied earlier are lost. That is why the server handler calls this before
        /// applying its tunable overrides.
        /// </summary>
        private void InitXlsData(string data)
        {
            Bbh.XlsData = new LgSerializedXls(data);

            Bbh.GameTunables = Bbh.XlsData.GetSheetAsParams("GameTunables", "Key", "Value");
            
            Core.SetParams(Bbh.XlsData.GetSheetAsParams("EngineParams", "Key", "Value"));

            _AllDevicesById = new Dictionary<string, DeviceInfo>();
            LgSerializedXls.DictionarySheet devData = Bbh.XlsData.GetDictionarySheet("DeviceData", "DeviceName");
            // The device sheet is required. The loop below dereferences devData, so a missing
            // sheet fails here or on the next line.
            LgBaseClass.Assert(devData != null, "Device sheet is missing from xls data?!");

            string[] devices = devData.GetKeys();

            for (int i = 0; i < devices.Length; i++)
            {
                DeviceInfo info = devData.GetRow<DeviceInfo>(devices[i]);
                // Names are lowercased on insert, so lookups must lowercase too. Dictionary.Add
                // throws when two sheet rows differ only by letter case.
                _AllDevicesById.Add(devices[i].ToLower(), info);
            }
        }

        /// <summary>
        /// Both methods forward to LoadingProfiler, so they are valid only between InitState and
        /// the first MenuModeState, which nulls the profiler.
        /// </summary>
        public void StartSample(string sample)
        {
            LoadingProfiler.StartSample(sample);
        }
            
        public void EndSample(string sample)
        {
            LoadingProfiler.EndSample(sample);
        }

        /// <summary>
        /// Reports each loading step as a Facebook event. On web and WebGL it also writes the step
        /// name, the time since startup and the success flag into page-level JavaScript variables,
        /// so the hosting page can read how far loading got.
        /// </summary>
        public void TrackLoadingProgress(string eventName)
        {
            Bbh.Metrics.TrackFacebookEvent(eventName) ;

            if(LgBaseClass.IsWeb() || LgBaseClass.IsWebGL())
            {
                WebplayerManager.InjectJavascript("var BbhLoadingStatus=\"" + eventName + "\";");
                WebplayerManager.InjectJavascript("var BbhLoadingTime=\""+Time.realtimeSinceStartup +"\";");
                WebplayerManager.InjectJavascript("var BbhLoadSuccess=\""+_LoadSuccess +"\";");

                if (!string.IsNullOrEmpty(Bbh.DebugLoginStatus))
                {
                    // Backslashes are doubled before quotes are escaped. Doing it in the other
                    // order would double the backslashes just added for the quotes. For example,
                    // a"b\ becomes a\"b\\ and stays inside the string literal.
                    WebplayerManager.InjectJavascript("var BbhLoginStatus=\"" + Bbh.DebugLoginStatus.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\";");
                }
            }
        }

        /// <summary>
        /// Hides every child of "LoadingTexts" first, so at most one text shows. An empty id leaves
        /// them all hidden, which is how MenuModeState clears the splash. An unknown id is logged
        /// and also leaves them all hidden. Nothing happens when the root object is absent.
        /// </summary>
        public void SetSplashText(string textId)
        {
            GameObject textsRoot = GameObject.Find("LoadingTexts");
            if (textsRoot != null)
            {
                //turn everything off
                for (int i = 0; i < textsRoot.transform.childCount; ++i)
                {
                    textsRoot.transform.GetChild(i).gameObject.SetActive(false);
                }
                if (textId != string.Empty)
                {
                    GameObject text = LgBaseClass.GameObjectFindChild(textsRoot, textId);
                    if (text != null)
                    {
                        text.SetActive(true);
                    }
                    else
                    {
                        LgBaseClass.LogError("Could not find the text by id: "+textId);
                    }
                }
            }
        }

        /// <summary>
        /// A public entry point that other classes can use to jump into the fatal-error state from
        /// any point in the flow.
        /// </summary>
        public void ApplicationFatalError(string text)
        {
            SwapState(new ApplicationFatalErrorState(text));
        }

    //states-------------------------------

        private void FatalExceptionHandler(Exception e)
        {
            // Once FatalErrorsFsm exists, the exception is turned into a broadcast FatalError
            // message, which its listener shows as a reload screen. Before that, the main FSM
            // enters its own fatal state instead.
            if(_FatalErrorsFsm != null)
            {
                // For context exceptions, the stack frame and the stack-trace string are attached
                // as metrics properties. They then go along with the next event the metrics
                // manager tracks.
                string message = LgBaseClass.EditorExceptionHandler(e);
                if(e is LgBaseClass.LgContextException)
                {
                    LgBaseClass.LgContextException ex = (e as LgBaseClass.LgContextException);
                    if(ex.Sf != null)
                    {
                        Bbh.Metrics.AddProperty("ExceptionSf", ex.Sf.ToString());
                    }
                    if(!string.IsNullOrEmpty(ex.StackTraceString))
                    {
                        Bbh.Metrics.AddProperty("ExceptionSfString", ex.StackTraceString);
                    }
                }
                LgBaseClass.LogError("Broadcasting error: " + message);

                BroadcastMessage(BbhFsmMessages.Application.FatalError.Create(message));
            }
            else
            {
                // This path runs only before CreateHelperFsmsState. It switches to the fatal
                // state, unregisters itself so the rethrow below is not caught again by this
                // handler, and lets the exception propagate.
                SwapState(new ApplicationFatalErrorState(e.Message));
                LgBaseClass.SetFatalExceptionHandler(null);

                throw e;
            }
        }

        private class InitState : BaseState
        {
            /// <summary>
            /// Starts the total and per-state profiler samples, loads the core managers, and
            /// publishes this FSM as Bbh.MainFsm. It then finds the splash labels, installs the
            /// fatal exception handler, lays out the splash logos, and moves on to
            /// LoadXlsDataState.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                parentFsm.LoadingProfiler = new LgCodeProfiler();
                parentFsm.LoadingProfiler.StartSample("TotalLoadTime");
                parentFsm.LoadingProfiler.StartSample("InitState");

                ILgAssetManager.Load();
                ILgAnimationManager.Load();
                ILgAudioManager.Load();
                ILgMetricsManager.Load();
                // The sound banks are requested only after ILgAudioManager.Load(), because
                // GetManager needs the audio manager to exist.
                LgCoreLoader.GetCore().GetManager<ILgAudioManager>().LoadSoundBankFromBundle(BundleName_MainMenuSounds_Core);
                LgCoreLoader.GetCore().GetManager<ILgAudioManager>().LoadSoundBankFromBundle(BundleName_Sounds_Core);
                ILgPrime31Manager.Load();
                ILgFirebaseManager.Load();
                ILgFacebookManager.Load();
                ILgHttpManager.Load();
                HttpManager.SetRelayRequestServer("https://relay.example:29019");

                Bbh.MainFsm = parentFsm;

                LgBaseClass.LogError("Device Unique ID: " + Core.GetDeviceUniqueId());


                GameObject go = GameObject.Find("LoadingProgressText");
                if (go != null)
                {
                    parentFsm._ProgressText = go.GetComponent<GUIText>();
                }
                else
                {
                    LgBaseClass.LogError("Could not find the progress text by name: LoadingProgressText");
                }

                GameObject go1 = GameObject.Find("BuildVersionLabel");
                if (go1 != null)
                {
                    parentFsm._BuildVersionText = go1.GetComponent<GUIText>();
                }
                else
                {
                    LgBaseClass.LogError("Could not find the build version label by name: BuildVersionLabel");
                }

                // From here on, exceptions raised through LgBaseClass go to FatalExceptionHandler.
                // Until CreateHelperFsmsState runs, that means the fatal state plus a rethrow.
                LgBaseClass.SetFatalExceptionHandler(parentFsm.FatalExceptionHandler);

                GameObject splashRoot= GameObject.Find("SplashBg");
                GameObject playfab= GameObject.Find("PlayfabLogo");
                GameObject apple= GameObject.Find("IosLogo");
                GameObject android= GameObject.Find("AndroidLogo");
                float prefabAspectRatio = 1.77707f;
                float actualAspectRatio = (float)Screen.width / (float)Screen.height;
               // The aspect ratio is truncated to one decimal. For example, 1920x1080 gives
               // 1.777…, times 10 is 17.7, floored to 17, then 1.7. A 1024x768 screen gives 1.3.
               // Only these two values move the logos; any other ratio keeps the prefab positions.
               float roundedAspectRatio = Mathf.FloorToInt( actualAspectRatio*10.0f)/10.0f;

float widthMatch = actualAspectRatio / prefabAspectRatio;
                if (splashRoot != null)
                {
                    if (playfab != null)
                    {
                        // Each logo is unparented before its position is set, so localPosition
                        // acts in world space. Setting the parent again keeps that world position
                        // under the splash root.
                        playfab.transform.parent = null;
                        if (roundedAspectRatio == 1.7f)
                        {
                            playfab.transform.localPosition = new Vector3(8.9f, -4.1f, 0f);
                        }
                        if (roundedAspectRatio == 1.3f)
                        {
                            playfab.transform.localPosition = new Vector3(6.33f, -4.1f, 0f);
                        }
                        playfab.transform.parent = splashRoot.transform;
                    }

                    // The store logos are repositioned only on non-mobile platforms. On mobile
                    // they keep their prefab layout.
                    if (!LgBaseClass.IsMobile())
                    {
                        if (apple != null)
                        {
                            apple.transform.parent = null;
                            if (roundedAspectRatio == 1.7f)
                            {
                                apple.transform.localPosition = new Vector3(-8.76f, -4.0504f, 0);
                            }
                            if (roundedAspectRatio == 1.3f)
                            {
                                apple.transform.localPosition = new Vector3(-6.2f, -4.0504f, 0f);
                            }
                            
                            apple.transform.parent = splashRoot.transform;
                        }
                        if (android != null)
                        {
                            android.transform.parent = null;
                            if (roundedAspectRatio == 1.7f)
                            {
                                android.transform.localPosition = new Vector3(-6.1f, -4.0504f, 0);
                            }
                            if (roundedAspectRatio == 1.3f)
                            {
                                android.transform.localPosition = new Vector3(-3.58f, -4.0504f, 0);
                            }
                            android.transform.parent = splashRoot.transform;
                        }
                    }
                }

                LgBaseClass.Log("Initialized BbhMainFsm");

                // EndSample for "InitState" runs after SwapState. The LoadXlsDataState sample has
                // therefore already started when this one closes.
                SwapState(new LoadXlsDataState());
                parentFsm.LoadingProfiler.EndSample("InitState");
            }
        }

        private class LoadXlsDataState : BaseState
        {
            /// <summary>
            /// Requests the packaged spreadsheet text from streaming assets. The load completes
            /// asynchronously, and StreamingFileLoaded delivers its contents to Handler.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                parentFsm.LoadingProfiler.StartSample("LoadXlsDataState");
                parentFsm.TrackLoadingProgress("XlsData");

                string content = null;

                AssetManager.LoadStreamingAssetsFile("Resources/SerializedGameData.txt", false);
                AddMessageHandler<StreamingFileLoaded>(Handler);

            }

            private void UrlResponse(JsMessage obj)
            {
                LgBaseClass.LogWarning("message: "+obj.Message);
                LgBaseClass.LogWarning("result: "+obj.Result);
                if (obj.Message.Equals ("cloudUrl"))
                {
                    LgBaseClass.LogWarning ("cloud url: " + obj.Result);
                    LgFile.SetStreamingAssetsPathOverride (obj.Result + "/StreamingAssets");
                    AssetManager.LoadStreamingAssetsFile ("Resources/SerializedGameData.txt", false);
                    AddMessageHandler<StreamingFileLoaded> (Handler);
                }
            }

            /// <summary>
            /// Parses the local spreadsheet and then asks the server for build and override data.
            /// InitXlsData must finish first, because the next state reads Core params and
            /// GameTunables.
            /// </summary>
            private void Handler(StreamingFileLoaded obj)
            {
                parentFsm.InitXlsData(obj.Contents);

                LgBaseClass.Log("Imported xls data succesfully.");
                SwapState(new GetServerSerializedState());
            }

            protected override void ExitState()
            {
                base.ExitState();

                parentFsm.LoadingProfiler.EndSample("LoadXlsDataState");
            }
        }

        private class GetServerSerializedState : BaseState
        {
            /// <summary>
            /// Static, so the parsed revision survives after this state instance is gone.
            /// SetBuildInfoText uses it to build the version label.
            /// </summary>
            public static string currentBuildRev = string.Empty;

            LeviathanProductsAccessor buildInfoAccessor;

            /// <summary>
            /// Asks for buildinfo.txt and shows the "connecting" splash text. The file contents
            /// arrive at AccessBuildInfoFileData.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                parentFsm.LoadingProfiler.StartSample("GetServerSerializedState");
                parentFsm.TrackLoadingProgress("GetSerialized");

                AssetManager.LoadStreamingAssetsFile("buildinfo.txt", true);
                AddMessageHandler<StreamingFileLoaded>(AccessBuildInfoFileData);
                parentFsm.SetSplashText (SPLASHTEXT_CONNECTINGSERVER);
            }

            private void AccessBuildInfoFileData(StreamingFileLoaded obj)
            {

                string dataString= string.Empty;

                // The editor gets an inline copy of the build info JSON. Other platforms assert
                // that the file had content.
                if (LgBaseClass.IsEditor())
                {
                    dataString = "{\r\n\t\"ProductName\":\"Big Buck Hunter\",\r\n\t\"DeployToProduction\":true,\r\n\t\"BuildRevision\":1447367391,\r\n\t\"ProductVersion\":\"1.3.7\"\r\n}";
                }
                else
                {
                    LgBaseClass.DebugAssert(!string.IsNullOrEmpty(obj.Contents), "Faild to load buildinfo.txt", 2);
                    dataString = obj.Contents;
                }

                if (dataString != null)
                {
                    dataString.Replace("[", string.Empty);
                    dataString.Replace("{", string.Empty);
                    dataString.Replace("]", string.Empty);
                    dataString.Replace("}", string.Empty);
                    // The text is split on commas and the revision entry is cut down to its
                    // digits. In the editor string, the piece "\r\n\t\"BuildRevision\":1447367391"
                    // becomes "1447367391" once its prefix is removed.
                    string[] dataArray = dataString.Split(char.Parse(","));


                    for (int i = 0; i < dataArray.Length; i++)
                    {
                        if (dataArray[i].Contains("BuildRevision"))
                        {
                            string content = dataArray[i];
                            content = content.Replace("\r\n\t\"BuildRevision\":", string.Empty);
                            currentBuildRev = content;
                        }
                    }
                }

                SetBuildInfoText();
            }

            /// <summary>
            /// Starts the products accessor fetch, whose reply goes to Handler. It also sets the
            /// version label from the Core params and the parsed revision. For example,
            /// ProductVersion "1.3.7" and revision "1447367391" show "v1.3.7 r1447367391".
            /// </summary>
            private void SetBuildInfoText()
            {

                string productName = Core.GetParams().GetValue("ProductName", "Big Buck Hunter");
                string productVersion = Core.GetParams().GetValue("ProductVersion", "0.0.1");
                string buildRev = currentBuildRev;

                buildInfoAccessor = new LeviathanProductsAccessor(productName, productVersion, LgBaseClass.IsEditor());
                AddMessageHandler<LeviathanProductsAccessor.AccessorMessage>(Handler);
                buildInfoAccessor.FetchData();

                if (parentFsm._BuildVersionText != null && !string.IsNullOrEmpty(productVersion))
                {
                    parentFsm._BuildVersionText.text = "v" + productVersion + " r"+buildRev;
                }
            }

            /// <summary>
            /// A failed fetch goes straight to the fatal state. Otherwise the reply can replace the
            /// whole spreadsheet, override single tunables and sheet rows, mark dev users, choose a
            /// server message and set store and leaderboard settings, before moving to bundle
            /// loading.
            /// </summary>
            private void Handler(LeviathanProductsAccessor.AccessorMessage m)
            {
                if (m.FailedToRetrieve)
                {
                    SwapState(new ApplicationFatalErrorState(m.RetrieveError));
                }
                else
                {
                    if (!string.IsNullOrEmpty(m.SerializedData))
                    {
                        if (m.IsUserOverride)
                        {
                             LgBaseClass.LogError("Got user override params!");
                        }
                        else
                        {
                             LgBaseClass.LogError("Got version override params!");
                        }

                        // Replacing the spreadsheet resets GameTunables. This has to run before
                        // the override loop below, or those overrides would be wiped.
                        parentFsm.InitXlsData(m.SerializedData);
                    }

                    LgJsonDictionary gameTunableDictionary = buildInfoAccessor.GetNode<LgJsonDictionary>("GameTunables");
                    if (!gameTunableDictionary.IsNullOrEmpty())
                    {
                        string[] keysInParams = gameTunableDictionary.GetKeys();

                        LgJsonDictionary platformOverrideDictionary = null;
                        // Keys that name a platform are only remembered as that platform's
                        // override node. Every other key is applied at once, and the remembered
                        // node is applied after the loop. So a platform value wins over a general
                        // one no matter where the key sits in the dictionary.
                        for (int i = 0; i < keysInParams.Length; i++)
                        {
                            if (keysInParams[i] == "Web")
                            {
                                if (LgBaseClass.IsWeb())
                                {
                                    platformOverrideDictionary = gameTunableDictionary.GetNode<LgJsonDictionary>(keysInParams[i]);
                                }
                            }
                            else if (keysInParams[i] == "WebGL")
                            {
                                if (LgBaseClass.IsWebGL())
                                {
                                    platformOverrideDictionary = gameTunableDictionary.GetNode<LgJsonDictionary>(keysInParams[i]);
                                }
                            }
                            else if (keysInParams[i] == "Android")
                            {
                                if (LgBaseClass.IsGooglePlay())
                                {
                                    platformOverrideDictionary = gameTunableDictionary.GetNode<LgJsonDictionary>(keysInParams[i]);
                                }
                            }
                            else if (keysInParams[i] == "Amazon")
                            {
                                if (LgBaseClass.IsAmazon())
                                {
                                    platformOverrideDictionary = gameTunableDictionary.GetNode<LgJsonDictionary>(keysInParams[i]);
                                }
                            }
                            else if (keysInParams[i] == "Ios")
                            {
                                if (LgBaseClass.IsIos())
                                {
                                    platformOverrideDictionary = gameTunableDictionary.GetNode<LgJsonDictionary>(keysInParams[i]);
                                }
                            }
                            else
                            {
                                object value = gameTunableDictionary.GetObject(keysInParams[i]);
                                if (value != null)
                                {
                                    ApplyGameParam(keysInParams[i], value);
                                }
							}
                        }
                        //apply platform specific overrides
                        if (platformOverrideDictionary != null && !platformOverrideDictionary.IsNullOrEmpty())
                        {
                            // Platform overrides go through the same ApplyGameParam path, so they
                            // can also carry "Sheet" row overrides.
                            string[] keysInPlatformOverride = platformOverrideDictionary.GetKeys();
                            for (int i = 0; i < keysInPlatformOverride.Length; i++)
                            {
                                object value = platformOverrideDictionary.GetObject(keysInPlatformOverride[i]);
                                if (value != null)
                                {
                                    ApplyGameParam(keysInPlatformOverride[i], value);
                                }
                            }
                        }
                    }

                    // A user counts as a dev when the "IsDevMode" tunable is set or the game runs
                    // in the editor. ServerMessageState can also mark dev users later by device
                    // id.
                    if( Bbh.GameTunables.GetValue<bool>("IsDevMode") )
                    {
                        Bbh.bIsDevUser = true;
                    }

                    if (LgBaseClass.IsEditor())
                    {
                        Bbh.bIsDevUser = true;
                    }

                    parentFsm._DevDevices = buildInfoAccessor.GetValue<string>("DevDevices", string.Empty);
                    // Each store platform looks for its own message key and falls back to
                    // "ServerMessage" otherwise. The fallback covers web, WebGL and the editor.
                    string searchKey = "ServerMessage";
                    if (LgBaseClass.IsIos())
                    {
                        searchKey = "ServerMessageIos";
                    }
                    else if (LgBaseClass.IsGooglePlay())
                    {
                        searchKey = "ServerMessageAndroid";
                    }
                    else if (LgBaseClass.IsAmazon())
                    {
                        searchKey ="ServerMessageAmazon";
                    }
                    
                    // When there is no accessor data, or the key is empty, an empty message is
                    // created. It reads as disabled and non-blocking, so the later states skip the
                    // popup.
                    if(buildInfoAccessor.IsNullState() || buildInfoAccessor.GetVersionDataNode( searchKey).IsNullOrEmpty())
                    {
                        _serverMessage = LgJsonNode.Create<ServerMessage>( LgJsonNode.Permissions.Full);
                    }
                    else
                    {
                        _serverMessage = LgJsonNode.DownCast<ServerMessage>(buildInfoAccessor.GetVersionDataNode( searchKey), LgJsonNode.Permissions.ReadOnly); 
                        LgBaseClass.LogWarning("server message: " + _serverMessage.Serialize());
                    }

                    // The store overrides are lowercased here, so any comparison against them must
                    // lowercase too.
                    StoreData.DisabledOverride = Bbh.GameTunables.GetValue<string>("StoreDisabledOverride", string.Empty).ToLower();
                    StoreData.EnabledOverride = Bbh.GameTunables.GetValue<string>("StoreEnabledOverride", string.Empty).ToLower();
                    Bbh.DisabledShareStories = Bbh.GameTunables.TryGetValue<string>("DisabledShareStories", string.Empty).ToLower();
                    Bbh.LeaderboardId_StarsEarned = Bbh.GameTunables.TryGetValue<string>("LeaderboardId_StarsEarned", "StarsEarned");
                    Bbh.LeaderboardId_HuntsPlayed = Bbh.GameTunables.TryGetValue<string>("LeaderboardId_HuntsPlayed", "HuntsPlayed");
                    Bbh.LeaderboardId_PlayerLevel = Bbh.GameTunables.TryGetValue<string>("LeaderboardId_PlayerLevel", "PlayerLevel");
                    Bbh.LeaderboardId_HuntScore = Bbh.GameTunables.TryGetValue<string>("LeaderboardId_HuntScore", "HuntScore");
                    Bbh.LeaderboardId_SafariTrophy= Bbh.GameTunables.TryGetValue<string>("LeaderboardId_SafariPoints", "SafariPoints");

                    // UpdatePlayFabStats reads this flag. Reporting stays on unless the tunable
                    // turns it off.
                    Bbh.LeaderboardReportingEnabled = Bbh.GameTunables.TryGetValue<bool>("EnableLeaderboardReporting", true);

                    // The state change happens only on the success path, so a failed fetch never
                    // moves on to bundle loading.
                    SwapState(new StartBundleHelperFsmState());
                }
            }

            /// <summary>
            /// Primitive values overwrite the tunable of the same key. Dictionary values under a
            /// key that starts with "Sheet" are merged row by row into _OverrideSheets. Any other
            /// dictionary is only logged.
            /// </summary>
            private void ApplyGameParam(string key, object value)
            {
                if (value != null && LgJsonNode.IsPrimitiveType(value.GetType()))
                {
                    Bbh.GameTunables.SetValue(key, value);
                }
                else
                {
                    LgJsonDictionary dictionaryValue = value as LgJsonDictionary;
                    if (dictionaryValue != null)
                    {
                        if (key.StartsWith("Sheet"))
                        {
                            LgJsonDictionary sheetTogetherOverride = null;
                            _OverrideSheets.TryGetValue(key, out sheetTogetherOverride);
                            if( sheetTogetherOverride == null)
                            {
                                sheetTogetherOverride = LgJsonNode.Create<LgJsonDictionary>(LgJsonNode.Permissions.Full);
                                _OverrideSheets.Add(key, sheetTogetherOverride);
                            }
                            
                            string[] keys = dictionaryValue.GetKeys();
                            for(int i =0; i < keys.Length; i++)
                            {
                                // A row that already exists is removed and then set again. So a
                                // later override replaces the whole row rather than merging its
                                // fields, and a row sent by both the general and the platform node
                                // ends up with the platform's version.
                                if(sheetTogetherOverride.Contains(keys[i]))
                                {
                                    sheetTogetherOverride.Remove(keys[i]);
                                }

                                sheetTogetherOverride.SetNode(keys[i],dictionaryValue.GetNode<LgJsonDictionary>(keys[i]));
                            }

                        }
                        else
                        {
                            LgBaseClass.LogError("not sure what to do with this: " + dictionaryValue.Serialize());
                        }
                    }
                }
            }

            protected override void ExitState()
            {
                base.ExitState();

                parentFsm.LoadingProfiler.EndSample("GetServerSerializedState");
            }
        }

        private class StartBundleHelperFsmState : BaseState
        {
            /// <summary>
            /// Creates the bundle helper and waits for it to report that the GUI bundle is loaded.
            /// The login helper starts at the same time unless the server message is both enabled
            /// and blocking.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();
                
                parentFsm.LoadingProfiler.StartSample("StartingBundleLoginHelperFsms");
                parentFsm.TrackLoadingProgress("StartBLHelperFsms");
                parentFsm._bundleHelper = new MainFsmBundleHelper(parentFsm);
                AddMessageHandler<MainFsmBundleHelper.BbhBundlerHelperMessages.LoadedGuiBundle>(LoadedHandler);

                // This condition comes down to "not (enabled and blocking)". A blocking message
                // therefore holds login back until the player is past the popup, and
                // StartLoginHelperFsmState creates the helper then.
                if (!CurrentServerMessage.IsEnabled || (CurrentServerMessage.IsEnabled && !CurrentServerMessage.IsBlocking))
                {
                    parentFsm._loginHelper = new MainFsmLoginHelper(parentFsm);
                }
            }

            /// <summary>
            /// Moving on needs only the GUI bundle. The other bundles can keep loading in the
            /// background through the helper.
            /// </summary>
            private void LoadedHandler(MainFsmBundleHelper.BbhBundlerHelperMessages.LoadedGuiBundle obj)
            {
                SwapState(new SetupGuiState());
                parentFsm.LoadingProfiler.EndSample("StartingBundleLoginHelperFsms");
            }
        }

        private class SetupGuiState : BaseState
        {
            /// <summary>
            /// Sets up screen sizing, audio listening, the UI root and the shared overlays: the
            /// menu background, the transaction bar, hints, toasts, board transitions and the
            /// screen blocker. It then creates the fatal-error FSM. Everything here needs the GUI
            /// bundle, which the previous state waited for.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                parentFsm.TrackLoadingProgress("SetupGuiState");

                parentFsm.LoadingProfiler.StartSample("SetupGuiState");

                SetScreenResolution();

                // The audio listener FSM is created here, so mute toggles from the browser only
                // work from this point.
                mainCameraAudioListener = Camera.main.GetComponent<AudioListener>();
                AudioFsm = BbhAudioListenerFsm.Create();

                _SplashSpinner = GameObject.Find("SplashSpinner");

                UnityEngine.Object obj = AssetManager.LoadObjectFromAssetBundle(BundleName_Gui, "UIRoot", typeof(GameObject));
                parentFsm._UiRoot = AssetManager.InstantiatePrefab(obj);

                // The screen root is looked up by a fixed UID in the newly created UI hierarchy.
                // It must exist, because the code below parents objects under it without a null
                // check.
                _UiScreenRoot = AssetManager.FindGameObjectByUID(0x53FFAF93);

                GameObject menuBg = LgBaseClass.GameObjectFindChild(_UiScreenRoot, "MenuBg");
                // The menu background is added only when the UI root does not already contain one.
                // It gets an identity local transform under the screen root.
                if(menuBg == null)
                {
                    UnityEngine.Object menuBgObject = AssetManager.LoadObjectFromAssetBundle(BundleName_Gui, "MenuBg", typeof(GameObject));
                    menuBg = AssetManager.InstantiatePrefab(menuBgObject);
                    menuBg.transform.parent = _UiScreenRoot.transform;

                    //add it so it is a child of ui root but just above the current current screen
                    menuBg.transform.localPosition = Vector3.zero;
                    menuBg.transform.localRotation = Quaternion.identity;
                    menuBg.transform.localScale = Vector3.one;
                }

                // A single transaction bar is kept globally in Bbh.TransactionBar. It is moved to
                // the "GUI_Engine" layer so the GUI camera renders it, and it starts hidden until
                // something turns it on.
                UnityEngine.Object transactionloadingbarObj = AssetManager.LoadObjectFromAssetBundle(BundleName_Gui, "TransactionLoadingBar", typeof(GameObject));
                Bbh.TransactionBar = AssetManager.InstantiatePrefab(transactionloadingbarObj);
				Bbh.TransactionBar.transform.parent = _UiScreenRoot.transform;

                //add it so it is a child of ui root but just above the current current screen
				Bbh.TransactionBar.transform.localPosition = Vector3.zero;
				Bbh.TransactionBar.transform.localRotation = Quaternion.identity;
				Bbh.TransactionBar.transform.localScale = Vector3.one;

                int LayerValue = LayerMask.NameToLayer("GUI_Engine");
                NGUITools.SetLayer ( Bbh.TransactionBar, LayerValue );

                Bbh.TransactionBar.SetActive(false);

                BbhCharacterHintFsm.Create();

                BbhToastPopupFsm.Create();

                Bbh.BoardTransition = new BbhBoardTransitionFsm();

                BbhScreenBlockerFsm.Create();

                SwapState(new CreateHelperFsmsState());
            }

            /// <summary>
            /// The screen size class starts as Default. On mobile it becomes Small when either
            /// physical side of the screen measures under 5 inches. The first pixel size seen is
            /// saved once and used again to reset the resolution.
            /// </summary>
            private void SetScreenResolution()
            {
                Bbh.ScreenSize = ScreenSize.Default;
                // The original pixels are captured only while their x is still zero, so later
                // calls keep the first size seen.
                if (Bbh.OriginalScreenPixels.x == 0)
                {
                    Bbh.OriginalScreenPixels = new Vector2(Screen.width, Screen.height);
                    LgBaseClass.LogError("Saved Screen Size: (" + Bbh.OriginalScreenPixels.x +" x "+  Bbh.OriginalScreenPixels.y + ")");
                }

                if (LgBaseClass.IsMobile())
                {
                    //Check max size
                    int maxWidth = Screen.width;
                    int maxHeight = Screen.height;

                    foreach (Resolution resolution in Screen.resolutions)
                    {
                        if (resolution.width > maxWidth)
                        {
                            maxWidth = resolution.width;
                        }
                        if (resolution.height > maxHeight)
                        {
                            maxHeight = resolution.height;
                        }
                    }

                    Screen.SetResolution((int)Bbh.OriginalScreenPixels.x, (int)Bbh.OriginalScreenPixels.y, true);
                    float dpi = GetDPI();

                    // Pixels are divided by DPI to get inches. For example, 1280x720 at 320 dpi
                    // gives 4 x 2.25 inches. That is under 5, so the size class becomes Small.
                    Bbh.ScreenDimensions = new Vector2(Screen.width / dpi, Screen.height / dpi);

                    if (Bbh.ScreenDimensions.x < 5 || Bbh.ScreenDimensions.y < 5)
                    {
                         Bbh.ScreenSize= ScreenSize.Small;
                    }
                }

                float DPI = Screen.dpi;
                float height = Screen.height;
                float width = Screen.width;
                float aa = GetDPI();
                LgBaseClass.LogError("Current Resolution : " + Screen.currentResolution);
                Resolution[] resolutions = Screen.resolutions;

                foreach (Resolution res in resolutions)
                {
                    LgBaseClass.LogError(res.width + "x" + res.height + "");
                }
            }

            /// <summary>
            /// Screen.dpi is 0 when the platform cannot report it. The fallback of 160 keeps the
            /// inch calculation from dividing by zero.
            /// </summary>
            private float GetDPI()
            {
                float dpiFallback = 160;
                return Screen.dpi == 0 ? dpiFallback : Screen.dpi;
            }

            protected override void ExitState()
            {
                base.ExitState();

                parentFsm.LoadingProfiler.EndSample("SetupGuiState");
            }
        }
         
        private class CreateHelperFsmsState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                // From here on, fatal exceptions and fatal states broadcast a message to this
                // listener instead of being handled directly.
                parentFsm._FatalErrorsFsm = new FatalErrorsFsm(parentFsm);

                SwapState(new InitBbhDataState());
            }
        }

        private class InitBbhDataState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                parentFsm.TrackLoadingProgress("InitBbhData");

                // Bbh.Init runs only after the GUI and the fatal-error listener exist, so any
                // errors it reports can be shown on screen.
                Bbh.Init();

                SwapState(new ServerMessageState());
            }
        }

        private class ServerMessageState : BaseState
        {
            /// <summary>
            /// Resets the seen flag and defers all work to the first frame update.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();
                parentFsm.TrackLoadingProgress("ServerMsg");

                Bbh.SeenServerMessage = false;
                parentFsm.LoadingProfiler.StartSample("ServerMessageState");


                SetFrameUpdateHandler(WaitForFbLogin);
            }
            private void WaitForFbLogin()
            {
                // Any device whose id appears anywhere in the DevDevices text becomes a dev user.
                // Other devices log their id so it can be added.
                if (parentFsm._DevDevices.Contains(Core.GetDeviceUniqueId()))
                {
                    Bbh.bIsDevUser = true;
                }
                else
                {
                    LgBaseClass.LogError("You are not a dev user - if you'd like to be add your device id to the servermessage: " + Core.GetDeviceUniqueId());
                }

                // Clearing the handler makes this check run only once.
                SetFrameUpdateHandler(null);

                // Only a message that is both enabled and blocking is shown here. Otherwise
                // SwapState(null) runs, and ExitState sends the machine on to login.
                if (CurrentServerMessage.IsEnabled && CurrentServerMessage.IsBlocking)
                {
                    ShowServerMessage();
                }
                else
                {
                    SwapState (null);
                }
            }

            /// <summary>
            /// Picks the button texts and the modal flag from the message, then shows the dialog
            /// and waits for a click. In this flow it is only called for blocking messages. With an
            /// external link, Button1 uses the message's text and devs get a second "DevUser"
            /// button. Without a link, non-devs get no button text at all, and devs get "DevUser"
            /// as Button1.
            /// </summary>
            private void ShowServerMessage()
            {
                string title = CurrentServerMessage.Title;
                string message = CurrentServerMessage.Message;
                bool hasLink = true;
                string Button1 = string.Empty;
                string Button2 = string.Empty;

                if (!CurrentServerMessage.IsBlocking)
                {
                    Button1 = CurrentServerMessage.Button1Text;
                    Button2 = CurrentServerMessage.Button2Text;
                }
                else if (CurrentServerMessage.IsBlocking && !string.IsNullOrEmpty(CurrentServerMessage.ExternalLink))
                {
                    hasLink = false;
                    Button1 = CurrentServerMessage.Button1Text;
                    if (Bbh.bIsDevUser)
                    {
                        Button2 = "DevUser";
                    }
                }
                else if (CurrentServerMessage.IsBlocking)
                {
                    Button2 = string.Empty;
                    if (Bbh.bIsDevUser)
                    {
                        Button1 = "DevUser";
                    }
                }
                else
                {
                    LgBaseClass.Assert(false, "Logic fallacy in if/else block. Should not be here.");
                }

                // makeModal is true except for the blocking-with-link case, which turns hasLink
                // false.
                Bbh.SeenServerMessage = true;
                bool makeModal = hasLink;
                BbhDialogPromptFsm.Create(title, message, Button1, Button2, true, makeModal);
                AddMessageHandler<BbhFsmMessages.Gui.PopupDialogueInteraction>(PopupResponseHandler);
            }

            /// <summary>
            /// Each branch repeats the case split of ShowServerMessage, so each button has the
            /// meaning it was given there.
            /// </summary>
            private void PopupResponseHandler(BbhFsmMessages.Gui.PopupDialogueInteraction m)
            {
                LgBaseClass.Log("PopupResponseHandler " + m.Serialize());

                // For a blocking message with a link, Button1 opens the link and keeps the player
                // on the message. Only Button2, the devs' "DevUser", continues loading. A link
                // containing "http" is opened as a URL; any other value is passed to the store
                // review page.
                if (CurrentServerMessage.IsBlocking && !string.IsNullOrEmpty(CurrentServerMessage.ExternalLink))
                {
                    if (m.ButtonClickType == BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button1 )
                    {
                        if (CurrentServerMessage.ExternalLink.Contains("http"))
                        {
                            LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>().OpenUrl(CurrentServerMessage.ExternalLink);
                        }
                        else
                        {
                            LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>().OpenReviewPage(CurrentServerMessage.ExternalLink,"Please Rate Big Buck Hunter!", "Hope you have been enjoying the game!", LgBaseClass.IsAmazon());
                        }
                    }
                    else if (m.ButtonClickType == BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button2)
                    {
                        SwapState(null);
                    }
                }
                else if (CurrentServerMessage.IsBlocking)
                {
                    // For a blocking message without a link, only Button1 continues, and that
                    // button is "DevUser", which only dev users are given.
                    if (m.ButtonClickType== BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button1)
                    {
                        SwapState(null);
                    }
                }
                else
                {
                    // Non-blocking messages always continue. If the message has a link, Button2
                    // opens it first.
                    if (!string.IsNullOrEmpty(CurrentServerMessage.ExternalLink))
                    {
                        if (m.ButtonClickType == BbhFsmMessages.Gui.GuiMessage.ButtonClickType.Button2)
                        {
                            if (CurrentServerMessage.ExternalLink.Contains("http"))
                            {
                                LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>().OpenUrl(CurrentServerMessage.ExternalLink);
                            }
                            else
                            {
                                LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>().OpenReviewPage(CurrentServerMessage.ExternalLink, "Please Rate Big Buck Hunter!", "Hope you have been enjoying the game!", LgBaseClass.IsAmazon());
                            }

                            SwapState(null);
                        }
                        else
                        {
                            SwapState(null);
                        }
                    }
                    else
                    {
                        SwapState(null);
                    }
                }
            }

            /// <summary>
            /// Every SwapState(null) in this state ends here, and this immediately enters
            /// StartLoginHelperFsmState. That makes the login step the fixed successor no matter
            /// which path left the message state.
            /// </summary>
            protected override void ExitState()
            {
                parentFsm.LoadingProfiler.EndSample("ServerMessageState");
                SwapState(new StartLoginHelperFsmState());
            }
        }

        private class StartLoginHelperFsmState : BaseState
        {
            /// <summary>
            /// Starts the login helper if the server message held it back. If it was already
            /// running and the server is authenticated, this moves straight on to metrics. In all
            /// cases it also waits for a LoginThirdPartyResponse to move on.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                parentFsm.TrackLoadingProgress("LoginHelper");

                parentFsm.LoadingProfiler.StartSample("WaitForLogin");
                if (parentFsm._loginHelper == null)
                {
                    parentFsm._loginHelper = new MainFsmLoginHelper(parentFsm);
                }
                else if (Bbh.Server.IsAuthenticated())
                {
                    SwapState(new InitMetricsState());
                }
                AddMessageHandler<BbhFsmMessages.Server.LoginThirdPartyResponse>(AuthenticatedHandler);
            }

            private void AuthenticatedHandler(BbhFsmMessages.Server.LoginThirdPartyResponse obj)
            {
                SwapState(new InitMetricsState());
            }

            protected override void ExitState()
            {
                base.ExitState();

                parentFsm.LoadingProfiler.EndSample("WaitForLogin");
            }
        }

        private class InitMetricsState : BaseState
        {
            public InitMetricsState()
                : base()
            {
            }

            BaseState _nextState;

            /// <summary>
            /// The next state is fixed as SetNotificationState. Each build-revision path below
            /// swaps to it once it is done.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                _nextState = new SetNotificationState();

                parentFsm.TrackLoadingProgress("InitMetrics");

                parentFsm.LoadingProfiler.StartSample("InitMetricsState");
                // The Mixpanel project depends on whether the server is production or dev, so
                // metrics from the two stay apart.
                if (Bbh.Server.IsProductionServer())
                {
                    MetricsManager.InitMixpanel ("BbhProductionNoFacebook", "Bbh", "YOUR_MIXPANEL_PRODUCTION_TOKEN");
                }
                else
                {
                    MetricsManager.InitMixpanel ("BbhDev", "Bbh", "YOUR_MIXPANEL_DEV_TOKEN");
                }

                // Dev users keep the default log level. Everyone else is lowered to Level_2.
                if (Bbh.bIsDevUser)
                {
                    //leave it as default, log everything
                }
                else
                {
                    LgBaseClass.SetLogLevel(LgBaseClass.LogLevel.Level_2);
                }
                Bbh.bFacebookEnabled = ILgFacebookManager.FacebookManager.IsLoggedIn();

                // The portal name is "editor" in the editor, "Facebook" for web and WebGL, or the
                // store name on mobile. It is attached to every later event as a super property.
                string portal= "editor";
                if( ! LgBaseClass.IsEditor() )
                {
                    if ( LgBaseClass.IsWeb() || LgBaseClass.IsWebGL() )
                    {
                        portal = "Facebook";
                    }
                    else if ( LgBaseClass.IsIos())
                    {
                        portal = "Apple";
                    }
                    else if ( LgBaseClass.IsGooglePlay())
                    {
                        portal = "GooglePlay";
                    }
                    else if ( LgBaseClass.IsAmazon())
                    {
                        portal = "Amazon";
                    }
                }
                MetricsManager.AddSuperProperty("Portal", portal);

                // Reporting begins under the server user id, so it must come after the login wait
                // in the previous state.
                MetricsManager.BeginReporting(Bbh.Server.UserId);

                MetricsManager.UserMetrics_Enabled( Core.GetParams().GetValue("UserMetricsEnabled",true));

                // Each event named in the "MetricsEventsToIgnore" tunable is suppressed. A missing
                // tunable gives null and ignores nothing.
                string[] ignoreTheseEvents = Bbh.GameTunables.TryGetAsStringArray("MetricsEventsToIgnore");
                if ( ignoreTheseEvents != null )
                {
                    for (int i=0; i < ignoreTheseEvents.Length; ++i)
                    {
                        MetricsManager.IgnoreEvent (ignoreTheseEvents [i]);
                    }
                }

                // Facebook users are profiled by their names and Facebook id. Mobile users without
                // Facebook get a platform-based name and the device name instead.
                if (ILgFacebookManager.FacebookManager.IsLoggedIn ())
                {
                    MetricsManager.UserMetrics_Set ("$first_name", ILgFacebookManager.FacebookManager.Me.FirstName, null);
                    MetricsManager.UserMetrics_Set ("$last_name", ILgFacebookManager.FacebookManager.Me.LastName, null);
                    MetricsManager.UserMetrics_Set ("FB_ID", ILgFacebookManager.FacebookManager.Me.Id, null);

                } else if (LgBaseClass.IsMobile ()) {
                    MetricsManager.UserMetrics_Set ("$first_name", Application.platform.ToString()+"_DeviceIdAccount", null);
                    MetricsManager.UserMetrics_Set ("$last_name", SystemInfo.deviceName, null);
                }

                Bbh.Metrics.UserMetrics_Set("uid", Bbh.Server.UserId);
                MetricsManager.UserMetrics_Add("Logins", 1);
                MetricsManager.AddSuperProperty("ProductVersion", Core.GetParams().GetValue("ProductVersion", "0.0.1"));
                MetricsManager.UserMetrics_Set("DevUser", Bbh.bIsDevUser);

                if( LgBaseClass.IsGooglePlay() )
                {
                    MetricsManager.UserMetrics_Set("HasUsedGooglePlay", true);
                }
                if( LgBaseClass.IsAmazon() )
                {
                    MetricsManager.UserMetrics_Set("HasUsedAmazon", true);
                }
                if( LgBaseClass.IsIos() )
                {
                    MetricsManager.UserMetrics_Set("HasUsedIos", true);
                }
                if( LgBaseClass.IsWeb() || LgBaseClass.IsWebGL() )
                {
                    MetricsManager.UserMetrics_Set("HasUsedWeb", true);
                }

                if (LgBaseClass.IsWeb() || LgBaseClass.IsWebGL())
                {
                    MetricsManager.AddSuperProperty("LgBrowserName", WebplayerManager.Browser);
                    MetricsManager.AddSuperProperty("LgBrowserVersion", WebplayerManager.BrowserVersion);

                }

                if (LgBaseClass.IsEditor())
                {
                    MetricsManager.AddSuperProperty("BuildRevision", "Editor");
                    SwapState(_nextState);
                }
                else if (LgBaseClass.IsWeb() || LgBaseClass.IsWebGL())
                {
                    // On web the revision is the last segment of the page URL with any ".unity3d"
                    // ending removed. For example, ".../BbhWeb_1234.unity3d" gives "BbhWeb_1234",
                    // which is also stored once as the acquisition source.
                    string[] urlBreakdown = Application.absoluteURL.Split(new char[] { '/', '\\' });
                    string revText = urlBreakdown[urlBreakdown.Length - 1];
                    if (revText.EndsWith(".unity3d"))
                    {
                        revText = revText.Substring(0, revText.Length - ".unity3d".Length);
                    }

                    LgBaseClass.LogError("parsed build rev: " + revText);
                    MetricsManager.AddSuperProperty("BuildRevision", revText);
                    //add the build reference so we know which cache they entered the game from
                    MetricsManager.UserMetrics_SetOnce("AquisitionSource", revText);

                    SwapState(_nextState);
                }
                else
                {
                    // Mobile reads buildinfo.txt asynchronously, so the state change waits for the
                    // file and happens in Handler.
                    MobileSetMetricsManagerRevision();

                }
            }

            private void MobileSetMetricsManagerRevision()
            {
                AssetManager.LoadStreamingAssetsFile("buildinfo.txt", true);
                AddMessageHandler<StreamingFileLoaded>(Handler);

            }

            /// <summary>
            /// Parses the revision the same way as GetServerSerializedState. It sets it as the
            /// "BuildRevision" super property and then moves on to notifications.
            /// </summary>
            private void Handler(StreamingFileLoaded obj)
            {
                string dataString = string.Empty;

                if (LgBaseClass.IsEditor())
                {
                    dataString = "{\r\n\t\"ProductName\":\"Big Buck Hunter\",\r\n\t\"DeployToProduction\":true,\r\n\t\"BuildRevision\":1447367391,\r\n\t\"ProductVersion\":\"1.3.7\"\r\n}";
                }
                else
                {
                    LgBaseClass.DebugAssert(!string.IsNullOrEmpty(obj.Contents), "Faild to load buildinfo.txt", 2);
                    dataString = obj.Contents;
                }

                if (dataString != null)
                {
                    dataString.Replace("[", string.Empty);
                    dataString.Replace("{", string.Empty);
                    dataString.Replace("]", string.Empty);
                    dataString.Replace("}", string.Empty);
                    string[] dataArray = dataString.Split(char.Parse(","));
                    for (int i = 0; i < dataArray.Length; i++)
                    {
                        if (dataArray[i].Contains("BuildRevision"))
                        {
                            string content = dataArray[i];
                            content = content.Replace("\"BuildRevision\":", string.Empty);
                            MetricsManager.AddSuperProperty("BuildRevision", content);
                        }
                    }

                    SwapState(_nextState);
                }
            }

            protected override void ExitState()
            {
                base.ExitState();

                parentFsm.LoadingProfiler.EndSample("InitMetricsState");
            }
        }

        private class SetNotificationState : BaseState
        {
            /// <summary>
            /// Both flags are read from the Core params on entry, and both default to true.
            /// SetNotificationTimes and RegisterNotifications use them to decide which channels get
            /// each reminder.
            /// </summary>
            private bool EnableFacebookNotifications;
            private bool EnableMobileNotifications;
            /// <summary>
            /// The Facebook notification priority. It defaults to 999 when
            /// "UserReengagmentNotificationPriority" is missing.
            /// </summary>
            private int priority;

            private string fbID = string.Empty;

            public SetNotificationState() : base()
            {}

            /// <summary>
            /// Clears old mobile and Facebook reminders, then schedules new ones once login has
            /// finished. If the login helper is already idle it schedules at once; otherwise it
            /// waits for LoginFinished.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                parentFsm.LoadingProfiler.StartSample("SetNotificationState");

                if (Bbh.GameTunables != null)
                {
                    EnableFacebookNotifications = LgCoreLoader.GetCore().GetParams().GetValue("FacebookNotificationsActive", true);
                    EnableMobileNotifications = LgCoreLoader.GetCore().GetParams().GetValue("MobileNotificationsActive", true);
                    priority = LgCoreLoader.GetCore().GetParams().GetValue("UserReengagmentNotificationPriority", 999);

                    // Mobile local notifications are only touched on real devices, never in the
                    // editor. Old ones are cancelled so the schedule below replaces them instead
                    // of stacking.
                    if (EnableMobileNotifications && LgBaseClass.IsMobile() && !LgBaseClass.IsEditor())
                    {
                        RegisterIOSNotifications();

                        ClearMobileNotifications();
                    }

                    if (EnableFacebookNotifications && ILgFacebookManager.FacebookManager.IsLoggedIn())
                    {
                        fbID = ILgFacebookManager.FacebookManager.Me.Id;
                        ClearFacebookNotifications();
                    }

                    // The handler is registered before the idle check, so a LoginFinished arriving
                    // later still advances the state.
                    AddMessageHandler<MainFsmLoginHelper.BbhLoginHelperMessages.LoginFinished>(LoginFinishedHandler);
                    if (parentFsm._loginHelper.IsNullState())
                    {
                        SetNotificationTimes();
                        SwapState(new LoadHelperFsmsState());
                    }
                }
            }

            private void LoginFinishedHandler(MainFsmLoginHelper.BbhLoginHelperMessages.LoginFinished obj)
            {
                SetNotificationTimes();
                SwapState(new LoadHelperFsmsState());
            }

            private void RegisterIOSNotifications()
            {
            }

            private void ClearFacebookNotifications()
            {
            }

            /// <summary>
            /// Cancels every local notification through the Prime31 manager.
            /// </summary>
            private void ClearMobileNotifications()
            {
                LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>().CancelAllLocalNotifications();
            }

            /// <summary>
            /// Builds the reminder schedule and registers each entry. Times are offsets in seconds
            /// from zero, because currentTime stays 0. Each reminder gets a random title from the
            /// list, except the first-day reminder and the tournament reminder, which use fixed
            /// text.
            /// </summary>
            void SetNotificationTimes()
            {
                if (EnableMobileNotifications || EnableFacebookNotifications)
                {
                    List<NotificationType> allNotifications = new List<NotificationType>();

                    if (Bbh.bIsDevUser)
                    {
                    }

                    allNotifications.Add(NotificationType.DaysOut_1);

                    allNotifications.Add(NotificationType.DaysOut_2);
                    allNotifications.Add(NotificationType.DaysOut_3);
                    allNotifications.Add(NotificationType.DaysOut_4);
                    allNotifications.Add(NotificationType.DaysOut_5);
                    allNotifications.Add(NotificationType.DaysOut_10);
                    allNotifications.Add(NotificationType.DaysOut_15);
                    allNotifications.Add(NotificationType.DaysOut_20);
                    allNotifications.Add(NotificationType.DaysOut_25);
                    allNotifications.Add(NotificationType.DaysOut_30);
                    allNotifications.Add(NotificationType.DaysOut_35);
                    allNotifications.Add(NotificationType.DaysOut_40);
                    allNotifications.Add(NotificationType.DaysOut_50);
                    allNotifications.Add(NotificationType.DaysOut_60);
                    allNotifications.Add(NotificationType.TournamentResults);

                    List<string> titles = new List<string>();

                    titles.Add("There are to many bucks, we need you!");
                    titles.Add("A monster buck was just spotted!");
                    titles.Add("Come help Pappy with his jugs!");
                    titles.Add("A rare White Fox was spotted!");
                    titles.Add("A rare Red Cardinal was spotted!");
                    titles.Add("Come help Pappy with all these critters!");
                    titles.Add("Some Elk were spotted to the west!");
                    titles.Add("Help! Pappy made to many jugs!");
                    titles.Add("This week's tournament is heating up!");


                    for (int i = 0; i < allNotifications.Count; i++)
                    {
                        NotificationType type = allNotifications[i];
                        long timestamp = 0;
                        string titleTxt = titles[LgRandom.RandomInt(0, titles.Count-1)];
                        string subtitleTxt = "Come back and play!";
                        string tickerTxt = string.Empty;

                        // One day is 60*60*24 = 86400 seconds. DaysOut_3, for example, gets 3 x
                        // 86400 = 259200.
                        long oneDay = 60 * 60 * 24;

                        double currentTime = 0;

                        switch (type)
                        {
                            case NotificationType.Test:
                                titleTxt = "Title test " + (i + 1);
                                tickerTxt = "Ticker test " + (i + 1);
                                timestamp = (long)(currentTime + (i * 60));
                                break;

                            case NotificationType.DaysOut_1:
                                titleTxt = "Come back and hunt!";
                                tickerTxt = string.Empty;
                                timestamp = (long)(currentTime + oneDay);
                                break;

                            case NotificationType.DaysOut_2:
                                timestamp = (long)(currentTime + (oneDay * 2));
                                break;

                            case NotificationType.DaysOut_3:
                                timestamp = (long)(currentTime + (oneDay * 3));
                                break;

                            case NotificationType.DaysOut_4:
                                timestamp = (long)(currentTime + (oneDay * 4));
                                break;

                            case NotificationType.DaysOut_5:
                                timestamp = (long)(currentTime + (oneDay * 5));
                                break;

                            case NotificationType.DaysOut_10:
                                timestamp = (long)(currentTime + (oneDay * 10));
                                break;

                            case NotificationType.DaysOut_15:
                                timestamp = (long)(currentTime + (oneDay * 15));
                                break;

                            case NotificationType.DaysOut_20:
                                timestamp = (long)(currentTime + (oneDay * 20));
                                break;

                            case NotificationType.DaysOut_25:
                                timestamp = (long)(currentTime + (oneDay * 25));
                                break;

                            case NotificationType.DaysOut_30:
                                timestamp = (long)(currentTime + (oneDay * 30));
                                break;

                            case NotificationType.DaysOut_35:
                                timestamp = (long)(currentTime + (oneDay * 35));
                                break;

                            case NotificationType.DaysOut_40:
                                timestamp = (long)(currentTime + (oneDay * 40));
                                break;

                            case NotificationType.DaysOut_50:
                                timestamp = (long)(currentTime + (oneDay * 50));
                                break;

                            case NotificationType.DaysOut_60:
                                timestamp = (long)(currentTime + (oneDay * 60));
                                break;

                            case NotificationType.TournamentResults:
                                titleTxt = "Tournament Results are in!";
                                subtitleTxt = "Come collect your rewards!";
                                // The tournament reminder fires after the days left in the
                                // tournament. If that is 0, the timestamp is 0 and
                                // RegisterNotifications skips it.
                                timestamp = (long)(currentTime + (oneDay * Bbh.DaysLeftInTournament));
                                break;

                            default:
                                LgBaseClass.DebugAssert(false, "Add support for this notification: " + type);
                                break;
                        }

                        RegisterNotifications(timestamp, titleTxt, subtitleTxt, tickerTxt);

                    }
                }
            }

            /// <summary>
            /// Only positive timestamps are registered. Each one goes to mobile local
            /// notifications, to Facebook through the server, or to both, depending on the flags
            /// and the Facebook login.
            /// </summary>
            private void RegisterNotifications(long timeStamp, string titleTxt, string subtitleTxt, string tickerTxt)
            {
                if (timeStamp > 0)
                {
                    if (EnableMobileNotifications)
                    {
                        LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>().RegisterLocalNotification(string.Empty, titleTxt, subtitleTxt, timeStamp, tickerTxt);
                    }
                    if (EnableFacebookNotifications && ILgFacebookManager.FacebookManager.IsLoggedIn())
                    {
                        string body = titleTxt + " " + subtitleTxt;

                        // The Facebook body joins the title and subtitle. The timestamp is cast to
                        // int, and 24*60*60 = 86400 is passed alongside it.
                        Bbh.Server.RegisterFacebookNotification(
                            fbID,
                            body,
                            (int)timeStamp,
                            24 * 60 * 60,
                            priority,
                            string.Empty,
                            "reengagement",
                            "user_comeback");
                    }
                }
            }

            protected override void ExitState()
            {
                base.ExitState();

                parentFsm.LoadingProfiler.EndSample("SetNotificationState");
            }
        }

        private class LoadHelperFsmsState : BaseState
        {
            /// <summary>
            /// Loads and starts the gameplay helpers: the leaderboard, the ad networks, AppsFlyer,
            /// player and quest progression, friends, the area updater and the score-reset tracker.
            /// It also adds any seasonal effects, sets the fast-play and linear-map flags, and
            /// opens the title screen.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                parentFsm.LoadingProfiler.StartSample("LoadHelperFsmsState");
                parentFsm.TrackLoadingProgress("LoadHelperFsms");

                IBbhLeaderboardManager.Load();

                ILgFyberManager.Load();
                IBbhMediabrixManager.Load();
                IBbhSupersonicManager.Load();

                // Fyber needs the PlayFab id, which is only known after the login wait. Its ad
                // settings come from tunables, with defaults for the ids.
                ILgFyberManager.FyberManager.Initialize(
                    Bbh.GameTunables.GetValue<string>("BbhFyberAndroidAppId", "YOUR_FYBER_APP_ID"),
                    Bbh.GameTunables.GetValue<string>("BbhFyberAndroidToken", "YOUR_FYBER_TOKEN"),
                    ILgPlayfabManager.PlayfabManager.PlayfabId,
                    Bbh.GameTunables.GetValue<bool>("BbhFyberDebugLogs"),
					Bbh.GameTunables.GetValue<int>("BbhUnityAdDisplayPercentage"),
					Bbh.GameTunables.GetValue<string>("BbhUnityAdsAndroidAppId", "YOUR_UNITY_ADS_APP_ID"));

                ILgAppsFlyerManager.Load();

                ILgAppsFlyerManager.AFManager.Initialize(
                    Bbh.GameTunables.GetValue<string>("BbhAndroidPackageName", "com.example.huntinggame"),
                    Bbh.GameTunables.GetValue<string>("BbhAppsFlyerDevKey", "YOUR_APPSFLYER_DEV_KEY"),
                    Bbh.GameTunables.GetValue<bool>("BbhAppsFlyerDebugLogs"));

                // Player progression must exist before the fast-play flag is recorded below, and
                // before MenuModeState queries it.
                Bbh.PlayerProgression = new BbhPlayerProgressionFsm();

                if (parentFsm.bNeedToSet_ShowFastPlaySwitch)
                {
                    Bbh.PlayerProgression.SetHasHappened (BbhPlayerProgressionFsm.OneTimeEvent.NeedToSeeFastPlaySwitch);
                }



                Bbh.QuestProgression = new BbhQuestProgressionFsm();
                BbhFriendsFsm.Create();

                Bbh.AreaFsm = new BbhAreaUpdaterFsm();
                parentFsm._ScoreResetTrackerFsm = new ScoreResetTrackerFsm();


                if (Bbh.GameTunables.GetValue<bool>("Enable4thJulyEffects"))
                {
                    BbhFireworksEffectsFsm.Create();
                }
                if (Bbh.GameTunables.GetValue<bool>("EnableHalloweenEffects"))
                {
                    BbhHalloweenEffectsFsm.Create();
                }
                if (Bbh.GameTunables.GetValue<bool>("EnableChristmasEffects"))
                {
                    BbhChristmasEffectsFsm.Create();
                }

                // Fast play is always on. The linear map is on only for players in the
                // "TestLinearMap" segment.
                Bbh._bEnableFastPlay=true;

                if (Bbh.CurrentPlayer.Segment == BbhMainFsm.Segment_LinearMap)
                {
                    Bbh._bEnableLinearMap=true;
                }
                else
                {
                    Bbh._bEnableLinearMap=false;
                }

                parentFsm.LoadingProfiler.EndSample("LoadHelperFsmsState");
                SwapState(new MenuModeState(BbhMenuModeFsm.MenuMode.TitleScreen));
            }
        }

        private class MenuModeState : BaseState
        {
            /// <summary>
            /// The menu screen to open, passed to BbhMenuModeFsm on entry.
            /// </summary>
            private BbhMenuModeFsm.MenuMode _Menu;

            public MenuModeState(BbhMenuModeFsm.MenuMode menu)
                : base()
            {
                _Menu = menu;
            }

            /// <summary>
            /// Flags assets for unloading and sends the load profile once. It marks the load as
            /// successful, refreshes the player metrics, clears the splash and shows the seasonal
            /// effects. It then opens the menu and waits for a hunt, safari or minigame request.
            /// </summary>
            protected override void EnterState()
            {
                Bbh.bNeedToUnloadAssetsOnNextTransition = true;

                // Only the first entry has a profiler. Each sample becomes a property "LoadStep"
                // plus its name, with the milliseconds rounded, so a sample "InitState" of 1234.6
                // gives LoadStepInitState = 1235. Nulling the profiler keeps later menu entries
                // from reporting again.
                if (parentFsm.LoadingProfiler != null)
                {
                    parentFsm.LoadingProfiler.EndSample("TotalLoadTime");

                    string[] samples = parentFsm.LoadingProfiler.GetSampleNames();

                    for (int i = 0; i < samples.Length; i++)
                    {
                        MetricsManager.AddProperty("LoadStep" + samples[i], (int)Math.Round(parentFsm.LoadingProfiler.GetSample(samples[i])));
                    }
                    Bbh.Metrics.TrackEvent("ProfileAppLoading");

                    parentFsm.LoadingProfiler = null;
                }

                parentFsm._LoadSuccess = true;

                if (parentFsm._BuildVersionText != null)
                {
                    parentFsm._BuildVersionText.text = string.Empty;
                }

                parentFsm.TrackLoadingProgress("MenuMode");
                //sync up any metrics we might not have gotten in a more frequent interval
                Bbh.CurrentPlayer.Metrics.UpdateCurrencyMetrics();
                Bbh.CurrentPlayer.Metrics.UpdateUpgradesPurchased();
                Bbh.CurrentPlayer.Metrics.UpdateRecordKills();
                Bbh.CurrentPlayer.Metrics.UpdateHuntRecords();
                Bbh.CurrentPlayer.Metrics.UpdateStars();



                // An empty id hides every splash text.
                parentFsm.SetSplashText(string.Empty);

                if (LgBaseClass.IsMobile() && !Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasEverLoggedIntoMobile))
                {
                    Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.HasEverLoggedIntoMobile);
                }

                if (Bbh.FireworksEffectsFsm != null)
                {
                    Bbh.FireworksEffectsFsm.ShowEffects(true);
                }
                if (Bbh.HalloweenEffectsFsm != null)
                {
                    Bbh.HalloweenEffectsFsm.ShowEffects(true);
                }
                if (Bbh.ChristmasEffectsFsm != null)
                {
                    Bbh.ChristmasEffectsFsm.ShowEffects(true);
                }

                Bbh.CheckForDateRollOver();

                new BbhMenuModeFsm(_Menu);

                AddMessageHandler<BbhFsmMessages.MenuMode.StartHunt>(MessageHandler_Hunt);
                AddMessageHandler<BbhFsmMessages.MenuMode.StartSafari>(MessageHandler_Safari);
                AddMessageHandler<BbhFsmMessages.MenuMode.StartMinigame>(MessageHandler_Minigame);

                // Every OpenMenu is recorded, so MinigameModeState can later return to the menu
                // that was open.
                AddMessageHandler<BbhFsmMessages.MenuMode.OpenMenu>(MenuClosedHandler);

                IBbhOpenGraphManager.Load();
            }

            /// <summary>
            /// Each mode request waits 0.5 through DelaySwapState before its mode state begins.
            /// </summary>
            private void MessageHandler_Safari(BbhFsmMessages.MenuMode.StartSafari obj)
            {
                SwapState (new DelaySwapState(new SafariModeState(), 0.5f));
            }

            private void MenuClosedHandler(BbhFsmMessages.MenuMode.OpenMenu m)
            {
                parentFsm._LastMenuModeState = m.Menu;
            }

            private void MessageHandler_Minigame(BbhFsmMessages.MenuMode.StartMinigame obj)
            {
                // The minigame names its own return menu, which overrides the menu recorded from
                // OpenMenu.
                parentFsm._LastMenuModeState = obj.ReturnToMenu;
                SwapState(new DelaySwapState (new MinigameModeState (),0.5f));
            }

            private void MessageHandler_Hunt(BbhFsmMessages.MenuMode.StartHunt obj)
            {
                SwapState(new DelaySwapState(new HuntModeState(), 0.5f));
            }
                
            /// <summary>
            /// Hides the seasonal effects while away from the menu and saves the game on every exit
            /// from the menu.
            /// </summary>
            protected override void ExitState()
            {
                if( Bbh.FireworksEffectsFsm != null )
                {
                    Bbh.FireworksEffectsFsm.ShowEffects(false);
                }
                if( Bbh.HalloweenEffectsFsm != null )
                {
                    Bbh.HalloweenEffectsFsm.ShowEffects(false);
                }
                if( Bbh.ChristmasEffectsFsm != null )
                {
                    Bbh.ChristmasEffectsFsm.ShowEffects(false);
                }

                Bbh.Server.SaveGame();
            }
        }

        private class HuntModeState : BaseState
        {
            /// <summary>
            /// Spreads the changeover across frame updates, each 0.5 apart. First it flags
            /// unloading, then it runs a garbage collection, and finally it creates the hunt. This
            /// keeps the old menu's memory released before the hunt loads.
            /// </summary>
            protected override void EnterState()
            {
                DelayFrameUpdate(0.5f);

                SetFrameUpdateHandler(Unload);
            }

            private void Unload()
            {
                DelayFrameUpdate(0.5f);

                SetFrameUpdateHandler(Gargabe);

                Bbh.bNeedToUnloadAssetsOnNextTransition = true;
            }

            private void Gargabe()
            {
                DelayFrameUpdate(0.5f);

                SetFrameUpdateHandler(TheRest);

                GC.Collect();
            }

            /// <summary>
            /// Clearing the frame handler makes the hunt start only once. Its screen-closed message
            /// decides what comes next.
            /// </summary>
            private void TheRest()
            {
                SetFrameUpdateHandler(null);
                parentFsm.TrackLoadingProgress("HuntMode");
                Bbh.BoardTransition.SetForHunt(true);
                new BbhHuntModeFsm( Bbh.CurrentHunt.HuntInfo, false );
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler);
            }

            /// <summary>
            /// Only the hunt screen's own close counts. A replay goes through a fresh HuntModeState
            /// with the same delays; otherwise the machine returns to the hunt map.
            /// </summary>
            private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == LgObject.GetDefaultName<BbhHuntModeFsm>())
                {
                    if (Bbh.CurrentHunt.bGoingToReplay)
                    {
                        Bbh.BoardTransition.SetForHunt(true);
                        SwapState(new DelaySwapState( new HuntModeState (), 0.5f));
                    }
                    else
                    {
                        SwapState(new MenuModeState(BbhMenuModeFsm.MenuMode.HuntMapScreen));
                    }
                }
            }

            /// <summary>
            /// The cursor is restored and the game saved whenever the hunt state is left, replays
            /// included.
            /// </summary>
            protected override void ExitState()
            {
                Cursor.visible = true;
                Bbh.Server.SaveGame();
            }
        }

        private class SafariModeState : BaseState
        {
            /// <summary>
            /// Uses the same staged unload, collect and create sequence as HuntModeState, but
            /// creates the safari mode.
            /// </summary>
            protected override void EnterState()
            {
                DelayFrameUpdate(0.5f);

                SetFrameUpdateHandler(Unload);
            }

            private void Unload()
            {
                DelayFrameUpdate(0.5f);

                SetFrameUpdateHandler(Gargabe);

                Bbh.bNeedToUnloadAssetsOnNextTransition = true;
            }

            private void Gargabe()
            {
                DelayFrameUpdate(0.5f);

                SetFrameUpdateHandler(SafariMap);

                GC.Collect();
            }

            private void SafariMap()
            {
                SetFrameUpdateHandler(null);
                BbhSafariModeFsm.Create();
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(DoneHandler);
            }

            /// <summary>
            /// Closing the safari screen sets a flag to open the safari leaderboard, then returns
            /// to the hunt map after 0.5.
            /// </summary>
            private void DoneHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == LgObject.GetDefaultName<BbhSafariModeFsm>())
                {
                    LgBaseClass.LogError("Leaving safari state");
                    Bbh.bOpenSafariLeaderboard = true;
                    SwapState(new DelaySwapState(new MenuModeState(BbhMenuModeFsm.MenuMode.HuntMapScreen), 0.5f));
                }
            }
            protected override void ExitState()
            {
                Cursor.visible = true;
                Bbh.Server.SaveGame();
            }
        }

        private class MinigameModeState : BaseState
        {
            /// <summary>
            /// Unlike hunt and safari, the minigame starts at once, without the staged unload.
            /// </summary>
            protected override void EnterState()
            {
                Bbh.bNeedToUnloadAssetsOnNextTransition = true;

                parentFsm.TrackLoadingProgress("MinigameMode");

                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler);

                new BbhMinigameModeFsm(false);
            }

            /// <summary>
            /// Returns to the menu recorded in _LastMenuModeState. Only the hunt map and the lodge
            /// are handled; any other value hits a debug assert and the machine stays in this
            /// state.
            /// </summary>
            private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == LgObject.GetDefaultName<BbhMinigameModeFsm>())
                {
                    LgBaseClass.LogError("ClosingMenu Minigame");
                    switch (parentFsm._LastMenuModeState)
                    {
                        case BbhMenuModeFsm.MenuMode.HuntMapScreen:
                            SwapState(new MenuModeState(BbhMenuModeFsm.MenuMode.HuntMapScreen));
                            LgBaseClass.LogError("Hunt");
                            break;

                        case BbhMenuModeFsm.MenuMode.LodgeScreen:
                            SwapState(new MenuModeState(BbhMenuModeFsm.MenuMode.LodgeScreen));
                            LgBaseClass.LogError("Lodge");
                            break;

                        default:
                            LgBaseClass.DebugAssert(false, "Add support for this menu type: " + parentFsm._LastMenuModeState, 2);
                            break;
                    }
                }
            }

            protected override void ExitState()
            {
                Bbh.Server.SaveGame();
            }
        }

        private class ApplicationFatalErrorState : BaseState
        {
            private string _Error;

            public ApplicationFatalErrorState(string error)
            {
                _Error = error;
            }

            /// <summary>
            /// Before FatalErrorsFsm exists, the state reports the error itself. The editor gets a
            /// prompt; other builds track metrics and show a toast on mobile or a browser alert
            /// elsewhere. After that point it only broadcasts the error for the listener to show.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();
                parentFsm.TrackLoadingProgress("AppFatalError");

                if (parentFsm._FatalErrorsFsm == null)
                {
                    if (LgBaseClass.IsEditor())
                    {
                        LgBaseClass.EditorPromptUser("Fatal Error", "Got a fatal error, reload game: " + _Error, "Ok");
                    }
                    else
                    {
                        var parameters = new Dictionary<string, object>();
                        parameters.Add("ErrorMessage", _Error);
                        Bbh.Metrics.TrackFacebookEvent("FatalError", parameters);
                        Bbh.Metrics.AddProperty("FatalErrorMessage", _Error);
                        Bbh.Metrics.TrackEvent("FatalError");

                        if (LgBaseClass.IsMobile())
                        {
                            LgPrime31ManagerImpl prime31_manager = LgCoreLoader.GetCore().GetManager<LgPrime31ManagerImpl>();
                            prime31_manager.ShowToastMessage("Fatal Error", "Got a fatal error, reload game: " + _Error);
                        }
                        else
                        {
                            WebplayerManager.BrowserAlertDialog("Fatal error, please reload the application.");
                        }
                    }
                }
                else
                {
                    BroadcastMessage(BbhFsmMessages.Application.FatalError.Create(_Error));
                }
            }
        }

        //This fsm just checks the server occasionally for updates to reset the current highscores
        private class ScoreResetTrackerFsm: LgPersistentFsm
        {
            /// <summary>
            /// Makes the friends' "is playing" notifications go out once per tracker instance.
            /// </summary>
            private bool bFriendsReportOnce;

            /// <summary>
            /// Clears the reset flag that ServerCallback sets.
            /// </summary>
            public ScoreResetTrackerFsm() : base(null)
            {
                Bbh.WereHighscoresReset = false;
                SwapState(new TrackUpdateState());
            }

            private class TrackUpdateState: LgFsmState<ScoreResetTrackerFsm>
            {
                private int secondsBetweenChecks;

                /// <summary>
                /// Reads the check interval from the Core params, defaulting to 60. It polls for
                /// login first, and the reset replies arrive through ServerCallback.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    secondsBetweenChecks = Core.GetParams().GetValue("BbhSecondsBetweenHSChecks", 60);
                    SetFrameUpdateHandler(WaitForLogin);

                    AddMessageHandler<BbhFsmMessages.Server.LeaderboardLastResetResponse>(ServerCallback);
                }

                /// <summary>
                /// Checks every 0.5 until the server reports a login, then switches to the periodic
                /// query.
                /// </summary>
                private void WaitForLogin()
                {
                    DelayFrameUpdate(0.5f);

                    if( Bbh.Server != null && Bbh.Server.IsLoggedIn())
                    {
                        SetFrameUpdateHandler(QueryHighscoreResetTime);
                    }
                }

                /// <summary>
                /// Asks for the last reset time of the primary leaderboard, "Hunt_0002" by default,
                /// and waits secondsBetweenChecks before asking again.
                /// </summary>
                private void QueryHighscoreResetTime()
                {
                    DelayFrameUpdate(secondsBetweenChecks);
                    FrameUpdate();

                    LgBaseClass.Log("Querying server highscore reset time");
                    Bbh.Server.LeaderboardGetLastReset(parentFsm.InstanceId, Core.GetParams().GetValue("BbhPrimaryResetLeaderboard", "Hunt_0002"));

                    // Friend notifications are sent once the Facebook friend list is cached and
                    // non-empty. Each friend gets one with delay 0, 86400 and priority 20.
                    if (!parentFsm.bFriendsReportOnce &&  Bbh.GameTunables.GetValue<bool>("FacebookFriendNotifyEnabled", true))
                    {
                        if(ILgFacebookManager.FacebookManager.IsLoggedIn() && ILgFacebookManager.FacebookManager.CachedFriendList != null && ILgFacebookManager.FacebookManager.CachedFriendList.Count > 0)
                        {
                            parentFsm.bFriendsReportOnce = true;
                            for (int i = 0; i < ILgFacebookManager.FacebookManager.CachedFriendList.Count; i++)
                            {
                                Bbh.Server.RegisterFacebookNotification(
                                ILgFacebookManager.FacebookManager.CachedFriendList[i],
                                ILgFacebookManager.FacebookManager.Me.FirstName + " is playing Big Buck Hunter!",
                                0,
                                24 * 60 * 60,
                                20,
                                string.Empty,
                                "friends_playing",
                                "reengagement");
                            }
                        }

                    }
                }

                /// <summary>
                /// The stored area best scores are cleared only when they predate the server's last
                /// reset. Bbh.WereHighscoresReset is then set for other code to read.
                /// </summary>
                private void ServerCallback(BbhFsmMessages.Server.LeaderboardLastResetResponse m)
                {
                    if (Bbh.CurrentPlayer.HuntProgress.BestScores.ShouldResetAreaScores(m.LastResetTimestamp))
                    {
                        LgBaseClass.Log("Highscore reset time CAUSED ME TO RESET: " + m.LastResetTimestamp);
                        Bbh.WereHighscoresReset = true;
                        Bbh.CurrentPlayer.HuntProgress.BestScores.ResetAreaScores();
                    }
                    else
                    {
                        LgBaseClass.Log("Highscore reset time not causing a reset: " + m.LastResetTimestamp);
                    }
                }
            }
        }


        private class FatalErrorsFsm : LgPersistentFsm
        {
            private BbhMainFsm _Main;

            /// <summary>
            /// Keeps a reference to the main FSM for progress tracking and for stopping metrics,
            /// and starts listening at once.
            /// </summary>
            public FatalErrorsFsm(BbhMainFsm main) : base(null)
            {
                _Main = main;
                SwapState(new ListeningState());
            }

            //FSM States
            private class ListeningState : LgFsmState<FatalErrorsFsm>
            {
                protected override void EnterState()
                {
                    base.EnterState();
                    // The "FatalError" progress label is sent when the listener starts, not only
                    // when an error actually occurs.
                    parentFsm._Main.TrackLoadingProgress("FatalError");
                    AddMessageHandler<BelviMex.LgFsmMessages.NodeServerManagerMessages.FatalError>(NodeFatalHandler);
                    AddMessageHandler<BbhFsmMessages.Application.FatalError>(AppFatalError);
                    AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
                }

                /// <summary>
                /// Any application fatal error first takes the server offline and then shows the
                /// reload screen.
                /// </summary>
                private void AppFatalError(BbhFsmMessages.Application.FatalError obj)
                {
                    Bbh.Server.GoOffline();
                    ShowFatal(obj.ErrorMessage);
                }

                private void NodeFatalHandler(BelviMex.LgFsmMessages.NodeServerManagerMessages.FatalError obj)
                {
                    Bbh.Server.GoOffline();
                    // An unknown account, an invalid token or a received fatal error are treated
                    // as an expired session and get the "Timed Out" screen. Every other server
                    // error gets the general fatal screen.
                    if (obj.ErrorCode == ILgNodeServerManager.ServerErrorCodes.AccountDoesNotExist ||
                        obj.ErrorCode == ILgNodeServerManager.ServerErrorCodes.InvalidSecurityToken ||
                        obj.ErrorCode == ILgNodeServerManager.ServerErrorCodes.Received_FatalError)
                    {
                         Bbh.Metrics.AddProperty("ErrorMessage", obj.ErrorMessage);
                         Bbh.Metrics.TrackEvent("SessionError");
                        SwapState(new SessionErrorState());
                    }
                    else
                    {
                        ShowFatal(obj.ErrorMessage);
                    }
                }

                /// <summary>
                /// Tracks the error, shows a reload screen that includes the error text, and stops
                /// metrics reporting after a DelayFrameUpdate of 15. The events tracked here are
                /// therefore sent before reporting stops.
                /// </summary>
                private void ShowFatal(string error)
                {
                    Dictionary<string,object> parameters = new Dictionary<string, object>();
                    parameters.Add("ErrorMessage", error);
                    Bbh.Metrics.TrackFacebookEvent("FatalError", parameters);
                    Bbh.Metrics.AddProperty("FatalErrorMessage", error);
                    Bbh.Metrics.TrackEvent("FatalError");

                    string message = "A fatal error was encountered attempting to communicate with the server. Please reload the application. " + "\n\n[b]" + error + "[/b]";
                    LgBaseClass.LogError("FATAL ERROR BLOCKING APPLICATION: " + message);
                    BbhFatalErrorScreenFsm.Create("Fatal Error",message , "RELOAD", string.Empty, false);

                    DelayFrameUpdate(15);
                    SetFrameUpdateHandler(StopReporting);
                }

                private void StopReporting()
                {
                    parentFsm._Main.MetricsManager.StopReporting();
                    SetFrameUpdateHandler(null);
                }

                /// <summary>
                /// Closing the fatal screen, by its "RELOAD" button or otherwise, reloads the
                /// "BbhMain" core.
                /// </summary>
                private void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m)
                {
                    if (m.ScreenName == LgObject.GetDefaultName<BbhFatalErrorScreenFsm>())
                    {
                        LgCoreLoader.ReloadCore("BbhMain");
                    }
                }
            }

            private class SessionErrorState : LgFsmState<FatalErrorsFsm>
            {
                /// <summary>
                /// Shows a "Timed Out" reload screen. Closing it reloads the "BbhMain" core, just
                /// as in ListeningState.
                /// </summary>
                protected override void EnterState()
                {
                    base.EnterState();
                    AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosed);
                    BbhFatalErrorScreenFsm.Create("Timed Out", "Your session has timed out,\nplease reload the game.", "RELOAD", string.Empty, true);
                }

                private void ScreenClosed(BbhFsmMessages.Gui.ScreenClosed m)
                {
                    if (m.ScreenName == LgObject.GetDefaultName<BbhFatalErrorScreenFsm>())
                    {
                        LgCoreLoader.ReloadCore("BbhMain");
                    }
                }
            }
        }
    }
}
