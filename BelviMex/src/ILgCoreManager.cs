namespace BelviMex {
  /// <summary>
  /// Interface for core managers.
  /// </summary>
  /// <remarks>
  /// Only "recommended" methods are defined here. 
  /// Herewith concrete managers can add more methods,
  /// but the general inheritance is guaranteed.
  /// </remarks>
  public interface ILgCoreManager {
    /// <summary>
    /// Each method mirrors a Unity callback by name, so an owning MonoBehaviour is expected to
    /// forward its callbacks here.
    /// </summary>
    void DoInit();
    void DoFixedUpdate();
    void DoUpdate();
    void DoLateUpdate();
    /// <summary>
    /// The bPause argument is passed on from Unity's OnApplicationPause: true when pausing, false
    /// when resuming.
    /// </summary>
    void DoOnApplicationPause(bool bPause);
    void DoDestroy();
    void DoOnParamsUpdated();
    void DoOnUnityGui();
  }
}
