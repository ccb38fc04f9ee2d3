using System;
using System.Collections.Generic;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BelviMex.DataSourceManager
{
    /// <summary>
    /// Keeps one accessor per data type and the consumers registered on each. Change notices are
    /// collected during the frame and handed to the consumers on the next frame update, so they
    /// see the data after the change that was announced when Modify or Create was read.
    /// </summary>
    internal class LgDataSourceManagerFsm : LgIDataSourceManager
    {
        class DataSource
        {
            public LgDataSourceAccessor accessor;
            public string debugName;
            public List<LgDataSourceConsumer> consumers = new List<LgDataSourceConsumer>();
        }

        /// <summary>
        /// Registered sources by data type (the accessor's GetDataType()).
        /// </summary>
        Dictionary<Type, DataSource> _Sources;

        /// <summary>
        /// Data types with a pending change notice, in the order they were first modified.
        /// </summary>
        List<Type> _PendingNotifications;

        internal LgDataSourceManagerFsm()
            : base()
        {
            _Sources = new Dictionary<Type, DataSource>();
            _PendingNotifications = new List<Type>();

            SwapState(new WorkingState());
        }

        public override void Destroy()
        {
            base.Destroy();

            _Sources.Clear();
            _PendingNotifications.Clear();
        }

        #region LgIDataSourceManager

        public override void RegisterDataSource(LgDataSourceAccessor dataSourceAccessor, string debugName)
        {
            LgBaseClass.DebugAssert(dataSourceAccessor != null, "Null accessor passed to RegisterDataSource", 2);

            Type dataType = dataSourceAccessor.GetDataType();
            LgBaseClass.DebugAssert(!_Sources.ContainsKey(dataType), "Data source already registered for type: " + dataType, 2);

            DataSource source = new DataSource();
            source.accessor = dataSourceAccessor;
            source.debugName = debugName;
            _Sources[dataType] = source;
        }

        public override void UnregisterDataSource(LgDataSourceAccessor dataSourceAccessor)
        {
            LgBaseClass.DebugAssert(dataSourceAccessor != null, "Null accessor passed to UnregisterDataSource", 2);

            Type dataType = dataSourceAccessor.GetDataType();
            DataSource source;
            if (_Sources.TryGetValue(dataType, out source) && source.accessor == dataSourceAccessor)
            {
                // Its consumers go with it, and so does any notice not yet delivered.
                _Sources.Remove(dataType);
                _PendingNotifications.Remove(dataType);
            }
            else
            {
                LgBaseClass.DebugAssert(false, "Unregistering a data source that is not registered: " + dataType, 2);
            }
        }

        /// <summary>
        /// A consumer registered twice on the same source is kept once; that asserts unless
        /// bIgnoreRegistration is set.
        /// </summary>
        public override void RegisterDataSourceConsumer(LgDataSourceConsumer consumer, LgDataSourceAccessor dataAccessor, bool bIgnoreRegistration = false)
        {
            LgBaseClass.DebugAssert(consumer != null, "Null consumer passed to RegisterDataSourceConsumer", 2);
            LgBaseClass.DebugAssert(dataAccessor != null, "Null accessor passed to RegisterDataSourceConsumer", 2);

            DataSource source;
            if (_Sources.TryGetValue(dataAccessor.GetDataType(), out source))
            {
                if (source.consumers.Contains(consumer))
                {
                    LgBaseClass.DebugAssert(bIgnoreRegistration, "Consumer " + consumer.GetName() + " is already registered for: " + dataAccessor.GetName(), 2);
                }
                else
                {
                    source.consumers.Add(consumer);
                }
            }
            else
            {
                LgBaseClass.DebugAssert(false, "Consumer " + consumer.GetName() + " registering for an unknown data source: " + dataAccessor.GetName(), 2);
            }
        }

        public override void UnregisterAllForDataSourceConsumer(LgDataSourceConsumer consumer)
        {
            foreach (KeyValuePair<Type, DataSource> kvp in _Sources)
            {
                kvp.Value.consumers.Remove(consumer);
            }
        }

        public override LgDataSourceAccessor AccessDataSource<T>()
        {
            return AccessDataSource(typeof(T));
        }

        public override LgDataSourceAccessor AccessDataSource(Type dataType)
        {
            DataSource source;
            _Sources.TryGetValue(dataType, out source);
            LgBaseClass.DebugAssert(source != null, "No data source registered for type: " + dataType, 2);

            return source != null ? source.accessor : null;
        }

        public override Type[] GetRegisteredSources()
        {
            Type[] types = new Type[_Sources.Count];
            _Sources.Keys.CopyTo(types, 0);
            return types;
        }

        public override string GetDebugNameForSource(Type type)
        {
            DataSource source;
            _Sources.TryGetValue(type, out source);
            LgBaseClass.DebugAssert(source != null, "No data source registered for type: " + type, 2);

            return source != null ? source.debugName : string.Empty;
        }

        /// <summary>
        /// Queues a change notice for the source of this data; several notices for one source in
        /// a frame are delivered once.
        /// </summary>
        public override void NotifyDataModification(LgJsonNode data)
        {
            LgBaseClass.DebugAssert(data != null, "Null data passed to NotifyDataModification", 2);

            Type dataType = data.GetType();
            LgBaseClass.DebugAssert(_Sources.ContainsKey(dataType), "Modification notice for an unknown data source: " + dataType, 2);

            if (!_PendingNotifications.Contains(dataType))
            {
                _PendingNotifications.Add(dataType);
            }
        }

        #endregion

        /// <summary>
        /// Hands the collected notices to the consumers of each modified source.
        /// </summary>
        private void _DeliverNotifications()
        {
            if (_PendingNotifications.Count > 0)
            {
                // Copied first: a consumer may modify data again while it is told, which queues a
                // new notice for the next frame.
                Type[] modified = _PendingNotifications.ToArray();
                _PendingNotifications.Clear();

                for (int i = 0; i < modified.Length; i++)
                {
                    DataSource source;
                    if (_Sources.TryGetValue(modified[i], out source))
                    {
                        LgDataSourceConsumer[] consumers = source.consumers.ToArray();
                        for (int j = 0; j < consumers.Length; j++)
                        {
                            consumers[j].DataSourceModified(source.accessor);
                        }
                    }
                }
            }
        }

        private class WorkingState : LgFsmState<LgDataSourceManagerFsm>
        {
            protected override void FrameUpdate()
            {
                parentFsm._DeliverNotifications();
            }
        }
    }
}
