/*
 * Forwards a string message received by this Unity component to its assigned webplayer manager,
 * unless that manager is unset or already destroyed.
 */
using UnityEngine;


namespace BelviMex
{
    class LgJavascriptMessageRouter : MonoBehaviour
    {
        public WebplayerManager.LgWebplayerManagerImpementation _WebmanagerInstance;

        public void DoReceiveJavascriptCallback(string message)
        {
            if (_WebmanagerInstance != null && !_WebmanagerInstance.WasDestroyed())
            {
                _WebmanagerInstance.ProcessJsMessage(message);
            }
        }


    }

}
