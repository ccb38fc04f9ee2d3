using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;
using BbhGame;
using BelviMex;
using BelviMex.CoreClasses;
using GameServer;
using UnityEngine;
using static BelviMex.LgFsmMessages;

namespace Tests
{
    /// <summary>
    /// Runs the game's boot as the program joins it, for tests of the game's jobs:
    /// <list type="bullet">
    /// <item>a temp copy of the shipped StreamingAssets and Resources (the game project copies them to
    /// the output folder) whose workbook's EngineParams point every server at an in-process
    /// GameServerHost on a free loopback port;</item>
    /// <item>the engine's paths set to that copy (dataPath is the copy's root, persistentDataPath a
    /// fresh folder in it), a new device id, the objects of the main scene the boot finds by name, then a scene object
    /// with BbhCoreLoader, added as the engine adds it when the scene loads;</item>
    /// <item>frames, through <see cref="RunUntil"/> / <see cref="RunFor"/>.</item>
    /// </list>
    /// Two things no art-less run can do are done the way the program leaves them:
    /// <list type="bullet">
    /// <item>the device's store (LgDeviceData) already holds the answer to the game's first-run
    /// Facebook prompt (a CharacterPopup; see <see cref="FacebookAnswer"/>);</item>
    /// <item>the main fsm stops in SetupGuiState, whose GUI root is in the authored UIRoot prefab; the
    /// fixture then moves it on to the state SetupGuiState ends with (CreateHelperFsmsState), once, so
    /// the program's own states make the tables, metrics and the rest the login counts on.</item>
    /// </list>
    /// After the login the main fsm runs LoadHelperFsmsState (leaderboards, Fyber, AppsFlyer,
    /// progression, quests, friends, area updater, score-reset tracker) and stops in MenuModeState:
    /// BbhMenuModeFsm needs the GUI root for the menu background.
    /// One boot at a time (the engine and the core are static): use it in the "Engine" collection,
    /// and Stop it in a finally.
    /// </summary>
    internal sealed class GameBoot
    {
        /// <summary>The server the shipped EngineParams name; replaced by the stand-in's url in the copy.</summary>
        public const string ShippedServer = "http://127.0.0.1:29017";

        /// <summary>The boot that is running, if any.</summary>
        public static GameBoot Current { get; private set; }

        /// <summary>The node server and config service stand-in the copy's EngineParams point at.</summary>
        public GameServerHost Server { get; private set; }

        /// <summary>The temp folder of the copy (dataPath): StreamingAssets, Resources and persistent below it.</summary>
        public string Root { get; private set; }

        /// <summary>
        /// Every log line since the start, as "Type: text". Non-dev users get errors only from the
        /// main fsm's InitMetricsState on (the game lowers the log level there).
        /// </summary>
        public List<string> Log { get; } = new List<string>();

        /// <summary>The errors, asserts and exceptions logged since the start, with their stack traces.</summary>
        public List<string> Errors { get; } = new List<string>();

        /// <summary>The scene object carrying BbhCoreLoader.</summary>
        public GameObject Loader { get; private set; }

        /// <summary>Keeps the boot's broadcast messages; made as soon as the core's fsm manager runs.</summary>
        public BootWatcherFsm Watcher { get; private set; }

        /// <summary>True once MainFsmLoginHelper has broadcast LoginFinished.</summary>
        public bool bLoginFinished
        {
            get { return Watcher != null && Watcher.Last<MainFsmLoginHelper.BbhLoginHelperMessages.LoginFinished>() != null; }
        }

        /// <summary>True once the fixture has moved the main fsm on from SetupGuiState.</summary>
        public bool bSteppedOverGuiSetup { get; private set; }

        /// <summary>Name of the main fsm's current state ("" before it runs, "null" when it has none).</summary>
        public string MainState
        {
            get
            {
                BbhMainFsm main = Bbh.MainFsm;
                if (main == null || main.WasDestroyed())
                {
                    return string.Empty;
                }
                object state = s_CurrentState.GetValue(main);
                return state == null ? "null" : state.GetType().Name;
            }
        }

        /// <summary>The server's user the boot signed in as (the first one made), or null.</summary>
        public GameServerData.User ServerUser
        {
            get
            {
                try
                {
                    foreach (GameServerData.User user in Server.Data.Users.Values)
                    {
                        return user;
                    }
                }
                catch (InvalidOperationException)
                {
                    // the server's thread added a user just then: not there yet
                }
                return null;
            }
        }

