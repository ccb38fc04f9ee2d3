using System;
using UnityEngine;

namespace BelviMex
{
    /// <summary>
    /// This class is very similar to MonoBehavior, however
    /// all events are automatically try/catch wrapped to
    /// immediately halt the core on an exception.
    /// 
    /// It also provides logging and assert helpers on top of MonoBehavior.
    /// </summary>
    public abstract class LgSafeMonobehavior : MonoBehaviour
    {
        /// <summary>
        /// Tracks whether LgOnCoreRunning has been delivered, so the running and shutting-down
        /// hooks each fire once per transition of LgCoreLoader.IsRunning().
        /// </summary>
        private bool bIsRunning;

        #region Virtual Methods
        /// <summary>
        /// The LG core has begun running.
        /// </summary>
        protected virtual void LgOnCoreRunning()
        {
        }

        /// <summary>
        /// The LG core is shutting down.
        /// </summary>
        protected virtual void LgOnCoreShuttingDown()
        {
        }

        /// <summary>
        /// Substitute for MonoBehavior's OnEnable.
        /// </summary>
        protected virtual void LgOnEnable()
        {
        }

        /// <summary>
        /// Substitute for MonoBehavior's OnDisable.
        /// </summary>
        protected virtual void LgOnDisable()
        {
        }

        /// <summary>
        /// Substitute for MonoBehavior's Update.
        /// </summary>
        protected virtual void LgUpdate()
        {
        }

        /// <summary>
        /// Substitute for MonoBehavior's LateUpdate.
        /// </summary>
        protected virtual void LgLateUpdate()
        {
        }

        /// <summary>
        /// Substitute for MonoBehavior's OnTriggerEnter.
        /// </summary>
        /// <param name="c"></param>
        protected virtual void LgOnTriggerEnter(Collider c)
        {
        }

        /// <summary>
        /// Substitute for MonoBehavior's OnTriggerStay.
        /// </summary>
        /// <param name="c"></param>
        protected virtual void LgOnTriggerStay(Collider c)
        {
        }
        /// <summary>
        /// Substitute for MonoBehavior's OnTriggerExit.
        /// </summary>
        /// <param name="c"></param>
        protected virtual void LgOnTriggerExit(Collider c)
        {
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Log messages to the Core
        /// </summary>
        /// <param name="message"></param>
        protected void Log(string message)
        {
            // Needs a loaded core; GetCore dereferences the loader without a null check.
            LgCoreLoader.GetCore().Log(message);
        }

        /// <summary>
        /// Issue warnings to the core
        /// </summary>
        /// <param name="message"></param>
        protected void LogWarning(string message)
        {
            LgCoreLoader.GetCore().LogWarning(message);
        }

        /// <summary>
        /// Issue errors to the core.
        /// </summary>
        /// <param name="message"></param>
        protected void LogError(string message)
        {
            LgCoreLoader.GetCore().LogError(message);
        }

        /// <summary>
        /// Debug assert.
        /// </summary>
        /// <param name="bCondition"></param>
        /// <param name="message"></param>
        /// <param name="contextLevel"></param>
        protected void DebugAssert(bool bCondition, string message, int contextLevel = 2)
        {
            // The default contextLevel of 2 is passed through unchanged, so the reported context
            // stays the caller of this wrapper.
            LgCoreLoader.GetCore().DebugAssert(bCondition, message, contextLevel);
        }

        /// <summary>
        /// Required assert.
        /// </summary>
        /// <param name="bCondition"></param>
        /// <param name="message"></param>
        /// <param name="contextLevel"></param>
        protected void Assert(bool bCondition, string message, int contextLevel = 2)
        {
            LgCoreLoader.GetCore().Assert(bCondition, message, contextLevel);
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Delegate for OnEnable.
        /// </summary>
        private void OnEnable()
        {
            // Unity calls OnEnable even before the core runs, so this hook is not gated on
            // bIsRunning like the others.
            try
            {
                LgOnEnable();
            }
            catch (Exception e)
            {
                // Any exception here destroys the whole core instead of only disabling this
                // component.
                LgCoreLoader.GetCoreImplementation()._FatalExceptionHandler(e);
            }
        }

        /// <summary>
        /// Delegate for OnDisable.
        /// </summary>
        private void OnDisable()
        {
            try
            {
                LgOnDisable();
            }
            catch (Exception e)
            {
                LgCoreLoader.GetCoreImplementation()._FatalExceptionHandler(e);
            }
        }

        /// <summary>
        /// Delegate for Update.
        /// </summary>
        private void Update()
        {
            // Transitions are detected by polling in Update, so LgOnCoreRunning arrives on the
            // first Update after the core starts, not at start time.
            if (!bIsRunning && LgCoreLoader.IsRunning())
            {
                bIsRunning = true;
                try
                {
                    LgOnCoreRunning();
                }
                catch (Exception e)
                {
                    LgCoreLoader.GetCoreImplementation()._FatalExceptionHandler(e);
                }
            }
            else if (bIsRunning && !LgCoreLoader.IsRunning())
            {
                bIsRunning = false;
                try
                {
                    LgOnCoreShuttingDown();
                }
                catch (Exception e)
                {
                    LgCoreLoader.GetCoreImplementation()._FatalExceptionHandler(e);
                }
            }

            // Checked after the transition so LgUpdate runs on the same frame LgOnCoreRunning was
            // delivered, and never on the frame of shutdown.
            if (bIsRunning)
            {
                try
                {
                    LgUpdate();
                }
                catch (Exception e)
                {
                    LgCoreLoader.GetCoreImplementation()._FatalExceptionHandler(e);
                }
            }
        }

        /// <summary>
        /// Delegate for LateUpdate.
        /// </summary>
        private void LateUpdate()
        {
            // LateUpdate and the trigger hooks are silently dropped until the first Update has
            // observed the core running.
            if (bIsRunning)
            {
                try
                {
                    LgLateUpdate();
                }
                catch (Exception e)
                {
                    LgCoreLoader.GetCoreImplementation()._FatalExceptionHandler(e);
                }
            }
        }

        /// <summary>
        /// Delegate for OnTriggerEnter.
        /// </summary>
        /// <param name="c"></param>
        void OnTriggerEnter(Collider c)
        {
            if (bIsRunning)
            {
                try
                {
                    LgOnTriggerEnter(c);
                }
                catch (Exception e)
                {
                    LgCoreLoader.GetCoreImplementation()._FatalExceptionHandler(e);
                }
            }
        }

        /// <summary>
        /// Delegate for OnTriggerStay.
        /// </summary>
        /// <param name="c"></param>
        void OnTriggerStay(Collider c)
        {
            if (bIsRunning)
            {
                try
                {
                    LgOnTriggerStay(c);
                }
                catch (Exception e)
                {
                    LgCoreLoader.GetCoreImplementation()._FatalExceptionHandler(e);
                }
            }
        }

        /// <summary>
        /// Delegate for OnTriggerExit.
        /// </summary>
        /// <param name="c"></param>
        void OnTriggerExit(Collider c)
        {
            if (bIsRunning)
            {
                try
                {
                    LgOnTriggerExit(c);
                }
                catch (Exception e)
                {
                    LgCoreLoader.GetCoreImplementation()._FatalExceptionHandler(e);
                }
            }
        }
        #endregion
    }


}
