#if (PLATFORM_X86 && UNITY_EDITOR)
#define BELVIMEX_DEBUG_ASSERT
#endif

using BelviMex.CoreClasses;

namespace BelviMex
{
    public abstract class LgObject : LgBaseClass
    {
        #region Member Variables
        // Name given to this object
        private string _name;
        // Instance Id representing this object
        private int _InstanceId;
        // Next instance Id to hand out
        private static int _InstanceIdCurrent = int.MaxValue - 1000;
        // Set to true when this object is destroyed
        private bool _bWasDestroyed;
        // Not destroyed by level loader
        private bool _bPersistent;
		#endregion
	
		#region Constructor
        public LgObject(string name) : this()
        {
            if (!string.IsNullOrEmpty(name))
            {
                this._name = name;
            }
            else
            {
                this._name = GetClassNameShort();
            }
        }

        public LgObject()
        {
            this._name = GetClassNameShort();
            _AssignInstanceId();
            CoreImplementation.AddObject(this);
        }

        #endregion

        #region Public methods
        public virtual void Destroy()
        {
            if (!this._bWasDestroyed)
            {
                this._Destroy();
            }
        }

        // Get the default name for objects of this type
        public static string GetDefaultName<T>() where T : LgObject
        {
            return _ShortenClassName(typeof(T).ToString());
        }

        public string GetName()
        {
            return this._name;
        }
        protected void SetName(string newName)
        {
            this._name = newName;
        }


        // Get the name for this object
        public string GetClassNameShort()
        {
            return _ShortenClassName(this.ToString());
        }

        // Get the unique instance Id for this object
        public int InstanceId { get
            {
                return _InstanceId;
            }
        }

        // Is this persistent across levels?
        public bool IsPersistent()
        {
            return this._bPersistent;
        }

        // Set this object to be persistent
        public void SetPersistent(bool bPersistent)
        {
            this._bPersistent = bPersistent;
        }

        // Was this object destroyed?
        public bool WasDestroyed()
        {
            return this._bWasDestroyed;
        }

        public static int GenerateUniqueInstanceId()
        {
            int newInstanceId = _InstanceIdCurrent;
            _InstanceIdCurrent -= LgRandom.RandomInt(10, 30);
            return newInstanceId;
        }
        #endregion
        #region Internal methods

        // Internal object destroy method (for level loading destroy) 
        internal void _Destroy()
        {
            if (!this._bWasDestroyed)
            {
                CoreImplementation.RemoveObject(this);
                this._bWasDestroyed = true;
            }
        }
        #endregion
        #region Private methods
        private void _AssignInstanceId()
        {
            _InstanceId = _InstanceIdCurrent;
            _InstanceIdCurrent -= LgRandom.RandomInt(10, 30);
        }

        private static string _ShortenClassName(string classname)
        {
            return classname.TrimToLastIndexOf(".").TrimToLastIndexOf("+");
        }
        #endregion
    }
}
