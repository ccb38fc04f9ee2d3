/*
 * Shows or hides particle effects on the UI screen, and rings bells at random intervals while they
 * are shown. Create keeps one instance in Bbh.ChristmasEffectsFsm. The constructor enters
 * InitState, which instantiates the prefab, gathers its particle systems, turns them off and moves
 * to IdleState. ShowEffects sets a flag, and IdleState polls that flag every frame to start or
 * stop the particles and to time the bells. Destroy removes the prefab, clears the singleton slot
 * and broadcasts that the screen closed.
 */
using System.Collections.Generic;
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
    public class BbhChristmasEffectsFsm : LgFsm
    {
        /// <summary>
        /// Found by UID after the prefab is instantiated; Destroy removes this object, not the
        /// value that InstantiatePrefab returned.
        /// </summary>
        private GameObject _MainPrefab;
        /// <summary>
        /// Filled once in InitState and never cleared; holds one entry per direct child of
        /// _MainPrefab that has a ParticleSystem.
        /// </summary>
        private List<ParticleSystem> _Systems = new List<ParticleSystem>();

        private BbhChristmasEffectsFsm()
        {
                SwapState(new InitState());
        }

            /// <summary>
            /// Returns the stored instance if there is one, so repeated calls never build a second
            /// screen; Destroy clears the slot, so the next call builds a new one.
            /// </summary>
            public static BbhChristmasEffectsFsm Create()
            {
                if (Bbh.ChristmasEffectsFsm == null) {
                    Bbh.ChristmasEffectsFsm = new BbhChristmasEffectsFsm();
                }
                return Bbh.ChristmasEffectsFsm;
            }

            private bool bDoShowEffects = false;

            public void ShowEffects(bool bShow) 
            {
                // IdleState reads this flag every frame. The loop below only switches emission and
                // never calls Play; Play is called when IdleState turns the effects on.
                this.bDoShowEffects = bShow;
                for (int i = 0; i <  this._Systems.Count; i++) {
                    this._Systems[i].enableEmission = bShow;
                }
            }

            public override void Destroy()
            {
                base.Destroy();
                UnityEngine.Object.Destroy(_MainPrefab);
                AssetManager.NotifyAssetsDeleted();
                Bbh.ChristmasEffectsFsm = null;
                
                BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhChristmasEffectsFsm>(), false));
            }


            private class BaseState : LgNguiFsmState<BbhChristmasEffectsFsm>
            {
                public BaseState() { }


                protected void EnableParticles(bool enable)
                {
                    for (int i = 0; i <  parentFsm._Systems.Count; i++) {
                        parentFsm._Systems[i].enableEmission = enable;
                        if (enable)
                        {
                            parentFsm._Systems[i].Play();
                        }

                    }
                }
            }
            private class InitState : BaseState
            {
                public InitState() { }
                protected override void EnterState()
                {
                    //create prefab
                    UnityEngine.Object prefabObj = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "Christmas", typeof(GameObject));

                    GameObject go = AssetManager.InstantiatePrefab(prefabObj);
                    go.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one;

                    int layer = LayerMask.NameToLayer("GUI_Engine");
                    NGUITools.SetLayer(go, layer);
            
                    parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1448034455);
                    // Only direct children are checked, so a ParticleSystem on a deeper descendant
                    // is never controlled by this class.
                    for (int i = 0; i <  parentFsm._MainPrefab.transform.childCount; i++) {
                        if(parentFsm._MainPrefab.transform.GetChild(i).GetComponent<ParticleSystem>() != null)
                        {
                            parentFsm._Systems.Add(parentFsm._MainPrefab.transform.GetChild(i).GetComponent<ParticleSystem>());
                        }
                    }

                    EnableParticles(false);
                    // IdleState starts with bEffectsEnabled false, so if ShowEffects(true) was
                    // already called, its first frame turns the particles on.
                    SwapState(new IdleState());
                }
            }

            private class IdleState : BaseState
            {
                private bool bEffectsEnabled = false;
                private float bellDelta = 0f;
                private float nextDelay = 0f;
                public IdleState() { }
                protected override void EnterState() { }
                protected override void FrameUpdate()
                {
                    if(parentFsm.bDoShowEffects)
                    {
                        if(!bEffectsEnabled)
                        {
                            EnableParticles(true);
                            bEffectsEnabled = true;
                        }
                        bellDelta += Time.deltaTime;
                        // nextDelay starts at 0, so the bells ring on the first frame the effects
                        // are shown and then every 15 to 20 seconds of shown time. Time spent
                        // hidden is not counted, because bellDelta only grows inside this branch.
                        if (bellDelta > nextDelay) 
                        {
                            bellDelta = 0f;
                            nextDelay = LgRandom.RandomFloat(15f, 20f);
                            Bbh.SoundPlayer.ChristmasBells();
                            Bbh.SoundPlayer.ChangeVolume_MenuMusic(0.075f);
                        }

                    }else
                    {
                        if(bEffectsEnabled)
                        {
                            EnableParticles(false);
                            bEffectsEnabled = false;
                        }
                    }                
                }
            }


            private class AnimatingOutState : BaseState
            {
                public AnimatingOutState() { }
                protected override void EnterState()
                {
                    parentFsm.Destroy();
                }
            }
    }
}
