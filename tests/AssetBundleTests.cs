/*
 * Tests the asset and bundle managers against a temporary streaming-assets folder that holds two
 * small bundle files, their control file and a text file. StartWithStreamingAssets builds that
 * folder, points the engine's paths at it, starts the core and loads the asset manager. Every test
 * then calls StopAndRemoveFiles in its finally block, so the core stops and the folder is deleted
 * even when an assertion fails. RegisterBundles gives the managers the control file and the Gui
 * and Sounds names. A MessageListenerFsm collects the messages the managers send while frames run,
 * so each result can be checked.
 */
using System;
using System.IO;
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.BundleManager;
using BelviMex.CoreClasses;
using UnityEngine;
using Xunit;
using static BelviMex.LgFsmMessages;

namespace Tests
{
    [Collection("Engine")]
    public class AssetBundleTests
    {
        /// <summary>
        /// The bundle manager learns each bundle's size from its SizeInBytes entry. Gui's 24 is
        /// also the length of the gui file written below ("UnityFS gui bundle bytes"), and a test
        /// asserts it.
        /// </summary>
        private const string ControlJson =
            "[{\"Name\":\"gui\",\"FileWithPath\":\"Bundles/Android/gui\",\"Version\":1,\"Crc\":0,\"UnityVersionNumber\":\"5.3.4f1\",\"SizeInBytes\":24,\"Contents\":[]}," +
            "{\"Name\":\"sounds\",\"FileWithPath\":\"Bundles/Android/sounds\",\"Version\":1,\"Crc\":0,\"UnityVersionNumber\":\"5.3.4f1\",\"SizeInBytes\":32,\"Contents\":[]}]";

        /// <summary>
        /// The root of the folder currently in use. It is set by StartWithStreamingAssets and
        /// deleted by StopAndRemoveFiles, so only one test's folder exists at a time.
        /// </summary>
        private static string s_Root;

        /// <summary>
        /// A temp streaming assets folder with the bundle files and a text file, set as the
        /// engine's paths; a running core with the asset manager loaded as the game loads it.
        /// </summary>
        internal static string StartWithStreamingAssets()
        {
            // The Guid in "N" form (32 hex digits, no dashes) gives each run its own folder, so no
            // files are left over from an earlier run.
            string root = s_Root = Path.Combine(Path.GetTempPath(), "svc-tests-" + Guid.NewGuid().ToString("N"));
            string streaming = Path.Combine(root, "StreamingAssets");
            // The FileWithPath entries in the control file ("Bundles/Android/gui") are relative to
            // the streaming folder, so the files must sit exactly here.
            Directory.CreateDirectory(Path.Combine(streaming, "Bundles", "Android"));
            File.WriteAllText(Path.Combine(streaming, "Bundles", "Android", "gui"), "UnityFS gui bundle bytes");
            File.WriteAllText(Path.Combine(streaming, "Bundles", "Android", "sounds"), "UnityFS sounds bundle bytes....");
            File.WriteAllText(Path.Combine(streaming, "Bundles", "Android", "bundleInfoJson.txt"), ControlJson);
            // The file uses a bare \n; a test compares the contents it reads back with this exact
            // string.
            File.WriteAllText(Path.Combine(streaming, "notes.txt"), "first line\nsecond line");
            StandInEngine.SetPaths(root, streaming, Path.Combine(root, "persistent"), Path.Combine(root, "Resources"));
            // The core is started before the asset manager is loaded into it, in the order the
            // game uses.
            TestCore.Start();
            StandInEngine.HasProLicense = true;
            ILgAssetManager.Load();
            // The managers enter their first states in the next frame.
            StandInEngine.Frame();
            // The root is returned so that tests can add their own files under it, as the loader
            // tests do.
            return root;
        }

        internal static void StopAndRemoveFiles()
        {
            // The core is stopped before the files go. Delete with true removes the whole folder,
            // including files that tests added.
            TestCore.Stop();
            Directory.Delete(s_Root, true);
        }

