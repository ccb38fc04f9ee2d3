/*
 * Defines the messages that state machine components send each other. Each message is an
 * LgJsonDictionary, so every property is a named entry read with a default and written by key, and
 * each message type has a static Create that calls CreateMessage and then fills those entries. The
 * types are grouped in nested static classes by the manager that raises them, each group with an
 * empty abstract base. LgFsmMessage adds addressing: a sender id plus a set of receiver ids that
 * IsReceiver checks. The Firebase request result is the only Create that reshapes its input,
 * unwrapping a nested "data" or "error" layer from the response text.
 */
#define BELVIMEX_DEBUG_ASSERT

using System;
using System.Collections.Generic;
using System.Diagnostics;
using BelviMex.CoreClasses;
using BelviMex.NodeServerManager;
using Debug = UnityEngine.Debug;
using Object = System.Object;

#pragma warning disable 0109 // new can be used to hide inherited member



namespace BelviMex
{
public static partial class LgFsmMessages {
	public static class AnimationManagerMessages
	{
		/// <summary>
		/// Adds no members; it only gives the animation messages a common base type, and the
		/// protected constructor keeps it from being created directly.
		/// </summary>
		public abstract class LgAnimationManagerMessage : LgFsmMessage
		{
			protected LgAnimationManagerMessage() {}
		}
		public class AnimationComplete : LgAnimationManagerMessage
		{
			public AnimationComplete() {}

			/// <summary>
			/// Reads an empty string, not null, when the entry was never set.
			/// </summary>
			public string ClipName
			{
				get { return GetValue("ClipName", string.Empty); }
				set { SetValue("ClipName", value); }
			}

			public string GameObjectName
			{
				get { return GetValue("GameObjectName", string.Empty); }
				set { SetValue("GameObjectName", value); }
			}

			/// <summary>
			/// CreateMessage builds the instance with CREATABLE permission before the two keyed
			/// entries are written.
			/// </summary>
			public static AnimationComplete Create(string clipName, string gameObjectName)
			{
				AnimationComplete message = CreateMessage<AnimationComplete>();
				message.ClipName = clipName;
				message.GameObjectName = gameObjectName;

				return message;
			}
		}
	}

	public static class AssetManagerMessages
	{
		public abstract class LgAssetManagerMessage : LgFsmMessage
		{
			protected LgAssetManagerMessage() { }
		}

		/// <summary>
		/// Carries the whole loaded file as one string entry next to its name.
		/// </summary>
		public class StreamingFileLoaded : LgAssetManagerMessage
		{
			public StreamingFileLoaded() { }
			public string Filename
			{
				get { return GetValue("Filename", string.Empty); }
				set { SetValue("Filename", value); }
			}

			public string Contents
			{
				get { return GetValue("Contents", string.Empty); }
				set { SetValue("Contents", value); }
			}

			public static StreamingFileLoaded Create(string filename, string contents)
			{
				StreamingFileLoaded message = CreateMessage<StreamingFileLoaded>();
				message.Filename = filename;
				message.Contents = contents;

				return message;
			}
		}
		public class AssetsRefreshed : LgAssetManagerMessage
		{
			public AssetsRefreshed() { }

			public static AssetsRefreshed Create()
			{
				AssetsRefreshed message = CreateMessage<AssetsRefreshed>();

				return message;
			}
		}
		/// <summary>
		/// Separate type from BundleManagerMessages.BundleLoaded; this one keeps its name under
		/// "Filename", the other under "BundleName".
		/// </summary>
		public class BundleLoaded : LgAssetManagerMessage
		{
			public BundleLoaded() { }
			public string Filename
			{
				get { return GetValue("Filename", string.Empty); }
				set { SetValue("Filename", value); }
			}

			public static BundleLoaded Create(string filename)
			{
				BundleLoaded message = CreateMessage<BundleLoaded>();
				message.Filename = filename;

				return message;
			}
		}

		public class DownloadProgress : LgAssetManagerMessage
		{
			public DownloadProgress() { }

			/// <summary>
			/// Both counters read 0 when unset, so a progress ratio needs a TotalSize check, and a
			/// cast before dividing: 512 of 2048 gives 0 in integer math and 0.25 as float.
			/// </summary>
			public int BytesDownloaded
			{
				get { return GetValue("BytesDownloaded", 0); }
				set { SetValue("BytesDownloaded", value); }
			}

			public int TotalSize
			{
				get { return GetValue("TotalSize", 0); }
				set { SetValue("TotalSize", value); }
			}

