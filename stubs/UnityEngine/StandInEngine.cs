// Stand-in for the engine's player loop (not an engine API): the frame driver that tests and the host call, and the scene bookkeeping behind Object, GameObject and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Drives the stand-in engine: runs frames (Start, FixedUpdate, Update, coroutines, Invokes,
	/// LateUpdate, OnGUI, pending Destroys, then advances Time), holds the scene's objects, the
	/// platform and the paths, queued IMGUI clicks, browser calls and input state.
	/// </summary>
	public static class StandInEngine
	{
		#region State
		/// <summary>
		/// Runs the scene one frame at a time for tests and the host. Each Frame call walks through
		/// Start, the FixedUpdate steps, Update, coroutines, Invokes, LateUpdate, OnGUI, component
		/// ticks, queued destroys and a pending level load, and only then moves Time forward, so
		/// Time.time reads the frame's start in every callback. Object, GameObject and
		/// MonoBehaviour report creation, activation, enabling and destroys here, and the lists
		/// below decide who gets called. Script methods are found by reflection and cached per
		/// type, and an exception in one is logged while the frame goes on. Reset clears all of
		/// this between tests.
		/// </summary>
		private static readonly object s_Lock = new object();
		/// <summary>
		/// Objects are held weakly, so registering one does not keep it alive; dead and destroyed
		/// entries are pruned only once every 4096 registrations.
		/// </summary>
		private static readonly List<WeakReference<Object>> s_AllObjects = new List<WeakReference<Object>>();
		private static int s_iRegistrationsSinceCompact;

		private static readonly List<GameObject> s_SceneObjects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly List<Component> s_Tickers = new List<Component>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		private static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();

		private static readonly Dictionary<Type, LifecycleMethods> s_Lifecycle = new Dictionary<Type, LifecycleMethods>();
		private static readonly Dictionary<string, MethodInfo> s_MethodCache = new Dictionary<string, MethodInfo>();

		private static bool s_bInFrame;
		private static float s_FixedAccumulator;

		private static readonly List<string> s_QueuedClicks = new List<string>();
		private static List<string> s_ButtonsDrawnThisFrame = new List<string>();
		private static List<string> s_ButtonsDrawnLastFrame = new List<string>();

		private static PendingLevel s_PendingLevel;
		private static bool s_bLoadingLevel;
		private static int s_iLevelLoadedFrame = -1;
		internal static string _LoadedLevelName = "";
		internal static int _LoadedLevel;

		internal static int _PendingWww;

		private static string s_DataPath = "";
		private static string s_StreamingAssetsPath = "";
		private static string s_PersistentDataPath = "";
		private static string s_ResourcesPath = "";
		#endregion

		#region Settings the start and tests use
		/// <summary>What Application.platform returns (Android unless set).</summary>
		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;

		/// <summary>Application.isEditor: true only for the editor platforms.</summary>
		public static bool IsEditor
		{
			get { return Platform == RuntimePlatform.WindowsEditor || Platform == RuntimePlatform.OSXEditor || Platform == RuntimePlatform.LinuxEditor; }
		}

		/// <summary>Whether Debug.Log* also write to the console (they always reach the log callbacks).</summary>
		public static bool LogToConsole { get; set; } = true;

		/// <summary>What Application.HasProLicense() answers; false unless a test says otherwise.</summary>
		public static bool HasProLicense { get; set; }

		/// <summary>What Application.absoluteURL returns (the page the web build was loaded from).</summary>
		public static string AbsoluteURL { get; set; } = "";

		/// <summary>What Application.systemLanguage returns.</summary>
		public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;

		/// <summary>What SystemInfo.deviceUniqueIdentifier returns.</summary>
		public static string DeviceUniqueIdentifier { get; set; } = "0123456789abcdef0123456789abcdef01234567";

		/// <summary>Each Application.ExternalCall / ExternalEval, as the text the page would run.</summary>
		public static List<string> ExternalCalls { get; } = new List<string>();

		/// <summary>Called for each Application.ExternalCall(name, args); ExternalEval(script) comes as ("eval", [script]).</summary>
		public static Action<string, object[]> ExternalCallHandler { get; set; }

		/// <summary>Each Application.OpenURL, in order.</summary>
		public static List<string> OpenedUrls { get; } = new List<string>();

		/// <summary>Called with the level name when a LoadLevel* completes (no scene content appears by itself).</summary>
		public static Action<string> LevelLoaded { get; set; }

		/// <summary>Labels of the IMGUI buttons drawn in the last OnGUI pass.</summary>
		public static IReadOnlyList<string> ButtonsDrawnLastFrame
		{
			get
			{
				lock (s_Lock)
				{
					return s_ButtonsDrawnLastFrame.ToArray();
				}
			}
		}

		/// <summary>Sets what Application.dataPath, streamingAssetsPath and persistentDataPath return, and the folder Resources.Load reads text assets from.</summary>
		public static void SetPaths(string dataPath, string streamingAssetsPath, string persistentDataPath, string resourcesPath)
		{
			s_DataPath = dataPath ?? "";
			s_StreamingAssetsPath = streamingAssetsPath ?? "";
			s_PersistentDataPath = persistentDataPath ?? "";
			s_ResourcesPath = resourcesPath ?? "";
		}

		internal static string _DataPath { get { return s_DataPath; } }
		internal static string _StreamingAssetsPath { get { return s_StreamingAssetsPath; } }
		internal static string _PersistentDataPath { get { return s_PersistentDataPath; } }
		internal static string _ResourcesPath { get { return s_ResourcesPath; } }
		#endregion

		#region Clicks, browser and input
		/// <summary>The next GUI.Button / GUILayout.Button (or Toggle) whose text is label reports a click once.</summary>
		public static void QueueClick(string label)
		{
			lock (s_Lock)
			{
				s_QueuedClicks.Add(label);
			}
		}

		/// <summary>What the browser page does: GameObject.Find(objectName).SendMessage(method, arg).</summary>
		public static void SendMessageFromPage(string objectName, string method, string arg)
		{
			GameObject go = GameObject.Find(objectName);
			if ((object)go == null)
			{
				Debug.LogWarning("SendMessage: object " + objectName + " not found!");
				return;
			}
			go.SendMessage(method, arg);
		}

		/// <summary>Holds a key down from the next frame on (GetKeyDown true in that frame only).</summary>
		public static void PressKey(KeyCode key)
		{
			Input._Press(key);
		}

		/// <summary>Lets a held key go from the next frame on (GetKeyUp true in that frame only).</summary>
		public static void ReleaseKey(KeyCode key)
		{
			Input._Release(key);
		}

		public static void SetMousePosition(Vector3 position)
		{
			Input._MousePosition = position;
		}

		public static void SetMouseButton(int button, bool bDown)
		{
			Input._SetMouseButton(button, bDown);
		}

		public static void SetAxis(string axisName, float value)
		{
			Input._SetAxis(axisName, value);
		}

		public static void SetTouches(params Touch[] touches)
		{
			Input._Touches = touches ?? new Touch[0];
		}

		/// <summary>Gives a (placeholder) AudioClip or AnimationClip a length in seconds, so playing it lasts that long.</summary>
		public static void SetClipLength(Object clip, float seconds)
		{
			AudioClip audio = clip as AudioClip;
			if ((object)audio != null)
			{
				audio._Length = Math.Max(0f, seconds);
			}
			AnimationClip animation = clip as AnimationClip;
			if ((object)animation != null)
			{
				animation._Length = Math.Max(0f, seconds);
			}
		}

		/// <summary>Sends OnApplicationPause(bPaused) to every live behaviour, as a device does when the app goes to the background and back.</summary>
		public static void ApplicationPause(bool bPaused)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (IsAlive(b))
				{
					Call(b, GetLifecycle(b).OnApplicationPause, new object[] { bPaused });
				}
			}
		}

		/// <summary>Sends OnApplicationQuit to every live behaviour.</summary>
		public static void ApplicationQuit()
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (IsAlive(b))
				{
					Call(b, GetLifecycle(b).OnApplicationQuit, null);
				}
			}
		}
		#endregion

		#region Frame loop
		/// <summary>One frame: Start for new behaviours, FixedUpdate steps, Update, coroutines and Invokes, LateUpdate, OnGUI, pending Destroys and level loads, then Time advances.</summary>
		public static void Frame(float deltaTime = 1f / 30f)
		{
			// Frame is not re-entrant: a script that calls it from a callback gets an exception
			// instead of a nested frame.
			if (s_bInFrame)
			{
				throw new InvalidOperationException("StandInEngine.Frame called from inside a frame.");
			}
			s_bInFrame = true;
			try
			{
				if (deltaTime < 0f)
				{
					deltaTime = 0f;
				}
				float scaled = deltaTime * Time._TimeScale;
				Time._UnscaledDeltaTime = deltaTime;
				Time._DeltaTime = scaled;
				Input._BeginFrame();
				// isLoadingLevel clears at the start of the first frame after the one whose end
				// finished the load. A load done in frame 5 keeps it true through frame 5, and it
				// is false from frame 6.
				if (s_bLoadingLevel && s_PendingLevel == null && s_iLevelLoadedFrame < Time._FrameCount)
				{
					s_bLoadingLevel = false;
				}

				RunStarts();
				RunFixedUpdates(scaled);
				RunPhase(Phase.Update);
				StepCoroutines(false);
				RunInvokes();
				RunPhase(Phase.LateUpdate);
				RunGUI();
				TickComponents(scaled);
				ProcessDestroys();
				ProcessLevelLoad();

				Time._Time += scaled;
				Time._UnscaledTime += deltaTime;
				Time._RealtimeSinceStartup += deltaTime;
				Time._FrameCount++;
			}
			finally
			{
				s_bInFrame = false;
			}
		}

		public static void RunFrames(int count, float deltaTime = 1f / 30f)
		{
			for (int i = 0; i < count; i++)
			{
				Frame(deltaTime);
			}
		}

		/// <summary>Runs frames until condition holds (checked before each frame) or maxFrames have run; sleeps a few ms per frame while a WWW is in flight.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames, float deltaTime = 1f / 30f)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
				{
					return true;
				}
				if (System.Threading.Volatile.Read(ref _PendingWww) > 0)
				{
					System.Threading.Thread.Sleep(5);
				}
				Frame(deltaTime);
			}
			return condition();
		}

		/// <summary>Destroys every object (without callbacks) and clears Time, input, queued clicks, PlayerPrefs, browser calls, hooks and level state, so tests are independent. Paths stay as set.</summary>
		public static void Reset()
		{
			List<Object> all = new List<Object>();
			lock (s_Lock)
			{
				foreach (WeakReference<Object> w in s_AllObjects)
				{
					Object o;
					if (w.TryGetTarget(out o))
					{
						all.Add(o);
					}
				}
				s_AllObjects.Clear();
				s_QueuedClicks.Clear();
				s_ButtonsDrawnThisFrame = new List<string>();
				s_ButtonsDrawnLastFrame = new List<string>();
			}
			foreach (GameObject go in s_SceneObjects)
			{
				all.Add(go);
			}
			foreach (Object o in all)
			{
				o._bDestroyed = true;
			}
			foreach (Object o in all)
			{
				try
				{
					o._OnDestroyed();
				}
				catch (Exception)
				{
				}
			}
			s_SceneObjects.Clear();
			s_Behaviours.Clear();
			s_Tickers.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_PendingDestroys.Clear();
			s_FixedAccumulator = 0f;
			s_PendingLevel = null;
			s_bLoadingLevel = false;
			s_iLevelLoadedFrame = -1;
			_LoadedLevelName = "";
			_LoadedLevel = 0;

			Time._Reset();
			Input._Reset();
			PlayerPrefs.DeleteAll();
			Screen._Reset();
			GUI._Reset();
			Application._ResetLogHandlers();
			ExternalCalls.Clear();
			ExternalCallHandler = null;
			OpenedUrls.Clear();
			LevelLoaded = null;
			Platform = RuntimePlatform.Android;
			HasProLicense = false;
			AbsoluteURL = "";
			SystemLanguage = SystemLanguage.English;
		}

		private enum Phase
		{
			FixedUpdate,
			Update,
			LateUpdate,
			OnGUI
		}

		private static bool IsAlive(MonoBehaviour b)
		{
			return !b._bDestroyed && (object)b._GameObject != null && !b._GameObject._bDestroyed && b._GameObject._bInScene;
		}

		private static bool IsRunning(MonoBehaviour b)
		{
			return IsAlive(b) && b._bEnabled && b._GameObject.activeInHierarchy;
		}

		/// <summary>
		/// A behaviour gets Start once it has had Awake and is enabled on an active scene object.
		/// Passes stop at 16, so Starts that keep adding behaviours cannot loop forever.
		/// </summary>
		private static void RunStarts()
		{
			// Behaviours added by a Start also get theirs in this pass.
			for (int pass = 0; pass < 16; pass++)
			{
				bool bAny = false;
				foreach (MonoBehaviour b in s_Behaviours.ToArray())
				{
					if (!b._bStarted && b._bAwoken && IsRunning(b))
					{
						b._bStarted = true;
						bAny = true;
						LifecycleMethods lm = GetLifecycle(b);
						object result = Call(b, lm.Start, null);
						IEnumerator routine = result as IEnumerator;
						if (routine != null)
						{
							_StartCoroutine(b, routine, "Start");
						}
					}
				}
				if (!bAny)
				{
					break;
				}
			}
		}

		private static void RunFixedUpdates(float scaled)
		{
			s_FixedAccumulator += scaled;
			int steps = 0;
			// At most 8 fixed steps run per frame, with deltaTime reading fixedDeltaTime during
			// them. Time still left over beyond one more step is dropped: with fixedDeltaTime 0.02
			// and a 0.5 s frame, 8 steps use 0.16, and the remaining 0.34 exceeds 0.02, so it
			// resets to 0.
			while (s_FixedAccumulator >= Time._FixedDeltaTime && steps < 8)
			{
				s_FixedAccumulator -= Time._FixedDeltaTime;
				steps++;
				Time._DeltaTime = Time._FixedDeltaTime;
				RunPhase(Phase.FixedUpdate);
				StepCoroutines(true);
			}
			if (s_FixedAccumulator > Time._FixedDeltaTime)
			{
				s_FixedAccumulator = 0f;
			}
			Time._DeltaTime = scaled;
		}

		private static void RunPhase(Phase phase)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (!b._bStarted || !IsRunning(b))
				{
					continue;
				}
				LifecycleMethods lm = GetLifecycle(b);
				MethodInfo m = null;
				switch (phase)
				{
					case Phase.FixedUpdate: m = lm.FixedUpdate; break;
					case Phase.Update: m = lm.Update; break;
					case Phase.LateUpdate: m = lm.LateUpdate; break;
					case Phase.OnGUI: m = lm.OnGUI; break;
				}
				if (m != null)
				{
					Call(b, m, null);
				}
			}
		}

		private static void RunGUI()
		{
			lock (s_Lock)
			{
				s_ButtonsDrawnThisFrame = new List<string>();
			}
			GUI._BeginPass();
			RunPhase(Phase.OnGUI);
			lock (s_Lock)
			{
				s_ButtonsDrawnLastFrame = s_ButtonsDrawnThisFrame;
			}
		}

		private static void TickComponents(float scaled)
		{
			foreach (Component c in s_Tickers.ToArray())
			{
				if (c._bDestroyed)
				{
					s_Tickers.Remove(c);
					continue;
				}
				try
				{
					c._Tick(scaled);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		#endregion

		#region Lifecycle
		private sealed class LifecycleMethods
		{
			public MethodInfo Awake;
			public MethodInfo Start;
			public MethodInfo OnEnable;
			public MethodInfo OnDisable;
			public MethodInfo OnDestroy;
			public MethodInfo FixedUpdate;
			public MethodInfo Update;
			public MethodInfo LateUpdate;
			public MethodInfo OnGUI;
			public MethodInfo OnApplicationPause;
			public MethodInfo OnApplicationQuit;
		}

		private static LifecycleMethods GetLifecycle(MonoBehaviour b)
		{
			Type t = b.GetType();
			LifecycleMethods lm;
			if (!s_Lifecycle.TryGetValue(t, out lm))
			{
				lm = new LifecycleMethods();
				lm.Awake = FindLifecycleMethod(t, "Awake", Type.EmptyTypes);
				lm.Start = FindLifecycleMethod(t, "Start", Type.EmptyTypes);
				lm.OnEnable = FindLifecycleMethod(t, "OnEnable", Type.EmptyTypes);
				lm.OnDisable = FindLifecycleMethod(t, "OnDisable", Type.EmptyTypes);
				lm.OnDestroy = FindLifecycleMethod(t, "OnDestroy", Type.EmptyTypes);
				lm.FixedUpdate = FindLifecycleMethod(t, "FixedUpdate", Type.EmptyTypes);
				lm.Update = FindLifecycleMethod(t, "Update", Type.EmptyTypes);
				lm.LateUpdate = FindLifecycleMethod(t, "LateUpdate", Type.EmptyTypes);
				lm.OnGUI = FindLifecycleMethod(t, "OnGUI", Type.EmptyTypes);
				lm.OnApplicationPause = FindLifecycleMethod(t, "OnApplicationPause", new Type[] { typeof(bool) });
				lm.OnApplicationQuit = FindLifecycleMethod(t, "OnApplicationQuit", Type.EmptyTypes);
				s_Lifecycle[t] = lm;
			}
			return lm;
		}

		/// <summary>The most derived declaration of the method, public or private, below MonoBehaviour.</summary>
		private static MethodInfo FindLifecycleMethod(Type t, string name, Type[] parameters)
		{
			for (Type c = t; c != null && c != typeof(MonoBehaviour); c = c.BaseType)
			{
				MethodInfo m = c.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
				if (m != null && !m.IsAbstract)
				{
					return m;
				}
			}
			return null;
		}

		/// <summary>Calls a script method; an exception is logged, as the engine does, and the frame goes on.</summary>
		private static object Call(MonoBehaviour b, MethodInfo m, object[] args)
		{
			if (m == null)
			{
				return null;
			}
			try
			{
				return m.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		private static void DoAwake(MonoBehaviour b)
		{
			if (b._bAwoken)
			{
				return;
			}
			b._bAwoken = true;
			Call(b, GetLifecycle(b).Awake, null);
		}

		internal static Component _CreateComponent(Type componentType)
		{
			return (Component)Activator.CreateInstance(componentType, true);
		}

		internal static void _ComponentAdded(Component comp)
		{
			RegisterComponent(comp);
			MonoBehaviour b = comp as MonoBehaviour;
			GameObject go = comp._GameObject;
			if ((object)b != null && go._bInScene && go.activeInHierarchy)
			{
				DoAwake(b);
				if (b._bEnabled && !b._bDestroyed && go.activeInHierarchy)
				{
					Call(b, GetLifecycle(b).OnEnable, null);
				}
			}
		}

		internal static void _RegisterClonedComponent(Component comp)
		{
			RegisterComponent(comp);
		}

		private static void RegisterComponent(Component comp)
		{
			if (comp._bWantsTick && !s_Tickers.Contains(comp))
			{
				s_Tickers.Add(comp);
			}
			MonoBehaviour b = comp as MonoBehaviour;
			if ((object)b != null && comp._GameObject._bInScene && !s_Behaviours.Contains(b))
			{
				s_Behaviours.Add(b);
			}
		}

		internal static void _AddSceneObject(GameObject go)
		{
			s_SceneObjects.Add(go);
		}

		internal static bool _IsLive(GameObject go)
		{
			return !go._bDestroyed;
		}

		/// <summary>Puts a hierarchy into the scene (or takes it out); entering an active place wakes its behaviours.</summary>
		internal static void _SetInScene(GameObject go, bool bInScene)
		{
			if (go._bInScene == bInScene)
			{
				return;
			}
			if (!bInScene && go.activeInHierarchy)
			{
				ActivateTree(go, false);
			}
			SetInSceneFlags(go, bInScene);
			if (bInScene && go.activeInHierarchy)
			{
				ActivateTree(go, true);
			}
		}

		private static void SetInSceneFlags(GameObject go, bool bInScene)
		{
			go._bInScene = bInScene;
			if (bInScene)
			{
				if (!s_SceneObjects.Contains(go))
				{
					s_SceneObjects.Add(go);
				}
				foreach (Component c in go._Components)
				{
					RegisterComponent(c);
				}
			}
			else
			{
				s_SceneObjects.Remove(go);
				foreach (Component c in go._Components)
				{
					MonoBehaviour b = c as MonoBehaviour;
					if ((object)b != null)
					{
						s_Behaviours.Remove(b);
					}
				}
			}
			foreach (Transform child in go._Transform._Children)
			{
				SetInSceneFlags(child._GameObject, bInScene);
			}
		}

		/// <summary>The object's place in the hierarchy became active (or inactive): Awake/OnEnable or OnDisable for the behaviours below it that follow.</summary>
		internal static void _HierarchyActiveChanged(GameObject go, bool bActive)
		{
			if (!go._bInScene || go._bDestroyed)
			{
				return;
			}
			ActivateTree(go, bActive);
		}

		private static void ActivateTree(GameObject go, bool bActive)
		{
			foreach (Component c in go._Components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if ((object)b == null || b._bDestroyed)
				{
					continue;
				}
				// Stops as soon as a callback has flipped the object's active state, so later
				// behaviours get no call that no longer fits.
				if (go.activeInHierarchy != bActive)
				{
					return;
				}
				if (bActive)
				{
					DoAwake(b);
					if (b._bEnabled && !b._bDestroyed && go.activeInHierarchy)
					{
						Call(b, GetLifecycle(b).OnEnable, null);
					}
				}
				else
				{
					if (b._bAwoken && b._bEnabled)
					{
						Call(b, GetLifecycle(b).OnDisable, null);
					}
					_StopCoroutines(b, co => true);
				}
			}
			foreach (Transform child in go._Transform._Children.ToArray())
			{
				if (child._GameObject._bActiveSelf && !child._GameObject._bDestroyed)
				{
					ActivateTree(child._GameObject, bActive);
				}
			}
		}

		internal static void _BehaviourEnabledChanged(Behaviour behaviour, bool bEnabled)
		{
			MonoBehaviour b = behaviour as MonoBehaviour;
			if ((object)b == null || !IsAlive(b) || !b._bAwoken || !b._GameObject.activeInHierarchy)
			{
				return;
			}
			LifecycleMethods lm = GetLifecycle(b);
			Call(b, bEnabled ? lm.OnEnable : lm.OnDisable, null);
		}
		#endregion

		#region Objects and destroy
		internal static void _RegisterObject(Object obj)
		{
			lock (s_Lock)
			{
				s_AllObjects.Add(new WeakReference<Object>(obj));
				if (++s_iRegistrationsSinceCompact > 4096)
				{
					s_iRegistrationsSinceCompact = 0;
					s_AllObjects.RemoveAll(w =>
					{
						Object o;
						return !w.TryGetTarget(out o) || o._bDestroyed;
					});
				}
			}
		}

		/// <summary>Every live object assignable to type, in or out of the scene.</summary>
		internal static List<Object> _AllLiveObjects(Type type)
		{
			List<Object> result = new List<Object>();
			lock (s_Lock)
			{
				foreach (WeakReference<Object> w in s_AllObjects)
				{
					Object o;
					if (w.TryGetTarget(out o) && !o._bDestroyed && type.IsInstanceOfType(o))
					{
						result.Add(o);
					}
				}
			}
			return result;
		}

		/// <summary>Live scene objects of the type: GameObjects and components on active (or, when asked, any) scene GameObjects; other kinds from every live object.</summary>
		internal static List<Object> _FindSceneObjects(Type type, bool bIncludeInactive)
		{
			List<Object> result = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type))
			{
				foreach (GameObject go in s_SceneObjects)
				{
					if (!go._bDestroyed && (bIncludeInactive || go.activeInHierarchy))
					{
						result.Add(go);
					}
				}
			}
			else if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
			{
				foreach (GameObject go in s_SceneObjects)
				{
					if (go._bDestroyed || (!bIncludeInactive && !go.activeInHierarchy))
					{
						continue;
					}
					foreach (Component c in go._Components)
					{
						if (type.IsInstanceOfType(c))
						{
							result.Add(c);
						}
					}
				}
			}
			else
			{
				result = _AllLiveObjects(type);
			}
			return result;
		}

		private struct PendingDestroy
		{
			public Object Target;
			public float Due;
		}

		internal static void _QueueDestroy(Object obj, float delay)
		{
			s_PendingDestroys.Add(new PendingDestroy { Target = obj, Due = Time._Time + Math.Max(0f, delay) });
		}

		private static void ProcessDestroys()
		{
			for (int pass = 0; pass < 16 && s_PendingDestroys.Count > 0; pass++)
			{
				List<Object> due = new List<Object>();
				for (int i = s_PendingDestroys.Count - 1; i >= 0; i--)
				{
					// Targets destroyed meanwhile are taken out here too, and due targets keep
					// their queue order. Later passes pick up zero-delay destroys queued by
					// OnDestroy callbacks, because Time has not advanced yet.
					if (s_PendingDestroys[i].Due <= Time._Time || s_PendingDestroys[i].Target._bDestroyed)
					{
						due.Insert(0, s_PendingDestroys[i].Target);
						s_PendingDestroys.RemoveAt(i);
					}
				}
				if (due.Count == 0)
				{
					break;
				}
				foreach (Object o in due)
				{
					_DestroyNow(o);
				}
			}
		}

		/// <summary>Destroys now: OnDisable/OnDestroy on the behaviours that were awake, then the object (and for a GameObject its whole hierarchy) is gone.</summary>
		internal static void _DestroyNow(Object obj)
		{
			if (obj._bDestroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if ((object)go != null)
			{
				DestroyCallbacks(go);
				// An OnDisable or OnDestroy may already have destroyed this object, and then
				// nothing more is done.
				if (go._bDestroyed)
				{
					return;
				}
				Transform parent = go._Transform._Parent;
				if ((object)parent != null)
				{
					parent._Children.Remove(go._Transform);
				}
				MarkDestroyed(go);
			}
			else if ((object)comp != null)
			{
				// Destroying a Transform on its own is silently ignored here.
				if (comp is Transform)
				{
					return;
				}
				MonoBehaviour b = comp as MonoBehaviour;
				if ((object)b != null && IsAlive(b) && b._bAwoken)
				{
					LifecycleMethods lm = GetLifecycle(b);
					if (b._bEnabled && b._GameObject.activeInHierarchy)
					{
						Call(b, lm.OnDisable, null);
					}
					Call(b, lm.OnDestroy, null);
				}
				if ((object)comp._GameObject != null)
				{
					comp._GameObject._Components.Remove(comp);
				}
				MarkComponentDestroyed(comp);
			}
			else
			{
				obj._bDestroyed = true;
				obj._OnDestroyed();
			}
		}

		private static void DestroyCallbacks(GameObject go)
		{
			bool bActive = go.activeInHierarchy;
			foreach (Component c in go._Components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if ((object)b != null && IsAlive(b) && b._bAwoken)
				{
					LifecycleMethods lm = GetLifecycle(b);
					if (bActive && b._bEnabled)
					{
						Call(b, lm.OnDisable, null);
					}
					Call(b, lm.OnDestroy, null);
				}
			}
			foreach (Transform child in go._Transform._Children.ToArray())
			{
				DestroyCallbacks(child._GameObject);
			}
		}

		private static void MarkDestroyed(GameObject go)
		{
			foreach (Transform child in go._Transform._Children.ToArray())
			{
				MarkDestroyed(child._GameObject);
			}
			foreach (Component c in go._Components.ToArray())
			{
				MarkComponentDestroyed(c);
			}
			go._bDestroyed = true;
			s_SceneObjects.Remove(go);
			go._OnDestroyed();
		}

		private static void MarkComponentDestroyed(Component c)
		{
			c._bDestroyed = true;
			MonoBehaviour b = c as MonoBehaviour;
			if ((object)b != null)
			{
				s_Behaviours.Remove(b);
				_StopCoroutines(b, co => true);
				s_Invokes.RemoveAll(e => (object)e.Owner == (object)b);
			}
			if (c._bWantsTick)
			{
				s_Tickers.Remove(c);
			}
			c._OnDestroyed();
		}
		#endregion

		#region Find and messages
		/// <summary>GameObject.Find: an active scene object by name, or by a '/' path (a leading '/' means from a root).</summary>
		internal static GameObject _FindGameObject(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			bool bFromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			string last = parts[parts.Length - 1];
			foreach (GameObject go in s_SceneObjects.ToArray())
			{
				if (go._bDestroyed || go.name != last || !go.activeInHierarchy)
				{
					continue;
				}
				Transform t = go._Transform;
				bool bMatch = true;
				for (int i = parts.Length - 2; i >= 0; i--)
				{
					t = t._Parent;
					if ((object)t == null || t.name != parts[i])
					{
						bMatch = false;
						break;
					}
				}
				if (bMatch && bFromRoot && (object)t._Parent != null)
				{
					bMatch = false;
				}
				if (bMatch)
				{
					return go;
				}
			}
			return null;
		}

		/// <summary>A method of the type (or its bases) by name and number of parameters, public or not.</summary>
		internal static MethodInfo _FindMethod(Type t, string name, int paramCount)
		{
			string key = t.AssemblyQualifiedName + "|" + name + "|" + paramCount;
			MethodInfo found;
			lock (s_MethodCache)
			{
				if (s_MethodCache.TryGetValue(key, out found))
				{
					return found;
				}
			}
			for (Type c = t; c != null && found == null; c = c.BaseType)
			{
				foreach (MethodInfo m in c.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsAbstract && !m.ContainsGenericParameters)
					{
						found = m;
						break;
					}
				}
			}
			lock (s_MethodCache)
			{
				s_MethodCache[key] = found;
			}
			return found;
		}

		/// <summary>SendMessage on one object: every behaviour with a method of that name gets it (with value when it takes one argument).</summary>
		internal static bool _SendMessage(GameObject go, string methodName, object value)
		{
			bool bReceived = false;
			foreach (Component c in go._Components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if ((object)b == null || b._bDestroyed)
				{
					continue;
				}
				MethodInfo one = _FindMethod(b.GetType(), methodName, 1);
				MethodInfo none = _FindMethod(b.GetType(), methodName, 0);
				MethodInfo m;
				object[] args;
				// The one-argument method wins when a value is given or no parameterless one
				// exists; a null value with both present calls the parameterless one. The value is
				// converted with the invariant culture when its type differs, e.g. the page's
				// string "3" becomes int 3 for an int parameter, and a failed conversion passes it
				// unchanged.
				if (one != null && (value != null || none == null))
				{
					m = one;
					args = new object[] { ConvertArgument(value, one.GetParameters()[0].ParameterType) };
				}
				else
				{
					m = none;
					args = null;
				}
				if (m == null)
				{
					continue;
				}
				bReceived = true;
				try
				{
					m.Invoke(m.IsStatic ? null : b, args);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return bReceived;
		}

		private static object ConvertArgument(object value, Type target)
		{
			if (value == null || target.IsInstanceOfType(value))
			{
				return value;
			}
			try
			{
				return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return value;
			}
		}
		#endregion

		#region Coroutines
		internal static Coroutine _StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!IsAlive(owner) || !owner._GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, methodName);
			s_Coroutines.Add(c);
			// The routine runs to its first yield at once, inside StartCoroutine, as in Unity.
			Step(c);
			return c;
		}

		internal static void _StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			for (int i = s_Coroutines.Count - 1; i >= 0; i--)
			{
				Coroutine c = s_Coroutines[i];
				if ((object)c._Owner == (object)owner && which(c))
				{
					c._bDone = true;
					s_Coroutines.RemoveAt(i);
				}
			}
		}

		private static void StepCoroutines(bool bFixedStep)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c._bDone || c._bRunning)
				{
					continue;
				}
				if (!IsAlive(c._Owner))
				{
					c._bDone = true;
					s_Coroutines.Remove(c);
					continue;
				}
				if (bFixedStep)
				{
					if (c._Wait is WaitForFixedUpdate && c._WaitingFor == null)
					{
						Step(c);
					}
					continue;
				}
				// A routine stepped earlier this frame, either just started or resumed by a
				// finished child, waits for the next frame.
				if (c._LastStepFrame == Time._FrameCount)
				{
					continue;
				}
				if (IsReady(c))
				{
					Step(c);
				}
			}
		}

		private static bool IsReady(Coroutine c)
		{
			if (c._WaitingFor != null)
			{
				return c._WaitingFor._bDone;
			}
			object wait = c._Wait;
			if (wait == null)
			{
				return true;
			}
			if (wait is WaitForSeconds)
			{
				return Time._Time >= c._WaitUntilTime;
			}
			if (wait is WaitForFixedUpdate)
			{
				return false;
			}
			WWW www = wait as WWW;
			if (www != null)
			{
				return www.isDone;
			}
			AsyncOperation op = wait as AsyncOperation;
			if (op != null)
			{
				return op.isDone;
			}
			return true;
		}

		private static void Step(Coroutine c)
		{
			if (c._bDone || c._bRunning)
			{
				return;
			}
			c._bRunning = true;
			c._LastStepFrame = Time._FrameCount;
			c._Wait = null;
			c._WaitingFor = null;
			bool bMore;
			try
			{
				bMore = c._Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				bMore = false;
			}
			c._bRunning = false;
			if (c._bDone)
			{
				return;
			}
			if (!bMore)
			{
				Finish(c);
				return;
			}
			object yielded = c._Routine.Current;
			WaitForSeconds seconds = yielded as WaitForSeconds;
			Coroutine child = yielded as Coroutine;
			IEnumerator nested = yielded as IEnumerator;
			if (seconds != null)
			{
				c._Wait = seconds;
				c._WaitUntilTime = Time._Time + seconds._Seconds;
			}
			else if (child != null)
			{
				if (!child._bDone)
				{
					c._WaitingFor = child;
				}
			}
			else if (nested != null)
			{
				Coroutine started = _StartCoroutine(c._Owner, nested, null);
				if (started != null && !started._bDone)
				{
					c._WaitingFor = started;
				}
			}
			else
			{
				c._Wait = yielded;
			}
		}

		/// <summary>The routine ended; routines waiting on it carry on at once.</summary>
		private static void Finish(Coroutine c)
		{
			c._bDone = true;
			s_Coroutines.Remove(c);
			foreach (Coroutine waiter in s_Coroutines.ToArray())
			{
				if (waiter._WaitingFor == c && !waiter._bRunning && !waiter._bDone && IsAlive(waiter._Owner))
				{
					Step(waiter);
				}
			}
		}
		#endregion

		#region Invoke
		private sealed class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Due;
			public float Repeat;
		}

		internal static void _AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			s_Invokes.Add(new InvokeEntry { Owner = owner, Method = methodName, Due = Time._Time + Math.Max(0f, time), Repeat = repeatRate });
		}

		internal static void _CancelInvokes(MonoBehaviour owner, string methodName)
		{
			s_Invokes.RemoveAll(e => (object)e.Owner == (object)owner && (methodName == null || e.Method == methodName));
		}

		internal static bool _IsInvoking(MonoBehaviour owner, string methodName)
		{
			return s_Invokes.Exists(e => (object)e.Owner == (object)owner && (methodName == null || e.Method == methodName));
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(e))
				{
					continue;
				}
				if (!IsAlive(e.Owner))
				{
					s_Invokes.Remove(e);
					continue;
				}
				if (Time._Time < e.Due)
				{
					continue;
				}
				if (e.Repeat > 0f)
				{
					// A repeat that fell behind does not run again to catch up: with Due 1.0,
					// repeat 0.1 and time 1.5, the next Due is max(1.1, 1.5001) = 1.5001. Entries
					// are updated or removed before the call, so the method may Invoke itself
					// again.
					e.Due = Math.Max(e.Due + e.Repeat, Time._Time + 0.0001f);
				}
				else
				{
					s_Invokes.Remove(e);
				}
				MethodInfo m = _FindMethod(e.Owner.GetType(), e.Method, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
					continue;
				}
				Call(e.Owner, m, null);
			}
		}
		#endregion

		#region IMGUI
		/// <summary>A button (or toggle) with this label was drawn; true once if a click on the label was queued.</summary>
		internal static bool _GuiButton(string label)
		{
			lock (s_Lock)
			{
				if (label == null)
				{
					label = "";
				}
				s_ButtonsDrawnThisFrame.Add(label);
				// Only the first matching queued click is used, so two queued clicks on one label
				// reach two draws.
				int index = s_QueuedClicks.IndexOf(label);
				if (index >= 0)
				{
					s_QueuedClicks.RemoveAt(index);
					return true;
				}
				return false;
			}
		}
		#endregion

		#region Levels
		private sealed class PendingLevel
		{
			public string Name;
			public int Index;
			public bool bAdditive;
			public AsyncOperation Operation;
		}

		/// <summary>Application.LoadLevel*: the load completes at the end of this frame (the next one when called between frames); isLoadingLevel stays true until the frame after.</summary>
		internal static AsyncOperation _LoadLevel(string name, int index, bool bAdditive)
		{
			AsyncOperation op = new AsyncOperation();
			s_PendingLevel = new PendingLevel { Name = name, Index = index, bAdditive = bAdditive, Operation = op };
			s_bLoadingLevel = true;
			return op;
		}

		internal static bool _IsLoadingLevel
		{
			get { return s_bLoadingLevel; }
		}

		private static void ProcessLevelLoad()
		{
			PendingLevel level = s_PendingLevel;
			if (level == null)
			{
				return;
			}
			s_PendingLevel = null;
			if (!level.bAdditive)
			{
				foreach (GameObject go in s_SceneObjects.ToArray())
				{
					// A non-additive load destroys each root scene object not marked
					// DontDestroyOnLoad, with its callbacks. An additive load keeps everything and
					// leaves the loaded name and index unchanged.
					if (!go._bDestroyed && (object)go._Transform._Parent == null && !go._bDontDestroyOnLoad)
					{
						_DestroyNow(go);
					}
				}
				_LoadedLevelName = level.Name;
				_LoadedLevel = level.Index;
			}
			level.Operation._bIsDone = true;
			s_iLevelLoadedFrame = Time._FrameCount;
			Action<string> hook = LevelLoaded;
			if (hook != null)
			{
				try
				{
					hook(level.Name);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		#endregion
	}
}