        internal static void RegisterBundles(ILgAssetManager assets)
        {
            // The control file is registered first. The two infos then link the names the tests
            // use (Gui, Sounds) to the lowercase file names listed in it (gui, sounds).
            assets.RegisterBundleControlFile(LgBundleControlFile.ParseFromString(ControlJson));
            foreach (string[] pair in new[] { new[] { "Gui", "gui" }, new[] { "Sounds", "sounds" } })
            {
                LgAssetBundleInfo info = LgJsonNode.Create<LgAssetBundleInfo>();
                info.Name = pair[0];
                info.Filename = pair[1];
                assets.RegisterAssetBundle(info);
            }
        }

        [Fact]
        public void LoadedBundleGivesPrefabsWhoseInstancesAreFoundByNameAndUid()
        {
            StartWithStreamingAssets();
            try
            {
                ILgAssetManager assets = LgCoreLoader.GetCore().GetManager<ILgAssetManager>();
                ILgBundleManager bundles = LgCoreLoader.GetCore().GetManager<ILgBundleManager>();
                MessageListenerFsm listener = new MessageListenerFsm();
                RegisterBundles(assets);
                // The size is known from registration alone, before any load is asked for.
                Assert.Equal(24u, bundles.GetBundleSize("Gui"));

                Assert.True(assets.LoadAssetBundle("Gui"));
                // Right after the request, the pending download size is Gui's 24 bytes. Once
                // AssetsRefreshed has arrived it is back to 0.
                Assert.Equal(24u, assets.GetPendingAssetBundlesDownloadSize());
                Assert.NotNull(listener.WaitFor<AssetManagerMessages.AssetsRefreshed>());
                // Both managers announce the load: the bundle manager by bundle name, the asset
                // manager in Filename, and both carry "Gui".
                Assert.Equal("Gui", listener.Last<BundleManagerMessages.BundleLoaded>().BundleName);
                Assert.Equal("Gui", listener.Last<AssetManagerMessages.BundleLoaded>().Filename);
                Assert.True(bundles.IsBundleLoaded("Gui"));
                Assert.False(bundles.IsBusyLoading());
                Assert.Equal(0u, assets.GetPendingAssetBundlesDownloadSize());

                // The object's name comes from the path's file name, without its folders or
                // extension: "Assets/Gui/Panel.prefab" gives "Panel".
                GameObject prefab = (GameObject)assets.LoadObjectFromAssetBundle("Gui", "Assets/Gui/Panel.prefab", typeof(GameObject));
                Assert.Equal("Panel", prefab.name);
                // The uids and the child are added to the prefab after it is loaded, so the
                // instance made next shows that InstantiatePrefab copies them.
                prefab.AddComponent<LgUniqueId>().UniqueId = 4242;
                GameObject button = new GameObject("OkButton");
                button.transform.parent = prefab.transform;
                button.AddComponent<LgUniqueId>().UniqueId = 4243;

                // The instance keeps the prefab's name. FindGameObject("Panel") finding it, and
                // not throwing for two matches, shows the prefab itself is not in the name table.
                GameObject panel = assets.InstantiatePrefab(prefab);
                Assert.Equal("Panel", panel.name);
                Assert.Same(panel, assets.FindGameObject("Panel"));
                Assert.Same(panel, assets.FindGameObjectByUID(4242));
                Assert.Equal("OkButton", assets.FindGameObjectByUID(4243).name);
                // Lookups reach children: the instance's copy of OkButton is found both by name
                // and by its uid 4243.
                Assert.Same(panel.transform.GetChild(0).gameObject, assets.FindGameObject("OkButton"));
                Assert.Equal(4242, assets.GameObjectGetUid(panel));

                // An instance that holds an atlas makes it found by its holder's name.
                GameObject atlas = new GameObject("IconAtlas");
                // The atlas is added only after the first instance was made, so only the second
                // instance holds it.
                atlas.AddComponent<LgAtlasHolder>();
                atlas.transform.parent = prefab.transform;
                assets.InstantiatePrefab(prefab);
                Assert.Equal("IconAtlas", ((GameObject)assets.FindAtlasByName("IconAtlas")).name);
            }
            finally
            {
                // This runs even when an assertion fails, so the next test in the collection
                // starts without a running core or a leftover folder.
                StopAndRemoveFiles();
            }
        }

