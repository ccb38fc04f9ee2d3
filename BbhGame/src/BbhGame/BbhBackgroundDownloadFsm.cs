/*
 * Queues asset bundles and asks BundleManager to load them one at a time, in the order they were
 * added, and reports their combined progress. WorkState walks the shared list by index and moves
 * on only when LoadBundle accepts a request. BundleLoaded messages mark matching entries and
 * unload them when that was requested. Entries added while WorkState runs are still picked up,
 * because the index is checked against the current list count.
 */
using System.Collections.Generic;
using BelviMex;
using BelviMex.AssetManager;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using static BelviMex.LgFsmMessages.BundleManagerMessages;

namespace BbhGame {
  public class BbhBackgroundDownloadFsm : LgFsm {
    /// <summary>
    /// List order matters: both the request index and the progress sum run in this order.
    /// </summary>
    List<Helper> _BundlesToPreload;

    class Helper {
      public string bundleName;
      public bool unloadAfterDownload;
      public bool bWasLoaded;
      public Helper(string b, bool unload) {
        bundleName = b;
        unloadAfterDownload = unload;
      }
    }

    public BbhBackgroundDownloadFsm() {
      _BundlesToPreload = new List<Helper>();
      SwapState(new InitState());
    }

    public void AddBundleDownloadTask(string bundleName, bool bUnloadAfterDownload) {
      // Flags a bundle that is already loaded when it is queued; it is still added.
      LgBaseClass.DebugAssert(!BundleManager.IsBundleLoaded(bundleName), "Bundle already loaded: "+bundleName);
      _BundlesToPreload.Add(new Helper(bundleName, bUnloadAfterDownload));
    }

    /// <param name="name"> stop after the bundle with this name; if it is not in the load queue, all queued bundles are counted</param>
    public void GetProgressToBundle(string name, out uint totalSize, out uint progress) {
      // Example: A (100, loaded), B (200, 50 bytes downloaded), C (300), with name "B": totalSize
      // 300 and progress 150; C is not counted.
      totalSize = progress = 0;
      for(int i = 0; i < _BundlesToPreload.Count; i++) {
        uint size = BundleManager.GetBundleSize(_BundlesToPreload[i].bundleName);
        totalSize += size;

        int downloaded = 0, downloadSize = 0;
        if(BundleManager.IsBundleLoaded(_BundlesToPreload[i].bundleName)) {
          progress += size;
        } else if(BundleManager.GetCurrentBundleDownloadedProgress(out downloaded, out downloadSize) == _BundlesToPreload[i].bundleName) {
          progress += (uint)downloaded;
        }

        if(_BundlesToPreload[i].bundleName == name) {
          break;
        }
      }
    }

    public override void Destroy() {
      base.Destroy();
    }

    class InitState : LgFsmState<BbhBackgroundDownloadFsm> {
      protected override void EnterState() {
        base.EnterState();
        // There is no setup step; InitState hands over to WorkState at once.
        SwapState(new WorkState());
      }
    }

    class WorkState : LgFsmState<BbhBackgroundDownloadFsm> {
      /// <summary>
      /// Index of the next bundle to request; it does not advance when LoadBundle returns false, so
      /// that bundle is tried again on the next pass.
      /// </summary>
      int preloadRequests = 0;

      protected override void EnterState() {
        base.EnterState();
        AddMessageHandler<BundleLoaded>(BundleLoadedHandler);
      }

      protected override void FrameUpdate() {
        base.FrameUpdate();
        // Each pass requests at most one bundle, and DelayFrameUpdate(1f) spaces the passes.
        DelayFrameUpdate(1f);
        if(preloadRequests < parentFsm._BundlesToPreload.Count) {
          if(BundleManager.LoadBundle(parentFsm._BundlesToPreload[preloadRequests].bundleName)) {
            ++preloadRequests;
          }
        }
      }

      void BundleLoadedHandler(BundleLoaded obj) {
        // Only the first entry with a matching name is marked or unloaded.
        for(int i = 0; i < parentFsm._BundlesToPreload.Count; i++) {
          if(parentFsm._BundlesToPreload[i].bundleName == obj.BundleName) {
            parentFsm._BundlesToPreload[i].bWasLoaded = true;
            if(parentFsm._BundlesToPreload[i].unloadAfterDownload) {
              BundleManager.UnloadBundle(parentFsm._BundlesToPreload[i].bundleName);
            }
            break;
          }
        }
      }
    }
  }
}
