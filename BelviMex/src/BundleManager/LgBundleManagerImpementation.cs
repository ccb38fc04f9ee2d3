using UnityEngine;
using System.Collections.Generic;

using BelviMex.CoroutineManager;
using BelviMex.CoreClasses;

namespace BelviMex.BundleManager
{
    internal partial class LgBundleManagerImpementation : ILgBundleManager
    {
		private ThreadPriority _DecompressionPriority = ThreadPriority.Normal;
       
        /// <summary>
        /// Non-null only while a load is in flight; this single slot is what limits loading to one
        /// bundle at a time.
        /// </summary>
        private LoadedBundleInfo _CurrentLoadingBundle;
        private LgBundleControlFile _BundleControlFile;

		/// <summary>
		/// Registered assets associated with named access key.
		/// </summary>
        private Dictionary<string, LgAssetBundleInfo> _RegisteredBundlesInfo;

		/// <summary>
		/// Tracking of loaded bundles.
		/// </summary>
        private Dictionary<string, LoadedBundleInfo> _LoadedBundlesInfo;

        private AssetBundleManifest bundleManifest;


        /// <summary>
        /// Per-load record that is filled in by the open routine and then moved into the loaded
        /// table when it succeeds.
        /// </summary>
        class LoadedBundleInfo
        {
            public LgAssetBundleInfo assetInfo;
            public string errorString;
            public AssetBundle bundle;
            public bool bSuccess;

            public LoadedBundleInfo(LgAssetBundleInfo assetInfo)
            {
                this.assetInfo = assetInfo;
            }
        }

        /// <summary>
        /// The tables start empty, so every name must be registered before it can be loaded or
        /// sized.
        /// </summary>
        internal LgBundleManagerImpementation()
        {
            _RegisteredBundlesInfo = new Dictionary<string, LgAssetBundleInfo>();
            _LoadedBundlesInfo = new Dictionary<string, LoadedBundleInfo>();
            
            _LoadFromCache = false;// default to no.
        }


        public override void DoDestroy()
        {
            base.DoDestroy();
            UnloadAll();
        }

        public override void RegisterAssetBundle(LgAssetBundleInfo bundleInfo)
        {
            LgBaseClass.DebugAssert(bundleInfo != null, "Attempt to register null bundle");
            LgBaseClass.DebugAssert( !string.IsNullOrEmpty(bundleInfo.Name), "Non null bundle with no name");

            // Dictionary.Add throws on a duplicate name, so registering the same bundle twice is
            // an error rather than a replacement.
            _RegisteredBundlesInfo.Add(bundleInfo.Name, bundleInfo);

            LgBaseClass.Log("Registered bundle: " + bundleInfo.Name);
        }
		
        public override void RegisterBundleControlFile(LgBundleControlFile controlFile)
        {
            _BundleControlFile = controlFile;
        }

		/// <summary>
		/// Gets the registered bundle control file, normally done automatically.
		/// </summary>
		/// <returns>The registered bundle control file.</returns>
        public override LgBundleControlFile GetRegisteredBundleControlFile()
        {
            return _BundleControlFile;
        }
		
		/// <summary>
		/// Ensures only one bundle is loaded at a time, this function helps to determine if you can do so.
		/// </summary>
        public override bool IsBusyLoading()
        {
            return _CurrentLoadingBundle != null;
        }

        private int _CurrentDownloadedBytes;
        private int _CurrentDownloadedSize;

        /// <summary>
        /// Returns null with both counts at zero when nothing is loading, so callers must check
        /// before using the name.
        /// </summary>
        public override string GetCurrentBundleDownloadedProgress(out int bytesDownloaded, out int bytesSize)
        {
            string currentBundleName = null;
            bytesSize = bytesDownloaded = 0;
            if (IsBusyLoading())
            {
                bytesDownloaded = _CurrentDownloadedBytes;
                bytesSize = _CurrentDownloadedSize;

                currentBundleName = _CurrentLoadingBundle.assetInfo.Name;
            }
            return currentBundleName;
        }

