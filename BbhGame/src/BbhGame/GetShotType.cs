/*
 * Counts reported hits on one chosen collider type and marks the objective complete once that
 * tally reaches the required count. GetProgress exposes both numbers.
 */
namespace BbhGame
{
	public class GetShotType : HuntObjectiveInstance
	{
		int _GoodHits = 0;
		int _RequiredHits;
		HitColliderType _Type;
		
		public GetShotType(HitColliderType type, int count)
		{
			_RequiredHits = count;
			_Type = type;
		}
		
		public override void ReportHit(AnimalType animal, HitColliderType hitType)
		{
			base.ReportKill(animal);
			
			if( hitType == _Type )
			{
				_GoodHits++;
			}
			
			// A required count of zero or less completes on the first reported hit.
			if( _GoodHits >= _RequiredHits )
			{
				_bComplete = true;
			}
		}
		
		public override void GetProgress(out int required, out int accomplished)
		{
			required = _RequiredHits;
			accomplished = _GoodHits;
		}
		
		public override HitColliderType GetTargetLocation()
		{
			return _Type;
		}
	}
}
