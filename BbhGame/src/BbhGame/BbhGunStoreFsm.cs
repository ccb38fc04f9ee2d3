/*
 * Runs the gun store screen as a state machine on an NGUI prefab, where the player browses guns,
 * buys them, upgrades their parts and buys or equips paint skins. Create keeps one instance in
 * Bbh.GunStoreFsm; InitState loads the prefab, caches its elements on the outer fsm and builds one
 * GunItem per listed gun, then AnimatingInState slides the screen in and hands over to IdleState
 * or WeaponUpgradeTutorialState. Every nested state reaches the shared fields through parentFsm,
 * chiefly _CurrentGun and _bHaveSetGun: clearing that flag makes the next SetGun call rebuild the
 * displayed model and panels. IdleState branches into ViewUpgradeState, PurchaseState and
 * ViewSkinsState, which return to IdleState, while AnimatingOutState slides the screen out and
 * calls Destroy.
 */
#region

using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmHelperStates;
using static BelviMex.LgFsmMessages;
using UnityEngine;

#endregion

namespace BbhGame
{
    /// <summary>
    /// One store fsm exists at a time; Create hands back the live instance, and Destroy clears the
    /// global reference so a later Create builds a fresh screen.
    /// </summary>
    public class BbhGunStoreFsm : LgFsm
    {
        #region Interface functions

        /// <summary>
        /// The tutorial flag is stored before the first state is swapped in, so that
        /// AnimatingInState can read it when it decides whether to start the tutorial.
        /// </summary>
        private BbhGunStoreFsm(bool bShowTutorial)
        {
            _bShowTutorial = bShowTutorial;
            // InitState does all loading and UI lookup, then swaps straight to AnimatingInState.
            SwapState(new InitState());
        }

        /// <summary>
        /// While a store is open, Bbh.GunStoreFsm is non-null and the existing instance is returned
        /// as it is, so bShowTutorial on a second call has no effect.
        /// </summary>
        public static BbhGunStoreFsm Create(bool bShowTutorial = false)
        {
            if (Bbh.GunStoreFsm == null) {
                Bbh.GunStoreFsm = new BbhGunStoreFsm(bShowTutorial);
            }

            return Bbh.GunStoreFsm;
        }

        #endregion

        #region class helpers

        /// <summary>
        /// Tears the screen down in a set order: base fsm first, then the helper fsm, the
        /// instantiated prefab, the asset manager notice, the global reference, both object pools,
        /// and last the ScreenClosed broadcast. AnimatingOutState calls this once the slide-out
        /// animation stops.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            // _HelperFsm and the pools are only assigned in InitState, so these checks cover a
            // Destroy that runs before setup has finished.
            if (_HelperFsm != null)
            {
                _HelperFsm.DestroySafe();
            }

            // destroy the very original gameObject for this asset..
            GameObject.Destroy(_MainPrefab);

            // notify the asset manager that all of the game objects in this fsm
            // are now gone.
            AssetManager.NotifyAssetsDeleted();

            // expose to all scripts that this fsm is no longer in use
            Bbh.GunStoreFsm = null;

            // The pools own the scroll items and skin tiles taken from their templates, so they
            // are destroyed along with the screen.
            if (_ScrollPool != null)
            {
                _ScrollPool.Destroy();
            }

            if (_SkinsPool != null)
            {
                _SkinsPool.Destroy();
            }

