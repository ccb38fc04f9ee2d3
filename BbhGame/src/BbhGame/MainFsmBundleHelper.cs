/*
 * Drives startup asset-bundle setup as a chain of FSM states, where each state hands control to
 * the next with SwapState from its EnterState or from a handler. It reads the bundle control file
 * from streaming assets and registers it with AssetManager. It then registers each logical bundle
 * name against its file name and loads the GUI bundle, showing progress on the main FSM's splash
 * screen. Once the asset manager reports no pending downloads, it tells the main FSM the GUI
 * bundle is ready, queues more bundles on a new background downloader and drops to the null state,
 * which is what IsDone reports. Order matters, because bundles are loaded by the names registered
 * in the earlier states.
 */
using System.Collections.Generic;
using UnityEngine;
using BelviMex;
using BelviMex.BundleManager;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using static BbhGame.BbhFsmMessages;
using System;
using LgPlayfab;

namespace BbhGame
{
    public class MainFsmBundleHelper : LgFsm
    {
        /// <summary>
        /// File names of the bundles. Each is paired with a logical bundle name in
        /// Register_BundlesState, and later load and download calls use the logical name, not
        /// these.
        /// </summary>
        private const string SOUNDS_CORE        = "sounds_core";
        private const string MAINMENU_SOUNDS    = "mainmenusounds_core";
        private const string GUI                = "gui";
        private const string LODGE              = "lodge";
        private const string ANIMALS            = "animals";
        private const string HUNT_BC            = "hunt_britishcolumbia";
        private const string HUNT_ID            = "hunt_idaho";
        private const string HUNT_IL            = "hunt_illinois";
        private const string HUNT_MN            = "hunt_minnesota";
        private const string HUNT_MT            = "hunt_montana";
        private const string HUNT_NV            = "hunt_nevada";
        private const string HUNT_SK            = "hunt_saskatchewan";
        private const string HUNT_WV            = "hunt_westvirginia";
        private const string HUNT_WY            = "hunt_wyoming";
        private const string SHARED_HUNT        = "sharedhuntstuff";
        private const string MINI_PP            = "minigames_pappy";
        private const string MINI_DH            = "minigames_duckhunt";
        private const string MINI_NG            = "minigames_nightofthegnomes";
        private const string MINI_SP            = "minigames_sodapult";
        private const string MINI_SS            = "minigames_shootingsack";
        private const string MINI_TF            = "minigames_tirefire";

        /// <summary>
        /// The main state machine that owns this helper. It supplies the splash text and progress
        /// text and is the target of the GUI-ready message.
        /// </summary>
        private BbhMainFsm _mainRef;

        public MainFsmBundleHelper(BbhMainFsm mainRef)
        {
            _mainRef = mainRef;
            // The constructor starts the chain at once, so creating the helper begins the
            // control-file load.
            SwapState(new RequestControlFileState());
        }

        /// <summary>
        /// True once the chain has swapped to the null state. That happens at the end of
        /// LoadAdditionalBundlesState, after the GUI bundle is in and the background tasks are
        /// queued.
        /// </summary>
        public bool IsDone { get { return IsNullState(); } }

        private class BaseState : LgFsmState<MainFsmBundleHelper>
        {
        }

        private class RequestControlFileState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                string path = string.Format("/Bundles/");
                path += "Android/";

