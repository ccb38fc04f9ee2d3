/*
 * Loads one named asset bundle as a chain of states. InitState loads the bundle manager,
 * LoadControlFileState builds a per-platform path and hands off to a streaming-file helper state,
 * ProcessControlFileState parses and registers the control file, and LoadBundleState registers the
 * bundle, starts the load and polls until the manager is no longer busy. Every ending broadcasts a
 * CompleteMessage carrying the bundle name and success and error flags, then swaps to a null
 * state. The control file name and bundle name given to the constructor, and the parsed control
 * file, live on the machine and are read by the states through parentFsm.
 */
using BelviMex.CoreClasses;
using UnityEngine;
using BelviMex.DataSourceManager;

namespace BelviMex.BundleManager
{
    public class SimpleLoaderFsm : LgPersistentFsm
	{
		private string _ControlFileName;
		private string _BundleName;
		private LgBundleControlFile _ControlFile;
        public SimpleLoaderFsm(string controlFileName, string bundleName)
            :base()
        {
			_ControlFileName = controlFileName;
			_BundleName = bundleName;
            // startup state
            SwapState(new InitState());
        }
		
        #region MessagesToSend
        /// <summary>
        /// Each property is stored as a keyed value on the underlying JSON node, so an unset
        /// BundleName reads as an empty string and unset flags read as false.
        /// </summary>
        public class CompleteMessage : LgFsmMessages.LgFsmMessage
        {
			public CompleteMessage() { }
			
            public string BundleName
            {
                get
                {
                    return GetValue("BundleName", string.Empty);
                }
                set
                {
                    SetValue("BundleName", value);
                }
            }
			
			public bool Success
			{
				get
				{
					return GetValue("Success", false);
				}
				set
				{
					SetValue("Success", value);
				}
			}
			
			public bool Error
			{
				get
				{
					return GetValue("Error", false);
				}
				set
				{
					SetValue("Error", value);
				}
			}
        }
        #endregion


        private class BaseState : LgFsmState<SimpleLoaderFsm>
        {
			public BaseState() : base() {}
		}
		
		private class InitState : BaseState
		{
			public InitState()
				: base()
			{
			}
			
			protected override void EnterState()
			{
				ILgBundleManager.Load();
				SwapState(new LoadControlFileState());
			}
		}
		
        private class LoadControlFileState : BaseState
        {
            public LoadControlFileState()
                : base()
            {
            }
			
            protected override void EnterState()
            {	
				base.EnterState();
				LgBaseClass.Log("Loading control file..");
				// For example, on Android with control file name "bundles.json" the path becomes
				// "/Bundles/Android/bundles.json" before being turned into a streaming-assets
				// path.
				string platform = "/Bundles/";
				if(LgBaseClass.IsIos())
				{
					platform += "Ios/";
				}
				else if(LgBaseClass.IsWeb())
				{
					platform += "Web/";
				}
                else if(LgBaseClass.IsWebGL())
                {
                    platform += "WebGl/";
                }
				else if(LgBaseClass.IsAndroid())
				{
					platform += "Android/";
				}
				else
				{
					// An unsupported platform only raises a debug assert, so the path keeps no
					// platform folder.
					LgBaseClass.DebugAssert(false, "Unsupported platform: " + Application.platform);
				}
				string fullPath = LgFile.CreateStreamingAssetsPath(platform + parentFsm._ControlFileName);
				// ProcessControlFileState is handed over as the next state; its bSuccess and
				// fileContents come from the StreamingFileResultState base it derives from.
				SwapState(new LgFsmHelperStates.LoadStreamingAssetFileState<SimpleLoaderFsm>(new ProcessControlFileState(), fullPath));
            }
        }

        private class ProcessControlFileState : LgFsmHelperStates.StreamingFileResultState<SimpleLoaderFsm>
        {
            public ProcessControlFileState()
                : base()
            {
            }
			
            protected override void EnterState()
            {
                if (bSuccess)
                {
                    // The control file is parsed read-only and registered before the bundle is
                    // loaded, so the bundle manager can match bundle entries by file name.
                    parentFsm._ControlFile = LgBundleControlFile.ParseFromString(fileContents, LgJsonNode.Permissions.READONLY);
                    this.BundleManager.RegisterBundleControlFile(parentFsm._ControlFile);
                    SwapState(new LoadBundleState());
                }
                else
                {
                    // On failure a complete message reporting the error is sent and the machine
                    // finishes.
                    LgBaseClass.DebugAssert(false, "Unable to process control file");
                    CompleteMessage message = LgJsonNode.Create<CompleteMessage>();
                    message.BundleName = parentFsm._BundleName;
                    message.Success = false;
                    message.Error = true;
                    BroadcastMessage(message);
                    SwapState(null);
                }
            }
        }
		
        private class LoadBundleState : BaseState
        {
            public LoadBundleState()
                : base()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();

				LgAssetBundleInfo baseBundle = LgJsonNode.Create<LgAssetBundleInfo>();
				baseBundle.Name = parentFsm._BundleName;
				// A bundle named "Level1" is registered with the file "Level1.unity3d".
				// Registration adds to a dictionary keyed by name, so registering the same name a
				// second time throws.
				baseBundle.Filename = parentFsm._BundleName+".unity3d";
                this.BundleManager.RegisterAssetBundle(baseBundle);
				
                // activate it on the bundle manager, but this is all we care about at this level.
                bool b = this.BundleManager.LoadBundle(baseBundle.Name);
                // LoadBundle returns false only when another bundle is still loading; it returns
                // true when the bundle is already loaded.
                LgBaseClass.DebugAssert(b, "Failed to start loading bundle: " + baseBundle.Name);
            }

            protected override void FrameUpdate()
            {
                base.FrameUpdate();
                int downloaded, size;
                // Progress is read before the busy check; when nothing is loading both values come
                // back as zero.
                this.BundleManager.GetCurrentBundleDownloadedProgress(out downloaded, out size);
                if (this.BundleManager.IsBusyLoading())
                {
                    LgBaseClass.Log("Download progress: " + downloaded + " / " + size);
                    DelayFrameUpdate(0.1f);
                }
                else
                {
					CompleteMessage message = LgJsonNode.Create<CompleteMessage>();
					message.BundleName = parentFsm._BundleName;
					// A failed load also ends the wait, so success is whether the bundle is loaded.
					message.Success = this.BundleManager.IsBundleLoaded(parentFsm._BundleName);
					// Here Error is always the inverse of Success, while the control-file failure
					// path sets Success false and Error true directly.
					message.Error = !message.Success;
					BroadcastMessage(message);
                    SwapState(null);// work finished! regardless of load state.
                }
            }
        }
	}
}
