/*
 * Counts kills of one exact animal type and completes the objective once that count reaches the
 * required number. GetAnimalType reports the tracked type.
 */
namespace BbhGame
{
	public class KillAnimal : HuntObjectiveInstance
	{
		AnimalType _ValidAnimal;
		int _GoodKills = 0;
		int _RequiredKills;

		public KillAnimal(AnimalType animal, int count)
		{
			_ValidAnimal = animal;
			_RequiredKills = count;
		}

		public override void ReportKill(AnimalType animal)
		{
			base.ReportKill(animal);

			if( _ValidAnimal == animal )
			{
				_GoodKills++;
			}

			// This is checked on every report, so a requirement of zero completes on any kill.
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
			return _ValidAnimal;
		}
	}
}