        private GameBoot() { }

        #region Start, frames, stop
        /// <summary>
        /// Starts the boot and runs frames until the login is finished (LoginFinished: the player
        /// is loaded or made and saved on the server, currencies synced), then until the main fsm
        /// has settled in MenuModeState (a few frames). Throws, with the log's tail, if the login
        /// did not finish within maxSeconds.
        /// </summary>
        public static GameBoot StartAndLogin(FacebookAnswer facebook = FacebookAnswer.Later, double maxSeconds = 30)
        {
            GameBoot boot = Start(facebook);
            if (!boot.RunUntil(() => boot.bLoginFinished, maxSeconds))
            {
                string tail = boot.Tail(40);
                string state = boot.MainState;
                boot.Stop();
                throw new InvalidOperationException("The boot did not finish the login within " + maxSeconds + " s (main state " + state + "). Log tail:\n" + tail);
            }
            boot.RunUntil(() => boot.MainState == "MenuModeState", 5);
            return boot;
        }

        /// <summary>Sets everything up and adds the loader; the core starts in the first frame.</summary>
        public static GameBoot Start(FacebookAnswer facebook = FacebookAnswer.Later)
        {
            GameBoot boot = Prepare(facebook);
            Host.Program.CreateSplashScene();
            boot.Loader = new GameObject("CoreLoader");
            boot.Loader.AddComponent<BbhCoreLoader>();
            return boot;
        }

        /// <summary>As Start, for the host's --dev start: the scene object carries BbhDevLoader (the dev menu) and the scene has no splash.</summary>
        public static GameBoot StartDev(FacebookAnswer facebook = FacebookAnswer.Later)
        {
            GameBoot boot = Prepare(facebook);
            boot.Loader = new GameObject("DevLoader");
            boot.Loader.AddComponent<BbhDevLoader>();
            return boot;
        }

        /// <summary>A fresh engine, the server stand-in, the copy of the shipped data, the paths and the device's store.</summary>
        private static GameBoot Prepare(FacebookAnswer facebook)
        {
            if (Current != null)
            {
                Current.Stop();
            }
            GameBoot boot = new GameBoot();
            Current = boot;

            StandInEngine.Reset();
            StandInEngine.LogToConsole = Environment.GetEnvironmentVariable("TEST_LOG") == "1";
            // A new device each boot, as the server is new: the account stand-in keeps the accounts
            // of earlier boots for the process, and an account it knew for this device would send a
            // first Facebook login down the account-merge path.
            StandInEngine.DeviceUniqueIdentifier = Guid.NewGuid().ToString("N") + "00000000";
            // As in a fresh process: full logging, nobody signed in to Facebook.
            LgBaseClass.SetLogLevel(LgBaseClass.LogLevel.Level_0);
            LocalFacebook.FacebookSdk.LogOut();
            Application.logMessageReceived += boot.OnLog;

            boot.Server = new GameServerHost();
            boot.Server.Start(0);
            boot.Root = Path.Combine(Path.GetTempPath(), "BbhGameBoot", Guid.NewGuid().ToString("N"));
            boot.CopyShippedData();
            string persistent = Path.Combine(boot.Root, "persistent");
            Directory.CreateDirectory(persistent);
            StandInEngine.SetPaths(Slash(boot.Root), Slash(Path.Combine(boot.Root, "StreamingAssets")), Slash(persistent), Slash(Path.Combine(boot.Root, "Resources")));
            SeedDeviceData(facebook);
            return boot;
        }

        /// <summary>
        /// Runs frames until the condition holds (checked before each frame) or maxSeconds of real
        /// time have passed. While a request is in flight a frame is as long as the real time it
        /// took, so time-outs (engine time) keep to the clock; otherwise frames of 1/30 s run back
        /// to back, so the game's own waits pass quickly. Drive the boot with this (or RunFor):
        /// it also does the fixture's part (watcher, the step over SetupGuiState).
        /// </summary>
        public bool RunUntil(Func<bool> condition, double maxSeconds = 30)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (true)
            {
                Oversee();
                if (condition())
                {
                    return true;
                }
                double now = watch.Elapsed.TotalSeconds;
                if (now > maxSeconds)
                {
                    return false;
                }
                float dt = 1f / 30f;
                if (RequestsInFlight())
                {
                    System.Threading.Thread.Sleep(1);
                    now = watch.Elapsed.TotalSeconds;
                    dt = (float)Math.Min(now - last, 0.25);
                }
                last = now;
                StandInEngine.Frame(dt);
            }
        }

