/*
 * Scores shots in which one bullet kills more than one animal. Each kill arrives through
 * ReportMultipleKills. A kill with the previous bullet ID joins the current group, while a new ID
 * starts a fresh group and re-arms scoring. Each bullet scores at most one multi-kill, and the
 * objective completes when the score reaches the required count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BbhGame
{
	public class MultipleAnimalsKilled : HuntObjectiveInstance
	{
		AnimalType _ValidAnimal;
		int _GoodMultiKills = 0;
		int _RequiredMultiKills;
		
		private AnimalType LastAnimalKilled;
		/// <summary>
		/// Bullet ID of the current group. Kills must arrive consecutively per bullet, since any
		/// other ID in between resets the group.
		/// </summary>
		private int lastBulletToKillAnimal;
		private bool _CurrentBulletScored = false;
		
		List<AnimalType> MultipleKillAnimalList = new List<AnimalType>();
		
		public MultipleAnimalsKilled(AnimalType animal, int count)
		{
			LogError("Reporting kill 2");
			_RequiredMultiKills = count;
			_ValidAnimal = animal;
		}

		public override void GetProgress(out int required, out int accomplished)
		{
			required = _RequiredMultiKills;
			accomplished = _GoodMultiKills;
		}

		public override void ReportMultipleKills(BbhAnimalFsm animalMultiKillFsm) 
		{
			
			// For example, bullet 7 kills one animal and starts a group of one. A second kill by
			// bullet 7 grows the group past one and scores. A third kill by bullet 7 adds no
			// further score, and a kill by bullet 8 starts over.
			if (lastBulletToKillAnimal == animalMultiKillFsm.BulletThatKilledAnimalID())
       	    {
				if (!MultipleKillAnimalList.Contains(LastAnimalKilled))
				{
					MultipleKillAnimalList.Add(LastAnimalKilled);					
				}
				
				MultipleKillAnimalList.Add(animalMultiKillFsm.GetAnimalType());
				
			}
			else
			{
				if (MultipleKillAnimalList.Count > 0)
				{
					MultipleKillAnimalList.Clear();	
				}
				
				
				MultipleKillAnimalList.Add(animalMultiKillFsm.GetAnimalType());
				lastBulletToKillAnimal = animalMultiKillFsm.BulletThatKilledAnimalID();
				_CurrentBulletScored = false;
			}
				
			if (MultipleKillAnimalList.Count > 0)
			{
				
				List<AnimalType> DuplicateList = new List<AnimalType>();
				int count = MultipleKillAnimalList.Count;
                
				for (int a = 0; a < MultipleKillAnimalList.Count; a++)
                {
					AnimalType someAnimal = MultipleKillAnimalList[a];
					DuplicateList.Add(someAnimal);
					
				}

				// Scores once per shot, however many animals the same bullet kills.
				if (DuplicateList.Count > 1 && !_CurrentBulletScored)
				{
						LogError("MultiKill!! : " + DuplicateList.Count);
						_GoodMultiKills += 1;
						_CurrentBulletScored = true;
					
					
				}
				
				if( _GoodMultiKills >= _RequiredMultiKills )
				{
                    LogError("Completed Multikill Objective");
					_bComplete = true;
				}
				

			}
		}
	}
}