        [Fact]
        public void StreamingAssetsFilesArriveWithTheirTextOrEmptyWhenMissing()
        {
            StartWithStreamingAssets();
            try
            {
                ILgAssetManager assets = LgCoreLoader.GetCore().GetManager<ILgAssetManager>();
                MessageListenerFsm listener = new MessageListenerFsm();

                // A missing file read with failSilent arrives empty; the next read goes on.
                assets.LoadStreamingAssetsFile("missing.txt", true);
                assets.LoadStreamingAssetsFile("notes.txt");
                // The second argument limits how long RunUntil keeps running before it gives up
                // and returns false.
                Assert.True(TestCore.RunUntil(() => listener.All<AssetManagerMessages.StreamingFileLoaded>().Count == 2, 30));
                AssetManagerMessages.StreamingFileLoaded missing = listener.All<AssetManagerMessages.StreamingFileLoaded>()[0];
                Assert.EndsWith("missing.txt", missing.Filename);
                Assert.Equal(string.Empty, missing.Contents);
                AssetManagerMessages.StreamingFileLoaded loaded = listener.Last<AssetManagerMessages.StreamingFileLoaded>();
                Assert.Equal("first line\nsecond line", loaded.Contents);
                Assert.EndsWith("notes.txt", loaded.Filename);
            }
            finally
            {
                StopAndRemoveFiles();
            }
        }

        /// <summary>
        /// Writes a loader control file. The menu entry's SizeInBytes of 9 is the length of "menu
        /// data". No file is written for gone.unity3d, so loading it fails.
        /// </summary>
        private static void WriteLoaderControlFile(string android)
        {
            File.WriteAllText(Path.Combine(android, "loader.txt"),
                "[{\"Name\":\"menu.unity3d\",\"FileWithPath\":\"Bundles/Android/menu.unity3d\",\"SizeInBytes\":9}," +
                "{\"Name\":\"gone.unity3d\",\"FileWithPath\":\"Bundles/Android/gone.unity3d\",\"SizeInBytes\":5}]");
            File.WriteAllText(Path.Combine(android, "menu.unity3d"), "menu data");
        }

        [Fact]
        public void SimpleLoaderReadsThePlatformControlFileAndLoadsItsBundle()
        {
            string root = StartWithStreamingAssets();
            try
            {
                string android = Path.Combine(root, "StreamingAssets", "Bundles", "Android");
                WriteLoaderControlFile(android);
                MessageListenerFsm listener = new MessageListenerFsm();

                // The bundle is asked for as "menu" and matched to the "menu.unity3d" entry; the
                // test then finds it loaded under the short name.
                new SimpleLoaderFsm("loader.txt", "menu");
                SimpleLoaderFsm.CompleteMessage done = listener.WaitFor<SimpleLoaderFsm.CompleteMessage>();
                Assert.Equal("menu", done.BundleName);
                Assert.True(done.Success);
                ILgBundleManager bundles = LgCoreLoader.GetCore().GetManager<ILgBundleManager>();
                Assert.True(bundles.IsBundleLoaded("menu"));
                Assert.Equal(9u, bundles.GetBundleSize("menu"));
                Assert.NotNull(bundles.LoadObject("menu", "Title", typeof(GameObject)));
            }
            finally
            {
                StopAndRemoveFiles();
            }
        }