        /// <summary>Runs frames (as RunUntil does) for seconds of real time.</summary>
        public void RunFor(double seconds)
        {
            RunUntil(() => false, seconds);
        }

        /// <summary>Tears the core down, stops the server, clears the engine and deletes the copy.</summary>
        public void Stop()
        {
            try
            {
                if (LgCoreLoader.IsRunning())
                {
                    LgCoreLoader.DestroyCore();
                    StandInEngine.Frame();
                }
            }
            catch (Exception e)
            {
                Log.Add("Teardown: " + e.Message);
            }
            Application.logMessageReceived -= OnLog;
            // The device's store is static: leave it empty for whatever runs next.
            LgDeviceData.PurgeLocalData();
            StandInEngine.Reset();
            StandInEngine.LogToConsole = true;
            StandInEngine.DeviceUniqueIdentifier = s_DefaultDeviceId;
            LgBaseClass.SetLogLevel(LgBaseClass.LogLevel.Level_0);
            if (Server != null)
            {
                Server.Stop();
            }
            try
            {
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
                // a file still open: the temp folder stays
            }
            if (Current == this)
            {
                Current = null;
            }
        }
        #endregion

        #region Log
        /// <summary>The last count log lines, one a line (first line of each).</summary>
        public string Tail(int count)
        {
            int from = Math.Max(0, Log.Count - count);
            List<string> lines = Log.GetRange(from, Log.Count - from).ConvertAll(l => l.Split('\n')[0]);
            return string.Join("\n", lines);
        }

