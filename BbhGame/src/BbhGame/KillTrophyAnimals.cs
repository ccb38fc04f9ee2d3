/*
 * Counts kills that AnimalData.IsMaleTrophyAnimal accepts and completes once the tally reaches the
 * required count. The stored buck type plays no part in counting; it only answers GetAnimalType.
 */
namespace BbhGame
{
	public class KillTrophyAnimals : HuntObjectiveInstance
	{
		int _GoodKills = 0;
		int _RequiredKills;
		AnimalType _BuckType;

		public KillTrophyAnimals(int count, AnimalType buckType)
		{
			_RequiredKills = count;
			_BuckType = buckType;
		}
		
		public override void ReportKill(AnimalType animal)
		{
			base.ReportKill(animal);

			if( AnimalData.IsMaleTrophyAnimal(animal) )
			{
				_GoodKills++;
			}
			
			if( _GoodKills >= _RequiredKills )
			{
				_bComplete = true;
			}
		}
		
		public override void GetProgress(out int required, out int accomplished)
		{
			required = _RequiredKills;
			accomplished = _GoodKills;
		}
		
		public override AnimalType GetAnimalType()
		{
			return _BuckType;
		}
	}
}
