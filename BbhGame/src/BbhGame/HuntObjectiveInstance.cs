/*
 * Provides the shared base for hunt objectives and a factory that turns an objective's UniqueId
 * into a tracker with its target and required count. Callers feed game events through ReportKill,
 * ReportHit and ReportMultipleKills. Each subclass overrides only the events it tracks, and the
 * base versions do nothing. Subclasses set the protected completion flag, which IsComplete reads,
 * and expose their tally through GetProgress. Some objectives size their requirement from the
 * current hunt's animals, so Create must run after Bbh.CurrentHunt.HuntInstanceFsm holds its
 * spawns.
 */
using UnityEngine;
using BelviMex.CoreClasses;

namespace BbhGame
{
	public abstract class HuntObjectiveInstance	: LgBaseClass
    {
		/// <summary>
		/// Broad category of an objective. GetConcept derives it from the runtime type; it is not
		/// stored on the instance.
		/// </summary>
		public enum ObjectiveConcept
		{
			None,
			HitThings,
			KillTrophys,
			MultipleAnimalsKilled,
			KillCritters,
			KillAnimal,
		}
		
		
		/// <summary>
		/// Only subclasses set this, when their tally reaches the requirement. No code in these
		/// classes resets it, so a completed objective stays complete.
		/// </summary>
		protected bool _bComplete = false;
		
		
		/// <summary>
		/// Fills in the target count and the current tally. Subclasses keep counting after
		/// completion, so accomplished can exceed required.
		/// </summary>
		public abstract void GetProgress(out int required, out int accomplished);
		
		/// <summary>
		/// Reads the flag only and does not recheck progress, so it reflects the last report
		/// processed.
		/// </summary>
		public bool IsComplete()
		{ return _bComplete; }

		/// <summary>
		/// Maps the runtime subclass to a concept through a chain of type tests, so each new
		/// subclass needs its own branch here. A class derived from a listed type would match its
		/// parent's branch, because the first true test wins.
		/// </summary>
		public ObjectiveConcept GetConcept()
		{
			ObjectiveConcept concept = ObjectiveConcept.None;

			if( this is GetShotType )
			{ concept = ObjectiveConcept.HitThings; }
			else if( this is KillAnimal )
			{ concept = ObjectiveConcept.KillAnimal; }
			else if( this is KillCritters )
			{ concept = ObjectiveConcept.KillCritters; }
			else if( this is KillTrophyAnimals )
			{ concept = ObjectiveConcept.KillTrophys; }
			else if ( this is MultipleAnimalsKilled)
			{ concept = ObjectiveConcept.MultipleAnimalsKilled; }
			else DebugAssert(false, "Add support for: " + this.ToString());

			return concept;
		}

