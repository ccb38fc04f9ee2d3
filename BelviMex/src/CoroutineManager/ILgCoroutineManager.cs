/*
 * Abstract coroutine manager that exposes the active coroutine count; Load creates and registers
 * the implementation with the core only when no coroutine manager is registered yet.
 */
using UnityEngine;


namespace BelviMex.CoroutineManager
{
    public abstract class ILgCoroutineManager : LgCoreManagerFsm
    {
		public abstract int GetActiveCoroutineCount();
		
        public static void Load()
        {
            if (LgCoreLoader.GetCore().TryGetManager<ILgCoroutineManager>() == null)
            {
                LgCoroutineManagerImplementation impl = new LgCoroutineManagerImplementation();
                LgCoreLoader.GetCore().RegisterManager(impl);
            }
        }
	}
}
