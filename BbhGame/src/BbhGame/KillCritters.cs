/*
 * Counts kills that AnimalData.IsCritter accepts, whatever their exact type, and marks the
 * objective complete once the tally reaches the required count. No target type is stored.
 */
namespace BbhGame
{
	public class KillCritters : HuntObjectiveInstance
	{
		int _GoodKills = 0;
		int _RequiredKills;
		
		public KillCritters(int count)
		{
			_RequiredKills = count;
		}
		
		public override void ReportKill(AnimalType animal)
		{
			base.ReportKill(animal);

			if( AnimalData.IsCritter(animal) )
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
	}
}
