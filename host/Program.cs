// The start: does the engine's part and no more. It points the engine stand-in at the shipped data, puts the
// game's loader on a scene object (and the loaders of the scenes the game loads later), runs the frame loop in
// real time, and turns each typed line into a click on the IMGUI button with that label.
//
//   dotnet run --project host [-- --dev]
//
// --dev starts the dev menu (BbhDevLoader) instead of the game (BbhCoreLoader). Typed "quit", or the end of
// the input, stops. The servers the game talks to (EngineParams of the shipped data) are on 127.0.0.1: start
// the server stand-in first (dotnet run --project stubs/GameServer -- --port 29017).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		private const float FrameSeconds = 1f / 30f;
		private const float MaxFrameSeconds = 0.1f;

		private static readonly ConcurrentQueue<string> s_TypedLines = new ConcurrentQueue<string>();
		private static volatile bool s_bInputClosed;
		private static bool s_bDev;
		private static GUIText s_ProgressText;
		private static GameObject s_LoadingTexts;

		public static int Main(string[] args)
		{
			s_bDev = Array.IndexOf(args, "--dev") >= 0;

			KeepRequestsOnThisMachine();

			string outputDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			// The data path is the output folder: it holds StreamingAssets (the dev menu reads
			// dataPath/StreamingAssets/Resources/SerializedGameData.txt) and localsettings.txt if there is one.
			string dataPath = outputDir;
			string streamingAssetsPath = Path.Combine(outputDir, "StreamingAssets");
			string resourcesPath = Path.Combine(outputDir, "Resources");
			string persistentDataPath = Path.Combine(Path.GetTempPath(), "BbhHost", "persistent");
			Directory.CreateDirectory(persistentDataPath);
			if (!File.Exists(Path.Combine(streamingAssetsPath, "Resources", "SerializedGameData.txt")))
			{
				Console.Error.WriteLine("No shipped data under " + streamingAssetsPath);
				return 1;
			}
			StandInEngine.SetPaths(dataPath.Replace('\\', '/'), streamingAssetsPath.Replace('\\', '/'), persistentDataPath.Replace('\\', '/'), resourcesPath.Replace('\\', '/'));
			StandInEngine.LevelLoaded = LoadSceneContent;

			Console.WriteLine("data: " + dataPath + "  persistent: " + persistentDataPath);
			Console.WriteLine("Type a button's label to click it, 'quit' to stop.");

			Thread input = new Thread(ReadInput) { IsBackground = true, Name = "HostInput" };
			input.Start();

			LoadSceneContent(s_bDev ? "0" : "BbhMain");
			RunFrames();

			StandInEngine.ApplicationQuit();
			Console.WriteLine("Stopped.");
			return 0;
		}

		/// <summary>
		/// What a scene holds here: the start scene (level 0) and "BbhMain" hold the game's loader, the reload
		/// scene holds the framework's reloader; other scenes ("LgBlankScene", test scenes) hold nothing that
		/// code would run.
		/// </summary>
		private static void LoadSceneContent(string scene)
		{
			if (scene == "0")
			{
				scene = s_bDev ? "DevStart" : "BbhMain";
			}
			switch (scene)
			{
				case "BbhMain":
					CreateSplashScene();
					new GameObject("CoreLoader").AddComponent<BbhGame.BbhCoreLoader>();
					break;
				case "DevStart":
					new GameObject("DevLoader").AddComponent<BbhGame.BbhDevLoader>();
					break;
				case "LgCoreReloader":
					// The framework keeps its reloader internal; the scene names it by type as the engine would.
					Type reloader = typeof(BelviMex.LgCoreLoader).Assembly.GetType("BelviMex.LgCoreReloader", true);
					new GameObject("LgCoreReloader").AddComponent(reloader);
					break;
				default:
					Console.WriteLine("[host] scene " + scene + " loaded (nothing in it runs code here)");
					break;
			}
		}

		/// <summary>
		/// This run talks to this machine only: a request to any other host goes to a closed local port and
		/// fails as it would without a network (the host name is not even looked up). The tests do the same.
		/// </summary>
		public static void KeepRequestsOnThisMachine()
		{
			HttpClient.DefaultProxy = new WebProxy(new Uri("http://127.0.0.1:9"), true, new[] { @"127\.0\.0\.1", "localhost", @"\[::1\]" });
		}

		/// <summary>
		/// The objects of the main scene that the boot finds by name: the camera with the audio listener, the
		/// splash background and logos, the progress and version labels, and the loading texts (one shown at a
		/// time). The splash art itself is not here; the labels hold text only. The tests' boot builds the same scene.
		/// </summary>
		public static void CreateSplashScene()
		{
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<AudioListener>();

			GameObject splash = new GameObject("SplashBg");
			splash.AddComponent<SpriteRenderer>();
			foreach (string logo in new[] { "PlayfabLogo", "IosLogo", "AndroidLogo", "SplashSpinner" })
			{
				new GameObject(logo).transform.parent = splash.transform;
			}

			s_ProgressText = new GameObject("LoadingProgressText").AddComponent<GUIText>();
			new GameObject("BuildVersionLabel").AddComponent<GUIText>();

			GameObject texts = new GameObject("LoadingTexts");
			string[,] loadingTexts =
			{
				{ "LoadingText_ConnectingServer", "Connecting to server..." },
				{ "LoadingText_NewPlayerInstall", "Setting up a new hunter..." },
				{ "LoadingText_LoadingBundles", "Loading..." },
				{ "LoadingText_RetrievingSaveGame", "Retrieving your save game..." },
				{ "LoadingText_SyncCurrencies", "Syncing currencies..." },
				{ "LoadingText_TransactionLog", "Checking transactions..." },
			};
			for (int i = 0; i < loadingTexts.GetLength(0); i++)
			{
				GameObject text = new GameObject(loadingTexts[i, 0]);
				text.AddComponent<GUIText>().text = loadingTexts[i, 1];
				text.transform.parent = texts.transform;
				text.SetActive(false);
			}
			s_LoadingTexts = texts;
		}

		/// <summary>What the splash shows, as one line: the loading text that is on and the progress text.</summary>
		private static string SplashLine()
		{
			string line = string.Empty;
			if ((object)s_LoadingTexts != null && s_LoadingTexts)
			{
				for (int i = 0; i < s_LoadingTexts.transform.childCount; i++)
				{
					GameObject text = s_LoadingTexts.transform.GetChild(i).gameObject;
					if (text.activeSelf)
					{
						line = text.GetComponent<GUIText>().text;
					}
				}
			}
			if ((object)s_ProgressText != null && s_ProgressText && !string.IsNullOrEmpty(s_ProgressText.text))
			{
				line += (line.Length > 0 ? " " : string.Empty) + s_ProgressText.text;
			}
			return line;
		}

		private static void RunFrames()
		{
			Stopwatch clock = Stopwatch.StartNew();
			double last = clock.Elapsed.TotalSeconds;
			string shownButtons = null;
			string shownSplash = string.Empty;
			while (true)
			{
				string line;
				while (s_TypedLines.TryDequeue(out line))
				{
					if (line == "quit")
					{
						return;
					}
					Click(line);
				}
				if (s_bInputClosed && s_TypedLines.IsEmpty)
				{
					return;
				}

				double now = clock.Elapsed.TotalSeconds;
				float dt = (float)Math.Min(now - last, MaxFrameSeconds);
				last = now;
				try
				{
					StandInEngine.Frame(dt);
				}
				catch (Exception e)
				{
					Console.WriteLine("[host] frame failed: " + e);
				}

				string splashLine = SplashLine();
				if (splashLine != shownSplash)
				{
					shownSplash = splashLine;
					if (splashLine.Length > 0)
					{
						Console.WriteLine("[splash] " + splashLine);
					}
				}

				IReadOnlyList<string> buttons = StandInEngine.ButtonsDrawnLastFrame;
				string drawn = string.Join("] [", buttons);
				if (drawn != shownButtons)
				{
					shownButtons = drawn;
					Console.WriteLine(buttons.Count == 0 ? "[host] no buttons" : "[host] buttons: [" + drawn + "]");
				}

				double spare = FrameSeconds - (clock.Elapsed.TotalSeconds - now);
				if (spare > 0)
				{
					Thread.Sleep(TimeSpan.FromSeconds(spare));
				}
			}
		}

		/// <summary>Queues a click on a drawn button; a label that is not on screen is not kept for later.</summary>
		private static void Click(string label)
		{
			IReadOnlyList<string> buttons = StandInEngine.ButtonsDrawnLastFrame;
			string target = null;
			foreach (string b in buttons)
			{
				if (b == label)
				{
					target = b;
					break;
				}
			}
			if (target == null)
			{
				foreach (string b in buttons)
				{
					if (string.Equals(b.Trim(), label, StringComparison.OrdinalIgnoreCase))
					{
						target = b;
						break;
					}
				}
			}
			if (target == null)
			{
				Console.WriteLine("[host] no button \"" + label + "\" on screen");
				return;
			}
			Console.WriteLine("[host] click [" + target + "]");
			StandInEngine.QueueClick(target);
		}

		private static void ReadInput()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length > 0)
				{
					s_TypedLines.Enqueue(line);
				}
				if (line == "quit")
				{
					break;
				}
			}
			s_bInputClosed = true;
		}
	}
}