        [Fact]
        public void FailedBundleLoadIsReportedAndLeavesTheManagerFreeForTheNext()
        {
            string root = StartWithStreamingAssets();
            try
            {
                WriteLoaderControlFile(Path.Combine(root, "StreamingAssets", "Bundles", "Android"));
                ILgBundleManager bundles = LgCoreLoader.GetCore().GetManager<ILgBundleManager>();
                MessageListenerFsm listener = new MessageListenerFsm();

                // "gone" is listed in the control file, but its file does not exist.
                new SimpleLoaderFsm("loader.txt", "gone");
                SimpleLoaderFsm.CompleteMessage failed = listener.WaitFor<SimpleLoaderFsm.CompleteMessage>();
                Assert.Equal("gone", failed.BundleName);
                Assert.False(failed.Success);
                Assert.True(failed.Error);
                Assert.False(bundles.IsBundleLoaded("gone"));
                Assert.False(bundles.IsBusyLoading());
                // A failed load sends no BundleLoaded message at all.
                Assert.Null(listener.Last<BundleManagerMessages.BundleLoaded>());

                new SimpleLoaderFsm("loader.txt", "menu");
                // The count is 2 because the listener still holds the failed load's message.
                Assert.True(TestCore.RunUntil(() => listener.All<SimpleLoaderFsm.CompleteMessage>().Count == 2, 60));
                Assert.True(listener.Last<SimpleLoaderFsm.CompleteMessage>().Success);
                Assert.True(bundles.IsBundleLoaded("menu"));

                // A missing control file ends the loader with an error message too.
                new SimpleLoaderFsm("nosuch.txt", "menu");
                Assert.True(TestCore.RunUntil(() => listener.All<SimpleLoaderFsm.CompleteMessage>().Count == 3, 120));
                Assert.False(listener.Last<SimpleLoaderFsm.CompleteMessage>().Success);
                Assert.True(listener.Last<SimpleLoaderFsm.CompleteMessage>().Error);
            }
            finally
            {
                StopAndRemoveFiles();
            }
        }

        [Fact]
        public void BundleQueueNamesPreloadAndUnload()
        {
            StartWithStreamingAssets();
            try
            {
                ILgAssetManager assets = LgCoreLoader.GetCore().GetManager<ILgAssetManager>();
                ILgBundleManager bundles = LgCoreLoader.GetCore().GetManager<ILgBundleManager>();
                MessageListenerFsm listener = new MessageListenerFsm();
                RegisterBundles(assets);

                // A bundle asked for while a file is read is loaded once the read is done.
                assets.LoadStreamingAssetsFile("notes.txt");
                // This frame starts the file read, so the bundle request below meets a busy
                // manager. It returns false and is queued, not refused.
                StandInEngine.Frame();
                Assert.False(assets.LoadAssetBundle("Gui"));
                // The queued bundle is loaded once the read has finished.
                Assert.True(TestCore.RunUntil(() => bundles.IsBundleLoaded("Gui") && listener.Last<AssetManagerMessages.AssetsRefreshed>() != null, 120));
                Assert.NotNull(listener.Last<AssetManagerMessages.StreamingFileLoaded>());

                // A name is registered once; objects come only from loaded bundles.
                LgAssetBundleInfo again = LgJsonNode.Create<LgAssetBundleInfo>();
                again.Name = "Gui";
                again.Filename = "gui";
                // Registering a name a second time throws, even when the file name is the same as
                // before.
                Assert.Throws<ArgumentException>(() => assets.RegisterAssetBundle(again));
                // Sounds is registered but was never loaded, so nothing can be taken from it.
                Assert.Null(assets.LoadObjectFromAssetBundle("Sounds", "Panel", typeof(GameObject)));

                // Preload loads the bundles marked for it, one at a time, then says so.
                LgAssetBundleInfo preloaded = LgJsonNode.Create<LgAssetBundleInfo>();
                // Sounds2 uses the same file as Sounds under a new name. Only Sounds2 is marked
                // Preload, so only it is loaded.
                preloaded.Name = "Sounds2";
                preloaded.Filename = "sounds";
                preloaded.Preload = true;
                assets.RegisterAssetBundle(preloaded);
                Assert.True(assets.PreloadAssetBundles());
                Assert.NotNull(listener.WaitFor<ApplicationMessages.PreloadComplete>());
                Assert.True(bundles.IsBundleLoaded("Sounds2"));
                Assert.False(bundles.IsBundleLoaded("Sounds"));

                // Unloading destroys what was taken from the bundle; it can be loaded again.
                UnityEngine.Object sound = assets.LoadObjectFromAssetBundle("Sounds2", "Shot", typeof(AudioClip));
                assets.UnloadAssetBundle("Sounds2");
                Assert.False(bundles.IsBundleLoaded("Sounds2"));
                // The engine Object's == is used rather than Assert.Null: it counts a destroyed
                // object as null even though the reference itself is still set.
                Assert.True(sound == null);
                // A load asked of the bundle manager directly is accepted at once and makes it
                // busy until the load finishes.
                Assert.True(bundles.LoadBundle("Sounds2"));
                Assert.True(bundles.IsBusyLoading());
                Assert.True(TestCore.RunUntil(() => bundles.IsBundleLoaded("Sounds2"), 10));
            }
            finally
            {
                StopAndRemoveFiles();
            }
        }

