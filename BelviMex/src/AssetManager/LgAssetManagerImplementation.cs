/*
 * Keeps name and unique-id lookup tables for the materials, textures, GameObjects and atlases that
 * are loaded, and runs scene, streaming-file and asset-bundle loads through a small state machine
 * of nested states. Most public calls only queue work into fields (_ScenesToLoad,
 * _StreamingFilesToRead, _BundlesToLoad). WaitState polls those queues every frame and swaps to a
 * loading state, which ends by going back to WaitState, often through RefreshAssetsState.
 * RefreshAssetLists empties the tables, rescans every loaded object and broadcasts
 * AssetsRefreshed. Leaving WaitState sets bNeedsRefresh, and only the next rescan clears it, so
 * IsLoading stays true in between.
 */
#undef UNITY_EDITOR
#undef JL_DEBUG
#undef DEBUG
#define BELVIMEX_DEBUG_ASSERT

using System;
using System.Collections.Generic;
using UnityEngine;

using BelviMex;
using BelviMex.BundleManager;
using BelviMex.CoreClasses;
using BelviMex.AssetManager;
using BelviMex.CoroutineManager;

namespace BelviMex.AssetManager
{
    /// <summary>
    /// States are nested private classes; each reads and writes this object's fields through
    /// parentFsm, so the queues and tables below are shared by all of them.
    /// </summary>
    internal class LgAssetManagerImplementation : ILgAssetManager
    {
        /// <summary>
        /// Every non-additive load passes through this scene first; the constructor asserts that it
        /// is available.
        /// </summary>
        public const string BLANK_SCENE = "LgBlankScene";

        /// <summary>
        /// Set when WaitState exits and cleared only at the end of RefreshAssetLists; IsLoading
        /// reports it.
        /// </summary>
        bool bNeedsRefresh = false;
        /// <summary>
        /// Name of the prefab InstantiatePrefab is working on, null otherwise; used to assert that
        /// those calls are not nested.
        /// </summary>
        string WorkingOn;

        /// <summary>
        /// WaitState peeks at the front entry to choose the additive or single load state, and that
        /// state dequeues it in EnterState.
        /// </summary>
        Queue<SceneLoadInfo> _ScenesToLoad = new Queue<SceneLoadInfo>();
        /// <summary>
        /// The first object found with a name owns the entry; any later object with the same name
        /// only adds the name to the matching ambiguous set, and the dictionary keeps the first
        /// one.
        /// </summary>
        Dictionary<string, Material> _MaterialsInScene = new Dictionary<string, Material>();
        HashSet<string> _AmbiguousMaterialsInScene = new HashSet<string>();
        Dictionary<string, Texture> _TexturesInScene = new Dictionary<string, Texture>();
        HashSet<string> _AmbiguousTexturesInScene = new HashSet<string>();
        Dictionary<string, GameObject> _GameObjectsInSceneByName = new Dictionary<string, GameObject>();
        /// <summary>
        /// Keyed by LgUniqueId.UniqueId; objects without that component are not entered here.
        /// </summary>
        Dictionary<int, GameObject> _GameObjectsInSceneByUID = new Dictionary<int, GameObject>();
        HashSet<string> _AmbiguousGameObjectsInScene = new HashSet<string>();

        /// <summary>
        /// Raised once for each object ResolveObjectToLists accepts, ambiguous duplicates included,
        /// so a count can be larger than the matching dictionary.
        /// </summary>
        int _MaterialCount = 0;
        int _TextureCount = 0;
        int _GameObjectCount = 0;

        /// <summary>
        /// Key is the LgAtlasHolder's name; the value is the GameObject holding it.
        /// </summary>
        Dictionary<string, object> _Atlases = new Dictionary<string, object>();

        /// <summary>
        /// Scenes whose load has started but whose SceneLoaded message is not yet sent;
        /// RefreshAssetsState sends one per entry and then clears the list.
        /// </summary>
        List<SceneLoadInfo> _LevelsLoading = new List<SceneLoadInfo>();
        /// <summary>
        /// Kept in step with _StreamingFilesFailSilent: index i of both lists describes the same
        /// request, and WaitState removes index 0 from both together.
        /// </summary>
        List<string> _StreamingFilesToRead = new List<string>();
        List<bool> _StreamingFilesFailSilent = new List<bool>();
        /// <summary>
        /// Instance ids of prefab objects loaded from bundles; IsObjectInScene rejects these, so
        /// rescans never put them in the tables.
        /// </summary>
        HashSet<int> _InstanceIdsToIgnore = new HashSet<int>();
        /// <summary>
        /// Bundle names waiting to load, taken from the front by LoadBundleState.EnterState.
        /// </summary>
        List<string> _BundlesToLoad = new List<string>();
        /// <summary>
        /// Set by NotifyAssetsDeleted and cleared by BaseState.BeforeFrameUpdateHandler once
        /// destroyed entries have been pruned.
        /// </summary>
        bool _DeleteNotification = false;

        internal LgAssetManagerImplementation()
            : base()
        {
            LgBaseClass.EditorAssertSceneIsAvailable(BLANK_SCENE);

            // The manager starts idle; nothing loads until a request is queued.
            SwapState(new WaitState());
        }

        public override void LoadSceneAdditiveAsynch(string sceneName)
        {
            // Only queued; WaitState picks it up on its next frame update.
            _ScenesToLoad.Enqueue(new SceneLoadInfo(sceneName, true));
        }

        public override void RegisterAssetBundle(LgAssetBundleInfo bundleInfo)
        {
            BundleManager.RegisterAssetBundle(bundleInfo);
        }

        public override int GameObjectGetUid(GameObject go)
        {
            LgBaseClass.DebugAssert(go != null, "Null game object provided.");

            // -1 is returned when the object has no LgUniqueId.
            int returnUid = -1;
            LgUniqueId uidOnGo = go.GetComponent<LgUniqueId>();
            LgBaseClass.DebugAssert(uidOnGo != null, "No unique id on game object: " + go.name);
            if (uidOnGo != null)
            {
                returnUid = uidOnGo.UniqueId;
            }
            return returnUid;
        }

