/*
 * Keeps reusable objects in two lists, available and in use, so callers take one with UseElement
 * and give it back with ReturnElement or ReturnAll instead of creating and discarding it. The
 * generic pool makes plain instances with new T(). The GameObject pool clones a template instead,
 * and uses the OnUsed and OnReturned hooks to activate a clone when it is handed out and to
 * deactivate and reset it when it comes back. When the available list is empty the pool allocates
 * more, and past the maximum it only logs a warning. Destroy passes every element of both lists to
 * DoDestroy, which destroys the Unity objects among them.
 */
using System;
using UnityEngine;
using BelviMex.CoreClasses;
using BelviMex.AssetManager;

namespace BelviMex
{
	/// <summary>
	/// A pool of GameObjects
	/// </summary>
    public class LgGameObjectPool : LgObjectPool<GameObject>
    {
        string name;
        GameObject goBase;
        bool bMakePersistent;

        /// <summary>
        /// The base is given an initial count of zero because the base constructor calls
        /// DoAllocate, and the override below needs goBase and name, which are only set after the
        /// base constructor returns; the initialCount clones are made at the end of this
        /// constructor instead.
        /// </summary>
        public LgGameObjectPool(string name, GameObject objToClone, bool bMakePersistent = false, int initialCount = 10, int max = 100)
            : base(0, max)
        {
            LgBaseClass.Assert(objToClone != null, "LgGameObjectPool(): You must provide an object to clone.");
            goBase = objToClone;
            // The template is kept inactive, so clones start inactive and the template itself
            // never shows as a live object.
            goBase.SetActive(false);

            this.bMakePersistent = bMakePersistent;
            if(bMakePersistent)
                GameObject.DontDestroyOnLoad(goBase);

            LgBaseClass.DebugAssert(!string.IsNullOrEmpty(name), "Bad name specified for LgGameObjectPool");
            this.name = name;

            for (int i = 0; i < initialCount; i++)
                availablePool.Add(this.DoAllocate());
        }

        protected override GameObject DoAllocate()
        {
            GameObject newObj = GameObject.Instantiate(goBase) as GameObject;
            // The suffix is the total held before this clone joins a list; in the constructor loop
            // the available count grows each pass, giving name_0 to name_9 for the default ten.
            newObj.name = name + "_" + (availablePool.Count + inUsePool.Count);

            if(bMakePersistent)
                GameObject.DontDestroyOnLoad(newObj);

            // The true argument includes inactive children, which matters since clones are
            // inactive; each LgUniqueId gets a fresh value so a clone does not share the
            // template's.
            foreach (var ids in newObj.GetComponentsInChildren<LgUniqueId>(true))
            {
                ids.UniqueId = LgUniqueId.GetNewUID();
            }

            // Puts the new clone into the returned state: inactive, under the template's parent,
            // with the template's local position, rotation and scale.
            OnReturned(newObj);

            return newObj;
        }

        protected override void OnReturned(GameObject go)
        {
            if (go != null)
            {
                go.SetActive(false);
                go.transform.parent = goBase.transform.parent;
                go.transform.localPosition = goBase.transform.localPosition;
                go.transform.localRotation = goBase.transform.localRotation;
                go.transform.localScale = goBase.transform.localScale;
            }
        }

        protected override void OnUsed(GameObject obj)
        {
            GameObject go = obj as GameObject;
            if(go != null)
            {                
                go.SetActive(true);
            }
        }
    }

	/// <summary>
	/// An object pool
	/// </summary>
    public class LgObjectPool<T> : LgObject where T : class,new()
    {
        protected LgFastList<T> availablePool; //choosing this data type should make for O(1) add and return times
        protected LgFastList<T> inUsePool;
        protected int maxCount;

        /// <summary>
        /// This constructor fills the available list straight away, so a subclass override of
        /// DoAllocate runs here before the subclass's own constructor body.
        /// </summary>
        public LgObjectPool(int initialCount = 10, int max = 200)
        {
            availablePool = new LgFastList<T>(initialCount);
            inUsePool = new LgFastList<T>(initialCount);

            for (int i = 0; i < initialCount; i++)
            {
                availablePool.Add(DoAllocate());
            }

            maxCount = max;
        }

        /// <summary>
        /// Both lists are cleared after DoDestroy, so non-Unity elements are dropped while Unity
        /// objects are destroyed.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            T[] values = inUsePool.GetValuesArray();
            for (int i = 0; i < values.Length; i++)
            {
                DoDestroy(values[i]);
            }

