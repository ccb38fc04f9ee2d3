/*
 * Keeps a gun's saved state (catalog id, model, gun level, skin and six part levels) in a
 * JSON-backed dictionary and turns it into combat stats. Each stat is computed by adding matching
 * player powerup bonuses to one part's level and passing the total to the gun's GunData entry.
 * UpdateStats stores the results in the Current_* keys. Upgrades change the stored levels, while
 * the max-level, lock, cost and preview queries compare those levels with GunData and game
 * tunables. init sets the id that every GunData lookup uses, zeroes the parts and fills the stats;
 * SetupPreviewGun instead copies the id and part levels from another gun.
 */
using System;
using UnityEngine;
using BelviMex.CoreClasses;

namespace BbhGame
{
	/// <summary>
	/// Wraps the nested Gun type.
	/// </summary>
	public class BbhGun : LgBaseClass
	{	
		/// <summary>
		/// Each property reads or writes one key of the underlying dictionary, passing a fallback
		/// value to GetValue; the six parts are stored as child nodes under fixed keys.
		/// </summary>
		public class Gun : LgJsonDictionary
		{	

			/// <summary>
			/// Catalog key passed to GunData.GetGunById by every stat, cost and max-level lookup
			/// below; init sets it from the model.
			/// </summary>
			public String UniqueId {
				get{return GetValue<String>("UniqueId", String.Empty);}
				set{SetValue<String>("UniqueId", value);}
			}
			public GunModel Model {
				get {return GetValue<GunModel>("Model", GunModel.None);}
				set {SetValue<GunModel>("Model", value);}				
			}
			/// <summary>
			/// Stored under "GunLevel", not under the property name, so saved data uses that key.
			/// The gun level sets the part level bounds read by UpgradeGun and by the one-argument
			/// GetPartMaxLevel.
			/// </summary>
			public int Gun_Level {
				get {return GetValue<int>("GunLevel", 0);}
				set {SetValue<int>("GunLevel", value);}			
			}
			
			/// <summary>
			/// The Current_* values are cached results, and within this class only UpdateStats
			/// writes them, so after any part level changes they keep their old values until it
			/// runs again.
			/// </summary>
			public float Current_FireRate {
				get {return GetValue<float>("Current_FireRate", 0f);}
				set {SetValue<float>("Current_FireRate", value);}				
			}
			public float Current_Recoil {
				get {return GetValue<float>("Current_Recoil", 0f);}
				set {SetValue<float>("Current_Recoil", value);}				
			}
			public int Current_Magazine {
				get {return GetValue<int>("Current_Magazine", 0);}
				set {SetValue<int>("Current_Magazine", value);}				
			}
			public float Current_ReloadSpeed {
				get {return GetValue<float>("Current_ReloadSpeed", 0f);}
				set {SetValue<float>("Current_ReloadSpeed", value);}				
			}
			public float Current_AimSpeed {
				get {return GetValue<float>("Current_AimSpeed", 0f);}
				set {SetValue<float>("Current_AimSpeed", value);}				
			}
			public String CurrentSkin {
				get {return GetValue<String>("CurrentSkin", String.Empty);}
				set {SetValue<String>("CurrentSkin", value);}
			}

			/// <summary>
			/// Part record with its own id and level, kept as a child node of the gun.
			/// </summary>
			private class GunPart : LgJsonDictionary
			{
				public String UniqueId {
					get {return GetValue<String>("UniqueId", String.Empty);}
					set {SetValue<String>("UniqueId", value);}				
				}	
				public int Level {
					get {return GetValue<int>("Level", 0);}
					set {SetValue<int>("Level", value);}				
				}
			}
			/// <summary>
			/// Part-to-stat pairings used throughout: Stock drives recoil, Action reload speed,
			/// Trigger fire rate, Barrel damage, Sight aim speed and Magazine magazine size.
			/// </summary>
			private GunPart Stock {
				get {return GetNode<GunPart>("Stock");}
				set {SetNode<GunPart>("Stock", value);}
			}
			private GunPart Action {
				get {return GetNode<GunPart>("Action");}
				set {SetNode<GunPart>("Action", value);}
			}
			private GunPart Trigger {
				get {return GetNode<GunPart>("Trigger");}
				set {SetNode<GunPart>("Trigger", value);}
			}
			private GunPart Barrel {
				get {return GetNode<GunPart>("Barrel");}
				set {SetNode<GunPart>("Barrel", value);}
			}
			private GunPart Sight {
				get {return GetNode<GunPart>("Sight");}
				set {SetNode<GunPart>("Sight", value);}
			}
			private GunPart Magazine {
				get {return GetNode<GunPart>("Magazine");}
				set {SetNode<GunPart>("Magazine", value);}
			}


