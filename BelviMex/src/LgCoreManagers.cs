namespace BelviMex
{
    /// <summary>
    /// Manager object, written for subsystems that need to have an LgObject identity (for construction/destruction vent reporting and an instance id).
    /// </summary>
    public abstract class LgCoreManagerObj : LgObject, ILgCoreManager
    {
		public LgCoreManagerObj() : base()
		{
			// Managers are persistent objects; they live until the core destroys them.
			SetPersistent(true);
		}

        /// <summary>
        /// Do subsystem initialization. Called by core after construction is complete.
        /// </summary>
        public virtual void DoInit()
        {
        }

        /// <summary>
        /// Called after the core ticks forward a fixed time step.
        /// </summary>
        public virtual void DoFixedUpdate()
        {
        }

        /// <summary>
        /// Called after the core ticks forward a variable time step.
        /// </summary>
        public virtual void DoUpdate()
        {
        }

        /// <summary>
        /// Called after the core ticks forward a late variable time step.
        /// </summary>
        public virtual void DoLateUpdate()
        {
        }

        /// <summary>
        /// Called after any unity ongui call has completed.
        /// </summary>
        public virtual void DoOnUnityGui()
        {
        }

        /// <summary>
        /// Called when an application pause event is triggered.
        /// </summary>
        public virtual void DoOnApplicationPause(bool bPaused)
        {
        }

        /// <summary>
        /// Called when core parameters are set.
        /// </summary>
        public virtual void DoOnParamsUpdated()
        {
        }

        /// <summary>
        /// Called by core to kill off subsystem behavior.
        /// </summary>
        public virtual void DoDestroy()
        {
        }
    }

    /// <summary>
    /// Manager FSM, written for subsystems that need to have an LgFsm identity (with state history tracking and state transitioning).
    /// </summary>
    public abstract class LgCoreManagerFsm : LgPersistentFsm, ILgCoreManager
    {
        /// <summary>
        /// Managers are FSMs without a parent, so null is passed to the persistent FSM base.
        /// </summary>
        protected LgCoreManagerFsm() : base(null)
        {
        }

        /// <summary>
        /// Do subsystem initialization. Called by core after construction is complete.
        /// </summary>
        public virtual void DoInit()
        {
        }

        /// <summary>
        /// Called after the core ticks forward a fixed time step.
        /// </summary>
        public virtual void DoFixedUpdate()
        {
        }

        /// <summary>
        /// Called after the core ticks forward a variable time step.
        /// </summary>
        public virtual void DoUpdate()
        {
        }

        /// <summary>
        /// Called after the core ticks forward a late variable time step.
        /// </summary>
        public virtual void DoLateUpdate()
        {
        }

        /// <summary>
        /// Called after any unity ongui call has completed.
        /// </summary>
        public virtual void DoOnUnityGui()
        {
        }

        /// <summary>
        /// Called when an application pause event is triggered.
        /// </summary>
        public virtual void DoOnApplicationPause(bool bPaused)
        {
        }

        /// <summary>
        /// Called when core parameters are set.
        /// </summary>
        public virtual void DoOnParamsUpdated()
        {
        }

        /// <summary>
        /// Called by core to kill off subsystem behavior.
        /// </summary>
        public virtual void DoDestroy()
        {
        }

    }
}