            values = availablePool.GetValuesArray();
            for (int i = 0; i < values.Length; i++)
            {
                DoDestroy(values[i]);
            }

            availablePool.Clear();
            inUsePool.Clear();
        }

        /// <summary>
        /// WARNING: There is not bounds checking so please call this before doing any allocating
        /// </summary>
        public void SetMaxCount(int count){
            LgBaseClass.DebugAssert(maxCount > 0, "Invalid maxcount provided: " + count);
            maxCount = count;
        }

        public T GetFirstActiveElement()
        {            
            return inUsePool.GetFirstElement();
        }

        public T[] GetActiveElements()
        {
            return inUsePool.GetValuesArray();
        }

        /// <summary>
        /// Available elements come first, then in-use ones: with 2 available and 3 in use, indices
        /// 0 and 1 hold the available ones and 2 to 4 hold inUsePool[0] to inUsePool[2].
        /// </summary>
        public T[] GetAllElements()
        {            
            int nLen = availablePool.Count + inUsePool.Count;
            T[] elts = new T[nLen];
            int i=0;
            for (; i < availablePool.Count; i++)
            {
                elts[i] = availablePool[i];
            }
            for (; i < availablePool.Count + inUsePool.Count; i++)
            {
                elts[i] = inUsePool[i - availablePool.Count];
            }
            return elts;
        }

        public bool Contains(T element){
            return availablePool.Contains(element) || inUsePool.Contains(element);
        }

        /// <summary>
        /// Make a new T base upon the child's criteria
        /// </summary>
        protected virtual T DoAllocate()
        {
            return new T();
        }

        /// <summary>
        /// A callback for when objects are returned to the pool
        /// </summary>        
        protected virtual void OnReturned(T obj)
        {

        }
        
        /// <summary>
        /// A callback for when an object is used
        /// </summary>
        protected virtual void OnUsed(T obj)
        {

        }

        protected virtual void DoDestroy(T obj)
        {
            if (obj is UnityEngine.Object)
            {
                UnityEngine.Object unityObj = obj as UnityEngine.Object;
                UnityEngine.Object.Destroy(unityObj);
            }
        }
        
        public int GetActiveCount()
        {
            return inUsePool.Count;
        }

        public int GetAvailableCount()
        {
            return availablePool.Count;
        }

        /// <summary>
        /// Gets an item from the pool
        /// </summary>        
        public T UseElement()
        {
            T tOut = null;

            // Takes the first available element if there is one; otherwise, or if that slot held
            // null, a new one is allocated.
            if (availablePool.Count > 0)
                tOut = availablePool.RemoveFirstElement();
            

            if (tOut == null)
            {
                tOut = DoAllocate();
            }
            inUsePool.Add(tOut);

            LgBaseClass.DebugAssert(inUsePool.Contains(tOut), "Attempting to return an object that was not in the LgObjectPool, type: " + tOut.GetType());

            OnUsed(tOut);

            // With maxCount 100, 100 in use and none available, the call still allocates and
            // returns a 101st element and only logs this warning.
            if (inUsePool.Count + availablePool.Count > maxCount)
            {
                LgBaseClass.LogWarning("Too many elements allocated for LgObjectPool: " + tOut.GetType().ToString() + ", pool size is now: " + inUsePool.Count);
            }

            return tOut;
        }

        /// <summary>
        /// Returns the element to the pool so it can be re-used.
        /// </summary>        
        public void ReturnElement(T elt)
        {
            if(elt != null){
                LgBaseClass.DebugAssert(inUsePool.Contains(elt), "Attempting to return an object that was not in the LgObjectPool, type: " + elt.GetType());
                // The hook runs before the element moves between lists; a null argument is
                // ignored.
                OnReturned(elt);  
                inUsePool.Remove(elt);
                availablePool.Add(elt);
            }            
        }

        /// <summary>
        /// Returns all elements from the inuse list to the available list.
        /// </summary>
        public void ReturnAll()
        {
            // Each in-use element is reset and added to the available list, and the in-use list is
            // cleared once after the loop so indexing stays valid during it.
            for (int i = 0; i < inUsePool.Count; i++)
            {   
                T elt = inUsePool[i];

                OnReturned(elt);
                availablePool.Add(elt);
            }

            inUsePool.Clear();
        }
    }
}
