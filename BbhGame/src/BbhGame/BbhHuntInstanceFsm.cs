using System;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
	/// <summary>
	/// This state machine controls sending animals into PathNodes. It reads data from a deployment json file.
	/// </summary>
	public class BbhHuntInstanceFsm : LgFsm
	{
		private HuntInstance.HuntInstanceData						 _HuntInstanceData;
		private int													 _CurrentDeploymentIndex;
		private List<InstanceSpawnNode>								 _SpawnInstanceList;
		private HuntObjectiveInstance								 _Objective;
		private HuntObjectiveInstance								 _SecondaryObjective;

		#region Creation
		//----------
		public BbhHuntInstanceFsm(HuntData.HuntInfo hunt)
		{
			DebugAssert(hunt != null, "Hunt can't be null");

			// Loaded by the hunt's location and spawn location.
			_HuntInstanceData						 = SpawnDataLoader.GetHuntInstanceSpawnByLocation(hunt.Location, hunt.SpawnLocation);

			// make a clone
			string js								 = _HuntInstanceData.ToString();
			_HuntInstanceData						 = LgJsonNode.CreateFromJsonString<HuntInstance.HuntInstanceData>(js, LgJsonNode.Permissions.READ_ONLY, true);
			_SpawnInstanceList						 = new List<InstanceSpawnNode>();
			// Must run after the clone, because it appends deployments to _HuntInstanceData.
			GenerateSpawnList();
			// ReportKill and ReportHit are static and reach this instance through this field, so
			// it must be set before any animal can report.
			Bbh.CurrentHunt.HuntInstanceFsm			 = this;
			_Objective								 = HuntObjectiveInstance.Create(hunt.GetPrimaryObjective());
			_SecondaryObjective						 = HuntObjectiveInstance.Create(hunt.GetSecondaryObjective());
		}//end Create()
		//----------
		public override void Destroy()
		{
			// Clearing the list makes later GetSpawnCount and GetAnimalCount calls fail their
			// "Spawn data not created" asserts.
			base.Destroy();

			_SpawnInstanceList.Clear();
		}//end Destroy()
		#endregion

		#region Data Functions
		//----------
		public void Start()
		{
			// Every hunt begins by placing the start spawns, then grazes, then runs the action
			// spawns in list order.
			SwapState(new StartSpawnState());
		}//end Start()
		//----------
		public void AdvanceToAction()
		{
			// Grazing can be cut short from outside. A call while already in ActionState is
			// quietly ignored, and any other state is logged.
			if(IsCurrentState(typeof(GrazingState)))
			{
				SwapState(new ActionState());
			}
			else if(! IsCurrentState(typeof(ActionState)))
			{
				LogError("Not in expected state?!: " + GetCurrentState<LgFsmStateBase>().ShortClassName());
			}
		}//end AdvanceToAction()
		//----------
		public void StopSpawning()
		{
			if(! IsCurrentState(typeof(CompleteState)))
			{
				SwapState(new CompleteState());
			}
			else
			{
				LogError("Already in CompleteState");
			}
		}//end StopSpawning()
		//----------
		public static RewardSpace[] GetRewardBoard(bool bIsMonsterBoard)
		{
			int avgTotalCash						= Bbh.CurrentHunt.HuntInfo.GetAreaInfo().AvgHuntRewardCash;

			bool bShouldWinJugs						 = true;

			// If mustbeatprimary is false and they didnt kill the monster, they don't get jugs.
			if(!Bbh.CurrentHunt.HuntInfo.MustBeatPrimary && !Bbh.CurrentHunt.bKilledMonster)
			{
				bShouldWinJugs						 = false;
			}

			// The area average is divided by a bullets-earned factor, so each slot holds a
			// per-bullet share. For example, 170 / 1.7 = 100 per slot, and integer division
			// happens before the floor.
			avgTotalCash							= Mathf.FloorToInt(avgTotalCash / Bbh.GameTunables.GetValue("RewardBoard_AvgBulletsEarned", 1.7f));

			// Cap the average total amount by their level.
			LevelData.LevelInfo levelInfo			 = LevelData.GetLevelInfo(Bbh.CurrentPlayer.LevelInfo.Level);

			// Players holding more than the hoarding threshold get each slot cut by a random
			// percentage between the two tunables.
			if(Bbh.Server.Cash > Bbh.GameTunables.GetValue("HoardingCash", 25000f))
			{
				// compensate down
				float percent						 = LgRandom.RandomFloat(Bbh.GameTunables.GetValue<float>("RewardBoard_MinCompensatePercent"), Bbh.GameTunables.GetValue<float>("RewardBoard_MaxCompensatePercentDown"));
				// For example, an average of 100 with a percentage of 0.2 gives 100 - 20 = 80.
				int compensated						 = avgTotalCash - Mathf.FloorToInt(avgTotalCash * percent);
				LogError("You have too much cash, compensating down from " + avgTotalCash + " to " + compensated);
				avgTotalCash						= compensated;
			}

			int monsterJugsAmount					 = 1;

			// This is a monster board.
			if(bIsMonsterBoard)
			{
				monsterJugsAmount					 = Bbh.GameTunables.GetValue("RewardBoard_MonsterJugsAmount", 5);
			}

			// Populate the board
			List<RewardSpace> board					 = new List<RewardSpace>();

			// Make 9 RewardSpaces of the amount cash.
			for(int i = 0; i < 9; i++)
			{
				board.Add(new RewardSpace(avgTotalCash, RewardType.Cash));
			}

			// Make wider spreads, increase # replacements.
			int numTimesToShuffleAroundData			 = Bbh.GameTunables.GetValue<int>("RewardBoard_NumShuffles", 3);
			// Each pass moves a random amount between two slots. The total stays at nine times the
			// average, and more passes widen the spread. When j equals idx the move cancels out.
			for(int i = 0; i < numTimesToShuffleAroundData; i++)
			{
				// Shuffle around the data randomly.
				for(int j = 0; j < board.Count; j++)
				{
					// Pick a random item in the basket.
					int idx							 = LgRandom.RandomInt(0, board.Count - 1);

					// Pick an amount between zero and half of the original amount and we're going to add it here and subtract it there.
					int amount						 = LgRandom.RandomInt(0, board[idx].Amount / 2);

					// Randomly flip the amount positive/negative.
					if(LgRandom.RandomInt(1, 100) < 50)
					{
						amount						 = -amount;
					}

					// Adding here and subtracting there keeps the board total unchanged.
					board[j].Amount					+= amount;
					board[idx].Amount				-= amount;
				}
			}

			// Clamp the min and max values in the basket.
			for(int i = 0; i < board.Count; i++)
			{
				// Normalize the amount to 5.
				board[i].Amount						 = (board[i].Amount / 5) * 5;

				if(bIsMonsterBoard)
				{
					// Multiply
					board[i].Amount					*= Bbh.GameTunables.GetValue("RewardBoard_MonsterCashMultiplier", 10);
				}

				// Only a lower bound of 5 is enforced; the upper bound is the value itself.
				board[i].Amount						 = LgMath.Clamp(board[i].Amount, 5, board[i].Amount);
			}

			int jugChance							 = Bbh.GameTunables.GetValue<int>("RewardBoard_JugChance", 100);

			// See if they were already awarded jugs this hunt. This didn't happen in the original, and generally it doesn't happen but in an edge condition it could
			// mess the player and result in a loss?! People who know game theory probably will exploit this. Initial implementation was that it was for the lifetime of
			// the challenge. This led to high spending. New implementation is that it's per hunt but there can be up to 4 per lifetime of the hunt.
			if(!bIsMonsterBoard)
			{
				// A jug win on a challenge hunt is recorded by UniqueId, and a matching entry
				// blocks jugs on normal boards only. A monster board ignores this list.
				for(int i = 0; i < Bbh.CurrentPlayer.JugsCollectedOnChallengeHunt.Count; i++)
				{
					// If they have already in the past achieved jugs on this hunt, they cannot get them again.
					if(Bbh.CurrentHunt.HuntInfo.UniqueId == Bbh.CurrentPlayer.JugsCollectedOnChallengeHunt[i])
					{
						bShouldWinJugs				 = false;
						break;
					}
				}
			}

			// now shuffle in jugs of pure profit.
			if(bShouldWinJugs)
			{
				// A monster board always gets jugs once bShouldWinJugs holds. A normal board rolls
				// against jugChance, where 100 means always.
				if(LgRandom.RandomInt(1, 100) <= jugChance || bIsMonsterBoard)
				{
					// Get the first random slot.
					int idx							 = LgRandom.RandomInt(0, board.Count - 1);

					// See what it was, temporarily store it.
					int oldValue					 = board[idx].Amount;

					// Make the slot we selected off of the first shuffle a jug which has profit for every bullet you get rather than breaking even.
					board[idx].Type					 = RewardType.Jugs;

					// Overwrite the amount.
					board[idx].Amount				 = monsterJugsAmount;

					// Select a new random index to replace with the amount.
					idx								 = LgRandom.RandomInt(0, board.Count - 1);

					// Start with no index found.
					int largestAmountFound			 = -1;

					// Find the lowest cash amount.
					for(int i = 0; i < board.Count; ++i)
					{
						// Skip the non-cash items.
						if(board[i].Type != RewardType.Cash)
						{
							continue;
						}

						// If it's the first time through this is now the lowest.
						if(largestAmountFound == -1)
						{
							largestAmountFound		 = i;
						}
						// If it's lower than previous stored values.
						else if(board[largestAmountFound].Amount > board[i].Amount)
						{
							largestAmountFound		 = i;
						}
					}

					// Moving the old value onto the smallest cash slot keeps the board's cash
					// total as it was before the jug swap.
					board[largestAmountFound].Amount+= oldValue;
				}
			}

			// Convert back to array.
			return board.ToArray();
		}//end GetRewardBoard()
		//----------
		/// <summary>
		/// Gets the number of deployments assigned for the passed in animal.
		/// </summary>
		/// <returns>The animal count.</returns>
		/// <param name="animal">Animal.</param>
		public int GetAnimalCount(AnimalType animal)
		{
			// Counts list entries, so a monster that replaced a female counts as the monster type.
			DebugAssert(_SpawnInstanceList.Count > 0, "Spawn data not created");

			int output								 = 0;

			for(int i = 0; i < _SpawnInstanceList.Count; i++)
			{
				if(_SpawnInstanceList[i]._Animal == animal)
				{
					++output;
				}
			}

			return output;
		}//end GetAnimalCount()
		//----------
		public int GetSpawnCount()
		{
			DebugAssert(_SpawnInstanceList.Count > 0, "Spawn data not created");

			return _SpawnInstanceList.Count;
		}//end GetSpawnCount()
		//----------
		public HuntInstance.SpawnData GetSpawnData(int spawnId)
		{
			DebugAssert(_SpawnInstanceList.Count > 0, "Spawn data not created");
			DebugAssert(spawnId >= 0 && spawnId < _SpawnInstanceList.Count, "Out of range");

			return _SpawnInstanceList[spawnId]._SpawnData;
		}//end GetSpawnData()
		//----------
		public AnimalType GetSpawnAnimal(int spawnId)
		{
			DebugAssert(_SpawnInstanceList.Count > 0, "Spawn data not created");
			DebugAssert(spawnId >= 0 && spawnId < _SpawnInstanceList.Count, "Out of range");

			return _SpawnInstanceList[spawnId]._Animal;
		}//end GetSpawnAnimal()
		//----------
		public bool GetSpawnAnimalIsSpecial(int spawnId)
		{
			DebugAssert(_SpawnInstanceList.Count > 0, "Spawn data not created");
			DebugAssert(spawnId >= 0 && spawnId < _SpawnInstanceList.Count, "Out of range");

			return _SpawnInstanceList[spawnId]._bIsSpecialAnimal;
		}//end GetSpawnAnimalIsSpecial()
		//----------
		public bool GetWasSpawned(int spawnId)
		{
			DebugAssert(_SpawnInstanceList.Count > 0, "Spawn data not created");
			DebugAssert(spawnId >= 0 && spawnId < _SpawnInstanceList.Count, "Out of range");

			return _SpawnInstanceList[spawnId]._bHasSpawned;
		}//end GetWasSpawned()
		//----------
		public static void ReportKill(int spawnId, BbhAnimalFsm animalController)
		{
			BbhHuntInstanceFsm parent				 = Bbh.CurrentHunt.HuntInstanceFsm;

			// spawnId is the animal's index in _SpawnInstanceList, as given to BbhAnimalFsm.Create
			// by the spawn states.
			DebugAssert(spawnId >= 0 && spawnId <= parent._SpawnInstanceList.Count - 1, "Invalid index: " + spawnId);

			// Multi-kill tracking runs before the single-kill report for both objectives.
			parent._Objective.ReportMultipleKills(animalController);
			parent._SecondaryObjective.ReportMultipleKills(animalController);

			InstanceSpawnNode spawn					 = parent._SpawnInstanceList[spawnId];
			parent._Objective.ReportKill(spawn._Animal);
			parent._SecondaryObjective.ReportKill(spawn._Animal);

			switch(spawn._Animal)
			{
				case AnimalType.WhiteTail_Buck:
					Bbh.CurrentPlayer.Metrics.TotalNumberWhiteTailBucksKilled++; break;
				case AnimalType.WhiteTail_Female:
					Bbh.CurrentPlayer.Metrics.TotalNumberWhiteTailDoesKilled++; break;
				case AnimalType.WhiteTail_BigBuck:
					Bbh.CurrentPlayer.Metrics.TotalNumberWhiteTailBigBucksKilled++; break;
				case AnimalType.WhiteTail_MonsterBuck:
					Bbh.CurrentPlayer.Metrics.TotalNumberMonsterBucksKilled++; break;
				case AnimalType.Elk_Buck:
					Bbh.CurrentPlayer.Metrics.TotalNumberElkBucksKilled++; break;
				case AnimalType.Elk_Female:
					Bbh.CurrentPlayer.Metrics.TotalNumberElkDoesKilled++; break;
				case AnimalType.Elk_BigBuck:
					Bbh.CurrentPlayer.Metrics.TotalNumberElkBigBucksKilled++; break;
				case AnimalType.Elk_MonsterBuck:
					Bbh.CurrentPlayer.Metrics.TotalNumberElkMonsterBucksKilled++; break;
				case AnimalType.BigHorn_Buck:
					Bbh.CurrentPlayer.Metrics.TotalNumberBigHornBucksKilled++; break;
				case AnimalType.BigHorn_Female:
					Bbh.CurrentPlayer.Metrics.TotalNumberBigHornDoesKilled++; break;
				case AnimalType.BigHorn_BigBuck:
					Bbh.CurrentPlayer.Metrics.TotalNumberBigHornBigBucksKilled++; break;
				case AnimalType.BigHorn_MonsterBuck:
					Bbh.CurrentPlayer.Metrics.TotalNumberBigHornMonsterBucksKilled++; break;
				case AnimalType.Squirrel:
					Bbh.CurrentPlayer.Metrics.TotalNumberSquirrelKilled++; break;
				case AnimalType.BlueBird:
					Bbh.CurrentPlayer.Metrics.TotalNumberBlueBirdsKilled++; break;
				case AnimalType.Cougar:
					Bbh.CurrentPlayer.Metrics.TotalNumberCougarsKilled++; break;
				case AnimalType.Fox:
					Bbh.CurrentPlayer.Metrics.TotalNumberFoxesKilled++; break;
				case AnimalType.Wolf:
					Bbh.CurrentPlayer.Metrics.TotalNumberWolvesKilled++; break;
				case AnimalType.Skunk:
					Bbh.CurrentPlayer.Metrics.TotalNumberSkunkKilled++; break;
				case AnimalType.Raccoon:
					Bbh.CurrentPlayer.Metrics.TotalNumberRaccoonKilled++; break;
				case AnimalType.Rabbit:
					Bbh.CurrentPlayer.Metrics.TotalNumberRabbitsKilled++; break;
				case AnimalType.Possum:
					Bbh.CurrentPlayer.Metrics.TotalNumberPossumKilled++; break;
				case AnimalType.Pigeon:
					Bbh.CurrentPlayer.Metrics.TotalNumberPidgeonsKilled++; break;
				case AnimalType.Rare_Cardinal:
					Bbh.CurrentPlayer.Metrics.TotalNumberRareRedCardinalKilled++; break;
				case AnimalType.Rare_White_Fox:
					Bbh.CurrentPlayer.Metrics.TotalNumberRareWhiteFoxKilled++; break;
				case AnimalType.Rare_Black_Cougar:
					Bbh.CurrentPlayer.Metrics.TotalNumberRareBlackCougarKilled++; break;
				default:
					// Only AnimalType.None may reach here without tripping the assert; any new
					// animal type needs its own metric case.
					Assert(spawn._Animal == AnimalType.None, "Animal type is not supported yet.");
					break;
			}

			Bbh.QuestProgression.ReportKill(spawn._Animal);

			// Remember that the monster was killed this hunt.
			if(AnimalData.IsMonsterTrophy(parent._SpawnInstanceList[spawnId]._Animal))
			{
				Bbh.CurrentHunt.bKilledMonster		 = true;
			}
		}//end ReportKill()
		//----------
		public static void ReportHit(int spawnId, HitColliderType hitType)
		{
			BbhHuntInstanceFsm parent				 = Bbh.CurrentHunt.HuntInstanceFsm;

			DebugAssert(spawnId >= 0 && spawnId <= parent._SpawnInstanceList.Count - 1, "Invalid index: " + spawnId);

			InstanceSpawnNode spawn					 = parent._SpawnInstanceList[spawnId];
			parent._Objective.ReportHit(spawn._Animal, hitType);
			parent._SecondaryObjective.ReportHit(spawn._Animal, hitType);

			Bbh.QuestProgression.ReportHit(spawn._Animal, hitType);
		}//end ReportHit()
		//----------
		public bool IsPrimaryObjectiveComplete()
		{
			return Bbh.CurrentHunt.HuntInstanceFsm._Objective.IsComplete();
		}//end IsPrimaryObjectiveComplete()
		//----------
		public HuntObjectiveInstance GetPrimaryObjective()
		{
			return Bbh.CurrentHunt.HuntInstanceFsm._Objective;
		}//end GetPrimaryObjective()
		//----------
		public bool IsSecondaryObjectiveComplete()
		{
			return Bbh.CurrentHunt.HuntInstanceFsm._SecondaryObjective.IsComplete();
		}//end IsSecondaryObjectiveComplete()
		//----------
		public HuntObjectiveInstance GetSecondaryObjective()
		{
			return Bbh.CurrentHunt.HuntInstanceFsm._SecondaryObjective;
		}//end GetSecondaryObjective()
		#endregion

		#region Helper Functions
		//----------
		private void GenerateSpawnList()
		{
			// Certain statemachine exist only in the hub screens.
			bool bIncludeSpecial				 = true;

			// In safari mode, special deployments and the monster buck are left out.
			if(Bbh.SafariModeFsm != null)
			{
				// You can't see monsters in the safari.
				bIncludeSpecial					 = false;
			}

			List<HuntInstance.DeploymentData> deploys = new List<HuntInstance.DeploymentData>();

			// First build the start deploy data
			DebugAssert(_HuntInstanceData.DeploymentPhases[0].Deployments.Count == 1, "Why is there more than 1 start phase?!");

			// Hard coded to a single deployment data.
			HuntInstance.DeploymentData startDeployment = _HuntInstanceData.DeploymentPhases[0].Deployments[0];

			for(int i = 0; i < startDeployment.Spawns.Count; i++)
			{
				AnimalType animal				 = startDeployment.Spawns[i].GetRandomAnimal();
				// These are marked as start spawns. StartSpawnState creates them all at once, and
				// ActionState skips them.
				_SpawnInstanceList.Add(new InstanceSpawnNode(startDeployment.Spawns[i], animal, true));
			}

			bool bShouldSpawnBuckBait			 = Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.BuckSent).UniqueId);

			// Sanity check
			DebugAssert(_HuntInstanceData.DeploymentPhases.Count > 1, "All hunts need 2 deployment phases!");

			// Buck bait adds one deployment with a single whitetail or elk buck. It reuses the
			// path of a random existing spawn from a random deployment in the chosen phase.
			if(bShouldSpawnBuckBait == true)
			{
				HuntInstance.DeploymentPhase deployPhase	 = _HuntInstanceData.DeploymentPhases[1];

				// Look to see if we have a late shuffled deployment. If so use that.
				for(int i						 = _HuntInstanceData.DeploymentPhases.Count - 1; i > 1; i--)
				{
					if(_HuntInstanceData.DeploymentPhases[i].Shuffle == true)
					{
						deployPhase				 = _HuntInstanceData.DeploymentPhases[i];
					}
				}

				HuntInstance.DeploymentData deployRef	 = deployPhase.Deployments[LgRandom.RandomInt(0, deployPhase.Deployments.Count - 1)];
				HuntInstance.SpawnData randomSpawnNodeToCloneFrom	 = deployRef.Spawns[LgRandom.RandomInt(0, deployRef.Spawns.Count - 1)];

				// The new deployment is appended to the phase before the phases are flattened
				// below, so it is ordered or shuffled with that phase.
				HuntInstance.DeploymentData newExtraSpawn	 = deployPhase.Deployments.AddNew();

				newExtraSpawn.Name					 = "BuckBaitSpawn";
				newExtraSpawn.IsSpecial				 = false;

				HuntInstance.SpawnData extraData		 = newExtraSpawn.Spawns.AddNew();
				extraData.DelayBefore				 = 0.5f;
				extraData.DelayAfter				 = 0f;
				extraData.Name						 = "ExtraBuck";

				// Only whitetail and elk trophy hunts get an extra buck. For other types, the
				// deployment is added with no animals in RandomAnimals.
				switch(Bbh.CurrentHunt.HuntInfo.TrophyBaseType)
				{
					case AnimalBaseType.Whitetail:
						extraData.RandomAnimals.Add(AnimalType.WhiteTail_Buck);
						break;
					case AnimalBaseType.Elk:
						extraData.RandomAnimals.Add(AnimalType.Elk_Buck);
						break;
					default:
						DebugAssert(false, "Add animal base type support: " + Bbh.CurrentHunt.HuntInfo.TrophyBaseType);
						break;
				}

				for(int i = 0; i < randomSpawnNodeToCloneFrom.PathNodes.Count; i++)
				{
					extraData.PathNodes.Add(randomSpawnNodeToCloneFrom.PathNodes[i]);
				}

				LogError("Added buckbait deployment!");
			}

			bool bShouldSpawnCritterBait		 = Bbh.CurrentPlayer.HavePowerup(PowerupData.GetPowerupByType(PowerupType.CritterBait).UniqueId);

			// Sanity check
			DebugAssert(_HuntInstanceData.DeploymentPhases.Count > 1, "All hunts need 2 deployment phases!");

			// Critter bait adds three single-spawn deployments to the same chosen phase. Each
			// draws from the area's spawnable critters and copies the path of a random spawn in
			// one deployment.
			if(bShouldSpawnCritterBait)
			{
				HuntInstance.DeploymentPhase deployPhase	 = _HuntInstanceData.DeploymentPhases[1];

				// Look to see if we have a late shuffled deployment. If so, use that.
				for(int i						 = _HuntInstanceData.DeploymentPhases.Count - 1; i > 1; i--)
				{
					if(_HuntInstanceData.DeploymentPhases[i].Shuffle)
					{
						deployPhase				 = _HuntInstanceData.DeploymentPhases[i];
					}
				}

				HuntInstance.DeploymentData deployRef	 = deployPhase.Deployments[LgRandom.RandomInt(0, deployPhase.Deployments.Count - 1)];

				for(int i = 0; i < 3; i++)
				{
					HuntInstance.SpawnData randomSpawnNodeToCloneFrom	 = deployRef.Spawns[LgRandom.RandomInt(0, deployRef.Spawns.Count - 1)];

					HuntInstance.DeploymentData newExtraSpawn	 = deployPhase.Deployments.AddNew();

					newExtraSpawn.Name					 = "CritterSpawn" + i;
					newExtraSpawn.IsSpecial				 = false;

					HuntInstance.SpawnData extraData		 = newExtraSpawn.Spawns.AddNew();
					extraData.DelayBefore				 = 0.5f;
					extraData.DelayAfter				 = 0.25f;
					extraData.Name						 = "ExtraCritter" + i;

					// Calculate random critters.
					AnimalType[] spawnableCritters		 = Bbh.CurrentHunt.HuntInfo.GetAreaInfo().GetSpawnableCritters();

					for(int j = 0; j < spawnableCritters.Length; j++)
					{
						extraData.RandomAnimals.Add(spawnableCritters[j]);
					}

					for(int j = 0; j < randomSpawnNodeToCloneFrom.PathNodes.Count; j++)
					{
						extraData.PathNodes.Add(randomSpawnNodeToCloneFrom.PathNodes[j]);
					}
				}

				LogError("Added critter deployment!");
			}

			// Start at 1 to skip the 0 which is the start phase
			for(int i = 1; i < _HuntInstanceData.DeploymentPhases.Count; i++)
			{
				HuntInstance.DeploymentPhase deployPhase	 = _HuntInstanceData.DeploymentPhases[i];

				List<HuntInstance.DeploymentData> toShuffle	 = new List<HuntInstance.DeploymentData>();

				for(int j					 = 0; j < deployPhase.Deployments.Count; j++)
				{
					toShuffle.Add(deployPhase.Deployments[j]);
				}

				// With Shuffle off, the phase keeps its data order, including any bait deployments
				// appended at its end.
				List<HuntInstance.DeploymentData> shuffledDeploys	 = toShuffle;

				if(deployPhase.Shuffle == true)
				{
					shuffledDeploys					 = new List<HuntInstance.DeploymentData>();

					// Removing a random element until the list is empty gives a random order of
					// the whole phase.
					while(toShuffle.Count > 0)
					{
						int spliceIndx				 = LgRandom.RandomInt(0, toShuffle.Count - 1);
						shuffledDeploys.Add(toShuffle[spliceIndx]);
						toShuffle.RemoveAt(spliceIndx);
					}
				}

				for(int j = 0; j < shuffledDeploys.Count; j++)
				{
					deploys.Add(shuffledDeploys[j]);
				}
			}

			// Data driven during this step.
			for(int i = 0; i < deploys.Count; i++)
			{
				HuntInstance.DeploymentData curDeploy	 = deploys[i];

				// Check special up here for performance.
				if(curDeploy.IsSpecial && !Bbh.AreaFsm.ShouldSpawnSpecial(Bbh.CurrentHunt.HuntInfo, curDeploy.Spawns[0].GetOnlyAnimal()))
				{
					continue;
				}

				for(int j = 0; j < curDeploy.Spawns.Count; j++)
				{
					// With specials excluded, this skips every spawn of a special deployment.
					if(curDeploy.IsSpecial && !bIncludeSpecial)
					{
						continue;
					}

					AnimalType animal					 = curDeploy.Spawns[j].GetRandomAnimal();

					InstanceSpawnNode node				 = new InstanceSpawnNode(curDeploy.Spawns[j], animal);
					node._bIsSpecialAnimal				 = curDeploy.IsSpecial;
					_SpawnInstanceList.Add(node);
				}
			}

			if(bIncludeSpecial)
			{
				// See if the monster buck is being spawned.
				BbhAreaUpdaterFsm.MonsterBuckSpawnData monsterData	 = Bbh.AreaFsm.GetAreaMonsterBuckStatus(Bbh.CurrentHunt.HuntInfo.GetAreaInfo().UniqueId);

				// The monster is placed only when the area's active monster belongs to this exact
				// hunt.
				if(monsterData.IsActive && (monsterData.SpawnLocation == Bbh.CurrentHunt.HuntInfo.UniqueId))
				{
					List<int> validMonsterSpawns	 = new List<int>();

					// Find candidates to spawn this monster
					for(int i						 = 0; i < _SpawnInstanceList.Count; i++)
					{
						// Only non-start spawns of female trophies can become the monster, so it
						// always arrives during the action phase and never at the start.
						if(!_SpawnInstanceList[i]._bIsStartSpawn && AnimalData.IsFemaleTrophy(_SpawnInstanceList[i]._Animal))
						{
							validMonsterSpawns.Add(i);
						}
					}

					DebugAssert(validMonsterSpawns.Count > 0, "Can't spawn on a node with no females");

					int index						 = validMonsterSpawns[LgRandom.RandomInt(0, validMonsterSpawns.Count - 1)];

					LogError("spawning monster buck over female at index: " + index);
					// The monster takes over the female's spawn data and path, and the slot is
					// flagged special.
					_SpawnInstanceList[index]._Animal = monsterData.MonsterType;
					_SpawnInstanceList[index]._bIsSpecialAnimal = true;
				}
			}
		}//end GenerateSpawnList()
		#endregion

		#region Helper Classes
		//----------
		/// <summary>
		/// Reward space information.
		/// </summary>
		public class RewardSpace
		{
			public			int							 Amount;
			public			RewardType					 Type;
			public			string						 Special;

			public RewardSpace(int amount, RewardType type, string special = "")
			{
				Amount									 = amount;
				Type									 = type;
				Special									 = special;
			}
		}
		//----------
		/// <summary>
		/// A class for wrapping a spawn node in a class in case i want to include other unique parameters.
		/// </summary>
		private class InstanceSpawnNode : LgBaseClass
		{
			public			HuntInstance.SpawnData		 _SpawnData;
			public			bool						 _bIsStartSpawn;
			public			bool						 _bHasSpawned;
			// This is calculating the animal once at the very beginning then it's saved for all future calls.
			public			AnimalType					 _Animal;
			public			bool						 _bIsSpecialAnimal = false;

			//----------
			public InstanceSpawnNode(HuntInstance.SpawnData spawnData, AnimalType animal, bool bIsStartSpawn = false)
			{
				_SpawnData								 = spawnData;
				_bIsStartSpawn							 = bIsStartSpawn;
				_Animal									 = animal;
			}
		}//end InstanceSpawnNode
		//----------
		private class StartSpawnState : LgFsmState<BbhHuntInstanceFsm>
		{
			private			List<HuntInstance.DeploymentData>		 deployments = new List<HuntInstance.DeploymentData>();

			//----------
			protected override void EnterState()
			{
				base.EnterState();

				// Start spawns are created together with no delays, and each one is flagged as
				// spawned.
				for(int i = 0; i < parentFsm._SpawnInstanceList.Count; i++)
				{
					if(parentFsm._SpawnInstanceList[i]._bIsStartSpawn)
					{
						BbhAnimalFsm.Create(parentFsm._SpawnInstanceList[i]._SpawnData, true, i, parentFsm._SpawnInstanceList[i]._Animal, parentFsm._SpawnInstanceList[i]._bIsSpecialAnimal);
						parentFsm._SpawnInstanceList[i]._bHasSpawned = true;
					}
				}

				SwapState( new GrazingState());
			}
		}//end StartSpawnState
		//----------
		private class GrazingState : LgFsmState<BbhHuntInstanceFsm>
		{
			private			float						 _WaitTimer;

			//----------
			protected override void EnterState()
			{
				base.EnterState();

				Bbh.CurrentHunt.bGrazing				 = true;
				_WaitTimer								 = LgRandom.RandomFloat(Bbh.GameTunables.GetValue<float>("MinGrazingTime", 12), Bbh.GameTunables.GetValue<float>("MaxGrazingTime", 15));
			}//end EnterState()

			//----------
			protected override void FrameUpdate()
			{
				base.FrameUpdate();

				// The grazing timer only counts down once the hunt has started.
				if(Bbh.CurrentHunt.bHuntHasStarted == false)
				{
					return;
				}

				_WaitTimer								-= Time.deltaTime;

				if(_WaitTimer < 0)
				{
					SwapState(new ActionState());
				}
			}//end FrameUpdate()
		}//end GrazingState
		//----------
		private class ActionState : LgFsmState<BbhHuntInstanceFsm>
		{
			private			int							 spawnIndex;

			//----------
			protected override void EnterState()
			{
				base.EnterState();

				Bbh.CurrentHunt.bGrazing				 = false;

				// find the first non-start spawn
				for(int i = 0; i < parentFsm._SpawnInstanceList.Count; i++)
				{
					if(!parentFsm._SpawnInstanceList[i]._bIsStartSpawn)
					{
						spawnIndex						 = i;
						break;
					}
				}

				SetFrameUpdateHandler(PreSpawnDelay);
			}

			//----------
			private void PreSpawnDelay()
			{
				// Each spawn waits its DelayBefore, is created, then waits its DelayAfter before
				// the next one. The handlers cycle PreSpawnDelay, Spawn, PostSpawnDelay.
				DelayFrameUpdate(parentFsm._SpawnInstanceList[spawnIndex]._SpawnData.DelayBefore);
				SetFrameUpdateHandler(Spawn);
			}

			//----------
			private void Spawn()
			{
				BbhAnimalFsm.Create(parentFsm._SpawnInstanceList[spawnIndex]._SpawnData, false, spawnIndex, parentFsm._SpawnInstanceList[spawnIndex]._Animal, parentFsm._SpawnInstanceList[spawnIndex]._bIsSpecialAnimal);
				parentFsm._SpawnInstanceList[spawnIndex]._bHasSpawned = true;
				SetFrameUpdateHandler(PostSpawnDelay);
			}

			//----------
			private void PostSpawnDelay()
			{
				DelayFrameUpdate(parentFsm._SpawnInstanceList[spawnIndex]._SpawnData.DelayAfter);
				SetFrameUpdateHandler(PreSpawnDelay);

				// The index advances after DelayAfter is read for the animal just spawned.
				// Reaching Count ends spawning.
				spawnIndex++;

				if(spawnIndex == parentFsm._SpawnInstanceList.Count)
				{
					SwapState(new CompleteState());
				}
			}
		}//end ActionState
		//----------
		private class CompleteState : LgFsmState<BbhHuntInstanceFsm>
		{
			//----------
			protected override void EnterState()
			{
				base.EnterState();

				LogWarning("all deployments complete");
				// This flag is set whether the list ran out or StopSpawning was called.
				Bbh.CurrentHunt.bSpawningFinished		 = true;
			}
		}//end CompleteState
		#endregion
	}//end BbhHuntInstanceFsm
}//end BbhGame