		/// <summary>
		/// Sets the background thread priority for loading/decompression of bundles.
		/// </summary>
        public override void SetDecompressionPriority(ThreadPriority priority)
        {
            _DecompressionPriority = priority;
        }

		/// <summary>
		/// Gets the compressed, byte representation on the bundle represented by the associated name.
		/// </summary>
        public override uint GetBundleSize(string name)
        {
            uint bundleSize = 0;
            LgAssetBundleInfo bundleInfo = null;

            // The lookup sits inside the assertion, so bundleInfo is only filled if that assert
            // call still evaluates its argument.
            LgBaseClass.Assert(_RegisteredBundlesInfo.TryGetValue(name, out bundleInfo), "Bundle not registered: " + name);
            for (int i = 0; i < _BundleControlFile.Bundles.Count; i++)
            {
                // The control file is matched by file name, not by registered name, so both must
                // agree.
                if (_BundleControlFile.Bundles[i].Name == bundleInfo.Filename)
                {
                    bundleSize = _BundleControlFile.Bundles[i].SizeInBytes;
                    break;
                }
            }
            // A size of zero is treated as not found, so an empty bundle listed in the control
            // file would also fail here.
            LgBaseClass.Assert(bundleSize != 0, "Unabled to locate bundle: " + name);

            return bundleSize;
        }
		
		/// <summary>
		/// Unloads a specific bundle that has been loaded.
		/// </summary>
        public override void UnloadBundle(string bundlename)
        {
            foreach (var kvp in _LoadedBundlesInfo)
            {
                if (kvp.Key == bundlename)
                {
                    Log("Unloading bundle : " + kvp.Key.ToString());
                    // The loop breaks right after removing, because changing a dictionary while
                    // enumerating it throws on the next step.
                    kvp.Value.bundle.Unload(true);
                    _LoadedBundlesInfo.Remove(kvp.Key);
                    break;
                }
            }
        }

		/// <summary>
		/// Indicates that a bundle is loaded and available for use.
		/// </summary>
        public override bool IsBundleLoaded(string bundlename)
        {
            bool bIsBundleLoaded = false;
            foreach (var kvp in _LoadedBundlesInfo)
            {
                if (kvp.Key == bundlename)
                {
                    bIsBundleLoaded = true;
                    break;
                }
            }
            return bIsBundleLoaded;
        }
		
		/// <summary>
		/// Unloads any bundle that is currently loaded.
		/// </summary>
        public override void UnloadAll()
        {
            LogWarning("LgBundleManager: Unloading all bundles");
            foreach (var kvp in _LoadedBundlesInfo)
            {
                Log("Unloading bundle : " + kvp.Key.ToString());
                // Unload(true) also destroys objects already taken from the bundle, so nothing
                // loaded from these bundles may be used afterwards.
                kvp.Value.bundle.Unload(true);
            }
            // The table is cleared only after the loop, since removing inside a foreach would
            // throw.
            _LoadedBundlesInfo.Clear();
        }
		
		/// <summary>
		/// Indicates if we are busy loading the bundles for the preload phase.
		/// </summary>
		/// <returns>Returns 1 if a preload phase operation has started, 0 if all items are preloaded, and -1 if it is already busy working on a load operation.</returns>
        public override int PreloadBundles()
        {
            // Call this repeatedly: each call starts at most one preload, so it returns 1 until
            // every preload bundle is loaded, then 0.
            int ePreloadState = 0;
            if (_CurrentLoadingBundle == null)
            {
                foreach (var kvp in _RegisteredBundlesInfo)
                {
                    // preload tag is on? and isnt already loaded?
                    if (kvp.Value.Preload && !_LoadedBundlesInfo.ContainsKey(kvp.Key) )
                    {
                        LoadBundle(kvp.Key);
                        ePreloadState = 1; // a preload operation has started.
                        break;
                    }
                }
            }
            else
            {
                ePreloadState = -1;
            }
            return ePreloadState;
        }