			public string Name
			{
				get { return GetValue("Name", string.Empty); }
				set { SetValue("Name", value); }
			}
			
			public static DownloadProgress Create(string name, int bytesDownloaded, int totalSize)
			{
				DownloadProgress message = CreateMessage<DownloadProgress>();
				
				message.BytesDownloaded = bytesDownloaded;
				message.TotalSize = totalSize;
				message.Name = name;

				return message;
			}
		}
	}

	public static class AudioManagerMessenger
	{
		public abstract class LgAudioManagerMessage : LgFsmMessage
		{
			protected LgAudioManagerMessage() { }
		}

		public class FinishedLoadingBundle : LgAudioManagerMessage
		{
			/// <summary>
			/// A plain public field rather than a keyed entry, so it is not among the values that
			/// GetValue reads from the dictionary.
			/// </summary>
			public string bundleName = string.Empty;

			public FinishedLoadingBundle() { }

			public static FinishedLoadingBundle Create(string _bundleName)
			{
				FinishedLoadingBundle message = CreateMessage<FinishedLoadingBundle>();
				message.bundleName = _bundleName;

				return message;
			}
		}
	}

	public static class BundleManagerMessages
	{
		public abstract class LgBundleManagerMessage : LgFsmMessage
		{
			protected LgBundleManagerMessage() { }
		}

		public class BundleLoaded : LgBundleManagerMessage
		{
			public BundleLoaded() { }
			public string BundleName
			{
				get { return GetValue("BundleName", string.Empty); }
				set { SetValue("BundleName", value); }
			}

			/// <summary>
			/// The filename argument is stored under the "BundleName" key.
			/// </summary>
			public static BundleLoaded Create(string filename)
			{
				BundleLoaded message = CreateMessage<BundleLoaded>();
				message.BundleName = filename;

				return message;
			}
		}
	}

	public static class CCGServerManagerMessages
	{
		public abstract class LgCCGServerManagerMessage : LgFsmMessage
		{
			protected LgCCGServerManagerMessage() { }
		}
		/// <summary>
		/// RequestId and StatusCode read -1 when unset, and both text entries read null rather than
		/// empty.
		/// </summary>
		public class RequestComplete : LgCCGServerManagerMessage
		{
			public RequestComplete() { }

			public int RequestId
			{
				get { return GetValue("RequestId", -1); }
				set { SetValue("RequestId", value); }
			}

			public int StatusCode
			{
				get { return GetValue("StatusCode", -1); }
				set { SetValue("StatusCode", value); }
			}

			public string TextResultString
			{
				get { return GetValue<string>("TextResultString", null); }
				set { SetValue("TextResultString", value); }
			}

			public string ErrorString
			{
				get { return GetValue<string>("ErrorString", null); }
				set { SetValue("ErrorString", value); }
			}

			/// <summary>
			/// Asserts that www exists and was serviced, then copies its status and texts into
			/// entries so the message stores the values rather than the LgWww itself.
			/// </summary>
			public static RequestComplete Create(int requestId, LgWww www)
			{
				RequestComplete message = CreateMessage<RequestComplete>();
				DebugAssert(www != null && www.bWasServiced, "Invalid www passed to RequestComplete");

				message.RequestId = requestId;
				message.StatusCode = www.StatusCode;
				message.TextResultString = www.TextResultString;
				message.ErrorString = www.ErrorString;

				return message;
			}
		}
	}

	public static class FirebaseManagerMessages
	{
		public abstract class LgFirebaseManagerMessage : LgFsmMessage
		{
			protected LgFirebaseManagerMessage() { }
		}
		/// <summary>
		/// One chunk of streamed text, tied to its request by RequestId.
		/// </summary>
		public class StreamingData : LgFirebaseManagerMessage
		{
			public StreamingData() { }

			public int RequestId
			{
				get { return GetValue("RequestId", -1); }
				set { SetValue("RequestId", value); }
			}

			public string Text
			{
				get { return GetValue<string>("Text", null); }
				set { SetValue("Text", value); }
			}

			public static StreamingData Create(int requestId, string text)
			{
				StreamingData message = CreateMessage<StreamingData>();

				message.RequestId = requestId;
				message.Text = text;

				return message;
			}
		}

		public class RequestComplete : LgFirebaseManagerMessage
		{
			public RequestComplete() { }

			public int RequestId
			{
				get { return GetValue("RequestId", -1); }
				set { SetValue("RequestId", value); }
			}

