/*
 * Abstract bundle manager covering registration of bundle descriptions and a control file, loading
 * and unloading bundles and the objects inside them, progress and size queries, and decompression
 * priority. Load first loads the coroutine manager, then creates and registers the concrete bundle
 * manager only if the core has none, so a repeated call does not add a second one. The cache flag
 * set by SetLoadFromCache is stored for subclasses to read.
 */
using System;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.CoroutineManager;
using BelviMex.AssetManager;
using UnityEngine;

namespace BelviMex.BundleManager
{
	//
	// Interface
	//
	public abstract class ILgBundleManager : LgCoreManagerObj
	{
		protected bool _LoadFromCache;

		public abstract void RegisterAssetBundle(LgAssetBundleInfo bundleInfo);
		public abstract void RegisterBundleControlFile(LgBundleControlFile controlFile);
		public abstract LgBundleControlFile GetRegisteredBundleControlFile();


		public abstract bool IsBusyLoading();
		public abstract string GetCurrentBundleDownloadedProgress(out int bytesDownloaded, out int bytesSize);

		public abstract uint GetBundleSize(string name);
		
		public abstract void UnloadAll();
		public abstract void UnloadBundle(string bundlename);
		
		public abstract int PreloadBundles();
		public abstract bool LoadBundle(string name);

		public abstract UnityEngine.Object LoadObject(string bundle, string objname, System.Type type);
		
		public abstract LgBundleControlFile.BundleInfo GetBundleInfo(string name);
		public abstract bool IsBundleLoaded(string name);
		
		public abstract void SetDecompressionPriority(ThreadPriority priority);

		protected ILgBundleManager() { }

		public static void Load()
		{
			ILgCoroutineManager.Load();
			if(LgCoreLoader.GetCore().TryGetManager<ILgBundleManager>() == null) 
			{   
				LgBundleManagerImpementation bundleManager = new LgBundleManagerImpementation();
				LgCoreLoader.GetCore().RegisterManager(bundleManager);
			} 
		}
		public void SetLoadFromCache(bool bEnabled)
		{
			_LoadFromCache = bEnabled;
		}
	}
}
