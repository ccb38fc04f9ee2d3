using BelviMex;
using BelviMex.CoreClasses;

namespace BelviMex.FirebaseManager
{
    /// <summary>
    /// Public interface of the Firebase manager. Its results travel as
    /// LgFsmMessages.FirebaseManagerMessages; the game only loads it.
    /// </summary>
    public abstract class ILgFirebaseManager : LgCoreManagerFsm
    {
        protected ILgFirebaseManager() { }

        /// <summary>
        /// Creates and registers the manager only once; later calls do nothing.
        /// </summary>
        public static void Load()
        {
            if (LgCoreLoader.GetCore().TryGetManager<ILgFirebaseManager>() == null)
            {
                LgFirebaseManagerImplementation firebaseManager = new LgFirebaseManagerImplementation();
                LgCoreLoader.GetCore().RegisterManager(firebaseManager);
            }
        }
    }
}