        /// <summary>
        /// Starts only when idle and returns false otherwise; unlike LoadAssetBundle, nothing is
        /// queued for later.
        /// </summary>
        public override bool PreloadAssetBundles()
        {
            bool bReturn = false;
            if (IsCurrentState(typeof(WaitState)))
            {
                bReturn = true;
                SwapState(new PreloadBundlesState());
            }
            return bReturn;
        }

        public override bool LoadAssetBundle(string name)
        {
            bool bReturn = false;
            if (IsCurrentState(typeof(WaitState)))
            {
                bReturn = true;
                SwapState(new LoadBundleState());
            }
            // The name is queued even when the call returns false; a bundle load already under way
            // picks it up, because LoadBundleState moves on to the next queued name when it
            // finishes, and otherwise WaitState starts it once the manager is idle again.
            _BundlesToLoad.Add(name);
            return bReturn;
        }

        public override void UnloadAssetBundle(string name)
        {
            BundleManager.UnloadBundle(name);
        }

        /// <summary>
        /// Sums SizeInBytes for the names still queued; names BundleManager has no info for add
        /// nothing. For example, queued A (1000 bytes) and an unknown B give 1000. The bundle being
        /// loaded right now is not counted, because LoadBundleState removed it from the queue.
        /// </summary>
        public override uint GetPendingAssetBundlesDownloadSize()
        {
            uint totalPendingSize = 0;
            for (int i = 0; i < _BundlesToLoad.Count; i++)
            {
                LgBundleControlFile.BundleInfo info = BundleManager.GetBundleInfo(_BundlesToLoad[i]);
                if (info != null)
                {
                    totalPendingSize += info.SizeInBytes;
                }
            }
            return totalPendingSize;
        }

        public override UnityEngine.Object LoadObjectFromAssetBundle(string bundle, string objname, Type type)
        {
            UnityEngine.Object returnObj = BundleManager.LoadObject(bundle, objname, type);
            if (returnObj is GameObject)
            {
                // Don't continues to log or track the game object after this - it's
                // meant to only live in our memory as prefab - some code may still think
                // it's in the scene....
                GameObject go = returnObj as GameObject;
                // Passes IgnoreGameObject to GameObjectChildCallback, so the instance ids it
                // reports go into _InstanceIdsToIgnore and later rescans skip them.
                LgBaseClass.GameObjectChildCallback(go, IgnoreGameObject);
            }
            return returnObj;
        }

        private void IgnoreGameObject(GameObject go)
        {
            _InstanceIdsToIgnore.Add(go.GetInstanceID());
        }

        public override void LoadStreamingAssetsFile(string filename, bool bFailSilent = false)
        {
            LgBaseClass.DebugAssert(!string.IsNullOrEmpty(filename), "Invalid file provided to LoadStreamingAssetsFile");
            // A name that already starts with "file:" is used as given; any other name is turned
            // into a streaming-assets path.
            if (!filename.StartsWith("file:"))
            {
                filename = LgFile.CreateStreamingAssetsPath(filename);
            }
            _StreamingFilesToRead.Add(filename);
            // Each queued file keeps its own flag; WaitState hands it to the read when its turn
            // comes.
            _StreamingFilesFailSilent.Add(bFailSilent);
        }

        public override void LoadSceneAsynch(string sceneName)
        {
            _ScenesToLoad.Enqueue(new SceneLoadInfo(sceneName, false));
        }

        /// <summary>
        /// True while any loading state is active, Unity is loading a level, scenes are still
        /// queued, or a rescan is still pending.
        /// </summary>
        public override bool IsLoading()
        {
            return !IsCurrentState(typeof(WaitState)) || Application.isLoadingLevel || _ScenesToLoad.Count > 0 || bNeedsRefresh;
        }

        public override GameObject TryFindGameObject(string objName)
        {
            GameObject returnObj = null;
            LgBaseClass.DebugAssert(!_AmbiguousGameObjectsInScene.Contains(objName),
                "Multiple loaded objects named " + objName + " , you must make them unique to use this call.");

            // When a name is ambiguous, this returns whichever object registered under it first.
            _GameObjectsInSceneByName.TryGetValue(objName, out returnObj);
            if (returnObj == null)
            {
                // Falls back to a live scene search for objects the tables don't hold yet, and
                // logs a warning each time it does.
                returnObj = GameObject.Find(objName);
                LgBaseClass.LogWarning("Why didnt we find this yet: " + objName);
            }
            return returnObj;
        }


        public override GameObject FindGameObject(string objName)
        {
            GameObject returnObj = TryFindGameObject(objName);
            LgBaseClass.DebugAssert(returnObj != null, "Expected object not found: " + objName);
            return returnObj;
        }

        public override Texture FindTexture(string texName)
        {
            Texture returnTex = TryFindTexture(texName);
            LgBaseClass.DebugAssert(returnTex != null, "Expected texture not found: " + texName);
            return returnTex;
        }

        public override Texture TryFindTexture(string texName)
        {
            Texture returnTex = null;
            LgBaseClass.DebugAssert(!_AmbiguousTexturesInScene.Contains(texName),
                "Multiple loaded textures named " + texName + " , you must make them unique to use this call.");

            // Unlike the GameObject lookup, there is no fallback search; unknown names return
            // null.
            _TexturesInScene.TryGetValue(texName, out returnTex);
            return returnTex;
        }

        public override GameObject TryFindGameObjectByUID(int uid)
        {
            GameObject returnObj = null;
            _GameObjectsInSceneByUID.TryGetValue(uid, out returnObj);
            return returnObj;
        }

        public override GameObject FindGameObjectByUID(int uid)
        {
            GameObject returnObj = TryFindGameObjectByUID(uid);
            LgBaseClass.DebugAssert(returnObj != null, "FindGameObjectByUID(): Expected gameobject not found using id: " + uid);
            return returnObj;
        }

