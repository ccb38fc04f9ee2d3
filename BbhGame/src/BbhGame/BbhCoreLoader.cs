/*
 * Links the life of the game core to this component: enabling it creates the core on its
 * GameObject with BbhMainFsm as the state machine type, and disabling it destroys the core. A
 * static helper also turns the smoothed frame rate into a screen scale.
 */
using UnityEngine;

namespace BbhGame 
{
    public class BbhCoreLoader : MonoBehaviour
    {
        void OnEnable()
        {
            string bundleClassReferences = typeof(BundleClassReferences).ToString();
            BelviMex.LgCoreLoader.CreateCore(gameObject, typeof(BbhGame.BbhMainFsm));
            Debug.Log("Core created!");
        }

        void OnDisable()
        {
            BelviMex.LgCoreLoader.DestroyCore();
            Debug.Log("Core destroyed!");
        }


        /// <summary>
        /// Scales the screen down from the current frame rate when performance drops below 30 fps.
        /// </summary>
        /// <returns>100% - 50%</returns>
        public static float CalcScreenScaler()
        {
            float currentFps = 1.0f / Time.smoothDeltaTime;

            float screenScaler = 1.0f;
            if (currentFps < 30)
            {
                // For example, 20 fps gives 0.8 and 12.5 fps gives 0.5, while any rate from 25 to
                // 30 fps gives more than 1 and is clamped back to 1.
                screenScaler = currentFps / 20.0f * 0.8f;
                screenScaler = Mathf.Clamp(screenScaler, 0.5f, 1);
            }

            return screenScaler;
        }
    }
}
