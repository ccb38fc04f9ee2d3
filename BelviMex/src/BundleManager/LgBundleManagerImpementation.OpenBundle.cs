using System;
using System.Collections;
using UnityEngine;

using BelviMex.CoroutineManager;
using BelviMex.CoreClasses;

namespace BelviMex.BundleManager
{
    internal partial class LgBundleManagerImpementation
    {
        const string _FILE_URL_PREFIX = "file://";

        /// <summary>
        /// Opens the bundle of _CurrentLoadingBundle. It fills in bundle, bSuccess and errorString
        /// and keeps the download counters up to date; OpenComplete then registers and announces
        /// the result once this routine has ended.
        /// </summary>
        /// <remarks>
        /// The file is the control file entry's FileWithPath (or, without one, the registered
        /// Filename). A path without a scheme is taken relative to the streaming assets folder.
        /// Local files are opened straight from disk unless loading from cache is enabled; other
        /// urls are downloaded, through the cache when it is enabled, using the entry's version and
        /// CRC.
        /// </remarks>
        private IEnumerator OpenBundle()
        {
            LoadedBundleInfo loading = _CurrentLoadingBundle;
            LgBaseClass.DebugAssert(loading != null, "OpenBundle started with no bundle to load");

            LgBundleControlFile.BundleInfo controlInfo = _FindControlInfo(loading.assetInfo.Filename);
            if (controlInfo == null)
            {
                LogWarning("Bundle not in the control file, opening by file name: " + loading.assetInfo.Filename);
            }

            string path = (controlInfo != null && !string.IsNullOrEmpty(controlInfo.FileWithPath)) ? controlInfo.FileWithPath : loading.assetInfo.Filename;
            string url = path.Contains("://") ? path : LgFile.CreateStreamingAssetsPath(path);

            _CurrentDownloadedBytes = 0;
            _CurrentDownloadedSize = controlInfo != null ? (int)controlInfo.SizeInBytes : 0;

            Log("Opening bundle: " + loading.assetInfo.Name + " from: " + url);

            if (url.StartsWith(_FILE_URL_PREFIX) && !_LoadFromCache)
            {
                string localPath = url.Substring(_FILE_URL_PREFIX.Length);
                try
                {
                    loading.bundle = AssetBundle.LoadFromFile(localPath);
                    if (loading.bundle == null)
                    {
                        loading.errorString = "Not a loadable asset bundle: " + localPath;
                    }
                }
                catch (Exception e)
                {
                    loading.errorString = e.Message;
                }
            }
            else
            {
                WWW www = null;
                try
                {
                    if (_LoadFromCache && controlInfo != null)
                    {
                        www = WWW.LoadFromCacheOrDownload(url, controlInfo.Version, controlInfo.Crc);
                    }
                    else
                    {
                        www = new WWW(url);
                    }
                    www.threadPriority = _DecompressionPriority;
                }
                catch (Exception e)
                {
                    loading.errorString = e.Message;
                }

                if (www != null)
                {
                    while (!www.isDone)
                    {
                        _CurrentDownloadedBytes = (int)(www.progress * _CurrentDownloadedSize);
                        yield return null;
                    }

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        loading.errorString = www.error;
                    }
                    else
                    {
                        loading.bundle = www.assetBundle;
                        if (loading.bundle == null)
                        {
                            loading.errorString = "Downloaded file is not an asset bundle: " + url;
                        }
                    }
                    www.Dispose();
                }
            }

            loading.bSuccess = loading.bundle != null;
            if (loading.bSuccess)
            {
                _CurrentDownloadedBytes = _CurrentDownloadedSize;
            }
            else
            {
                LogError("Failed to open bundle: " + loading.assetInfo.Name + " from: " + url + ", error: " + loading.errorString);
            }
        }

        /// <summary>
        /// The control file entry with this file name, or null.
        /// </summary>
        private LgBundleControlFile.BundleInfo _FindControlInfo(string filename)
        {
            LgBundleControlFile.BundleInfo controlInfo = null;
            if (_BundleControlFile != null && _BundleControlFile.Bundles != null)
            {
                for (int i = 0; i < _BundleControlFile.Bundles.Count; i++)
                {
                    if (_BundleControlFile.Bundles[i].Name == filename)
                    {
                        controlInfo = _BundleControlFile.Bundles[i];
                        break;
                    }
                }
            }
            return controlInfo;
        }
    }
}
