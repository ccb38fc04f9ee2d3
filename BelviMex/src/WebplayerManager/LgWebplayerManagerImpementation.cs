/*
 * Bridges Unity and page JavaScript: at construction it injects a support script, tells the page
 * the name of the core game object and attaches a router component there. Outgoing calls go
 * through Application.ExternalCall; calls that expect a reply get a request id stored in
 * _PendingRequests together with the FSM to notify. Replies arrive as JSON in ProcessJsMessage,
 * which sends a RequestComplete for numeric receivers or a JsMessage for named ones. The internal
 * InitState uses this path to ask for the browser name and version before moving to WorkingState.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using UnityEngine; 
using BelviMex.CoreClasses;
using BelviMex.WebplayerManager;
namespace BelviMex.WebplayerManager {
	/// <summary>
	/// Interface to the Webplayer. 
	/// </summary>
	internal class LgWebplayerManagerImpementation : ILgWebplayerManager	
	{
		/// <summary>
		/// Open requests by id, each with the FSM to notify; an entry is removed on its first reply
		/// unless bKeepOpen is set.
		/// </summary>
		private Dictionary<int, PendingJsRequest> _PendingRequests;
		/// <summary>
		/// Named receivers keyed by message string; they are never removed here, and Dictionary.Add
		/// throws if the same name is added twice.
		/// </summary>
		private Dictionary<string, PendingJsRequest> _JsMessageRecievers;
		private int _UniqueRequestId;

		/// <summary>
		/// Defines the page functions this class calls by name, such as LgAlert, LgPrompt,
		/// LgDebugLog and LgGetBrowser, plus LgSendMessageToCore, which posts JSON with Receiver
		/// and Message keys to DoReceiveJavascriptCallback on the object named by
		/// CoreLoaderGameObject.
		/// </summary>
		private readonly string DEFAULT_LGJS_SUPPORT = "function LgGetUnity(){return UnityObject2.instances[0].getUnity()}function LgSendMessageToCore(e,r){var n=new Object;n.Receiver=r,n.Message=e,LgGetUnity().SendMessage(CoreLoaderGameObject,\"DoReceiveJavascriptCallback\",JSON.stringify(n))}function LgAlert(e){alert(e)}function LgDebugLog(e){console&&console.log(e)}function LgDebugWarn(e){console&&console.warn(e)}function LgDebugError(e){console&&console.error(e)}function LgPrompt(e,r,n){var o=prompt(e,r);return LgSendMessageToCore(o,n),o}function LgGetBrowser(e){var r,n=navigator.userAgent,o=n.match(/(opera|chrome|safari|firefox|msie|trident(?=\\/))\\/?\\s*(\\d+)/i)||[],a=null;0!=o.length&&(/trident/i.test(o[1])&&(r=/\\brv[ :]+(\\d+)/g.exec(n)||[],a=\"IE \"+(r[1]||\"\")),\"Chrome\"===o[1]&&(r=n.match(/\\bOPR\\/(\\d+)/),null!=r&&(a=\"Opera \"+r[1])),o=o[2]?[o[1],o[2]]:[navigator.appName,navigator.appVersion,\"-?\"],null!=(r=n.match(/version\\/(\\d+)/i))&&o.splice(1,1,r[1]),a||(a=o[0])),a||(a=\"Undefined: \"+navigator.userAgent),LgSendMessageToCore(a,e)}function LgGetBrowserVersion(e){var r,n=navigator.userAgent,o=n.match(/(opera|chrome|safari|firefox|msie|trident(?=\\/))\\/?\\s*(\\d+)/i)||[];/trident/i.test(o[1])&&(r=/\\brv[ :]+(\\d+)/g.exec(n)||[],LgSendMessageToCore(\"IE \"+(r[1]||\"\"),e)),\"Chrome\"===o[1]&&(r=n.match(/\\bOPR\\/(\\d+)/),null!=r&&LgSendMessageToCore(\"Opera \"+r[1],e)),o=o[2]?[o[1],o[2]]:[navigator.appName,navigator.appVersion,\"-?\"],null!=(r=n.match(/version\\/(\\d+)/i))&&o.splice(1,1,r[1]),LgSendMessageToCore(o[1],e)}var CoreLoaderGameObject=null;LgDebugLog(\"LgWebJavascript Loaded!\");";

		private readonly string DEFAULT_LGJS_SUPPORT_WEBGL = "function LgSendMessageToCore(e,r){var o=new Object;o.Receiver=r,o.Message=e,SendMessage(CoreLoaderGameObject,\"DoReceiveJavascriptCallback\",JSON.stringify(o))}function LgAlert(e){alert(e)}function LgDebugLog(e){console&&console.log(e)}function LgDebugWarn(e){console&&console.warn(e)}function LgDebugError(e){console&&console.error(e)}function LgPrompt(e,r,o){var n=prompt(e,r);return LgSendMessageToCore(n,o),n}function LgGetBrowser(e){var r,o=navigator.userAgent,n=o.match(/(opera|chrome|safari|firefox|msie|trident(?=\\/))\\/?\\s*(\\d+)/i)||[],a=null;0!=n.length&&(/trident/i.test(n[1])&&(r=/\\brv[ :]+(\\d+)/g.exec(o)||[],a=\"IE \"+(r[1]||\"\")),\"Chrome\"===n[1]&&(r=o.match(/\\bOPR\\/(\\d+)/),null!=r&&(a=\"Opera \"+r[1])),n=n[2]?[n[1],n[2]]:[navigator.appName,navigator.appVersion,\"-?\"],null!=(r=o.match(/version\\/(\\d+)/i))&&n.splice(1,1,r[1]),a||(a=n[0])),a||(a=\"Undefined: \"+navigator.userAgent),LgSendMessageToCore(a,e)}function LgGetBrowserVersion(e){var r,o=navigator.userAgent,n=o.match(/(opera|chrome|safari|firefox|msie|trident(?=\\/))\\/?\\s*(\\d+)/i)||[];/trident/i.test(n[1])&&(r=/\\brv[ :]+(\\d+)/g.exec(o)||[],LgSendMessageToCore(\"IE \"+(r[1]||\"\"),e)),\"Chrome\"===n[1]&&(r=o.match(/\\bOPR\\/(\\d+)/),null!=r&&LgSendMessageToCore(\"Opera \"+r[1],e)),n=n[2]?[n[1],n[2]]:[navigator.appName,navigator.appVersion,\"-?\"],null!=(r=o.match(/version\\/(\\d+)/i))&&n.splice(1,1,r[1]),LgSendMessageToCore(n[1],e)}var CoreLoaderGameObject=null;";

		internal LgWebplayerManagerImpementation()
		{
			if(LgBaseClass.IsWeb()){
				InjectJavascript(DEFAULT_LGJS_SUPPORT);	
			}else if(LgBaseClass.IsWebGL()){
				InjectJavascript(DEFAULT_LGJS_SUPPORT_WEBGL);	
			}

            Browser = string.Empty;
            if(LgBaseClass.IsEditor())
                Browser = "Editor";

            // Must follow the injection, since the script declares CoreLoaderGameObject as null;
            // this sets it to the core object's name so replies reach that object.
            Application.ExternalEval("CoreLoaderGameObject=\"" + LgCoreLoader.GetCoreGameObject().name + "\";");

            LgJavascriptMessageRouter jsRouter = LgCoreLoader.GetCoreGameObject().AddComponent<LgJavascriptMessageRouter>();
            jsRouter._WebmanagerInstance = this;

            _UniqueRequestId = 777;
			// The dictionaries are created before the state swap, because InitState pushes a
			// pending request when it enters.
			_PendingRequests = new Dictionary<int, PendingJsRequest>();
			_JsMessageRecievers = new Dictionary<string, PendingJsRequest>();

			if(LgBaseClass.IsWeb() || LgBaseClass.IsWebGL()){
                // Browser logging is skipped in the editor; LogToBrowser itself forwards only on
                // the web player, not WebGL.
                if(!LgBaseClass.IsEditor())
				    LgDebug.AddDebugLogListener(LogToBrowser);
			}			

			this.SwapState(new InitState());
		}

		public override void DoDestroy()
		{
			Destroy();
			_PendingRequests = null;
			_JsMessageRecievers = null;
		}

		/// <summary>
		/// Maps Unity log types onto the page's console functions; only errors, asserts and
		/// exceptions carry the stack trace.
		/// </summary>
		public void LogToBrowser(string message, string stackTrace, LogType type)
		{	
			if(LgBaseClass.IsWeb()){
				if(type == LogType.Error ||
				type == LogType.Assert ||
				type == LogType.Exception){
					CallJavascript("LgDebugError", message+ " \n=== STACKTRACE: \n" + stackTrace);
				}
				else if(type == LogType.Warning){
					CallJavascript("LgDebugWarn", message);
				}else{
					CallJavascript("LgDebugLog", message);
				}
			}
			
		}

		public override void InjectJavascript(string script)
		{			
			Application.ExternalEval(script);
		}

		public override void CallJavascript(string methodName, params object[] args)
		{	
			Application.ExternalCall(methodName, args);
		}

		/// <summary>
		/// The request id is put in front of the caller's arguments, so the page function must take
		/// it first and reply with it as the receiver: args ("a") with next id 777 calls
		/// methodName(777, "a") and returns 777.
		/// </summary>
		public override int CallJavascriptWithCallback(string methodName, int fsmId, params object[] args)
		{		
			List<object> list = new List<object>(args);
			int uniqueRequestId = PushPendingRequest(fsmId);
			list.Insert(0, uniqueRequestId);

            Application.ExternalCall(methodName, list.ToArray());            
			
			return uniqueRequestId;
		}

		public override void AddJsMessageReceiver(string message, int receiverId)
		{
			PendingJsRequest request = new PendingJsRequest(receiverId);
			request.bKeepOpen = true;
			_JsMessageRecievers.Add(message, request);
		}

		public override void BrowserAlertDialog(string content)
		{			
			CallJavascript("LgAlert", content);
		}

		public override void BrowserPromptDialog(string promptMessage, string defaultText, int recieverId)
		{			
			// Here the request id goes last, matching LgPrompt's third parameter, and the prompt's
			// result returns as a RequestComplete to recieverId.
			CallJavascript("LgPrompt", promptMessage, defaultText, PushPendingRequest(recieverId));
		}

		public override int AddPersistentListener(int fsmId)
		{
			// The entry stays after each reply until KeepCallbackOpen(id, false) clears the flag;
			// the next reply after that removes it.
			int nRequestId = PushPendingRequest(fsmId);
			_PendingRequests[nRequestId].bKeepOpen = true;
			return nRequestId;
		}

		internal void ProcessJsMessage(string msgJson)
		{
			if(!string.IsNullOrEmpty(msgJson)){
                LgJsonDictionary jsonDict = LgJsonNode.CreateFromJsonString<LgJsonDictionary>(msgJson, LgJsonNode.Permissions.READONLY, true);
				string receiver = jsonDict.GetValue<string>("Receiver", string.Empty);
				double parseRes;
				// A numeric Receiver means a request id from PushPendingRequest; anything else is
				// a receiver name. Receiver 777 with Message "Chrome" finds request 777, removes
				// it unless kept open and sends RequestComplete(777, "Chrome") to its FSM.
				if(double.TryParse(receiver, out parseRes)){
					int nRequestId = jsonDict.GetValue<int>("Receiver", -1);
					string result = jsonDict.GetValue<string>("Message", null);
					
					// -1 and null are the defaults returned when the keys are missing, so either
					// means the message could not be decoded.
					if(nRequestId != -1 && result != null){
						PendingJsRequest jsRequest = null;
                        if(_PendingRequests.TryGetValue(nRequestId, out jsRequest) ){							
							if(!jsRequest.bKeepOpen)
								_PendingRequests.Remove(nRequestId);

							SendMessage(LgFsmMessages.WebplayerManagerMessages.RequestComplete.Create(nRequestId, result), jsRequest.fsmCaller);
						}
						else{
							LgBaseClass.LogError("Couldnt locate request: " + nRequestId);
						}
					}else{
						LgBaseClass.LogError("Decode problem with: " + jsonDict.Serialize());
					}
				}else{
					// Names with no registered receiver are dropped without a log.
					if(_JsMessageRecievers.ContainsKey(receiver)){
						SendMessage(LgFsmMessages.WebplayerManagerMessages.JsMessage.Create(receiver, jsonDict.GetValue<string>("Message", null)), _JsMessageRecievers[receiver].fsmCaller);
					}
				}
			}
		}

		public override void KeepCallbackOpen(int requestId, bool open)
		{
			PendingJsRequest request = null;
			if(_PendingRequests.TryGetValue(requestId, out request)){
				request.bKeepOpen = open;	
			}
		}

        private int PushPendingRequest(int fsmId)
        {
            // Post-increment: the first id is 777, then 778, so ids are not reused within one
            // instance.
            int nRequestId = _UniqueRequestId++;
            _PendingRequests.Add(nRequestId, new PendingJsRequest(fsmId));
            return nRequestId;
        }

		//---- STATES&CLASSES --------//
		private class PendingJsRequest{
			public int fsmCaller;
			public bool bKeepOpen;

			public PendingJsRequest(int fsmId){
				fsmCaller = fsmId;
				bKeepOpen = false;
			}
		}

		/// <summary>
		/// Runs the startup exchange: ask for the browser name, store the reply and ask for the
		/// version, then switch to WorkingState on the second reply. Both requests carry the
		/// manager's own InstanceId, so RequestComplete comes back to this FSM.
		/// </summary>
		private class InitState : LgFsmState<LgWebplayerManagerImpementation>
		{
			public InitState() : base() { }			

			protected override void EnterState()
			{
				AddMessageHandler<LgFsmMessages.WebplayerManagerMessages.RequestComplete>(GetBrowser);
				parentFsm.CallJavascript("LgGetBrowser", parentFsm.PushPendingRequest(parentFsm.InstanceId));
			}

			private void GetBrowser(LgFsmMessages.WebplayerManagerMessages.RequestComplete obj){
				parentFsm.Browser = obj.Result;

				AddMessageHandler<LgFsmMessages.WebplayerManagerMessages.RequestComplete>(GetBrowserVersion, true);
                parentFsm.CallJavascript("LgGetBrowserVersion", parentFsm.PushPendingRequest(parentFsm.InstanceId));
            }

            private void GetBrowserVersion(LgFsmMessages.WebplayerManagerMessages.RequestComplete obj)
            {
                parentFsm.BrowserVersion = obj.Result;
                SwapState(new WorkingState());
            }
        }

		/// <summary>
		/// Registers no handlers; the manager stays here once both browser values are set.
		/// </summary>
		private class WorkingState : LgFsmState<LgWebplayerManagerImpementation>
		{
			public WorkingState() : base() { }          
        }
	}
}