			public bool Success
			{
				get { return GetValue("Success", false); }
				set { SetValue("Success", value); }
			}

			/// <summary>
			/// Stored under the "ResponseString" key, not "Text".
			/// </summary>
			public string Text
			{
				get { return GetValue<string>("ResponseString", null); }
				set { SetValue("ResponseString", value); }
			}

			public string ErrorMessage
			{
				get { return GetValue<string>("ErrorMessage", null); }
				set { SetValue("ErrorMessage", value); }
			}

			/// <summary>
			/// On success, turns a wrapped response into Text or ErrorMessage. For example,
			/// {"data":"{\"a\":1}"} leaves Text as {"a":1}, while {"data":"{\"error\":\"denied\"}"}
			/// sets ErrorMessage to denied and flips Success to false. On failure the raw text
			/// becomes ErrorMessage and Text stays null.
			/// </summary>
			public static RequestComplete Create(int requestId, bool bSuccess, string text)
			{
				RequestComplete message = CreateMessage<RequestComplete>();

				message.RequestId = requestId;
				message.Success = bSuccess;
				
				// Logs the raw text before any parsing, in both the success and failure cases.
				Log ("Creating message w/ data:\n" + text);
				if (bSuccess)
				{
					//This is a silly workaround for firebase put requests which apparently always seem to succeed, but the server still atuomatically wraps the API response
					//in an extra layer, gg
					if( string.IsNullOrEmpty(text) || (text == "null") )
					{
						// Null, empty or the literal "null" has no object to unwrap, so it passes
						// through unchanged.
						message.Text = text;
					}
					else
					{
						// Parses the whole response as a dictionary so that its "data" and "error"
						// entries can be looked at.
						LgJsonDictionary outermostLayer = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(text, LgJsonNode.Permissions.CREATABLE, true);
						// Takes this branch only when "data" holds a non-empty string; otherwise
						// the outer "error" is checked next.
						if ( !string.IsNullOrEmpty(outermostLayer.GetValue<string>("data", null)) )
						{
							// The "null" default is never used here because the previous check
							// proved "data" is non-empty; this compares against a literal "null"
							// value.
							if (outermostLayer.GetValue<string>("data", "null") == "null")
							{
								message.Text = outermostLayer.GetValue<string>("data", "null");
							}
							else
							{
								// Parses the inner string read-only, only to look for an "error"
								// entry inside it.
								LgJsonDictionary innerLayer = LgJsonDictionary.CreateFromJsonString<LgJsonDictionary>(outermostLayer.GetValue<string>("data", null), LgJsonNode.Permissions.READONLY, true);
								if ( !string.IsNullOrEmpty(innerLayer.GetValue<string>("error", null)) )
								{
									// An error inside "data" turns the message into a failure, and
									// Text is left null.
									message.ErrorMessage = innerLayer.GetValue<string>("error", null);
									message.Success = false;
								}
								else
								{
									// Text becomes the inner JSON string, one layer shallower than
									// the response.
									message.Text = outermostLayer.GetValue<string>("data", null);
								}
							}
						}
						else if ( !string.IsNullOrEmpty(outermostLayer.GetValue<string>("error", null)) )
						{
							// An error at the outer level is treated the same way as an inner one:
							// ErrorMessage is set and Success becomes false.
							message.ErrorMessage = outermostLayer.GetValue<string>("error", null);
							message.Success = false;
						}
						else
						{
							// With neither "data" nor "error" present, the parsed response is
							// passed on as the original text.
							message.Text = text;
						}
					}

				}
				else
				{
					// A reported failure keeps the text only as ErrorMessage.
					message.ErrorMessage = text;
				}
			

				return message;
			}
		}

	}

	public static class HttpManagerMessages
	{
		public abstract class LgHttpManagerMessage : LgFsmMessage
		{
			protected LgHttpManagerMessage() { }
		}
		/// <summary>
		/// Same entries and defaults as the CCG RequestComplete, plus the request Url.
		/// </summary>
		public class RequestComplete : LgHttpManagerMessage
		{
			public RequestComplete() { }

			public int RequestId
			{
				get { return GetValue("RequestId", -1); }
				set { SetValue("RequestId", value); }
			}

			public int StatusCode
			{
				get { return GetValue("StatusCode", -1); }
				set { SetValue("StatusCode", value); }
			}