        public override object FindAtlasByName(string name)
        {
            object returnObj = null;
            // Returns the holder GameObject that RefreshAssetLists stored under this name, or
            // null.
            LgBaseClass.DebugAssert(_Atlases.TryGetValue(name, out returnObj), "Unable to locate atlas by name: " + name);
            return returnObj;
        }

        public override GameObject CloneGameObject(GameObject goObject)
        {
            LgBaseClass.DebugAssert(goObject != null, "null object passed to CloneGameObject()");
            GameObject goNewClone = GameObject.Instantiate(goObject) as GameObject;
            if (goNewClone != null)
            {
                // The suffix from GenerateUniqueInstanceId keeps the clone's name different from
                // the original's, so it gets its own entry in the name table.
                goNewClone.name = goObject.name + LgObject.GenerateUniqueInstanceId();
                goNewClone.transform.parent = goObject.transform.parent;
                goNewClone.transform.localPosition = goObject.transform.localPosition;
                goNewClone.transform.localRotation = goObject.transform.localRotation;
                goNewClone.transform.localScale = goObject.transform.localScale;

                // Registered recursively without duplicate-id errors. Instantiate copies
                // LgUniqueId values, so the clone first has the original's id;
                // RegisterUidForGameObject finds the original under that id and quietly gives the
                // clone a new one.
                ResolveObjectToLists(goNewClone, _GameObjectsInSceneByName, _AmbiguousGameObjectsInScene, false, true);
            }

            LgBaseClass.DebugAssert(goNewClone != null, "Unable to clone game object: " + goObject.name);
            return goNewClone;
        }

        public override string[] SanityCheckTexturesinScene()
        {
            List<string> returnList = new List<string>();
            LgBaseClass.LogWarning("SanityCheckTexturesinScene checking " + _TexturesInScene.Values.Count + " textures");
            foreach (KeyValuePair<string, Texture> texEntry in _TexturesInScene)
            {
                int texSize = CalculateTextureSizeBytes(texEntry.Value);
                // The limit is 2,097,152 bytes. A 1024x1024 RGBA32 texture with one mip level
                // (4,194,304 bytes) is reported; a 512x512 RGBA32 texture with 10 mip levels
                // (1,398,100 bytes) is not.
                if (texSize > 2 * 1024 * 1024)
                {
                    LgBaseClass.LogWarning("SanityCheckTexturesinScene found: " + texEntry.Value.name + " sz: " + texSize + "bytes");
                    returnList.Add(texEntry.Value.name);
                }
            }
            return returnList.ToArray();
        }

        // The notification here is 'true' when destroyed object OR resetting a scene, but we just need to rebuild
        // our lookup tables, so we can remove any destroyed GameObject instances, but this keeps that happening
        // after resetting a scene.
        public override void NotifyAssetsDeleted()
        {
            // The flag is only recorded here; pruning happens on the next BeforeFrameUpdate
            // through the current state's handler.
            _DeleteNotification = true;
            BaseState bs = _CurrentState as BaseState;
            if (bs != null)
            {
                bs.CheckDeleteNotification();
            }
        }

        // Called from LgGameObject when a name has been changed - this should be rare, so we simply
        // remove bum references in the dictionaries, instead of checking GameObject.name every frame
        // for dictionary entries.
        public override void NotifyGameObjectNameChanged(GameObject obj, string oldName)
        {
            bool amb = false;
            if (_AmbiguousGameObjectsInScene.Contains(oldName))
            {
                amb = true;
            }
            // The old-name entry is kept when the name was ambiguous or belongs to a different
            // object, so another object's registration is not removed.
            if (_GameObjectsInSceneByName.ContainsKey(oldName))
            {
                GameObject checkObj = _GameObjectsInSceneByName[oldName];
                if (checkObj != obj)
                {
                    amb = true;
                }
            }
            if (!amb)
            {
                _GameObjectsInSceneByName.Remove(oldName);
            }
            LgBaseClass.DebugAssert(!_GameObjectsInSceneByName.ContainsKey(obj.name),
                "Name change conflicts with existing game object for: " + obj.name);
            // Registers the object again under its new name, without recursion and without
            // duplicate-id errors; its UID entry already maps to this same object, so it does not
            // change.
            ResolveObjectToLists(obj, _GameObjectsInSceneByName, _AmbiguousGameObjectsInScene, false, false);
        }

        public override GameObject InstantiatePrefab(UnityEngine.Object prefab)
        {
            LgBaseClass.Assert(prefab != null, "Null prefab passed to instantiate.");

            LgBaseClass.DebugAssert(string.IsNullOrEmpty(WorkingOn),
                "Do not nest prefab instantiate calls. Was working on: " + WorkingOn +
                " when this got called: " + prefab.name);
            // Cleared again at the end of the method; the assert above fires if another call
            // starts in between.
            this.WorkingOn = prefab.name;
            GameObject obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
            if (obj != null)
            {
                // Some methods rely on names in the scenes to find thing, so we need
                // to remove the "(Clone)" from our temporary instantiation....
                if (obj.name.EndsWith("(Clone)"))
                {
                    // Replace removes every "(Clone)" in the name, so "Door(Clone)" becomes
                    // "Door".
                    obj.name = obj.name.Replace("(Clone)", string.Empty);
                }

                // Registered recursively with duplicate-id errors enabled, so prefab children with
                // clashing ids are logged and given new ids.
                ResolveObjectToLists(obj, _GameObjectsInSceneByName, _AmbiguousGameObjectsInScene, true, true);

                // Also, if the prefab has a material holder, we need to refresh our asset list
                LgAtlasHolder[] atlases = obj.GetComponentsInChildren<LgAtlasHolder>(true);
                LgMaterialHolder[] materialHolders = obj.GetComponentsInChildren<LgMaterialHolder>(true);
                if (atlases.Length > 0 || materialHolders.Length > 0)
                {
                    RefreshAssetLists();
                }
            }

            LgBaseClass.DebugAssert(obj != null, "Unable to instantiate prefab: " + prefab.name);
            this.WorkingOn = null;
            return obj;
        }

        public override void RefreshAssets()
        {
            RefreshAssetLists();
        }

