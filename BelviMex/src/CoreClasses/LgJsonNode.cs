using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Base of the JSON data model: every data, save and message class is a node over plain
    /// JSON data (see LgJsonDictionary and LgJsonArray).
    ///
    /// Nodes handed out for children share the data with their parent: a write through a child
    /// is seen by the parent and ends up in its Serialize(). A child asked for under a key that
    /// holds nothing is "null" (IsNull()); it reads as empty and is added to its parent on its
    /// first write.
    ///
    /// Permissions say what a node is meant for; children, clones and casts carry them on, and
    /// IsModifiable()/IsCreateable() report them. Writes are not refused.
    /// </summary>
    public abstract class LgJsonNode : LgBaseClass
    {
        /// <summary>
        /// Intended use of a node. The names are synonyms of four flags: Read, Write, Create
        /// (which includes both) and Strict (read only, parsed as strict JSON).
        /// </summary>
        [Flags]
        public enum Permissions
        {
            None = 0,

            Read = 1,
            READ = Read,
            ReadOnly = Read,
            READONLY = Read,
            READ_ONLY = Read,

            Write = 2,
            WRITE = Write,

            ReadWrite = Read | Write,
            ReadAndWrite = ReadWrite,
            MODIFIABLE = ReadWrite,
            Mutable = ReadWrite,
            SubFieldWriteAccess = ReadWrite,
            ServerCanModify = ReadWrite,

            Create = Read | Write | 4,
            CREATABLE = Create,
            Full = Create,
            Default = Create,
            PublicAccess = Create,
            InternalDataAccess = Create,
            OwnsChildren = Create,
            Temporary = Create,
            Local = Create,

            Strict = Read | 8,
        }

        private const Permissions _CreateFlag = (Permissions)4;
        private const Permissions _StrictFlag = (Permissions)8;

        /// <summary>
        /// Intended use of this node (see Permissions).
        /// </summary>
        protected internal Permissions permissions = Permissions.Default;

        // Where a null node attaches its data on first write: a key of a dictionary or an index
        // of an array.
        internal LgJsonNode _Parent;
        internal string _ParentKey;
        internal int _ParentIndex = -1;

        protected LgJsonNode()
        {
        }

        #region Data access for the node kinds

        /// <summary>
        /// The node's JSON data: a Dictionary&lt;string, object&gt;, a List&lt;object&gt;, or null.
        /// </summary>
        internal abstract object _GetData();

        internal abstract void _SetData(object data);

        /// <summary>
        /// A new empty container of this node's kind.
        /// </summary>
        internal abstract object _CreateEmptyData();

        /// <summary>
        /// True when the data could back a node of this kind.
        /// </summary>
        internal abstract bool _AcceptsData(object data);

        /// <summary>
        /// Stores a child's newly created data at the child's place in this node.
        /// </summary>
        internal abstract void _AttachChildData(LgJsonNode child, object data);

        /// <summary>
        /// Makes sure the node has data before a write: a null node takes what its parent holds
        /// at its place by now, or creates an empty container there.
        /// </summary>
        internal void _EnsureData()
        {
            if (_GetData() != null)
            {
                return;
            }

            if (_Parent != null)
            {
                _Parent._EnsureData();
                object existing = null;
                LgJsonDictionary parentDictionary = _Parent as LgJsonDictionary;
                if (parentDictionary != null && _ParentKey != null)
                {
                    existing = parentDictionary._GetRaw(_ParentKey);
                }
                if (existing != null && _AcceptsData(existing))
                {
                    _SetData(existing);
                    return;
                }
                object created = _CreateEmptyData();
                _SetData(created);
                _Parent._AttachChildData(this, created);
            }
            else
            {
                _SetData(_CreateEmptyData());
            }
        }

        /// <summary>
        /// Makes a node ready to be stored inside another: gives a null node its own empty data
        /// and ties it to its new place.
        /// </summary>
        internal void _PrepareForAttach(LgJsonNode newParent, string key, int index)
        {
            if (_GetData() == null)
            {
                _SetData(_CreateEmptyData());
            }
            _Parent = newParent;
            _ParentKey = key;
            _ParentIndex = index;
        }

        #endregion

        #region Node interface

        /// <summary>
        /// Number of members (dictionary) or items (array); 0 for a null node.
        /// </summary>
        public abstract int Count { get; }

        /// <summary>
        /// Removes every member or item. A null node stays null.
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Compact JSON text of the node ("null" for a null node).
        /// </summary>
        public string Serialize()
        {
            return LgJsonText.Serialize(_GetData());
        }

        public bool IsModifiable()
        {
            return (permissions & Permissions.Write) != 0;
        }

        public bool IsCreateable()
        {
            return (permissions & _CreateFlag) != 0;
        }

        /// <summary>
        /// Copy of the node, of the same class, with its own copy of the data at every level, so
        /// writes to either never show in the other.
        /// </summary>
        public LgJsonNode Clone(Permissions newPermissions)
        {
            LgJsonNode copy = _NewNodeOfType(GetType());
            copy.permissions = newPermissions;
            copy._SetData(_DeepCopy(_GetData()));
            return copy;
        }

        /// <summary>
        /// Copy made through the JSON text: the clone holds exactly what Serialize() writes, as
        /// freshly parsed data (enums become numbers, floats doubles, and so on).
        /// </summary>
        public LgJsonNode CloneForReal()
        {
            return CloneForReal(permissions);
        }

        public LgJsonNode CloneForReal(Permissions newPermissions)
        {
            LgJsonNode copy = _NewNodeOfType(GetType());
            copy.permissions = newPermissions;
            copy._SetData(LgJsonText.Parse(Serialize(), true));
            return copy;
        }

        #endregion

        #region Creation

        /// <summary>
        /// New empty node of type T.
        /// </summary>
        public static T Create<T>(Permissions permissions = Permissions.Default) where T : LgJsonNode, new()
        {
            T node = new T();
            node.permissions = permissions;
            node._EnsureData();
            return node;
        }

        /// <summary>
        /// New empty node of the given node type (which needs a parameterless constructor).
        /// </summary>
        public static LgJsonNode CreateByType(Type nodeType, Permissions permissions = Permissions.Default)
        {
            DebugAssert(nodeType != null && typeof(LgJsonNode).IsAssignableFrom(nodeType), "Not a json node type: " + nodeType);
            LgJsonNode node = _NewNodeOfType(nodeType);
            node.permissions = permissions;
            node._EnsureData();
            return node;
        }

        /// <summary>
        /// Node over an existing dictionary. The dictionary is used as it is, not copied, and its
        /// values may be any serializable objects.
        /// </summary>
        public static T CreateFromJson<T>(Dictionary<string, object> json, Permissions permissions = Permissions.Default) where T : LgJsonNode, new()
        {
            T node = new T();
            node.permissions = permissions;
            if (json != null)
            {
                DebugAssert(node._AcceptsData(json), "A dictionary cannot back a node of type " + typeof(T));
                node._SetData(json);
            }
            else
            {
                node._EnsureData();
            }
            return node;
        }

        /// <summary>
        /// Parses JSON text into a node of type T. Empty text gives an empty node and the text
        /// "null" a null node. Text that does not parse, or data of the wrong kind for T (an
        /// array for a dictionary type, ...), throws a FormatException; with bLogErrorsAndProceed
        /// the error is logged instead and null is returned. Strict permissions parse standard
        /// JSON only; others also accept trailing commas.
        /// </summary>
        public static T CreateFromJsonString<T>(string jsonString, Permissions permissions = Permissions.Default, bool bLogErrorsAndProceed = false) where T : LgJsonNode, new()
        {
            T node = new T();
            node.permissions = permissions;

            if (string.IsNullOrEmpty(jsonString) || jsonString.Trim().Length == 0)
            {
                node._EnsureData();
                return node;
            }

            object data = null;
            try
            {
                data = LgJsonText.Parse(jsonString, (permissions & _StrictFlag) != 0);
                if (data != null && !node._AcceptsData(data))
                {
                    throw new FormatException("The JSON text holds " + (data is IList ? "an array" : "an object or value") + ", which cannot back a " + typeof(T).Name + ".");
                }
            }
            catch (FormatException e)
            {
                if (!bLogErrorsAndProceed)
                {
                    throw;
                }
                string excerpt = jsonString.Length > 200 ? jsonString.Substring(0, 200) + "..." : jsonString;
                LogError("Failed to parse json for " + typeof(T).Name + ": " + e.Message + " Text: " + excerpt);
                return null;
            }

            node._SetData(data);
            return node;
        }

        /// <summary>
        /// The same data seen as another node type: the result shares the data (and the place in
        /// its parent) with the given node, so writes through either show in both. Null gives null.
        /// </summary>
        public static T DownCast<T>(LgJsonNode node, Permissions permissions = Permissions.Default) where T : LgJsonNode
        {
            T result = null;
            if (node != null)
            {
                result = (T)_NewNodeOfType(typeof(T));
                result.permissions = permissions;
                object data = node._GetData();
                DebugAssert(data == null || result._AcceptsData(data), "Cannot cast " + node.GetType().Name + " to " + typeof(T).Name);
                result._SetData(data);
                result._Parent = node._Parent;
                result._ParentKey = node._ParentKey;
                result._ParentIndex = node._ParentIndex;
            }
            return result;
        }

        internal static LgJsonNode _NewNodeOfType(Type nodeType)
        {
            LgJsonNode node = Activator.CreateInstance(nodeType, true) as LgJsonNode;
            DebugAssert(node != null, "Unable to create json node of type: " + nodeType);
            return node;
        }

        #endregion

        #region Static helpers

        /// <summary>
        /// True for types stored as a single JSON value: bool, numbers, char, string and enums.
        /// </summary>
        public static bool IsPrimitiveType(Type type)
        {
            return type != null && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal));
        }

        /// <summary>
        /// A primitive value as text, the way it appears in JSON but without quotes: "12",
        /// "0.5", "true", an enum as its number; null gives "".
        /// </summary>
        public static string ConvertToString(object value)
        {
            string text = string.Empty;
            if (value is string)
            {
                text = (string)value;
            }
            else if (value != null)
            {
                text = LgJsonText.Serialize(value);
                if (value is char)
                {
                    text = value.ToString();
                }
            }
            return text;
        }

        public static string SerializeDictionary(Dictionary<string, object> dictionary)
        {
            return LgJsonText.Serialize(dictionary);
        }

        /// <summary>
        /// JSON text laid out for reading: two spaces a level, one member a line.
        /// </summary>
        public static string PrettyJson(string json)
        {
            return LgJsonText.Pretty(json);
        }

        #endregion

        #region Value conversion

        /// <summary>
        /// Converts a stored value to the asked-for type. Numbers convert between their types,
        /// text parses into numbers, bools and enums, and anything reads as text. Returns false
        /// when the value is null or cannot be converted.
        /// </summary>
        internal static bool _TryConvert(object raw, Type type, out object result)
        {
            result = null;
            if (raw == null)
            {
                return false;
            }

            LgJsonNode rawNode = raw as LgJsonNode;
            if (rawNode != null && !type.IsInstanceOfType(raw))
            {
                raw = rawNode._GetData();
                if (raw == null)
                {
                    return false;
                }
            }

            if (type == typeof(object) || type.IsInstanceOfType(raw))
            {
                result = raw;
                return true;
            }

            IDictionary vector = raw as IDictionary;
            if (type == typeof(UnityEngine.Vector3) && vector != null)
            {
                // Vectors are stored as {"x":..,"y":..,"z":..}.
                result = new UnityEngine.Vector3(Convert.ToSingle(vector["x"], CultureInfo.InvariantCulture), Convert.ToSingle(vector["y"], CultureInfo.InvariantCulture), Convert.ToSingle(vector["z"], CultureInfo.InvariantCulture));
                return true;
            }

            try
            {
                if (type == typeof(string))
                {
                    if (raw is IDictionary || (raw is IList))
                    {
                        result = LgJsonText.Serialize(raw);
                    }
                    else if (raw is bool)
                    {
                        result = (bool)raw ? "true" : "false";
                    }
                    else if (raw is double)
                    {
                        result = ((double)raw).ToString("R", CultureInfo.InvariantCulture);
                    }
                    else if (raw is float)
                    {
                        result = ((float)raw).ToString("R", CultureInfo.InvariantCulture);
                    }
                    else if (raw is IFormattable && !(raw is Enum))
                    {
                        result = ((IFormattable)raw).ToString(null, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        result = raw.ToString();
                    }
                    return true;
                }

                if (type.IsEnum)
                {
                    string text = raw as string;
                    if (text != null)
                    {
                        result = Enum.Parse(type, text.Trim(), true);
                    }
                    else
                    {
                        result = Enum.ToObject(type, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
                    }
                    return true;
                }

                if (type == typeof(bool))
                {
                    string text = raw as string;
                    if (text != null)
                    {
                        text = text.Trim().ToLowerInvariant();
                        if (text == "true" || text == "yes" || text == "1")
                        {
                            result = true;
                            return true;
                        }
                        if (text == "false" || text == "no" || text == "0" || text.Length == 0)
                        {
                            result = false;
                            return true;
                        }
                        return false;
                    }
                    result = Convert.ToDouble(raw, CultureInfo.InvariantCulture) != 0.0;
                    return true;
                }

                if (type.IsPrimitive || type == typeof(decimal))
                {
                    object number = raw;
                    string text = raw as string;
                    if (text != null)
                    {
                        double parsed;
                        if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                        {
                            return false;
                        }
                        number = parsed;
                    }
                    else if (raw is bool)
                    {
                        number = (bool)raw ? 1 : 0;
                    }
                    else if (raw is Enum)
                    {
                        number = Convert.ToInt64(raw, CultureInfo.InvariantCulture);
                    }
                    result = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
                    return true;
                }

                result = Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Value as it is stored: nodes give their data, everything else is kept as it is.
        /// </summary>
        internal static object _ToStorable(object value)
        {
            LgJsonNode node = value as LgJsonNode;
            if (node != null)
            {
                if (node._GetData() == null)
                {
                    node._SetData(node._CreateEmptyData());
                }
                return node._GetData();
            }
            if (value is UnityEngine.Vector3)
            {
                UnityEngine.Vector3 v = (UnityEngine.Vector3)value;
                return new Dictionary<string, object> { { "x", (double)v.x }, { "y", (double)v.y }, { "z", (double)v.z } };
            }
            return value;
        }

        /// <summary>
        /// Wraps container data for callers that ask for plain objects: a dictionary comes back as
        /// an LgJsonDictionary, a list as an LgJsonArray&lt;object&gt;, other values as they are.
        /// </summary>
        internal object _WrapForObjectAccess(object raw, string key, int index)
        {
            if (raw is Dictionary<string, object>)
            {
                LgJsonDictionary dictionary = new LgJsonDictionary();
                dictionary.permissions = permissions;
                dictionary._SetData(raw);
                dictionary._Parent = this;
                dictionary._ParentKey = key;
                dictionary._ParentIndex = index;
                return dictionary;
            }
            if (raw is List<object>)
            {
                LgJsonArray<object> array = new LgJsonArray<object>();
                array.permissions = permissions;
                array._SetData(raw);
                array._Parent = this;
                array._ParentKey = key;
                array._ParentIndex = index;
                return array;
            }
            return raw;
        }

        internal static object _DeepCopy(object data)
        {
            Dictionary<string, object> dictionary = data as Dictionary<string, object>;
            if (dictionary != null)
            {
                Dictionary<string, object> copy = new Dictionary<string, object>(dictionary.Count);
                foreach (KeyValuePair<string, object> kvp in dictionary)
                {
                    copy.Add(kvp.Key, _DeepCopy(kvp.Value));
                }
                return copy;
            }
            List<object> list = data as List<object>;
            if (list != null)
            {
                List<object> copy = new List<object>(list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    copy.Add(_DeepCopy(list[i]));
                }
                return copy;
            }
            LgJsonNode node = data as LgJsonNode;
            if (node != null)
            {
                return _DeepCopy(node._GetData());
            }
            return data;
        }

        #endregion
    }
}