                // Reads /Bundles/Android/bundleInfoJson.txt under streaming assets through the
                // generic streaming-asset state. LoadBundleControlFileState then reads the outcome
                // from the bSuccess and fileContents it inherits.
                SwapState(new LoadStreamingAssetFileState<MainFsmBundleHelper>(
                    new LoadBundleControlFileState(),
                    LgFile.CreateStreamingAssetsPath(path +"bundleInfoJson.txt"), false
                )
                );
            }
        }

        private class LoadBundleControlFileState : StreamingFileResultState<MainFsmBundleHelper>
        {
            protected override void EnterState()
            {
                base.EnterState();

                LgBaseClass.DebugAssert(bSuccess, "Failed to load bundle control file!");

                LgBundleControlFile controlfile = LgBundleControlFile.ParseFromString(fileContents);
                // The control file is registered before any bundle is registered or loaded.
                AssetManager.RegisterBundleControlFile(controlfile);

                SwapState(new Register_BundlesState());
            }
        }

        private class Register_BundlesState : BaseState
        {

            protected override void EnterState()
            {
                base.EnterState();

                // The two lists are parallel: entry i of name_list is the logical name and entry i
                // of file_list is its file. Additions must be made in pairs to keep them aligned.
                List<string> name_list = new List<string>();
                List<string> file_list = new List<string>();

                name_list.Add("Sounds_Core");
                file_list.Add(SOUNDS_CORE);

                name_list.Add("MainMenuSounds_Core");
                file_list.Add(MAINMENU_SOUNDS);

                name_list.Add("GuiMainBundle");
                file_list.Add(GUI);

                name_list.Add("LodgeBundle");
                file_list.Add(LODGE);

                name_list.Add("AnimalsBundle");
                file_list.Add(ANIMALS);

                name_list.Add("BundleName_Hunt_BritishColumbia");
                file_list.Add(HUNT_BC);

                name_list.Add("BundleName_Hunt_Idaho");
                file_list.Add(HUNT_ID);

                name_list.Add("BundleName_Hunt_Illinois");
                file_list.Add(HUNT_IL);

                name_list.Add("BundleName_Hunt_Minnesota");
                file_list.Add(HUNT_MN);

                name_list.Add("BundleName_Hunt_Montana");  
                file_list.Add(HUNT_MT);

                name_list.Add("BundleName_Hunt_Nevada");
                file_list.Add(HUNT_NV);

                name_list.Add("BundleName_Hunt_Saskatchewan");
                file_list.Add(HUNT_SK);

                name_list.Add("BundleName_Hunt_WestVirginia");
                file_list.Add(HUNT_WV);

                name_list.Add("BundleName_MiniGame_Pappy");
                file_list.Add(MINI_PP);

                name_list.Add("BundleName_MiniGame_DuckHunt");
                file_list.Add(MINI_DH);

                name_list.Add("BundleName_MiniGame_NightOfTheGnomes");
                file_list.Add(MINI_NG);
                
                name_list.Add("BundleName_MiniGame_SodaPult");
                file_list.Add(MINI_SP);

                name_list.Add("BundleName_MiniGame_TireFire");
                file_list.Add(MINI_TF);

                name_list.Add("BundleName_MiniGame_ShootingShack");
                file_list.Add(MINI_SS);

                name_list.Add("BundleName_Hunt_Wyoming");
                file_list.Add(HUNT_WY);

                name_list.Add("BundleName_SharedHuntStuff");
                file_list.Add(SHARED_HUNT);

                // Registers one LgAssetBundleInfo per pair. For example, index 2 registers
                // "GuiMainBundle" with the file "gui".
                for (int i = 0; i < name_list.Count; ++i)
                {
                    LgAssetBundleInfo info = LgJsonNode.Create<LgAssetBundleInfo>();

                    info.Name = name_list[i];
                    info.Filename = file_list[i];

                    AssetManager.RegisterAssetBundle(info);
                }

                // Loading starts only after every name is registered, because LoadGuiBundlesState
                // asks for "GuiMainBundle" by its logical name.
                SwapState(new LoadGuiBundlesState());
            }                
        }

        /// <summary>
        /// Messages this helper sends. LoadedGuiBundle goes to the main FSM when the GUI bundle has
        /// finished downloading.
        /// </summary>
        public static class BbhBundlerHelperMessages
        {
            public class BaseMessage : LgFsmMessages.LgFsmMessage
            {
            }

            public class LoadedGuiBundle : BaseMessage
            {
            }

            public class LoadedAdditionalBundles : BaseMessage
            {
            }
        }

        private class LoadGuiBundlesState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                parentFsm._mainRef.SetSplashText(BbhLocKeys.LoadingText_LoadingBundles);

                // Raises the decompression thread priority, then starts the GUI bundle load.
                // Completion is detected through the AssetsRefreshed handler; the frame handler
                // only updates the progress text.
                BundleManager.SetDecompressionPriority(ThreadPriority.High);
                AssetManager.LoadAssetBundle("GuiMainBundle");

                AddMessageHandler<AssetManagerMessages.AssetsRefreshed>(RefreshHandler);
                SetFrameUpdateHandler(CheckBundleProgress);
            }

            /// <summary>
            /// Runs every half second because of the DelayFrameUpdate at its end. It writes "100%"
            /// once the bundle is loaded, and otherwise a figure derived from the current download
            /// progress and the bundle size.
            /// </summary>
            private void CheckBundleProgress()
            {
                if (BundleManager.IsBundleLoaded("GuiMainBundle"))
                {
                    parentFsm._mainRef.ProgressText = "100%";
                }
                else
                {
                    uint size = BundleManager.GetBundleSize("GuiMainBundle");
                    int downloaded = 0, downloadSize = 0;
                    BundleManager.GetCurrentBundleDownloadedProgress(out downloaded, out downloadSize);

                    // This is integer division, done before the value becomes a float, so any
                    // partial progress truncates to a whole number. For example 500 downloaded with
                    // size 1000 gives 0.
                    float p = downloaded / (long)size;

                    parentFsm._mainRef.ProgressText = string.Format("{0:0}%", Math.Floor(p / (float)100));
                }
                DelayFrameUpdate(0.5f);
            }

            private void RefreshHandler(AssetManagerMessages.AssetsRefreshed obj)
            {
                LgBaseClass.Log("BundleHelper --- Assets Refreshed");

                // A refresh can arrive while other downloads are still pending. The state advances
                // only when the pending download size is zero; otherwise it waits for the next
                // refresh.
                if (AssetManager.GetPendingAssetBundlesDownloadSize() == 0)
                {
                    // Addressed to the main FSM's InstanceId so that only it receives the message.
                    // The message is sent before the state swap.
                    SendMessage(LgJsonNode.Create<BbhBundlerHelperMessages.LoadedGuiBundle>(), parentFsm._mainRef.InstanceId);

                    SwapState(new LoadAdditionalBundlesState());
                }
            }

            protected override void ExitState()
            {
                base.ExitState();
                // Clears the progress label when leaving the GUI load, whichever way the state is
                // left.
                parentFsm._mainRef.ProgressText = string.Empty;
            }

        }

        
        private class LoadAdditionalBundlesState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                // A new background downloader replaces whatever Bbh.BackgroundDownloader held. The
                // six tasks below are queued on it in this order; the remaining registered bundles
                // are not queued here.
                Bbh.BackgroundDownloader = new BbhBackgroundDownloadFsm();

                Bbh.BackgroundDownloader.AddBundleDownloadTask("LodgeBundle", false);              
                Bbh.BackgroundDownloader.AddBundleDownloadTask("MainMenuSounds_Core", false);
                Bbh.BackgroundDownloader.AddBundleDownloadTask("AnimalsBundle", false);
                Bbh.BackgroundDownloader.AddBundleDownloadTask("BundleName_SharedHuntStuff", false);

                Bbh.BackgroundDownloader.AddBundleDownloadTask("BundleName_Hunt_WestVirginia", false);

                Bbh.BackgroundDownloader.AddBundleDownloadTask("Sounds_Core", false);

                // Swapping to null ends this FSM and makes IsDone true, while the queued downloads
                // continue in the background downloader.
                SwapState(null);
            }
        }
    }
}
