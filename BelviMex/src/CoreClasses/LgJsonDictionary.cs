using System;
using System.Collections.Generic;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// JSON object node: string keys (kept in the order they were added or parsed) to values,
    /// read and written through typed getters and setters.
    /// </summary>
    public class LgJsonDictionary : LgJsonNode
    {
        /// <summary>
        /// The object's data; null while the node is a null node.
        /// </summary>
        protected Dictionary<string, object> json;

        // Child nodes handed out by GetNode, by key, so asking twice gives the same node.
        private Dictionary<string, LgJsonNode> _ChildNodes;

        public LgJsonDictionary()
        {
        }

        #region Node data

        internal override object _GetData()
        {
            return json;
        }

        internal override void _SetData(object data)
        {
            Dictionary<string, object> newData = data as Dictionary<string, object>;
            if (!object.ReferenceEquals(json, newData))
            {
                // Children handed out while this node was null keep their place; any others
                // belonged to the old data.
                if (json != null)
                {
                    _ChildNodes = null;
                }
                json = newData;
            }
        }

        internal override object _CreateEmptyData()
        {
            return new Dictionary<string, object>();
        }

        internal override bool _AcceptsData(object data)
        {
            return data is Dictionary<string, object>;
        }

        internal override void _AttachChildData(LgJsonNode child, object data)
        {
            _EnsureData();
            json[child._ParentKey] = data;
        }

        internal object _GetRaw(string key)
        {
            object raw = null;
            if (json != null && key != null)
            {
                json.TryGetValue(key, out raw);
            }
            return raw;
        }

        private void _StoreRaw(string key, object value)
        {
            DebugAssert(key != null, "Null key written to json dictionary", 3);
            _EnsureData();
            json[key] = value;
        }

        #endregion

        #region Members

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
            _ChildNodes = null;
        }

        public bool Contains(string key)
        {
            return json != null && key != null && json.ContainsKey(key);
        }

        /// <summary>
        /// The keys, in order.
        /// </summary>
        public string[] GetKeys()
        {
            string[] keys = new string[Count];
            if (json != null)
            {
                json.Keys.CopyTo(keys, 0);
            }
            return keys;
        }

        /// <summary>
        /// Removes a key; the remaining keys keep their order. Unknown keys are ignored.
        /// </summary>
        public void Remove(string key)
        {
            if (Contains(key))
            {
                // Dictionary reuses a removed slot for the next key added, which would put that
                // key in the removed one's place; rebuilding in place keeps the order (and the
                // dictionary object other nodes share).
                List<KeyValuePair<string, object>> remaining = new List<KeyValuePair<string, object>>(json.Count);
                foreach (KeyValuePair<string, object> kvp in json)
                {
                    if (kvp.Key != key)
                    {
                        remaining.Add(kvp);
                    }
                }
                json.Clear();
                for (int i = 0; i < remaining.Count; i++)
                {
                    json.Add(remaining[i].Key, remaining[i].Value);
                }
                if (_ChildNodes != null)
                {
                    _ChildNodes.Remove(key);
                }
            }
        }

        #endregion

        #region Values

        /// <summary>
        /// The value under the key as T, or the default when the key is missing or holds null.
        /// Stored values convert: numbers between number types, text to numbers, bools and enums
        /// (by name or number), numbers to enums, and anything to text (objects and arrays as
        /// their JSON). A value that cannot be converted gives the default, with a warning.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue = default(T))
        {
            T result = defaultValue;
            object raw = _GetRaw(key);
            if (raw != null)
            {
                if (typeof(LgJsonNode).IsAssignableFrom(typeof(T)))
                {
                    LgJsonNode node = _GetNodeOfType(typeof(T), key);
                    if (!node.IsNull())
                    {
                        result = (T)(object)node;
                    }
                }
                else if (typeof(T) == typeof(object))
                {
                    result = (T)_WrapForObjectAccess(raw, key, -1);
                }
                else
                {
                    object converted;
                    if (_TryConvert(raw, typeof(T), out converted))
                    {
                        result = (T)converted;
                    }
                    else
                    {
                        LogWarning("Json value of \"" + key + "\" is not a " + typeof(T).Name + ": " + LgJsonText.Serialize(raw));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Stores a value under the key. Nodes are stored as their data (shared, as SetNode does).
        /// </summary>
        public void SetValue<T>(string key, T value)
        {
            LgJsonNode node = (object)value as LgJsonNode;
            if (node != null)
            {
                SetNode(key, node);
            }
            else
            {
                _StoreRaw(key, _ToStorable(value));
                if (_ChildNodes != null)
                {
                    _ChildNodes.Remove(key);
                }
            }
        }

        /// <summary>
        /// The value under the key as an object: objects come back as LgJsonDictionary, arrays as
        /// LgJsonArray&lt;object&gt;, other values as they are; null when missing.
        /// </summary>
        public object GetObject(string key)
        {
            return _WrapForObjectAccess(_GetRaw(key), key, -1);
        }

        public void SetObjectValue(string key, object value)
        {
            SetValue<object>(key, value);
        }

        #endregion

        #region Nodes

        /// <summary>
        /// Child node under the key, sharing its data with this dictionary. When the key holds
        /// nothing of the node's kind, the result is a null node that is stored under the key on
        /// its first write. Asking again gives the same node object.
        /// </summary>
        public T GetNode<T>(string key) where T : LgJsonNode, new()
        {
            return (T)_GetNodeOfType(typeof(T), key);
        }

        private LgJsonNode _GetNodeOfType(Type nodeType, string key)
        {
            object raw = _GetRaw(key);

            LgJsonNode cached = null;
            if (_ChildNodes != null && key != null && _ChildNodes.TryGetValue(key, out cached))
            {
                if (cached.GetType() == nodeType && (cached._GetData() == raw || (raw == null && cached._GetData() == null)))
                {
                    return cached;
                }
            }

            LgJsonNode node = _NewNodeOfType(nodeType);
            node.permissions = permissions;
            node._SetData((raw != null && node._AcceptsData(raw)) ? raw : null);
            node._Parent = this;
            node._ParentKey = key;
            node._ParentIndex = -1;

            if (key != null)
            {
                if (_ChildNodes == null)
                {
                    _ChildNodes = new Dictionary<string, LgJsonNode>();
                }
                _ChildNodes[key] = node;
            }
            return node;
        }

        /// <summary>
        /// Stores a node under the key. The data is shared, not copied: later writes through the
        /// node show here too. A null value stores JSON null.
        /// </summary>
        public void SetNode<T>(string key, T node) where T : LgJsonNode
        {
            if (node == null)
            {
                _StoreRaw(key, null);
                if (_ChildNodes != null)
                {
                    _ChildNodes.Remove(key);
                }
                return;
            }

            DebugAssert(!object.ReferenceEquals(node, this), "A json node cannot be stored inside itself", 3);
            node._PrepareForAttach(this, key, -1);
            _StoreRaw(key, node._GetData());
            if (_ChildNodes == null)
            {
                _ChildNodes = new Dictionary<string, LgJsonNode>();
            }
            _ChildNodes[key] = node;
        }

        #endregion
    }
}