			public string TextResultString
			{
				get { return GetValue<string>("TextResultString", null); }
				set { SetValue("TextResultString", value); }
			}

			public string ErrorString
			{
				get { return GetValue<string>("ErrorString", null); }
				set { SetValue("ErrorString", value); }
			}

			public string Url
			{
				get { return GetValue<string>("Url", null); }
				set { SetValue("Url", value); }
			}


			/// <summary>
			/// Copies Url as well as status and texts from the serviced www, after the same
			/// assertion.
			/// </summary>
			public static RequestComplete Create(int requestId, LgWww www)
			{
				RequestComplete message = CreateMessage<RequestComplete>();
				DebugAssert(www != null && www.bWasServiced, "Invalid www passed to RequestComplete");

				message.RequestId = requestId;
				message.Url = www.Url;
				message.StatusCode = www.StatusCode;
				message.TextResultString = www.TextResultString;
				message.ErrorString = www.ErrorString;

				return message;
			}
		}
	}

	public static class NodeServerManagerMessages
	{
		public abstract class LgNodeServerManagerMessage : LgFsmMessage
		{
			protected LgNodeServerManagerMessage() { }
		}
		public class FatalError : LgNodeServerManagerMessage
		{
			public FatalError() { }

			public string ErrorMessage
			{
				get { return GetValue<string>("ErrorMessage", null); }
				set { SetValue("ErrorMessage", value); }
			}

			/// <summary>
			/// Reads ServerErrorCodes.None when no code was stored.
			/// </summary>
			public ILgNodeServerManager.ServerErrorCodes ErrorCode
			{
				get { return GetValue("ErrorCode", ILgNodeServerManager.ServerErrorCodes.None); }
				set { SetValue("ErrorCode", value); }
			}

			public static FatalError Create(string errorMessage, ILgNodeServerManager.ServerErrorCodes errorCode)
			{
				FatalError message = CreateMessage<FatalError>();

				message.ErrorMessage = errorMessage;
				message.ErrorCode = errorCode;

				return message;
			}
		}

		public class StreamingData : LgNodeServerManagerMessage
		{
			public StreamingData() { }

			public int RequestId
			{
				get { return GetValue("RequestId", -1); }
				set { SetValue("RequestId", value); }
			}

			public string Text
			{
				get { return GetValue<string>("Text", null); }
				set { SetValue("Text", value); }
			}

			public static StreamingData Create(int requestId, string text)
			{
				StreamingData message = CreateMessage<StreamingData>();

				message.RequestId = requestId;
				message.Text = text;

				return message;
			}
		}

		/// <summary>
		/// Each Create overload fills exactly one of Payload, PublicData or ErrorMessage; the other
		/// two stay unset.
		/// </summary>
		public class RequestComplete : LgNodeServerManagerMessage
		{
			public RequestComplete() { }

			public int RequestId
			{
				get { return GetValue("RequestId", -1); }
				set { SetValue("RequestId", value); }
			}

			/// <summary>
			/// Stored under the "Success" key; it reads false when unset.
			/// </summary>
			public bool ServerResponded
			{
				get { return GetValue("Success", false); }
				set { SetValue("Success", value); }
			}

			public ILgNodeServerManager.PayloadData Payload
			{
				// Payload and PublicData are child nodes rather than scalar values, so they go
				// through GetNode and SetNode.
				get { return GetNode<ILgNodeServerManager.PayloadData>("Payload"); }
				set { SetNode("Payload", value); }
			}

			public LgJsonDictionary PublicData
			{
				get { return GetNode<LgJsonDictionary>("PublicData"); }
				set { SetNode("PublicData", value); }
			}

			public string ErrorMessage
			{
				get { return GetValue<string>("ErrorMessage", null); }
				set { SetValue("ErrorMessage", value); }
			}

			public string Url
			{
				get { return GetValue<string>("Url", null); }
				set { SetValue("Url", value); }
			}

			public static RequestComplete Create(int requestId, bool bSuccess, string url, LgJsonDictionary data)
			{
				RequestComplete message = CreateMessage<RequestComplete>();

				message.RequestId = requestId;
				message.ServerResponded = bSuccess;
				message.PublicData = data;
				message.Url = url;

				return message;
			}

			/// <summary>
			/// Same as the dictionary overload, except that the result is stored as Payload and
			/// PublicData stays unset.
			/// </summary>
			public static RequestComplete Create(int requestId, bool bSuccess, string url, ILgNodeServerManager.PayloadData payload)
			{
				RequestComplete message = CreateMessage<RequestComplete>();

				message.RequestId = requestId;
				message.ServerResponded = bSuccess;
				message.Payload = payload;
				message.Url = url;

				return message;
			}

