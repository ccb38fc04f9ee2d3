/*
 * Loads a Halloween prefab from an asset bundle under the UI screen root, then turns its particle
 * systems and a cobweb panel fade on or off as requested. One shared instance lives in
 * Bbh.HalloweenEffectsFsm, and Create builds it only when none exists. The constructor enters
 * InitState, which instantiates the prefab, caches the main object, the cobweb panel and the
 * particle systems, silences the particles and hands over to IdleState. ShowEffects only stores a
 * flag, and IdleState polls that flag each frame, acting only when it differs from what is shown.
 * Destroy frees the prefab, clears the shared reference and broadcasts ScreenClosed.
 */
using System;
using static BbhGame.BbhFsmMessages.Gui;
using static BbhGame.BbhGuiAnimBank;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using UnityEngine;

namespace BbhGame
{
    public class BbhHalloweenEffectsFsm : LgFsm
    {
        /// <summary>
        /// Requested visibility: written by ShowEffects and read by IdleState every frame. It
        /// starts false, so nothing shows until it is asked for.
        /// </summary>
        bool bDoShowEffects;
        GameObject _MainPrefab;
        ParticleSystem[] _pSystems;
        GameObject _CobwebPanel;

        /// <summary>
        /// Private, so instances come only through Create, which keeps the single shared reference
        /// in step.
        /// </summary>
        BbhHalloweenEffectsFsm()
        {
            SwapState(new InitState());
        }

        /// <summary>
        /// A second call returns the same object while the first is alive; after Destroy has nulled
        /// the reference, the next call builds a fresh one.
        /// </summary>
        public static BbhHalloweenEffectsFsm Create()
        {
            if (Bbh.HalloweenEffectsFsm == null)
            {
                Bbh.HalloweenEffectsFsm = new BbhHalloweenEffectsFsm();
            }

            return Bbh.HalloweenEffectsFsm;
        }

        public void ShowEffects(bool bShow)
        {
            bDoShowEffects = bShow;
        }

        public override void Destroy()
        {
            base.Destroy();

            UnityEngine.Object.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();

            // Cleared after the prefab is destroyed so that a later Create starts over with
            // InitState instead of returning a dead instance.
            Bbh.HalloweenEffectsFsm = null;

            // Let the parent FSM know we're done.
            BroadcastMessage(
                ScreenClosed.Create(GetDefaultName<BbhHalloweenEffectsFsm>())
            );
        }

        class BaseState : LgNguiFsmState<BbhHalloweenEffectsFsm>
        {
            /// <summary>
            /// Requires _pSystems, which InitState fills. Disabling only turns emission off and
            /// never calls Stop, while enabling also calls Play so that systems start again.
            /// </summary>
            protected void EnableParticles(bool enable)
            {
                for (int ii = 0; ii < parentFsm._pSystems.Length; ++ii)
                {
                    parentFsm._pSystems[ii].enableEmission = enable;
                    if (enable)
                    {
                        parentFsm._pSystems[ii].Play();
                    }
                }
            }
        }

        class InitState : BaseState
        {
            protected override void EnterState()
            {
                UnityEngine.Object loadedPrefab = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "Halloween", typeof(GameObject));
                GameObject mainObject = AssetManager.InstantiatePrefab(loadedPrefab);
                // Parent first, then reset the local transform, so the effects sit at the screen
                // root's origin with no rotation and unit scale.
                mainObject.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                mainObject.transform.localPosition = Vector3.zero;
                mainObject.transform.localRotation = Quaternion.identity;
                mainObject.transform.localScale = Vector3.one;

                int guiLayer = LayerMask.NameToLayer("GUI_Engine");
                // Moves the whole instantiated hierarchy onto the GUI_Engine layer.
                NGUITools.SetLayer(mainObject, guiLayer);

                // These lookups run after instantiation because the objects they find are inside
                // the new prefab.
                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID((int)BbhGui.Id.MainPrefab);
                parentFsm._CobwebPanel = AssetManager.FindGameObjectByUID((int)BbhGui.Id.CobWebPanel);
                // Starting at alpha 0 keeps the cobweb hidden, and it lets IdleState skip a
                // fade-out when the panel was never faded in.
                parentFsm._CobwebPanel.GetComponent<AnimatedAlpha>().alpha = 0;

                // disable the particle
                parentFsm._pSystems = parentFsm._MainPrefab.GetComponentsInChildren<ParticleSystem>();

                EnableParticles(false);
                
                SwapState(new IdleState());
            }
        }

        class IdleState : BaseState
        {
            /// <summary>
            /// Per-state record of what is currently shown. It is compared with bDoShowEffects so
            /// that work happens only on a change.
            /// </summary>
            private bool bEffectsEnabled;

            protected override void EnterState()
            {
            }

            /// <summary>
            /// Example: ShowEffects(true) makes the next frame start the particles and fade the
            /// cobweb in; later frames do nothing until ShowEffects(false) stops emission and fades
            /// out.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (parentFsm.bDoShowEffects)
                {
                    if (!bEffectsEnabled)
                    {
                        EnableParticles(true);
                        bEffectsEnabled = true;
                        AnimationManager.PlayAnimation(parentFsm._CobwebPanel, Animations.Fade_In);
                    }
                }
                else
                {
                    if (bEffectsEnabled)
                    {
                        EnableParticles(false);
                        bEffectsEnabled = false;
                        
                        // Fade out only when the panel has some alpha; at 0 there is nothing to
                        // hide.
                        if (parentFsm._CobwebPanel.GetComponent<AnimatedAlpha>().alpha != 0)
                        {
                            AnimationManager.PlayAnimation(parentFsm._CobwebPanel, Animations.Fade_Out);
                        }
                    }
                }
            }
        }

        class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                parentFsm.Destroy();
            }
        }
    }
}