        internal void RegisterUidForGameObject(GameObject go, bool bBitchAboutUniqueIds = true)
        {
            LgBaseClass.DebugAssert(go != null, "Null object provided to RegisterUidForGameObject");
            // Register any unique id's we have
            LgUniqueId uid = go.GetComponent<LgUniqueId>();
            // Objects without LgUniqueId are skipped.
            if (uid != null)
            {
                // Do we already have this one?
                GameObject existingObj = TryFindGameObjectByUID(uid.UniqueId);
                if (existingObj != null)
                {
                    // The same object registering again changes nothing; a different object with
                    // the same id is logged (if allowed) and given a new id.
                    if (existingObj != go)
                    {
                        if (bBitchAboutUniqueIds)
                        {
                            LgBaseClass.LogError("Duplicate unique ids (" + uid.UniqueId + ") for objects: " +
                                                 go.name + "[" + go.GetInstanceID() + "] and: " +
                                                 existingObj.name + "[" + existingObj.GetInstanceID() + "]");
                        }
                        // Just make one up
                        uid.UniqueId = LgUniqueId.GetNewUID();
                        _GameObjectsInSceneByUID.Add(uid.UniqueId, go);
                    }
                }
                else
                {
                    _GameObjectsInSceneByUID.Add(uid.UniqueId, go);
                }
            }
        }

        public void DeregisterUidForGameObject(GameObject go, bool bRecurse = true)
        {
            LgBaseClass.DebugAssert(go != null, "Null object provided to RegisterUidForGameObject");
            if (go != null)
            {
                // The catch absorbs the exception thrown when the object has no LgUniqueId, so
                // objects without one are skipped quietly.
                try
                {
                    LgUniqueId uid = go.GetComponent<LgUniqueId>();
                    _GameObjectsInSceneByUID.Remove(uid.UniqueId);
                }
                catch (System.Exception)
                {
                    // Nothing to see here
                }

                // Children are visited whether or not the parent had an id.
                if (bRecurse)
                {
                    for (int i = 0; i < go.transform.childCount; i++)
                    {
                        DeregisterUidForGameObject(go.transform.GetChild(i).gameObject, bRecurse);
                    }
                }
            }
        }

        public void DeregisterUid(int uid)
        {
            try
            {
                _GameObjectsInSceneByUID.Remove(uid);
            }
            catch
            {
            }
        }

        public override int GetGameObjectCount()
        {
            return _GameObjectCount;
        }

        public override HashSet<string> GetGameObjectNameHashSet()
        {
            // Builds a new set, so callers can change it without touching the lookup table.
            HashSet<string> returnHash = new HashSet<string>();
            foreach (KeyValuePair<string, GameObject> entry in _GameObjectsInSceneByName)
            {
                returnHash.Add(entry.Key);
            }
            return returnHash;
        }

        public override int GetTextureCount()
        {
            return _TextureCount;
        }

        public override int GetMaterialCount()
        {
            return _MaterialCount;
        }

        public override String LogLoadedTextures()
        {
            TextureInfoOutputNode node = LgJsonNode.Create<TextureInfoOutputNode>(LgJsonNode.Permissions.CREATABLE);

            foreach (KeyValuePair<string, Texture> entry in _TexturesInScene)
            {
                TextureInfoNode tn = LgJsonNode.Create<TextureInfoNode>(LgJsonNode.Permissions.CREATABLE);
                tn.Name = entry.Value.name;
                // SizeBytes comes from the profiler's runtime memory figure, not from
                // CalculateTextureSizeBytes; Path is never set, so it is left out of the output.
                tn.SizeBytes = Profiler.GetRuntimeMemorySize(entry.Value);
                node.Textures.Add(tn);
            }

            return node.Serialize();
        }

        public override object[] GetComponentsForGameObjects(Type type)
        {
            // Only MonoBehaviour subclasses are accepted, by assert.
            LgBaseClass.DebugAssert(type.IsSubclassOf(typeof(MonoBehaviour)),
                "GetComponentsForGameObjects: Must specify a monobehavior subclass");

            List<object> returnList = new List<object>();

            // Walks the name table, so for an ambiguous name only the first registered object is
            // checked for the component.
            System.Collections.IEnumerator goEnumeratore = _GameObjectsInSceneByName.Values.GetEnumerator();
            while (goEnumeratore.MoveNext())
            {
                GameObject go = goEnumeratore.Current as GameObject;
                if (go != null)
                {
                    Component comp = go.GetComponent(type);
                    if (comp != null)
                    {
                        returnList.Add(comp);
                    }
                }
            }
            return returnList.ToArray();
        }

        public override void RegisterBundleControlFile(LgBundleControlFile controlFile)
        {
            string tmp = string.Empty;
            for (int i = 0; i < controlFile.Bundles.Count; i++)
            {
                // Builds the comma-separated list used only for the log line, with a trailing
                // comma, e.g. "a,b,".
                tmp += controlFile.Bundles[i].Name + ",";
            }
            LgBaseClass.Log("Loading bundle control file with " + controlFile.Bundles.Count + " bundles in it: " + tmp);
            BundleManager.RegisterBundleControlFile(controlFile);
        }

        public override LgBundleControlFile GetRegisteredBundleControlFile()
        {
            return BundleManager.GetRegisteredBundleControlFile();
        }

        public override void Destroy()
        {
            // The base is torn down first; after this the collections are null, and the manager
            // must not be used again.
            base.Destroy();

            _ScenesToLoad.Clear();
            _ScenesToLoad = null;
            _MaterialsInScene.Clear();
            _MaterialsInScene = null;
            _AmbiguousMaterialsInScene.Clear();
            _AmbiguousMaterialsInScene = null;

            _Atlases.Clear();
            _Atlases = null;

            _GameObjectsInSceneByName.Clear();
            _GameObjectsInSceneByName = null;
            _GameObjectsInSceneByUID.Clear();
            _GameObjectsInSceneByUID = null;
            _AmbiguousGameObjectsInScene.Clear();
            _AmbiguousGameObjectsInScene = null;

            _LevelsLoading.Clear();
            _LevelsLoading = null;
            _StreamingFilesToRead.Clear();
            _StreamingFilesToRead = null;

            _InstanceIdsToIgnore.Clear();
            _InstanceIdsToIgnore = null;

            _BundlesToLoad.Clear();
            _BundlesToLoad = null;
        }