			/// <summary>
			/// The caller supplies the bSuccess flag here as well, so an error message may still
			/// report that the server responded.
			/// </summary>
			public static RequestComplete CreateError(int requestId, bool bSuccess, string url, string error)
			{
				RequestComplete message = CreateMessage<RequestComplete>();

				message.RequestId = requestId;
				message.ServerResponded = bSuccess;
				message.ErrorMessage = error;
				message.Url = url;

				return message;
			}

		}
	}

	public static class ParseManagerMessages
	{
		public abstract class LgParseManagerMessage : LgFsmMessage
		{
			protected LgParseManagerMessage() { }
		}
		public class LoginResult : LgParseManagerMessage
		{
			public LoginResult() { }

			public bool Success
			{
				get { return GetValue("Success", false); }
				set { SetValue("Success", value); }
			}

			public string ErrorMessage
			{
				// Defaults to an empty string, unlike the null defaults of the request error
				// entries.
				get { return GetValue("ErrorMessage", string.Empty); }
				set { SetValue("ErrorMessage", value); }
			}

			public static LoginResult Create(bool bSuccess, string errorMessage)
			{
				LoginResult message = CreateMessage<LoginResult>();

				message.Success = bSuccess;
				message.ErrorMessage = errorMessage;

				return message;
			}
		}
	}

	public static class WebplayerManagerMessages
	{
		public abstract class LgWebplayerManagerMessage : LgFsmMessage
		{
			protected LgWebplayerManagerMessage() { }
		}
		public class RequestComplete : LgWebplayerManagerMessage
		{
			public RequestComplete() { }

			public int RequestId
			{
				get { return GetValue("RequestId", -1); }
				set { SetValue("RequestId", value); }
			}

			/// <summary>
			/// The raw result string reads null when unset.
			/// </summary>
			public string Result
			{
				get { return GetValue<string>("Result", null); }
				set { SetValue("Result", value); }
			}

			public static RequestComplete Create(int requestId, string result)
			{
				RequestComplete message = CreateMessage<RequestComplete>();
				message.RequestId = requestId;
				message.Result = result;

				return message;
			}
		}

		public class JsMessage : LgWebplayerManagerMessage
		{
			public JsMessage() { }

			public string Message
			{
				get { return GetValue<string>("Message", null); }
				set { SetValue("Message", value); }
			}

			public string Result
			{
				get { return GetValue<string>("Result", null); }
				set { SetValue("Result", value); }
			}

			/// <summary>
			/// Message and Result are separate keys, so the order in which they are set has no
			/// effect.
			/// </summary>
			public static JsMessage Create(string message, string result)
			{
				JsMessage msg = CreateMessage<JsMessage>();
				msg.Result = result;
				msg.Message = message;

				return msg;
			}
		}
	}

	/// <summary>
	/// Base for every message. Its state is only the keyed dictionary it inherits, plus the sender
	/// and receiver entries.
	/// </summary>
	public class LgFsmMessage : LgJsonDictionary
	{
		/// <summary>
		/// Gives each instance its own empty dictionary with CREATABLE permission, so no two
		/// messages share entries.
		/// </summary>
		protected LgFsmMessage()
		{
			json = new Dictionary<string, Object>();
			permissions = Permissions.CREATABLE;
		}

		public int SendersInstanceId
		{
			// Stored under "SendersUniqueId" and reads 0 when unset.
			get { return GetValue("SendersUniqueId", 0); }
			set { SetValue("SendersUniqueId", value); }
		}

		/// <summary>
		/// A dictionary used as a set: its keys are receiver ids as decimal strings, and each value
		/// is true.
		/// </summary>
		public LgJsonDictionary ReceiversInstanceIds
		{
			get { return GetNode<LgJsonDictionary>("ReceiversInstanceIds"); }
			set { SetNode("ReceiversInstanceIds", value); }
		}
		
		/// <summary>
		/// The single construction path every Create uses; the new() constraint is what lets the
		/// public parameterless constructors be called.
		/// </summary>
		protected static T CreateMessage<T>() where T : LgJsonNode, new()
		{
			return LgJsonNode.Create<T>(Permissions.CREATABLE);
		}

