using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using BelviMex.CoreClasses;

namespace BelviMex
{
    /// <summary>
    /// When the core is reloaded, and unity is restarted on a new level,
    /// LgCoreReloader handles destroying all the game objects left on the
    /// previous level and then loading a predetermined level.
    /// 
    /// This seamlessly resets all unity systems into a known start state but
    /// loads no new assets.
    /// </summary>
    internal class LgCoreReloader : MonoBehaviour
    {
        public static string SceneToLoad;

        private static List<GameObject> _EternalObjectList = null;
        private float deltaTime = 0.0f;

        #region Public Static Methods

        /// <summary>
        /// Registers an object and optionally all of its children as an "eternal" object.
        /// 
        /// Eternal objects are not destroyed during a core reload.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="addAllChildren"></param>
        public static void RegisterEternalObject(GameObject obj, bool addAllChildren = true)
        {
            if (_EternalObjectList == null)
            {
                _EternalObjectList = new List<GameObject>();
            }

            _EternalObjectList.Add(obj);

            if (addAllChildren)
            {
                // Recurses with the default, so every descendant is registered, not only the
                // direct children.
                for (int i = 0; i < obj.transform.childCount; i++)
                {
                    // Registering the same object twice adds duplicate entries; lookups still work
                    // because they stop at the first match.
                    RegisterEternalObject(obj.transform.GetChild(i).gameObject);
                }
            }
        }

        public static bool IsEternalObject(GameObject obj)
        {
            bool bRetVal = false;
            if (_EternalObjectList != null)
            {
                for (int i = 0; i < _EternalObjectList.Count; i++)
                {
                    if (_EternalObjectList[i] == obj)
                    {
                        bRetVal = true;
                        break;
                    }
                }
            }

            return bRetVal;
        }
        #endregion

        private void Start()
        {
            Debug.Log("LgCoreReloader:Start()");

            // Destroy any game objects hanging around.
            int iCount = 0;
            // FindObjectsOfTypeAll also returns assets and hidden objects, so the filter below
            // decides what may be destroyed.
            UnityEngine.Object[] sceneObjs = Resources.FindObjectsOfTypeAll(typeof(GameObject));

            for (int i = 0; i < sceneObjs.Length; i++)
            {
                string name = null;
                try
                {
                    GameObject go = sceneObjs[i] as GameObject;

                    if (go != null)
                    {
                        name = go.name;

                        // The reloader keeps its own object and anything registered as eternal.
                        if (go != gameObject && !IsEternalObject(go))
                        {
                            // Counts every candidate, including assets that are skipped, so the
                            // logged total can exceed the number destroyed.
                            iCount++;

                            if (!LgBaseClass._EditorIsSceneObject(go))
                            {
                                // Do nothing - we cannot destroy/should not destroy assets.
                            }
                            else
                            {
                                // Some other object
                                GameObject.Destroy(go);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("Exception trying to delete object: " + name);
                    Debug.LogException(e);
                }
            }

            Debug.Log("Destroyed object count: " + iCount);
            StartCoroutine(ReloadTask());
        }

        private IEnumerator ReloadTask()
        {
            // Waits give destroyed objects time to be released before unused assets are unloaded.
            yield return new WaitForSeconds(0.2f);
            yield return Resources.UnloadUnusedAssets();
            yield return new WaitForSeconds(0.2f);

            // Load the reloader
            string scene = SceneToLoad;
            // Cleared before loading so a later reload without a scene goes to scene 0 instead of
            // repeating this one.
            SceneToLoad = string.Empty;

            if (!string.IsNullOrEmpty(scene))
            {
                Debug.Log("LgCoreReloader: Reloading to scene: " + scene);
                Application.LoadLevel(scene);
            }
            else
            {
                Debug.Log("LgCoreReloader: Reloading to scene[0]");
                Application.LoadLevel(0);
            }
        }
    }
}