        /// <summary>
        /// Empties the lookup tables and counts only; queues, _LevelsLoading and
        /// _InstanceIdsToIgnore are left as they are.
        /// </summary>
        private void PurgeAssetLists()
        {
            _MaterialsInScene.Clear();
            _AmbiguousMaterialsInScene.Clear();
            _TexturesInScene.Clear();
            _AmbiguousTexturesInScene.Clear();
            _GameObjectsInSceneByName.Clear();
            _GameObjectsInSceneByUID.Clear();
            _AmbiguousGameObjectsInScene.Clear();

            _Atlases.Clear();

            _MaterialCount = 0;
            _TextureCount = 0;
            _GameObjectCount = 0;
        }

        private void RefreshAssetLists()
        {
            PurgeAssetLists();

            // FindObjectsOfTypeAll also returns inactive objects and assets not placed in any
            // scene; for GameObjects, IsObjectInScene filters by hideFlags and the ignore set,
            // while any non-null material or texture is accepted.
            Material[] mats = Resources.FindObjectsOfTypeAll(typeof (Material)) as Material[];
            for (int i = 0; i < mats.Length; i++)
            {
                ResolveObjectToLists(mats[i], _MaterialsInScene, _AmbiguousMaterialsInScene);
            }

            Texture[] texs = Resources.FindObjectsOfTypeAll(typeof (Texture)) as Texture[];
            for (int i = 0; i < texs.Length; i++)
            {
                ResolveObjectToLists(texs[i], _TexturesInScene, _AmbiguousTexturesInScene);
            }

            GameObject[] gos = Resources.FindObjectsOfTypeAll(typeof (GameObject)) as GameObject[];
            for (int i = 0; i < gos.Length; i++)
            {
                // No recursion is needed here, because the scan already returns child GameObjects
                // as separate entries.
                ResolveObjectToLists(gos[i], _GameObjectsInSceneByName, _AmbiguousGameObjectsInScene);
            }

            // An atlas is found by the name of the object that holds it.
            LgAtlasHolder[] atlasHolders = Resources.FindObjectsOfTypeAll(typeof (LgAtlasHolder)) as LgAtlasHolder[];
            for (int i = 0; i < atlasHolders.Length; i++)
            {
                // The indexer overwrites, so when two holders share a name the one scanned last
                // wins, unlike the first-wins rule of ResolveObjectToLists.
                _Atlases[atlasHolders[i].name] = atlasHolders[i].gameObject;
            }

            bNeedsRefresh = false;
            LgBaseClass.Log("LgAssetManager Refreshed(): Materials: " + _MaterialCount + ", Textures: " + _TextureCount +
                            ", GameObjects: " + _GameObjectCount + ", Atlases: " + _Atlases.Count);

            // Sent only after every table and count has been rebuilt, so listeners see a complete
            // state.
            BroadcastMessage(LgFsmMessages.AssetManagerMessages.AssetsRefreshed.Create(), false);
        }

        ///////////////////////
        private bool ResolveObjectToLists<T>(T obj, Dictionary<string, T> AssetsList, HashSet<string> AmbigiousAssetsList,
                                             bool bBitchAboutUniqueIds = true, bool bRecursive = false)
            where T : UnityEngine.Object
        {
            bool bReturn = false;
            if (IsObjectInScene(obj))
            {
                bReturn = true;
                if (obj is GameObject)
                {
                    GameObject go = obj as GameObject;
                    RegisterUidForGameObject(go, bBitchAboutUniqueIds);
                    if (bRecursive)
                    {
                        for (int i = 0; i < go.transform.childCount; i++)
                        {
                            UnityEngine.Object cobj = go.transform.GetChild(i).gameObject;
                            ResolveObjectToLists((T)(object)cobj, AssetsList, AmbigiousAssetsList, bBitchAboutUniqueIds, bRecursive);
                        }
                    }
                }
                if (AssetsList.ContainsKey(obj.name))
                {
                    AmbigiousAssetsList.Add(obj.name);
                }
                else
                {
                    AssetsList.Add(obj.name, obj);
                }

                // For example, two materials named "Skin" give _MaterialCount 2, one dictionary
                // entry, and "Skin" in the ambiguous set.
                if (obj is Material)
                {
                    _MaterialCount++;
                }
                else if (obj is Texture)
                {
                    _TextureCount++;
                }
                else if (obj is GameObject)
                {
                    _GameObjectCount++;
                }
            }
            return bReturn;
        }