		/// <summary>
		/// An empty receiver set means every instance accepts the message. For example, with
		/// receivers {"5": true}, IsReceiver(5) returns true and IsReceiver(7) returns false.
		/// </summary>
		public bool IsReceiver(int instanceId)
		{
			bool bIsReceiver = true;
			if (ReceiversInstanceIds.Count > 0)
			{
				//This message is private, check to see if its meant for us
				bIsReceiver = ReceiversInstanceIds.Contains(instanceId.ToString());
			}

			return bIsReceiver;
		}

		public void AddReceiver(int instanceId)
		{
			// Writes the id's string form as a key, so adding the same id twice writes the same
			// key again.
			ReceiversInstanceIds.SetObjectValue(instanceId.ToString(), true);
		}

		/// <summary>
		/// Carries only an integer Id, which reads 0 when unset.
		/// </summary>
		public class GenericMessage : LgFsmMessage
		{
			public GenericMessage( ) {}
			public int Id
			{
				get { return GetValue("Id", 0); }
				set { SetValue("Id", value); }
			}

			public static GenericMessage Create(int id)
			{
				GenericMessage message = CreateMessage<GenericMessage>();
				message.Id = id;
				return message;
			}
		}
	}



	public static class ApplicationMessages
	{
		public abstract class LgApplicationMessage : LgFsmMessage
		{
			protected LgApplicationMessage() { }
		}
		public class SceneLoaded : LgApplicationMessage
		{
			public SceneLoaded() { }

			public string SceneName
			{
				// SceneName is stored under the "Filename" key.
				get { return GetValue("Filename", string.Empty); }
				set { SetValue("Filename", value); }
			}

			public static SceneLoaded Create(string scenename)
			{
				SceneLoaded message = CreateMessage<SceneLoaded>();
				message.SceneName = scenename;

				return message;
			}
		}

		public class ApplicationPaused : LgApplicationMessage
		{
			public ApplicationPaused() { }

			public bool IsPaused
			{
				// Reads false when unset.
				get { return GetValue("IsPaused", false); }
				set { SetValue("IsPaused", value); }
			}

			public static ApplicationPaused Create(bool bPaused)
			{
				ApplicationPaused message = CreateMessage<ApplicationPaused>();
				message.IsPaused = bPaused;

				return message;
			}
		}

		/// <summary>
		/// Has no entries of its own; receivers act on the message type alone, as they do for the
		/// next three types.
		/// </summary>
		public class EngineParamsLoaded : LgApplicationMessage
		{
			public EngineParamsLoaded() { }

			public static EngineParamsLoaded Create()
			{
				EngineParamsLoaded message = CreateMessage<EngineParamsLoaded>();

				return message;
			}
		}

		public class PreloadComplete : LgApplicationMessage
		{
			public PreloadComplete() { }

			public static PreloadComplete Create()
			{
				PreloadComplete message = CreateMessage<PreloadComplete>();

				return message;
			}
		}

		public class CreatingMainFsm : LgApplicationMessage
		{
			public CreatingMainFsm() { }

			public static CreatingMainFsm Create()
			{
				CreatingMainFsm message = CreateMessage<CreatingMainFsm>();

				return message;
			}
		}

		public class ShuttingDown : LgApplicationMessage
		{
			public ShuttingDown() { }

			public static ShuttingDown Create()
			{
				ShuttingDown message = CreateMessage<ShuttingDown>();

				return message;
			}
		}

		public class ApplicationError : LgApplicationMessage
		{
			public ApplicationError() { }

			public string ErrorMessage
			{
				get { return GetValue("ErrorMessage", string.Empty); }
				set { SetValue("ErrorMessage", value); }
			}

			public string Callstack
			{
				get { return GetValue("Callstack", string.Empty); }
				set { SetValue("Callstack", value); }
			}

			/// <summary>
			/// The callstack defaults to an empty string, which matches what the getter returns
			/// when the entry is missing.
			/// </summary>
			public static ApplicationError Create(string errorMessage, string callstack="")
			{
				ApplicationError message = CreateMessage<ApplicationError>();
				message.ErrorMessage = errorMessage;
				message.Callstack = callstack;

				return message;
			}
		}

		/// <summary>
		/// Internal, so it can be created and seen only inside its own assembly.
		/// </summary>
		internal class BeforeFrameUpdate : LgApplicationMessage
		{
			public BeforeFrameUpdate() { }

			public static BeforeFrameUpdate Create()
			{
				return CreateMessage<BeforeFrameUpdate>();
			}
		}
	}


}
}