            // Listeners compare ScreenName against the default name of this type to tell that the
            // gun store has closed; the second argument is passed as false.
            BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(GetDefaultName<BbhGunStoreFsm>(), false));
        }

        #endregion

        #region GunItem

        /// <summary>
        /// Per-gun view model for one entry of the scroll list. It holds the static gun data,
        /// whether the player owns the gun, a gun object whose stats can be queried, the currently
        /// instantiated 3D model, and display strings and maximum values computed once in
        /// SetGunList.
        /// </summary>
        private sealed class GunItem
        {
            #region fields

            /// <summary>
            /// Static definition of the gun: ids, prefab name, gun type, cost, sale info and stat
            /// curves.
            /// </summary>
            public GunData.GunInfo GunInfo;
            /// <summary>
            /// Filled from the player's gun list in SetGunList and switched to true by
            /// PurchaseSuccess. It decides between the buy view and the upgrade view.
            /// </summary>
            public bool bOwnGun;
            /// <summary>
            /// For an owned gun this is the player's own gun object, whose upgrades persist.
            /// Otherwise it is a fresh gun built from the model so that stats and skins can still
            /// be queried and shown.
            /// </summary>
            public BbhGun.Gun Gun;
            /// <summary>
            /// Only the current gun has a model at any time; a gun switch destroys it and sets it
            /// to null, and SetGun instantiates the next one.
            /// </summary>
            public GameObject ModelGo;
            /// <summary>
            /// The max* values are stats at the top upgrade level, computed in SetGunList. SetStats
            /// appends them in grey for parts that are not maxed yet.
            /// </summary>
            public float maxAimSpeed;
            public float maxDamage;
            public float maxFireRate;
            public int maxMagazine;
            public float maxRecoil;
            public float maxReload;
            /// <summary>
            /// When non-empty, SetGun shows the buy button's Sale child.
            /// </summary>
            public string SaleText = string.Empty;
            /// <summary>
            /// Pooled row in the scroll grid. Its localPosition.x identifies the gun when the grid
            /// position is mapped back to an item.
            /// </summary>
            public GameObject ScrollObject;
            /// <summary>
            /// Each StatText_* holds "min (max)" with NGUI colour and italic tags, copied into the
            /// stat labels of the buy view.
            /// </summary>
            public string StatText_AimSpeed = string.Empty;
            public string StatText_Damage = string.Empty;
            public string StatText_FireRate = string.Empty;
            public string StatText_Magazine = string.Empty;
            public string StatText_Recoil = string.Empty;
            public string StatText_Reload = string.Empty;

            #endregion
        }

        #endregion

        #region BaseState

        /// <summary>
        /// Helpers shared by every state: rebuilding the gun display, filling the upgrade panel and
        /// refreshing the currency labels. All of them read and write the outer fsm through
        /// parentFsm.
        /// </summary>
        private class BaseState : LgNguiFsmState<BbhGunStoreFsm>
        {
            /// <summary>
            /// Called every frame from IdleState and the tutorial. It does nothing once
            /// _bHaveSetGun is true, so real work happens only after the current gun changes. Until
            /// the shared bundle is loaded and a current gun exists, it shows the spinner instead.
            /// </summary>
            protected void SetGun()
            {
                if (!parentFsm._bHaveSetGun)
                {
                    // If the bundle is still loading, the else branch keeps the spinner up and the
                    // check repeats on the next frame, because _bHaveSetGun stays false.
                    if (BundleManager.IsBundleLoaded("BundleName_SharedHuntStuff") &&
                        parentFsm._CurrentGun != null)
                    {
                        // update the stat labels for the current gun!
                        parentFsm._SkinsButtonRoot.SetActive(false);

                        // make sure the helpfsm knows it needs to snap back to default zoom
                        parentFsm._HelperFsm.ResetGunSpin();

                        // time to update the gun models!
                        if (parentFsm._CurrentGun.ModelGo != null)
                        {
                            // DestroyImmediate removes the old model at once instead of at the end
                            // of the frame, so it never sits under the model root next to the new
                            // one.
                            UnityEngine.Object.DestroyImmediate(parentFsm._CurrentGun.ModelGo);
                            parentFsm._CurrentGun.ModelGo = null;
                        }

                        // The model prefab is looked up by the gun's PrefabName in the shared
                        // bundle checked above.
                        UnityEngine.Object bookRes = null;
                        // load it from the shared dlc bundle
                        bookRes = AssetManager.LoadObjectFromAssetBundle(
                            "BundleName_SharedHuntStuff",
                            parentFsm._CurrentGun.GunInfo.PrefabName,
                            typeof (GameObject));
                        // The new model is put on the gun layer set in InitState and placed under
                        // the model root, so the gun camera renders it.
                        parentFsm._CurrentGun.ModelGo = AssetManager.InstantiatePrefab(bookRes);

                        // fix the layers
                        NGUITools.SetLayer(parentFsm._CurrentGun.ModelGo, parentFsm.gunlayerId);

                        // fix the parenting
                        parentFsm._CurrentGun.ModelGo.transform.parent = parentFsm._GunModelRoot.transform;

                        Vector3 pos = Vector3.zero;
                        float scale = 1.0f;
                        // Offsets and scale for each prefab, so that every model sits framed in
                        // the gun view. For example, Rifle_MSG is moved to (0, -0.01, -0.195) and
                        // scaled to 0.9, while most others only get a z offset and keep scale 1.
                        switch (parentFsm._CurrentGun.GunInfo.PrefabName)
                        {
                            #region Rifle_Economy
                            case "Rifle_Economy":
                                pos = new Vector3(0f, 0f, -0.130f);
                                break;
                            #endregion

                            #region Rifle_Pinpoint
                            case "Rifle_Pinpoint":
                                pos = new Vector3(0f, 0f, -0.222f);
                                break;
                            #endregion

                            #region Rifle_PeaShooter
                            case "Rifle_PeaShooter":
                                pos = new Vector3(0.00f, 0f, -0.13f);
                                break;
                            #endregion

                            #region Rifle_Huntmaster
                            case "Rifle_Huntmaster":
                                pos = new Vector3(0.0f, -0.035f, -0.15f);
                                break;
                            #endregion

                            #region Rifle_MSG
                            case "Rifle_MSG":
                                pos = new Vector3(0.0f, -0.01f, -0.195f);
                                scale = 0.90f;
                                break;
                            #endregion

                            #region Shotgun_Economy
                            case "Shotgun_Economy":
                                pos = new Vector3(0f, 0f, -0.13f);
                                break;
                            #endregion

                            #region Shotgun_Havok
                            case "Shotgun_Havok":
                                pos = new Vector3(0f, 0f, -0.13f);
                                break;
                            #endregion

                            #region Shotgun_Spaz
                            case "Shotgun_Spaz":
                                pos = new Vector3(0f, 0.02f, -0.28f);
                                break;
                            #endregion

                            default:
                                {
                                    // An unlisted prefab fails the debug assert and is still
                                    // placed at the local origin with scale 1.
                                    LgBaseClass.DebugAssert(false, "Add support for this model type: " + parentFsm._CurrentGun.GunInfo.PrefabName);
                                }
                                break;
                        }

                        parentFsm._CurrentGun.ModelGo.transform.localPosition = pos;
                        parentFsm._CurrentGun.ModelGo.transform.localRotation = Quaternion.identity;
                        // Every model gets the same orientation; only the position and scale above
                        // differ per prefab.
                        parentFsm._CurrentGun.ModelGo.transform.localEulerAngles = new Vector3(270.0f, 90, 0.0f);
                        parentFsm._CurrentGun.ModelGo.transform.localScale = new Vector3(scale, scale, scale);

                        // setup the gun with its parts and skin
                        GunSetupHelper gHelper = parentFsm._CurrentGun.ModelGo.GetComponent<GunSetupHelper>();
                        // The model may lack a GunSetupHelper. When present, it applies the gun's
                        // parts and current skin to the model.
                        if (gHelper != null)
                        {
                            gHelper.SetupGun(parentFsm._CurrentGun.Gun);
                        }

                        // Ownership picks the panel: an owned gun shows the upgrade panel and its
                        // buttons, an unowned one shows the stat panel with the buy button.
                        parentFsm._Upgrade_Root.SetActive(parentFsm._CurrentGun.bOwnGun);
                        // determine whether you can buy this gun, or view your upgrades
                        parentFsm._StatRoot.SetActive(!parentFsm._CurrentGun.bOwnGun);
                        parentFsm._UpgradeButton_Action.SetActive(parentFsm._CurrentGun.bOwnGun);
                        parentFsm._UpgradeButton_Barrel.SetActive(parentFsm._CurrentGun.bOwnGun);
                        parentFsm._UpgradeButton_Magazine.SetActive(parentFsm._CurrentGun.bOwnGun);
                        parentFsm._UpgradeButton_Sight.SetActive(parentFsm._CurrentGun.bOwnGun);
                        parentFsm._UpgradeButton_Stock.SetActive(parentFsm._CurrentGun.bOwnGun);
                        parentFsm._UpgradeButton_Trigger.SetActive(parentFsm._CurrentGun.bOwnGun);
                        // The stat labels take the "min (max)" strings precomputed in SetGunList.
                        // They only show while the stat panel is active, which happens for unowned
                        // guns.
                        parentFsm._StatLabel_AimSpeed.text = parentFsm._CurrentGun.StatText_AimSpeed;
                        parentFsm._StatLabel_Damage.text = parentFsm._CurrentGun.StatText_Damage;
                        parentFsm._StatLabel_FireRate.text = parentFsm._CurrentGun.StatText_FireRate;
                        parentFsm._StatLabel_Magazine.text = parentFsm._CurrentGun.StatText_Magazine;
                        parentFsm._StatLabel_Recoil.text = parentFsm._CurrentGun.StatText_Recoil;
                        parentFsm._StatLabel_Reload.text = parentFsm._CurrentGun.StatText_Reload;

                        // Equip button and equipped label both start visible for owned guns and
                        // hidden otherwise. If the gun fills either weapon slot, the button is
                        // hidden and the label stays; if not, the button bounces and the label is
                        // hidden. For example, an owned shotgun that is not the secondary weapon
                        // shows a bouncing equip button.
                        parentFsm._CanEquipGunLabel.SetActive(parentFsm._CurrentGun.bOwnGun);
                        parentFsm._EquipButton.SetActive(parentFsm._CurrentGun.bOwnGun);
                        if (parentFsm._CurrentGun.GunInfo.UniqueId == Bbh.CurrentPlayer.PrimaryWeaponId ||
                            parentFsm._CurrentGun.GunInfo.UniqueId == Bbh.CurrentPlayer.SecondaryWeaponId)
                        {
                            parentFsm._EquipButton.SetActive(false);
                        }
                        else
                        {
                            AnimationManager.PlayAnimation(parentFsm._EquipButton, BbhGuiAnimBank.Animations.ScoreLabelBounce);
                            parentFsm._CanEquipGunLabel.SetActive(false);
                        }
                        // do some color coding
                        parentFsm._CanEquipGunLabel.GetComponent<UILabel>().text = "[i][FFFF22]equipped";
                        // Only an unowned gun shows the buy button, and only then does it bounce.
                        parentFsm._BuyButton.SetActive(!parentFsm._CurrentGun.bOwnGun);

                        // sale stuff
                        LgBaseClass.GameObjectFindChild(parentFsm._BuyButton, "Sale")
                            .SetActive(!String.IsNullOrEmpty(parentFsm._CurrentGun.SaleText));
                        if (!parentFsm._CurrentGun.bOwnGun)
                        {
                            AnimationManager.PlayAnimation(parentFsm._BuyButton, BbhGuiAnimBank.Animations.ScoreLabelBounce);
                        }

                        // SetStats reads upgrade levels from the gun and turns off the buttons of
                        // maxed parts, so it runs only for owned guns, after the button activation
                        // above.
                        if (parentFsm._CurrentGun.bOwnGun)
                        {
                            SetStats();
                        }

                        // update skins
                        parentFsm._SkinsButtonRoot.SetActive(parentFsm._CurrentGun.bOwnGun);

                        // The skin thumbnail follows the gun's CurrentSkin id. An id with no known
                        // skin hides the thumbnail instead of showing a stale sprite.
                        GunSkinData.GunSkinInfo lastInfo = GunSkinData.GetSkinById(parentFsm._CurrentGun.Gun.CurrentSkin);
                        if (lastInfo != null)
                        {
                            parentFsm._SkinsCurrentTexture.gameObject.SetActive(true);
                            parentFsm._SkinsCurrentTexture.spriteName = lastInfo.ImageName;
                        }
                        else
                        {
                            parentFsm._SkinsCurrentTexture.gameObject.SetActive(false);
                        }

                        AnimationManager.PlayAnimation(parentFsm._GunModelRoot, BbhGuiAnimBank.Animations.WeaponBounce);
                        // Marks the display as built so later frames skip this method.
                        // ScrollUpdate and the tutorial clear it when they change _CurrentGun.
                        parentFsm._bHaveSetGun = true;

                        parentFsm._GunSpinner.SetActive(false);
                    }
                    else
                    {
                        // show spinner until the gun model has loaded!
                        parentFsm._GunSpinner.SetActive(true);
                        // turn off the statroot since we do not know whether it is an upgrade or buy screen yet
                        parentFsm._StatRoot.SetActive(false);
                    }
                }
            }

            /// <summary>
            /// Sets the player metrics entry that records a gun unlock. It is called for every
            /// owned gun when the list is built and again after a purchase. Rifle_Basic records
            /// nothing, Shotgun_Basic sets the slot B name instead of a flag, and any other id
            /// fails the debug assert.
            /// </summary>
            public void AddToMeticsForUnlockedGuns(string uniqueId)
            {
                switch (uniqueId)
                {
                    case "Rifle_Basic":
                        break;
                    case "Rifle_Pinpoint":
                        Bbh.CurrentPlayer.Metrics.ReningtonM250Unlocked = true;
                        break;
                    case "Rifle_Huntmaster":
                        Bbh.CurrentPlayer.Metrics.HuntmasterUnlocked = true;
                        break;
                    case "Rifle_MSG":
                        Bbh.CurrentPlayer.Metrics.MSGUnlocked = true;
                        break;
                    case "Shotgun_Basic":
                        Bbh.CurrentPlayer.Metrics.GunEquipedSlotB = "Pappy's Shotgun";
                        break;
                    case "Shotgun_Havok":
                        Bbh.CurrentPlayer.Metrics.HavokUnlocked = true;
                        break;
                    case "Shotgun_Spaz":
                        Bbh.CurrentPlayer.Metrics.SpazUnlocked = true;
                        break;
                    default:
                        {
                            LgBaseClass.DebugAssert(false, "Add support for this guntype: " +
                                                           parentFsm._CurrentGun.GunInfo.UniqueId);
                        }
                        break;
                }
            }

            /// <summary>
            /// Fills the upgrade panel for the current, owned gun: progress bars, level labels,
            /// current stats with their maximum, and the jug cost of the next upgrade of each part.
            /// UpdateStats runs first, so the Current_* values read below match the part levels.
            /// </summary>
            protected void SetStats()
            {
                // set the stat amounts
                parentFsm._CurrentGun.Gun.UpdateStats();

                parentFsm._StatRoot.SetActive(!parentFsm._CurrentGun.bOwnGun);
                parentFsm._Upgrade_Root.SetActive(parentFsm._CurrentGun.bOwnGun);

                // The letters a through f are the six current part levels and g through l the
                // matching maximum levels, in the order Action, Barrel, Magazine, Sight, Stock,
                // Trigger.
                int a = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Action);
                int b = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Barrel);
                int c = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Magazine);
                int d = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Sight);
                int e = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Stock);
                int f = parentFsm._CurrentGun.Gun.GetPartLevelByType(GunPartType.Trigger);

                int g = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Action);
                int h = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Barrel);
                int i = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Magazine);
                int j = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Sight);
                int k = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Stock);
                int l = parentFsm._CurrentGun.Gun.GetPartMaxLevel(GunPartType.Trigger);

                // Each bar shows level over maximum level; a part at level 2 of 5, for example,
                // fills the bar to 0.4.
                parentFsm._ProgressBar_Action.value = (float) a/(float) g;
                parentFsm._ProgressBar_Barrel.value = (float) b/(float) h;
                parentFsm._ProgressBar_Magazine.value = (float) c/(float) i;
                parentFsm._ProgressBar_Sight.value = (float) d/(float) j;
                parentFsm._ProgressBar_Stock.value = (float) e/(float) k;
                parentFsm._ProgressBar_Trigger.value = (float) f/(float) l;

                // A part counts as maxed once its level reaches the maximum. Maxed parts lose
                // their upgrade button and the grey maximum suffix.
                bool actionMaxedOut = a >= g;
                bool barrelMaxedOut = b >= h;
                bool magazineMaxedOut = c >= i;
                bool sightMaxedOut = d >= j;
                bool stockMaxedOut = e >= k;
                bool triggerMaxedOut = f >= l;

                // hide upgrade extra text if it is maxed out
                parentFsm._UpgradeButton_Action.SetActive(!actionMaxedOut);
                parentFsm._UpgradeButton_Barrel.SetActive(!barrelMaxedOut);
                parentFsm._UpgradeButton_Magazine.SetActive(!magazineMaxedOut);
                parentFsm._UpgradeButton_Sight.SetActive(!sightMaxedOut);
                parentFsm._UpgradeButton_Stock.SetActive(!stockMaxedOut);
                parentFsm._UpgradeButton_Trigger.SetActive(!triggerMaxedOut);

                string lvlTxtA = "lvl ";

                // Displayed levels are one-based, so a part at level 0 shows "lvl 1".
                parentFsm._GunLevelLabel_Action.text = lvlTxtA + (a + 1);
                parentFsm._GunLevelLabel_Barrel.text = lvlTxtA + (b + 1);
                parentFsm._GunLevelLabel_Magazine.text = lvlTxtA + (c + 1);
                parentFsm._GunLevelLabel_Sight.text = lvlTxtA + (d + 1);
                parentFsm._GunLevelLabel_Stock.text = lvlTxtA + (e + 1);
                parentFsm._GunLevelLabel_Trigger.text = lvlTxtA + (f + 1);

                string multShots = string.Empty;
                // Guns with more than one bullet per shot get a multiplier suffix on damage, for
                // example "x6".
                if (parentFsm._CurrentGun.GunInfo.BulletsPerShot > 1)
                {
                    multShots = "x" + parentFsm._CurrentGun.GunInfo.BulletsPerShot;
                }

                float reloadSpeed = parentFsm._CurrentGun.Gun.Current_ReloadSpeed;
                // Damage is always computed against the same animal and hit zone, so figures can
                // be compared across guns and upgrades.
                float damage = parentFsm._CurrentGun.Gun.CalcDamage(AnimalType.WhiteTail_Buck, HitColliderType.Head);
                float magSize = parentFsm._CurrentGun.Gun.Current_Magazine;
                float aimSpeed = parentFsm._CurrentGun.Gun.Current_AimSpeed;
                float recoil = parentFsm._CurrentGun.Gun.Current_Recoil;
                float fireRate = parentFsm._CurrentGun.Gun.Current_FireRate;

                float maxReloadSpeed = parentFsm._CurrentGun.maxReload;
                float maxDamage = parentFsm._CurrentGun.maxDamage;
                int maxMagSize = parentFsm._CurrentGun.maxMagazine;
                float maxAimSpeed = parentFsm._CurrentGun.maxAimSpeed;
                float maxRecoil = parentFsm._CurrentGun.maxRecoil;
                float maxFireRate = parentFsm._CurrentGun.maxFireRate;

                // Each part label shows one stat: Action shows reload speed, Barrel damage,
                // Magazine capacity, Sight aim speed, Stock recoil and Trigger fire rate.
                // ConfirmPurchaseWithHardCurrency uses the same mapping.
                parentFsm._GunStatLabel_Action.text = reloadSpeed + string.Empty;
                parentFsm._GunStatLabel_Barrel.text = damage + multShots;
                parentFsm._GunStatLabel_Magazine.text = magSize + string.Empty;
                parentFsm._GunStatLabel_Sight.text = aimSpeed + string.Empty;
                parentFsm._GunStatLabel_Stock.text = recoil + string.Empty;
                parentFsm._GunStatLabel_Trigger.text = fireRate + string.Empty;

                // For parts not yet maxed, the top-level value is added in grey parentheses, so
                // the Action label might read "2.5 [i][666666](1.5)".
                string maxTxtB = " [i][666666](";
                string maxTxtE = ")";
                if (!actionMaxedOut)
                {
                    parentFsm._GunStatLabel_Action.text += maxTxtB + maxReloadSpeed + maxTxtE;
                }

                if (!barrelMaxedOut)
                {
                    parentFsm._GunStatLabel_Barrel.text += maxTxtB + maxDamage + multShots + maxTxtE;
                }

                if (!magazineMaxedOut)
                {
                    parentFsm._GunStatLabel_Magazine.text += maxTxtB + maxMagSize + maxTxtE;
                }

                if (!sightMaxedOut)
                {
                    parentFsm._GunStatLabel_Sight.text += maxTxtB + maxAimSpeed + maxTxtE;
                }

                if (!stockMaxedOut)
                {
                    parentFsm._GunStatLabel_Stock.text += maxTxtB + maxRecoil + maxTxtE;
                }

                if (!triggerMaxedOut)
                {
                    parentFsm._GunStatLabel_Trigger.text += maxTxtB + maxFireRate + maxTxtE;
                }

                // update cost
                int costAction = parentFsm._CurrentGun.Gun.GetJugsNeededForUpgradeByType(GunPartType.Action);
                int costBarrel = parentFsm._CurrentGun.Gun.GetJugsNeededForUpgradeByType(GunPartType.Barrel);
                int costMagazine = parentFsm._CurrentGun.Gun.GetJugsNeededForUpgradeByType(GunPartType.Magazine);
                int costSight = parentFsm._CurrentGun.Gun.GetJugsNeededForUpgradeByType(GunPartType.Sight);
                int costStock = parentFsm._CurrentGun.Gun.GetJugsNeededForUpgradeByType(GunPartType.Stock);
                int costTrigger = parentFsm._CurrentGun.Gun.GetJugsNeededForUpgradeByType(GunPartType.Trigger);

                // Each upgrade button's child "Label" shows the jug cost of its next level with
                // thousands separators. This also overwrites the tutorial's free-upgrade text
                // whenever SetStats runs.
                LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Action, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(costAction);
                LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Barrel, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(costBarrel);
                LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Magazine, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(costMagazine);
                LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Sight, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(costSight);
                LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Stock, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(costStock);
                LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Trigger, "Label").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(costTrigger);
            }

            /// <summary>
            /// Both labels come from InitState. Without this guard, a call that comes before they
            /// are assigned would fail. IdleState also calls it on a timer to pick up balance
            /// changes.
            /// </summary>
            protected void SetCurrencies()
            {
                if (parentFsm._CashLabel != null && parentFsm._JugLabel != null)
                {
                    parentFsm._CashLabel.text = LgString.NumberToStringWithCommas(Bbh.Server.Cash);
                    parentFsm._JugLabel.text = LgString.NumberToStringWithCommas(Bbh.Server.Jugs);
                }
            }
        }

        #endregion

        #region InitState

        /// <summary>
        /// One-shot setup: it loads and places the prefab, caches every element on the outer fsm,
        /// builds the gun list and picks the starting gun, then moves on to AnimatingInState.
        /// </summary>
        private class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();
                // load the main file, instantiate it
                UnityEngine.Object bookRes = AssetManager.LoadObjectFromAssetBundle("GuiMainBundle", "GunStore", typeof(GameObject));
                // The prefab instance is parented to the shared UI root and reset to a neutral
                // local position, rotation and scale.
                GameObject go = AssetManager.InstantiatePrefab(bookRes);

                // set it to the Ui Root
                go.transform.parent = BbhMainFsm._UiScreenRoot.transform;

                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;

                // Force this object and all children over to the correct layer
                int engineId = LayerMask.NameToLayer("GUI_Tutorial");
                // The whole prefab first goes on the GUI_Tutorial layer. The prompt panel and the
                // upgrade effects are then moved to GUI_Engine below.
                NGUITools.SetLayer(go, engineId);

                // Gun models use this layer, set when SetGun instantiates them.
                parentFsm.gunlayerId = LayerMask.NameToLayer("Hunt_Environment");

                // find the elements and turn off whatever needs to be
                parentFsm._MainPrefab = AssetManager.FindGameObjectByUID(1436379499);
                // Each element is found by a fixed identifier inside the loaded prefab. The main
                // root is parked far below the view before AnimatingInState plays the slide-in
                // animation on it.
                parentFsm._MainRoot = AssetManager.FindGameObjectByUID(1436379500);
                parentFsm._MainRoot.transform.localPosition = new Vector3(0f, -3000f, 0f);

                parentFsm._CloseButton = AssetManager.FindGameObjectByUID(1436379502);

                // cash and jugs buttons, and labels
                parentFsm._CashButton = AssetManager.FindGameObjectByUID(1436379520);
                // The currency labels are held to one line so that large comma-formatted numbers
                // stay on one row.
                parentFsm._CashLabel = LgBaseClass.GameObjectFindChild(parentFsm._CashButton, "Label").GetComponent<UILabel>();
                parentFsm._CashLabel.maxLineCount = 1;
                parentFsm._JugsButton = AssetManager.FindGameObjectByUID(1436379521);
                parentFsm._JugLabel = LgBaseClass.GameObjectFindChild(parentFsm._JugsButton, "Label").GetComponent<UILabel>();
                parentFsm._JugLabel.maxLineCount = 1;

                // can equip gun text
                parentFsm._CanEquipGunLabel = AssetManager.FindGameObjectByUID(1436473796);
                // The equip label and buy button start hidden until SetGun knows whether the
                // current gun is owned.
                parentFsm._CanEquipGunLabel.SetActive(false);

                // buy button
                parentFsm._BuyButton = AssetManager.FindGameObjectByUID(1436379515);
                parentFsm._BuyButton.SetActive(false);

                // stats section
                parentFsm._StatRoot = AssetManager.FindGameObjectByUID(1436381061);

                parentFsm._StatLabel_AimSpeed = AssetManager.FindGameObjectByUID(1436381057).GetComponent<UILabel>();
                parentFsm._StatLabel_Damage = AssetManager.FindGameObjectByUID(1436381056).GetComponent<UILabel>();
                parentFsm._StatLabel_FireRate = AssetManager.FindGameObjectByUID(1436381058).GetComponent<UILabel>();
                parentFsm._StatLabel_Magazine = AssetManager.FindGameObjectByUID(1436381059).GetComponent<UILabel>();
                parentFsm._StatLabel_Recoil = AssetManager.FindGameObjectByUID(1436381055).GetComponent<UILabel>();
                parentFsm._StatLabel_Reload = AssetManager.FindGameObjectByUID(1436381060).GetComponent<UILabel>();
                // The stat panel starts hidden with empty labels, so nothing stale shows while the
                // spinner waits for the first model.
                parentFsm._StatRoot.SetActive(false);
                parentFsm._StatLabel_AimSpeed.text = string.Empty;
                parentFsm._StatLabel_Damage.text = string.Empty;
                parentFsm._StatLabel_FireRate.text = string.Empty;
                parentFsm._StatLabel_Magazine.text = string.Empty;
                parentFsm._StatLabel_Recoil.text = string.Empty;
                parentFsm._StatLabel_Reload.text = string.Empty;

                // in upgrade mode, the stat section changes to a list of gun parts you can select to upgrade!
                parentFsm._GunLevelLabel_Action = AssetManager.FindGameObjectByUID(1436539068).GetComponent<UILabel>();
                parentFsm._GunLevelLabel_Barrel = AssetManager.FindGameObjectByUID(1436539083).GetComponent<UILabel>();
                parentFsm._GunLevelLabel_Magazine =
                    AssetManager.FindGameObjectByUID(1436539073).GetComponent<UILabel>();
                parentFsm._GunLevelLabel_Sight = AssetManager.FindGameObjectByUID(1436539086).GetComponent<UILabel>();
                parentFsm._GunLevelLabel_Stock = AssetManager.FindGameObjectByUID(1436539080).GetComponent<UILabel>();
                parentFsm._GunLevelLabel_Trigger = AssetManager.FindGameObjectByUID(1436539077).GetComponent<UILabel>();

                // These row roots are only used for the fast-play layout below, which hides three
                // of them.
                parentFsm._GunStatRoot_Action = AssetManager.FindGameObjectByUID(1438100850);
                parentFsm._GunStatRoot_Barrel = AssetManager.FindGameObjectByUID(1438100846);
                parentFsm._GunStatRoot_Magazine = AssetManager.FindGameObjectByUID(1438100848);
                parentFsm._GunStatRoot_Sight = AssetManager.FindGameObjectByUID(1438100845);
                parentFsm._GunStatRoot_Stock = AssetManager.FindGameObjectByUID(1438100849);
                parentFsm._GunStatRoot_Trigger = AssetManager.FindGameObjectByUID(1438100847);


                parentFsm._GunStatLabel_Action = AssetManager.FindGameObjectByUID(1436539069).GetComponent<UILabel>();
                parentFsm._GunStatLabel_Barrel = AssetManager.FindGameObjectByUID(1436539081).GetComponent<UILabel>();
                parentFsm._GunStatLabel_Magazine =
                    AssetManager.FindGameObjectByUID(1436539072).GetComponent<UILabel>();
                parentFsm._GunStatLabel_Sight = AssetManager.FindGameObjectByUID(1436539084).GetComponent<UILabel>();
                parentFsm._GunStatLabel_Stock = AssetManager.FindGameObjectByUID(1436539078).GetComponent<UILabel>();
                parentFsm._GunStatLabel_Trigger = AssetManager.FindGameObjectByUID(1436539075).GetComponent<UILabel>();
                parentFsm._ProgressBar_Action = AssetManager.FindGameObjectByUID(1436539070).GetComponent<UIProgressBar>();
                parentFsm._ProgressBar_Barrel = AssetManager.FindGameObjectByUID(1436539082).GetComponent<UIProgressBar>();
                parentFsm._ProgressBar_Magazine =
                    AssetManager.FindGameObjectByUID(1436539074).GetComponent<UIProgressBar>();
                parentFsm._ProgressBar_Sight = AssetManager.FindGameObjectByUID(1436539085).GetComponent<UIProgressBar>();
                parentFsm._ProgressBar_Stock = AssetManager.FindGameObjectByUID(1436539079).GetComponent<UIProgressBar>();
                parentFsm._ProgressBar_Trigger =
                    AssetManager.FindGameObjectByUID(1436539076).GetComponent<UIProgressBar>();

                // The equip button and upgrade panel start hidden, and SetGun shows them for owned
                // guns.
                parentFsm._EquipButton = AssetManager.FindGameObjectByUID(1436499441);
                parentFsm._EquipButton.SetActive(false);

                parentFsm._Upgrade_Root = AssetManager.FindGameObjectByUID(1436480807);
                parentFsm._Upgrade_Root.SetActive(false);
                // The six upgrade buttons share ClickedButton_Upgrade in IdleState, which matches
                // the clicked object against these fields by instance id to find the part.
                parentFsm._UpgradeButton_Action = AssetManager.FindGameObjectByUID(1436480806);
                parentFsm._UpgradeButton_Barrel = AssetManager.FindGameObjectByUID(1436480802);
                parentFsm._UpgradeButton_Magazine = AssetManager.FindGameObjectByUID(1436480805);
                parentFsm._UpgradeButton_Sight = AssetManager.FindGameObjectByUID(1436480803);
                parentFsm._UpgradeButton_Stock = AssetManager.FindGameObjectByUID(1436480801);
                parentFsm._UpgradeButton_Trigger = AssetManager.FindGameObjectByUID(1436480804);
                parentFsm._GunUpgradeRoot_Action = AssetManager.FindGameObjectByUID(1436480808);
                parentFsm._GunUpgradeRoot_Barrel = AssetManager.FindGameObjectByUID(1436480812);
                parentFsm._GunUpgradeRoot_Magazine = AssetManager.FindGameObjectByUID(1436480809);
                parentFsm._GunUpgradeRoot_Sight = AssetManager.FindGameObjectByUID(1436480813);
                parentFsm._GunUpgradeRoot_Stock = AssetManager.FindGameObjectByUID(1436480811);
                parentFsm._GunUpgradeRoot_Trigger = AssetManager.FindGameObjectByUID(1436480810);

                // The upgrade prompt gets the GUI_Engine layer and starts hidden. ViewUpgradeState
                // and the tutorial slide it in and out.
                parentFsm._Prompt_Root = AssetManager.FindGameObjectByUID(1436545075);
                NGUITools.SetLayer(parentFsm._Prompt_Root, LayerMask.NameToLayer("GUI_Engine"));
                parentFsm._Prompt_Root.SetActive(false);
                // Button1 confirms and Button2 declines; the tutorial centres Button1 and hides
                // Button2.
                parentFsm._Prompt_Button1 = AssetManager.FindGameObjectByUID(1436545078);
                parentFsm._Prompt_Button2 = AssetManager.FindGameObjectByUID(1436545079);
                parentFsm._Prompt_TitleLabel = AssetManager.FindGameObjectByUID(1436545076).GetComponent<UILabel>();
                parentFsm._Prompt_MessageLabel =
                    AssetManager.FindGameObjectByUID(1436545077).GetComponent<UILabel>();

                // Both particle effects play together on a successful upgrade, skin purchase or
                // tutorial upgrade.
                parentFsm._UpgradeEffect1 = AssetManager.FindGameObjectByUID(1436545081).GetComponent<ParticleSystem>();

                parentFsm._UpgradeEffect2 = AssetManager.FindGameObjectByUID(1436545082).GetComponent<ParticleSystem>();
                NGUITools.SetLayer(parentFsm._UpgradeEffect1.gameObject, LayerMask.NameToLayer("GUI_Engine"));
                NGUITools.SetLayer(parentFsm._UpgradeEffect2.gameObject, LayerMask.NameToLayer("GUI_Engine"));

                // setup the scroll pool and template
                parentFsm._ScrollBg = AssetManager.FindGameObjectByUID(1436379516);
                parentFsm._ScrollGrid = AssetManager.FindGameObjectByUID(1436379517);
                parentFsm._ScrollTemplate = AssetManager.FindGameObjectByUID(1436379518);
                // The scroll pool turns out one list row per listed gun from the template, and
                // SetGunList fills them in.
                parentFsm._ScrollPool = new LgGameObjectPool("ScrollPool", parentFsm._ScrollTemplate, false, 10, 100);

                // skins view
                parentFsm._SkinsButtonRoot = AssetManager.FindGameObjectByUID(1439403235);
                parentFsm._SkinsButtonRoot.SetActive(false);
                parentFsm._SkinsButton = AssetManager.FindGameObjectByUID(1439403237);
                // The skins button reads "PAINTS" here; ViewSkinsState changes it to "EQUIP" and
                // restores it on exit.
                LgBaseClass.GameObjectFindChild(parentFsm._SkinsButton, "Label").GetComponent<UILabel>().text = "PAINTS";

                parentFsm._SkinsCurrentRoot = AssetManager.FindGameObjectByUID(1439403236);
                parentFsm._SkinsCurrentTexture = AssetManager.FindGameObjectByUID(1439403238).GetComponent<UISprite>();

                // The close collider, skins grid and skins buy button stay hidden until
                // ViewSkinsState shows them.
                parentFsm._SkinsViewCloseCollider = AssetManager.FindGameObjectByUID(1439404665);
                parentFsm._SkinsViewCloseCollider.SetActive(false);
                parentFsm._SkinsViewGrid = AssetManager.FindGameObjectByUID(1439404663).GetComponent<UIGrid>();
                parentFsm._SkinsViewGrid.gameObject.SetActive(false);
                parentFsm._SkinsViewTemplate = AssetManager.FindGameObjectByUID(1439404664);
                parentFsm._SkinsPool = new LgGameObjectPool("SkinsPool", parentFsm._SkinsViewTemplate, false, 10, 100);

                parentFsm._SkinsBuyButton = AssetManager.FindGameObjectByUID(1439409657);
                parentFsm._SkinsBuyButton.SetActive(false);
                // The sale badge and sale label are children of the skins buy button, and
                // ClickedButton_Skin updates them.
                parentFsm._SkinSale_Root = LgBaseClass.GameObjectFindChild(parentFsm._SkinsBuyButton, "Sale");
                parentFsm._SkinSale_Root.SetActive(false);
                parentFsm._SkinSale_Label = LgBaseClass.GameObjectFindChild(parentFsm._SkinsBuyButton, "SaleLabel").GetComponent<UILabel>();


                // SetGun shows the spinner while the gun bundle or model is not ready.
                parentFsm._GunSpinner = AssetManager.FindGameObjectByUID(1436381063);
                parentFsm._GunCollider = AssetManager.FindGameObjectByUID(1436381062);
                parentFsm._GunModelRoot = AssetManager.FindGameObjectByUID(1436468959);

                parentFsm._GunCamera = AssetManager.FindGameObjectByUID(1436379519).GetComponent<Camera>();

                // determine fov based on aspect ratio!
                float fovRatio = (float) Screen.width/(float) Screen.height;
                LgBaseClass.LogError("fovRatio: " + fovRatio);
                // The field of view widens as the screen gets narrower than 16:9. At 16:9 the
                // ratio is about 1.7778 and the fov stays 30. At 4:3 it is 1.3333, the gap of
                // 0.444 clamps to 0.3333 and the fov becomes 39. At 16:10 the gap is about 0.178,
                // which is 0.533 of the range, giving about 34.8. Screens wider than 16:9 clamp to
                // 30.
                float percentToAdd = Mathf.Clamp(1.7777f - fovRatio, 0.00f, 0.3333f)/0.3333f;
                LgBaseClass.LogError("percentToAdd: " + percentToAdd);
                parentFsm._GunCamera.fieldOfView = 30 + (9 * percentToAdd);

                // setup the helperfsm
                parentFsm._HelperFsm = new GunStoreHelperFsm(parentFsm);

                // fill the gun scroll view
                SetGunList();

                // set the currencies
                SetCurrencies();

                // find the current gun and setup appropriately
                for (int gunForLoop = 0; gunForLoop < parentFsm._GunItemList.Count; gunForLoop++)
                {
                    // The gun in the primary slot starts out selected. If no listed gun matches
                    // it, _CurrentGun stays null and IdleState falls back to the leftmost item.
                    if (parentFsm._GunItemList[gunForLoop].GunInfo.UniqueId == Bbh.CurrentPlayer.PrimaryWeaponId)
                    {
                        parentFsm._CurrentGun = parentFsm._GunItemList[gunForLoop];
                        break;
                    }
                }

                // Fast play hides the Sight, Stock and Trigger rows in both the stat grid and the
                // upgrade grid. Each grid is repositioned so the other rows close the gap, then
                // moved to a layout for three rows.
                if (Bbh._bEnableFastPlay)
                {
                    parentFsm._GunStatRoot_Sight.SetActive(false);
                    parentFsm._GunStatRoot_Stock.SetActive(false);
                    parentFsm._GunStatRoot_Trigger.SetActive(false);
                    parentFsm._StatRoot.GetComponent<UIGrid>().Reposition();
                    parentFsm._StatRoot.transform.localPosition = new Vector3(-185f, -285f, 0f);

                    parentFsm._GunUpgradeRoot_Sight.SetActive(false);
                    parentFsm._GunUpgradeRoot_Stock.SetActive(false);
                    parentFsm._GunUpgradeRoot_Trigger.SetActive(false);
                    parentFsm._Upgrade_Root.GetComponent<UIGrid>().Reposition();
                    parentFsm._Upgrade_Root.transform.localPosition = new Vector3(-185f, -235f, 0);
                }

                // swap to the animating in state!
                SwapState(new AnimatingInState());
            }

            /// <summary>
            /// Builds _GunItemList and the scroll rows. An item is made only for a gun the player
            /// owns or one enabled in GunData, and each gets its stat strings and top-level values
            /// worked out once here.
            /// </summary>
            private void SetGunList()
            {
                // build list of all guns
                List<string> ourGunModels = new List<string>();
                for (int gunForLoop = 0; gunForLoop < Bbh.CurrentPlayer.Guns.Count; gunForLoop++)
                {
                    // Every owned gun also has its unlock recorded in the metrics while its id is
                    // collected.
                    ourGunModels.Add(Bbh.CurrentPlayer.Guns[gunForLoop].UniqueId);
                    AddToMeticsForUnlockedGuns(Bbh.CurrentPlayer.Guns[gunForLoop].UniqueId);
                }

                // populate
                List<GunData.GunInfo> allGuns = GunData.GetAllGunInfo();
                for (int gunForLoop = 0; gunForLoop < allGuns.Count; gunForLoop++)
                {
                    GunData.GunInfo currentGunInfo = allGuns[gunForLoop];
                    GunItem currentGun = new GunItem();
                    currentGun.GunInfo = currentGunInfo;
                    // Ownership is a plain id match against the player's gun list.
                    currentGun.bOwnGun = ourGunModels.Contains(currentGunInfo.UniqueId);
                    if (currentGun.bOwnGun || currentGunInfo.IsEnabled())
                    {
                        currentGun.ScrollObject = parentFsm._ScrollPool.UseElement();
                        // The row name starts with the cost padded to six digits, so names sort in
                        // price order. For example, a cost of 1500 with display name X gives
                        // "001500_X".
                        currentGun.ScrollObject.name = currentGunInfo.GetCost().ToString("000000") + "_" +
                                                       currentGunInfo.DisplayName;
                        // A sale badge shows only on guns that are on sale and not already owned,
                        // with the percentage in italics.
                        bool isSale = currentGunInfo.IsOnSale() && !currentGun.bOwnGun;
                        LgBaseClass.GameObjectFindChild(currentGun.ScrollObject, "Sale").SetActive(isSale);
                        if (isSale)
                        {
                            GameObject saleLabel = LgBaseClass.GameObjectFindChild(currentGun.ScrollObject, "SaleLabel");
                            if (saleLabel != null)
                            {
                                saleLabel.GetComponent<UILabel>().text = "[i]" + currentGunInfo.SalePercent() + "% OFF";
                            }
                        }
                        // Unowned guns get a new gun object built from the model, so stats,
                        // previews and skins can be queried without adding the gun to the player.
                        currentGun.Gun = Bbh.CurrentPlayer.GetOurGunById(currentGunInfo.UniqueId);
                        if (currentGun.Gun == null)
                        {
                            currentGun.Gun = LgJsonNode.Create<BbhGun.Gun>();
                            currentGun.Gun.init(currentGunInfo.GunModel);
                        }

                        LgBaseClass.GameObjectFindChild(currentGun.ScrollObject, "TitleLabel").GetComponent<UILabel>().text = currentGunInfo.DisplayName;
                        string costText = string.Empty;
                        // Owned rows show "owned", or "equipped" in yellow when the gun is in
                        // either slot. The currency icon is hidden and the label is centred by
                        // setting its x to 0.
                        if (currentGun.bOwnGun)
                        {
                            costText = "[i]owned";
                            if (currentGunInfo.UniqueId == Bbh.CurrentPlayer.PrimaryWeaponId ||
                                currentGunInfo.UniqueId == Bbh.CurrentPlayer.SecondaryWeaponId)
                            {
                                costText = "[i][FFFF22]equipped";
                            }
                            LgBaseClass.GameObjectFindChild(currentGun.ScrollObject, "Icon").SetActive(false);
                            GameObject costLabel = LgBaseClass.GameObjectFindChild(currentGun.ScrollObject, "CostLabel");
                            Vector3 prevPos = costLabel.transform.localPosition;
                            costLabel.transform.localPosition = new Vector3(0f, prevPos.y, prevPos.z);
                        }
                        else
                        {
                            // Unowned rows show the price with thousands separators.
                            costText = LgString.NumberToStringWithCommas(currentGunInfo.GetCost());
                        }
                        LgBaseClass.GameObjectFindChild(currentGun.ScrollObject, "CostLabel").GetComponent<UILabel>().text = costText;


                        // Every stat string follows "min (max)", with the maximum in grey italics,
                        // where min and max come from the lowest and highest upgrade level of the
                        // matching part.
                        string txtB = " [888888][i](";
                        // Aim Speed Label##################################################################################
                        float minAimSpeed = currentGunInfo.GetAimSpeed(currentGunInfo.GetSightUpgradeGunLevelMin(0));
                        float maxAimSpeed = currentGunInfo.GetAimSpeed(currentGunInfo.GetSightUpgradeGunLevelMax(0));
                        currentGun.maxAimSpeed = maxAimSpeed;
                        currentGun.StatText_AimSpeed = minAimSpeed + txtB + maxAimSpeed + ")";

                        // Damage Label##################################################################################
                        int minGunDamage =
                            (int)
                            (currentGunInfo.GetDamage(
                                currentGunInfo.GetBarrelUpgradeGunLevelMin(0)));
                        // Damage is cast to int, so fractions are dropped: 12.7 shows as 12.
                        int maxGunDamage =
                            (int)
                            (currentGunInfo.GetDamage(
                                currentGunInfo.GetBarrelUpgradeGunLevelMax(0)));
                        currentGun.maxDamage = maxGunDamage;
                        string shotBullets = string.Empty;
                        if (currentGunInfo.BulletsPerShot > 1)
                        {
                            shotBullets = "x" + currentGunInfo.BulletsPerShot;
                        }
                        // For a gun with six bullets per shot, this might read "45x6
                        // [888888][i](90x6)".
                        currentGun.StatText_Damage = LgString.NumberToStringWithCommas(minGunDamage) + shotBullets + txtB +
                                                     LgString.NumberToStringWithCommas(maxGunDamage) + shotBullets + ")";

                        // Fire Rate Label##################################################################################
                        float minFireRate = currentGunInfo.GetFireRate(currentGunInfo.GetTriggerUpgradeGunLevelMin(0));
                        float maxFireRate = currentGunInfo.GetFireRate(currentGunInfo.GetTriggerUpgradeGunLevelMax(0));
                        currentGun.maxFireRate = maxFireRate;
                        currentGun.StatText_FireRate = minFireRate + txtB + maxFireRate + ")";

                        // Magazine Label##################################################################################
                        int minMagazine =
                            currentGunInfo.GetMagazine(currentGunInfo.GetMagazineUpgradeGunLevelMin(0));
                        int maxMagazine =
                            currentGunInfo.GetMagazine(currentGunInfo.GetMagazineUpgradeGunLevelMax(0));
                        currentGun.maxMagazine = maxMagazine;
                        currentGun.StatText_Magazine =
                            minMagazine + txtB + maxMagazine + ")";

                        // Recoil Label##################################################################################
                        float minRecoil = currentGunInfo.GetRecoil(currentGunInfo.GetStockUpgradeGunLevelMin(0));
                        float maxRecoil = currentGunInfo.GetRecoil(currentGunInfo.GetStockUpgradeGunLevelMax(0));
                        currentGun.maxRecoil = maxRecoil;
                        currentGun.StatText_Recoil = minRecoil + txtB + maxRecoil + ")";

                        // Reload Label##################################################################################
                        float minReloadSpeed =
                            currentGunInfo.GetReloadSpeed(currentGunInfo.GetActionUpgradeGunLevelMin(0));
                        float maxReloadSpeed =
                            currentGunInfo.GetReloadSpeed(currentGunInfo.GetActionUpgradeGunLevelMax(0));
                        currentGun.maxReload = maxReloadSpeed;
                        currentGun.StatText_Reload = minReloadSpeed + txtB + maxReloadSpeed + ")";

                        // add to our list
                        parentFsm._GunItemList.Add(currentGun);
                    }
                }
                // Positions are laid out only after all rows exist. IdleState relies on each row's
                // localPosition.x after this call to map between the grid offset and a gun.
                parentFsm._ScrollGrid.GetComponent<UIGrid>().Reposition();
            }
        }

        #endregion

        #region AnimatingInState

        /// <summary>
        /// Plays the slide-in animation and polls until it stops, then picks the tutorial, a
        /// one-time popup or plain idle.
        /// </summary>
        private class AnimatingInState : BaseState
        {
            protected override void EnterState()
            {
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_In);

                // The first check of isPlaying waits a short delay after the animation starts,
                // then WaitOnAnimation runs each frame.
                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(WaitOnAnimation);
            }

            private void WaitOnAnimation()
            {
                if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
                {
                    // The tutorial runs only if Create asked for it and it has never been
                    // completed. Otherwise, at most one introduction popup shows per visit: the
                    // first-visit message, or on a later visit with more than one gun the upgrade
                    // message. Each is marked as happened before it shows.
                    if (parentFsm._bShowTutorial && !Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.WeaponScreenTutorial))
                    {
                        SwapState(new WeaponUpgradeTutorialState());
                    }
                    else
                    {
                        if (!Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstWeaponScreen))
                        {
                            Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstWeaponScreen);
                            BbhCharacterPopupFsm.Create(CharacterType.Pappy, Bbh.Strings.Lookup("TITLE_PAPPY"), Bbh.Strings.Lookup("ST_PAPPY_JUGS1"),
                                Bbh.Strings.Lookup("OK"), string.Empty);
                        }
                        else if (!Bbh.PlayerProgression.HasEverHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstWeaponScreenWithShotgun) && Bbh.CurrentPlayer.Guns.Count > 1)
                        {
                            Bbh.PlayerProgression.SetHasHappened(BbhPlayerProgressionFsm.OneTimeEvent.FirstWeaponScreenWithShotgun);
                            BbhCharacterPopupFsm.Create(CharacterType.Pappy, Bbh.Strings.Lookup("TITLE_PAPPY"), Bbh.Strings.Lookup("ST_PAPPY_UPGRADE10"),
                                Bbh.Strings.Lookup("OK"), string.Empty);
                        }
                        SwapState(new IdleState());
                    }
                }
            }
        }

        #endregion

        #region IdleState

        /// <summary>
        /// The main browsing state. It handles drag and wheel scrolling of the gun list, gun
        /// switching on a timer, and the buttons that lead to buying, equipping, upgrading, skins
        /// and closing.
        /// </summary>
        private class IdleState : BaseState
        {
            private bool bBlockInteraction;
            private float scrollAmount = 20f;
            /// <summary>
            /// Spacing between rows in grid units. The grid offset divided by this gives the row
            /// index.
            /// </summary>
            private float gridWidth = 300f;
            private bool bScrollPressed;
            private bool bScrollHover;
            private float scrollHoverDistance;
            private Vector3 startPressPos;
            private Vector3 gridStartPos;
            private Vector3 gridCurrentPos;
            private float gridTargetXPos;
            /// <summary>
            /// Zero or negative: an index of -n means the grid is shifted so the nth row sits
            /// centred.
            /// </summary>
            private int gridIndex;
            /// <summary>
            /// Gun switching is checked every 0.25 s, not every frame. This timer counts towards
            /// that.
            /// </summary>
            private float gunUpdateDelay;
            /// <summary>
            /// Largest scroll distance, for example 1200 with five guns.
            /// </summary>
            private float maxX;
            private float currencyCheckDelay;

            /// <summary>
            /// Sets up scrolling from the current gun. If no gun was picked, it picks the leftmost
            /// row. Then it attaches every click, press and hover handler the state uses.
            /// </summary>
            protected override void EnterState()
            {
                SetCurrencies();

                maxX = (parentFsm._GunItemList.Count - 1)*gridWidth;

                // adjust the camera
                parentFsm._GunCamera.gameObject.SetActive(true);

                // set the current gun and index to the leftmost one
                int leftMostIndex = 0;
                // minPosX starts as a sentinel above any expected row x, so the first row always
                // sets it.
                float minPosX = 1000.0f;
                for (int gunForLoop = 0; gunForLoop < parentFsm._GunItemList.Count; gunForLoop++)
                {
                    // determine leftmost one
                    if (parentFsm._GunItemList[gunForLoop].ScrollObject.transform.localPosition.x < minPosX)
                    {
                        minPosX = parentFsm._GunItemList[gunForLoop].ScrollObject.transform.localPosition.x;
                        leftMostIndex = gunForLoop;
                    }

                    // determine target xpos
                    if (parentFsm._CurrentGun != null)
                    {
                        // When a current gun exists, the grid is aimed at its row right away, so
                        // returning from another state keeps the same gun centred.
                        if (parentFsm._CurrentGun == parentFsm._GunItemList[gunForLoop])
                        {
                            gridIndex = -gunForLoop;
                            gridTargetXPos = -parentFsm._GunItemList[gunForLoop].ScrollObject.transform.localPosition.x;
                        }
                    }
                }
                if (parentFsm._CurrentGun == null)
                {
                    parentFsm._CurrentGun = parentFsm._GunItemList[leftMostIndex];
                }

                // setup button handlers
                SetClickHandler(parentFsm._CloseButton, ClickedButton_Close);
                for (int gunForLoop = 0; gunForLoop < parentFsm._GunItemList.Count; gunForLoop++)
                {
                    // Every row can be clicked to select it and also drives dragging and wheel
                    // scrolling; the background gives a larger area for the same press and hover
                    // handlers.
                    SetClickHandler(parentFsm._GunItemList[gunForLoop].ScrollObject, ClickedButton_ScrollItem);
                    SetPressHandler(parentFsm._GunItemList[gunForLoop].ScrollObject, PressedButton_Scroll);
                    SetHoverHandler(parentFsm._GunItemList[gunForLoop].ScrollObject, HoverButton_Scroll);
                }

                // clickable area to make scrolling easier
                SetPressHandler(parentFsm._ScrollBg, PressedButton_Scroll);
                SetHoverHandler(parentFsm._ScrollBg, HoverButton_Scroll);

                // The six upgrade buttons share one handler, which tells them apart by instance
                // id.
                SetClickHandler(parentFsm._BuyButton, ClickedButton_Buy);
                SetClickHandler(parentFsm._EquipButton, ClickedButton_Equip);
                SetClickHandler(parentFsm._UpgradeButton_Action, ClickedButton_Upgrade);
                SetClickHandler(parentFsm._UpgradeButton_Barrel, ClickedButton_Upgrade);
                SetClickHandler(parentFsm._UpgradeButton_Magazine, ClickedButton_Upgrade);
                SetClickHandler(parentFsm._UpgradeButton_Sight, ClickedButton_Upgrade);
                SetClickHandler(parentFsm._UpgradeButton_Stock, ClickedButton_Upgrade);
                SetClickHandler(parentFsm._UpgradeButton_Trigger, ClickedButton_Upgrade);

                SetClickHandler(parentFsm._SkinsButton, ClickedButton_ViewSkins);
            }

            /// <summary>
            /// Opens the skin picker for the current gun and logs its id to metrics.
            /// </summary>
            private void ClickedButton_ViewSkins(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                SwapState(new ViewSkinsState());
                Bbh.Metrics.AddProperty("GunId", parentFsm._CurrentGun.GunInfo.UniqueId);
            }


            /// <summary>
            /// Maps the clicked button to its part by comparing instance ids with the six cached
            /// upgrade buttons. GunPartType.None is left only if none match, which trips the debug
            /// assert before ViewUpgradeState is entered.
            /// </summary>
            private void ClickedButton_Upgrade(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);

                GunPartType partType = GunPartType.None;

                int instanceId = go.GetInstanceID();
                if (instanceId == parentFsm._UpgradeButton_Action.GetInstanceID())
                {
                    partType = GunPartType.Action;
                }
                else if (instanceId == parentFsm._UpgradeButton_Barrel.GetInstanceID())
                {
                    partType = GunPartType.Barrel;
                }
                else if (instanceId == parentFsm._UpgradeButton_Magazine.GetInstanceID())
                {
                    partType = GunPartType.Magazine;
                }
                else if (instanceId == parentFsm._UpgradeButton_Sight.GetInstanceID())
                {
                    partType = GunPartType.Sight;
                }
                else if (instanceId == parentFsm._UpgradeButton_Stock.GetInstanceID())
                {
                    partType = GunPartType.Stock;
                }
                else if (instanceId == parentFsm._UpgradeButton_Trigger.GetInstanceID())
                {
                    partType = GunPartType.Trigger;
                }

                LgBaseClass.DebugAssert(!partType.Equals(GunPartType.None),
                    "could not match the upgrade button!!");

                SwapState(new ViewUpgradeState(partType));
            }

            /// <summary>
            /// Rifles go into the primary slot and shotguns into the secondary slot, and the
            /// matching metrics name is updated. The button then hides and the equipped label
            /// shows. Every owned row's cost label is rebuilt, because the gun that held the slot
            /// before now shows "owned" instead of "equipped".
            /// </summary>
            private void ClickedButton_Equip(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                // determine primary or secondary and equip this gun
                switch (parentFsm._CurrentGun.GunInfo.GunType)
                {
                    case GunType.Rifle:
                    {
                        Bbh.CurrentPlayer.PrimaryWeaponId = parentFsm._CurrentGun.GunInfo.UniqueId;
                        Bbh.CurrentPlayer.Metrics.GunEquipedSlotA = parentFsm._CurrentGun.GunInfo.DisplayName;
                    }
                        break;
                    case GunType.Shotgun:
                    {
                        Bbh.CurrentPlayer.SecondaryWeaponId = parentFsm._CurrentGun.GunInfo.UniqueId;
                        Bbh.CurrentPlayer.Metrics.GunEquipedSlotB = parentFsm._CurrentGun.GunInfo.DisplayName;
                    }
                        break;
                    default:
                    {
                        LgBaseClass.DebugAssert(false, "Add support for this guntype: " +
                                                       parentFsm._CurrentGun.GunInfo.GunType);
                    }
                        break;
                }
                go.SetActive(false);
                parentFsm._CanEquipGunLabel.SetActive(true);

                // refresh cost labels if needed
                for (int gunForLoop = 0; gunForLoop < parentFsm._GunItemList.Count; gunForLoop++)
                {
                    if (parentFsm._GunItemList[gunForLoop].bOwnGun)
                    {
                        string costText = "[i]owned";
                        if (parentFsm._GunItemList[gunForLoop].GunInfo.UniqueId == Bbh.CurrentPlayer.PrimaryWeaponId ||
                            parentFsm._GunItemList[gunForLoop].GunInfo.UniqueId == Bbh.CurrentPlayer.SecondaryWeaponId)
                        {
                            costText = "[i][FFFF22]equipped";
                        }
                        LgBaseClass.GameObjectFindChild(parentFsm._GunItemList[gunForLoop].ScrollObject, "CostLabel").GetComponent<UILabel>()
                            .text = costText;
                    }
                }
            }

            /// <summary>
            /// Buying is handled by PurchaseState, which checks the jug balance on entry.
            /// </summary>
            private void ClickedButton_Buy(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                SwapState(new PurchaseState());
            }

            /// <summary>
            /// Pressing records the mouse position and grid offset as the drag origin; releasing
            /// only clears the flag, and the grid keeps easing to the last target.
            /// </summary>
            private void PressedButton_Scroll(GameObject go, bool pressed)
            {
                bScrollPressed = pressed;

                if (pressed)
                {
                    startPressPos = Input.mousePosition;
                    gridStartPos = parentFsm._ScrollGrid.transform.localPosition;
                }
            }

            private void HoverButton_Scroll(GameObject go, bool hover)
            {
                bScrollHover = hover;
            }

            /// <summary>
            /// Clicking a row only sets the scroll target. The current gun changes later in
            /// ScrollUpdate, once the timed check finds the row at that target. Clicking the
            /// current gun does nothing.
            /// </summary>
            private void ClickedButton_ScrollItem(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                for (int gunForLoop = 0; gunForLoop < parentFsm._GunItemList.Count; gunForLoop++)
                {
                    if (parentFsm._GunItemList[gunForLoop].ScrollObject.GetInstanceID() == go.GetInstanceID())
                    {
                        if (parentFsm._CurrentGun.GunInfo.UniqueId != parentFsm._GunItemList[gunForLoop].GunInfo.UniqueId)
                        {
                            gridTargetXPos = -parentFsm._GunItemList[gunForLoop].ScrollObject.transform.localPosition.x;
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// The close button flashes, then the state waits 0.15 s before animating out.
            /// </summary>
            private void ClickedButton_Close(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                SwapState(new DelaySwapState(new AnimatingOutState(), 0.15f));
            }

            /// <summary>
            /// SetGun runs first so a gun change from the previous frame gets its model and panels
            /// before scrolling is processed.
            /// </summary>
            protected override void FrameUpdate()
            {
                SetGun();
                ScrollUpdate();

                // check for new currency values coming in
                currencyCheckDelay = currencyCheckDelay + Time.deltaTime;
                // Balances are refreshed every 0.5 s so that currency bought in another screen
                // shows up without reopening the store.
                if (currencyCheckDelay > 0.5f)
                {
                    currencyCheckDelay = 0.0f;
                    SetCurrencies();
                }
            }

            /// <summary>
            /// Works out the scroll target from dragging or the wheel, eases the grid towards it,
            /// and switches the current gun every 0.25 s when the target has moved to another row.
            /// </summary>
            private void ScrollUpdate()
            {
                if (bScrollPressed)
                {
                    // Drag distance counts twice. For example, with the grid starting at 0 and the
                    // mouse moving 150 left, the grid reaches -300, round(-300/300) gives index -1
                    // and the target is -300, the second row.
                    gridCurrentPos = new Vector3(gridStartPos.x - (startPressPos.x - Input.mousePosition.x)*2,
                        gridStartPos.y, gridStartPos.z);

                    gridIndex =
                        Mathf.Clamp((int) Math.Round(gridCurrentPos.x/gridWidth), -(parentFsm._GunItemList.Count - 1),
                            0);
                    gridTargetXPos = gridIndex*gridWidth;

                    // The target always stays within [-maxX, 0], so it never goes past the first
                    // or last row.
                    gridTargetXPos = Mathf.Clamp(gridTargetXPos, -maxX, 0f);
                }
                else if (bScrollHover)
                {
                    // Wheel up raises the index towards 0, which shows earlier rows; wheel down
                    // lowers it, one row per frame that has wheel input.
                    if (Input.GetAxis("Mouse ScrollWheel") != 0)
                    {
                        if (Input.GetAxis("Mouse ScrollWheel") > 0)
                        {
                            gridIndex++;
                        }
                        else if (Input.GetAxis("Mouse ScrollWheel") < 0)
                        {
                            gridIndex--;
                        }

                        gridIndex = Mathf.Clamp(gridIndex, -(parentFsm._GunItemList.Count - 1), 0);
                        gridTargetXPos = gridIndex*gridWidth;

                        gridTargetXPos = Mathf.Clamp(gridTargetXPos, -maxX, 0f);
                    }
                }

                // evaluate gridpos and push towards target x
                parentFsm._ScrollGrid.transform.localPosition +=
                    new Vector3((gridTargetXPos - parentFsm._ScrollGrid.transform.localPosition.x)*0.1f, 0f, 0f);

                // update gun display only when needed and on a timer
                gunUpdateDelay = gunUpdateDelay + Time.deltaTime;
                // The switch needs a row whose x equals exactly the negated target. Targets from
                // dragging and the wheel are multiples of gridWidth, and targets from clicks are
                // copied from row positions. If no row matches, the current gun stays.
                if (gunUpdateDelay > 0.25f)
                {
                    gunUpdateDelay = 0.0f;
                    if (parentFsm._CurrentGun != null)
                    {
                        if (gridTargetXPos != -parentFsm._CurrentGun.ScrollObject.transform.localPosition.x)
                        {
                            for (int gunForLoop = 0; gunForLoop < parentFsm._GunItemList.Count; gunForLoop++)
                            {
                                if (parentFsm._GunItemList[gunForLoop].ScrollObject.transform.localPosition.x ==
                                    -gridTargetXPos)
                                {
                                    // The old model is destroyed and the flag cleared, so SetGun
                                    // instantiates the new gun's model on the next frame.
                                    if (parentFsm._CurrentGun.ModelGo != null)
                                    {
                                        UnityEngine.Object.DestroyImmediate(parentFsm._CurrentGun.ModelGo);
                                        parentFsm._CurrentGun.ModelGo = null;
                                    }

                                    parentFsm._CurrentGun = parentFsm._GunItemList[gunForLoop];
                                    parentFsm._bHaveSetGun = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region ViewUpgradeState

        /// <summary>
        /// Upgrades one part of an owned gun with jugs. It zooms the model on the part, asks for
        /// confirmation or offers the jug store when the balance is short, spends the jugs on the
        /// server and upgrades the part on success. It returns to IdleState after the zoom-out
        /// finishes.
        /// </summary>
        private class ViewUpgradeState : BaseState
        {
            private GunType _GunType;
            private GunPartType _Part;
            /// <summary>
            /// Jug cost of the next level of this part, read on entry.
            /// </summary>
            private int _HardCurrencyCost;

            private string gunId = string.Empty;
            /// <summary>
            /// Set while the confirm prompt is up. Yes and No act only while it is set, so one
            /// prompt can trigger only one spend or leave.
            /// </summary>
            private bool bAskingSpendHardCurrencyConfirm;
            /// <summary>
            /// Set while the "can't afford" dialog is open, so MessageHandler only reacts to that
            /// dialog's close.
            /// </summary>
            private bool bCantAfford;
            /// <summary>
            /// Set by Leave. FrameUpdate then waits for the zoom-out before going back to idle.
            /// </summary>
            private bool bWaitingToLeave;

            public ViewUpgradeState(GunPartType part)
            {
                _Part = part;
            }

            /// <summary>
            /// The cost comes from the player's own gun. The upgrade buttons that lead here are
            /// only shown for owned guns, so that gun exists.
            /// </summary>
            protected override void EnterState()
            {
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MessageHandler);

                // get the cost of the upgrade
                gunId = parentFsm._CurrentGun.GunInfo.UniqueId;
                BbhGun.Gun ourGun = Bbh.CurrentPlayer.GetOurGunById(gunId);
                GunData.GunInfo gunInfo = GunData.GetGunById(gunId);
                _GunType = gunInfo.GunType;
                _HardCurrencyCost = ourGun.GetJugsNeededForUpgradeByType(_Part); // this is where it should grab cost depending on the upgrade you are at already
                // A balance equal to the cost is enough.
                if (Bbh.Server.Jugs >= _HardCurrencyCost)
                {
                    ConfirmPurchaseWithHardCurrency();
                }
                else
                {
                    ConfirmCantAfford();
                }


                // add the appropriate button handlers
                SetClickHandler(parentFsm._Prompt_Button1, ClickedButton_Yes);
                // Prompt handlers are attached in both cases, but only the confirm path shows the
                // prompt panel; the short path uses a separate dialog screen.
                SetClickHandler(parentFsm._Prompt_Button2, ClickedButton_No);


                // zoom the gun model
                parentFsm._HelperFsm.ZoomGun(true, parentFsm._CurrentGun.GunInfo.UniqueId, _Part,
                    parentFsm._CurrentGun.ModelGo);
            }

            /// <summary>
            /// Confirming hides the prompt and sends the jug spend to the server with the upgrade
            /// reason. PurchaseResult handles the reply, and the transaction spinner stays up until
            /// then.
            /// </summary>
            private void ClickedButton_Yes(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                AnimationManager.PlayAnimation(parentFsm._Prompt_Root, BbhGuiAnimBank.Animations.Slide_Bottom_Out);
                if (bAskingSpendHardCurrencyConfirm)
                {
                    bAskingSpendHardCurrencyConfirm = false;

                    Bbh.ShowTransactionSpinner(true);
                    AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(PurchaseResult, true);
                    Bbh.Server.SpendJugs(parentFsm.InstanceId, _HardCurrencyCost,
                        IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade,
                        Bbh.Strings.Lookup("POPUPS_BUYING") + _Part, true);
                }
            }

            /// <summary>
            /// Declining hides the prompt and zooms the gun back out without spending.
            /// </summary>
            private void ClickedButton_No(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                AnimationManager.PlayAnimation(parentFsm._Prompt_Root, BbhGuiAnimBank.Animations.Slide_Bottom_Out);
                if (bAskingSpendHardCurrencyConfirm)
                {
                    bAskingSpendHardCurrencyConfirm = false;
                    Leave();
                }
            }

            /// <summary>
            /// Leaving waits for the helper fsm's zoom to finish, so IdleState starts with the gun
            /// at default zoom.
            /// </summary>
            protected override void FrameUpdate()
            {
                if (bWaitingToLeave && parentFsm._HelperFsm.DoneZooming())
                {
                    SwapState(new IdleState());
                }
            }

            /// <summary>
            /// Both outcomes leave the state. If the dialog was not cancelled, the jug tab of the
            /// store opens first.
            /// </summary>
            private void MessageHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (bCantAfford)
                {
                    bCantAfford = false;
                    if (!m.Cancelled)
                    {
                        // switch to store screen!
                        BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.GunScreen_GunUpgrade,  BbhStoreScreenFsm.StoreTab.HardCurrency);
                        Leave();
                    }
                    else
                    {
                        Leave();
                    }
                }
            }

            /// <summary>
            /// The spinner is hidden first in both cases. An error shows the failure dialog;
            /// success upgrades the part.
            /// </summary>
            private void PurchaseResult(BbhFsmMessages.Server.CurrencyModifyResponse obj)
            {
                Bbh.ShowTransactionSpinner(false);
                if (obj.Error)
                {
                    FailedPurchase();
                }
                else
                {
                    SuccessfulPurchase();
                }
            }

            /// <summary>
            /// Builds the dialog text from the localized strings around the needed jug cost in
            /// yellow. The dialog's close arrives as a ScreenClosed message.
            /// </summary>
            private void ConfirmCantAfford()
            {
                // ask whether they want to go buy the jugs or not!
                bCantAfford = true;
                string titleTxt = Bbh.Strings.Lookup("POPUPS_AFFORD1");
                string msgTxt = Bbh.Strings.Lookup("POPUPS_AFFORD2") + " [FFFF66]" + _HardCurrencyCost + " " +
                                Bbh.Strings.Lookup("POPUPS_JUGS") + "[-] " + Bbh.Strings.Lookup("POPUPS_AFFORD3");
                string yesTxt = Bbh.Strings.Lookup("POPUPS_BUYJUGS");
                string noTxt = Bbh.Strings.Lookup("POPUPS_CANCEL");
                
                
                BbhDialogPromptFsm.Create(titleTxt, msgTxt, yesTxt, noTxt, false);
            }

            /// <summary>
            /// Fills the prompt with a preview of the stat change for this part. For example,
            /// reload 2.5 with a preview of 2.1 shows "(2.5 - 0.4)" and the new value 2.1 in green,
            /// followed by the jug cost.
            /// </summary>
            private void ConfirmPurchaseWithHardCurrency()
            {
                bAskingSpendHardCurrencyConfirm = true;

                string titleTxt = Bbh.Strings.Lookup("POPUPS_CONFIRM");
                // assemble the gunstat change string
                GunStatType statType = GunStatType.None;
                float previousValue = 0f;
                switch (_Part)
                {
                    case GunPartType.Action:
                        statType = GunStatType.ReloadSpeed;
                        previousValue = parentFsm._CurrentGun.Gun.Current_ReloadSpeed;
                        break;
                    case GunPartType.Barrel:
                        statType = GunStatType.Damage;
                        previousValue =
                            parentFsm._CurrentGun.Gun.CalcDamage(AnimalType.WhiteTail_Buck, HitColliderType.Head);
                        break;
                    case GunPartType.Magazine:
                        statType = GunStatType.Magazine;
                        previousValue = parentFsm._CurrentGun.Gun.Current_Magazine;
                        break;
                    case GunPartType.Sight:
                        statType = GunStatType.AimSpeed;
                        previousValue = parentFsm._CurrentGun.Gun.Current_AimSpeed;
                        break;
                    case GunPartType.Stock:
                        statType = GunStatType.Recoil;
                        previousValue = parentFsm._CurrentGun.Gun.Current_Recoil;
                        break;
                    case GunPartType.Trigger:
                        statType = GunStatType.FireRate;
                        previousValue = parentFsm._CurrentGun.Gun.Current_FireRate;
                        break;
                    default:
                    {
                        LgBaseClass.DebugAssert(false, "Add support for this part type: " + _Part);
                    }
                        break;
                }

                float previewStat = parentFsm._CurrentGun.Gun.PreviewStatByPart(statType, _Part);
                // The change is rounded to two decimals: a difference of 3.237 becomes 323.7,
                // rounds to 324 and divides back to 3.24.
                float changeAmount = Mathf.RoundToInt((previewStat - previousValue)*100.0f)/100.0f;

                string changeString = "[BBBBBB][i](" + previousValue;
                // A zero change falls into the minus branch and shows " - 0"; negative changes are
                // flipped so only the sign text carries the direction.
                if (changeAmount > 0.0f)
                {
                    changeString += " + ";
                }
                else
                {
                    changeString += " - ";
                    changeAmount = changeAmount*-1;
                }
                changeString += changeAmount + ")[-][/i] ";

                string msgTxt = "Upgrade " + statType.ToString().ToUpper() + " to [b][44FF44]" + previewStat +
                                "[/b][-] " +
                                changeString +
                                "for [FFFF66]" + _HardCurrencyCost + " JUGS[-]?";

                string yesTxt = Bbh.Strings.Lookup("POPUPS_YES");
                string noTxt = Bbh.Strings.Lookup("POPUPS_NO");

                // add the panel elements with the tween goods!
                parentFsm._Prompt_TitleLabel.text = titleTxt;
                parentFsm._Prompt_MessageLabel.text = msgTxt;
                parentFsm._Prompt_Root.SetActive(true);
                AnimationManager.PlayAnimation(parentFsm._Prompt_Root, BbhGuiAnimBank.Animations.Slide_Bottom_In);
            }

            /// <summary>
            /// On a confirmed spend, plays the effects and level-up sound, raises the part level on
            /// the player's gun, logs the new level, records the jugs spent when a safari mode is
            /// active, saves, and starts leaving. ExitState then refreshes the panel.
            /// </summary>
            private void SuccessfulPurchase()
            {
                // do the fancy effect
                parentFsm._UpgradeEffect1.Play();
                parentFsm._UpgradeEffect2.Play();
                Bbh.SoundPlayer.LevelUp();

                // upgrade the spent part
                Bbh.CurrentPlayer.GetOurGunById(gunId).UpgradePart(_Part);

                Bbh.Metrics.AddProperty("SelectedGunToUpgrade", gunId.ToString());
                Bbh.Metrics.AddProperty("LeveledUpPart", _Part.ToString());
                Bbh.Metrics.AddProperty("PartNewLevel", Bbh.CurrentPlayer.GetOurGunById(gunId).GetPartLevelByType(_Part));
                Bbh.Metrics.TrackEvent("LeveledUpGunPart");

                if (Bbh.SafariModeFsm != null)
                {
                    Bbh.SafariProgressFsm.SetMeta_SpentJugs_GunUpgrades(_HardCurrencyCost);
                }

                // save the game
                Bbh.Server.SaveGame();
                Leave();
            }

            /// <summary>
            /// A failed spend shows the failure dialog and leaves without touching the gun.
            /// MessageHandler ignores that dialog's close, because bCantAfford is not set.
            /// </summary>
            private void FailedPurchase()
            {
                string title = Bbh.Strings.Lookup("POPUPS_FAILED");
                string msg = Bbh.Strings.Lookup("POPUPS_FAILED2");
                string okTxt = Bbh.Strings.Lookup("OK");
                string cancelTxt = string.Empty;
                Bbh.Metrics.TrackEvent("LeveledUpGunPartFailed");
                BbhDialogPromptFsm.Create(title, msg, okTxt, cancelTxt);

                Leave();
            }

            /// <summary>
            /// Shows a cancelled-purchase dialog and leaves, like FailedPurchase but with its own
            /// text and no metrics event.
            /// </summary>
            private void CanceledPurchase()
            {
                string title = Bbh.Strings.Lookup("POPUPS_CANCELED");
                string msg = Bbh.Strings.Lookup("POPUPS_CANCELED2");
                string okTxt = Bbh.Strings.Lookup("OK");
                string cancelTxt = string.Empty;
                BbhDialogPromptFsm.Create(title, msg, okTxt, cancelTxt);

                Leave();
            }

            /// <summary>
            /// Zooms the model back out; FrameUpdate swaps to IdleState once the zoom is done.
            /// </summary>
            private void Leave()
            {
                parentFsm._HelperFsm.ZoomGun(false, string.Empty, GunPartType.None, null);
                bWaitingToLeave = true;
            }

            /// <summary>
            /// Refreshes levels, costs and button visibility, so the panel shows the upgrade after
            /// a purchase.
            /// </summary>
            protected override void ExitState()
            {
                SetStats();
            }
        }

        #endregion

        #region PurchaseState

        /// <summary>
        /// Buys the current, unowned gun with jugs. On success it gives the gun to the player,
        /// equips it in its slot, updates the rows and shows the weapon reward screen; on failure
        /// or a short balance it shows a dialog. Every path returns to IdleState through
        /// MenuClosedHandler.
        /// </summary>
        private class PurchaseState : BaseState
        {
            private bool bPurchaseComplete;
            private int gunPrice;
            private bool bCanAfford;
            private bool bShowingCantAfford;
            private bool bFailedPurchase;

            /// <summary>
            /// A balance at or above the price goes straight to the server spend without a confirm
            /// step; a smaller one opens the "can't afford" dialog.
            /// </summary>
            protected override void EnterState()
            {
                gunPrice = parentFsm._CurrentGun.GunInfo.GetCost();
                bCanAfford = Bbh.Server.Jugs >= gunPrice;
                if (bCanAfford)
                {
                    // purchase the gun!
                    Bbh.ShowTransactionSpinner(true);
                    Bbh.Server.SpendJugs(parentFsm.InstanceId, gunPrice,
                        IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade, "Buying new gun", true);
                }
                else
                {
                    // go to storescreen with hard currency!
                    CantAfford();
                }

                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(MenuClosedHandler);
                AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(PurchaseResult, true);
            }

            /// <summary>
            /// The spinner shown on entry is hidden before either outcome is handled.
            /// </summary>
            private void PurchaseResult(BbhFsmMessages.Server.CurrencyModifyResponse m)
            {
                Bbh.ShowTransactionSpinner(false);

                if (m.Error)
                {
                    PurchaseFailed();
                }
                else
                {
                    PurchaseSuccess();
                }
            }

            /// <summary>
            /// Gives the gun to the player and saves at once. It then updates the current item and
            /// its row, equips the gun, refreshes every owned row's label, logs the purchase and
            /// shows the skins button. The reward screen opened here leads back to IdleState when
            /// MenuClosedHandler sees it close.
            /// </summary>
            private void PurchaseSuccess()
            {
                bPurchaseComplete = true;

                // show message! then show a reward celebration!
                Bbh.CurrentPlayer.GiveWeapon(parentFsm._CurrentGun.GunInfo.GunModel);
              
                // save the game
                Bbh.Server.SaveGame();
                parentFsm._CurrentGun.bOwnGun = true;
                parentFsm._BuyButton.SetActive(false);

                // update the svcrollitem in the scrolllist and the statroot/buyroot/upgraderoot stuff
                string costText = "[i][FFFF22]equipped";
                // The row changes to the owned look: icon hidden, cost label centred and set to
                // equipped, sale badge removed.
                LgBaseClass.GameObjectFindChild(parentFsm._CurrentGun.ScrollObject, "Icon").SetActive(false);
                GameObject costLabel = LgBaseClass.GameObjectFindChild(parentFsm._CurrentGun.ScrollObject, "CostLabel");
                Vector3 prevPos = costLabel.transform.localPosition;
                costLabel.transform.localPosition = new Vector3(0f, prevPos.y, prevPos.z);
                LgBaseClass.GameObjectFindChild(parentFsm._CurrentGun.ScrollObject, "CostLabel").GetComponent<UILabel>().text = costText;
                LgBaseClass.GameObjectFindChild(parentFsm._CurrentGun.ScrollObject, "Sale").SetActive(false);
                parentFsm._CanEquipGunLabel.SetActive(true);
                parentFsm._EquipButton.SetActive(false);

                // activate the stats and such
                BbhReceiveWeaponScreenFsm.Create(parentFsm._CurrentGun.GunInfo.GunModel, null);

                // update this with ourgun
                for (int gunForLoop = 0; gunForLoop < parentFsm._GunItemList.Count; gunForLoop++)
                {
                    // The item's preview gun object is swapped for the one the player now owns, so
                    // later upgrades and skins act on the saved gun.
                    if (parentFsm._CurrentGun.GunInfo.UniqueId == parentFsm._GunItemList[gunForLoop].GunInfo.UniqueId)
                    {
                        parentFsm._CurrentGun.bOwnGun = true;
                        parentFsm._CurrentGun.Gun =
                            Bbh.CurrentPlayer.GetGunById(parentFsm._CurrentGun.GunInfo.UniqueId);
                        break;
                    }
                }

                AddToMeticsForUnlockedGuns(parentFsm._CurrentGun.GunInfo.UniqueId);

                // determine primary or secondary and equip this gun
                switch (parentFsm._CurrentGun.GunInfo.GunType)
                {
                    // Equipping follows the same type-to-slot rule as ClickedButton_Equip, so the
                    // new gun replaces whatever held its slot.
                    case GunType.Rifle:
                    {
                        Bbh.CurrentPlayer.PrimaryWeaponId = parentFsm._CurrentGun.GunInfo.UniqueId;
                        Bbh.CurrentPlayer.Metrics.GunEquipedSlotA = parentFsm._CurrentGun.GunInfo.DisplayName;
                    }
                        break;
                    case GunType.Shotgun:
                    {
                        Bbh.CurrentPlayer.SecondaryWeaponId = parentFsm._CurrentGun.GunInfo.UniqueId;
                        Bbh.CurrentPlayer.Metrics.GunEquipedSlotB = parentFsm._CurrentGun.GunInfo.DisplayName;
                    }
                        break;
                    default:
                    {
                        LgBaseClass.DebugAssert(false, "Add support for this guntype: " +
                                                       parentFsm._CurrentGun.GunInfo.GunType);
                    }
                        break;
                }

                // refresh cost labels if needed
                for (int gunForLoop = 0; gunForLoop < parentFsm._GunItemList.Count; gunForLoop++)
                {
                    // Every owned row is rebuilt, so the gun that lost its slot now shows "owned".
                    if (parentFsm._GunItemList[gunForLoop].bOwnGun)
                    {
                        string subText = "[i]owned";
                        if (
                            parentFsm._GunItemList[gunForLoop].GunInfo.UniqueId == Bbh.CurrentPlayer.PrimaryWeaponId ||
                            parentFsm._GunItemList[gunForLoop].GunInfo.UniqueId == Bbh.CurrentPlayer.SecondaryWeaponId)
                        {
                            subText = "[i][FFFF22]equipped";
                        }
                        GameObject cl = LgBaseClass.GameObjectFindChild(parentFsm._GunItemList[gunForLoop].ScrollObject, "CostLabel");
                        cl.GetComponent<UILabel>().text = subText;
                    }
                }

                Bbh.Metrics.AddProperty("PurchasedGun", parentFsm._CurrentGun.GunInfo.UniqueId);
                Bbh.Metrics.TrackEvent("PurchasingGunFromStoreSuccess");

                // they own the gun now, so show the skins button with its current skin
                parentFsm._SkinsButtonRoot.SetActive(true);

                // A new gun shows its current skin thumbnail, or none if its skin id has no entry.
                GunSkinData.GunSkinInfo lastInfo = GunSkinData.GetSkinById(parentFsm._CurrentGun.Gun.CurrentSkin);
                if (lastInfo != null)
                {
                    parentFsm._SkinsCurrentTexture.gameObject.SetActive(true);
                    parentFsm._SkinsCurrentTexture.spriteName = lastInfo.ImageName;
                }
                else
                {
                    parentFsm._SkinsCurrentTexture.gameObject.SetActive(false);
                }
            } //end purchase success

            /// <summary>
            /// Shows a dialog and sets a flag, so closing that dialog returns to IdleState.
            /// </summary>
            private void PurchaseFailed()
            {
                // show message
                bFailedPurchase = true;
                string failedTitle = "FAILURE!";
                string failedMessage = "You failed to purchased this gun!";
                string okTxt = "OK";
                Bbh.Metrics.AddProperty("PurchasedGun", parentFsm._CurrentGun.GunInfo.UniqueId);
                Bbh.Metrics.TrackEvent("PurchasingGunFromStoreFailed");
                BbhDialogPromptFsm.Create(failedTitle, failedMessage, okTxt, string.Empty, true);
            }

            /// <summary>
            /// The message names the shortfall, for example a price of 5,000 with 3,200 jugs reads
            /// "1,800 more". The dialog's close decides between IdleState and the jug store.
            /// </summary>
            private void CantAfford()
            {
                // see if they want to go an purchase jugs with their own money
                bShowingCantAfford = true;
                string costTitle = "CAN'T AFFORD";
                string msgBlurb = "\nYou need [FFFF66]" + LgString.NumberToStringWithCommas(gunPrice - Bbh.Server.Jugs) + "[-] more JUGS!";
                string costMessage = "You do not have enough to purchase this gun!" + msgBlurb;
                string yesTxt = "GET JUGS";
                string noTxt = "OK";
                BbhDialogPromptFsm.Create(costTitle, costMessage, yesTxt, noTxt, true);
            }

            /// <summary>
            /// Dialog closes are routed by flag: a cancelled "can't afford" dialog goes back to
            /// idle, a confirmed one goes back to idle and opens the jug store tab, and a failure
            /// dialog goes back to idle. The reward screen closing after a success also goes back
            /// to idle.
            /// </summary>
            private void MenuClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == GetDefaultName<BbhDialogPromptFsm>())
                {
                    // send to store
                    if (bShowingCantAfford)
                    {
                        bShowingCantAfford = false;
                        if (m.Cancelled)
                        {
                            SwapState(new IdleState());
                        }
                        else
                        {
                            // send them to the jugs tab in the store
                            SwapState(new IdleState());
                            BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.GunScreen_BuyGun,
                                BbhStoreScreenFsm.StoreTab.HardCurrency);
                        }
                    }

                    if (bFailedPurchase)
                    {
                        bFailedPurchase = false;
                        SwapState(new IdleState());
                    }
                }

                if (m.ScreenName == GetDefaultName<BbhReceiveWeaponScreenFsm>())
                {
                    SwapState(new IdleState());
                }
            }

            /// <summary>
            /// Leaving refreshes the upgrade panel, which matters after a success because the gun
            /// is now owned.
            /// </summary>
            protected override void ExitState()
            {
                SetStats();
            }
        }

        #endregion

        #region ViewSkinsState

        /// <summary>
        /// Skin picker for the current gun. Clicking a tile previews that skin on the model; owned
        /// skins are equipped when the picker closes, and unowned ones can be bought with jugs or
        /// cash.
        /// </summary>
        private class ViewSkinsState : BaseState
        {
            /// <summary>
            /// Maps each pooled tile to its skin, for click lookup and for the equip decision in
            /// ExitState.
            /// </summary>
            private Dictionary<GameObject, GunSkinData.GunSkinInfo> skinDict =
                new Dictionary<GameObject, GunSkinData.GunSkinInfo>();

            private GameObject currentSelectedSkinGo;
            private GunSkinData.GunSkinInfo currentSelectedSkinInfo;
            private bool bAskingIfSure;
            /// <summary>
            /// Copy of the current gun that takes preview skins, so the real gun's CurrentSkin
            /// changes only on purchase or on equip at exit.
            /// </summary>
            private BbhGun.Gun previewSkinGun;
            private GunSetupHelper gHelper;

            /// <summary>
            /// Hides the current-skin thumbnail, builds one pooled tile per skin of this gun model,
            /// highlights the equipped skin, and attaches the tile, close, buy and message
            /// handlers.
            /// </summary>
            protected override void EnterState()
            {
                parentFsm._SkinsCurrentRoot.SetActive(false);
                parentFsm._SkinsViewCloseCollider.SetActive(true);

                // create new gun and duplicate info onto it. Then assign it as you click on skins!
                previewSkinGun = LgJsonNode.Create<BbhGun.Gun>();
                previewSkinGun.SetupPreviewGun(parentFsm._CurrentGun.Gun, GunPartType.None);
                gHelper = parentFsm._CurrentGun.ModelGo.GetComponent<GunSetupHelper>();

                parentFsm._SkinsViewGrid.gameObject.SetActive(true);

                IList<GunSkinData.GunSkinInfo> skinList = GunSkinData.GetAllSkinsForGun(parentFsm._CurrentGun.GunInfo.GunModel);
                for (int skinForLoop = 0; skinForLoop < skinList.Count; skinForLoop++)
                {
                    GunSkinData.GunSkinInfo info = skinList[skinForLoop];

                    // add gameobject
                    GameObject skinGo = parentFsm._SkinsPool.UseElement();
                    // Default skins get a "1_" prefix and others "4_", so defaults sort first by
                    // name. For example a default skin might be named "1_X_Default".
                    if (info.UniqueId.EndsWith("_Default"))
                    {
                        skinGo.name = "1_";
                    }
                    else
                    {
                        skinGo.name = "4_";
                    }
                    skinGo.name += info.UniqueId;
                    LgBaseClass.GameObjectFindChild(skinGo, "SkinIcon").GetComponent<UISprite>().spriteName = info.ImageName;
                    skinDict.Add(skinGo, info);

                    // check if currentskin
                    if (info.UniqueId == parentFsm._CurrentGun.Gun.CurrentSkin)
                    {
                        currentSelectedSkinGo = skinGo;
                        currentSelectedSkinInfo = info;
                        SetSelectedBg(true);
                    }

                    // Only skins enabled in stores are shown; in the editor, championship skins
                    // are shown as well.
                    bool bEnabled = GunSkinData.IsSkinEnabledInStores(info);
                    if (LgBaseClass.IsEditor() && info.GunSkinType == GunSkinType.Championship)
                    {
                        bEnabled = true;
                    }
                    skinGo.SetActive(bEnabled);
                }

                // Repositioning after the tiles are activated or hidden closes the gaps left by
                // hidden ones.
                parentFsm._SkinsViewGrid.Reposition();

                // The skins button now reads EQUIP; ExitState switches it back to PAINTS.
                LgBaseClass.GameObjectFindChild(parentFsm._SkinsButton, "Label").GetComponent<UILabel>().text = "EQUIP";

                // adding button handler
                foreach (KeyValuePair<GameObject, GunSkinData.GunSkinInfo> key2 in skinDict)
                {
                    SetClickHandler(key2.Key, ClickedButton_Skin);
                }
                SetClickHandler(parentFsm._SkinsViewCloseCollider, ClickedButton_Close);
                SetClickHandler(parentFsm._SkinsBuyButton, ClickedButton_Buy);


                AddMessageHandler<BbhFsmMessages.Server.CurrencyModifyResponse>(PurchaseResult, true);
                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
            }

            /// <summary>
            /// Acts only when the purchase confirmation popup closes. If the player confirmed, the
            /// spend is sent in the skin's currency, and the metrics event is logged as soon as the
            /// request is sent. A cancel only clears the flag.
            /// </summary>
            private void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == GetDefaultName<BbhCharacterPopupFsm>() && bAskingIfSure)
                {
                    // go ahead and try to buy this skin!
                    bAskingIfSure = false;
                    if (!m.Cancelled)
                    {
                        Bbh.ShowTransactionSpinner(true);
                        if (currentSelectedSkinInfo.PriceType == CurrencyType.Jugs)
                        {
                            Bbh.Server.SpendJugs(parentFsm.InstanceId, currentSelectedSkinInfo.GetCost(),
                                IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade, "Buying new gun skin", true);
                        }
                        else if (currentSelectedSkinInfo.PriceType == CurrencyType.Cash)
                        {
                            Bbh.Server.SpendCash(parentFsm.InstanceId, currentSelectedSkinInfo.GetCost(),
                                IBbhNodeServerManager.CurrencyGainReason.WeaponUpgrade, "Buying new gun skin", true);
                        }
                        Bbh.Metrics.AddProperty("GunId", parentFsm._CurrentGun.GunInfo.UniqueId);
                        Bbh.Metrics.AddProperty("SkinId", currentSelectedSkinInfo.UniqueId);
                        Bbh.Metrics.AddProperty("Price", currentSelectedSkinInfo.GetCost() + " " +
                            currentSelectedSkinInfo.PriceType);
                        Bbh.Metrics.TrackEvent("Skins_Purchased");
                    }
                }
            }

            /// <summary>
            /// An error shows the failure dialog and goes back to idle. On success the effects
            /// play, balances and thumbnail refresh, the skin is added to the owned set and made
            /// current, and the game is saved before going back to idle.
            /// </summary>
            private void PurchaseResult(BbhFsmMessages.Server.CurrencyModifyResponse m)
            {
                Bbh.ShowTransactionSpinner(false);
                if (m.Error)
                {
                    BbhDialogPromptFsm.Create(Bbh.Strings.Lookup("POPUPS_FAILED"), Bbh.Strings.Lookup("POPUPS_FAILED2"),
                        Bbh.Strings.Lookup("OK"), string.Empty);
                    SwapState(new IdleState());
                    return;
                }

                // do the effect
                parentFsm._UpgradeEffect1.Play();
                parentFsm._UpgradeEffect2.Play();
                Bbh.SoundPlayer.LevelUp();

                SetCurrencies();
                parentFsm._SkinsCurrentTexture.spriteName = currentSelectedSkinInfo.ImageName;

                // Dictionary.Add throws for a key that already exists. The buy button is only
                // shown for skins DoOwnGunSkin reports as not owned, which keeps the id new.
                Bbh.CurrentPlayer.GunSkinsOwned.Add(currentSelectedSkinInfo.UniqueId, -1);
                parentFsm._CurrentGun.Gun.CurrentSkin = currentSelectedSkinInfo.UniqueId;
                Bbh.Server.SaveGame();
                SwapState(new IdleState());
            }

            /// <summary>
            /// Checks the balance in the skin's currency. Enough currency opens a confirmation
            /// popup. Too little shows the shortfall and opens the store on the matching tab; for
            /// example, a cost of 2,000 with 500 jugs reads "1,500 more Jugs". Any other price type
            /// keeps a balance of 0.
            /// </summary>
            private void ClickedButton_Buy(GameObject go)
            {
                Bbh.SoundPlayer.ButtonClick();
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);
                int currency = 0;
                string currencyTypeStr = string.Empty;
                BbhStoreScreenFsm.StoreTab _StoreTab = BbhStoreScreenFsm.StoreTab.None;
                if (currentSelectedSkinInfo.PriceType == CurrencyType.Jugs)
                {
                    currency = Bbh.Server.Jugs;
                    currencyTypeStr = "Jugs";
                    _StoreTab = BbhStoreScreenFsm.StoreTab.HardCurrency;
                    }
                else if (currentSelectedSkinInfo.PriceType == CurrencyType.Cash)
                {
                    currency = Bbh.Server.Cash;
                    currencyTypeStr = "Cash";
                    _StoreTab = BbhStoreScreenFsm.StoreTab.SoftCurrency;
                }

                if (currency >= currentSelectedSkinInfo.GetCost())
                {
                    string titleTxt = "Pappy";
                    string msgTxt = "Are you sure you want to buy this paint for [FFFF66][i]" +
                                    LgString.NumberToStringWithCommas(currentSelectedSkinInfo.GetCost()) + "[-][/i] " + currencyTypeStr + "?";
                    string yesTxt = "BUY";
                    string noTxt = "CANCEL";
                    BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleTxt, msgTxt, yesTxt, noTxt);
                    bAskingIfSure = true;
                }
                else
                {
                    string titleTxt = "Pappy";
                    string msgTxt = "You Need [FFFF66][i]" + LgString.NumberToStringWithCommas(currentSelectedSkinInfo.GetCost() - currency) + "[-][/i] more " +  currencyTypeStr + "!";
                    string okTxt = "OK";
                    BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleTxt, msgTxt, okTxt, string.Empty);
                    // send them to the store screen...
                    BbhStoreScreenFsm.Create(BbhStoreScreenFsm.RefLocation.GunScreen_BuySkin, _StoreTab);
                }
            }

            /// <summary>
            /// Closing returns to idle; ExitState does the equip and cleanup.
            /// </summary>
            private void ClickedButton_Close(GameObject go)
            {
                AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(parentFsm._SkinsButton, "Flash"),
                    BbhGuiAnimBank.Animations.Fade_Out);
                SwapState(new IdleState());
            }

            /// <summary>
            /// Selecting a new tile moves the highlight and previews the skin on the model. For an
            /// owned skin the equip button shows and the buy button hides. For an unowned one the
            /// buy button shows its price and sale badge and the equip button hides.
            /// </summary>
            private void ClickedButton_Skin(GameObject go)
            {
                if (go != currentSelectedSkinGo)
                {
                    foreach (KeyValuePair<GameObject, GunSkinData.GunSkinInfo> key in skinDict)
                    {
                        if (key.Key == go)
                        {
                            SetSelectedBg(false);

                            currentSelectedSkinGo = go;
                            currentSelectedSkinInfo = key.Value;
                            SetSelectedBg(true);

                            // update gun visuals...
                            previewSkinGun.CurrentSkin = key.Value.UniqueId;
                            UpdateGunVisuals(previewSkinGun);


                            if (GunSkinData.DoOwnGunSkin(key.Value.UniqueId))
                            {
                                // they own it, it's already equipped/default!
                                parentFsm._SkinsBuyButton.SetActive(false);
                                parentFsm._SkinsButton.SetActive(true);
                            }
                            else
                            {
                                // not owned, enable BUY button
                                parentFsm._SkinsBuyButton.SetActive(true);
                                LgBaseClass.GameObjectFindChild(parentFsm._SkinsBuyButton, "CostLabel").GetComponent<UILabel>().text =
                                    LgString.NumberToStringWithCommas(key.Value.GetCost());
                                parentFsm._SkinsButton.SetActive(false);

                                parentFsm._SkinSale_Root.SetActive(key.Value.IsOnSale());
                                parentFsm._SkinSale_Label.text = "[i]" + key.Value.SalePercent() + "% OFF";
                            }
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Safe to call before anything is selected, since it only touches the Selected child
            /// of the current tile.
            /// </summary>
            private void SetSelectedBg(bool enable)
            {
                if (currentSelectedSkinGo != null)
                {
                    LgBaseClass.GameObjectFindChild(currentSelectedSkinGo, "Selected").SetActive(enable);
                }
            }

            /// <summary>
            /// Reapplies parts and skin to the displayed model, either for the preview copy or for
            /// the real gun.
            /// </summary>
            private void UpdateGunVisuals(BbhGun.Gun gun)
            {
                // update the gun model!
                if (gHelper != null)
                {
                    gHelper.SetupGun(gun);
                }
            }

            /// <summary>
            /// Returns all tiles to the pool and resets the picker UI. If the last selected skin is
            /// owned and not current, it is equipped and the game saved. The model then shows the
            /// real gun again. For example, picking owned skin B while A is equipped equips B;
            /// picking unowned C and closing leaves A.
            /// </summary>
            protected override void ExitState()
            {
                SetSelectedBg(false);
                parentFsm._SkinsPool.ReturnAll();

                // Every grid child is also deactivated by hand, so no tile stays visible under the
                // hidden grid.
                for (int skinForLoop = 0; skinForLoop < parentFsm._SkinsViewGrid.transform.childCount; skinForLoop++)
                {
                    parentFsm._SkinsViewGrid.transform.GetChild(skinForLoop).gameObject.SetActive(false);
                }
                parentFsm._SkinsViewGrid.gameObject.SetActive(false);

                parentFsm._SkinsViewCloseCollider.SetActive(false);
                parentFsm._SkinsBuyButton.SetActive(false);
                parentFsm._SkinsButton.SetActive(true);
                parentFsm._SkinsCurrentRoot.SetActive(true);
                LgBaseClass.GameObjectFindChild(parentFsm._SkinsButton, "Label").GetComponent<UILabel>().text = "PAINTS";

                // determine if you need to push an equip message to hunterrules to apply your new skin
                foreach (KeyValuePair<GameObject, GunSkinData.GunSkinInfo> key2 in skinDict)
                {
                    if (key2.Key == currentSelectedSkinGo)
                    {
                        if (GunSkinData.DoOwnGunSkin(key2.Value.UniqueId) &&
                            parentFsm._CurrentGun.Gun.CurrentSkin != key2.Value.UniqueId)
                        {
                            parentFsm._SkinsCurrentTexture.spriteName = currentSelectedSkinInfo.ImageName;
                            parentFsm._CurrentGun.Gun.CurrentSkin = key2.Value.UniqueId;

                            Bbh.Server.SaveGame();
                        }
                        break;
                    }
                }

                // reset this gun's visuals back to it's default skin..
                UpdateGunVisuals(parentFsm._CurrentGun.Gun);
            }
        }

        #endregion

        #region WeaponUpgradeTutorialState

        /// <summary>
        /// Guided first upgrade: free barrel and magazine upgrades for the primary gun and a free
        /// magazine upgrade for the secondary, skipping any part already at level 1 or higher. The
        /// bStep flags mark which popup or click is awaited, and popup closes move them along.
        /// </summary>
        private class WeaponUpgradeTutorialState : BaseState
        {
            private bool bStep0;
            private bool bStep1;
            private bool bStep2;
            private bool bStep3;
            private bool bStep4;
            private bool bStep5;
            private bool bStep6;
            private bool bStep7;
            /// <summary>
            /// Worked out once on entry. A part counts as needed while its level is below 1.
            /// </summary>
            private bool bNeedPrimaryBarrel;
            private bool bNeedPrimaryMag;
            private bool bNeedSecondaryMag;
            private GameObject _Arrow_Barrel;
            private GameObject _Arrow_Magazine;
            private UILabel _BarrelLabel;
            private UILabel _MagazineLabel;
            /// <summary>
            /// Button1 is recentred and Button2 hidden for the tutorial; ExitState restores both.
            /// </summary>
            private Vector3 _PromptButtonOriginPos;
            private string currentGunId;
            private float gridTargetXPos;

            /// <summary>
            /// Repurposes the upgrade prompt: a single centred Button1 gives the free upgrade. Only
            /// the barrel and magazine buttons get click handlers, and the intro popup starts the
            /// sequence.
            /// </summary>
            protected override void EnterState()
            {
                // set prompt position to move the actual upgrade button button over because the cost button cant be touched!
                _PromptButtonOriginPos = parentFsm._Prompt_Button1.transform.localPosition;
                parentFsm._Prompt_Button1.transform.localPosition = new Vector3(0f,
                    _PromptButtonOriginPos.y, _PromptButtonOriginPos.z);
                parentFsm._Prompt_Button2.SetActive(false);
                SetClickHandler(parentFsm._Prompt_Button1, ClickedButton_Upgrade);

                // determine which upgrade buttons are needed (for your primary gun)
                BbhGun.Gun primaryGun = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId);
                BbhGun.Gun secondaryGun = Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.SecondaryWeaponId);
                if (primaryGun.GetPartLevelByType(GunPartType.Barrel) < 1)
                {
                    bNeedPrimaryBarrel = true;
                }

                if (primaryGun.GetPartLevelByType(GunPartType.Magazine) < 1)
                {
                    bNeedPrimaryMag = true;
                }

                if (secondaryGun.GetPartLevelByType(GunPartType.Magazine) < 1)
                {
                    bNeedSecondaryMag = true;
                }

                _Arrow_Barrel = LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Barrel, "Tutorial");
                _Arrow_Magazine = LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Magazine, "Tutorial");
                _BarrelLabel = LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Barrel, "Label").GetComponent<UILabel>();
                _MagazineLabel = LgBaseClass.GameObjectFindChild(parentFsm._UpgradeButton_Magazine, "Label").GetComponent<UILabel>();

                // SetStats needs _CurrentGun; InitState set it to the primary gun's item, which
                // the first tutorial steps use.
                SetStats();

                SetClickHandler(parentFsm._UpgradeButton_Barrel, ClickedButton_ViewUpgrade);
                SetClickHandler(parentFsm._UpgradeButton_Magazine, ClickedButton_ViewUpgrade);

                AddMessageHandler<BbhFsmMessages.Gui.ScreenClosed>(ScreenClosedHandler);
                parentFsm._Prompt_TitleLabel.text = "UPGRADE";

                Intro();
            }

            /// <summary>
            /// SetGun rebuilds the model when the tutorial switches to the secondary gun;
            /// ScrollArea keeps that gun centred, because the player cannot scroll here.
            /// </summary>
            protected override void FrameUpdate()
            {
                SetGun();

                ScrollArea();
            }

            private void ScrollArea()
            {
                if (parentFsm._CurrentGun != null && parentFsm._CurrentGun.ScrollObject != null)
                {
                    // The grid is aimed at the current row and eased a tenth of the way each
                    // frame; a row at x 600 gives a target of -600.
                    gridTargetXPos = -parentFsm._CurrentGun.ScrollObject.transform.localPosition.x;

                    // evaluate gridpos and push towards target x
                    parentFsm._ScrollGrid.transform.localPosition +=
                        new Vector3((gridTargetXPos - parentFsm._ScrollGrid.transform.localPosition.x)*0.1f, 0f, 0f);
                }
            }

            /// <summary>
            /// Every character popup close moves the sequence on. Intro leads to the barrel intro,
            /// the barrel arrow and then the free barrel upgrade, with needs already met skipped.
            /// The barrel conclusion leads to the magazine intro, arrow and upgrade; the magazine
            /// conclusion leads to the shotgun intro, which switches to the secondary gun, then its
            /// magazine arrow and upgrade. The last conclusion ends with AnimatingOutState. Only an
            /// intro close with nothing needed goes to IdleState.
            /// </summary>
            private void ScreenClosedHandler(BbhFsmMessages.Gui.ScreenClosed m)
            {
                if (m.ScreenName == GetDefaultName<BbhCharacterPopupFsm>())
                {
                    if (bStep0)
                    {
                        bStep0 = false;
                        if (bNeedPrimaryBarrel)
                        {
                            Intro_RifleBarrel();
                        }
                        else if (bNeedPrimaryMag)
                        {
                            Intro_RifleMagazine();
                        }
                        else if (bNeedSecondaryMag)
                        {
                            Intro_ShotgunTab();
                        }
                        else
                        {
                            // all done, exit!
                            SwapState(new IdleState());
                        }
                    }
                    else if (bStep1)
                    {
                        bStep1 = false;
                        ShowArrow_RifleBarrel();
                    }
                    else if (bStep2)
                    {
                        // bStep2 is still set when the barrel conclusion popup closes, because
                        // Conclusion_PrimaryBarrel sets no flag; that is how this branch catches
                        // it.
                        bStep2 = false;
                        if (bNeedPrimaryMag)
                        {
                            Intro_RifleMagazine();
                        }
                        else if (bNeedSecondaryMag)
                        {
                            Intro_ShotgunTab();
                        }
                        else
                        {
                            // done, exit
                            SwapState(new AnimatingOutState());
                        }
                    }
                    else if (bStep3)
                    {
                        bStep3 = false;
                        ShowArrow_RifleMagazine();
                    }
                    else if (bStep4)
                    {
                        bStep4 = false;
                        if (bNeedSecondaryMag)
                        {
                            // else, view shotgun and do it
                            Intro_ShotgunTab();
                        }
                        else
                        {
                            //done, exit
                            SwapState(new AnimatingOutState());
                        }
                    }
                    else if (bStep5)
                    {
                        // bStep6 is set before the popup so that closing it shows the shotgun
                        // magazine arrow.
                        bStep5 = false;
                        bStep6 = true;
                        // view the secondary!
                        for (int gunForLoop = 0; gunForLoop < parentFsm._GunItemList.Count; gunForLoop++)
                        {
                            if (
                                parentFsm._GunItemList[gunForLoop].GunInfo.UniqueId ==
                                Bbh.CurrentPlayer.SecondaryWeaponId)
                            {
                                // The model is swapped the same way as in ScrollUpdate: the old
                                // one is destroyed, the secondary becomes current and SetGun
                                // rebuilds the display next frame.
                                if (parentFsm._CurrentGun.ModelGo != null)
                                {
                                    UnityEngine.Object.DestroyImmediate(parentFsm._CurrentGun.ModelGo);
                                    parentFsm._CurrentGun.ModelGo = null;
                                }

                                parentFsm._CurrentGun = parentFsm._GunItemList[gunForLoop];
                                parentFsm._bHaveSetGun = false;
                                break;
                            }
                        }

                        Intro_ShotgunMagazine();
                    }
                    else if (bStep6)
                    {
                        bStep6 = false;
                        ShowArrow_ShotgunMagazine();
                    }
                    else if (bStep7)
                    {
                        bStep7 = false;
                        SwapState(new AnimatingOutState());
                    }
                }
            }

            /// <summary>
            /// An arrowed upgrade button reacts only in its matching step: barrel in step 2,
            /// magazine in steps 4 and 7. It hides the button and arrow, slides in the prompt and
            /// zooms the model on that part.
            /// </summary>
            private void ClickedButton_ViewUpgrade(GameObject go)
            {
                if (parentFsm._CurrentGun != null)
                {
                    if (bStep2 &&
                        parentFsm._UpgradeButton_Barrel.GetInstanceID() == go.GetInstanceID())
                    {
                        go.SetActive(false);
                        _Arrow_Barrel.SetActive(false);
                        Bbh.SoundPlayer.ButtonClick();
                        parentFsm._Prompt_Root.SetActive(true);
                        AnimationManager.PlayAnimation(parentFsm._Prompt_Root,
                            BbhGuiAnimBank.Animations.Slide_Bottom_In);

                        parentFsm._HelperFsm.ZoomGun(true, parentFsm._CurrentGun.GunInfo.UniqueId, GunPartType.Barrel,
                            parentFsm._CurrentGun.ModelGo);
                    }

                    if (bStep4 &&
                        parentFsm._UpgradeButton_Magazine.GetInstanceID() == go.GetInstanceID())
                    {
                        go.SetActive(false);
                        _Arrow_Magazine.SetActive(false);
                        Bbh.SoundPlayer.ButtonClick();
                        parentFsm._Prompt_Root.SetActive(true);
                        AnimationManager.PlayAnimation(parentFsm._Prompt_Root,
                            BbhGuiAnimBank.Animations.Slide_Bottom_In);

                        parentFsm._HelperFsm.ZoomGun(true, parentFsm._CurrentGun.GunInfo.UniqueId, GunPartType.Magazine,
                            parentFsm._CurrentGun.ModelGo);
                    }

                    if (bStep7 &&
                        parentFsm._UpgradeButton_Magazine.GetInstanceID() == go.GetInstanceID())
                    {
                        go.SetActive(false);
                        _Arrow_Magazine.SetActive(false);
                        Bbh.SoundPlayer.ButtonClick();
                        parentFsm._Prompt_Root.SetActive(true);
                        AnimationManager.PlayAnimation(parentFsm._Prompt_Root,
                            BbhGuiAnimBank.Animations.Slide_Bottom_In);

                        parentFsm._HelperFsm.ZoomGun(true, parentFsm._CurrentGun.GunInfo.UniqueId, GunPartType.Magazine,
                            parentFsm._CurrentGun.ModelGo);
                    }
                }
            }

            /// <summary>
            /// Gives the upgrade for the active step for free, with no server spend, refreshes the
            /// panel, shows the conclusion popup and zooms back out. The step flag stays set until
            /// the conclusion popup closes.
            /// </summary>
            private void ClickedButton_Upgrade(GameObject go)
            {
                if (bStep2)
                {
                    _Arrow_Barrel.SetActive(false);
                    Bbh.SoundPlayer.ButtonClick();

                    // upgrade it for free!
                    Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId).UpgradePart(GunPartType.Barrel);
                    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);

                    // SetStats also resets the button labels to jug costs and shows buttons for
                    // parts not maxed.
                    SetStats();
                    Conclusion_PrimaryBarrel();
                    parentFsm._HelperFsm.ZoomGun(false, string.Empty, GunPartType.None, null);

                    Bbh.SoundPlayer.LevelUp();
                }

                if (bStep4)
                {
                    _Arrow_Magazine.SetActive(false);
                    Bbh.SoundPlayer.ButtonClick();

                    // upgrade it for free!
                    Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.PrimaryWeaponId)
                        .UpgradePart(GunPartType.Magazine);
                    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);

                    SetStats();
                    Conclusion_PrimaryMagazine();
                    parentFsm._HelperFsm.ZoomGun(false, string.Empty, GunPartType.None, null);

                    Bbh.SoundPlayer.LevelUp();
                }

                if (bStep7)
                {
                    _Arrow_Magazine.SetActive(false);
                    Bbh.SoundPlayer.ButtonClick();

                    // upgrade it for free!
                    Bbh.CurrentPlayer.GetOurGunById(Bbh.CurrentPlayer.SecondaryWeaponId)
                        .UpgradePart(GunPartType.Magazine);
                    AnimationManager.PlayAnimation(LgBaseClass.GameObjectFindChild(go, "Flash"), BbhGuiAnimBank.Animations.Fade_Out);

                    SetStats();
                    Conclusion_SecondaryMagazine();
                    parentFsm._HelperFsm.ZoomGun(false, string.Empty, GunPartType.None, null);

                    Bbh.SoundPlayer.LevelUp();
                }

                // hide the prompt panel
                AnimationManager.PlayAnimation(parentFsm._Prompt_Root, BbhGuiAnimBank.Animations.Slide_Bottom_Out);

                // do the fancy effect
                parentFsm._UpgradeEffect1.Play();
                // The upgrade effects play on every press of the prompt button.
                parentFsm._UpgradeEffect2.Play();
            }

            /// <summary>
            /// Each Intro_ method sets its step flag after opening its popup, so that popup's close
            /// is routed to the next step.
            /// </summary>
            private void Intro()
            {
                string titleText = Bbh.Strings.Lookup("TITLE_PAPPY");
                string baseText = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE1");
                string messageText = baseText;
                string okTxt = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleText, messageText, okTxt, string.Empty);
                bStep0 = true;
            }

            private void Intro_RifleBarrel()
            {
                string titleText = Bbh.Strings.Lookup("TITLE_PAPPY");
                string baseText = Bbh.Strings.Lookup("ST_PAPPY_UPGRADE2");
                string messageText = baseText;
                string okTxt = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleText, messageText, okTxt, string.Empty);
                bStep1 = true;
            }

            /// <summary>
            /// The arrow appears and the barrel button's cost label reads the free text. bStep2
            /// makes the button click count.
            /// </summary>
            private void ShowArrow_RifleBarrel()
            {
                _Arrow_Barrel.SetActive(true);
                _BarrelLabel.text = Bbh.Strings.Lookup("LABEL_FREE");
                bStep2 = true;
            }

            private void Conclusion_PrimaryBarrel()
            {
                string titleText = Bbh.Strings.Lookup("TITLE_PAPPY");
                string baseText =
                    Bbh.Strings.Lookup("ST_PAPPY_UPGRADE3");

                string messageText = baseText;
                string okTxt = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleText, messageText, okTxt, string.Empty);
            }

            private void Intro_RifleMagazine()
            {
                string titleText = Bbh.Strings.Lookup("TITLE_PAPPY");
                string baseText =
                    Bbh.Strings.Lookup("ST_PAPPY_UPGRADE4");

                string messageText = baseText;
                string okTxt = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleText, messageText, okTxt, string.Empty);
                bStep3 = true;
            }

            private void ShowArrow_RifleMagazine()
            {
                _Arrow_Magazine.SetActive(true);
                _MagazineLabel.text = Bbh.Strings.Lookup("LABEL_FREE");
                bStep4 = true;
            }

            private void Conclusion_PrimaryMagazine()
            {
                string titleText = Bbh.Strings.Lookup("TITLE_PAPPY");
                string baseText =
                    Bbh.Strings.Lookup("ST_PAPPY_UPGRADE5");

                string messageText = baseText;
                string okTxt = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleText, messageText, okTxt, string.Empty);
            }

            private void Intro_ShotgunTab()
            {
                string titleText = Bbh.Strings.Lookup("TITLE_PAPPY");
                string baseText =
                    Bbh.Strings.Lookup("ST_PAPPY_UPGRADE6");

                string messageText = baseText;
                string okTxt = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleText, messageText, okTxt, string.Empty);
                bStep5 = true;
            }

            private void ShowArrow_ShotgunTab()
            {
                bStep6 = true;
            }

            private void Intro_ShotgunMagazine()
            {
                string titleText = Bbh.Strings.Lookup("TITLE_PAPPY");
                string baseText =
                    Bbh.Strings.Lookup("ST_PAPPY_UPGRADE7");

                string messageText = baseText;
                string okTxt = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleText, messageText, okTxt, string.Empty);
            }

            private void ShowArrow_ShotgunMagazine()
            {
                _Arrow_Magazine.SetActive(true);
                _MagazineLabel.text = Bbh.Strings.Lookup("LABEL_FREE");
                bStep7 = true;
            }

            /// <summary>
            /// The final message joins two localized strings on separate lines.
            /// </summary>
            private void Conclusion_SecondaryMagazine()
            {
                string titleText = Bbh.Strings.Lookup("TITLE_PAPPY");
                string baseText =
                string.Format("{0}\n{1}", Bbh.Strings.Lookup("ST_PAPPY_UPGRADE8"), Bbh.Strings.Lookup("ST_PAPPY_UPGRADE9"));

                string messageText = baseText;
                string okTxt = Bbh.Strings.Lookup("OK");
                BbhCharacterPopupFsm.Create(CharacterType.Pappy, titleText, messageText, okTxt, string.Empty);
            }

            /// <summary>
            /// Restores the prompt layout changed on entry, so later upgrade prompts show both
            /// buttons in place.
            /// </summary>
            protected override void ExitState()
            {
                parentFsm._Prompt_Button1.transform.localPosition = _PromptButtonOriginPos;
                parentFsm._Prompt_Button2.SetActive(true);
            }
        }

        #endregion

        #region Animating State

        /// <summary>
        /// Updates the purchased-upgrade metrics, hides the gun camera, plays the slide-out
        /// animation and calls Destroy once the animation stops.
        /// </summary>
        private class AnimatingOutState : BaseState
        {
            protected override void EnterState()
            {
                Bbh.CurrentPlayer.Metrics.UpdateUpgradesPurchased();
                parentFsm._GunCamera.gameObject.SetActive(false);
                AnimationManager.PlayAnimation(parentFsm._MainRoot, BbhGuiAnimBank.Animations.Slide_Bottom_Out);

                DelayFrameUpdate(0.01f);
                SetFrameUpdateHandler(WaitOnAnimation);
            }

            private void WaitOnAnimation()
            {
                if (!parentFsm._MainRoot.GetComponent<Animation>().isPlaying)
                {
                    // The poll is detached before Destroy, so it cannot run again on a torn-down
                    // screen.
                    SetFrameUpdateHandler(null);
                    parentFsm.Destroy();
                }
            }
        }

        #endregion

        #region instance variables

        /// <summary>
        /// One item per listed gun, in GunData order. Each has a scroll row, and states look items
        /// up by id or by row position.
        /// </summary>
        private List<GunItem> _GunItemList = new List<GunItem>();

        /// <summary>
        /// Read by AnimatingInState to decide whether to start the tutorial.
        /// </summary>
        private bool _bShowTutorial;
        /// <summary>
        /// Drives the model spin and zoom; SetGun resets its spin and the upgrade states zoom
        /// through it.
        /// </summary>
        private GunStoreHelperFsm _HelperFsm;

        // primary objects
        private GameObject _MainPrefab;
        private GameObject _MainRoot;

        private GameObject _CloseButton;

        private GameObject _CashButton;
        private GameObject _JugsButton;
        private UILabel _CashLabel;
        private UILabel _JugLabel;

        private GameObject _CanEquipGunLabel;

        private GameObject _BuyButton;

        private GameObject _StatRoot;
        private UILabel _StatLabel_AimSpeed;
        private UILabel _StatLabel_Damage;
        private UILabel _StatLabel_FireRate;
        private UILabel _StatLabel_Magazine;
        private UILabel _StatLabel_Recoil;
        private UILabel _StatLabel_Reload;


        private GameObject _ScrollBg;
        private GameObject _ScrollGrid;
        private GameObject _ScrollTemplate;
        private LgGameObjectPool _ScrollPool;

        private GameObject _SkinsButtonRoot;
        private GameObject _SkinsButton;
        private GameObject _SkinsCurrentRoot;
        private UISprite _SkinsCurrentTexture;
        private GameObject _SkinsViewCloseCollider;
        private UIGrid _SkinsViewGrid;
        private GameObject _SkinsViewTemplate;
        private LgGameObjectPool _SkinsPool;
        private GameObject _SkinsBuyButton;
        private GameObject _SkinSale_Root;
        private UILabel _SkinSale_Label;

        private GameObject _GunSpinner;
        private GameObject _GunCollider;
        private GameObject _GunModelRoot;
        private Camera _GunCamera;

        /// <summary>
        /// False means SetGun must rebuild the model and panels for _CurrentGun on the next call.
        /// </summary>
        private bool _bHaveSetGun;
        /// <summary>
        /// The gun shown and acted on. It is null only between InitState and IdleState's fallback
        /// when the primary weapon is not in the list.
        /// </summary>
        private GunItem _CurrentGun;

        /// <summary>
        /// Layer index for gun models, set in InitState and applied by SetGun.
        /// </summary>
        private int gunlayerId;

        #region crapobjects in PAPPYMODE

        /// <summary>
        /// "lvl n" labels for each part, filled by SetStats with one-based levels.
        /// </summary>
        private UILabel _GunLevelLabel_Action;
        private UILabel _GunLevelLabel_Barrel;
        private UILabel _GunLevelLabel_Magazine;
        private UILabel _GunLevelLabel_Sight;
        private UILabel _GunLevelLabel_Stock;
        private UILabel _GunLevelLabel_Trigger;

        /// <summary>
        /// Row roots of the stat grid, used to hide three rows in fast play.
        /// </summary>
        private GameObject _GunStatRoot_Action;
        private GameObject _GunStatRoot_Barrel;
        private GameObject _GunStatRoot_Magazine;
        private GameObject _GunStatRoot_Sight;
        private GameObject _GunStatRoot_Stock;
        private GameObject _GunStatRoot_Trigger;
        /// <summary>
        /// Current stat values, with the top-level value in grey when the part is not maxed.
        /// </summary>
        private UILabel _GunStatLabel_Action;
        private UILabel _GunStatLabel_Barrel;
        private UILabel _GunStatLabel_Magazine;
        private UILabel _GunStatLabel_Sight;
        private UILabel _GunStatLabel_Stock;
        private UILabel _GunStatLabel_Trigger;

        /// <summary>
        /// Part level over maximum level, set in SetStats.
        /// </summary>
        private UIProgressBar _ProgressBar_Action;
        private UIProgressBar _ProgressBar_Barrel;
        private UIProgressBar _ProgressBar_Magazine;
        private UIProgressBar _ProgressBar_Sight;
        private UIProgressBar _ProgressBar_Stock;
        private UIProgressBar _ProgressBar_Trigger;

        /// <summary>
        /// Row roots of the upgrade grid, hidden in the same way as the stat rows in fast play.
        /// </summary>
        private GameObject _GunUpgradeRoot_Action;
        private GameObject _GunUpgradeRoot_Barrel;
        private GameObject _GunUpgradeRoot_Magazine;
        private GameObject _GunUpgradeRoot_Sight;
        private GameObject _GunUpgradeRoot_Stock;
        private GameObject _GunUpgradeRoot_Trigger;

        private GameObject _EquipButton;

        /// <summary>
        /// Container for the six upgrade buttons, shown only for owned guns.
        /// </summary>
        private GameObject _Upgrade_Root;
        private GameObject _UpgradeButton_Action;
        private GameObject _UpgradeButton_Barrel;
        private GameObject _UpgradeButton_Magazine;
        private GameObject _UpgradeButton_Sight;
        private GameObject _UpgradeButton_Stock;
        private GameObject _UpgradeButton_Trigger;

        /// <summary>
        /// Confirmation panel shared by ViewUpgradeState and the tutorial.
        /// </summary>
        private GameObject _Prompt_Root;
        private GameObject _Prompt_Button1;
        private GameObject _Prompt_Button2;
        private UILabel _Prompt_TitleLabel;
        private UILabel _Prompt_MessageLabel;
        /// <summary>
        /// Effects played together after any successful upgrade or skin purchase.
        /// </summary>
        private ParticleSystem _UpgradeEffect1;
        private ParticleSystem _UpgradeEffect2;

        #endregion

        #endregion
    }
}