        public bool Logged(string text)
        {
            return Log.Exists(line => line.Contains(text));
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            string line = type + ": " + condition;
            Log.Add(line);
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                Errors.Add(line + (string.IsNullOrEmpty(stackTrace) ? string.Empty : "\n" + stackTrace));
            }
        }
        #endregion

        #region Set-up
        /// <summary>
        /// Copies StreamingAssets and Resources from the output folder and points the workbook's
        /// EngineParams at the stand-in.
        /// </summary>
        private void CopyShippedData()
        {
            string output = AppContext.BaseDirectory;
            CopyDirectory(Path.Combine(output, "StreamingAssets"), Path.Combine(Root, "StreamingAssets"));
            CopyDirectory(Path.Combine(output, "Resources"), Path.Combine(Root, "Resources"));
            string workbookPath = Path.Combine(Root, "StreamingAssets", "Resources", "SerializedGameData.txt");
            File.WriteAllText(workbookPath, PointEngineParamsAt(File.ReadAllText(workbookPath), Server.Url));
        }

        /// <summary>The workbook with every ShippedServer in its EngineParams sheet replaced by url (the sheet's data may be plain or base64 JSON).</summary>
        public static string PointEngineParamsAt(string workbook, string url)
        {
            JsonObject root = JsonNode.Parse(workbook).AsObject();
            foreach (JsonNode sheet in root["Contents"].AsArray())
            {
                if ((string)sheet["Class"] != "EngineParams")
                {
                    continue;
                }
                string data = (string)sheet["SerializedData"];
                bool bBase64 = !data.TrimStart().StartsWith("{");
                string json = bBase64 ? Encoding.UTF8.GetString(Convert.FromBase64String(data)) : data;
                json = json.Replace(ShippedServer, url);
                sheet["SerializedData"] = bBase64 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) : json;
            }
            return root.ToJsonString();
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        private static string Slash(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// The device's store (LgDeviceData, in the persistent folder) as the game leaves it once
        /// the player has answered its first-run Facebook prompt (IBbhNodeServerManager's
        /// AttemptFacebookLogin / HasFBLoggedIn).
        /// </summary>
        private static void SeedDeviceData(FacebookAnswer facebook)
        {
            // The store is static and read once per process: clear what an earlier boot left in it.
            LgDeviceData.PurgeLocalData();
            if (facebook != FacebookAnswer.NotAsked)
            {
                LgDeviceData.WriteValue("AttemptFacebookLogin", false.ToString());
                LgDeviceData.WriteValue("HasFBLoggedIn", (facebook == FacebookAnswer.LoggedIn).ToString());
            }
            LgDeviceData.Save(bForceSave: true);
        }

        /// <summary>
        /// Between frames: makes the watcher as soon as the core's fsm manager runs, and moves the
        /// main fsm on once it has stopped in SetupGuiState. Everything after that state (the
        /// game's tables, metrics, the wait for the login) is what the login, going on beside it,
        /// counts on: a new player gets a gun and its skin from the tables and is reported to
        /// metrics. What is left out is the GUI that state builds (root, background, transaction
        /// bar, hint, toast, board and blocker screens).
        /// </summary>
        private void Oversee()
        {
            if (Watcher == null && LgCoreLoader.IsRunning() && LgCoreLoader.GetCore().TryGetManager<ILgFsmManager>() != null)
            {
                Watcher = new BootWatcherFsm();
            }
            if (!bSteppedOverGuiSetup && MainState == "SetupGuiState" && !Bbh.MainFsm.IsExitingState())
            {
                bSteppedOverGuiSetup = true;
                Type next = typeof(BbhMainFsm).GetNestedType("CreateHelperFsmsState", BindingFlags.NonPublic);
                s_SwapState.Invoke(Bbh.MainFsm, new object[] { Activator.CreateInstance(next, true) });
            }
        }

        private static readonly string s_DefaultDeviceId = StandInEngine.DeviceUniqueIdentifier;

        private static readonly FieldInfo s_CurrentState = typeof(LgFsm).GetField("_CurrentState", BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly MethodInfo s_SwapState = typeof(LgFsm).GetMethod("SwapState", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(LgFsmStateBase) }, null);

        private static readonly FieldInfo s_PendingWww = typeof(StandInEngine).GetField("_PendingWww", BindingFlags.Static | BindingFlags.NonPublic);

        private static bool RequestsInFlight()
        {
            return s_PendingWww == null || (int)s_PendingWww.GetValue(null) > 0;
        }
        #endregion
    }

    /// <summary>What the device remembers of the game's first-run Facebook prompt.</summary>
    internal enum FacebookAnswer
    {
        /// <summary>Nothing stored: the login asks with a popup that needs its prefab, and waits there.</summary>
        NotAsked,
        /// <summary>"LATER" was chosen: the login signs in to the account stand-in with the device id.</summary>
        Later,
        /// <summary>Signed in to Facebook before: the login signs in to the Facebook stand-in, then the account stand-in with its token.</summary>
        LoggedIn,
    }

    /// <summary>Keeps the broadcast messages of the boot's main steps, in order.</summary>
    public class BootWatcherFsm : LgFsm
    {
        public List<LgFsmMessage> Messages = new List<LgFsmMessage>();

        public BootWatcherFsm() : base(new WatchState()) { }

        public T Last<T>() where T : LgFsmMessage
        {
            for (int i = Messages.Count - 1; i >= 0; i--)
            {
                if (Messages[i] is T)
                {
                    return (T)Messages[i];
                }
            }
            return null;
        }

        private class WatchState : LgFsmState<BootWatcherFsm>
        {
            protected override void EnterState()
            {
                AddMessageHandler<LeviathanProductsAccessor.AccessorMessage>(Keep);
                AddMessageHandler<AssetManagerMessages.StreamingFileLoaded>(Keep);
                AddMessageHandler<AssetManagerMessages.BundleLoaded>(Keep);
                AddMessageHandler<AssetManagerMessages.AssetsRefreshed>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.LoginThirdPartyResponse>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.LoginNodeServerResponse>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.LoadComplete>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.SaveComplete>(Keep);
                AddMessageHandler<BbhFsmMessages.Server.CurrencySynchedResponse>(Keep);
                AddMessageHandler<BbhFsmMessages.Purchase.InitComplete>(Keep);
                AddMessageHandler<MainFsmLoginHelper.BbhLoginHelperMessages.LoginFinished>(Keep);
                AddMessageHandler<BbhFsmMessages.Application.FatalError>(Keep);
                AddMessageHandler<NodeServerManagerMessages.FatalError>(Keep);
            }

            private void Keep<T>(T message) where T : LgFsmMessage
            {
                parentFsm.Messages.Add(message);
            }
        }
    }

    internal static class LoopbackOnly
    {
        /// <summary>
        /// No test reaches a host the code names: any request not to this machine goes to a closed
        /// local port (set before any request, as the host does in its Main).
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Host.Program.KeepRequestsOnThisMachine();
        }
    }
}