        [Fact]
        public void InstancesWithTheSameUidOrNameAndDestroyedInstances()
        {
            StartWithStreamingAssets();
            try
            {
                ILgAssetManager assets = LgCoreLoader.GetCore().GetManager<ILgAssetManager>();
                MessageListenerFsm listener = new MessageListenerFsm();
                RegisterBundles(assets);
                assets.LoadAssetBundle("Gui");
                listener.WaitFor<AssetManagerMessages.AssetsRefreshed>();
                GameObject prefab = (GameObject)assets.LoadObjectFromAssetBundle("Gui", "Badge", typeof(GameObject));
                prefab.AddComponent<LgUniqueId>().UniqueId = 777;

                // The bundle's prefab stays out of the tables when they are rebuilt.
                GameObject first = assets.InstantiatePrefab(prefab);
                // Rebuilding the tables still leaves the prefab out, so the name "Badge" stays
                // unique and points to the instance.
                assets.RefreshAssets();
                Assert.Same(first, assets.FindGameObject("Badge"));
                Assert.Same(first, assets.FindGameObjectByUID(777));

                // A second instance of a prefab gets a new uid; its name is then ambiguous.
                GameObject second = assets.InstantiatePrefab(prefab);
                int secondUid = LgUniqueId.GetUID(second);
                Assert.NotEqual(777, secondUid);
                Assert.Same(first, assets.FindGameObjectByUID(777));
                Assert.Same(second, assets.FindGameObjectByUID(secondUid));
                Assert.Throws<LgBaseClass.LgContextException>(() => assets.FindGameObject("Badge"));

                // A destroyed instance leaves the uid table at once, and the name table on the
                // frame after the notice.
                UnityEngine.Object.Destroy(second);
                StandInEngine.Frame();
                // After the destroy and one frame, TryFindGameObjectByUID gives null and
                // FindGameObjectByUID throws.
                Assert.Null(assets.TryFindGameObjectByUID(secondUid));
                Assert.Throws<LgBaseClass.LgContextException>(() => assets.FindGameObjectByUID(secondUid));
                UnityEngine.Object.Destroy(first);
                StandInEngine.Frame();
                // The name is only dropped from the name table after NotifyAssetsDeleted and one
                // more frame.
                assets.NotifyAssetsDeleted();
                StandInEngine.Frame();
                Assert.Null(assets.TryFindGameObjectByUID(777));
                Assert.DoesNotContain("Badge", assets.GetGameObjectNameHashSet());
            }
            finally
            {
                StopAndRemoveFiles();
            }
        }
    }
}
