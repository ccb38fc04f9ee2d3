using static BelviMex.LgFsmMessages;

/// Static class for holding
/// all custom message classes belonging to the 
/// LgPrime31Manager service.
namespace LgPrime31Manager
{
  /// <summary>
  /// Wrapper class for LgPrime31ManagerMessages 
  /// in order to obtain a good readable structure.
  /// i.E. it's up to you to decide,
  /// where to put and how to name message classes.
  /// </summary>
  public static class LgPrime31ManagerMessages
  {
    /// <summary>
    /// Common base so every message of this service can be told apart from other LgFsmMessage types
    /// by a single type check.
    /// </summary>
    public abstract class LgPrime31ManagerMessage : LgFsmMessage
    {
      protected LgPrime31ManagerMessage(){}
    }
    
    /// <summary>
    /// Abstract message definitions.
    /// </summary>
    public abstract class ChartboostMessage : LgPrime31ManagerMessage
    {
      /// <summary>
      /// Protected constructor; instances are meant to come from the static Create methods via
      /// CreateMessage.
      /// </summary>
      protected ChartboostMessage() { }
      
      /// <summary>
      /// Gets or sets the location.
      /// </summary>
      public string Location
      {
        // An unset location reads back as "n/a", not null or empty, so a missing location stays
        // visible.
        get { return GetValue("Location", "n/a"); }
        set { SetValue("Location", value); }
      }
      
      /// <summary>
      /// Gets or sets the reason.
      /// </summary>
      public string Reason
      {
        // An unset reason reads back as an empty string rather than null.
        get { return GetValue("Reason", string.Empty); }
        set { SetValue("Reason", value); }
      }
      
      /// <summary>
      /// Gets or sets the error.
      /// </summary>
      public string Error
      {
        // Stays empty on every message except those built by CacheEvents.CreateWithError.
        get { return GetValue("Error", string.Empty); }
        set { SetValue("Error", value); }
      }
    }
    
    /// <summary>
    /// Ad operation events.
    /// </summary>
    public class OpEvents : ChartboostMessage
    {
      /// <summary>
      /// Creates a new message.
      /// </summary>
      /// <param name="location">Location.</param>
      /// <param name="reason">Reason.</param>
      public static OpEvents Create(string location, string reason)
      {
        // Each Create hides the one above it, so the type named in the call decides which message
        // class is built.
        var message = CreateMessage<OpEvents>();
        message.Location = location;
        message.Reason = reason;
        
        return message;
      }
    }
    
    public class FinishedInterstitial : OpEvents
    {
      /// <summary>
      /// Creates a new message.
      /// </summary>
      /// <param name="location">Location.</param>
      /// <param name="reason">Reason.</param>
      public static FinishedInterstitial Create(string location, string reason)
      {
        // Same fields as OpEvents; only the message type differs, which is what receivers dispatch
        // on.
        var message = CreateMessage<FinishedInterstitial>();
        message.Location = location;
        message.Reason = reason;
        
        return message;
      }
    }
    
    public class FinishedMoreApps : OpEvents
    {
      /// <summary>
      /// Creates a new message.
      /// </summary>
      /// <param name="location">Location.</param>
      /// <param name="reason">Reason.</param>
      public static FinishedMoreApps Create(string location, string reason)
      {
        var message = CreateMessage<FinishedMoreApps>();
        message.Location = location;
        message.Reason = reason;
        
        return message;
      }
    }
    
    public class FinishedRewardedVideo : OpEvents
    {
      /// <summary>
      /// Creates a new message.
      /// </summary>
      /// <param name="location">Location.</param>
      /// <param name="reason">Reason.</param>
      public static FinishedRewardedVideo Create(string location, string reason)
      {
        var message = CreateMessage<FinishedRewardedVideo>();
        message.Location = location;
        message.Reason = reason;
        
        return message;
      }
    }
    
    /// <summary>
    /// Inherits Location and Reason but its Create sets neither, so they read back as "n/a" and
    /// empty.
    /// </summary>
    public class CompletedRewardedVideo : OpEvents
    {
      /// <summary>
      /// Gets or sets the reward.
      /// </summary>
      /// <value>The reward.</value>
      public int Reward
      {
        // An unset reward reads back as 0, which cannot be told apart from an explicit zero
        // reward.
        get { return GetValue("Reward", 0); }
        set { SetValue("Reward", value); }
      }
      
      /// <summary>
      /// Creates a new message.
      /// </summary>
      /// <param name="reward">Reward.</param>
      public static CompletedRewardedVideo Create(int reward)
      {
        // Only the reward amount is carried; the location is not part of this message.
        var message = CreateMessage<CompletedRewardedVideo>();
        message.Reward = reward;
        
        return message;
      }
    }
    
    public class CacheEvents : ChartboostMessage
    {
      /// <summary>
      /// Gets a value indicating whether this instance did cache.
      /// </summary>
      /// <value><c>true</c> if this instance did cache; otherwise, <c>false</c>.</value>
      /// TRUE: Cached successfully; FALSE: failed to cache
      public bool DidCache
      {
        // Defaults to false, so a message built without either factory looks like a failed cache.
        get { return GetValue("DidCache", false); }
        set { SetValue("DidCache", value); }
      }
      
      /// <summary>
      /// Creates a new successful cache message.
      /// </summary>
      /// <param name="location">Location.</param>
      public static CacheEvents Create(string location)
      {
        // Builds a CacheInterstitial; CacheMoreApps and CacheRewardedVideo hide this with
        // factories of their own, because static methods are not virtual.
        var message = CreateMessage<CacheInterstitial>();
        message.DidCache = true;
        message.Location = location;
        
        return message;
      }
      
      /// <summary>
      /// Creates a new failed cache message.
      /// </summary>
      /// <param name="location">Location.</param>
      /// <param name="error">Error.</param>
      public static CacheEvents CreateWithError(string location, string error)
      {
        // Also builds a CacheInterstitial; Error is only filled on this path, with DidCache false.
        var message = CreateMessage<CacheInterstitial>();
        message.DidCache = false;
        message.Location = location;
        message.Error = error;
        
        return message;
      }
    }
    
    /// <summary>
    /// Has no Create of its own and uses the CacheEvents factories.
    /// </summary>
    public class CacheInterstitial : CacheEvents
    {
    }
    
    public class CacheMoreApps : CacheEvents
    {
      public static new CacheMoreApps Create(string location)
      {
        var message = CreateMessage<CacheMoreApps>();
        message.DidCache = true;
        message.Location = location;
        
        return message;
      }
      
      public static new CacheMoreApps CreateWithError(string location, string error)
      {
        var message = CreateMessage<CacheMoreApps>();
        message.DidCache = false;
        message.Location = location;
        message.Error = error;
        
        return message;
      }
    }
    
    public class CacheRewardedVideo : CacheEvents
    {
      public static new CacheRewardedVideo Create(string location)
      {
        var message = CreateMessage<CacheRewardedVideo>();
        message.DidCache = true;
        message.Location = location;
        
        return message;
      }
      
      public static new CacheRewardedVideo CreateWithError(string location, string error)
      {
        var message = CreateMessage<CacheRewardedVideo>();
        message.DidCache = false;
        message.Location = location;
        message.Error = error;
        
        return message;
      }
    }
  }
}
