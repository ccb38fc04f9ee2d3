/*
 * Declares the browser bridge the rest of the code uses: calls into page JavaScript, request ids
 * whose replies go to an FSM, and dialogs, plus a static Load that registers the concrete
 * implementation with the core.
 */
namespace BelviMex.WebplayerManager {
    public abstract class ILgWebplayerManager : LgCoreManagerFsm {
        public abstract void InjectJavascript(string script);
        public abstract void CallJavascript(string methodName, params object[] args);
        public abstract int CallJavascriptWithCallback(string methodName, int fsmId, params object[] args);
        public abstract void KeepCallbackOpen(int requestId, bool open);
        public abstract void BrowserAlertDialog(string content);
        public abstract int AddPersistentListener(int fsmId);
        public abstract void BrowserPromptDialog(string promptMessage, string defaultText, int recieverId);
        public abstract void AddJsMessageReceiver(string message, int receiverId);

        protected ILgWebplayerManager() {
        }

        /// <summary>
        /// The platform warning does not stop loading; registration happens whenever the core has
        /// no manager of this type yet, so a second call registers nothing.
        /// </summary>
        public static void Load() {
            if (!BelviMex.CoreClasses.LgBaseClass.IsWeb() && !BelviMex.CoreClasses.LgBaseClass.IsWebGL()) {
                BelviMex.CoreClasses.LgBaseClass.LogWarning("Ignoring load for webplayer manager - not on web platform");
            }

            if (LgCoreLoader.GetCore().TryGetManager<ILgWebplayerManager>() == null) {
                LgWebplayerManagerImpementation lgWebplayerManagerImp = new LgWebplayerManagerImpementation();
                LgCoreLoader.GetCore().RegisterManager(lgWebplayerManagerImp);
            }
        }

        /// <summary>
        /// Set by the implementation from the page's reply during its startup exchange.
        /// </summary>
        public string Browser { get; internal set; }       
        public string BrowserVersion { get; internal set; }
    }
}
