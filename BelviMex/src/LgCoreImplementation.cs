/*
 * Runs the framework core: it keeps a registry of managers, a map of LgObjects keyed by instance
 * id, and the engine parameters. It is built with only a main FSM type, and
 * LgCoreMonobehaviour.Start then calls DoStart, which creates the collections, marks the core
 * running, registers the FSM manager and creates the main FSM. After that, each Unity callback
 * arrives through a Do* method that visits the managers in registration order. Any exception is
 * routed to _FatalExceptionHandler, which tears the core down through LgCoreLoader.DestroyCore.
 * Destroy releases things in a fixed order: FSMs, then managers, then leftover objects, then the
 * debug log hook.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using BelviMex.CoreClasses;

namespace BelviMex
{
    internal class LgCoreImplementation : ILgCore
    {
        private LgDebugImplementation _Debug = null;
        /// <summary>
        /// Maps LgObject.InstanceId to its object; it is null before DoStart and after Destroy, so
        /// lookups at those times throw.
        /// </summary>
        private Dictionary<int, LgObject> _ObjectList = null;

        private Type _MainFsmType = null;
        private LgFsm _MainFsm = null;
        /// <summary>
        /// Registration order is the order in which every tick method and SetParams visit managers;
        /// the FSM manager is always first because DoStart registers it first.
        /// </summary>
        private List<ILgCoreManager> _ManagerList = null;

        /// <summary>
        /// Set by SetReloadCoreFlag and acted on at the start of the next DoFixedUpdate.
        /// </summary>
        private bool _ReloadCore = false;

        /// <summary>
        /// Set by Destroy or DoOnApplicationQuit and never cleared, so it stays true after
        /// teardown.
        /// </summary>
        private bool _bIsShuttingDown = false;
        private bool _bIsRunning = false;
        /// <summary>
        /// True only from construction until DoStart.
        /// </summary>
        private bool _bIsLoading = false;

        private LgJsonParamsDictionary _EngineParams = null;

        #region Initialize/Destroy Methods
        /// <summary>
        /// Only the type and a creatable params dictionary are set up here, so GetParams and
        /// SetParams work before DoStart; managers and objects must wait for it.
        /// </summary>
        internal LgCoreImplementation(Type mainFsm)
        {
            _bIsLoading = true;
            _MainFsmType = mainFsm;

            _EngineParams = LgJsonNode.Create<LgJsonParamsDictionary>(LgJsonNode.Permissions.CREATABLE);
        }

        /// <summary>
        /// Each manager and each object is destroyed inside its own try/catch, so one failing
        /// Destroy is logged and the rest are still torn down.
        /// </summary>
        internal void Destroy()
        {
            Log("Destorying Core..");

            _bIsShuttingDown = true;
            // FSMs get the ShuttingDown message and are destroyed before any manager, so they can
            // still reach managers while they shut down.
            LgBaseClass.FsmManagerImplementation._DeliverMessageToFsms(new LgFsmMessages.ApplicationMessages.ShuttingDown());
            LgBaseClass.FsmManagerImplementation.DestroyAllFsms();

            if (_ManagerList != null && _ManagerList.Count > 0)
            {
                foreach (ILgCoreManager manager in _ManagerList)
                {

                    try
                    {
                        LgObject managerObject = manager as LgObject;
                        // A manager already destroyed elsewhere is skipped, so DoDestroy runs at
                        // most once from here.
                        if (!managerObject.WasDestroyed())
                        {
                            manager.DoDestroy();
                        }
                    }
                    catch (Exception e)
                    {
                        LogException(e, "Destroying manager: ");
                    }
                }
                _ManagerList.Clear();
                _ManagerList = null;
            }

            if (_ObjectList != null)
            {
                // Ids are copied first so that, if an object's Destroy ends up calling
                // RemoveObject, the dictionary can change without breaking the loop; TryGetValue
                // then skips ids that are already gone.
                int[] objList = new int[_ObjectList.Count];
                _ObjectList.Keys.CopyTo(objList, 0);

                for (int i = 0; i < objList.Length; i++)
                {

                    try
                    {
                        LgObject obj = null;
                        if (_ObjectList.TryGetValue(objList[i],out obj) && obj != null && !obj.WasDestroyed())
                        {
                            obj.Destroy();
                            obj = null;
                        }
                    }
                    catch (Exception e)
                    {
                        LogException(e, "Destroying LgObject: ");
                    }
                }

                _ObjectList.Clear();
                _ObjectList = null;
            }

            if (_Debug != null)
            {
                _Debug.Destroy();
                _Debug = null;
            }
            // Running is cleared last, so any RemoveObject call made while objects are destroyed
            // above still passes its IsRunning assert.
            _bIsRunning = false;
        }

        #endregion

        internal void DoStart()
        {
            _Debug = new LgDebugImplementation();
            _ObjectList = new Dictionary<int, LgObject>();
            _ManagerList = new List<ILgCoreManager>();
            // The flags must be set before RegisterManager, which asserts IsRunning.
            _bIsLoading = false;
            _bIsRunning = true;

            if (!IsDebugAssertsEnabled())
            {
                string message = "Debug Asserts are disabled. This is usually a sign that the project is not set up correctly. Refer to /Plugins/BelviMex_Runtime/README.TXT for more information.";

                if (IsEditor())
                {
                    EditorPromptUser("Configuration error?", message, "Ok");
                }

                LogError(message);
            }

            // Ensure the core managers and core object classes are created.
            bool bSuccess = RegisterManager(new LgFsmManagerImplementation());
            DebugAssert(bSuccess, "Failed to create FsmManager?!");

            // The main FSM is created only after the FSM manager has been registered and had
            // DoInit called.
            _MainFsm = FsmManager.CreateFsmByType(_MainFsmType);
        }

        #region Core Parameters

        public override LgJsonParamsDictionary GetParams()
        {
            return _EngineParams;
        }

        /// <summary>
        /// Null is ignored and the old params stay in place. Otherwise the whole dictionary is
        /// replaced, not merged. The loop also checks the list for null, so a call before DoStart
        /// just stores the params.
        /// </summary>
        public override void SetParams(LgJsonParamsDictionary paramsData)
        {
            Log("Updating core params");

            if (paramsData != null)
            {
                _EngineParams = paramsData;

                // Inform all managers that params need re-reading.
                for (int iManager = 0; _ManagerList != null && iManager < _ManagerList.Count; iManager++)
                {
                    _ManagerList[iManager].DoOnParamsUpdated();
                }
            }
        }

        #endregion

        #region ILgCore implementation

        /// <summary>
        /// The manager is added before DoInit, so during its own DoInit it can already find itself
        /// and every earlier manager through GetManager. If DoInit throws, the exception is logged
        /// and false is returned, but the manager remains in the list. Null returns false, and
        /// duplicates are not checked.
        /// </summary>
        public override bool RegisterManager(ILgCoreManager manager)
        {
            bool bSuccess = false;

            if (manager != null)
            {
                try
                {
                    DebugAssert(IsRunning(), "Attempting to register a manager before the core is running: " + manager.GetType());
                    this._ManagerList.Add(manager);
                    manager.DoInit();
                    bSuccess = true;
                }
                catch (Exception e)
                {
                    LogException(e);
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Linear scan in registration order: the first manager assignable to T wins, so asking for
        /// a base type returns the earliest registered match. It returns null when none matches.
        /// </summary>
        public override T TryGetManager<T>()
        {
            DebugAssert(IsRunning(), "LgCore not running");

            ILgCoreManager retVal = null;
            for (int i = 0; i < _ManagerList.Count; i++)
            {
                if (_ManagerList[i] as T != null)
                {
                    retVal = _ManagerList[i];
                    break;
                }
            }

            return retVal as T;
        }

        public override T GetManager<T>()
        {
            ILgCoreManager manager = this.TryGetManager<T>();
            DebugAssert(manager != null, "Failed to find manager of type: " + typeof(T));

            return manager as T;
        }

        /// <summary>
        /// Before returning the count, it writes one log line per tracked object with its name and
        /// short class name.
        /// </summary>
        public override int GetObjectCount()
        {
            Log("Object log");
            foreach (var kvp in _ObjectList)
            {
                Log(kvp.Value.GetName() + "," + kvp.Value.GetClassNameShort());
            }

            return _ObjectList.Count;
        }

        /// <summary>
        /// Add an object that is located within LgObjectCore.
        /// </summary>
        /// <param name="obj"></param>
        internal void AddObject(LgObject obj)
        {
            DebugAssert(obj != null, "Null object provided to AddObject()");
            DebugAssert(IsRunning(), "LgCore not running");

            // Dictionary.Add throws on a duplicate id, so an object can be added only once until
            // it is removed.
            _ObjectList.Add(obj.InstanceId, obj);
        }

        /// <summary>
        /// Removes an object that is located within LgObjectCore.
        /// </summary>
        /// <param name="obj"></param>
        internal void RemoveObject(LgObject obj)
        {
            DebugAssert(IsRunning(), "LgCore not running");

            if (obj != null)
            {
                try
                {
                    // Removing an id that is not in the map does nothing.
                    _ObjectList.Remove(obj.InstanceId);
                }
                catch
                {
                    LogWarning("Unable to remove requested object: "+obj.GetName());
                }
            }
        }

        public override T TryGetObjectById<T>(int instanceId)
        {
            DebugAssert(IsRunning(), "LgCore not running");

            LgObject obj = null;
            _ObjectList.TryGetValue(instanceId, out obj);

            // It returns null both when the id is unknown and when the object is not a T.
            return obj as T;
        }

        public override T GetObjectById<T>(int instanceId)
        {
            DebugAssert(IsRunning(), "LgCore not running");

            // The result is already filtered by T, so an object of the wrong type also fails the
            // assert below.
            LgObject obj = (LgObject)TryGetObjectById<T>(instanceId);
            DebugAssert(obj != null, "Failed to find object with instance id: " + instanceId);

            return obj as T;
        }

        /// <summary>
        /// Outside WebGL this returns the Unity system identifier. On WebGL it reads the value
        /// stored under the key in LgDeviceData. If there is none, it writes the current
        /// seconds-since-epoch count as decimal text and saves it, so later calls return that same
        /// value.
        /// </summary>
        public override string GetDeviceUniqueId()
        {
            string key = "LgDeviceUniqueId";

            string id = UnityEngine.SystemInfo.deviceUniqueIdentifier;

            // For some reason, unityengine.systeminfo.deviceuniqueid now returns null on webgl.
            if (LgBaseClass.IsWebGL())
            {
                if (LgDeviceData.HasLocalData())
                {
                    if (!LgDeviceData.TryReadValue(key,out id))
                    {
                        id = LgDateTime.GetSecondsFromEpoch().ToString();
                        LgDeviceData.WriteValue(key, id);
                        LgDeviceData.Save(true, true, true);
                    }
                }
                else
                {
                    id = LgDateTime.GetSecondsFromEpoch().ToString();
                    LgDeviceData.WriteValue(key, id);
                    LgDeviceData.Save(true, true, true);
                }
            }

            // On Google Play, a null or empty id triggers the assert.
            if (IsGooglePlay() && string.IsNullOrEmpty(id))
            {
                DebugAssert(false, "You are probably missing an entry in the android manifest to access uniqueids");
            }

            return id;
        }
        #endregion

        /// <summary>
        /// The reload check sits here, so a reload requested during any frame happens at the next
        /// fixed step. Each manager's call has its own catch, and the outer catch covers the rest
        /// of the loop.
        /// </summary>
        internal void DoFixedUpdate()
        {
            // Prevent unwanted messages from snowballing themselves - pass everything along
            // through the core wrapper.
            try
            {
                if (IsRunning())
                {
                    if (_ReloadCore == true)
                    {
                        // Destroying the core clears the running flag, so no manager is ticked in
                        // this step or afterwards; the reloader scene then performs the reset.
                        LgCoreLoader.DestroyCore();
                        Application.LoadLevel("LgCoreReloader");
                        // Do not initalize further
                    }
                    else
                    {
                        for (int i = 0; i < _ManagerList.Count; i++)
                        {
                            ILgCoreManager manager = _ManagerList[i];
                            try
                            {
                                manager.DoFixedUpdate();
                            }
                            catch (Exception e)
                            {
                                _FatalExceptionHandler(e, "During DoFixedUpdate to manager: ");
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                _FatalExceptionHandler(e);

            }
        }

        /// <summary>
        /// Same pattern as DoFixedUpdate, but it calls DoUpdate and has no reload check.
        /// </summary>
        internal void DoUpdate()
        {
            try
            {
                if (IsRunning())
                {
                    for (int i = 0; i < _ManagerList.Count; i++)
                    {
                        ILgCoreManager manager = _ManagerList[i];
                        try
                        {
                            manager.DoUpdate();
                        }
                        catch (Exception e)
                        {
                            _FatalExceptionHandler(e, "During DoUpdate to manager: ");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                _FatalExceptionHandler(e);
            }
        }

        /// <summary>
        /// Here the error message includes the manager's type name, which the fixed-update and
        /// update paths leave out.
        /// </summary>
        internal void DoLateUpdate()
        {
            try
            {
                if (IsRunning())
                {
                    for (int i = 0; i < _ManagerList.Count; i++)
                    {
                        ILgCoreManager manager = _ManagerList[i];
                        try
                        {
                            manager.DoLateUpdate();
                        }
                        catch (Exception e)
                        {
                            _FatalExceptionHandler(e, "During DoLateUpdate to manager: " + manager.GetType().ToString());
                        }
                    }
                }

            }
            catch (Exception e)
            {
                _FatalExceptionHandler(e);

            }
        }

        /// <summary>
        /// Called from OnGUI, which Unity may invoke several times per frame, so managers'
        /// DoOnUnityGui can run more than once per Update.
        /// </summary>
        internal void DoOnGUI()
        {
            try
            {
                if (IsRunning())
                {
                    for (int i = 0; i < _ManagerList.Count; i++)
                    {
                        ILgCoreManager manager = _ManagerList[i];
                        try
                        {
                            manager.DoOnUnityGui();
                        }
                        catch (Exception e)
                        {
                            _FatalExceptionHandler(e, "During DoOnUnityGui to manager: " + manager.GetType().ToString());
                        }
                    }
                }

            }
            catch (Exception e)
            {
                _FatalExceptionHandler(e);
            }
        }

        /// <summary>
        /// bPaused is passed to each manager unchanged: true on pause, false on resume.
        /// </summary>
        internal void DoOnApplicationPause(bool bPaused)
        {
            try
            {
                if (IsRunning())
                {
                    for (int i = 0; i < _ManagerList.Count; i++)
                    {
                        ILgCoreManager manager = _ManagerList[i];
                        try
                        {
                            manager.DoOnApplicationPause(bPaused);
                        }
                        catch (Exception e)
                        {
                            _FatalExceptionHandler(e, "During DoOnApplicationPause to manager: ");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                _FatalExceptionHandler(e);
            }
        }

        internal void DoOnApplicationQuit()
        {
            // This guard keeps a quit that arrives after the core has already started shutting
            // down from running Destroy a second time.
            if (!_bIsShuttingDown)
            {
                _bIsShuttingDown = true;
                Destroy();
            }
        }



        /// <summary>
        /// This only defers the work: teardown happens at the start of the next DoFixedUpdate, not
        /// inside the caller.
        /// </summary>
        internal void SetReloadCoreFlag()
        {
            _ReloadCore = true;
        }
        #region ILgCore Status

        /// <summary>
        /// Returns true if the core has been destroyed OR is in the process of shutting down.
        /// </summary>
        /// <returns></returns>
        public override bool IsShuttingDown()
        {
            return _bIsShuttingDown;
        }

        /// <summary>
        /// Returns true if the core is actively running
        /// </summary>
        /// <returns></returns>
        public override bool IsRunning()
        {
            return _bIsRunning;
        }

        #endregion

        /// <summary>
        /// It is also reached from LgDebugImplementation for logged exceptions and asserts, and
        /// from LgSafeMonobehavior. The cursor and debug console are shown before logging so the
        /// error is visible; LgCoreLoader.DestroyCore then calls Destroy only while the core is
        /// still running.
        /// </summary>
        internal void _FatalExceptionHandler(Exception e, string prependMessage = "")
        {
            Cursor.visible = true;
            LgDebug.DisplayConsoleUi();

            LogException(e, prependMessage);
            LogError("Fatal Exception caught, destroying the core.");
            LgCoreLoader.DestroyCore();
        }

        /// <summary>
        /// Rethrows the exception instead of destroying the core, leaving it to the caller.
        /// </summary>
        private void _NullFatalExceptionHandler(Exception e)
        {
            throw e;
        }
    }
}
