/*
 * Abstract data source manager: accessors are registered per data type, consumers are registered
 * against accessors, accessors are looked up by type, and modifications are reported through
 * NotifyDataModification. Load registers an LgDataSourceManagerFsm with the core only when no data
 * source manager is registered yet.
 */
using System;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BelviMex.DataSourceManager
{
    public abstract class LgIDataSourceManager : LgCoreManagerFsm
    {
        public abstract void RegisterDataSource(LgDataSourceAccessor dataSourceAccessor, string debugName);
        public abstract void UnregisterDataSource(LgDataSourceAccessor dataSourceAccessor);

        public abstract void RegisterDataSourceConsumer(LgDataSourceConsumer consumer, LgDataSourceAccessor dataAccessor, bool bIgnoreRegistration = false);
        public abstract void UnregisterAllForDataSourceConsumer(LgDataSourceConsumer consumer);

        /// <summary>
        /// The generic form takes the data type as a type argument limited to LgJsonNode; the other
        /// form takes it at run time.
        /// </summary>
        public abstract LgDataSourceAccessor AccessDataSource<T>() where T : LgJsonNode;
        public abstract LgDataSourceAccessor AccessDataSource(Type dataType);
        public abstract Type[] GetRegisteredSources();

        public abstract string GetDebugNameForSource(Type type);

        public abstract void NotifyDataModification(LgJsonNode data);

        protected LgIDataSourceManager() 
            : base()
        {

        }

        public static void Load()
        {
            if (LgCoreLoader.GetCore().TryGetManager<LgIDataSourceManager>() == null)
            {
                LgDataSourceManagerFsm impl = new LgDataSourceManagerFsm();
                LgCoreLoader.GetCore().RegisterManager(impl);
            }
        }
    }
}
