using System.Collections.Generic;
using UnityEngine;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// GameObject helpers written as extension methods, so they read as go.GameObjectFindChild("x");
    /// LgBaseClass offers the same calls as statics.
    /// </summary>
    public static class LgGameObjectExtensions
    {
        /// <summary>
        /// Finds a descendant by name, at any depth and whatever its active state. Shallower
        /// matches win: a direct child named "Label" is returned before a grandchild of the same
        /// name. A name with '/' is taken as a path below the object ("Panel/Label"). Returns
        /// null when nothing matches, or when the object or the name is null.
        /// </summary>
        public static GameObject GameObjectFindChild(this GameObject parent, string name)
        {
            GameObject found = null;
            if (parent != null && !string.IsNullOrEmpty(name))
            {
                if (name.Contains("/"))
                {
                    Transform child = parent.transform.Find(name);
                    if (child != null)
                    {
                        found = child.gameObject;
                    }
                }
                else
                {
                    Queue<Transform> pending = new Queue<Transform>();
                    pending.Enqueue(parent.transform);
                    while (pending.Count > 0 && found == null)
                    {
                        Transform current = pending.Dequeue();
                        for (int i = 0; i < current.childCount; i++)
                        {
                            Transform child = current.GetChild(i);
                            if (child.name == name)
                            {
                                found = child.gameObject;
                                break;
                            }
                            pending.Enqueue(child);
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Calls the callback for the object itself and then for every object below it, depth
        /// first, active or not.
        /// </summary>
        public static void GameObjectChildCallback(this GameObject root, System.Action<GameObject> callback)
        {
            if (root != null && callback != null)
            {
                callback(root);
                Transform transform = root.transform;
                for (int i = 0; i < transform.childCount; i++)
                {
                    GameObjectChildCallback(transform.GetChild(i).gameObject, callback);
                }
            }
        }
    }
}
