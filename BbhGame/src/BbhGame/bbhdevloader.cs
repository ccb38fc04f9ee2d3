/*
 * Uses the same lifecycle as BbhCoreLoader, creating the core on enable and destroying it on
 * disable, but starts the core with BbhDevMenuFsm instead.
 */
using UnityEngine;

namespace BbhGame 
{
    public class BbhDevLoader : MonoBehaviour
    {
        void OnEnable()
        {
            BelviMex.LgCoreLoader.CreateCore(gameObject, typeof(BbhGame.BbhDevMenuFsm));
            Debug.Log("Core created!");
        }

        void OnDisable()
        {
            BelviMex.LgCoreLoader.DestroyCore();
            Debug.Log("Core destroyed!");
        }
    }
}