        private bool IsObjectInScene(UnityEngine.Object obj)
        {
            bool bReturn = false;

            if (obj != null)
            {
                bReturn = true;

                GameObject go = obj as GameObject;
                if (go != null)
                {
                    // hideFlags is compared for exact equality, so only objects with exactly one
                    // of these two values are excluded; other flag combinations pass.
                    if (go.hideFlags == HideFlags.NotEditable || go.hideFlags == HideFlags.HideAndDontSave)
                    {
                        bReturn = false;
                    }
                    else
                    {
                        if (_InstanceIdsToIgnore.Contains(go.GetInstanceID()))
                        {
                            bReturn = false;
                        }
                    }
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Formats not listed give 0, which makes their computed size 0, so
        /// SanityCheckTexturesinScene never reports them.
        /// </summary>
        private int GetBitsPerPixel(TextureFormat format)
        {
            int returnValue = 0;
            TextureFormat tf = format;
            switch (tf)
            {
                case TextureFormat.Alpha8:
                    returnValue = 8;
                    break;
                case TextureFormat.ARGB4444:
                    returnValue = 16;
                    break;
                case TextureFormat.RGB24:
                    returnValue = 24;
                    break;
                case TextureFormat.RGBA32:
                    returnValue = 32;
                    break;
                case TextureFormat.ARGB32:
                    returnValue = 32;
                    break;
                case TextureFormat.RGB565:
                    returnValue = 16;
                    break;
                case TextureFormat.DXT1:
                    returnValue = 4;
                    break;
                case TextureFormat.DXT5:
                    returnValue = 8;
                    break;
                case TextureFormat.PVRTC_RGB2:
                    returnValue = 2;
                    break;
                case TextureFormat.PVRTC_RGBA2:
                    returnValue = 2;
                    break;
                case TextureFormat.PVRTC_RGB4:
                    returnValue = 4;
                    break;
                case TextureFormat.PVRTC_RGBA4:
                    returnValue = 4;
                    break;
                case TextureFormat.ETC_RGB4:
                    returnValue = 4;
                    break;
                case TextureFormat.ATC_RGB4:
                    returnValue = 4;
                    break;
                case TextureFormat.ATC_RGBA8:
                    returnValue = 8;
                    break;
                case TextureFormat.BGRA32:
                    returnValue = 32;
                    break;
                default:
                    returnValue = 0;
                    break;
            }
            return returnValue;
        }

        private int CalculateTextureSizeBytes(Texture tTexture)
        {
            int returnValue = 0;

            int tWidth = tTexture.width;
            int tHeight = tTexture.height;
            if (tTexture is Texture2D)
            {
                Texture2D tTex2D = tTexture as Texture2D;

                int bitsPerPixel = GetBitsPerPixel(tTex2D.format);
                int mipMapCount = tTex2D.mipmapCount;
                int mipLevel = 1;
                int tSize = 0;
                // Each level adds width*height*bits/8, then both sides are halved with integer
                // division. A 256x256 DXT1 texture adds 32,768 bytes for its first level. Once a
                // side reaches 0, later levels add nothing; a 4x1 RGBA32 texture with 3 levels
                // totals 16 bytes.
                while (mipLevel <= mipMapCount)
                {
                    tSize += tWidth * tHeight * bitsPerPixel / 8;
                    tWidth /= 2;
                    tHeight /= 2;
                    mipLevel++;
                }
                returnValue = tSize;
            }
            else if (tTexture is Cubemap)
            {
                Cubemap tCubemap = tTexture as Cubemap;
                int bitsPerPixel = GetBitsPerPixel(tCubemap.format);
                // A cubemap is counted as six faces at its top level only; textures that are
                // neither Texture2D nor Cubemap return 0.
                returnValue = tWidth * tHeight * 6 * bitsPerPixel / 8;
            }

            return returnValue;
        }

        /// <summary>
        /// JSON root for LogLoadedTextures; its "Textures" array holds one TextureInfoNode per
        /// texture.
        /// </summary>
        public class TextureInfoOutputNode : LgJsonDictionary
        {
            public TextureInfoOutputNode()
            {
            }

            public LgJsonArray<TextureInfoNode> Textures
            {
                get { return GetNode<LgJsonArray<TextureInfoNode>>("Textures"); }
            }
        };

        /// <summary>
        /// One texture entry; when a key is absent, reads return "" for Name, null for Path and -1
        /// for SizeBytes.
        /// </summary>
        public class TextureInfoNode : LgJsonDictionary
        {
            public TextureInfoNode()
            {
            }

            public string Name
            {
                get { return GetValue<string>("Name", string.Empty); }
                set { SetValue("Name", value); }
            }

            public string Path
            {
                get { return GetValue<string>("Path", null); }
                set { SetValue("Path", value); }
            }

            public int SizeBytes
            {
                get { return GetValue<int>("SizeBytes", -1); }
                set { SetValue("SizeBytes", value); }
            }
        }

        /// <summary>
        /// One queued scene request; bAdditive picks LoadAdditiveSceneState or LoadSceneState.
        /// </summary>
        private class SceneLoadInfo
        {
            public string sceneName;
            public bool bAdditive;

            public SceneLoadInfo(string scene, bool bAdditive)
            {
                sceneName = scene;
                this.bAdditive = bAdditive;
            }
        }

        /// <summary>
        /// Common base for every state, so pruning after a delete notification works whichever
        /// state is current.
        /// </summary>
        private class BaseState : LgFsmState<LgAssetManagerImplementation>
        {
            public BaseState()
                : base()
            {
            }

            // The notification here is 'true' when destroyed object OR resetting a scene, but we just need to rebuild
            // our lookup tables, so we can remove any destroyed GameObject instances, but this keeps that happening
            // after resetting a scene.
            public void CheckDeleteNotification()
            {
                // The handler is registered only on request and removes itself after one pruning
                // pass.
                AddMessageHandler<LgFsmMessages.ApplicationMessages.BeforeFrameUpdate>(BeforeFrameUpdateHandler, true);
            }

            private void BeforeFrameUpdateHandler(LgFsmMessages.ApplicationMessages.BeforeFrameUpdate m)
            {
                if (parentFsm._DeleteNotification)
                {
                    List<string> removeNames = new List<string>();
                    // Keys are collected first and removed afterwards, because removing from a
                    // Dictionary while enumerating it throws. Destroyed Unity objects compare
                    // equal to null, which is how dead entries are found.
                    foreach (KeyValuePair<string, GameObject> entry in parentFsm._GameObjectsInSceneByName)
                    {
                        if (entry.Value == null)
                            removeNames.Add(entry.Key);
                    }
                    foreach (string removeName in removeNames)
                    {
                        parentFsm._GameObjectsInSceneByName.Remove(removeName);
                    }

                    List<int> removeIds = new List<int>();
                    foreach (KeyValuePair<int, GameObject> entry in parentFsm._GameObjectsInSceneByUID)
                    {
                        if (entry.Value == null)
                            removeIds.Add(entry.Key);
                    }
                    foreach (int removeId in removeIds)
                    {
                        parentFsm._GameObjectsInSceneByUID.Remove(removeId);
                    }

                    parentFsm._DeleteNotification = false;

                    RemoveMessageHandler<LgFsmMessages.ApplicationMessages.BeforeFrameUpdate>();
                }
            }
        }

        /// <summary>
        /// Idle state. Each frame it starts at most one job, checked in this order: a level load
        /// begun elsewhere, queued scenes, streaming files, then bundles.
        /// </summary>
        private class WaitState : BaseState
        {
            public WaitState()
                : base()
            {
            }

            protected override void FrameUpdate()
            {
                if (Application.isLoadingLevel)
                {
                    SwapState(new WaitForExternalLoadToComplete());
                }
                else if (parentFsm._ScenesToLoad.Count > 0)
                {
                    if (parentFsm._ScenesToLoad.Peek().bAdditive)
                    {
                        SwapState(new LoadAdditiveSceneState());
                    }
                    else
                    {
                        SwapState(new LoadSceneState());
                    }
                }
                else if (parentFsm._StreamingFilesToRead.Count > 0)
                {
                    string file = parentFsm._StreamingFilesToRead[0];
                    parentFsm._StreamingFilesToRead.RemoveAt(0);
                    // The flag is static, so it is set before the state for this file is built and
                    // read later in Completed.
                    LoadStreamingAssetFileState.bFailSilent = parentFsm._StreamingFilesFailSilent[0];
                    parentFsm._StreamingFilesFailSilent.RemoveAt(0);
                    SwapState(new LoadStreamingAssetFileState(file));
                }
                else if (parentFsm._BundlesToLoad.Count > 0)
                {
                    SwapState(new LoadBundleState());
                }
            }

            protected override void ExitState()
            {
                base.ExitState();
                // Any job started from here leaves a rescan pending until RefreshAssetLists runs.
                parentFsm.bNeedsRefresh = true;
            }
        }

        private class LoadStreamingAssetFileState : BaseState
        {
            public static bool bFailSilent;

            private string fileWithPath;
            private bool bSuccess;
            private string contents;
            private string error;

            public LoadStreamingAssetFileState(string filename)
                : base()
            {
                fileWithPath = filename;
                // The read starts as soon as the state is constructed; Completed or Cancelled runs
                // when the coroutine ends.
                LgCoroutine coroutine = new LgCoroutine(loadingFile(), Completed, Cancelled);
            }

            private System.Collections.IEnumerator loadingFile()
            {
                LgBaseClass.LogWarning("opening path: " + fileWithPath);

                UnityEngine.WWW loader = new UnityEngine.WWW(fileWithPath);

                yield return loader;
                // An empty body counts as failure just like a WWW error.
                if (string.IsNullOrEmpty(loader.error) && !string.IsNullOrEmpty(loader.text))
                {
                    contents = loader.text;
                    error = null;
                    bSuccess = true;
                }
                else
                {
                    contents = null;
                    error = loader.error;
                    bSuccess = false;
                }
            }

            private void Completed(LgCoroutine rt)
            {
                if (!bFailSilent)
                {
                    LgBaseClass.DebugAssert(bSuccess, "Unable to load streaming assets file from path: " + fileWithPath);
                }
                // StreamingFileLoaded is sent on failure too, with an empty string, so listeners
                // always get exactly one message per request.
                if (string.IsNullOrEmpty(contents))
                {
                    contents = string.Empty;
                }
                BroadcastMessage(LgFsmMessages.AssetManagerMessages.StreamingFileLoaded.Create(fileWithPath, contents), false);
                SwapState(new WaitState());
            }

            private void Cancelled(LgCoroutine rt)
            {
                LgBaseClass.DebugAssert(false,
                    "We may need to implement a resume if you paused the game and this triggers...");
            }
        }

        private class LoadAdditiveSceneState : BaseState
        {
            public LoadAdditiveSceneState()
                : base()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();

                // WaitState only swaps here when the front entry is additive, which the assert
                // checks.
                SceneLoadInfo sceneInfo = parentFsm._ScenesToLoad.Dequeue();
                LgBaseClass.DebugAssert(sceneInfo.bAdditive, "Expected additive level?!");

                LgBaseClass.Log("Loading level asynch additive: " + sceneInfo.sceneName);
                Application.LoadLevelAdditiveAsync(sceneInfo.sceneName);

                SetFrameUpdateHandler(WaitForAdditiveLevelLoad);

                parentFsm._LevelsLoading.Add(sceneInfo);
            }

            protected void WaitForAdditiveLevelLoad()
            {
                if (!Application.isLoadingLevel)
                {
                    // With more scenes queued, control goes back through WaitState and the rescan
                    // waits for the last load. Queuing additive A and B loads A, then B, then
                    // rescans once and sends SceneLoaded for A and then B.
                    if (parentFsm._ScenesToLoad.Count == 0)
                        SwapState(new RefreshAssetsState());
                    else
                        SwapState(new WaitState());
                }
            }
        }

        private class LoadSceneState : BaseState
        {
            public LoadSceneState()
                : base()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();

                SceneLoadInfo sceneInfo = parentFsm._ScenesToLoad.Dequeue();
                LgBaseClass.DebugAssert(!sceneInfo.bAdditive, "Expected NON additive level?!");

                LgBaseClass.Log("Loading level asynch: " + sceneInfo.sceneName);

                // We go through a blank scene to clear out any ambiguity resulting from loading
                // scenes that have identical content and names from an asset standpoint - ie,
                // may cause a GameObject to lose it's Mesh reference, etc
                parentFsm.PurgeAssetLists();
                Application.LoadLevelAsync(BLANK_SCENE);
                SetFrameUpdateHandler(WaitForBlankSceneLoad);
                // PurgeCallback reads the last entry of _LevelsLoading to learn which scene to
                // load after the blank one.
                parentFsm._LevelsLoading.Add(sceneInfo);
            }

            private void WaitForBlankSceneLoad()
            {
                if (!Application.isLoadingLevel)
                {
                    LgCoroutine pu = new LgCoroutine(PurgeWaiter(), PurgeCallback);
                    // Clearing the handler stops this check from running again while the unload
                    // coroutine is under way, so only one coroutine is started.
                    SetFrameUpdateHandler(null);
                }
            }

            private System.Collections.IEnumerator PurgeWaiter()
            {
                // Waits for Unity's unused-asset unload to finish before the real scene loads.
                yield return Resources.UnloadUnusedAssets();
            }

            private void PurgeCallback(LgCoroutine caller)
            {
                Application.LoadLevelAsync(parentFsm._LevelsLoading[parentFsm._LevelsLoading.Count - 1].sceneName);
                SetFrameUpdateHandler(WaitForActualScene);
            }

            protected void WaitForActualScene()
            {
                if (!Application.isLoadingLevel)
                {
                    SwapState(new RefreshAssetsState());
                }
            }
        }

        private class WaitForExternalLoadToComplete : BaseState
        {
            public int doneLoadingCount = 0;

            public WaitForExternalLoadToComplete()
                : base()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();
                doneLoadingCount = 0;
            }

            /// <summary>
            /// Needs six idle frames in a row: the counter goes up on each idle frame, resets
            /// whenever loading resumes, and the swap happens once it passes 5.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (!Application.isLoadingLevel)
                {
                    doneLoadingCount++;
                    // Give it a moment to be sure....
                    if (doneLoadingCount > 5)
                    {
                        SwapState(new RefreshAssetsState());
                    }
                }
                else
                {
                    doneLoadingCount = 0;
                }
            }
        }

