/*
 * An LgFsm that calls SetPersistent(true) when it is constructed.
 */
namespace BelviMex
{
	public class LgPersistentFsm : LgFsm
	{
		public LgPersistentFsm(LgFsmStateBase initState = null)
			: base(initState)
		{
			SetPersistent(true);
		}
	}
}