			public Gun()
			{
			}

			/// <summary>
			/// Recomputes the five cached stats; each call reads only part levels and powerups, so
			/// their order doesn't matter. Damage is not cached here and CalcDamage computes it on
			/// every call.
			/// </summary>
			public void UpdateStats() {
				Current_FireRate = CalcFireRate();
				Current_Recoil = CalcRecoil();
				Current_Magazine = CalcMagazine();
				Current_ReloadSpeed = CalcReloadSpeed();
				Current_AimSpeed = CalcAimSpeed();
			}

			/// <summary>
			/// Damage for one hit: the Barrel level plus powerup bonus levels picks the catalog
			/// damage, which is then scaled by a hit-location tunable and rounded. The animal
			/// argument is not read in this body.
			/// </summary>
			public int CalcDamage(AnimalType animal, HitColliderType hitLoc) {
				// Leg value is the starting scaler, so any hit type missing from the switch is
				// scaled like a leg hit.
				float damageScaler = Bbh.GameTunables.GetValue("DamageScaler_Leg", 0.2f);
				switch (hitLoc) {
					case HitColliderType.Leg:
						damageScaler = Bbh.GameTunables.GetValue("DamageScaler_Leg", 0.2f);
						break;
					
					case HitColliderType.Body:
						damageScaler = Bbh.GameTunables.GetValue("DamageScaler_Body", 0.4f);
						break;
					
					case HitColliderType.Chest:
						damageScaler = Bbh.GameTunables.GetValue("DamageScaler_Chest", 0.55f);
						break;
					
					case HitColliderType.Neck:
						damageScaler = Bbh.GameTunables.GetValue("DamageScaler_Neck", 0.8f);
						break;
					
					case HitColliderType.Head:
						damageScaler = Bbh.GameTunables.GetValue("DamageScaler_Head", 1f);
						break;
				}

				// udamage collects bonus barrel levels, not damage points. With default tunables,
				// a rifle with both HighPoweredRounds and RentedRifle gets 1 + 4 = 5, so
				// Barrel.Level 3 looks up GetDamage(8); shotguns can only get the rental bonus.
				int udamage = 0;
				if (GunData.GetGunById(UniqueId).GunType == GunType.Rifle && (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Rifle_HighPoweredRounds).UniqueId)))
				{
					udamage += Bbh.GameTunables.GetValue<int>("PowerupValue_Rifle_HighPoweredRounds", 1);
				}
				if (GunData.GetGunById(UniqueId).GunType == GunType.Rifle && (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId)))
				{
					udamage += Bbh.GameTunables.GetValue<int>("PowerupValue_RentedRifle_Increase", 4);
				}
				if (GunData.GetGunById(UniqueId).GunType == GunType.Shotgun && (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId)))
				{
					udamage += Bbh.GameTunables.GetValue<int>("PowerupValue_RentedShotgun_Increase", 4);
				}


				float legacyDamage = GunData.GetGunById(UniqueId).GetDamage(Barrel.Level + udamage);
				// Example: GetDamage returning 40 on a Chest hit at the default 0.55 gives 22;
				// Mathf.RoundToInt turns fractional results into the nearest whole number.
				return Mathf.RoundToInt(legacyDamage * damageScaler);
			}

			/// <summary>
			/// Fire rate is looked up at Trigger.Level plus the rented-gun bonus. lvl is assigned
			/// rather than added because each gun type has only one matching powerup here, and guns
			/// that are neither rifle nor shotgun get no bonus.
			/// </summary>
			private float CalcFireRate() {
				int lvl = 0 ;
				if (GunData.GetGunById(UniqueId).GunType == GunType.Rifle) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId)) {
						lvl = Bbh.GameTunables.GetValue<int>("PowerupValue_RentedRifle_Increase", 4);
					}
				} else if (GunData.GetGunById(UniqueId).GunType == GunType.Shotgun) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId)) {
						lvl = Bbh.GameTunables.GetValue<int>("PowerupValue_RentedShotgun_Increase", 4);
					}
				}
				float fireRate = GunData.GetGunById(UniqueId).GetFireRate(Trigger.Level + lvl);
				return fireRate;
			}

			/// <summary>
			/// Same scheme as fire rate, keyed by Stock.Level: a rented rifle at Stock 2 looks up
			/// GetRecoil(6) at the default bonus.
			/// </summary>
			private float CalcRecoil() {
				int lvl = 0;
				if (GunData.GetGunById(UniqueId).GunType == GunType.Rifle) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId)) {
						lvl = Bbh.GameTunables.GetValue<int>("PowerupValue_RentedRifle_Increase", 4);
					}
				} else if (GunData.GetGunById(UniqueId).GunType == GunType.Shotgun) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId)) {
						lvl = Bbh.GameTunables.GetValue<int>("PowerupValue_RentedShotgun_Increase", 4);
					}
				}
				float recoil = GunData.GetGunById(UniqueId).GetRecoil(Stock.Level + lvl);
				return recoil;
			}

			/// <summary>
			/// Magazine bonuses stack. A rifle with both clip extensions and the rental gets 1 + 2
			/// + 4 = 7 at default tunables, so Magazine.Level 2 looks up GetMagazine(9). A shotgun
			/// can get at most 1 + 4 = 5.
			/// </summary>
			private int CalcMagazine() {
				int lvl = 0;
				if (GunData.GetGunById(UniqueId).GunType == GunType.Rifle) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.ExtendClipRifle1).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_ExtendClip_Rifle", 1);
					}
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.ExtendClipRifle2).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_ExtendClip_Rifle2", 2);
					}
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_RentedRifle_Increase", 4);
					}
				} else if (GunData.GetGunById(UniqueId).GunType == GunType.Shotgun) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.ExtendClipShotgun).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_ExtendClip_Shotgun", 1);
					}
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_RentedShotgun_Increase", 4);
					}
				}
				int magazine = GunData.GetGunById(UniqueId).GetMagazine(Magazine.Level + lvl);
				return magazine;
			}

			/// <summary>
			/// Reload speed uses Action.Level plus the rented-gun bonus, plus the coffee bonuses
			/// outside the FastPlay segment.
			/// </summary>
			private float CalcReloadSpeed() {
				int lvl = 0;
				if (GunData.GetGunById(UniqueId).GunType == GunType.Rifle) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_RentedRifle_Increase", 4);
					}
				} else if (GunData.GetGunById(UniqueId).GunType == GunType.Shotgun) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_RentedShotgun_Increase", 4);
					}
				}
				// In Segment_FastPlay the Coffee and DoubleEspresso bonuses are skipped. Example:
				// a rented shotgun with Coffee at Action.Level 1 is looked up at 1 + 4 + 2 = 7
				// outside FastPlay and at 5 inside it.
				if (Bbh.CurrentPlayer.Segment != BbhMainFsm.Segment_FastPlay) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Coffee).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_Coffee", 2);
					}
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.DoubleEspresso).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_DoubleEspresso", 4);
					}
				}
				float reloadSpeed = GunData.GetGunById(UniqueId).GetReloadSpeed(Action.Level + lvl);
				return reloadSpeed;
			}

			/// <summary>
			/// Follows the reload speed scheme exactly, including the FastPlay rule, but keyed by
			/// Sight.Level.
			/// </summary>
			private float CalcAimSpeed() {
				int lvl = 0;
				if (GunData.GetGunById(UniqueId).GunType == GunType.Rifle) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedRifle).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_RentedRifle_Increase", 4);
					}
				} else if (GunData.GetGunById(UniqueId).GunType == GunType.Shotgun) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.RentedShotgun).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_RentedShotgun_Increase", 4);
					}
				}
				if (Bbh.CurrentPlayer.Segment != BbhMainFsm.Segment_FastPlay) {
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Coffee).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_Coffee", 2);
					}
					if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.DoubleEspresso).UniqueId)) {
						lvl += Bbh.GameTunables.GetValue<int>("PowerupValue_DoubleEspresso", 4);
					}
				}
				float aimSpeed = GunData.GetGunById(UniqueId).GetAimSpeed(Sight.Level + lvl);
				return aimSpeed;
			}

			/// <summary>
			/// A shotgun with Birdshot multiplies the catalog pellet count: 8 pellets with the
			/// default multiplier 2 gives 16. Any other gun or powerup state returns BulletsPerShot
			/// unchanged.
			/// </summary>
			public int GetBulletsPerShot() {
				GunData.GunInfo gunInfo = GunData.GetGunById(UniqueId);
				int numBullets = gunInfo.BulletsPerShot;
				if ((gunInfo.GunType == GunType.Shotgun) && Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Birdshot).UniqueId)) {
					numBullets = gunInfo.BulletsPerShot * Bbh.GameTunables.GetValue<int>("PowerupValue_Birdshot", 2);
				}
				return numBullets;
			}

			/// <summary>
			/// Spread is 1 except for a Birdshot shotgun, where it is pellet count times
			/// multiplier, e.g. 8 × 2 = 16, the same number GetBulletsPerShot returns but as a
			/// float.
			/// </summary>
			public float GetShotSpread() {
				float shotSpread = 1f;
				GunData.GunInfo gunInfo = GunData.GetGunById(UniqueId);
				if ((gunInfo.GunType == GunType.Shotgun) && Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Birdshot).UniqueId)) {
					shotSpread = gunInfo.BulletsPerShot * Bbh.GameTunables.GetValue<int>("PowerupValue_Birdshot", 2);
				}
				return shotSpread;
			}

			/// <summary>
			/// Raises the gun level by one and sets each part to the minimum GunData gives for the
			/// new gun level, overwriting whatever level the part had, higher or lower. Stats are
			/// not recomputed here, so Current_* keep their old values until UpdateStats runs.
			/// </summary>
			public void UpgradeGun() {
				Gun_Level++;
				Action.Level = GunData.GetGunById(UniqueId).GetActionUpgradeGunLevelMin(Gun_Level);
				Barrel.Level = GunData.GetGunById(UniqueId).GetBarrelUpgradeGunLevelMin(Gun_Level);
				Magazine.Level = GunData.GetGunById(UniqueId).GetMagazineUpgradeGunLevelMin(Gun_Level);
				Sight.Level = GunData.GetGunById(UniqueId).GetSightUpgradeGunLevelMin(Gun_Level);
				Stock.Level = GunData.GetGunById(UniqueId).GetStockUpgradeGunLevelMin(Gun_Level);
				Trigger.Level = GunData.GetGunById(UniqueId).GetTriggerUpgradeGunLevelMin(Gun_Level);
			}
			/// <summary>
			/// Experience is granted before the switch, so it is given even when the type falls
			/// into the default branch. The part rises by one without any check against
			/// GetPartMaxLevel, then UpdateStats refreshes the cached stats.
			/// </summary>
			public void UpgradePart(GunPartType type) {
				Bbh.CurrentPlayer.LevelInfo.GiveExperience(ExperienceData.Source.XpGunUpgrade);
				switch (type) {
				case GunPartType.Action:
					Action.Level++;
					break;
				case GunPartType.Barrel:
					Barrel.Level++;
					break;
				case GunPartType.Magazine:
					Magazine.Level++;
					break;
				case GunPartType.Sight:
					Sight.Level++;
					break;
				case GunPartType.Stock:
					Stock.Level++;
					break;
				case GunPartType.Trigger:
					Trigger.Level++;
					break;
				default:
					DebugAssert(false, "Add support for this type: " + type.ToString());
					break;
				}
				UpdateStats();
			}
			/// <summary>
			/// Max part level at a given gun level rather than the gun's own, so a level the gun
			/// hasn't reached can be queried; unsupported types assert and return 0.
			/// </summary>
			public int GetPartMaxLevel(GunPartType type, int level) {
				int maxLevel = 0;
				switch (type) {
				case GunPartType.Action:
					maxLevel = GunData.GetGunById(UniqueId).GetActionUpgradeGunLevelMax(level);
					break;
				case GunPartType.Barrel:
					maxLevel = GunData.GetGunById(UniqueId).GetBarrelUpgradeGunLevelMax(level);
					break;
				case GunPartType.Magazine:
					maxLevel = GunData.GetGunById(UniqueId).GetMagazineUpgradeGunLevelMax(level);
					break;
				case GunPartType.Sight:
					maxLevel = GunData.GetGunById(UniqueId).GetSightUpgradeGunLevelMax(level);
					break;
				case GunPartType.Stock:
					maxLevel = GunData.GetGunById(UniqueId).GetStockUpgradeGunLevelMax(level);
					break;
				case GunPartType.Trigger:
					maxLevel = GunData.GetGunById(UniqueId).GetTriggerUpgradeGunLevelMax(level);
					break;
				default:
					DebugAssert(false, "Add support for gun part type: " + type.ToString());
					break;
				}
				return maxLevel;
			}
			/// <summary>
			/// Same lookup as the overload above, but at the gun's current Gun_Level.
			/// </summary>
			public int GetPartMaxLevel(GunPartType type) {
				int maxLevel = 0;
				switch (type) {
				case GunPartType.Action:
					maxLevel = GunData.GetGunById(UniqueId).GetActionUpgradeGunLevelMax(Gun_Level);
					break;
				case GunPartType.Barrel:
					maxLevel = GunData.GetGunById(UniqueId).GetBarrelUpgradeGunLevelMax(Gun_Level);
					break;
				case GunPartType.Magazine:
					maxLevel = GunData.GetGunById(UniqueId).GetMagazineUpgradeGunLevelMax(Gun_Level);
					break;
				case GunPartType.Sight:
					maxLevel = GunData.GetGunById(UniqueId).GetSightUpgradeGunLevelMax(Gun_Level);
					break;
				case GunPartType.Stock:
					maxLevel = GunData.GetGunById(UniqueId).GetStockUpgradeGunLevelMax(Gun_Level);
					break;
				case GunPartType.Trigger:
					maxLevel = GunData.GetGunById(UniqueId).GetTriggerUpgradeGunLevelMax(Gun_Level);
					break;
				default:
					DebugAssert(false, "Add support for gun part type: " + type.ToString());
					break;
				}
				return maxLevel;
			}
			/// <summary>
			/// Maps a part type to its stored level; an unsupported type asserts and returns 0.
			/// </summary>
			public int GetPartLevelByType(GunPartType type) {
				int currLevel = 0;
				switch (type) {
				case GunPartType.Action:
					currLevel = Action.Level;
					break;
				case GunPartType.Barrel:
					currLevel = Barrel.Level;
					break;
				case GunPartType.Magazine:
					currLevel = Magazine.Level;
					break;
				case GunPartType.Sight:
					currLevel = Sight.Level;
					break;
				case GunPartType.Stock:
					currLevel = Stock.Level;
					break;
				case GunPartType.Trigger:
					currLevel = Trigger.Level;
					break;
				default:
					DebugAssert(false, "Add support for this type: " + type.ToString());
					break;
				}
				return currLevel;
			}
			/// <summary>
			/// The caller supplies the level, and the stored part level is not read. With a max of
			/// 3 at the current Gun_Level, currentLv 3 or 4 gives true and 2 gives false.
			/// </summary>
			public bool IsGunPartAtMaxLevelToUpgradeGun(GunPartType type, int currentLv){
				bool result = false;
				if (GetPartMaxLevel(type) <= currentLv) {
					result = true;
				}
				return result;
			}
			/// <summary>
			/// Compares the stored part level with its max at the current Gun_Level using &gt;=, so
			/// a level pushed past the max, which UpgradePart allows, still counts as maxed.
			/// </summary>
			public bool IsPartAtMaxLevel(GunPartType type) {
				bool result = false;
				switch (type) {
				case GunPartType.Action:
					if (Action.Level >= GetPartMaxLevel(type)) {
						result = true;
					}
					break;
				case GunPartType.Barrel:
					if (Barrel.Level >= GetPartMaxLevel(type)) {
						result = true;
					}
					break;
				case GunPartType.Magazine:
					if (Magazine.Level >= GetPartMaxLevel(type)) {
						result = true;
					}
					break;
				case GunPartType.Sight:
					if (Sight.Level >= GetPartMaxLevel(type)) {
						result = true;
					}
					break;
				case GunPartType.Stock:
					if (Stock.Level >= GetPartMaxLevel(type)) {
						result = true;
					}
					break;
				case GunPartType.Trigger:
					if (Trigger.Level >= GetPartMaxLevel(type)) {
						result = true;
					}
					break;
				default:
					DebugAssert(false, "Add support for this type: " + type.ToString());
					break;
				}
				return result;
			}
			/// <summary>
			/// Upgrade cost comes from an indexed tunable list named by the gun's PartsNeededId for
			/// that part, indexed by the part's current level. Level 0 reads the first entry, the
			/// cost of going from 0 to 1; unsupported types return 0.
			/// </summary>
			public int GetJugsNeededForUpgradeByType(GunPartType type) {
				int jugsRequired = 0;
				switch (type) {
				case GunPartType.Action:
					jugsRequired = Bbh.GameTunables.TryGetIndexedIntValue(GunData.GetGunById(UniqueId).PartsNeededId_Action, Action.Level);
					break;
				case GunPartType.Barrel:
					jugsRequired = Bbh.GameTunables.TryGetIndexedIntValue(GunData.GetGunById(UniqueId).PartsNeededId_Barrel, Barrel.Level);
					break;
				case GunPartType.Magazine:
					jugsRequired = Bbh.GameTunables.TryGetIndexedIntValue(GunData.GetGunById(UniqueId).PartsNeededId_Magazine, Magazine.Level);
					break;
				case GunPartType.Sight:
					jugsRequired = Bbh.GameTunables.TryGetIndexedIntValue(GunData.GetGunById(UniqueId).PartsNeededId_Sight, Sight.Level);
					break;
				case GunPartType.Stock:
					jugsRequired = Bbh.GameTunables.TryGetIndexedIntValue(GunData.GetGunById(UniqueId).PartsNeededId_Stock, Stock.Level);
					break;
				case GunPartType.Trigger:
					jugsRequired = Bbh.GameTunables.TryGetIndexedIntValue(GunData.GetGunById(UniqueId).PartsNeededId_Trigger, Trigger.Level);
					break;
				default:
					DebugAssert(false, "Add support for gun part type: " + type.ToString());
					break;
				}
				return jugsRequired;
			}

			/// <summary>
			/// Returns the current stat plus the gain from raising its paired part by one level.
			/// The cap comes from a per-part tunable with default 6, and at or above the cap the
			/// current stat is returned unchanged. The base includes powerup bonuses, but the added
			/// delta uses the raw part level without them.
			/// </summary>
			public float PreviewStatByPart(GunStatType stat, GunPartType part) {
				float resultStat = 0;
				switch (stat) {
				case GunStatType.AimSpeed:
					resultStat = Current_AimSpeed;
					if (Sight.Level < Bbh.GameTunables.TryGetValue<int>("GunPartMaxLevel_Sight", 6)) {
						resultStat += GunData.GetGunById(UniqueId).GetAimSpeed(Sight.Level + 1) - 
							GunData.GetGunById(UniqueId).GetAimSpeed(Sight.Level);
					}
					break;
				case GunStatType.Damage:
					// The damage base is a head shot on WhiteTail_Buck, so the head scaler
					// (default 1) applies to the base, while the delta added below is the unscaled
					// GetDamage difference.
					resultStat = CalcDamage(AnimalType.WhiteTail_Buck, HitColliderType.Head);
					if (Barrel.Level < Bbh.GameTunables.TryGetValue<int>("GunPartMaxLevel_Barrel", 6)) {
						resultStat += GunData.GetGunById(UniqueId).GetDamage(Barrel.Level + 1) -
							GunData.GetGunById(UniqueId).GetDamage(Barrel.Level);
					}
					break;
				case GunStatType.FireRate:
					resultStat = Current_FireRate;
					if (Trigger.Level < Bbh.GameTunables.TryGetValue<int>("GunPartMaxLevel_Trigger", 6)) {
						resultStat += GunData.GetGunById(UniqueId).GetFireRate(Trigger.Level + 1) -
							GunData.GetGunById(UniqueId).GetFireRate(Trigger.Level);
					}
					break;
				case GunStatType.Magazine:
					resultStat = Current_Magazine;
					if (Magazine.Level < Bbh.GameTunables.TryGetValue<int>("GunPartMaxLevel_Magazine", 6)) {
						resultStat += GunData.GetGunById(UniqueId).GetMagazine(Magazine.Level + 1) -
							GunData.GetGunById(UniqueId).GetMagazine(Magazine.Level);
					}
					break;
				case GunStatType.Recoil:
					resultStat = Current_Recoil;
					if (Stock.Level < Bbh.GameTunables.TryGetValue<int>("GunPartMaxLevel_Stock", 6)) {
						resultStat += GunData.GetGunById(UniqueId).GetRecoil(Stock.Level + 1) -
							GunData.GetGunById(UniqueId).GetRecoil(Stock.Level);
					}
					break;
				case GunStatType.ReloadSpeed:
					resultStat = Current_ReloadSpeed;
					if (Action.Level < Bbh.GameTunables.TryGetValue<int>("GunPartMaxLevel_Action", 6)) {
						resultStat += GunData.GetGunById(UniqueId).GetReloadSpeed(Action.Level + 1) -
							GunData.GetGunById(UniqueId).GetReloadSpeed(Action.Level);
					}
					break;
				default:
					DebugAssert(false, "Add support for gun part type: " + stat.ToString());
					break;
				}
				return resultStat;
			}

			/// <summary>
			/// A part is locked when any part sits at a lower level and is not yet at its max.
			/// Example: Barrel 3 and Action 2 with Action max 4 locks Barrel; if Action max were 2,
			/// Action would no longer lock it. The part never locks itself, since its level is not
			/// below itself.
			/// </summary>
			public bool IsPartLocked(GunPartType type) {
				bool result = false;
				int level = GetPartLevelByType(type);
				if (Action.Level < level) {
					if (!IsPartAtMaxLevel(GunPartType.Action)) {
						result = true;
					}
				}
				if (Barrel.Level < level) {
					if (!IsPartAtMaxLevel(GunPartType.Barrel)) {
						result = true;
					}
				}
				if (Sight.Level < level) {
					if (!IsPartAtMaxLevel(GunPartType.Sight)) {
						result = true;
					}
				}
				if (Trigger.Level < level) {
					if (!IsPartAtMaxLevel(GunPartType.Trigger)) {
						result = true;
					}
				}
				if (Magazine.Level < level) {
					if (!IsPartAtMaxLevel(GunPartType.Magazine)) {
						result = true;
					}
				}
				if (Stock.Level < level) {
					if (!IsPartAtMaxLevel(GunPartType.Stock)) {
						result = true;
					}
				}
				return result;
			}
			/// <summary>
			/// Maps the model to a catalog id: Rifle_Economy becomes "Rifle_Basic" and
			/// Shotgun_Economy becomes "Shotgun_Basic", while the other models use their own names.
			/// An unsupported model asserts and leaves Model and UniqueId as they were, but the
			/// method still goes on to set the skin, parts and stats.
			/// </summary>
			public void init(GunModel model) {
				switch (model) {
				case GunModel.Rifle_Economy:
				{
					Model = model;
					UniqueId = "Rifle_Basic";
				}
					break;
				case GunModel.Rifle_Pinpoint:
				{
					Model = model;
					UniqueId = "Rifle_Pinpoint";
				}
					break;
				case GunModel.Rifle_PeaShooter:
				{
					Model = model;
					UniqueId = "Rifle_PeaShooter";
				}
					break;
				case GunModel.Rifle_Huntmaster:
				{
					Model = model;
					UniqueId = "Rifle_Huntmaster";
				}
					break;
				case GunModel.Rifle_MSG:
				{
					Model = model;
					UniqueId = "Rifle_MSG";
				}
					break;
				case GunModel.Shotgun_Economy:
				{
					Model = model;
					UniqueId = "Shotgun_Basic";
				}
					break;
				case GunModel.Shotgun_Havok:
				{
					Model = model;
					UniqueId = "Shotgun_Havok";
				}
					break;
				case GunModel.Shotgun_Spaz:
				{
					Model = model;
					UniqueId = "Shotgun_Spaz";
				}
					break;
				default:
					DebugAssert (false, "Add support for this gun model: " + model.ToString());
					break;
				}

				// set skin to default skin
				GunSkinData.GunSkinInfo[] gunSkins = GunSkinData.GetAllSkinsForGun(model);
				// Takes the first skin of type Default; if none is found, CurrentSkin keeps its
				// previous value and the assert reports the model.
				bool foundDefaultSkin = false;
				for (int i = 0; i < gunSkins.Length; i++) {
					if (gunSkins[i].GunSkinType == GunSkinType.Default) {
						foundDefaultSkin = true;
						CurrentSkin = gunSkins[i].UniqueId;
						break;
					}
				}
				DebugAssert(foundDefaultSkin, "Could not find Default GunSkin for GunModel: " + model);

				//gun starts off like this
				Action.Level = 0;
				Barrel.Level = 0;
				Magazine.Level = 0;
				Sight.Level = 0;
				Trigger.Level = 0;
				Stock.Level = 0;

				//instantiate all stats
				UpdateStats();
			}
			/// <summary>
			/// Copies the id, skin and six part levels from another gun, then raises one part by
			/// one, or none for GunPartType.None. There is no max-level check, so a part can go one
			/// past its cap. Model, Gun_Level and the Current_* stats are neither copied nor
			/// recomputed here, so those values stay as stored until UpdateStats runs.
			/// </summary>
			public void SetupPreviewGun(BbhGun.Gun gun, GunPartType upgrade) {
				UniqueId = gun.UniqueId;
				CurrentSkin = gun.CurrentSkin;
				Action.Level = gun.GetPartLevelByType(GunPartType.Action);
				Barrel.Level = gun.GetPartLevelByType(GunPartType.Barrel);
				Magazine.Level = gun.GetPartLevelByType(GunPartType.Magazine);
				Sight.Level = gun.GetPartLevelByType(GunPartType.Sight);
				Stock.Level = gun.GetPartLevelByType(GunPartType.Stock);
				Trigger.Level = gun.GetPartLevelByType(GunPartType.Trigger);
				switch (upgrade) {
				case GunPartType.None:
					break;
				case GunPartType.Action:
					Action.Level++;
					break;
				case GunPartType.Barrel:
					Barrel.Level++;
					break;
				case GunPartType.Magazine:
					Magazine.Level++;
					break;
				case GunPartType.Sight:
					Sight.Level++;
					break;
				case GunPartType.Stock:
					Stock.Level++;
					break;
				case GunPartType.Trigger:
					Trigger.Level++;
					break;
				default:
					DebugAssert (false, "Add support for this gun part type: " + upgrade.ToString());
					break;
				}
			}
		}	
	}
}