        private class PreloadBundlesState : BaseState
        {
            public PreloadBundlesState()
                : base()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();
                SetFrameUpdateHandler(WaitForReady);
            }

            private void WaitForReady()
            {
                // Polls each frame until BundleManager is idle, then tries the preload on the next
                // update.
                if (!parentFsm.BundleManager.IsBusyLoading())
                {
                    SetFrameUpdateHandler(StartLoading);
                }
            }

            private void StartLoading()
            {
                int result = parentFsm.BundleManager.PreloadBundles();
                // A result of 0 ends preloading after DelayFrameUpdate(0.1f). Any other value goes
                // back to waiting, and PreloadBundles is called again once the manager is idle.
                if (result == 0)
                {
                    DelayFrameUpdate(0.1f);
                    SetFrameUpdateHandler(DonePreloading);
                }
                else if (result == 1)
                {
                    SetFrameUpdateHandler(WaitForReady);
                }
                else
                {
                    SetFrameUpdateHandler(WaitForReady);
                }
            }

            private void DonePreloading()
            {
                // Rescans before PreloadComplete is sent, so listeners can already look up what
                // was preloaded.
                parentFsm.RefreshAssetLists();
                BroadcastMessage(new LgFsmMessages.ApplicationMessages.PreloadComplete(), false);
                SwapState(new WaitState());
            }
        }

        private class LoadBundleState : BaseState
        {
            private string name;
            private uint totalPendingBundlesSize = 0;

            public LoadBundleState()
                : base()
            {
            }

            protected override void EnterState()
            {
                base.EnterState();
                // Takes the front name; WaitState and LoadAssetBundle only come here while the
                // queue has an entry.
                name = parentFsm._BundlesToLoad[0];
                parentFsm._BundlesToLoad.RemoveAt(0);
                SetFrameUpdateHandler(WaitForReady);
            }

            private void WaitForReady()
            {
                if (!parentFsm.BundleManager.IsBusyLoading())
                {
                    SetFrameUpdateHandler(StartLoading);
                }
            }

            private void StartLoading()
            {
                bool result = parentFsm.BundleManager.LoadBundle(name);
                if (result)
                {
                    // DelayFrameUpdate(1f) runs before the first check of whether loading is done.
                    DelayFrameUpdate(1f);
                    SetFrameUpdateHandler(WaitForDoneLoading);
                }
                else
                {
                    // On failure to start, the name has already been dequeued, so it is dropped.
                    LgBaseClass.DebugAssert(false, "Failed to start bundle loading: " + name);
                    SwapState(new WaitState());
                }
            }

            private void WaitForDoneLoading()
            {
                if (!parentFsm.BundleManager.IsBusyLoading())
                {
                    BroadcastMessage(LgFsmMessages.AssetManagerMessages.BundleLoaded.Create(name), false);
                    if (parentFsm._BundlesToLoad.Count > 0)
                    {
                        // Further queued names go straight into a fresh LoadBundleState without
                        // passing through WaitState, so the rescan runs once, after the last
                        // bundle.
                        SwapState(new LoadBundleState());
                    }
                    else
                    {
                        SetFrameUpdateHandler(DoneLoading);
                    }
                }
                else
                {
                    // While the manager is busy, DelayFrameUpdate(0.2f) runs before the next poll,
                    // and each poll sends the current byte progress for this bundle.
                    DelayFrameUpdate(0.2f);
                    int downloadSize;
                    int currentBytes;
                    // The out arguments come back as current bytes, then total size, and are
                    // passed to DownloadProgress in that order.
                    parentFsm.BundleManager.GetCurrentBundleDownloadedProgress(out currentBytes, out downloadSize);
                    BroadcastMessage(LgFsmMessages.AssetManagerMessages.DownloadProgress.Create(name, currentBytes, downloadSize), false);
                }
            }

            private void DoneLoading()
            {

                // The rescan runs one update after the last BundleLoaded message, through the
                // DoneLoading handler.
                parentFsm.RefreshAssetLists();
                SwapState(new WaitState());
            }
        }

        private class RefreshAssetsState : BaseState
        {
            public RefreshAssetsState()
                : base()
            {
            }

            /// <summary>
            /// Works on its first frame update: rescans, sends SceneLoaded for each recorded scene
            /// in the order its load began, clears the record, then returns to idle.
            /// </summary>
            protected override void FrameUpdate()
            {
                parentFsm.RefreshAssetLists();
                for (int i = 0; i < parentFsm._LevelsLoading.Count; i++)
                {
                    BroadcastMessage(LgFsmMessages.ApplicationMessages.SceneLoaded.Create(parentFsm._LevelsLoading[i].sceneName), false);
                }
                parentFsm._LevelsLoading.Clear();

                SwapState(new WaitState());
            }
        }
    }
}