		/// <summary>
		/// Begins the loading of a named bundle that has been registered previously. This normally will load async.
		/// </summary>
        public override bool LoadBundle(string name)
        {
            LgBaseClass.DebugAssert(Application.HasProLicense(), "You are not using a Unity Pro License, you must have pro to bundle");

            bool bStartedLoading = false;

            if (_CurrentLoadingBundle == null)// single operation at a time.
            {
                // An already loaded bundle starts nothing, yet it still reports true as if loading
                // had started.
                if (_LoadedBundlesInfo.ContainsKey(name) == true)
                {
                    // already loaded...
                }
                else
                {
                    LgBaseClass.Assert(_RegisteredBundlesInfo.ContainsKey(name), "Unknown bundle with name: " + name);
                    _CurrentLoadingBundle = new LoadedBundleInfo(_RegisteredBundlesInfo[name]);

                    // The coroutine object is not kept; the coroutine manager calls OpenComplete
                    // once the routine finishes.
                    new LgCoroutine(OpenBundle(), OpenComplete);
                }
                bStartedLoading = true;
            }
            return bStartedLoading;
        }

		/// <summary>
		/// After the opening process is complete, the loaded bundle is registered and announced.
		/// </summary>
        private void OpenComplete(LgCoroutine coroutine)
        {
            // A failed load is not announced, but the slot is still cleared below, so later
            // LoadBundle calls can start.
            DebugAssert(_CurrentLoadingBundle.bSuccess, "Failed to load an expected bundle: " + _CurrentLoadingBundle.assetInfo.Filename + ", with error: " + _CurrentLoadingBundle.errorString);

            if (_CurrentLoadingBundle.bSuccess)
            {
                _LoadedBundlesInfo.Add(_CurrentLoadingBundle .assetInfo.Name, _CurrentLoadingBundle);
                // Listeners hear about the bundle only after it is already in the loaded table, so
                // they can load objects from it at once.
                FsmManager.BroadcastMessage(LgFsmMessages.BundleManagerMessages.BundleLoaded.Create( _CurrentLoadingBundle.assetInfo.Name) );
            }
            // Clearing this last keeps IsBusyLoading true until the bundle is registered and
            // announced.
            _CurrentLoadingBundle = null;//signify no longer loading.
        }
		
		/// <summary>
		/// Loads an object from a particular bundle that has been loaded.
		/// </summary>
        public override UnityEngine.Object LoadObject(string bundle, string objname, System.Type type)
        {
            Object go = null;
            // A bundle that is still loading is not in this table, so objects can only be read
            // after OpenComplete.
            Assert(_LoadedBundlesInfo.ContainsKey(bundle), "Bundle not yet loaded: " + bundle);
            try
            {
                go = _LoadedBundlesInfo[bundle].bundle.LoadAsset(objname, type);
            }
            catch (System.Exception e)
            {
                LogError("Unable to instantiate: " + objname + " because: " + e.Message);
            }
                
            // A missing asset returns null rather than throwing, so this catches the case the try
            // block cannot.
            if (go == null)
            {
                LogError("Unable to instantiate: " + objname + " for reason unknown");
            }

            Assert(go != null, "Object not found in bundle: " + objname);

            return go;
        }
		
		/// <summary>
		/// Gets the requested bundle info.
		/// </summary>
        public override LgBundleControlFile.BundleInfo GetBundleInfo(string name)
        {
            LgBundleControlFile.BundleInfo bundleInfo = null;
            DebugAssert(_RegisteredBundlesInfo.ContainsKey(name), "Unknown bundle: " + name);
            for (int i=0; i<_BundleControlFile.Bundles.Count; i++)
            {
                if( _BundleControlFile.Bundles[i].Name == _RegisteredBundlesInfo[name].Filename)
                {
                    bundleInfo = _BundleControlFile.Bundles[i];
                    break;
                }
            }

            DebugAssert(bundleInfo!=null, "Cant find bundle: " + name + " in: " + _BundleControlFile.Bundles.Serialize());

            return bundleInfo;
        }
    }
}
