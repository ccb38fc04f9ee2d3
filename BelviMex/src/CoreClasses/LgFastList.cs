using System;
using System.Collections;
using System.Collections.Generic;

namespace BelviMex.CoreClasses {

  // Maintains an efficient collection to iterate over a list of objects and remove objects during the iteration in parallel.
  // For now, this class should be used \_if\_ the object being executed over uses the dependent object pattern. A semi-automated
  // way to ensure the obj is removed once its dependency is deleted.
  // This class has been optimized to provide constant time access to any element in the list.
  // The collection will be updated per Update. Additions will not have any immediate effect on the Foreach until the next update
  // to protect against race conditions where you might remove an object during the iteration and re-add it. This is not supported.
  // You should cache off the FastList's array pointer in the dependent object and use it instead of the private pointer in FastList,
  // because it is possible, that a Add/Remove operation will trigger a new allocation and a copy of the array. Wherever possible, defer
  // all Add/Remove operations to be done after the FastList's ForeachEnd() operation to minimize additional allocations.
  public class LgFastList<T> : LgBaseClass where T : class {
    /// <summary>
    /// Advances once per successful Add and is stored as that object's value. A rejected duplicate
    /// leaves it unchanged.
    /// </summary>
    int currentMagicNumber;

    // Dictionary to speed up performance in reference look ups
    Dictionary<object, int> objectToMagicNumber;

    // The reason we have two data structures is because lists/dictionaries have inefficient iterators and foreach generates garbage
    // Everytime an enumerator is used.
    T[] staticArray;
    /// <summary>
    /// True whenever membership may have changed. The cached array is rebuilt lazily, only on the
    /// next read.
    /// </summary>
    bool rebuildStaticArray;

    #region public interface

    public LgFastList(int capacity = 200) {
      this.objectToMagicNumber = new Dictionary<object, int>(capacity);
      currentMagicNumber = Int32.MinValue + 10;
      // Starts true so the first read allocates staticArray, which is null until then.
      rebuildStaticArray = true;
    }

    /// <summary>
    /// After Destroy the dictionary is null, so any later Add, Remove, Count or lookup throws.
    /// </summary>
    public void Destroy() {
      this.objectToMagicNumber.Clear();
      this.objectToMagicNumber = null;
    }

    // Tries to add anobject to the list, if it overrides the Object's
    // GetHashCode and IsEquals methods, then it will disallow duplicates.
    public bool Add(T obj) {
      bool bSuccess = false;

      // Dictionary.Add throws on a key that is already present, and that exception becomes a false
      // return. Equality follows the object's Equals and GetHashCode.
      try {
        objectToMagicNumber.Add(obj, currentMagicNumber);
        currentMagicNumber++;
        bSuccess = true;
      } catch {
        DebugAssert(false, "Object already inserted: " + obj.ToString());
      }
      rebuildStaticArray = true;
      return bSuccess;
    }

    // return the size of the collection
    public int Count {
      get {
        return this.objectToMagicNumber.Count;
      }
    }

    // Get a copy of the internal array containing the objects. This is fast when nothing has
    // changed, otherwise, this has to copy over all the items into a new array every time its called.
    public T[] GetValuesArray() {
      _RebuildStaticArrayIfNeeded();

      // Returns the cached array itself, not a copy. Anyone holding it keeps a stale snapshot once
      // a change forces a new allocation.
      return staticArray;
    }

    // get element at Index, this is NOT an O(1) operation, calling this might actualy require the underlying
    // array to copy itself into the static array!
    public T this[int index] {
      get {
        _RebuildStaticArrayIfNeeded();

        // Order follows the dictionary's key enumeration, which isn't guaranteed to match
        // insertion order.
        return staticArray[index];
      }
    }

    // returns the first element in the dictionary and then removes it from the dictionary. Off course, the object
    // is still held by the returned reference, so it wont be deleted if that's what your concerned about.
    // This is an O(1) operation.
    public T RemoveFirstElement() {
      T obj = null;

      if (objectToMagicNumber.Count > 0) {
        // "First" means first in the dictionary's enumeration order. On an empty list this returns
        // null and still flags a rebuild.
        IEnumerator iter = objectToMagicNumber.Keys.GetEnumerator();
        iter.MoveNext();

        obj = iter.Current as T;
        objectToMagicNumber.Remove(obj);
      }

      rebuildStaticArray = true;

      return obj;
    }

    // Returns the first element in the dictionary. Unlike RemoveFirstElement,
    // this does not remove the object. This is an O(1) operation.
    public T GetFirstElement() {
      T obj = null;

      if (objectToMagicNumber.Count > 0) {
        IEnumerator iter = objectToMagicNumber.Keys.GetEnumerator();
        iter.MoveNext();

        obj = iter.Current as T;
      }
      return obj;
    }

    // returns if an object is in the container, note due to implementation, doing an object.GetHashCode() on the
    // container could result in win. This is an O(1) operation with little overhead.
    public bool Contains(T obj) {
      return this.objectToMagicNumber.ContainsKey(obj);
    }

    // returns if an object was removed from the container, obviously this wont do anything if the container
    // doesn't find the object. This is an O(1) operation with litle overhead.
    public bool Remove(T obj) {
      bool wasRemoved = false;
      try {
        wasRemoved = objectToMagicNumber.Remove(obj);
        rebuildStaticArray = true;
      } catch {
      }

      return wasRemoved;
    }

    public void Clear() {
      rebuildStaticArray = true;
      objectToMagicNumber.Clear();
    }

    #endregion

    #region private helpers

    // get set list if anything changes
    void _RebuildStaticArrayIfNeeded() {
      if (rebuildStaticArray) {
        staticArray = new T[objectToMagicNumber.Count];
        objectToMagicNumber.Keys.CopyTo(staticArray, 0);
        rebuildStaticArray = false;
      }
    }

    #endregion
  }
}
