/*
 * Runs a full-screen reward popup that shows a newly received gun, or a skin for it, as a small
 * state machine. The constructor records the gun and optional skin and starts InitState. InitState
 * builds the UI and waits for the shared asset bundle before placing the gun model.
 * AnimatingInState then flies the animated root to the centre, and after a fixed pause IdleState
 * moves on either to a share prompt or straight to AnimatingOutState. AnimatingOutState waits for
 * both close animations to finish and then calls Destroy, which frees the prefab, clears the
 * global slot and broadcasts that the screen closed.
 */
using UnityEngine;
using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
    public class BbhReceiveWeaponScreenFsm : LgFsm
    {
        /// <summary>
        /// Set by CloseThisScreen and polled by IdleState.FrameUpdate to start the close animation.
        /// </summary>
        bool bDoDestroyMe = false; 
        /// <summary>
        /// Passed unchanged in the ScreenClosed message sent by Destroy.
        /// </summary>
        bool bCanceled = false;

        GunModel _GunModel;
        GunSkinData.GunSkinInfo _SkinInfo;
        GunData.GunInfo _gInfo;

        GameObject _MainPrefab;
        GameObject _MainRoot;
        GameObject _Fade; 
        GameObject _AnimRoot;
        WiggleWordsHelper _WordBuilder;
        ParticleSystem _Particles_Star;
        ParticleSystem _Particles_Explode;
        GameObject _GunRoot;
        GameObject _Gun_Object;
        /// <summary>
        /// Guards SetGuns so that the gun is set up once, even though SetGuns is called every
        /// frame.
        /// </summary>
        bool _bHaveLoadedGuns;

        /// <summary>
        /// Private so that instances come only from Create; it looks up the gun data for the model
        /// before entering InitState.
        /// </summary>
        private BbhReceiveWeaponScreenFsm(GunModel gunType, GunSkinData.GunSkinInfo sInfo)
        {
            _GunModel = gunType;
            _SkinInfo = sInfo;
            _gInfo = GunData.GetGunByModel(_GunModel);
            SwapState(new InitState());
        }

        #region OPERATIONS
        
        /// <summary>
        /// Keeps at most one screen in Bbh.ReceiveWeaponScreen: while one is open, a second call
        /// returns it and ignores the new gun and skin arguments.
        /// </summary>
        public static BbhReceiveWeaponScreenFsm Create(GunModel gunType, GunSkinData.GunSkinInfo sInfo = null)
        {
            if (Bbh.ReceiveWeaponScreen == null)
            {
                Bbh.ReceiveWeaponScreen = new BbhReceiveWeaponScreenFsm(gunType, sInfo);
            }
            return Bbh.ReceiveWeaponScreen;
        }

        /// <summary>
        /// Only raises a flag; IdleState.FrameUpdate reads it on a later frame to animate out.
        /// </summary>
        public void CloseThisScreen()
        {
            bDoDestroyMe = true;
        }

        /// <summary>
        /// Destroys the instantiated prefab and clears the global slot so that the next Create
        /// builds a fresh screen, then tells listeners the screen closed.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            GameObject.Destroy(_MainPrefab);
            AssetManager.NotifyAssetsDeleted();
            Bbh.ReceiveWeaponScreen = null;
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhReceiveWeaponScreenFsm>(), bCanceled), false);
        }

        #endregion

        #region PRIVATE CLASSES

        /// <summary>
        /// Shared base that gives every state typed access to the owning machine through parentFsm.
        /// </summary>
        class BaseState : LgNguiFsmState<BbhReceiveWeaponScreenFsm>
        {
            // Put any common FSM state functions here that will be shared between all states.

            public BaseState() : base() {}
        }

        class InitState : BaseState
        {
            public InitState() : base() { }
            
            #region STATE

            protected override void EnterState()
            {
                base.EnterState();

                // Loads the screen prefab, places it under the UI root with an identity local
                // transform, and puts the whole hierarchy on the GUI_Engine layer.
                UnityEngine.Object go = AssetManager.LoadObjectFromAssetBundle(
                     "GuiMainBundle", "ReceiveWeapon", typeof(GameObject));
                GameObject obj = AssetManager.InstantiatePrefab(go);
                obj.transform.parent = BbhMainFsm._UiScreenRoot.transform;
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
                obj.transform.localScale = Vector3.one;
                NGUITools.SetLayer(obj, LayerMask.NameToLayer("GUI_Engine"));

                // These lookups assume the prefab above has just been instantiated, since the
                // elements are found by fixed ids.
                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1429901928);
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1429901929);
                // Main content and fade start fully transparent so nothing shows before
                // AnimatingInState makes them visible.
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 0;
                parentFsm._Fade = AssetManager.FindGameObjectByUID(1429901930);
                parentFsm._Fade.GetComponent<AnimatedAlpha>().alpha = 0;
                parentFsm._AnimRoot = AssetManager.FindGameObjectByUID(1429901931);
                // Parks the animated root far above the screen until WaitToStart moves it to its
                // start position.
                parentFsm._AnimRoot.transform.localPosition = new Vector3(0, 3000, 0); 

                parentFsm._GunRoot = AssetManager.FindGameObjectByUID(1435710795);

                parentFsm._Particles_Star = AssetManager.FindGameObjectByUID(1429901932).GetComponent<ParticleSystem>();
                parentFsm._Particles_Explode = AssetManager.FindGameObjectByUID(1429901933).GetComponent<ParticleSystem>();
                // Both particle systems are stopped here so they play only when the intro reaches
                // them.
                parentFsm._Particles_Star.Stop();
                parentFsm._Particles_Explode.Stop();

                // Delays the explosion particles by 0.35 seconds after WaitToStart calls Play.
                parentFsm._Particles_Explode.startDelay = 0.35f; 
                
                parentFsm._WordBuilder = AssetManager.FindGameObjectByUID(1436477406).GetComponent<WiggleWordsHelper>();
                // The skin name wins over the gun name when a skin was given; for example a skin
                // named "Camo" shows the word "CAMO!".
                if (parentFsm._SkinInfo != null)
                {
                    parentFsm._WordBuilder.Word = parentFsm._SkinInfo.DisplayName.ToUpper() + "!";
                }
                else
                {
                    parentFsm._WordBuilder.Word = parentFsm._gInfo.DisplayName.ToUpper() + "!";
                }
                parentFsm._WordBuilder.UpdateWord = true;

                // Hands per-frame control to SetGuns, which keeps polling until the shared bundle
                // is ready.
                SetFrameUpdateHandler(SetGuns);
            }

            /// <summary>
            /// Waits each frame for the shared hunt bundle; if it never loads, the screen stays in
            /// InitState. Once the bundle is loaded, it runs a single time.
            /// </summary>
            protected void SetGuns()
            {

                if (!parentFsm._bHaveLoadedGuns &&
                    BundleManager.IsBundleLoaded("BundleName_SharedHuntStuff"))
                {
                    parentFsm._bHaveLoadedGuns = true;

                    // Creates the gun model only if one does not already exist, then parents it
                    // under the gun root with an identity local transform.
                    if (parentFsm._Gun_Object == null)
                    {
                        UnityEngine.Object prefab = AssetManager.LoadObjectFromAssetBundle(
                               "BundleName_SharedHuntStuff", parentFsm._gInfo.PrefabName, typeof(GameObject));

                        parentFsm._Gun_Object = AssetManager.InstantiatePrefab(prefab);
                        // The gun uses the GUI_LevelUp layer rather than the GUI_Engine layer used
                        // by the rest of the screen.
                        NGUITools.SetLayer(parentFsm._Gun_Object, LayerMask.NameToLayer("GUI_LevelUp"));
                        parentFsm._Gun_Object.transform.parent = parentFsm._GunRoot.transform;
                        parentFsm._Gun_Object.transform.localPosition = Vector3.zero;
                        parentFsm._Gun_Object.transform.localRotation = Quaternion.identity;
                        parentFsm._Gun_Object.transform.localScale = Vector3.one;
                    }

                    // The skin is applied only when skin info was passed and the model carries a
                    // GunSetupHelper; otherwise the prefab keeps its own look.
                    if (parentFsm._SkinInfo != null)
                    {
                        GunSetupHelper setupHelper = parentFsm._Gun_Object.GetComponent<GunSetupHelper>();
                        
                        if (setupHelper != null)
                        {
                            // Builds a local-only gun node set to this model and the chosen skin
                            // id, and hands it to the helper to dress the model.
                            BbhGun.Gun gunNode = LgJsonNode.Create<BbhGun.Gun>(LgJsonNode.Permissions.Local);
                            gunNode.init(parentFsm._gInfo.GunModel);
                            
                            // If over writing with another skin, use that id, Otherwise, find the default skin by that gun

                            if (parentFsm._SkinInfo != null) 
                            {   
                                gunNode.CurrentSkin = parentFsm._SkinInfo.UniqueId;    
                            }
                            else
                            {
                                switch (parentFsm._GunModel)
                                {
                                    case GunModel.Rifle_Economy:
                                        gunNode.CurrentSkin = GunSkinData.GetSkinById("GunSkin_Rifle_Economy_Default").UniqueId;
                                        break;
                                    case GunModel.Rifle_Huntmaster:
                                        gunNode.CurrentSkin = GunSkinData.GetSkinById("GunSkin_Rifle_HuntMaster_Default").UniqueId;
                                        break;
                                    case GunModel.Rifle_Pinpoint:
                                        gunNode.CurrentSkin = GunSkinData.GetSkinById("GunSkin_Rifle_PinPoint_Default").UniqueId;
                                        break;
                                    case GunModel.Shotgun_Economy:
                                        gunNode.CurrentSkin = GunSkinData.GetSkinById("GunSkin_Shotgun_Economy_Default").UniqueId;
                                        break;
                                    case GunModel.Shotgun_Havok:
                                        gunNode.CurrentSkin = GunSkinData.GetSkinById("GunSkin_Shotgun_Havok_Default").UniqueId;
                                        break;
                                    default:
                                        break;
                                }
                            }

                            setupHelper.SetupGun(gunNode);
                        }
                    }

                    // Leaves InitState once the gun is in place, even when no skin was applied.
                    SwapState(new AnimatingInState());
                }
            }
            #endregion

        }

        class AnimatingInState : BaseState
        {
            Vector3 _StartPos;
            Vector3 _TargetPos;
            Vector3 _CurrentPos;
            float _Attenuation;

            public AnimatingInState() : base() { }

            #region STATE

            /// <summary>
            /// Shows the content, fades in the backdrop, sets the start and target points of the
            /// fly-in, and plays the level-up sound.
            /// </summary>
            protected override void EnterState()
            {
                parentFsm._MainRoot.GetComponent<AnimatedAlpha>().alpha = 1; 
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_In, false, false);
                // Default start point; when the menu HUD exists, the start is the world position
                // of a HUD element instead.
                _StartPos = new Vector3(-200, 600, 0);
                if (Bbh.MenuHudFsm != null)
                {
                    _StartPos = AssetManager.FindGameObjectByUID(1426725777).transform.position;
                }
                _TargetPos = parentFsm._MainPrefab.transform.position;
                _Attenuation = 20;
                Bbh.SoundPlayer.LevelUp(); 
                // Waits half a second before WaitToStart runs.
                DelayFrameUpdate(0.5f);
                SetFrameUpdateHandler(WaitToStart);
            }

            /// <summary>
            /// Runs once: it starts the explosion and main animation, snaps the root to its start
            /// point, and hands over to the per-frame move.
            /// </summary>
            private void WaitToStart()
            {
                parentFsm._Particles_Explode.Play();
                AnimationManager.PlayAnimation(parentFsm._AnimRoot, BbhGuiAnimBank.Animations.LevelUpMain, false, false);
                parentFsm._AnimRoot.transform.position = _StartPos;
                SetFrameUpdateHandler(MoveStarToCenter);
            }


            /// <summary>
            /// Each frame the root moves by a share of the remaining distance equal to 20 times the
            /// frame time. For example, at 0.02 seconds per frame it covers 40 percent of the gap,
            /// so 100 units left become 60 units.
            /// </summary>
            private void MoveStarToCenter()
            {
                DelayFrameUpdate(0.0f); 
                _CurrentPos = parentFsm._AnimRoot.transform.position;
                Vector3 diff = _TargetPos - _CurrentPos;
                Vector3 attens = (diff * (_Attenuation * Time.deltaTime));
                parentFsm._AnimRoot.transform.position = _CurrentPos + attens;
                // Because each step only shrinks the gap, a small distance threshold is needed to
                // end the move.
                if (Vector3.Distance(_TargetPos, parentFsm._AnimRoot.transform.position) <= 0.001f )
                {
                    Leave(); 
                }
            }
            private void Leave()
            {
                SetFrameUpdateHandler(null);
                // Holds the finished reward on screen for 4.5 seconds before IdleState.
                SwapState(new LgFsmHelperStates.DelaySwapState(new IdleState(), 4.5f)); 
            }
            #endregion

        }


        class IdleState : BaseState
        {
            bool bBlockInteraction = false;

            public IdleState() : base() { }

            #region STATE

            /// <summary>
            /// A share prompt is offered only when sharing is enabled, the gun's lowercased id is
            /// not in the disabled list, and the model is one of the five listed; otherwise the
            /// screen animates out at once.
            /// </summary>
            protected override void EnterState()
            {
                bool bShare = false;

                if (Bbh.bFacebookEnabled && !Bbh.DisabledShareStories.Contains(parentFsm._gInfo.UniqueId.ToLower()))
                {
                    if (parentFsm._GunModel == GunModel.Rifle_Pinpoint ||
                        parentFsm._GunModel == GunModel.Rifle_Huntmaster ||
                        parentFsm._GunModel == GunModel.Shotgun_Havok ||
                        parentFsm._GunModel == GunModel.Shotgun_Spaz ||
                        parentFsm._GunModel == GunModel.Rifle_MSG)
                    {
                        bShare = true;
                    }
                }

                if (bShare)
                {
                    SwapState(new PromptShareState());
                }
                else
                {
                    SwapState(new AnimatingOutState());
                }

            }
            /// <summary>
            /// Switches to AnimatingOutState once CloseThisScreen has raised its flag.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (parentFsm.bDoDestroyMe)
                {
                    bBlockInteraction = true;
                    SwapState(new AnimatingOutState());
                }
            }
            protected override void ExitState()
            {
                
            }
            #endregion

        }

        class PromptShareState : BaseState
        {
            public PromptShareState() : base() { }

            #region STATE

            /// <summary>
            /// Asks the share service to prompt a story for this gun's id, then waits for its
            /// result message.
            /// </summary>
            protected override void EnterState()
            {
                string gId = GunData.GetGunByModel(parentFsm._GunModel).UniqueId;
                Bbh.OpenGraph.PromptGunStory(gId);

                AddMessageHandler<LgFacebookManager.LgFacebookManagerMessages.ShareLinkResult>(FeedPost, false);
            }

            /// <summary>
            /// Any share result, whatever its outcome, closes the screen.
            /// </summary>
            private void FeedPost(LgFacebookManager.LgFacebookManagerMessages.ShareLinkResult m)
            {
                SwapState(new AnimatingOutState());
            }
            #endregion

        }

        class AnimatingOutState : BaseState
        {
            public AnimatingOutState() : base() { }

            #region STATE

            /// <summary>
            /// Starts the scale-down and fade-out together; both must finish before the screen is
            /// destroyed.
            /// </summary>
            protected override void EnterState()
            {
                base.EnterState();

                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.ScaleDown_Fast, true, false);
                AnimationManager.PlayAnimation(parentFsm._Fade, BbhGuiAnimBank.Animations.Fade_Out, true, false);

                // Insure two frames pass befre checking so UnityEngine.Animation gets a chance to set our isPlaying state. 
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(WaitOnAnimation);
            }

            /// <summary>
            /// Polls every frame until neither animation is playing, then clears the handler before
            /// Destroy so the check does not run again.
            /// </summary>
            private void WaitOnAnimation()
            {
                if (!parentFsm._Fade.GetComponent<Animation>().isPlaying &&
                    !parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
                {
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }

            #endregion

        }

        #endregion
    }
}
