using System;
using System.Collections.Generic;
using BelviMex;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The web page that hosts a web build of the game, for a GameBoot on a web platform. The game's
    /// page calls are kept in StandInEngine.ExternalCalls; the ones that ask the page something
    /// (the page's address, the browser and its version) are answered as the page's support script
    /// does, through LgSendMessageToCore (SendMessage "DoReceiveJavascriptCallback" on the core
    /// object), between frames. The address names the production app, so the login takes the
    /// production servers of the EngineParams (the stand-in's).
    /// </summary>
    internal sealed class GamePage
    {
        public string Location = "https://apps.example/YOUR_FACEBOOK_PRODUCTION_APP_ID/";
        public string Browser = "Chrome";
        public string BrowserVersion = "71";

        private readonly List<string> _Answers = new List<string>();

        private GamePage() { }

        /// <summary>Puts the engine on the web platform and opens the page; call it after GameBoot.Start, before the first frame.</summary>
        public static GamePage Open(RuntimePlatform platform = RuntimePlatform.WebGLPlayer)
        {
            GamePage page = new GamePage();
            StandInEngine.Platform = platform;
            StandInEngine.ExternalCallHandler = page.OnCall;
            return page;
        }

        /// <summary>For GameBoot.RunUntil: hands the page's answers to the game, then asks the condition.</summary>
        public Func<bool> Until(Func<bool> condition)
        {
            return () =>
            {
                Deliver();
                return condition();
            };
        }

        public void Close()
        {
            StandInEngine.ExternalCallHandler = null;
        }

        private void OnCall(string name, object[] args)
        {
            string answer = null;
            switch (name)
            {
                case "LgFbGetLocation":
                    answer = Location;
                    break;
                case "LgGetBrowser":
                    answer = Browser;
                    break;
                case "LgGetBrowserVersion":
                    answer = BrowserVersion;
                    break;
            }
            if (answer != null && args != null && args.Length > 0)
            {
                _Answers.Add("{\"Receiver\":" + args[0] + ",\"Message\":\"" + answer + "\"}");
            }
        }

        private void Deliver()
        {
            string[] answers = _Answers.ToArray();
            _Answers.Clear();
            foreach (string answer in answers)
            {
                StandInEngine.SendMessageFromPage(LgCoreLoader.GetCoreGameObject().name, "DoReceiveJavascriptCallback", answer);
            }
        }
    }
}
