using System;
using System.Collections.Generic;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// JSON array node whose items are read and written as T: a value type or string (items
    /// convert like LgJsonDictionary.GetValue), or a node type (items are nodes sharing their
    /// data with the array).
    /// </summary>
    public class LgJsonArray<T> : LgJsonNode
    {
        private static readonly bool _bItemsAreNodes = typeof(LgJsonNode).IsAssignableFrom(typeof(T));

        /// <summary>
        /// The array's data; null while the node is a null node.
        /// </summary>
        protected List<object> json;

        // Item nodes handed out, by the item data they wrap, so the same item gives the same node.
        private Dictionary<object, LgJsonNode> _ItemNodes;

        public LgJsonArray()
        {
        }

        #region Node data

        internal override object _GetData()
        {
            return json;
        }

        internal override void _SetData(object data)
        {
            List<object> newData = data as List<object>;
            if (!object.ReferenceEquals(json, newData))
            {
                json = newData;
                _ItemNodes = null;
            }
        }

        internal override object _CreateEmptyData()
        {
            return new List<object>();
        }

        internal override bool _AcceptsData(object data)
        {
            return data is List<object>;
        }

        internal override void _AttachChildData(LgJsonNode child, object data)
        {
            _EnsureData();
            if (child._ParentIndex >= 0 && child._ParentIndex < json.Count)
            {
                json[child._ParentIndex] = data;
            }
            else
            {
                child._ParentIndex = json.Count;
                json.Add(data);
            }
        }

        #endregion

        #region Items

        public override int Count
        {
            get
            {
                return (json != null) ? json.Count : 0;
            }
        }

        public override void Clear()
        {
            if (json != null)
            {
                json.Clear();
            }
            _ItemNodes = null;
        }

        /// <summary>
        /// Item at the index (0 to Count - 1; outside that range it throws like a list).
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException("index", "Json array index " + index + " out of range (count " + Count + ")");
                }
                return _ItemFromRaw(json[index], index);
            }
            set
            {
                _EnsureData();
                if (index < 0 || index >= json.Count)
                {
                    throw new ArgumentOutOfRangeException("index", "Json array index " + index + " out of range (count " + json.Count + ")");
                }
                json[index] = _RawFromItem(value, index);
            }
        }

        /// <summary>
        /// Adds an item: appended when index is negative or past the end, otherwise inserted
        /// before the item now at index.
        /// </summary>
        public void Add(T item, int index = -1)
        {
            _EnsureData();
            if (index < 0 || index >= json.Count)
            {
                json.Add(_RawFromItem(item, json.Count));
            }
            else
            {
                json.Insert(index, _RawFromItem(item, index));
            }
        }

        /// <summary>
        /// Adds a new empty node item (as Add places it) and returns it. Only for arrays of nodes.
        /// </summary>
        public T AddNew(int index = -1)
        {
            DebugAssert(_bItemsAreNodes, "AddNew needs an array of json nodes, not of " + typeof(T).Name);
            LgJsonNode node = _NewNodeOfType(typeof(T));
            node.permissions = permissions;
            node._SetData(node._CreateEmptyData());
            T item = (T)(object)node;
            Add(item, index);
            return item;
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= Count)
            {
                throw new ArgumentOutOfRangeException("index", "Json array index " + index + " out of range (count " + Count + ")");
            }
            object raw = json[index];
            json.RemoveAt(index);
            if (raw != null && _ItemNodes != null)
            {
                _ItemNodes.Remove(raw);
            }
        }

        /// <summary>
        /// The items as a new array.
        /// </summary>
        public T[] AsArray()
        {
            T[] items = new T[Count];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = _ItemFromRaw(json[i], i);
            }
            return items;
        }

        #endregion

        #region Item conversion

        private T _ItemFromRaw(object raw, int index)
        {
            if (_bItemsAreNodes)
            {
                return (T)(object)_NodeForItem(raw, index);
            }

            if (raw == null)
            {
                return default(T);
            }
            if (typeof(T) == typeof(object))
            {
                return (T)_WrapForObjectAccess(raw, null, index);
            }

            object converted;
            if (_TryConvert(raw, typeof(T), out converted))
            {
                return (T)converted;
            }
            LogWarning("Json array item " + index + " is not a " + typeof(T).Name + ": " + LgJsonText.Serialize(raw));
            return default(T);
        }

        private LgJsonNode _NodeForItem(object raw, int index)
        {
            LgJsonNode node = null;
            if (raw != null && _ItemNodes != null && _ItemNodes.TryGetValue(raw, out node) && node.GetType() == typeof(T))
            {
                node._ParentIndex = index;
                return node;
            }

            node = _NewNodeOfType(typeof(T));
            node.permissions = permissions;
            node._SetData((raw != null && node._AcceptsData(raw)) ? raw : null);
            node._Parent = this;
            node._ParentKey = null;
            node._ParentIndex = index;
            if (raw != null && node._GetData() != null)
            {
                if (_ItemNodes == null)
                {
                    _ItemNodes = new Dictionary<object, LgJsonNode>(ReferenceEqualityComparer.Instance);
                }
                _ItemNodes[raw] = node;
            }
            return node;
        }

        private object _RawFromItem(T item, int index)
        {
            LgJsonNode node = (object)item as LgJsonNode;
            if (node == null)
            {
                return item;
            }

            node._PrepareForAttach(this, null, index);
            object raw = node._GetData();
            if (_ItemNodes == null)
            {
                _ItemNodes = new Dictionary<object, LgJsonNode>(ReferenceEqualityComparer.Instance);
            }
            _ItemNodes[raw] = node;
            return raw;
        }

        #endregion
    }
}
