/*
 * Accessors hold three views of one data source: the given createable node, plus a modifiable
 * clone and a read-only clone. The generic layers add Read, Modify and Create in turn, each
 * checking in its constructor that the data allows that level. Modify and Create report a change
 * to the data source manager at most once per rendered frame. GetAccessor finds the registered
 * accessor through the core's data source manager.
 */
using System;
using BelviMex.CoreClasses;
using UnityEngine;

using BelviMex.DataSourceManager;

namespace BelviMex.DataSourceManager
{
    public abstract class LgDataSourceAccessor : LgBaseClass
    {
        internal LgJsonNode readData;
        internal LgJsonNode modifyData;
        internal LgJsonNode createData;

        public LgDataSourceAccessor(LgJsonNode data)
            :base()
        {
            DebugAssert(data != null, "null data provided for type: " + this.GetType());
            DebugAssert(data.IsCreateable(), "attempting to create an accessor without create permissions.");

            // createData is the node passed in; modifyData and readData are clones with narrower
            // permissions.
            createData = data;
            modifyData = data.Clone(LgJsonNode.Permissions.MODIFIABLE) as LgJsonNode;
            readData = data.Clone(LgJsonNode.Permissions.READONLY) as LgJsonNode;
        }

        public string GetName()
        {
            return readData.GetType().ToString();
        }

        public Type GetDataType()
        {
            return readData.GetType();
        }
    }

    public abstract class LgDataSourceReadableAccessor<A, D> : LgDataSourceAccessor
        where A : LgDataSourceAccessor
        where D : LgJsonNode
    {
        public LgDataSourceReadableAccessor(LgJsonNode data) : base(data) { }

        public static A GetAccessor()
        {
            // The cast uses as, so the result is null when the accessor registered for D is not of
            // type A.
            return LgCoreLoader.GetCore().GetManager<LgIDataSourceManager>().AccessDataSource<D>() as A;
        }

        public D Read { get { return readData as D; } }
    }

    public abstract class LgDataSourceModifiableAccessor<A, D> : LgDataSourceReadableAccessor<A, D>
        where A : LgDataSourceAccessor
        where D : LgJsonNode
    {
        int lastNotifyFrame = 0;
        public LgDataSourceModifiableAccessor(LgJsonNode data) : base(data)
        {
            DebugAssert(data.IsModifiable(), "provided data is not modifiable: " + data.GetType());
            lastNotifyFrame = Time.renderedFrameCount;
        }

        protected void CheckNotify()
        {
            // For example, reading Modify three times in one frame sends one notification. The
            // constructor records the current frame, so access in that same frame sends none. The
            // read-only clone is what gets passed.
            if (lastNotifyFrame != Time.renderedFrameCount)
            {
                lastNotifyFrame = Time.renderedFrameCount;
                DataSourceManager.NotifyDataModification(readData);
            }
        }

        public D Modify { get { CheckNotify(); return modifyData as D; } }
    }

    public abstract class LgDataSourceCreateableAccessor<A, D> : LgDataSourceModifiableAccessor<A, D>
        where A : LgDataSourceAccessor
        where D : LgJsonNode
    {
        public LgDataSourceCreateableAccessor(LgJsonNode data) : base(data)
        {
            DebugAssert(data.IsCreateable(), "provided data is not creatable: " + data.GetType());
        }

        public D Create { get { CheckNotify(); return createData as D; } }
    }
}
