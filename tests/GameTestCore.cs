using System;
using System.IO;
using BbhGame;
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.CoreClasses;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// A running core with the game's shipped data loaded as BbhMainFsm loads it (workbook, tunables,
    /// engine params, Bbh.Init), and the servers of the engine params pointed at an in-process
    /// game-server stand-in on a free loopback port.
    /// </summary>
    internal static class GameTestCore
    {
        public const string ShippedServer = "http://127.0.0.1:29017";

        public static GameServer.GameServerHost Server;

        public static ILgCore Start()
        {
            ILgCore core = TestCore.Start();
            string dir = AppContext.BaseDirectory;
            string persistent = Path.Combine(Path.GetTempPath(), "BbhTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(persistent);
            StandInEngine.SetPaths(dir, Path.Combine(dir, "StreamingAssets"), persistent, Path.Combine(dir, "Resources"));
            Server = new GameServer.GameServerHost();
            Server.Start(0);

            Bbh.XlsData = new LgSerializedXls(File.ReadAllText(Path.Combine(dir, "StreamingAssets", "Resources", "SerializedGameData.txt")));
            Bbh.GameTunables = Bbh.XlsData.GetSheetAsParams("GameTunables", "Key", "Value");
            LgJsonParamsDictionary engineParams = Bbh.XlsData.GetSheetAsParams("EngineParams", "Key", "Value");
            foreach (string key in engineParams.GetKeys())
            {
                if (engineParams.GetObject(key) is string value && value.StartsWith(ShippedServer))
                {
                    engineParams.SetObjectValue(key, Server.Url + value.Substring(ShippedServer.Length));
                }
            }
            core.SetParams(engineParams);
            Bbh.Init();
            return core;
        }

        /// <summary>
        /// A child of parent carrying the UID (none for 0) and the components asked for: a piece
        /// of a test's own small prefab, found by the code through its UID.
        /// </summary>
        public static GameObject Widget(GameObject parent, string name, int uid, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return Carry(go, uid, components);
        }

        /// <summary>The GUI bundle's placeholder of that name (the object the screens instantiate), given a UID (none for 0) and components.</summary>
        public static GameObject Placeholder(string name, int uid, params Type[] components)
        {
            GameObject prefab = (GameObject)LgCoreLoader.GetCore().GetManager<ILgAssetManager>().LoadObjectFromAssetBundle("GuiMainBundle", name, typeof(GameObject));
            return Carry(prefab, uid, components);
        }

        /// <summary>go, given the UID (none for 0) and the components.</summary>
        private static GameObject Carry(GameObject go, int uid, Type[] components)
        {
            if (uid != 0)
            {
                go.AddComponent<LgUniqueId>().UniqueId = uid;
            }
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        /// <summary>The screen root and the GUI animation bank the main fsm's GUI set-up would have made; the bank's clips of these names are blank clips.</summary>
        public static void ScreenRoot(params string[] clips)
        {
            BbhMainFsm._UiScreenRoot = new GameObject("UiScreenRoot");
            BbhGuiAnimBank bank = new GameObject("GuiAnimBank").AddComponent<BbhGuiAnimBank>();
            foreach (string clip in clips)
            {
                ((BelviMex.AnimationManager.LgAnimationBank.AnimationSettings)typeof(BbhGuiAnimBank).GetField(clip).GetValue(bank)).clip = new AnimationClip { name = clip };
            }
        }

        /// <summary>Forgets the GUI that ScreenRoot and the screens a test opened left in the game's statics.</summary>
        public static void ClearGui()
        {
            BbhMainFsm._UiScreenRoot = null;
            BbhGuiAnimBank.Animations = null;
            Bbh.TransactionBar = null;
            Bbh.ScreenBlockerFsm = null;
            Bbh.RedeemCodeFsm = null;
            Bbh.CharacterPopupFsm = null;
            Bbh.BoardTransition = null;
            Bbh.HuntMapScreenFsm = null;
            Bbh.LevelUpScreen = null;
            Bbh.GenericLeaderboardScreenFsm = null;
        }

        public static void Stop()
        {
            TestCore.Stop();
            if (Server != null)
            {
                Server.Stop();
                Server = null;
            }
        }
    }
}