		/// <summary>
		/// Picks the objective by exact, case-sensitive string comparison of UniqueId, tried top to
		/// bottom. Fixed-count ids carry their number directly. The KillAll ids read the current
		/// hunt's spawn data at the moment of the call, so their requirement matches the animals
		/// present then.
		/// </summary>
		public static HuntObjectiveInstance Create(HuntObjectivesData.HuntObjectiveInfo objective)
		{
			HuntObjectiveInstance newInstance = null;

			// Whitetail trophy objectives: the number in the id becomes the required trophy-kill
			// count. For example, Objective_Kill3Whitetail needs three.
			if( objective.UniqueId == "Objective_Kill1Whitetail" )
			{
				newInstance = new KillTrophyAnimals(1, AnimalType.WhiteTail_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill2Whitetail" )
			{
				newInstance = new KillTrophyAnimals(2, AnimalType.WhiteTail_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill3Whitetail" )
			{
				newInstance = new KillTrophyAnimals(3, AnimalType.WhiteTail_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill4Whitetail" )
			{
				newInstance = new KillTrophyAnimals(4, AnimalType.WhiteTail_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill5Whitetail" )
			{
				newInstance = new KillTrophyAnimals(5, AnimalType.WhiteTail_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill6Whitetail" )
			{
				newInstance = new KillTrophyAnimals(6, AnimalType.WhiteTail_Buck);
			}
			else if( objective.UniqueId == "Objective_KillAllWhitetail" )
			{
				// Counts every spawn that AnimalData.IsMaleTrophyAnimal accepts, across the whole
				// spawn list. For example, 5 spawns of which 3 are male trophies give a
				// requirement of 3. With no such spawns the count is 0, and KillTrophyAnimals then
				// completes on the first kill reported to it.
				int count = 0;

				// GetSpawnCount is evaluated again on each iteration, and every index from 0 up to
				// that count is passed to GetSpawnAnimal.
				for( int i=0; i<Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnCount(); i++ )
				{
					if( AnimalData.IsMaleTrophyAnimal( Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnAnimal(i) ) )
					{
						count++;
					}
				}

				newInstance = new KillTrophyAnimals(count, AnimalType.WhiteTail_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill1Bighorn" )
			{
				// Bighorn trophy objectives follow the whitetail pattern, with the count taken
				// from the id.
				newInstance = new KillTrophyAnimals(1, AnimalType.BigHorn_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill2Bighorn" )
			{
				newInstance = new KillTrophyAnimals(2, AnimalType.BigHorn_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill3Bighorn" )
			{
				newInstance = new KillTrophyAnimals(3, AnimalType.BigHorn_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill4Bighorn" )
			{
				newInstance = new KillTrophyAnimals(4, AnimalType.BigHorn_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill5Bighorn" )
			{
				newInstance = new KillTrophyAnimals(5, AnimalType.BigHorn_Buck);
			}
			else if( objective.UniqueId == "Objective_KillAllBighorn" )
			{
				// Same spawn scan as the whitetail case. The filter checks only
				// IsMaleTrophyAnimal, not the species.
				int count = 0;
				
				for( int i=0; i<Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnCount(); i++ )
				{
					if( AnimalData.IsMaleTrophyAnimal( Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnAnimal(i) ) )
					{
						count++;
					}
				}
				
				newInstance = new KillTrophyAnimals(count, AnimalType.BigHorn_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill1Elk" )
			{
				// Elk trophy objectives also follow the whitetail pattern.
				newInstance = new KillTrophyAnimals(1, AnimalType.Elk_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill2Elk" )
			{
				newInstance = new KillTrophyAnimals(2, AnimalType.Elk_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill3Elk" )
			{
				newInstance = new KillTrophyAnimals(3, AnimalType.Elk_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill4Elk" )
			{
				newInstance = new KillTrophyAnimals(4, AnimalType.Elk_Buck);
			}
			else if( objective.UniqueId == "Objective_Kill5Elk" )
			{
				newInstance = new KillTrophyAnimals(5, AnimalType.Elk_Buck);
			}
			else if( objective.UniqueId == "Objective_KillAllElk" )
			{
				// Same spawn scan again, here sizing the elk objective.
				int count = 0;
				
				for( int i=0; i<Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnCount(); i++ )
				{
					if( AnimalData.IsMaleTrophyAnimal( Bbh.CurrentHunt.HuntInstanceFsm.GetSpawnAnimal(i) ) )
					{
						count++;
					}
				}
				
				newInstance = new KillTrophyAnimals(count, AnimalType.Elk_Buck);
			}
			else if( objective.UniqueId == "Objective_KillBigBuck" )
			{
				// Single-kill objectives for one exact animal type, including the big and monster
				// variants. Each needs exactly one matching kill.
				newInstance = new KillAnimal(AnimalType.WhiteTail_BigBuck, 1);
			}
			else if( objective.UniqueId == "Objective_KillMonsterBuck" )
			{
				newInstance = new KillAnimal(AnimalType.WhiteTail_MonsterBuck, 1);
			}
			else if( objective.UniqueId == "Objective_KillBigBighorn" )
			{
				newInstance = new KillAnimal(AnimalType.BigHorn_BigBuck, 1);
			}
			else if( objective.UniqueId == "Objective_KillMonsterBighorn" )
			{
				newInstance = new KillAnimal(AnimalType.BigHorn_MonsterBuck, 1);
			}
			else if( objective.UniqueId == "Objective_KillBigElk" )
			{
				newInstance = new KillAnimal(AnimalType.Elk_BigBuck, 1);
			}
			else if( objective.UniqueId == "Objective_KillMonsterElk" )
			{
				newInstance = new KillAnimal(AnimalType.Elk_MonsterBuck, 1);
			}
			else if( objective.UniqueId == "Objective_Get1Headshot" )
			{
				// Hit-location objectives take their collider type and count from the id; for
				// example, Objective_3ChestHits needs three chest hits. These are counted through
				// ReportHit, not ReportKill.
				newInstance = new GetShotType(HitColliderType.Head, 1);
			}
			else if( objective.UniqueId == "Objective_Get2Headshots" )
			{
				newInstance = new GetShotType(HitColliderType.Head, 2);
			}
			else if( objective.UniqueId == "Objective_Get3Headshots" )
			{
				newInstance = new GetShotType(HitColliderType.Head, 3);
			}
			else if( objective.UniqueId == "Objective_Get4Headshots" )
			{
				newInstance = new GetShotType(HitColliderType.Head, 4);
			}
			else if( objective.UniqueId == "Objective_2ChestHits" )
			{
				newInstance = new GetShotType(HitColliderType.Chest, 2);
			}
			else if( objective.UniqueId == "Objective_3ChestHits" )
			{
				newInstance = new GetShotType(HitColliderType.Chest, 3);
			}
			else if( objective.UniqueId == "Objective_4ChestHits" )
			{
				newInstance = new GetShotType(HitColliderType.Chest, 4);
			}
			else if( objective.UniqueId == "Objective_NeckHit" )
			{
				newInstance = new GetShotType(HitColliderType.Neck, 1);
			}
			else if( objective.UniqueId == "Objective_2LegHits" )
			{
				newInstance = new GetShotType(HitColliderType.Leg, 2);
			}
			else if( objective.UniqueId == "Objective_3LegHits" )
			{
				newInstance = new GetShotType(HitColliderType.Leg, 3);
			}
			else if( objective.UniqueId == "Objective_4LegHits" )
			{
				newInstance = new GetShotType(HitColliderType.Leg, 4);
			}            
			else if( objective.UniqueId == "Objective_Kill1Critters" )
			{
				// Critter objectives need N kills of any animal that AnimalData.IsCritter accepts,
				// with N from 1 to 8 taken from the id.
				newInstance = new KillCritters(1);
			}
			else if( objective.UniqueId == "Objective_Kill2Critters" )
			{
				newInstance = new KillCritters(2);
			}
			else if( objective.UniqueId == "Objective_Kill3Critters" )
			{
				newInstance = new KillCritters(3);
			}
			else if( objective.UniqueId == "Objective_Kill4Critters" )
			{
				newInstance = new KillCritters(4);
			}
			else if( objective.UniqueId == "Objective_Kill5Critters" )
			{
				newInstance = new KillCritters(5);
			}
			else if( objective.UniqueId == "Objective_Kill6Critters" )
			{
				newInstance = new KillCritters(6);
			}
			else if( objective.UniqueId == "Objective_Kill7Critters" )
			{
				newInstance = new KillCritters(7);
			}
			else if( objective.UniqueId == "Objective_Kill8Critters" )
			{
				newInstance = new KillCritters(8);
			}
			else if( objective.UniqueId == "Objective_KillWolf" )
			{
				// Wolf and cougar single-kill objectives need one kill of that exact type.
				newInstance = new KillAnimal(AnimalType.Wolf, 1);
			}            
			else if( objective.UniqueId == "Objective_KillCougar" )
			{
				newInstance = new KillAnimal(AnimalType.Cougar, 1);
			}            
			else if( objective.UniqueId == "Objective_KillAllBlueBirds" )
			{
				// KillAll species objectives size the requirement from GetAnimalCount for that
				// species at creation time. For example, a hunt holding 4 rabbits makes
				// Objective_KillAllRabbits need 4. A count of 0 makes KillAnimal complete on the
				// first kill report of any type, because 0 >= 0.
				newInstance = new KillAnimal(AnimalType.BlueBird, Bbh.CurrentHunt.HuntInstanceFsm.GetAnimalCount(AnimalType.BlueBird));
			}            
			else if( objective.UniqueId == "Objective_KillAllCougars" )
			{
				newInstance = new KillAnimal(AnimalType.Cougar, Bbh.CurrentHunt.HuntInstanceFsm.GetAnimalCount(AnimalType.Cougar));
			}            
			else if( objective.UniqueId == "Objective_KillAllFox" )
			{
				newInstance = new KillAnimal(AnimalType.Fox, Bbh.CurrentHunt.HuntInstanceFsm.GetAnimalCount(AnimalType.Fox));
			}            
			else if( objective.UniqueId == "Objective_KillAllPossums" )
			{
				newInstance = new KillAnimal(AnimalType.Possum, Bbh.CurrentHunt.HuntInstanceFsm.GetAnimalCount(AnimalType.Possum));
			}            
			else if( objective.UniqueId == "Objective_KillAllRabbits" )
			{
				newInstance = new KillAnimal(AnimalType.Rabbit, Bbh.CurrentHunt.HuntInstanceFsm.GetAnimalCount(AnimalType.Rabbit));
			}            
			else if( objective.UniqueId == "Objective_KillAllRaccoons" )
			{
				newInstance = new KillAnimal(AnimalType.Raccoon, Bbh.CurrentHunt.HuntInstanceFsm.GetAnimalCount(AnimalType.Raccoon));
			}            
			else if( objective.UniqueId == "Objective_KillAllSkunks" )
			{
				newInstance = new KillAnimal(AnimalType.Skunk, Bbh.CurrentHunt.HuntInstanceFsm.GetAnimalCount(AnimalType.Skunk));
			}            
			else if( objective.UniqueId == "Objective_KillAllSquirrels" )
			{
				newInstance = new KillAnimal(AnimalType.Squirrel, Bbh.CurrentHunt.HuntInstanceFsm.GetAnimalCount(AnimalType.Squirrel));
			}            
			else if( objective.UniqueId == "Objective_KillAllWolves" )
			{
				newInstance = new KillAnimal(AnimalType.Wolf, Bbh.CurrentHunt.HuntInstanceFsm.GetAnimalCount(AnimalType.Wolf));
			}			
			else if( objective.UniqueId == "Objective_DoubleKillCritters" )
			{
				// Multi-kill objectives pass AnimalType.None for the critter variants. The second
				// argument is how many separate multi-kill shots are required, such as 2 for
				// Objective_2DoubleKillCritters.
				newInstance = new MultipleAnimalsKilled(AnimalType.None, 1);
			}		

			else if( objective.UniqueId == "Objective_2DoubleKillCritters" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.None, 2);
			}	

			else if( objective.UniqueId == "Objective_3DoubleKillCritters" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.None, 3);
			}	


			else if( objective.UniqueId == "Objective_DoubleKillBlueBirds" )
			{
				// The remaining multi-kill ids each pass one species and a required count of 1.
				// The bullet-grouping logic in MultipleAnimalsKilled decides what scores.
				newInstance = new MultipleAnimalsKilled(AnimalType.BlueBird, 1);
			}			
			else if( objective.UniqueId == "Objective_DoubleKillCougars" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Cougar, 1);	
			}			
			else if( objective.UniqueId == "Objective_DoubleKillFox" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Fox, 1);
			}			
			else if( objective.UniqueId == "Objective_DoubleKillPossums" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Possum, 1);
			}			
			else if( objective.UniqueId == "Objective_DoubleKillRabbits" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Rabbit, 1);
			}			
			else if( objective.UniqueId == "Objective_DoubleKillRaccoons" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Raccoon, 1);
			}			
			else if( objective.UniqueId == "Objective_DoubleKillSkunks" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Skunk, 1);
			}			
			else if( objective.UniqueId == "Objective_DoubleKillSquirrels" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Squirrel, 1);
			}			
			else if( objective.UniqueId == "Objective_DoubleKillWolves" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Wolf, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillCritters" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.BlueBird, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillBlueBirds" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.BlueBird, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillCougars" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Cougar, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillFox" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Fox, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillPossums" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Possum, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillRabbits" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Rabbit, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillRaccoons" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Raccoon, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillSkunks" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Skunk, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillSquirrels" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Squirrel, 1);
			}			
			else if( objective.UniqueId == "Objective_TripleKillWolves" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Wolf, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillCritters" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.BlueBird, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillBlueBirds" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.BlueBird, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillCougars" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Cougar, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillFox" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Fox, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillPossums" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Possum, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillRabbits" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Rabbit, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillRaccoons" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Raccoon, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillSkunks" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Skunk, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillSquirrels" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Squirrel, 1);
			}			
			else if( objective.UniqueId == "Objective_OverkillWolves" )
			{
				newInstance = new MultipleAnimalsKilled(AnimalType.Wolf, 1);
			}			
			
			else
			{
				// No id matched, so newInstance stays null. That null is returned if the assertion
				// lets execution continue, and callers must handle it.
				HuntObjectiveInstance.DebugAssert(false, "Hunt objective not implemented: " + objective.UniqueId);
			}
			return newInstance;
		}

		/// <summary>
		/// Default no-op. Among these classes only MultipleAnimalsKilled overrides it; it receives
		/// each killed animal's FSM so it can group kills by bullet.
		/// </summary>
		public virtual void ReportMultipleKills(BbhAnimalFsm animalMultiKillList) 
		{
			
		}

		/// <summary>
		/// Default no-op, so callers can report every kill to every objective. The kill-counting
		/// subclasses override it.
		/// </summary>
		public virtual void ReportKill(AnimalType animal)
		{
		}

		/// <summary>
		/// Default no-op for hit reports. GetShotType overrides it.
		/// </summary>
		public virtual void ReportHit(AnimalType animal, HitColliderType hitType)
		{
		}

		/// <summary>
		/// Only KillAnimal and KillTrophyAnimals override this. On any other objective it asserts
		/// and returns None.
		/// </summary>
		public virtual AnimalType GetAnimalType()
		{
			DebugAssert(false, "Not valid to call on this objective type");
			return AnimalType.None;
		}

		/// <summary>
		/// Only GetShotType overrides this. Elsewhere it asserts and returns None.
		/// </summary>
		public virtual HitColliderType GetTargetLocation()
		{
			DebugAssert(false, "Not valid to call on this objective type");
			return HitColliderType.None;
		}

	}
}
