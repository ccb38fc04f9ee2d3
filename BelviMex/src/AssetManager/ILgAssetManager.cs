using System;
using System.Collections.Generic;
using UnityEngine;

using BelviMex;
using BelviMex.BundleManager;
using BelviMex.CoreClasses;

namespace BelviMex.AssetManager
{
    /// <summary>
    /// Public interface of the asset manager: scene and streaming-file loading, bundle loading
    /// through the bundle manager, and name/unique-id lookup of the objects, textures and atlases
    /// found in the loaded scenes.
    /// </summary>
    public abstract class ILgAssetManager : LgCoreManagerFsm
    {
        #region Scenes and streaming files

        public abstract void LoadSceneAsynch(string sceneName);
        public abstract void LoadSceneAdditiveAsynch(string sceneName);

        /// <summary>
        /// Reads a file from the streaming assets folder; its contents arrive in a
        /// StreamingFileLoaded message.
        /// </summary>
        public abstract void LoadStreamingAssetsFile(string filename, bool bFailSilent = false);

        /// <summary>
        /// True while scenes, files or bundles are still being loaded or the lookup tables still
        /// need a refresh.
        /// </summary>
        public abstract bool IsLoading();

        public abstract void RefreshAssets();

        #endregion

        #region Bundles

        public abstract void RegisterAssetBundle(LgAssetBundleInfo bundleInfo);
        public abstract void RegisterBundleControlFile(LgBundleControlFile controlFile);
        public abstract LgBundleControlFile GetRegisteredBundleControlFile();

        public abstract bool PreloadAssetBundles();
        public abstract bool LoadAssetBundle(string name);
        public abstract void UnloadAssetBundle(string name);
        public abstract uint GetPendingAssetBundlesDownloadSize();

        public abstract UnityEngine.Object LoadObjectFromAssetBundle(string bundle, string objname, Type type);

        #endregion

        #region Lookup

        public abstract GameObject TryFindGameObject(string objName);
        public abstract GameObject FindGameObject(string objName);

        public abstract GameObject TryFindGameObjectByUID(int uid);
        public abstract GameObject FindGameObjectByUID(int uid);
        public abstract int GameObjectGetUid(GameObject go);

        public abstract Texture TryFindTexture(string texName);
        public abstract Texture FindTexture(string texName);

        public abstract object FindAtlasByName(string name);

        public abstract object[] GetComponentsForGameObjects(Type type);

        #endregion

        #region Instancing and notifications

        public abstract GameObject InstantiatePrefab(UnityEngine.Object prefab);
        public abstract GameObject CloneGameObject(GameObject goObject);

        /// <summary>
        /// Tells the manager that objects were destroyed, so its lookup tables get rebuilt.
        /// </summary>
        public abstract void NotifyAssetsDeleted();
        public abstract void NotifyGameObjectNameChanged(GameObject obj, string oldName);

        #endregion

        #region Statistics

        public abstract int GetGameObjectCount();
        public abstract HashSet<string> GetGameObjectNameHashSet();
        public abstract int GetTextureCount();
        public abstract int GetMaterialCount();
        public abstract string LogLoadedTextures();
        public abstract string[] SanityCheckTexturesinScene();

        #endregion

        protected ILgAssetManager() { }

        /// <summary>
        /// Creates and registers the manager only once; later calls do nothing. The bundle manager
        /// (and with it the coroutine manager) is loaded first, since bundle loading goes through
        /// it.
        /// </summary>
        public static void Load()
        {
            ILgBundleManager.Load();
            if (LgCoreLoader.GetCore().TryGetManager<ILgAssetManager>() == null)
            {
                LgAssetManagerImplementation assetManager = new LgAssetManagerImplementation();
                LgCoreLoader.GetCore().RegisterManager(assetManager);
            }
        }
    }
}
