/*
 * Runs one hunted animal through a state machine, from taking a pooled model to scoring its death
 * and showing it in the kill report. Create calls the private constructor, which swaps straight
 * into InitState. InitState sets up health, speed, textures, antlers, animation sets, the
 * NavMeshAgent and a HUD health bar, then hands over to GrazingState or RunningState. Those states
 * check health every frame and move to DeathState, which scores the kill, or to DoneState, which
 * files the kill report and then either moves to KillReportState or calls Destroy to return the
 * model and health bar to their pools. TakeDamage is called from outside to lower health; the
 * states react to it on their next update.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.AnimationManager;

namespace BbhGame
{
    //----------------------------------------
    //	Class
    //----------------------------------------
	public class BbhAnimalFsm : LgFsm
	{
        //--------------------------

        private BbhAnimalFsm animalFsm;

        /// <summary>
        /// Spawn data from the constructor. Its PathNodes list becomes _PathInfo, whose first node
        /// is both the spawn position and the first running waypoint.
        /// </summary>
        HuntInstance.SpawnData _SpawnData;

		/// <summary>
		/// Pooled root object from the hunt mode. It stays null until InitState fetches it and
		/// becomes null again once Destroy returns it to the pool, and StillAlive and the state
		/// updates test it for that reason.
		/// </summary>
		GameObject	_AnimalGo			= null;
		/// <summary>
		/// Child named FbxObject under _AnimalGo. It carries the AnimalHelper, the NavMeshAgent and
		/// the animations, so movement, scale and animation act on it rather than on the root.
		/// </summary>
		GameObject	_AnimalAnimObject	= null;
		/// <summary>
		/// Health bar object borrowed from the HUD in InitState and handed back in Destroy; stays
		/// null when no HUD exists, which makes HealthBar do nothing.
		/// </summary>
		GameObject	_HealthBarRoot		= null;
		UIProgressBar	_HealthBar			= null;

        /// <summary>
        /// Overwritten on every TakeDamage call, so after several hits it holds the ID of the last
        /// bullet, which is what BulletThatKilledAnimalID returns.
        /// </summary>
        int animalHitWithBulletID; //the ID of the bullet we got shot with
		
		/// <summary>
		/// True for BigBuck and MonsterBuck types; HealthBar then keeps the bar visible even at
		/// full health instead of hiding it.
		/// </summary>
		bool		_bHasNameplate		= false;

        /// <summary>
        /// Set through SetForKillReport. InitState then parks the model out of sight and goes
        /// straight to DoneState without joining the hunt.
        /// </summary>
        bool bCreatedOnlyForKillReport = false;

		UIWidget		_HealthBarWidget	= null;
		/// <summary>
		/// Alpha control of the health bar, written by HealthBar, by the bird death branch and by
		/// DoneState.
		/// </summary>
		AnimatedAlpha	_HealthBarAnimAlha	= null;

		string		_AnimalId;
		/// <summary>
		/// Type used for pooling, animation lookup and kill lists. InitState maps the three rare
		/// variants onto their base type here, while _AnimalInfo.Type keeps the rare type; the
		/// value is None until InitState runs.
		/// </summary>
		AnimalType	_AnimalType;

		HuntInstance.PathNode _StartPath				= null;

		/// <summary>
		/// Agent on the animated child. Its speed is 0 until RunningState gives it _MovementSpeed.
		/// </summary>
		NavMeshAgent	nAgent	= null;

        /// <summary>
        /// Set by the animation switch for types that use the three-clip critter set instead of the
        /// deer-style death, idle and run sets.
        /// </summary>
        bool _bIsCritter = false;
        bool _IsBonusAnimal = false;
        bool _IsSpecialAnimal = false;

        /// <summary>
        /// Set by the first TakeDamage call; from then on RunningState scales agent speed by
        /// _BeeShotSpeedModifier, read from tunables with a default of 0.8.
        /// </summary>
        bool _HasBeenShot = false;
        float _BeenShotSpeedModifier = 0f;

        AnimalData.AnimalInfo	_AnimalInfo	= null;
		LgJsonArray<HuntInstance.PathNode>		_PathInfo	= null;

		AnimalHelper				_AnimalHelper	= null;

		/// <summary>
		/// Rack points looked up in tunables for animals with antlers, copied into the kill report.
		/// </summary>
		int		_RackSize			= 0;
		/// <summary>
		/// Spawn slot ID passed to ReportHit and ReportKill so the hunt can match hits and kills to
		/// this spawn.
		/// </summary>
		int		_SpawnId			= 0;
		/// <summary>
		/// Tier from the trophy data; also used as an index into the helper's texture array.
		/// </summary>
		int		_AnimalTier			= 0;
		/// <summary>
		/// Set in TakeDamage only for critters and male trophy animals; DeathState uses it as the
		/// screen position for the score popup.
		/// </summary>
		Vector3 _KillLocation		= Vector3.zero;

        /// <summary>
        /// Created in the constructor only for male trophy animals and null for all others.
        /// InitState and DeathState branch on that null to choose between trophy and non-trophy
        /// health and scoring.
        /// </summary>
        TrophyExtendedData.AnimalInstance _TrophyInstanceData;

	    /// <summary>
	    /// Always allocated in InitState, because TakeDamage and DeathState write to it for every
	    /// animal. _GenerateKillReport, true only for critters and male trophy animals, decides
	    /// whether it is filled in and filed into the hunt's report lists.
	    /// </summary>
	    AnimalKillReport _KillReport		= null;
		bool _GenerateKillReport			= false;

		/// <summary>
		/// Deer-style death clips, filled by the switch in InitState and chosen in DeathState by
		/// facing side and the collider that took the kill.
		/// </summary>
		LgAnimationBank.AnimationSettings _Death_Butt_L;
		LgAnimationBank.AnimationSettings _Death_Butt_R;
		LgAnimationBank.AnimationSettings _Death_Chest_L;
		LgAnimationBank.AnimationSettings	_Death_Chest_R;
		LgAnimationBank.AnimationSettings	_Death_Stand_L;
		LgAnimationBank.AnimationSettings _Death_Stand_R;
		LgAnimationBank.AnimationSettings _Death_Stom_L;
		LgAnimationBank.AnimationSettings _Death_Stom_R;
		LgAnimationBank.AnimationSettings	_Idle_01;
		LgAnimationBank.AnimationSettings	_Idle_02;
		LgAnimationBank.AnimationSettings	_Idle_03;
		LgAnimationBank.AnimationSettings	_Run;
        /// <summary>
        /// Critter clips, filled only for critter types; the deer-style fields stay unset for those
        /// animals.
        /// </summary>
        LgAnimationBank.AnimationSettings	_Critter_Idle;
        LgAnimationBank.AnimationSettings	_Critter_Run;
        LgAnimationBank.AnimationSettings	_Critter_Death;
		
		/// <summary>
		/// Agent radius captured at spawn; DeathState later sets the agent radius to 0.
		/// </summary>
		float	_NavRadius			= 0f;
		int		_CurrentHealth		= 0;
		int		_StartHealth		= 0;
		float	_MovementSpeed		= 0f;

		/// <summary>
		/// Set only inside HealthBar, once health is at or below zero while the bar is below full;
		/// after that the bar fades out.
		/// </summary>
		bool	_bIsDead			= false;
		bool	_bIsOnStartPath		= false;
		/// <summary>
		/// Set when GrazingState notices the death, so DeathState plays a standing death clip
		/// instead of one chosen by hit zone.
		/// </summary>
		bool	_bKilledWhileGrazing = false;
		/// <summary>
		/// Computed by CheckOrientation at death; chooses between the L and R death clips.
		/// </summary>
		bool	_bFacingLeft		= false;

		/// <summary>
		/// Every hit zone taken while health was still above zero; DeathState counts Head entries
		/// in it for the headshot bonus.
		/// </summary>
		List<HitColliderType> _HitList = new List<HitColliderType>();

		Camera	_GuiCamera = null;

		//--------------------------
		private BbhAnimalFsm(HuntInstance.SpawnData spawnData, bool isStartPath, int spawnId, AnimalType animal, bool bIsSpecial)
		{
            _SpawnData = spawnData;
            _AnimalInfo = AnimalData.GetAnimalByType(animal);
            _PathInfo = spawnData.PathNodes;
			_bIsOnStartPath	= isStartPath;
            _IsSpecialAnimal = bIsSpecial;
            _SpawnId = spawnId;

            // Self reference passed to ReportKill in DeathState.
            animalFsm = this;
			
			SetName(animal.ToString());

            // Only male trophy animals get per-instance trophy data, rolled for the current map
            // area's tier; it supplies health, tier, rack, weight and point value. All other
            // animals take health from AnimalInfo in InitState.
            if (AnimalData.IsMaleTrophyAnimal(animal))
            {
                _TrophyInstanceData = TrophyExtendedData.CreateAnimalInstance(animal, Bbh.CurrentPlayer.GetCurrentMapArea().Tier);
            }

			// SetForKillReport only changes what InitState does if the flag is set before
			// InitState.EnterState reads it.
			SwapState (new InitState());
		}

		/// <summary>
		/// Only way to build an animal from outside. bIsSpecial defaults to false and ends up in
		/// the kill report and in the checks made by KillReportState.
		/// </summary>
		public static BbhAnimalFsm Create(HuntInstance.SpawnData spawnData, bool isStartPath, int spawnId, AnimalType animal, bool bIsSpecial = false)
		{
            return new BbhAnimalFsm(spawnData, isStartPath, spawnId, animal, bIsSpecial);
		}

		// returns whether this animal died or not
        public bool TakeDamage(int amount, HitColliderType hitType, int bulletIdNumber)
        { 
			// Health may go negative. Only the hit that takes health from above zero to zero or
			// below counts as the kill. Example: with 10 health, a 25-point hit leaves -15 and
			// returns true; any later hit returns false, because oldHealth is no longer positive.
			bool bDead = false;
			
			_HasBeenShot = true;

            animalHitWithBulletID = bulletIdNumber;
			int oldHealth = _CurrentHealth;
			_CurrentHealth -= amount;

			if (oldHealth > 0 && _CurrentHealth <= 0)
			{
				// Turns off every hit collider the moment health crosses zero, before DeathState
				// runs on the next update.
				for (int i = 0; i < _AnimalHelper.MyColliders.Length; i++)
				{
					_AnimalHelper.MyColliders[i].enabled = false;
				}

                if (_AnimalInfo.IsCritterAnimal || _AnimalInfo.IsMaleTrophyAnimal())
                {
                    _KillReport.KillCollider = hitType;
					_KillLocation = _AnimalAnimObject.transform.position;
					// The multiplier grows by one for each kill past the streak threshold and
					// never drops below 1. Example: KillStreakCount 5 with KillsToStartKillStreak
					// 3 gives max(5 - 3 + 1, 1) = 3, and the count then rises to 6.
					_KillReport.KillStreakMultiplier = Mathf.Max(Bbh.CurrentHunt.KillStreakCount - Bbh.CurrentHunt.KillsToStartKillStreak + 1, 1);
					Bbh.CurrentHunt.KillStreakCount++;

					// Records the running streak as the player's best whenever it reaches or
					// passes the stored best.
					if (Bbh.CurrentPlayer.Metrics.BestKillStreak <= Bbh.CurrentHunt.KillStreakCount)
					{ Bbh.CurrentPlayer.Metrics.BestKillStreak = Bbh.CurrentHunt.KillStreakCount; }
				}

				bDead = true;
			}
			
			//Only report a HIT if its actually a new hit
			if( oldHealth > 0)
			{
				// Only hits on a live animal are reported and added to _HitList, so shots into a
				// carcass do not add headshot bonus or hit stats.
				BbhHuntInstanceFsm.ReportHit(_SpawnId, hitType);
				_HitList.Add(hitType);
			}
			
			// Runs on every hit, including hits after death.
			_AnimalHelper.SetHitMaterial();

			return bDead;
		}

		/// <summary>
		/// Returns the remapped type, so a rare fox reads as Fox here; it is None before InitState
		/// has run.
		/// </summary>
		public AnimalType GetAnimalType()
		{
            AnimalType type = AnimalType.None;
			if (_AnimalType != AnimalType.None) { type = _AnimalType; }
			return type;
		}

		/// <summary>
		/// Unlike GetAnimalType, this returns info whose Type keeps the rare variant.
		/// </summary>
		public AnimalData.AnimalInfo GetAnimalInfo()
		{
            AnimalData.AnimalInfo info = null;
			if (_AnimalInfo != null) { info = _AnimalInfo; }
			return info;
		}

		public GameObject GetAnimalGo()
		{
			GameObject go = null;
			if (_AnimalGo != null) { go = _AnimalGo; }
			return go;
		}
		
		public AnimalHelper GetAnimalHelper()
		{
            return _AnimalHelper;
		}

		/// <summary>
		/// Holds the last bullet that hit, which is the killing one only if no hits followed the
		/// kill.
		/// </summary>
		public int BulletThatKilledAnimalID()
		{
            return animalHitWithBulletID;
		}

		/// <summary>
		/// Has an effect only if called before InitState.EnterState runs.
		/// </summary>
		public void SetForKillReport()
		{
            bCreatedOnlyForKillReport = true;
		}

        /// <summary>
        /// Non-null once InitState has run, whether or not the animal generates a kill report.
        /// </summary>
        public AnimalKillReport GetKillReport()
        {
            AnimalKillReport report = null;
            if (_KillReport != null) { report = _KillReport; }
            return report;
        }

		private class BaseState : LgFsmState<BbhAnimalFsm> 
		{
			public BaseState(){}

			/// <summary>
			/// Treats the animal as dead as soon as health is at or below zero, even before
			/// HealthBar sets _bIsDead, and also when the model has been given back to the pool.
			/// </summary>
			protected bool StillAlive()
			{
				bool ret = true;
					
				if (parentFsm._AnimalGo == null || parentFsm._CurrentHealth <= 0)
				{
					ret = false;
				}
				return ret;
			}

			/// <summary>
			/// Called every frame by the grazing, running and death states. It sets the bar fill
			/// from the health ratio, decides visibility and fade, and keeps the bar over the
			/// animal's HealthbarTarget on screen.
			/// </summary>
			protected void HealthBar()
			{
				if (parentFsm._HealthBar != null)
				{
					// Example: 30 of 120 health gives a bar value of 0.25. Float division keeps
					// fractions, and a negative health gives a negative value.
					parentFsm._HealthBar.value = (float)parentFsm._CurrentHealth / (float)parentFsm._StartHealth; 
					bool bNeedsToUpdatePosition = true;
					// A damaged bar is always visible while the animal lives; the frame health
					// first reads zero or below marks it dead, and later frames fade it.
					if (parentFsm._HealthBar.value < 1f)
					{
						if (parentFsm._bIsDead)
						{
							// Fades at 1.5 alpha per second, so a fully opaque bar is gone after
							// about 0.67 s.
							parentFsm._HealthBarAnimAlha.alpha -= Time.deltaTime * 1.5f;
						}
						else 
						{ 
							parentFsm._HealthBarAnimAlha.alpha = 1f;
							if (parentFsm._CurrentHealth <= 0)
							{
								parentFsm._bIsDead = true;
                            }
                        }
                    }
					else
					{
						if (parentFsm._bHasNameplate)
						{
							parentFsm._HealthBarAnimAlha.alpha = 1f;
						}
						else
						{
							// A hidden bar at full health skips the screen-position work.
							bNeedsToUpdatePosition = false;
							parentFsm._HealthBarAnimAlha.alpha = 0f;
						}
					}

					if (bNeedsToUpdatePosition)
					{
						// Maps the target's screen pixel into the parent panel's centred local
						// space. Example: a panel 1000 wide on a 2000-pixel screen with the target
						// at x = 1500 gives 500 * 2 * 0.75 - 500 = 250.
						Vector3 hbPos = Bbh.HuntModeFsm.GetHuntCamera().WorldToScreenPoint(parentFsm._AnimalHelper.HealthbarTarget.transform.position);
						float halfWidth = parentFsm._HealthBarRoot.transform.parent.GetComponent<UIPanel>().width / 2f;
						float halfHeight = parentFsm._HealthBarRoot.transform.parent.GetComponent<UIPanel>().height / 2f;
						float xPos = halfWidth * 2f * (hbPos.x / Screen.width) - halfWidth;
						float yPos = halfHeight * 2f * (hbPos.y / Screen.height) - halfHeight;
						parentFsm._HealthBarRoot.transform.localPosition = new Vector3(xPos, yPos, 0f);
					}
				}
			}

			/// <summary>
			/// Sets _bFacingLeft from the hunt mode's right target, when there is one; DeathState
			/// uses the result to pick L or R death clips.
			/// </summary>
			protected void CheckOrientation()
			{
                GameObject target = Bbh.HuntModeFsm.GetRightTarget();

                if (target != null)
                {
                    // Dots the animal's forward vector with the target's world position, not with
                    // a direction to it; a positive result counts as facing right and zero or
                    // below as facing left.
                    float dotDir = Vector3.Dot(parentFsm._AnimalAnimObject.transform.forward, target.transform.position);

                    if (dotDir > 0)
                    {
                        parentFsm._bFacingLeft = false;
                    }
                    else
                    { 
                        parentFsm._bFacingLeft = true;
                    }
                }
				
			}
		}

		private class InitState : BaseState 
		{
			public InitState () {}

			/// <summary>
			/// Builds the live animal from pooled parts and data, then picks the first state. Steps
			/// that read from the AnimalHelper must come after the model is fetched and its
			/// FbxObject child is found.
			/// </summary>
			protected override void EnterState()
			{
                // Without a hunt mode there is no pool to take a model from, so the animal is
                // destroyed at once.
                if (Bbh.HuntModeFsm == null)
                {
                    parentFsm.Destroy();
                    return;
                }
				// Finds the GUI camera by a fixed asset UID.
				parentFsm._GuiCamera = AssetManager.FindGameObjectByUID(1430168513).GetComponent<Camera>();


				parentFsm._StartPath	= parentFsm._PathInfo[0];

                parentFsm._AnimalId = parentFsm._AnimalInfo.UniqueId;
			    parentFsm._AnimalType = parentFsm._AnimalInfo.Type;
				
				// Rare variants use their base type's pooled model and animations; _AnimalInfo
				// keeps the rare type for scoring and effects.
				if (parentFsm._AnimalType == AnimalType.Rare_White_Fox)
				{ parentFsm._AnimalType = AnimalType.Fox; }
				if (parentFsm._AnimalType == AnimalType.Rare_Cardinal)
				{ parentFsm._AnimalType = AnimalType.BlueBird; }
				if (parentFsm._AnimalType == AnimalType.Rare_Black_Cougar)
				{ parentFsm._AnimalType = AnimalType.Cougar; }

                parentFsm._AnimalGo = Bbh.HuntModeFsm.GetAnimalFromPool(parentFsm._AnimalType);
                parentFsm._AnimalGo.transform.position = parentFsm._StartPath.Position;
                	
				parentFsm._AnimalAnimObject = parentFsm._AnimalGo.GameObjectFindChild("FbxObject");
				
                parentFsm._AnimalHelper = parentFsm._AnimalAnimObject.GetComponent<AnimalHelper>();

                // Sets every mesh hit collider to non-convex.
                for (int i = 0; i < parentFsm._AnimalHelper.MyColliders.Length; ++i)
                {
                    MeshCollider mc = parentFsm._AnimalHelper.MyColliders[i].gameObject.GetComponent<MeshCollider>();

                    if (mc != null)
                        mc.convex = false;
                }
				
				// An empty TextureName keeps the model's current texture; otherwise any helper
				// texture with that exact name goes onto both the diffuse and the alpha material.
				if (parentFsm._AnimalInfo.TextureName != string.Empty)
				{
					for (int i = 0; i < parentFsm._AnimalHelper.Textures.Length; i++)
					{
						if (parentFsm._AnimalHelper.Textures[i].name == parentFsm._AnimalInfo.TextureName)
						{
							parentFsm._AnimalHelper.AlphaMaterial.mainTexture = parentFsm._AnimalHelper.Textures[i];
							parentFsm._AnimalHelper.DiffuseMaterial.mainTexture = parentFsm._AnimalHelper.Textures[i];
						}
					}
				}

				// Trophy data overrides health and texture. Example: tier 2 with three helper
				// textures uses Textures[2]; a tier at or past the array length leaves the texture
				// as it was.
				if (parentFsm._TrophyInstanceData != null)
				{
					parentFsm._StartHealth = parentFsm._TrophyInstanceData.Hps;
					parentFsm._AnimalTier = parentFsm._TrophyInstanceData.Tier;
					if (parentFsm._AnimalTier < parentFsm._AnimalHelper.Textures.Length)
					{
						Texture t = parentFsm._AnimalHelper.Textures[parentFsm._AnimalTier];
						parentFsm._AnimalHelper.DiffuseMaterial.mainTexture = t;
						parentFsm._AnimalHelper.AlphaMaterial.mainTexture = t;
					}
				}
				else
				{
					// Non-trophy health comes from the animal info for the hunt area's tier.
					parentFsm._StartHealth = parentFsm._AnimalInfo.GetHpsForTier(Bbh.CurrentHunt.HuntInfo.GetAreaInfo().Tier, 0f);
				}

				// Tunable with a default of 0.8, applied in RunningState once the animal has been
				// shot.
				parentFsm._BeenShotSpeedModifier = Bbh.GameTunables.GetValue<float>("Animal_BeenShotSpeedModifier", 0.8f);

				// Randomises speed by 10 percent either way. Example: a BaseMovementSpeed of 2
				// gives 20, so the speed falls between 18 and 22.
				float speed = parentFsm._AnimalInfo.BaseMovementSpeed * 10f;
				parentFsm._MovementSpeed = LgRandom.RandomFloat(speed * 0.9f, speed * 1.1f);
				parentFsm._CurrentHealth  = parentFsm._StartHealth;

                // Monster bucks may already exist and be damaged. If so, use their last known health.
                if (AnimalData.IsMonsterTrophy(parentFsm._AnimalType))
                {
                    // Only a stored health above zero replaces the full value. _StartHealth stays
                    // at full, so the bar shows the saved damage; 200 of 500 shows 0.4.
                    var areaMonsterStatusData = Bbh.AreaFsm.GetAreaMonsterBuckStatus(Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId);

					if(areaMonsterStatusData.CurrentHealth > 0)
					{
						parentFsm._CurrentHealth = areaMonsterStatusData.CurrentHealth;
					}
                }

                parentFsm._AnimalAnimObject.transform.localScale = parentFsm._AnimalHelper.Scale;

				// Links each hit collider back to this animal and its root, so a hit on a collider
				// can reach TakeDamage.
				for (int i = 0; i < parentFsm._AnimalHelper.MyColliders.Length; i++)
				{
					parentFsm._AnimalHelper.MyColliders[i].GetComponent<HitColliderHelper>().AnimalRoot = parentFsm._AnimalGo;
					parentFsm._AnimalHelper.MyColliders[i].GetComponent<HitColliderHelper>().Fsm = parentFsm;
				}
				
				// Stays -1 for models without antlers, which also keeps RackIndex in the kill
				// report unset.
				int rackIndex = -1;
				if (parentFsm._AnimalHelper.MyAntlers.Length > 0)
				{
					parentFsm._RackSize = 0;
					// Rack counts from 1 and is capped at the last antler model. Example: Rack 3
					// with five antler models gives index 2, and only MyAntlers[2] stays active.
					rackIndex = Mathf.Min(parentFsm._TrophyInstanceData.Rack - 1, parentFsm._AnimalHelper.MyAntlers.Length - 1);
                    parentFsm._RackSize = Bbh.GameTunables.GetIndexedIntValue("RackPoints_" + parentFsm._AnimalType.ToString(), rackIndex);
					LgBaseClass.DebugAssert(parentFsm._RackSize != 0, "parentFsm._RackSize = 0. Possible that the indexed rack point isnt in params?");
					for (int i = 0; i < parentFsm._AnimalHelper.MyAntlers.Length; i++)
					{
						bool bEnable = false;
						if (rackIndex == i)
						{
							bEnable = true;
						}
						parentFsm._AnimalHelper.MyAntlers[i].SetActive(bEnable);
					}
				}
				

                if (parentFsm._AnimalAnimObject.GetComponent<Animation>() != null)
                {
                    UnityEngine.Object.Destroy(parentFsm._AnimalAnimObject.GetComponent<Animation>());
                }

				// Without a NavMeshAgent the machine swaps to no state and returns, so the animal
				// never joins AliveAnimalList.
				if (parentFsm._AnimalAnimObject.GetComponent<NavMeshAgent>() == null)
				{
					LgBaseClass.LogError("Spawned animal does not have a NavMeshAgeant: " + parentFsm._AnimalGo.name);
					SwapState(null);
					return;
				}
					
				// Anim settings
                parentFsm._bIsCritter = false;
				
				// Buck, big buck, monster buck and female of one species all share that species'
				// clips; critters get only idle, run and death clips.
				switch (parentFsm._AnimalType)
				{
					case AnimalType.WhiteTail_Female:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.WhiteTail_Run;
						break;
					case AnimalType.WhiteTail_BigBuck:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.WhiteTail_Run;
						break;
						case AnimalType.WhiteTail_MonsterBuck:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.WhiteTail_Run;
						break;
					case AnimalType.WhiteTail_Buck:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.WhiteTail_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.WhiteTail_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.WhiteTail_Run;
						break;

					
					case AnimalType.Elk_Female:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.Elk_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.Elk_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.Elk_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.Elk_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.Elk_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.Elk_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.Elk_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.Elk_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.Elk_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.Elk_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.Elk_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.Elk_Run;
						break;
					case AnimalType.Elk_BigBuck:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.Elk_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.Elk_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.Elk_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.Elk_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.Elk_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.Elk_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.Elk_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.Elk_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.Elk_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.Elk_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.Elk_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.Elk_Run;
						break;
					case AnimalType.Elk_MonsterBuck:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.Elk_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.Elk_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.Elk_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.Elk_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.Elk_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.Elk_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.Elk_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.Elk_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.Elk_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.Elk_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.Elk_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.Elk_Run;
						break;
					case AnimalType.Elk_Buck:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.Elk_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.Elk_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.Elk_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.Elk_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.Elk_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.Elk_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.Elk_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.Elk_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.Elk_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.Elk_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.Elk_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.Elk_Run;
						break;


					case AnimalType.BigHorn_Female:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.BigHorn_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.BigHorn_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.BigHorn_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.BigHorn_Run;
						break;
					case AnimalType.BigHorn_BigBuck:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.BigHorn_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.BigHorn_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.BigHorn_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.BigHorn_Run;
						break;
					case AnimalType.BigHorn_MonsterBuck:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.BigHorn_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.BigHorn_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.BigHorn_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.BigHorn_Run;
						break;
					case AnimalType.BigHorn_Buck:
						parentFsm._Death_Butt_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Butt_L;
						parentFsm._Death_Butt_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Butt_R;
						parentFsm._Death_Chest_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Chest_L;
						parentFsm._Death_Chest_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Chest_R;
						parentFsm._Death_Stand_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Stand_L;
						parentFsm._Death_Stand_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Stand_R;
						parentFsm._Death_Stom_L = BbhAnimalAnimBank.Animations.BigHorn_Death_Stom_L;
						parentFsm._Death_Stom_R = BbhAnimalAnimBank.Animations.BigHorn_Death_Stom_R;
						parentFsm._Idle_01 = BbhAnimalAnimBank.Animations.BigHorn_Idle_01;
						parentFsm._Idle_02 = BbhAnimalAnimBank.Animations.BigHorn_Idle_02;
						parentFsm._Idle_03 = BbhAnimalAnimBank.Animations.BigHorn_Idle_03;
						parentFsm._Run = BbhAnimalAnimBank.Animations.BigHorn_Run;
						break;

					case AnimalType.BlueBird:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.BlueBird_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.BlueBird_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.BlueBird_Death;
						break;

					case AnimalType.Cougar:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.Cougar_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.Cougar_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.Cougar_Death;
						break;

					case AnimalType.Fox:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.Fox_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.Fox_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.Fox_Death;
						break;

					case AnimalType.Pigeon:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.Pigeon_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.Pigeon_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.Pigeon_Death;
						break;

					case AnimalType.Possum:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.Possum_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.Possum_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.Possum_Death;
						break;

					case AnimalType.Rabbit:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.Rabbit_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.Rabbit_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.Rabbit_Death;
						break;

					case AnimalType.Raccoon:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.Raccoon_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.Raccoon_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.Raccoon_Death;
						break;

					case AnimalType.Skunk:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.Skunk_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.Skunk_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.Skunk_Death;
						break;

					case AnimalType.Squirrel:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.Squirrel_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.Squirrel_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.Squirrel_Death;
						break;

					case AnimalType.Wolf:
                        parentFsm._bIsCritter = true;
						parentFsm._Critter_Idle = BbhAnimalAnimBank.Animations.Wolf_Idle;
						parentFsm._Critter_Run = BbhAnimalAnimBank.Animations.Wolf_Run;
						parentFsm._Critter_Death = BbhAnimalAnimBank.Animations.Wolf_Death;
						break;

					// An unhandled type leaves all animation fields unset after the assert.
					default:
						LgBaseClass.DebugAssert(false, "Add support for this animal type: " + parentFsm._AnimalType);
						break;
				}

				// Resets facing and position from the start node.
				parentFsm._AnimalGo.transform.forward = parentFsm._StartPath.Forward;
				parentFsm._AnimalGo.transform.position = parentFsm._StartPath.Position;

				parentFsm._AnimalGo.SetActive(true);
				// Speed stays 0 until RunningState starts; no auto braking and no stopping
				// distance let the agent run through waypoints.
				parentFsm.nAgent = parentFsm._AnimalAnimObject.GetComponent<NavMeshAgent>();
				parentFsm.nAgent.enabled = true;
				parentFsm.nAgent.speed = 0f;
				parentFsm.nAgent.autoBraking = false;
				parentFsm.nAgent.stoppingDistance = 0f;
				parentFsm.nAgent.acceleration = 20f;
				parentFsm.nAgent.angularSpeed = 180f;
				parentFsm._NavRadius = parentFsm.nAgent.radius;

                
				if (Bbh.HuntHudFsm != null)
				{
					// Pooled bar from the HUD, started full; Destroy hands it back.
					parentFsm._HealthBarRoot =  Bbh.HuntHudFsm.GetNewHealthBar();
					parentFsm._HealthBar = parentFsm._HealthBarRoot.GetComponent<UIProgressBar>();
					parentFsm._HealthBar.value = 1f;
					parentFsm._HealthBarWidget = parentFsm._HealthBarRoot.GetComponent<UIWidget>();
					parentFsm._HealthBarAnimAlha = parentFsm._HealthBarRoot.GetComponent<AnimatedAlpha>();

                    // The nameplate check is by type name, so any type whose name contains
                    // _BigBuck or _MonsterBuck gets the matching plate.
                    if (parentFsm._AnimalType.ToString().Contains("_BigBuck"))
					{
						parentFsm._bHasNameplate = true;
						parentFsm._HealthBarRoot.GameObjectFindChild("NamePlate_Big").SetActive(true);
					}
                    else if (parentFsm._AnimalType.ToString().Contains("_MonsterBuck"))
					{
						parentFsm._bHasNameplate = true;
						parentFsm._HealthBarRoot.GameObjectFindChild("NamePlate_Monster").SetActive(true);
					}
				}

                // Add it to the kill report if it is one of these animals...
                if (parentFsm._AnimalInfo.IsCritterAnimal || parentFsm._AnimalInfo.IsMaleTrophyAnimal())
                {
					parentFsm._GenerateKillReport = true;
                }

                // Allocated for every animal because TakeDamage and DeathState write to it without
                // checking _GenerateKillReport.
                parentFsm._KillReport = new AnimalKillReport();
                if (parentFsm._GenerateKillReport)
                {
                    parentFsm._KillReport.IsBonusAnimal = parentFsm._IsBonusAnimal;
                    parentFsm._KillReport.IsSpecialAnimal = parentFsm._IsSpecialAnimal;
					parentFsm._KillReport.AnimalFsm = parentFsm;
					parentFsm._KillReport.RackSize = parentFsm._RackSize;
                    // Weight comes from trophy data; critters get 0.
                    if(parentFsm._TrophyInstanceData != null)
	                   parentFsm._KillReport.Weight = parentFsm._TrophyInstanceData.Lbs;
                    else
                        parentFsm._KillReport.Weight = 0f;
					parentFsm._KillReport.AnimalInfo = parentFsm._AnimalInfo;
					parentFsm._KillReport.WasKilled = false;
					parentFsm._KillReport.HealthTotal = parentFsm._StartHealth;
					if (rackIndex >= 0)
					{
						parentFsm._KillReport.RackIndex = rackIndex;
					}
                }


				//---------------------------------------------------
				//	Created by kill report, destroy
				//---------------------------------------------------
				if (parentFsm.bCreatedOnlyForKillReport)
				{
					parentFsm.nAgent.enabled = false;
					// An animal built only for the kill report is parked far below the scene with
					// its agent off and sent to DoneState, so it never enters AliveAnimalList or
					// runs its states.
					parentFsm._AnimalGo.transform.position = new Vector3(0f, -5000f, 0f);
					SwapState(new DoneState());
					return;
				}
				

                // DoneState removes the animal from this list again, and it checks the list to
                // decide whether the hunt should end.
                Bbh.CurrentHunt.AliveAnimalList.Add(parentFsm);


                //---------------------------------------------------
				//	Start state
				//---------------------------------------------------
				if (parentFsm._bIsOnStartPath)
				{
					// Animals on the start path graze until the hunt starts; all others begin
					// running at once from the first node.
					SwapState(new GrazingState());
				}
				else
				{
					SwapState(new RunningState(false));
				}
			}
		}

		private class GrazingState : BaseState 
		{
			/// <summary>
			/// Time since leaving became allowed, and the random delay it must reach.
			/// </summary>
			float				_LeaveDelayCurrent 			= 0f;
			float				_LeaveDelayTarget				= 0f;
			float _LeaveDelayTarget_NoShot = 0f;

			/// <summary>
			/// The idle clip playing now, with its clip object in _CLIP and the loop counters used
			/// by AnimalIdle.
			/// </summary>
			LgAnimationBank.AnimationSettings _CurrentClip;

			GameObject			_AnimObj					= null;
			Animation			_AnimComponent				= null;
			int					_LoopCount					= 0;
			int					_TargetLoopCount			= 0;
			AnimationClip		_CLIP						= null;
			
			List<LgAnimationBank.AnimationSettings> _IdleAnimList = new List<LgAnimationBank.AnimationSettings>();
			
			public GrazingState () {}

			protected override void EnterState()
			{
				if (parentFsm._AnimalGo != null)
				{
					// Each animal waits its own random 0.1 to 0.75 s before bolting, so a herd
					// does not leave all at once.
					_LeaveDelayTarget = LgRandom.RandomFloat(0.1f, 0.75f);
					_LeaveDelayTarget_NoShot = LgRandom.RandomFloat(0.1f, 3.0f);

					if (parentFsm._bIsCritter)
					{
						// For critters the idle clip is kept in _CLIP so a random start offset can
						// be added below.
						AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, parentFsm._Critter_Run, false, false);
						_CLIP = AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, parentFsm._Critter_Idle, false, false);
					}
					else
					{
						AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, parentFsm._Run, false, false);
						AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, parentFsm._Idle_01, false, false);
					}
				}

				// Holds the three deer-style idles; only the non-critter path draws from it.
				_IdleAnimList.Add(parentFsm._Idle_01);
				_IdleAnimList.Add(parentFsm._Idle_02);
				_IdleAnimList.Add(parentFsm._Idle_03);

				_AnimObj = parentFsm._AnimalAnimObject;
				_AnimComponent = _AnimObj.GetComponent<Animation>();

				if (parentFsm._bIsCritter)
				{
					AnimationManager.AddRandomOffset(_AnimObj, _CLIP);
				}
				else
				{
					// Plays each idle once, then crossfades into a random one with a random offset
					// so grazing animals stay out of step.
					AnimationManager.PlayAnimation(_AnimObj, parentFsm._Idle_01, false, false);
					AnimationManager.PlayAnimation(_AnimObj, parentFsm._Idle_02, false, false);
					AnimationManager.PlayAnimation(_AnimObj, parentFsm._Idle_03, false, false);
					PlayRandomAnimation(true, true);
					_TargetLoopCount = 1;
				}
			}

			/// <summary>
			/// The swaps below do not end the method, so the remaining steps of this call still run
			/// after a swap.
			/// </summary>
			protected override void FrameUpdate()
			{
                // when the hunt stops all animal fsms, finish this one off
				if (Bbh.CurrentHunt.bStopAnimalFsms)
				{
					SwapState(new DoneState());
				}

				if (!StillAlive())
				{
					// Flagging the kill as made while grazing makes DeathState choose a standing
					// death clip.
					parentFsm._bKilledWhileGrazing = true;
					SwapState(new DeathState());
				}
				
				HealthBar();

                // Leaving needs the hunt to have started, and either a shot fired or grazing
                // ended. The animal then goes once its delay has run out, or at once if it has
                // lost any health.
                if (Bbh.CurrentHunt.bHaveShot || !Bbh.CurrentHunt.bGrazing)
                {
					if (Bbh.CurrentHunt.bHuntHasStarted)
					{
						_LeaveDelayCurrent += Time.deltaTime;
						if (_LeaveDelayCurrent >= _LeaveDelayTarget || parentFsm._CurrentHealth < parentFsm._StartHealth)
						{
							SwapState(new RunningState(true));
						}
					}
                }

				if (!parentFsm._bIsCritter)
				{
					AnimalIdle();
				}
			}

			/// <summary>
			/// Counts passes of the current idle clip and switches to a new random idle once the
			/// target count of one is reached.
			/// </summary>
			private void AnimalIdle()
			{
				if (_LoopCount >= _TargetLoopCount)
				{
					_LoopCount = 0;
					_TargetLoopCount = 1;
					PlayRandomAnimation(true, false);
				}
					
				// Loops the clip by hand, resetting its time when it reaches the clip length and
				// counting one pass.
				if (_AnimComponent[_CLIP.name].time >= _AnimComponent[_CLIP.name].length)
				{
					_AnimComponent[_CLIP.name].time = 0f;	// Loop it
					_LoopCount++;
				}
			}

			private void PlayRandomAnimation(bool bCrossFade, bool bAddOffset)
			{
				// Picks from the three idle clips in _IdleAnimList.
				_CurrentClip = _IdleAnimList[LgRandom.RandomInt(0, _IdleAnimList.Count - 1)];
				if (bCrossFade)
				{
					_CLIP = AnimationManager.PlayCrossfadeAnimation(_AnimObj, _CurrentClip, 0.5f);
				}
				else
				{
					_CLIP = AnimationManager.PlayAnimation(_AnimObj, _CurrentClip, false, false);
				}
				if (bAddOffset)
				{
					AnimationManager.AddRandomOffset(_AnimObj, _CLIP);
				}
				
			}
		}

		private class RunningState : BaseState 
		{
			/// <summary>
			/// Set when the animal came from grazing; decides whether to snap to the first node and
			/// whether to crossfade into the run clip.
			/// </summary>
			bool	_bWasGrazing = false;

			int _CurrentWaypointIndex = 0;
			LgAnimationBank.AnimationSettings _RunAnim;

			float						_MaxSpeed =  0.25f;
			/// <summary>
			/// How close the agent must get before moving to the next waypoint: 1 unit for middle
			/// nodes and 5 for the last.
			/// </summary>
			float						_MidPointCloseDistance = 1f;
			float						_EndPointCloseDistance = 5f;
			AnimationClip	_CLIP;
			Vector3			_PreviousPos;
			Vector3			_CurrentPos;
			float			_CurrentSpeed;

			bool _bHaveReducedSpeedFromShot = false;

			public RunningState (bool bWasGrazing)
			{
				_bWasGrazing = bWasGrazing;

			}

			protected override void EnterState()
			{
				if (parentFsm._AnimalGo != null)
				{
					if (!_bWasGrazing)
					{
						// Animals that spawn running are placed on the first node, and the node's
						// Forward value is assigned as Euler angles.
						parentFsm._AnimalAnimObject.transform.position = parentFsm._PathInfo[0].Position;
						parentFsm._AnimalAnimObject.transform.eulerAngles = parentFsm._PathInfo[0].Forward;
					}


					_RunAnim = new LgAnimationBank.AnimationSettings();
					_PreviousPos = parentFsm._AnimalAnimObject.transform.position;

					// Starts at -1 so the first FinishedPath call, with no agent path yet, moves
					// to waypoint 0.
					_CurrentWaypointIndex = -1;

					parentFsm.nAgent.speed = parentFsm._MovementSpeed;

					if (parentFsm._bIsCritter)
					{
						if (parentFsm._AnimalAnimObject != null)
						{
							LgBaseClass.DebugAssert(parentFsm._Critter_Run != null, "parentFsm._Critter_Run is null! animalyType: " + parentFsm._AnimalType);
							if (_bWasGrazing)
							{
								_CLIP = AnimationManager.PlayCrossfadeAnimation(parentFsm._AnimalAnimObject, parentFsm._Critter_Run, 0.25f);
							}
							else
							{
								_CLIP = AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, parentFsm._Critter_Run, false, false);
							}
						}
					}
					else
					{
						if (parentFsm._AnimalAnimObject != null)
						{
							LgBaseClass.DebugAssert(parentFsm._Run != null, "parentFsm._Run is null! animalyType: " + parentFsm._AnimalType);
							if (_bWasGrazing)
							{
								_CLIP = AnimationManager.PlayCrossfadeAnimation(parentFsm._AnimalAnimObject, parentFsm._Run, 0.5f);
							}
							else
							{
								_CLIP = AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, parentFsm._Run, false, false);
							}
						}
					}
				}
			}

			protected override void FrameUpdate()
			{
                // when the hunt stops all animal fsms, finish this one off
				if (Bbh.CurrentHunt.bStopAnimalFsms)
				{
					SwapState(new DoneState());
				}

				if (!StillAlive())
				{
					SwapState(new DeathState());
				}
				else
				{
					FinishedPath();
				}

				HealthBar();

                // Once shot, the speed is set to the base speed times the modifier on every frame.
                // Example: 20 with 0.8 gives 16.
                if (parentFsm._HasBeenShot)
                {
                    parentFsm.nAgent.speed = parentFsm._MovementSpeed * parentFsm._BeenShotSpeedModifier;
                }

				// On the first frame of this state only, the run clip's play speed is set to 0.8
				// times its configured value.
				if (!_bHaveReducedSpeedFromShot)
				{
					_bHaveReducedSpeedFromShot = true;

					if (parentFsm._bIsCritter)
					{
						AnimationManager.SetAnimPlaySpeed(parentFsm._AnimalAnimObject, parentFsm._Critter_Run, parentFsm._Critter_Run.playSpeed * 0.8f);
					}
					else
					{
						AnimationManager.SetAnimPlaySpeed(parentFsm._AnimalAnimObject, parentFsm._Run, parentFsm._Run.playSpeed * 0.8f);
					}
				}
			}

			/// <summary>
			/// Steps the agent along the path nodes. Example with three nodes: waypoints 0 and 1
			/// advance within 1 unit; at index 2 (the last) the threshold is 5, and arriving there
			/// stops the agent and ends the animal.
			/// </summary>
			private void FinishedPath()
			{
				if (parentFsm._AnimalGo != null)
				{
					float distThreshold = 2f;
					if (_CurrentWaypointIndex < parentFsm._PathInfo.Count - 1)
					{
						distThreshold = _MidPointCloseDistance;
					}
					else
					{
						distThreshold = _EndPointCloseDistance;
					}

					// Advancing also happens whenever the agent has no path, which is how the
					// first destination gets set.
					if (!parentFsm.nAgent.hasPath || parentFsm.nAgent.remainingDistance < distThreshold)
					{
						if (_CurrentWaypointIndex == parentFsm._PathInfo.Count - 1)
						{
							parentFsm.nAgent.Stop();
							parentFsm.nAgent.enabled = false;
							
							SwapState(new DoneState());
						}
						else
						{
							_CurrentWaypointIndex++;
							parentFsm.nAgent.SetDestination(parentFsm._PathInfo[_CurrentWaypointIndex].Position);
						}
					}
				}
			}
		}

		private class DeathState : BaseState 
		{
			float		DeathDelay		= 0f;
			float		_Alpha			= 1f;
			float		_Scale			= 1f;

			public DeathState () {}

			/// <summary>
			/// Scores the kill and starts the death animation once, on entry.
			/// </summary>
			protected override void EnterState()
			{
				if (parentFsm._AnimalGo != null)
				{
					// Facing must be decided before the death clip is chosen below.
					CheckOrientation();

					Bbh.CurrentHunt.AnimalKillList.Add(parentFsm._AnimalType);
					
					Bbh.HuntHudFsm.UpdateKillTracker5000();
					
					// Stop it from moving
					parentFsm.nAgent.radius = 0f;
					// Colliders go off again, together with the zero agent radius, so the body
					// neither blocks nor takes hits.
					parentFsm._AnimalHelper.EnableColliders(false);

					// Trophy kills change hunt time. Female trophies default to -4 seconds and all
					// other trophies to +4, both tunable.
					if (parentFsm._AnimalInfo.IsTrophyAnimal && Bbh.HuntHudFsm != null)
					{
						double bonusTime = 0d;
                        if (AnimalData.IsFemaleTrophy(parentFsm._AnimalInfo.Type))
						{
							bonusTime = Bbh.GameTunables.TryGetValue<double>("BonusTime_FemaleKill", -4d);
						}
						else
						{
							bonusTime = Bbh.GameTunables.TryGetValue<double>("BonusTime_TrophyKill", 4d);
						}
						Bbh.HuntHudFsm.AddTime(bonusTime);
					}


					// Update player stats
					int totalScore = 0;

					// Scores are reset before use, so only the branch that applies sets them.
					parentFsm._KillReport.RackScore = 0;
					parentFsm._KillReport.WeightScore = 0;
					parentFsm._KillReport.DistanceScore = 0;
					// Trophy score is the point value plus one point per 10 pounds. Example: 215
					// lbs gives a WeightScore of 21.
					if (parentFsm._TrophyInstanceData	 != null)
					{
						parentFsm._KillReport.RackScore = parentFsm._TrophyInstanceData.PointValue;
						totalScore = parentFsm._KillReport.RackScore;
						parentFsm._KillReport.WeightScore = Mathf.FloorToInt(parentFsm._KillReport.Weight / 10f);
						totalScore += parentFsm._KillReport.WeightScore;
					}
                    else if (AnimalData.IsFemaleTrophy(parentFsm._AnimalType))
					{
						Bbh.CurrentHunt.FemaleKillCount++;
					}
					else
					{
						// Non-trophy, non-female animals get a flat critter score from tunables,
						// or the rare critter score when the stored type name contains Rare.
						LgBaseClass.DebugAssert(!AnimalData.IsAnyTrophyAnimal(parentFsm._AnimalType), "Implement points for trophy: " + parentFsm._AnimalType);
                        totalScore = Bbh.GameTunables.GetValue<int>("Points_Critter");
						if (parentFsm._AnimalType.ToString().Contains("Rare"))
						{
							totalScore = Bbh.GameTunables.GetValue<int>("Points_Rare_Critter");
						}
					}

					if (parentFsm._GenerateKillReport)
					{
						// Distance from the hunt camera to the body; it is set only for reported
						// animals.
						parentFsm._KillReport.Distance = Vector3.Distance(parentFsm._AnimalAnimObject.transform.position, Bbh.HuntModeFsm.GetHuntCamera().transform.position);
					}

					// Distance adds up to 60 points and tops out at 80 units. Example: at 40
					// units, 0.3 * min(40 / 80, 1) = 0.15, giving floor(200 * 0.15) = 30.
					float maxDistPct = 0.3f;
					float distThreshold = 80f;
					float huntDist = parentFsm._KillReport.Distance;
					int maxDistMod = 200;
					float distPercent = maxDistPct * Mathf.Min(huntDist / distThreshold, 1f);
					parentFsm._KillReport.DistanceScore = Mathf.FloorToInt((float)maxDistMod * distPercent);
					totalScore += parentFsm._KillReport.DistanceScore;

					// The kill streak multiplier set in TakeDamage scales the combined rack,
					// weight, critter and distance score.
					totalScore = Mathf.FloorToInt((float)totalScore * parentFsm._KillReport.KillStreakMultiplier);

					// Counts every Head entry in _HitList, so two live headshots count twice.
					int headshots = 0;
					for (int i = 0; i < parentFsm._HitList.Count; i++)
					{
						if (parentFsm._HitList[i] == HitColliderType.Head)
						{
							headshots++;
						}
					}
					Bbh.CurrentPlayer.Metrics.TotalHeadshots += headshots;
					Bbh.CurrentHunt.TotalHeadShots += headshots;

					// Do bonus points for headshots
					if (headshots > 0)
					{
						// Each headshot is worth 50 points. The Headshot2X powerup adds 1 to the
						// multiplier and Headshot3X adds 2, so with both, two headshots give 100 *
						// 4 = 400.
						int headshotBonus = 0;
						int bonusPerHeadshot = 50;
						headshotBonus = bonusPerHeadshot * headshots;
						
						float headshotMultiplier = 1f;
						if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Headshot2X).UniqueId))
						{
							headshotMultiplier += 1f;
						}
						if (Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.Headshot3X).UniqueId))
						{
							headshotMultiplier += 2f;
						}

						headshotBonus = Mathf.FloorToInt((float)headshotBonus * headshotMultiplier);
						totalScore += headshotBonus;
					}

					if (Bbh.HuntHudFsm != null)	Bbh.HuntHudFsm.AddScore(parentFsm._KillLocation, totalScore);


					if (parentFsm._GenerateKillReport)
					{
						parentFsm._KillReport.WasKilled = true;
						parentFsm._KillReport.Score = totalScore;
					}
					
					BbhHuntInstanceFsm.ReportKill(parentFsm._SpawnId, parentFsm.animalFsm);
					

					// Critters always use their single death clip. Deer-style animals killed while
					// grazing use a standing clip; the rest choose by facing and the collider that
					// took the kill.
					LgAnimationBank.AnimationSettings deathAnim = null;
					if (parentFsm._bIsCritter)
					{
						deathAnim = parentFsm._Critter_Death;
					}
					else if (parentFsm._bKilledWhileGrazing)
					{
						if (parentFsm._bFacingLeft)
						{ deathAnim = parentFsm._Death_Stand_L; }
						else
						{ deathAnim = parentFsm._Death_Stand_R; }
					}
					else
					{
						// When facing left the R clip set is chosen, and when facing right the L
						// set.
						if (parentFsm._bFacingLeft)
						{ 
							switch (parentFsm._KillReport.KillCollider)
							{
								case HitColliderType.Body: deathAnim = parentFsm._Death_Butt_R; break;
								case HitColliderType.Leg: deathAnim = parentFsm._Death_Butt_R; break;	
								case HitColliderType.Chest: deathAnim = parentFsm._Death_Stom_R; break;	
								case HitColliderType.Heart: deathAnim = parentFsm._Death_Chest_R; break;
								case HitColliderType.Neck: deathAnim = parentFsm._Death_Chest_R; break;	
								case HitColliderType.Brain: deathAnim = parentFsm._Death_Chest_R; break;	
								case HitColliderType.Head: deathAnim = parentFsm._Death_Chest_R; break;	
								case HitColliderType.None: deathAnim = parentFsm._Death_Butt_R; break;	
								default: LgBaseClass.DebugAssert(false, "Add support for this type: " + parentFsm._KillReport.KillCollider); break;
							}
						}
						else
						{
							switch (parentFsm._KillReport.KillCollider)
							{
								case HitColliderType.Body: deathAnim = parentFsm._Death_Butt_L; break;
								case HitColliderType.Leg: deathAnim = parentFsm._Death_Butt_L; break;	
								case HitColliderType.Chest: deathAnim = parentFsm._Death_Stom_L; break;	
								case HitColliderType.Heart: deathAnim = parentFsm._Death_Chest_L; break;		
								case HitColliderType.Neck: deathAnim = parentFsm._Death_Chest_L; break;	
								case HitColliderType.Brain: deathAnim = parentFsm._Death_Chest_L; break;	
								case HitColliderType.Head: deathAnim = parentFsm._Death_Chest_L; break;	
								case HitColliderType.None: deathAnim = parentFsm._Death_Butt_L; break;	
								default: LgBaseClass.DebugAssert(false, "Add support for this type: " + parentFsm._KillReport.KillCollider); break;
							}
						}
					}
					// Stored in the report, which KillReportState can show later.
					parentFsm._KillReport.DeathAnim = deathAnim;
					
					Bbh.SoundPlayer.PlayAnimalDeathSound(parentFsm._AnimalType);

					parentFsm.nAgent.Stop();
					if (parentFsm._bIsCritter)
					{
                        // Birds do not animate their death: the model root is hidden and a
                        // particle burst plays instead.
                        if (parentFsm._AnimalType == AnimalType.BlueBird || parentFsm._AnimalType == AnimalType.Pigeon)
						{
							parentFsm._AnimalGo.GameObjectFindChild("bbird_root").SetActive(false);;
							GameObject ps = null;
							// Checks _AnimalInfo.Type because _AnimalType was remapped to BlueBird
							// in InitState, so only the info still shows the cardinal.
							if (parentFsm._AnimalInfo.Type == AnimalType.Rare_Cardinal)
							{
								ps = parentFsm._AnimalGo.GameObjectFindChild("ParticleSystem_Red");
							}
							else
							{
								ps = parentFsm._AnimalGo.GameObjectFindChild("ParticleSystem");
							}

							if (ps != null)
							{
								ps.GetComponent<ParticleSystem>().Play();
							}

							parentFsm._HealthBarAnimAlha.alpha = 0f;

							// Delay the next state until the last smoke puff is created
							SwapState(new LgFsmHelperStates.DelaySwapState(new DoneState(), 5f));
								
						}
						else
						{
							AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, deathAnim, false, false);
						}
					}
					else
					{
						AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, deathAnim, false, false);
					}
				}
			}

			/// <summary>
			/// Works as a timer. After 0.5 s _Scale falls by 0.5 per second from 1, so it drops
			/// below 0.1 about 1.8 s later, roughly 2.3 s after death, and the animal moves to
			/// DoneState.
			/// </summary>
			protected override void FrameUpdate()
			{
				if (parentFsm._AnimalGo != null)
				{
					DeathDelay += Time.deltaTime;

					if (DeathDelay > 0.5f)
					{
						_Scale -= Time.deltaTime * 0.5f;
					}
						
					if (_Scale < 0.1f)
					{
						SwapState(new DoneState());
					}
				}
				HealthBar();
			}
		}

		private class KillReportState : BaseState 
		{
			/// <summary>
			/// Makes the one-time setup in FrameUpdate run only once.
			/// </summary>
			bool bHaveSetOurselves = false;
			
			public KillReportState () {}
			
			protected override void EnterState()
			{
				// Missed trophy or special animals get the missed material in the report view.
				if (parentFsm._AnimalInfo.IsMaleTrophyAnimal() || parentFsm._IsSpecialAnimal)
				{
					if (!parentFsm._KillReport.WasKilled)
					{
						parentFsm._AnimalHelper.UseMissedMaterial(true);
					}

					// These animals were never filed by DoneState.Done, which files only when
					// _GenerateKillReport is set, so they are added to the lists here; this keeps
					// a report from being added twice.
					if (parentFsm.bCreatedOnlyForKillReport && !parentFsm._GenerateKillReport)
					{
						if (parentFsm._IsBonusAnimal)
						{
							Bbh.CurrentHunt.BonusKillReportList.Add(parentFsm._KillReport);
						}
						if (parentFsm._IsSpecialAnimal)
						{
							Bbh.CurrentHunt.SpecialKillReportList.Add(parentFsm._KillReport);
						}
						if (parentFsm._AnimalInfo.IsMaleTrophyAnimal())
						{
							Bbh.CurrentHunt.TrophyKillReportList.Add(parentFsm._KillReport);
						}
						if (parentFsm._AnimalInfo.IsCritterAnimal)
						{
							Bbh.CurrentHunt.CritterKillReportList.Add(parentFsm._KillReport);
						}
					}
				}
			}

            protected override void FrameUpdate()
            {
                // Once the hunt is over, trophy and special animals are shown and all others
                // hidden, and both the root and the animated child get reset transforms.
                if (Bbh.CurrentHunt.bHuntInProgress == false && bHaveSetOurselves == false)
                {
                    bHaveSetOurselves = true;

                    if (parentFsm._AnimalInfo.IsMaleTrophyAnimal() || parentFsm._IsSpecialAnimal)
                    {
						parentFsm._AnimalGo.SetActive(true);
                    }
                    else
                    {
                        parentFsm._AnimalGo.SetActive(false);
                    }

                    parentFsm._AnimalGo.transform.localPosition = Vector3.zero;
                    parentFsm._AnimalGo.transform.localRotation = Quaternion.identity;
                    parentFsm._AnimalGo.transform.localScale = Vector3.one;

                    parentFsm._AnimalAnimObject.transform.localScale = Vector3.one;
                    parentFsm._AnimalAnimObject.transform.localPosition = Vector3.zero;
                    parentFsm._AnimalAnimObject.transform.localRotation = Quaternion.identity;

                    parentFsm.nAgent.enabled = false;

                    // Turns off every collider under the root, not just the helper's hit
                    // colliders.
                    Collider[] cols = parentFsm._AnimalGo.GetComponentsInChildren<Collider>();
                    for (int i = 0; i < cols.Length; i++)
                    {
                        cols[i].enabled = false;
                    }

                    // Plays the run clip on the displayed model.
                    if (parentFsm._bIsCritter)
                    {
                        if (parentFsm._AnimalAnimObject != null)
                        {
                            AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, parentFsm._Critter_Run, false, false);
                        }
                    }
                    else
                    {
                        if (parentFsm._AnimalAnimObject != null)
                        {
                            AnimationManager.PlayAnimation(parentFsm._AnimalAnimObject, parentFsm._Run, false, false);
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Final state for every path: reached the end of the path, finished dying, hunt stopped,
		/// or built only for the report.
		/// </summary>
		private class DoneState : BaseState 
		{
			public DoneState () {}
			
			protected override void EnterState()
			{
				if (parentFsm._HealthBarAnimAlha != null)
				{
					parentFsm._HealthBarAnimAlha.alpha = 0f;
				}

				// Removes only the first matching entry.
				for (int i = 0; i < Bbh.CurrentHunt.AliveAnimalList.Count; i++)
				{
					if (Bbh.CurrentHunt.AliveAnimalList[i] == parentFsm)
					{
						Bbh.CurrentHunt.AliveAnimalList.RemoveAt(i);
						break;
					}
				}

				// Reactivates the model and restores full alpha, so a reported animal can still be
				// shown after the bird branch or the parking step.
				if (parentFsm._AnimalGo != null)
				{
					parentFsm.nAgent.enabled = false;
					parentFsm._AnimalGo.SetActive(true);

					parentFsm._AnimalHelper.EnableColliders(false);
					parentFsm._AnimalAnimObject.SetActive(true);
					parentFsm._AnimalHelper.CurrentAlpha = 1f;
				}

				// End the hunt once spawning is done and only females are left
				if (Bbh.CurrentHunt.bSpawningFinished && Bbh.CurrentHunt.bHuntInProgress)
				{
					// An empty list also counts as only females left, so the last non-female
					// animal leaving while spawning is finished ends the hunt.
					bool bOnlyFemalesLeft = true;
					for (int i = 0; i < Bbh.CurrentHunt.AliveAnimalList.Count; i++)
					{
						if (!Bbh.CurrentHunt.AliveAnimalList[i].GetAnimalInfo().Type.ToString().EndsWith("_Female"))
						{
							bOnlyFemalesLeft = false;
							break;
						}
					}

					if (bOnlyFemalesLeft)
					{
						base.BroadcastMessage(BbhFsmMessages.HuntHud.HuntEnd.Create());
					}
				}

				// The rest of the teardown runs in Done after a short frame delay.
				DelayFrameUpdate(0.001f);
				SetFrameUpdateHandler(Done);
			}

			/// <summary>
			/// Clears its own handler first, so it runs once. Reported animals are filed into every
			/// list that applies, so one report can sit in several lists; all other animals are
			/// destroyed.
			/// </summary>
			private void Done()
			{
				SetFrameUpdateHandler(null);
				
				if (parentFsm._GenerateKillReport)
				{
					// Unkilled animals are hidden; killed ones stay visible for the report.
					if (!parentFsm._KillReport.WasKilled)
					{
						parentFsm._AnimalGo.SetActive(false);
					}
					parentFsm._KillReport.HealthRemaining = parentFsm._CurrentHealth;

					if (parentFsm._IsBonusAnimal)
					{
						Bbh.CurrentHunt.BonusKillReportList.Add(parentFsm._KillReport);
					}
					if (parentFsm._IsSpecialAnimal)
					{
						Bbh.CurrentHunt.SpecialKillReportList.Add(parentFsm._KillReport);
					}
					if (parentFsm._AnimalInfo.IsMaleTrophyAnimal())
					{
						Bbh.CurrentHunt.TrophyKillReportList.Add(parentFsm._KillReport);
					}
					if (parentFsm._AnimalInfo.IsCritterAnimal)
					{
						Bbh.CurrentHunt.CritterKillReportList.Add(parentFsm._KillReport);
					}

					SwapState(new KillReportState());
				}
				else
				{
					parentFsm.Destroy();
				}
				
			}
		}

		/// <summary>
		/// Gives the pooled model and health bar back only when their owners still exist; otherwise
		/// the references are kept. The model is turned off while it is returned to the pool and
		/// turned back on afterwards.
		/// </summary>
		public override void Destroy()
		{
			if (_AnimalGo != null)
			{
				if (Bbh.HuntModeFsm != null)
				{
					_AnimalGo.SetActive(false);
					Bbh.HuntModeFsm.ReturnAnimalToPool(_AnimalType, _AnimalGo);
					_AnimalGo.SetActive(true);
					_AnimalAnimObject.SetActive(true);
					_AnimalGo = null;
				}
			}

			if (_HealthBarRoot != null)
			{
				if (Bbh.HuntHudFsm != null)
				{
					_HealthBarRoot.GetComponent<AnimatedAlpha>().alpha = 0f;
					_HealthBarRoot.SetActive(false);
					Bbh.HuntHudFsm.ReturnHealthBar(_HealthBarRoot);
					_HealthBarRoot = null;
				
				}
			}
			

            // Base teardown runs after the pooled objects are released, and the ScreenClosed
            // broadcast under this class's default name comes last.
            base.Destroy();
						
			base.BroadcastMessage(BbhFsmMessages.Gui.ScreenClosed.Create(LgObject.GetDefaultName<BbhAnimalFsm>(), false));
		}

	}
}
