/*
 * Defines a server user that carries an id and a dev flag, and loads or saves that user's data by
 * posting to the node server manager. Each call passes the caller's FSM callback through, uses the
 * default endpoint timeout, and returns whatever int the manager's post request returns.
 */
using BelviMex.CoreClasses;


namespace BelviMex.NodeServerManager
{
	public abstract class LgNodeServerUser : LgPersistentFsm
	{
		public string Uid { get { return _Uid; } }
		public bool IsDevUser { get { return _IsDevUser; } }

		/// <summary>
		/// Passes null to the persistent FSM base constructor; the derived constructor sets the id
		/// and flag afterwards.
		/// </summary>
		protected LgNodeServerUser() : base(null)
		{
		}
		public abstract int GetSavedData(int fsmCallback);

		public abstract int SetSavedData(int fsmCallback, string data);

		protected string _Uid;
		protected bool _IsDevUser;
	}
	internal class LgNodeServerUserImpementation : LgNodeServerUser
	{
		internal LgNodeServerUserImpementation(string uid, bool bIsDevUser) : base()
		{
			_Uid = uid;
			_IsDevUser = bIsDevUser;
		}

        public override void Destroy()
        {
            base.Destroy();
        }
        public override int GetSavedData(int fsmCallback)
		{
			return LgBaseClass.NodeServerManagerImplementation.DoPostRequest(fsmCallback, "/user/load", null, false, LgNodeServerManagerImpementation.ServerRequestType.GetUserData, NodeServerManager.DEFAULT_ENDPOINT_TIMEOUT);
		}

		public override int SetSavedData(int fsmCallback, string data)
		{
			// The save body is a single "data" entry holding the caller's string unchanged,
			// whereas loading posts no body.
			System.Collections.Generic.Dictionary<string, object> dataPayload = new System.Collections.Generic.Dictionary<string, object>();
			dataPayload.Add("data", data);

			return LgBaseClass.NodeServerManagerImplementation.DoPostRequest(fsmCallback, "/user/save", dataPayload, false, LgNodeServerManagerImpementation.ServerRequestType.SetUserData, NodeServerManager.DEFAULT_ENDPOINT_TIMEOUT);
		}
	}

}
