/*
 * Runs a developer start-up menu as a state machine. Construction loads the coroutine manager and
 * enters InitState. InitState reads the serialized spreadsheet text from StreamingAssets, installs
 * the game tunables and engine params, logs the product, then swaps to the button menu. Menu
 * buttons do one of four things: set the static server override fields on
 * BbhNodeServerManagerImpementation and reload the "BbhMain" core, reload a test core, run a
 * nested BbhServerDevMenuFsm until it ends, or open an admin submenu that posts shutdown requests.
 * The handlers read values through Core.GetParams(), which InitState fills before any menu button
 * exists.
 */
using System.IO;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.CoroutineManager;
using UnityEngine;

namespace BbhGame
{
	public class BbhDevMenuFsm : LgFsm
	{
		/// <summary>
		/// The coroutine manager is loaded before the first SwapState, so it is already loaded by
		/// the time any state of this menu runs.
		/// </summary>
		public BbhDevMenuFsm()
		{
			ILgCoroutineManager.Load();

			SwapState(new InitState());
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		/// <summary>
		/// Common base for the menu screens; SimpleMenuState supplies RegisterButton, which every
		/// state here uses except NodeServerTestState.
		/// </summary>
		private class BaseState : LgFsmHelperStates.SimpleMenuState<BbhDevMenuFsm>
		{
			protected override void EnterState()
			{
				base.EnterState();
			}

		}

		private class InitState : BaseState
		{
			protected override void EnterState()
			{
				base.EnterState();

				// Loaded once per dev menu; the title screen handlers later write its static
				// override fields before reloading the core.
				IBbhNodeServerManager.Load();

				string xlsData = null;


				#region load xls
				// The file is opened read-only and read whole into one string. FileMode.Open
				// throws when the file is absent, and nothing here catches that, so the state
				// never reaches the swap to FirstMenuState.
				string FilePath = Application.dataPath + "/StreamingAssets/Resources/SerializedGameData.txt";
				FileStream filestream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
				StreamReader streamReader = new StreamReader(filestream);
				string line = null;
				xlsData = streamReader.ReadToEnd();
				streamReader.Close();
				filestream.Close();

				// The parsed data is kept on Bbh.XlsData, and both sheets are read as key/value
				// maps from their "Key" and "Value" columns.
				Bbh.XlsData = new LgSerializedXls(xlsData);

				Bbh.GameTunables = Bbh.XlsData.GetSheetAsParams("GameTunables", "Key", "Value");

				// These engine params replace Core's params, so every later Core.GetParams()
				// lookup in this menu (server params, app ids, product name) resolves against the
				// EngineParams sheet.
				Core.SetParams(Bbh.XlsData.GetSheetAsParams( "EngineParams", "Key", "Value"));

				LgBaseClass.Log("Imported xls data succesfully.");
				// A missing "ProductName" gives an empty string. In debug the value is replaced
				// even when "ProductNameDev" is missing, which leaves it empty too.
				var product = Core.GetParams().GetValue<string>("ProductName", string.Empty);

				// for a debug build/editor with debug build enabled we want to use the dev product name, otherwise we use the live product name
				if(LgBaseClass.IsDebug())
				{
					product = Core.GetParams().GetValue<string>("ProductNameDev", string.Empty);
				}

				LgBaseClass.LogWarning("Product: " + product + " " + Core.GetParams().GetValue<string>("ProductVersion"));

				// The swap is the final step, so the menu buttons only appear after the data load
				// and param setup have finished.
				SwapState(new FirstMenuState());
				#endregion load xls
			}
		}

		private class FirstMenuState : BaseState
		{
			#region events
			protected override void EnterState()
			{
				base.EnterState();
				RegisterButton("Title Screen - Production Server API1", ProductionTitleScreenAPI1Handler);
				RegisterButton("Title Screen - Production Server API2", ProductionTitleScreenAPI2Handler);
				RegisterButton("Title Screen - Use Dev Server", DevTitleScreenHandler);
				RegisterButton("Title Screen - Use Local Settings", LocalTitleScreenHandler);
				RegisterButton("Title Screen - Fake Mobile (Login)", FakeMobileLoginHandler);

				RegisterButton("Test NEW NODE server (alex move stuff here)", serverNodeTestHandler);
				RegisterButton("Test Server Functionality", serverTestHandler);
				RegisterButton("SERVER ADMIN", serverAdminHandler);
				RegisterButton("Clear FB Cookie", ClearCookieHandler);

				LgBaseClass.Log("IsDebug: "+LgBaseClass.IsDebug());

			}

			/// <summary>
			/// Writes null under "AttemptFacebookLogin" and saves device data immediately; unlike
			/// the title screen handlers, it does not reload the core.
			/// </summary>
			private void ClearCookieHandler(string obj)
			{
				LgDeviceData.WriteValue("AttemptFacebookLogin", null);
				LgDeviceData.Save(true, true);
			}

			/// <summary>
			/// The fake-mobile flag and both login keys are written and saved before ReloadCore, so
			/// they are already set when "BbhMain" is loaded.
			/// </summary>
			private void FakeMobileLoginHandler(string obj)
			{
				Bbh.Server.DevFakeMobile = true;
				LgDeviceData.WriteValue("AttemptFacebookLogin", "true");
				LgDeviceData.WriteValue("HasFBLoggedIn", "false");
				LgDeviceData.Save(true, true, true);
				LgCoreLoader.ReloadCore("BbhMain");
			}

			private void serverNodeTestHandler(string obj)
			{
				SwapState(new NodeServerTestState());
			}

			private void serverAdminHandler(string obj)
			{
				SwapState(new ServerAdminState());
			}

			private void serverTestHandler(string obj)
			{
				LgCoreLoader.ReloadCore("BbhFacebookTest");
			}

			/// <summary>
			/// API1 and API2 differ only in the API server host. The login server and app id come
			/// from the production params, and all three overrides are assigned before the core
			/// reloads.
			/// </summary>
			private void ProductionTitleScreenAPI1Handler(string obj)
			{
				BbhNodeServerManagerImpementation.LOGIN_SERVER_OVERRIDE = Core.GetParams().GetValue<string>("BbhFacebookProductionLoginServer");
				BbhNodeServerManagerImpementation.FACEBOOK_APPID_OVERRIDE = Core.GetParams().GetValue<string>("BbhFacebookProductionAppId");
				BbhNodeServerManagerImpementation.API_SERVER_OVERRIDE = "https://api1.server.example:29017";
				LgCoreLoader.ReloadCore("BbhMain");
			}

			private void ProductionTitleScreenAPI2Handler(string obj)
			{
				BbhNodeServerManagerImpementation.LOGIN_SERVER_OVERRIDE = Core.GetParams().GetValue<string>("BbhFacebookProductionLoginServer");
				BbhNodeServerManagerImpementation.FACEBOOK_APPID_OVERRIDE = Core.GetParams().GetValue<string>("BbhFacebookProductionAppId");
				BbhNodeServerManagerImpementation.API_SERVER_OVERRIDE = "https://api2.server.example:29017";
				LgCoreLoader.ReloadCore("BbhMain");
			}

			/// <summary>
			/// Unlike the production handlers, all three overrides here come from engine params,
			/// including the API server.
			/// </summary>
			private void DevTitleScreenHandler(string obj)
			{
				BbhNodeServerManagerImpementation.LOGIN_SERVER_OVERRIDE = Core.GetParams().GetValue<string>("BbhFacebookDevLoginServer");
				BbhNodeServerManagerImpementation.API_SERVER_OVERRIDE = Core.GetParams().GetValue<string>("BbhFacebookDevApiServer");
				BbhNodeServerManagerImpementation.FACEBOOK_APPID_OVERRIDE = Core.GetParams().GetValue<string>("BbhDevFacebookAppId");

				LgCoreLoader.ReloadCore("BbhMain");
			}

			/// <summary>
			/// If the file is absent, this writes an example JSON using the dev app id and
			/// "NodeDevServerDomain" for both servers, then stops without reloading. A second press
			/// reads the file. If the file exists but fails to open, nothing happens.
			/// </summary>
			private void LocalTitleScreenHandler(string obj)
			{
				string filePath = Application.dataPath + "/localsettings.txt";
				if (!LgFile.DoesFileExist(filePath))
				{
					LgBaseClass.LogError("No localsettings.txt file exists, serializing an example..");
					LocalSettingsFormat locMaker = LgJsonNode.Create<LocalSettingsFormat>();
					locMaker.FacebookId = Core.GetParams().GetValue<string>("BbhDevFacebookAppId");
					locMaker.LoginServer = Core.GetParams().GetValue<string>("NodeDevServerDomain");
					locMaker.ApiServer = Core.GetParams().GetValue<string>("NodeDevServerDomain");

					var writer = new LgTxtFileWriter();
					bool bOpened = writer.Open(filePath);
					LgBaseClass.DebugAssert(bOpened, "Unable to create file: " + filePath);
					writer.WriteLine(LgJsonNode.PrettyJson(locMaker.Serialize()));
					writer.Close();
				}
				else
				{
					var reader = new LgTxtFileReader();
					var success = reader.Open(filePath, false);
					if (success)
					{
						// JSON keys that are missing come back as null from the getters, so the
						// matching override is set to null.
						var locFormat = LgJsonNode.CreateFromJsonString<LocalSettingsFormat>(reader.ReadContents(true));
						BbhNodeServerManagerImpementation.LOGIN_SERVER_OVERRIDE = locFormat.LoginServer;
						BbhNodeServerManagerImpementation.API_SERVER_OVERRIDE = locFormat.ApiServer;
						BbhNodeServerManagerImpementation.FACEBOOK_APPID_OVERRIDE = locFormat.FacebookId;
						LgCoreLoader.ReloadCore("BbhMain");
					}
				}
			}
			#endregion

			/// <summary>
			/// Typed view over a JSON dictionary whose keys match the property names, for example
			/// {"FacebookId": ..., "LoginServer": ..., "ApiServer": ...}; each getter returns null
			/// when its key is absent.
			/// </summary>
			private class LocalSettingsFormat : LgJsonDictionary
			{
				#region Properties

				public string FacebookId
				{
					get { return GetValue<string>("FacebookId", null); }
					set { SetValue("FacebookId", value); }
				}

				public string LoginServer
				{
					get { return GetValue<string>("LoginServer", null); }
					set { SetValue("LoginServer", value); }
				}

				public string ApiServer
				{
					get { return GetValue<string>("ApiServer", null); }
					set { SetValue("ApiServer", value); }
				}
				#endregion
			}
		}

		/// <summary>
		/// Derives from LgFsmState rather than BaseState, so it shows no buttons of its own and
		/// only hosts the nested server dev menu FSM.
		/// </summary>
		private class NodeServerTestState : LgFsmState<BbhDevMenuFsm>
		{
			#region Events
			BbhServerDevMenuFsm fsm = null;

			protected override void EnterState()
			{
				base.EnterState();
				fsm = new BbhServerDevMenuFsm();
			}

			/// <summary>
			/// Each update asks for a 1.0 delay before the next one, then checks the nested FSM.
			/// Once it reaches its null state, it is destroyed before the swap back, so it is not
			/// left behind when the menu returns.
			/// </summary>
			protected override void FrameUpdate()
			{
				base.FrameUpdate();
				DelayFrameUpdate(1.0f);

				if (fsm.IsNullState())
				{
					fsm.Destroy();
					SwapState(new FirstMenuState());
				}
			}
			#endregion
		}

		/// <summary>
		/// Outside the editor, only the Exit button is registered.
		/// </summary>
		private class ServerAdminState : BaseState
		{
			#region Events
			protected override void EnterState()
			{
				base.EnterState();

				if (LgBaseClass.IsEditor())
				{
					RegisterButton("Reboot Development Server (ALL)", RebootDevHandler);
					RegisterButton("Reboot Production Server (ALL)", RebootProdHandler);
					RegisterButton("Reboot Production API1", RebootProdApi1Handler);
					RegisterButton("Reboot Production API2", RebootProdApi2Handler);
				}

				RegisterButton("Exit", ExitHandler);
			}

			/// <summary>
			/// Every reboot request follows the same pattern: a "Secret" form field, a POST,
			/// CompleteHandler for both outcomes, and a new LgCoroutine driving ServiceRequest. The
			/// dev reboot is the only one sent without an EditorPromptUser confirmation.
			/// </summary>
			private void RebootDevHandler(string obj)
			{
				LgWww www = new LgWwwUnity();
				www.AddField("Secret", "<SHUTDOWN_SECRET>");
				www.CreateRequest("https://dev-api.server.example:29018/perform_shutdown", WwwVerb.POST);
				www.SetCallbacks(CompleteHandler, CompleteHandler);
				new LgCoroutine(www.ServiceRequest());
			}

			private void RebootProdHandler(string obj)
			{
				// The request is built and sent only when the user picks the "yes" option.
				if (LgBaseClass.EditorPromptUser("WARNING", "are you REALLY sure?", "yes", "NO NO NO"))
				{
					LgWww www = new LgWwwUnity();
					www.AddField("Secret", "<SHUTDOWN_SECRET>");
					www.CreateRequest("https://server.example:29019/perform_shutdown", WwwVerb.POST);
					www.SetCallbacks(CompleteHandler, CompleteHandler);
					new LgCoroutine(www.ServiceRequest());
				}
			}

			private void RebootProdApi1Handler(string obj)
			{
				if (LgBaseClass.EditorPromptUser("WARNING", "are you REALLY sure?", "yes", "NO NO NO"))
				{
					LgWww www = new LgWwwUnity();
					www.AddField("Secret", "<SHUTDOWN_SECRET>");
					www.CreateRequest("https://api1.server.example:29018/perform_shutdown", WwwVerb.POST);
					www.SetCallbacks(CompleteHandler, CompleteHandler);
					new LgCoroutine(www.ServiceRequest());
				}
			}

			private void RebootProdApi2Handler(string obj)
			{
				if (LgBaseClass.EditorPromptUser("WARNING", "are you REALLY sure?", "yes", "NO NO NO"))
				{
					LgWww www = new LgWwwUnity();
					www.AddField("Secret", "<SHUTDOWN_SECRET>");
					www.CreateRequest("https://api2.server.example:29018/perform_shutdown", WwwVerb.POST);
					www.SetCallbacks(CompleteHandler, CompleteHandler);
					new LgCoroutine(www.ServiceRequest());
				}
			}

			/// <summary>
			/// This handler serves as both the success and the error callback, so it checks IsError
			/// itself. Both branches log through LogError, so a successful result also appears at
			/// error level.
			/// </summary>
			private void CompleteHandler(LgWww www)
			{
				if (www.IsError())
				{
					LgBaseClass.LogError("Reboot request failed: " + www.ErrorString);
				}
				else
				{
					LgBaseClass.LogError("Reboot request completed with result: " + www.TextResultString);
				}
			}

			/// <summary>
			/// Returning to FirstMenuState re-runs its EnterState, which registers its buttons
			/// again.
			/// </summary>
			private void ExitHandler(string obj)
			{
				SwapState(new FirstMenuState());
			}
			#endregion
		}
	}
}
