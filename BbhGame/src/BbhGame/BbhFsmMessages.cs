/*
 * Defines the typed event messages that the game's finite-state-machine system passes around,
 * grouped into nested static classes by area: hunt, menus, minigames, server responses, ads,
 * purchases and GUI. Each group has a base class deriving from LgFsmMessage, and each message type
 * stores its data as key/value entries through the inherited GetValue/SetValue, or GetNode/SetNode
 * for nested JSON nodes, so the key strings are the data contract and renaming one changes what is
 * read. Most types have static factories that create the instance through
 * Create<T>(Permissions.PublicAccess), CreateMessage<T>() or CreateByType and then write the
 * payload before returning it. A few types derive from LgJsonDictionary instead and serve as
 * records inside arrays held by the responses.
 */
using UnityEngine;
using static BelviMex.LgFsmMessages;
using BelviMex.CoreClasses;

// Container for different message types used by BbhGame FSM event communication system
// Each message type should be a unique class derived ultimately from LgFsmMessage
// Messages with predefined names and types can be defined here

namespace BbhGame
{
  /// <summary>
  /// Holds only nested static groups, so a message is named by its group, as in
  /// BbhFsmMessages.Server.LoadComplete. Types with the same short name in different groups are
  /// distinct types: the two ForceCurrentHunt classes, the two Button_Back classes, the two
  /// CanShowAdsChanged classes and the PurchaseComplete classes in BbhDiscount, Purchase and
  /// BbhStore.
  /// </summary>
  public static class BbhFsmMessages
  {
    // ***************************************************************************************
    #region AreaOfEffect messages
    public static class Area
    {
      // Base class
      public class BaseMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Carries only the name of the area where a monster spawned.
      /// </summary>
      public class MonsterSpawned : BaseMessage
      {
        /// <summary>
        /// Stored under the key "AreaName", with string.Empty passed to GetValue as the default
        /// instead of null.
        /// </summary>
        public string AreaName
        {
          get { return GetValue<string>( "AreaName", string.Empty ); }
          set { SetValue<string>( "AreaName", value ); }
        }

        /// <summary>
        /// Creates the message with public access and then writes the area name.
        /// Create&lt;MonsterSpawned&gt; carries a type argument, so it binds to the inherited
        /// generic Create and not back to this method. The same holds for every same-named factory
        /// in this file.
        /// </summary>
        public static MonsterSpawned Create( string areaName )
        {
          var message = Create<MonsterSpawned>( Permissions.PublicAccess );
          message.AreaName = areaName;
          return message;
        }
      }

      /// <summary>
      /// Like MonsterSpawned, but also records which animal type appeared, so a receiver gets the
      /// place and the kind in one message.
      /// </summary>
      public class SpecialSpawned : BaseMessage
      {
        public string AreaName
        {
          get { return GetValue<string>( "AreaName", string.Empty ); }
          set { SetValue<string>( "AreaName", value ); }
        }

        /// <summary>
        /// Stored under "Animal", with AnimalType.None passed as the default.
        /// </summary>
        public AnimalType Animal
        {
          get { return GetValue<AnimalType>( "Animal", AnimalType.None );}
          set { SetValue<AnimalType>( "Animal", value ); }
        }
        
        /// <summary>
        /// Writes both values in turn. No argument is checked, so a null area name or
        /// AnimalType.None is stored as given.
        /// </summary>
        public static SpecialSpawned Create( string areaName, AnimalType animal )
        {
          var message = Create<SpecialSpawned>( Permissions.PublicAccess );
          message.AreaName = areaName;
          message.Animal = animal;
          return message;
        }
      }

      /// <summary>
      /// Reports a kill that set a new record: the animal type plus the weight as a float.
      /// </summary>
      public class NewRecordKill : BaseMessage
      {
        public AnimalType Animal
        {
          get { return GetValue<AnimalType>( "Animal", AnimalType.None );}
          set { SetValue<AnimalType>( "Animal", value ); }
        }

        /// <summary>
        /// Stored under "Weight", with 0.0f as the default. For example, Create(animal, 12.5f)
        /// stores 12.5 here.
        /// </summary>
        public float Weight
        {
          get { return GetValue<float>( "Weight", 0.0f );}
          set { SetValue<float>( "Weight", value ); }
        }
        
        public static NewRecordKill Create( AnimalType animal, float weight)
        {
          var message = Create<NewRecordKill>( Permissions.PublicAccess );
          message.Animal = animal;
          message.Weight = weight;
          return message;
        }
      }

      /// <summary>
      /// The first of six payload-free "Ready" signals in this group (Pappy, DuckHunt, TireFire,
      /// ShootingShack, SodaPult, NightOfTheGnomes). The only data they carry is the type itself,
      /// so a receiver can tell them apart only by their type.
      /// </summary>
      public class PappyReady : BaseMessage
      {
        /// <summary>
        /// Creates the message with public access and returns it without writing any value.
        /// </summary>
        public static PappyReady Create()
        {
          var message = Create<PappyReady>( Permissions.PublicAccess );
          return message;
        }
      }

      /// <summary>
      /// Payload-free signal. Its identity is its type.
      /// </summary>
      public class DuckHuntReady : BaseMessage
      {
        public static DuckHuntReady Create()
        {
          var message = Create<DuckHuntReady>( Permissions.PublicAccess );
          return message;
        }
      }

      /// <summary>
      /// Payload-free signal built the same way as the other Ready messages.
      /// </summary>
      public class TireFireReady : BaseMessage
      {
        public static TireFireReady Create()
        {
          var message = Create<TireFireReady>( Permissions.PublicAccess );
          return message;
        }
      }

      /// <summary>
      /// Payload-free signal built the same way as the other Ready messages.
      /// </summary>
      public class ShootingShackReady : BaseMessage
      {
        public static ShootingShackReady Create()
        {
          var message = Create<ShootingShackReady>( Permissions.PublicAccess );
          return message;
        }
      }

      /// <summary>
      /// Payload-free signal built the same way as the other Ready messages.
      /// </summary>
      public class SodaPultReady : BaseMessage
      {
        public static SodaPultReady Create()
        {
          var message = Create<SodaPultReady>( Permissions.PublicAccess );
          return message;
        }
      }

      /// <summary>
      /// Payload-free signal built the same way as the other Ready messages.
      /// </summary>
      public class NightOfTheGnomesReady : BaseMessage
      {
        public static NightOfTheGnomesReady Create()
        {
          var message = Create<NightOfTheGnomesReady>( Permissions.PublicAccess );
          return message;
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Application messages
    public static class Application
    {
      /// <summary>
      /// A concrete, non-abstract base, as in the Area, PlayerProgress, QuestProgress, BbhDiscount
      /// and BbhStore groups. The bases of the Mediabrix, Server, Supersonic, Gui and hunt-related
      /// groups are declared abstract.
      /// </summary>
      public class BaseMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Carries the text of an unrecoverable error under the key "ErrorMessage".
      /// </summary>
      public class FatalError : BaseMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>("ErrorMessage", string.Empty); }
          set { SetValue<string>("ErrorMessage", value); }
        }

        /// <summary>
        /// The parameter named message is the error text. The local named errorMessage is the
        /// message object, and the text is written into its ErrorMessage property.
        /// </summary>
        public static FatalError Create( string message )
        {
          var errorMessage = Create<FatalError>( Permissions.PublicAccess );
          errorMessage.ErrorMessage = message;
          return errorMessage;
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Player Progress messages
    public static class PlayerProgress
    {
      // Base class
      public class BaseMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Announces that an area was unlocked, by name under "AreaName".
      /// </summary>
      public class AreaUnlocked : BaseMessage
      {
        public string AreaName
        {
          get { return GetValue<string>( "AreaName", string.Empty ); }
          set { SetValue<string>( "AreaName", value ); }
        }

        public static AreaUnlocked Create( string areaName )
        {
          var message = Create<AreaUnlocked>( Permissions.PublicAccess );
          message.AreaName = areaName;
          return message;
        }
      }

      /// <summary>
      /// Announces that a weapon was unlocked. The GunModel is stored under "Weapon", with
      /// GunModel.None as the default.
      /// </summary>
      public class WeaponUnlocked : BaseMessage
      {
        public GunModel Weapon
        {
          get { return GetValue<GunModel>( "Weapon", GunModel.None ); }
          set { SetValue<GunModel>( "Weapon", value ); }
        }

        /// <summary>
        /// Writes the given model as is, so passing GunModel.None produces a message that reads the
        /// same as one left unset.
        /// </summary>
        public static WeaponUnlocked Create( GunModel weapon )
        {
          var message = Create<WeaponUnlocked>( Permissions.PublicAccess );
          message.Weapon = weapon;
          return message;
        }
      }

      /// <summary>
      /// A payload-free signal in the PlayerProgress group. It is a different type from
      /// QuestProgress.ForceCurrentHunt, so a handler written for one does not match the other.
      /// </summary>
      public class ForceCurrentHunt : BaseMessage
      {
        public static ForceCurrentHunt Create()
        {
          var forceCurrentHunt = Create<ForceCurrentHunt>( Permissions.PublicAccess );
          return forceCurrentHunt;
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Quest Progress messages
    public static class QuestProgress
    {
      // Base class
      public class BaseMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Reports a finished quest by its identifier, stored under "QuestId".
      /// </summary>
      public class QuestComplete : BaseMessage
      {
        public string QuestId
        {
          get { return GetValue<string>( "QuestId", string.Empty ); }
          set { SetValue<string>( "QuestId", value ); }
        }

        /// <summary>
        /// Writes the quest id after creating the message. An empty id reads the same as the
        /// string.Empty default.
        /// </summary>
        public static QuestComplete Create( string questId )
        {
          var message = Create<QuestComplete>( Permissions.PublicAccess );
          message.QuestId = questId;
          return message;
        }
      }

      /// <summary>
      /// A payload-free signal that shares its name with PlayerProgress.ForceCurrentHunt but is a
      /// separate type in the QuestProgress group.
      /// </summary>
      public class ForceCurrentHunt : BaseMessage
      {
        public static ForceCurrentHunt Create()
        {
          var forceCurrentHunt = Create<ForceCurrentHunt>( Permissions.PublicAccess );
          return forceCurrentHunt;
        }
      }
    }
    #endregion
    
    // ***************************************************************************************
    #region Mediabrix messages
    public static class Mediabrix
    {
      // Base class
      public abstract class MediabrixMessage : LgFsmMessage
      {
      }

      // ClosedAd
      public class ClosedAd : MediabrixMessage
      {
        /// <summary>
        /// ClosedAd has no factory, so whoever builds it must set both flags. A flag never written
        /// reads as the false default passed to GetValue. Blocked uses the key "blocked".
        /// </summary>
        public bool Blocked
        {
          get { return GetValue<bool>("blocked", false); }
          set { SetValue<bool>("blocked", value); }
        }

        /// <summary>
        /// Stored under the key "mbreward", with false as the default.
        /// </summary>
        public bool MediabrixReward
        {
          get { return GetValue<bool>("mbreward", false); }
          set { SetValue<bool>("mbreward", value); }
        }
      }

      /// <summary>
      /// Has no factory and carries one flag under "canShowAds". The Supersonic group has a message
      /// with the same name and key, but it is a separate type.
      /// </summary>
      public class CanShowAdsChanged : MediabrixMessage
      {
        public bool CanShowAds
        {
          get { return GetValue<bool>("canShowAds", false); }
          set { SetValue<bool>("canShowAds", value); }
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Server messages
    public static class Server
    {
      // Base class
      public abstract class ServerMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Result of a load request. It has two shapes: Create gives Success true with a Data node,
      /// and CreateError gives Success false with an Error string. The field that a factory does
      /// not set stays unwritten.
      /// </summary>
      public class LoadComplete : ServerMessage
      {
        public string Error
        {
          get { return GetValue<string>( "Error", string.Empty ); }
          set { SetValue<string>( "Error", value ); }
        }

        public bool Success
        {
          get { return GetValue<bool>( "Success", false ); }
          set { SetValue<bool>( "Success", value ); }
        }

        /// <summary>
        /// Held as a nested LgJsonDictionary node through GetNode/SetNode rather than as a scalar
        /// value, so the loaded data travels inside the message as a JSON tree.
        /// </summary>
        public LgJsonDictionary Data
        {
          get { return GetNode<LgJsonDictionary>( "Data" ); }
          set { SetNode<LgJsonDictionary>( "Data", value ); }
        }

        /// <summary>
        /// Writes Data first and then Success = true. Error is not written, so it reads the
        /// string.Empty default. This group's factories use CreateMessage&lt;T&gt;() with no
        /// permissions argument, unlike most factories in the Server group.
        /// </summary>
        public static LoadComplete Create( LgJsonDictionary data )
        {
          var message = CreateMessage<LoadComplete>();
          message.Data = data;
          message.Success = true;
          return message;
        }

        /// <summary>
        /// Writes Success = false and the error text. Data is never set, so a receiver should check
        /// Success before using Data.
        /// </summary>
        public static LoadComplete CreateError( string errorMessage )
        {
          var message = CreateMessage<LoadComplete>();
          message.Success = false;
          message.Error = errorMessage;
          return message;
        }
      }

      /// <summary>
      /// Confirms a save and carries the saved version number under "Version", with 0 as the
      /// default.
      /// </summary>
      public class SaveComplete : ServerMessage
      {
        public int Version
        {
          get { return GetValue<int>( "Version", 0 ); }
          set { SetValue<int>( "Version", value ); }
        }

        public static SaveComplete Create( int version )
        {
          var message = CreateMessage<SaveComplete>();
          message.Version = version;
          return message;
        }
      }

      /// <summary>
      /// Holds the currency totals after a sync. Both totals default to -1 rather than 0, so an
      /// unwritten total reads as -1.
      /// </summary>
      public class CurrencySynchedResponse : ServerMessage
      {
        public int Jugs
        {
          get { return GetValue<int>( "Jugs", -1 ); }
          set { SetValue<int>( "Jugs", value ); }
        }

        public int Cash
        {
          get { return GetValue<int>( "Cash", -1 ); }
          set { SetValue<int>( "Cash", value ); }
        }
        /// <summary>
        /// The parameters come in jugs, cash order, but the body writes Cash first. Because they
        /// are separate keys, the order of writes does not matter. For example, Create(3, 250)
        /// gives Jugs 3 and Cash 250.
        /// </summary>
        public static CurrencySynchedResponse Create( int jugs, int cash )
        {
          var response = Create<CurrencySynchedResponse>( Permissions.PublicAccess );
          response.Cash = cash;
          response.Jugs = jugs;
          return response;
        }
      }

      /// <summary>
      /// Result of a currency change. It is either a pair of deltas or an error flag with a
      /// message, chosen by which Create overload the caller uses.
      /// </summary>
      public class CurrencyModifyResponse : ServerMessage
      {
        public bool Error
        {
          get { return GetValue<bool>( "Error", false ); }
          set { SetValue<bool>( "Error", value ); }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "ErrorMessage", string.Empty ); }
          set { SetValue<string>( "ErrorMessage", value ); }
        }

        /// <summary>
        /// Deltas default to 0, so a message built with the error overload reads as no change.
        /// </summary>
        public int JugsChanged
        {
          get { return GetValue<int>( "JugsChanged", 0 ); }
          set { SetValue<int>( "JugsChanged", value ); }
        }

        public int CashChanged
        {
          get { return GetValue<int>( "CashChanged", 0 ); }
          set { SetValue<int>( "CashChanged", value ); }
        }

        /// <summary>
        /// Chosen when both arguments are int. For example, Create(5, -10) stores JugsChanged 5 and
        /// CashChanged -10, and Error and ErrorMessage stay unwritten.
        /// </summary>
        public static CurrencyModifyResponse Create( int deltaJugs, int deltaCash )
        {
          var response = Create<CurrencyModifyResponse>( Permissions.PublicAccess );
          response.JugsChanged = deltaJugs;
          response.CashChanged = deltaCash;
          return response;
        }
        /// <summary>
        /// Chosen when the arguments are a bool and a string, as in Create(true, "msg"). It writes
        /// the flag as given, even when it is false, and leaves both deltas at their 0 defaults.
        /// </summary>
        public static CurrencyModifyResponse Create( bool error, string errorMessage )
        {
          var response = Create<CurrencyModifyResponse>( Permissions.PublicAccess );
          response.Error = error;
          response.ErrorMessage = errorMessage;
          return response;
        }
      }

      /// <summary>
      /// Not a message: a JSON dictionary that a TransactionEntry exposes for its "data" node. It
      /// offers a read-only view of the "leaderboard" array as LeaderboardEntry records.
      /// </summary>
      public class TransactionLeaderboardData : LgJsonDictionary
      {
        public LgJsonArray<LeaderboardEntry> Leaderboard { get { return GetNode<LgJsonArray<LeaderboardEntry>>( "leaderboard" ); } }
      }

      /// <summary>
      /// A read-only record for one transaction, built from JSON. Several properties read the same
      /// key: Reason and ReasonType both read "reason", once as a string and once as a
      /// CurrencyGainReason; Note and Message both read "note"; LeaderboardData and Data both read
      /// the node "data", under different types.
      /// </summary>
      public class TransactionEntry : LgJsonDictionary
      {
        /// <summary>
        /// The record identifier uses the key "_id", not "id".
        /// </summary>
        public string Id { get { return GetValue<string>( "_id", string.Empty ); } }
        public string Note { get { return GetValue<string>( "note", string.Empty ); } }
        public string Reason { get { return GetValue<string>( "reason", string.Empty ); } }
        /// <summary>
        /// Reads the same "reason" key as Reason, converted to the CurrencyGainReason enum, with
        /// CurrencyGainReason.None as the default.
        /// </summary>
        public IBbhNodeServerManager.CurrencyGainReason ReasonType { get { return GetValue<IBbhNodeServerManager.CurrencyGainReason>( "reason", IBbhNodeServerManager.CurrencyGainReason.None ); } }
        public string Operator { get { return GetValue<string>( "operator", string.Empty ); } }
        public string Timestamp { get { return GetValue<string>( "timestamp", string.Empty ); } }
        /// <summary>
        /// The amount comes from the key "value". Amount, PreviousAmount and NewAmount all default
        /// to -1, so an unwritten number reads as -1.
        /// </summary>
        public int Amount { get { return GetValue<int>( "value", -1 ); } }
        public int PreviousAmount { get { return GetValue<int>( "previousAmount", -1 ); } }
        public int NewAmount { get { return GetValue<int>( "newAmount", -1 ); } }
        public bool Seen { get { return GetValue<bool>( "seen", false ); } }
        public string Message { get { return GetValue<string>( "note", string.Empty ); } }
        /// <summary>
        /// Reads the "data" node typed as TransactionLeaderboardData, which offers typed access to
        /// a "leaderboard" array inside it. Data below reads the same node as a plain dictionary.
        /// </summary>
        public TransactionLeaderboardData LeaderboardData { get { return GetNode<TransactionLeaderboardData>( "data" ); } }
        public LgJsonDictionary Data { get { return GetNode<LgJsonDictionary>( "data" ); } }

        /// <summary>
        /// Builds an entry from a JSON string. The inner call names the type argument, so it binds
        /// to the inherited generic CreateFromJsonString and not back to this method. The public
        /// access permission and the true flag are passed through unchanged.
        /// </summary>
        public static TransactionEntry CreateFromJsonString( string json )
        {
          var response = CreateFromJsonString<TransactionEntry>( json, Permissions.PublicAccess, true );
          return response;
        }
      }

      /// <summary>
      /// Response to a transaction query. Errors use the keys "error" (text) and "errorCode"
      /// (number), and the results sit in the "transactions" array of TransactionEntry records.
      /// </summary>
      public class TransactionResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        /// <summary>
        /// Defaults to -1, so a response that never had a code written reads -1.
        /// </summary>
        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        public LgJsonArray<TransactionEntry> Transactions
        {
          get { return GetNode<LgJsonArray<TransactionEntry>>( "transactions" ); }
          set { SetNode<LgJsonArray<TransactionEntry>>( "transactions", value ); }
        }

        /// <summary>
        /// Writes the code and then the message. The transactions node is left unset on this path.
        /// </summary>
        public static TransactionResponse CreateWithError( string message, int code )
        {
          var response = Create<TransactionResponse>( Permissions.PublicAccess );
          response.ErrorCode = code;
          response.ErrorMessage = message;
          return response;
        }

        /// <summary>
        /// Writes nothing, so the response reads an empty error, code -1 and no transactions node
        /// until the caller fills them.
        /// </summary>
        public static TransactionResponse CreateEmpty()
        {
          var response = Create<TransactionResponse>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Same error-key layout as TransactionResponse, without a transactions list.
      /// </summary>
      public class MarkTransactionResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        /// <summary>
        /// Writes the code and then the message.
        /// </summary>
        public static MarkTransactionResponse CreateWithError( string message, int code )
        {
          var response = Create<MarkTransactionResponse>( Permissions.PublicAccess );
          response.ErrorCode = code;
          response.ErrorMessage = message;
          return response;
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static MarkTransactionResponse CreateEmpty()
        {
          var response = Create<MarkTransactionResponse>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// A writable leaderboard row used in several responses. Score and Rank default to -1, so an
      /// unwritten value reads as -1, unlike PlayfabLeaderboardEntry, whose numbers default to 0.
      /// </summary>
      public class LeaderboardEntry : LgJsonDictionary
      {
        public string UserName
        {
          get { return GetValue<string>( "name", string.Empty ); }
          set { SetValue<string>( "name", value ); }
        }

        public int Score
        {
          get { return GetValue<int>( "score", -1 ); }
          set { SetValue<int>( "score", value ); }
        }

        public int Rank
        {
          get { return GetValue<int>( "rank", -1 ); }
          set { SetValue<int>( "rank", value ); }
        }

        /// <summary>
        /// Stored under the key "fbid", with string.Empty as the default.
        /// </summary>
        public string FBId
        {
          get { return GetValue<string>( "fbid", string.Empty ); }
          set { SetValue<string>( "fbid", value ); }
        }
      }


      /// <summary>
      /// Friend leaderboard response with the usual "error"/"errorCode" pair and a "leaderboard"
      /// array. It has only an empty factory, so errors are written through the setters.
      /// </summary>
      public class LeaderboardFriendResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        /// <summary>
        /// A node holding an array of LeaderboardEntry, read and written through GetNode/SetNode
        /// under "leaderboard".
        /// </summary>
        public LgJsonArray<LeaderboardEntry> Leaderboard
        {
          get { return GetNode<LgJsonArray<LeaderboardEntry>>( "leaderboard" ); }
          set { SetNode<LgJsonArray<LeaderboardEntry>>( "leaderboard", value ); }
        }

        /// <summary>
        /// Returns the response without writing any value. The leaderboard node stays unset until a
        /// caller assigns one.
        /// </summary>
        public static LeaderboardFriendResponse CreateEmpty()
        {
          var response = Create<LeaderboardFriendResponse>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Global leaderboard response with the same layout as the friend variant, plus an internal
      /// factory for errors.
      /// </summary>
      public class LeaderboardGlobalResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        public LgJsonArray<LeaderboardEntry> Leaderboard
        {
          get { return GetNode<LgJsonArray<LeaderboardEntry>>( "leaderboard" ); }
          set { SetNode<LgJsonArray<LeaderboardEntry>>( "leaderboard", value ); }
        }

        public static LeaderboardGlobalResponse CreateEmpty()
        {
          var response = Create<LeaderboardGlobalResponse>( Permissions.PublicAccess );
          return response;
        }

        /// <summary>
        /// Internal, so it can only be called from the same assembly. It writes the message before
        /// the code, the reverse of the public CreateWithError methods above. The order does not
        /// matter because the keys differ.
        /// </summary>
        internal static LeaderboardGlobalResponse CreateWithError( string message, int code )
        {
          var response = Create<LeaderboardGlobalResponse>( Permissions.PublicAccess );
          response.ErrorMessage = message;
          response.ErrorCode = code;
          return response;
        }
      }

      /// <summary>
      /// Result of a leaderboard update. It carries only the error text and error code.
      /// </summary>
      public class LeaderboardUpdateResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static LeaderboardUpdateResponse CreateEmpty()
        {
          var response = Create<LeaderboardUpdateResponse>( Permissions.PublicAccess );
          return response;
        }

        /// <summary>
        /// Internal. Writes the message and then the code.
        /// </summary>
        internal static LeaderboardUpdateResponse CreateWithError( string message, int code )
        {
          var response = Create<LeaderboardUpdateResponse>( Permissions.PublicAccess );
          response.ErrorMessage = message;
          response.ErrorCode = code;
          return response;
        }
      }

      /// <summary>
      /// Carries only the error pair. Its one factory writes nothing.
      /// </summary>
      public class LeaderboardFloodResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        public static LeaderboardFloodResponse CreateEmpty()
        {
          var response = Create<LeaderboardFloodResponse>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Returns the player's own score under "score". The default is -1, so an unwritten score
      /// reads as -1, not 0.
      /// </summary>
      public class LeaderboardMyScoreResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        public int Score
        {
          get { return GetValue<int>( "score", -1 ); }
          set { SetValue<int>( "score", value ); }
        }

        public static LeaderboardMyScoreResponse CreateEmpty()
        {
          var response = Create<LeaderboardMyScoreResponse>( Permissions.PublicAccess );
          return response;
        }

        /// <summary>
        /// Internal. Writes the message and then the code, and leaves Score unwritten.
        /// </summary>
        internal static LeaderboardMyScoreResponse CreateWithError( string message, int code )
        {
          var response = Create<LeaderboardMyScoreResponse>( Permissions.PublicAccess );
          response.ErrorMessage = message;
          response.ErrorCode = code;
          return response;
        }
      }

      /// <summary>
      /// Carries when the leaderboard was last reset.
      /// </summary>
      public class LeaderboardLastResetResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        /// <summary>
        /// Stored as a double under "timestamp", with -1.0 as the default.
        /// </summary>
        public double LastResetTimestamp
        {
          get { return GetValue<double>( "timestamp", -1.0 ); }
          set { SetValue<double>( "timestamp", value ); }
        }

        public static LeaderboardLastResetResponse CreateEmpty()
        {
          var response = Create<LeaderboardLastResetResponse>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Carries a single success flag under "success".
      /// </summary>
      public class PfUserUpdated : ServerMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        /// <summary>
        /// The success parameter is optional and defaults to false, so Create() gives a
        /// failed-update message unless true is passed.
        /// </summary>
        public static PfUserUpdated Create( bool success = false )
        {
          var response = Create<PfUserUpdated>( Permissions.PublicAccess );
          response.Success = success;
          return response;
        }
      }

      /// <summary>
      /// A leaderboard row with icon id, uid, name, picture URL, score and position. Score and
      /// Position default to 0, unlike the -1 used by LeaderboardEntry.
      /// </summary>
      public class PlayfabLeaderboardEntry : LgJsonDictionary
      {
        public string IconId
        {
          get { return GetValue<string>( "icon", string.Empty ); }
          set { SetValue<string>( "icon", value ); }
        }

        public string UID
        {
          get { return GetValue<string>( "uid", string.Empty ); }
          set { SetValue<string>( "uid", value ); }
        }

        public string Name
        {
          get { return GetValue<string>( "name", string.Empty ); }
          set { SetValue<string>( "name", value ); }
        }

        /// <summary>
        /// Stored under the key "url", with string.Empty as the default.
        /// </summary>
        public string PictureUrl
        {
          get { return GetValue<string>( "url", string.Empty ); }
          set { SetValue<string>( "url", value ); }
        }

        public int Score
        {
          get { return GetValue<int>( "score", 0 ); }
          set { SetValue<int>( "score", value ); }
        }

        public int Position
        {
          get { return GetValue<int>( "position", 0 ); }
          set { SetValue<int>( "position", value ); }
        }
      }

      /// <summary>
      /// Leaderboard result that echoes a request id, so a receiver can match it to the request it
      /// sent. RequestId defaults to 0.
      /// </summary>
      public class PlayfabLeaderboardResult : ServerMessage
      {
        // The id of the original request for responses.
        public int RequestId
        {
          get { return GetValue<int>( "requestid", 0 ); }
          set { SetValue<int>( "requestid", value ); }
        }

        /// <summary>
        /// Computed, not stored, and it has no setter. It is true only when ErrorMessage is null or
        /// empty and ErrorCode is below zero. Fresh from Create, with the defaults "" and -1, it
        /// reads true; an ErrorCode of 0 with no message reads false; and any non-empty message
        /// reads false, whatever the code.
        /// </summary>
        public bool Success
        {
          get { return string.IsNullOrEmpty( ErrorMessage ) && ErrorCode < 0; }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        /// <summary>
        /// An array of PlayfabLeaderboardEntry under "leaderboard". Create does not set it.
        /// </summary>
        public LgJsonArray<PlayfabLeaderboardEntry> Leaderboard
        {
          get { return GetNode<LgJsonArray<PlayfabLeaderboardEntry>>( "leaderboard" ); }
          set { SetNode<LgJsonArray<PlayfabLeaderboardEntry>>( "leaderboard", value ); }
        }

        public static PlayfabLeaderboardResult Create()
        {
          var response = Create<PlayfabLeaderboardResult>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Carries a downloaded picture for one user: the success flag and uid, plus the texture.
      /// </summary>
      public class PlayfabLeaderboardImageResult : ServerMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        /// <summary>
        /// Unlike the other properties, this is a plain auto-property, so the texture lives on the
        /// C# object and is not stored through SetValue with the keyed values.
        /// </summary>
        public Texture Image { get; set; }

        public string UID
        {
          get { return GetValue<string>( "uid", string.Empty ); }
          set { SetValue<string>( "uid", value ); }
        }

        public static PlayfabLeaderboardImageResult Create()
        {
          var response = Create<PlayfabLeaderboardImageResult>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// A payload-free signal in the Server group.
      /// </summary>
      public class PlayfabLeaderboardImageFinished : ServerMessage
      {
        public static PlayfabLeaderboardImageFinished Create()
        {
          var response = Create<PlayfabLeaderboardImageFinished>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// A read-only user record, except FbId, which can also be written.
      /// </summary>
      public class UserInfo : LgJsonDictionary
      {
        public string Name { get { return GetValue<string>( "name", string.Empty ); } }
        public string UserId { get { return GetValue<string>( "uid", string.Empty ); } }
        /// <summary>
        /// Returns the "fbid" value, but falls back to UserId when that value is null or empty. For
        /// example, with fbid "" and uid "u1" it returns "u1". Writing an empty FbId therefore
        /// makes the getter return UserId again.
        /// </summary>
        public string FbId { get { var result = GetValue<string>( "fbid", string.Empty ); if ( string.IsNullOrEmpty( result ) ) { result = UserId; } return result; } set { SetValue<string>( "fbid", value ); } }
      }

      /// <summary>
      /// Response holding a "users" array of UserInfo, plus the usual error pair.
      /// </summary>
      public class GetUsersInfoResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        public LgJsonArray<UserInfo> Users
        {
          get { return GetNode<LgJsonArray<UserInfo>>( "users" ); }
          set { SetNode<LgJsonArray<UserInfo>>( "users", value ); }
        }

        /// <summary>
        /// Writes the code and then the message. Users stays unset.
        /// </summary>
        public static GetUsersInfoResponse CreateWithError( string message, int code )
        {
          var response = Create<GetUsersInfoResponse>( Permissions.PublicAccess );
          response.ErrorCode = code;
          response.ErrorMessage = message;
          return response;
        }
      }

      /// <summary>
      /// Carries only the error pair. The fetched fields themselves are not exposed by this type.
      /// </summary>
      public class GetUserFieldsResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        /// <summary>
        /// Writes the code and then the message.
        /// </summary>
        public static GetUserFieldsResponse CreateWithError( string message, int code )
        {
          var response = Create<GetUserFieldsResponse>( Permissions.PublicAccess );
          response.ErrorCode = code;
          response.ErrorMessage = message;
          return response;
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static GetUserFieldsResponse CreateEmpty()
        {
          var response = Create<GetUserFieldsResponse>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Carries only the error pair. It is the confirmation for a field write.
      /// </summary>
      public class SetUserFieldResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        /// <summary>
        /// Writes the code and then the message.
        /// </summary>
        public static SetUserFieldResponse CreateWithError( string message, int code )
        {
          var response = Create<SetUserFieldResponse>( Permissions.PublicAccess );
          response.ErrorCode = code;
          response.ErrorMessage = message;
          return response;
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static SetUserFieldResponse CreateEmpty()
        {
          var response = Create<SetUserFieldResponse>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Returns the identifier of a saved archive under the key "id", alongside the error pair.
      /// </summary>
      public class ArchiveSaveResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        public string ArchiveId
        {
          get { return GetValue<string>( "id", string.Empty ); }
          set { SetValue<string>( "id", value ); }
        }

        /// <summary>
        /// Writes the code and then the message. ArchiveId stays unwritten.
        /// </summary>
        public static ArchiveSaveResponse CreateWithError( string message, int code )
        {
          var response = Create<ArchiveSaveResponse>( Permissions.PublicAccess );
          response.ErrorCode = code;
          response.ErrorMessage = message;
          return response;
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static ArchiveSaveResponse CreateEmpty()
        {
          var response = Create<ArchiveSaveResponse>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Returns the archive contents. ArchiveData is a plain string under "data", not a JSON node,
      /// so any parsing is up to the receiver.
      /// </summary>
      public class ArchiveLoadResponse : ServerMessage
      {
        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public int ErrorCode
        {
          get { return GetValue<int>( "errorCode", -1 ); }
          set { SetValue<int>( "errorCode", value ); }
        }

        public string ArchiveData
        {
          get { return GetValue<string>( "data", string.Empty ); }
          set { SetValue<string>( "data", value ); }
        }

        /// <summary>
        /// Writes the code and then the message. ArchiveData stays unwritten.
        /// </summary>
        public static ArchiveLoadResponse CreateWithError( string message, int code )
        {
          var response = Create<ArchiveLoadResponse>( Permissions.PublicAccess );
          response.ErrorCode = code;
          response.ErrorMessage = message;
          return response;
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static ArchiveLoadResponse CreateEmpty()
        {
          var response = Create<ArchiveLoadResponse>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Reports a migration result as a success flag plus error text, both written by the caller
      /// after Create.
      /// </summary>
      public class FBMigratePFResponse : ServerMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        /// <summary>
        /// Returns the response without writing any value. Success reads false until it is set.
        /// </summary>
        public static FBMigratePFResponse Create()
        {
          var response = Create<FBMigratePFResponse>( Permissions.PublicAccess );

          return response;
        }
      }

      /// <summary>
      /// Login result with success, error text and a "newUser" flag that tells first-time accounts
      /// apart.
      /// </summary>
      public class LoginThirdPartyResponse : ServerMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public bool IsNewUser
        {
          get { return GetValue<bool>( "newUser", false ); }
          set { SetValue<bool>( "newUser", value ); }
        }

        /// <summary>
        /// Returns the response without writing any value. All three properties are written by the
        /// caller.
        /// </summary>
        public static LoginThirdPartyResponse Create()
        {
          var response = Create<LoginThirdPartyResponse>( Permissions.PublicAccess );

          return response;
        }
      }

      /// <summary>
      /// Same key layout as LoginThirdPartyResponse ("success", "error", "newUser") but a separate
      /// type.
      /// </summary>
      public class LoginNodeServerResponse : ServerMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        public bool IsNewUser
        {
          get { return GetValue<bool>( "newUser", false ); }
          set { SetValue<bool>( "newUser", value ); }
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static LoginNodeServerResponse Create()
        {
          var response = Create<LoginNodeServerResponse>( Permissions.PublicAccess );

          return response;
        }
      }

      /// <summary>
      /// Carries the fetched account as a PlayerData.Account node under "account", alongside
      /// success and error text.
      /// </summary>
      public class GetUserDataResponse : ServerMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        /// <summary>
        /// Read and written as a typed node, so the whole account object travels inside the
        /// message.
        /// </summary>
        public PlayerData.Account UserData
        {
          get { return GetNode<PlayerData.Account>( "account" ); }
          set { SetNode<PlayerData.Account>( "account", value ); }
        }

        /// <summary>
        /// Returns the response without writing any value. UserData stays unset until assigned.
        /// </summary>
        public static GetUserDataResponse Create()
        {
          var response = Create<GetUserDataResponse>( Permissions.PublicAccess );

          return response;
        }
      }

      /// <summary>
      /// One of three verification results, alongside ApplePurchaseVerified and
      /// AmazonPurchaseVerified. All three share the "success"/"error" layout but are separate
      /// types, so each store's result is told apart by type.
      /// </summary>
      public class PlayPurchaseVerified : ServerMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static PlayPurchaseVerified Create()
        {
          var response = Create<PlayPurchaseVerified>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Same layout as PlayPurchaseVerified.
      /// </summary>
      public class ApplePurchaseVerified : ServerMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static ApplePurchaseVerified Create()
        {
          var response = Create<ApplePurchaseVerified>( Permissions.PublicAccess );
          return response;
        }
      }

      /// <summary>
      /// Same layout as PlayPurchaseVerified.
      /// </summary>
      public class AmazonPurchaseVerified : ServerMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        /// <summary>
        /// Returns the response without writing any value.
        /// </summary>
        public static AmazonPurchaseVerified Create()
        {
          var response = Create<AmazonPurchaseVerified>( Permissions.PublicAccess );
          return response;
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Supersonic messages
    public static class Supersonic
    {
      // Base class
      public abstract class SupersonicMessage : LgFsmMessage
      {
      }

      // ClosedAd
      public class ClosedAd : SupersonicMessage
      {
      }

      /// <summary>
      /// Carries a flag under "canShowAds". This type has no factory.
      /// </summary>
      public class CanShowAdsChanged : SupersonicMessage
      {
        public bool CanShowAds
        {
          get { return GetValue<bool>( "canShowAds", false ); }
          set { SetValue<bool>( "canShowAds", value ); }
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region BbhDiscount messages
    public static class BbhDiscount
    {
      // Base class
      public class BaseMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Purchase outcome with three independent flags under "unverified", "verified" and
      /// "cancelled". Nothing here stops more than one from being true.
      /// </summary>
      public class PurchaseComplete : BaseMessage
      {
        public bool UnverifiedSuccess
        {
          get { return GetValue<bool>( "unverified", false ); }
          set { SetValue<bool>( "unverified", value ); }
        }

        public bool VerfieidSuccess
        {
          get { return GetValue<bool>( "verified", false ); }
          set { SetValue<bool>( "verified", value ); }
        }

        public bool Cancelled
        {
          get { return GetValue<bool>( "cancelled", false ); }
          set { SetValue<bool>( "cancelled", value ); }
        }

        /// <summary>
        /// Returns the message with all three flags unwritten, so each reads false until the caller
        /// sets it.
        /// </summary>
        public static PurchaseComplete Create()
        {
          return Create<PurchaseComplete>( Permissions.PublicAccess );
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region GUI messages
    public static class Gui
    {
      // Base class
      public abstract class GuiMessage : LgFsmMessage
      {
        /// <summary>
        /// Nested in the abstract GUI base, so it is referred to as GuiMessage.ButtonClickType.
        /// Button1 is 0 and Button2 is implicitly 1.
        /// </summary>
        public enum ButtonClickType
        {
          Button1 = 0,
          Button2,
        }
      }

      /// <summary>
      /// Announces that a named screen closed and whether it was cancelled.
      /// </summary>
      public class ScreenClosed : GuiMessage
      {
        public string ScreenName
        {
          get { return GetValue<string>( "ScreenName", string.Empty ); }
          set { SetValue<string>( "ScreenName", value ); }
        }

        public bool Cancelled
        {
          get { return GetValue<bool>( "Cancelled", false ); }
          set { SetValue<bool>( "Cancelled", value ); }
        }

        /// <summary>
        /// Builds the message through CreateByType and an as cast. If the created object were not a
        /// ScreenClosed, the cast would yield null and the first property write would throw. The
        /// canceled parameter defaults to false.
        /// </summary>
        public static ScreenClosed Create( string screenName, bool canceled = false )
        {
          var screenClosedMessage = CreateByType( typeof( ScreenClosed ), Permissions.PublicAccess )
            as ScreenClosed;
          screenClosedMessage.ScreenName = screenName;
          screenClosedMessage.Cancelled = canceled;
          return screenClosedMessage;
        }
      }

      /// <summary>
      /// Reports which dialogue button was pressed.
      /// </summary>
      public class PopupDialogueInteraction : GuiMessage
      {
        public ButtonClickType ButtonClickType
        {
          // Defaults to Button1, so a message that never had a click type written reads as the
          // first button.
          get { return GetValue<ButtonClickType>( "ButtonClickType", ButtonClickType.Button1 ); }
          set { SetValue<ButtonClickType>( "ButtonClickType", value ); }
        }

        /// <summary>
        /// Same CreateByType and as pattern as ScreenClosed.Create, writing the click type after
        /// the cast.
        /// </summary>
        public static PopupDialogueInteraction Create( ButtonClickType clickType )
        {
          var popupDialogueInteractionMessage = CreateByType( typeof( PopupDialogueInteraction ), Permissions.PublicAccess )
            as PopupDialogueInteraction;
          popupDialogueInteractionMessage.ButtonClickType = clickType;
          return popupDialogueInteractionMessage;
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Hunt Hud Messages
    public static class HuntHud
    {
      /// <summary>
      /// Abstract base for hunt HUD signals. Every message in this group is payload-free and is
      /// created through CreateMessage&lt;T&gt;().
      /// </summary>
      public abstract class HuntHudMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Distinct from MenuHud.Button_Back, although both have the same name.
      /// </summary>
      public class Button_Back : HuntHudMessage
      {
        public static Button_Back Create()
        {
          var back = CreateMessage<Button_Back>();
          return back;
        }
      }

      /// <summary>
      /// Payload-free signal. The type alone identifies the event.
      /// </summary>
      public class HuntReadyClicked : HuntHudMessage
      {
        public static HuntReadyClicked Create()
        {
          var huntReadyClicked = CreateMessage<HuntReadyClicked>();
          return huntReadyClicked;
        }
      }

      /// <summary>
      /// Payload-free signal. The type alone identifies the event.
      /// </summary>
      public class HuntStart : HuntHudMessage
      {
        public static HuntStart Create()
        {
          var huntStart = CreateMessage<HuntStart>();
          return huntStart;
        }
      }

      /// <summary>
      /// Payload-free signal. The type alone identifies the event.
      /// </summary>
      public class HuntEnd : HuntHudMessage
      {
        public static HuntEnd Create()
        {
          var huntEnd = CreateMessage<HuntEnd>();
          return huntEnd;
        }
      }

      /// <summary>
      /// Payload-free signal. The type alone identifies the event.
      /// </summary>
      public class LastSpawn : HuntHudMessage
      {
        public static LastSpawn Create()
        {
          var lastSpawn = CreateMessage<LastSpawn>();
          return lastSpawn;
        }
      }
    }

    #endregion

    // ***************************************************************************************
    #region Hunt Map Messages
    public static class HuntMap
    {
      public abstract class HuntMapMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Carries the HuntData.HuntInfo for the node just moved to, held as a nested JSON node under
      /// "HuntInfo".
      /// </summary>
      public class MovedToNewNode : HuntMapMessage
      {
        public HuntData.HuntInfo HuntInfo
        {
          get { return GetNode<HuntData.HuntInfo>( "HuntInfo" ); }
          set { SetNode<HuntData.HuntInfo>( "HuntInfo", value ); }
        }

        public static MovedToNewNode Create( HuntData.HuntInfo info )
        {
          var nodeChanged = CreateMessage<MovedToNewNode>();
          nodeChanged.HuntInfo = info;
          return nodeChanged;
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Hunt Results Messages
    public static class HuntResults
    {
      public abstract class HuntResultsMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Outcome for a special animal in a hunt: the hunt info, which animal, whether it was
      /// killed, and its health at the start and end.
      /// </summary>
      public class SpecialAnimalResult : HuntResultsMessage
      {
        public HuntData.HuntInfo HuntInfo
        {
          get { return GetNode<HuntData.HuntInfo>( "HuntInfo" ); }
          set { SetNode<HuntData.HuntInfo>( "HuntInfo", value ); }
        }

        public AnimalType SpecialAnimal
        {
          get { return GetValue<AnimalType>( "SpecialAnimal", AnimalType.None ); }
          set { SetValue<AnimalType>( "SpecialAnimal", value ); }
        }

        public bool WasKilled
        {
          get { return GetValue<bool>( "WasKilled", false ); }
          set { SetValue<bool>( "WasKilled", value ); }
        }
        
        /// <summary>
        /// FinalHealth defaults to 0.
        /// </summary>
        public int FinalHealth
        {
          get { return GetValue<int>( "FinalHealth", 0 ); }
          set { SetValue<int>( "FinalHealth", value ); }
        }
        
        /// <summary>
        /// StartHealth defaults to 1 rather than 0, so an unwritten start health reads as 1.
        /// </summary>
        public int StartHealth
        {
          get { return GetValue<int>( "StartHealth", 1 ); }
          set { SetValue<int>( "StartHealth", value ); }
        }

        /// <summary>
        /// Maps special to SpecialAnimal, bKilled to WasKilled, endHealth to FinalHealth and
        /// startHealth to StartHealth. Note that end health comes before start health in the
        /// parameter list.
        /// </summary>
        public static SpecialAnimalResult Create( HuntData.HuntInfo info, AnimalType special, bool bKilled, int endHealth, int startHealth )
        {
          var specialAnimalResult = CreateMessage<SpecialAnimalResult>();
          specialAnimalResult.HuntInfo = info;
          specialAnimalResult.SpecialAnimal = special;
          specialAnimalResult.WasKilled = bKilled;
          specialAnimalResult.FinalHealth = endHealth;
          specialAnimalResult.StartHealth = startHealth;
          return specialAnimalResult;
        }
      }

      /// <summary>
      /// Final hunt result: the hunt info, a success flag, and the score, cash and jugs earned, all
      /// integers defaulting to 0.
      /// </summary>
      public class HuntResultCompleted : HuntResultsMessage
      {
        public HuntData.HuntInfo HuntInfo
        {
          get { return GetNode<HuntData.HuntInfo>( "HuntInfo" ); }
          set { SetNode<HuntData.HuntInfo>( "HuntInfo", value ); }
        }

        public bool Success
        {
          get { return GetValue<bool>( "Success", false ); }
          set { SetValue<bool>( "Success", value ); }
        }

        public int Score
        {
          get { return GetValue<int>( "Score", 0 ); }
          set { SetValue<int>( "Score", value ); }
        }

        public int Cash
        {
          get { return GetValue<int>( "Cash", 0 ); }
          set { SetValue<int>( "Cash", value ); }
        }

        public int Jugs
        {
          get { return GetValue<int>( "Jugs", 0 ); }
          set { SetValue<int>( "Jugs", value ); }
        }

        /// <summary>
        /// The parameter order (info, score, success, cash, jugs) puts score before the success
        /// flag. For example, Create(info, 900, true, 50, 2) gives Score 900, Success true, Cash 50
        /// and Jugs 2.
        /// </summary>
        public static HuntResultCompleted Create( HuntData.HuntInfo info, int score, bool success, int cash, int jugs )
        {
          var hunttResultsCompleted = CreateMessage<HuntResultCompleted>();
          hunttResultsCompleted.HuntInfo = info;
          hunttResultsCompleted.Success = success;
          hunttResultsCompleted.Score = score;
          hunttResultsCompleted.Cash = cash;
          hunttResultsCompleted.Jugs = jugs;
          return hunttResultsCompleted;
        }
      }
    }
    #endregion
    
    // ***************************************************************************************
    #region Leaderboards Messages
    public static class Leaderboards
    {
      public abstract class LeaderboardMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Carries a fetched leaderboard of Server.LeaderboardEntry rows, a leaderboard name and an
      /// error flag.
      /// </summary>
      public class LeaderboardRetrieved : LeaderboardMessage
      {
        public LgJsonArray<Server.LeaderboardEntry> Leaderboard
        {
          get { return GetNode<LgJsonArray<Server.LeaderboardEntry>>( "leaderboard" ); }
          set { SetNode<LgJsonArray<Server.LeaderboardEntry>>( "leaderboard", value ); }
        }

        public string Name
        {
          get { return GetValue<string>( "name", string.Empty ); }
          set { SetValue<string>( "name", value ); }
        }

        /// <summary>
        /// Here "error" holds a bool flag, while the Server responses use the same key for error
        /// text. The two must not be read as the same type.
        /// </summary>
        public bool IsError
        {
          get { return GetValue<bool>( "error", false ); }
          set { SetValue<bool>( "error", value ); }
        }

        /// <summary>
        /// Returns the message without writing any value, so the leaderboard node, the name and the
        /// flag start unset.
        /// </summary>
        public static LeaderboardRetrieved CreateEmpty()
        {
          var response = Create<LeaderboardRetrieved>( Permissions.PublicAccess );
          return response;
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Menu Hud Messages
    public static class MenuHud
    {
      /// <summary>
      /// Abstract base for menu HUD button signals. Each one is payload-free and created through
      /// CreateMessage&lt;T&gt;().
      /// </summary>
      public abstract class MenuHudMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Distinct from HuntHud.Button_Back, although both have the same name.
      /// </summary>
      public class Button_Back : MenuHudMessage
      {
        public static Button_Back Create()
        {
          var back = CreateMessage<Button_Back>();
          return back;
        }
      }

      /// <summary>
      /// Payload-free button signal.
      /// </summary>
      public class Button_WorldMap : MenuHudMessage
      {
        public static Button_WorldMap Create()
        {
          var worldMap = CreateMessage<Button_WorldMap>();
          return worldMap;
        }
      }

      /// <summary>
      /// Payload-free button signal.
      /// </summary>
      public class Button_Quests : MenuHudMessage
      {
        public static Button_Quests Create()
        {
          var quests = CreateMessage<Button_Quests>();
          return quests;
        }
      }

      /// <summary>
      /// Payload-free button signal.
      /// </summary>
      public class Button_SoftCurrency : MenuHudMessage
      {
        public static Button_SoftCurrency Create()
        {
          var softCurrency = CreateMessage<Button_SoftCurrency>();
          return softCurrency;
        }
      }

      /// <summary>
      /// Payload-free button signal.
      /// </summary>
      public class Button_HardCurrency : MenuHudMessage
      {
        public static Button_HardCurrency Create()
        {
          var hardCurrency = CreateMessage<Button_HardCurrency>();
          return hardCurrency;
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region MenuMode Messages
    public static class MenuMode
    {
      public abstract class MenuModeMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Asks to open a menu given as a BbhMenuModeFsm.MenuMode under "Menu", with MenuMode.None as
      /// the default.
      /// </summary>
      public class OpenMenu : MenuModeMessage
      {
        public BbhMenuModeFsm.MenuMode Menu
        {
          get { return GetValue<BbhMenuModeFsm.MenuMode>( "Menu", BbhMenuModeFsm.MenuMode.None ); }
          set { SetValue<BbhMenuModeFsm.MenuMode>( "Menu", value ); }
        }

        public static OpenMenu Create( BbhMenuModeFsm.MenuMode menu )
        {
          var message = CreateMessage<OpenMenu>();
          message.Menu = menu;
          return message;
        }
      }

      /// <summary>
      /// Asks to start a hunt, identified by the string under "HuntId".
      /// </summary>
      public class StartHunt : MenuModeMessage
      {
        public string HuntId
        {
          get { return GetValue<string>( "HuntId", string.Empty ); }
          set { SetValue<string>( "HuntId", value ); }
        }

        public static StartHunt Create( string huntId )
        {
          var message = CreateMessage<StartHunt>();
          message.HuntId = huntId;
          return message;
        }
      }

      /// <summary>
      /// A payload-free request. Its type alone identifies it.
      /// </summary>
      public class StartSafari : MenuModeMessage
      {
        public static StartSafari Create()
        {
          var message = CreateMessage<StartSafari>();
          return message;
        }
      }

      /// <summary>
      /// Asks to start a minigame and names the menu to return to afterwards.
      /// </summary>
      public class StartMinigame : MenuModeMessage
      {
        /// <summary>
        /// Despite the property name, the value is stored under the key "MinigameId". Create fills
        /// it from its minigameId parameter.
        /// </summary>
        public string HuntId
        {
          get { return GetValue<string>( "MinigameId", string.Empty ); }
          set { SetValue<string>( "MinigameId", value ); }
        }

        /// <summary>
        /// Stored under "ReturnToMenu", with MenuMode.None as the default.
        /// </summary>
        public BbhMenuModeFsm.MenuMode ReturnToMenu
        {
          get { return GetValue<BbhMenuModeFsm.MenuMode>( "ReturnToMenu", BbhMenuModeFsm.MenuMode.None ); }
          set { SetValue<BbhMenuModeFsm.MenuMode>( "ReturnToMenu", value ); }
        }


        /// <summary>
        /// Writes the minigame id into HuntId, and so under "MinigameId", and then writes the
        /// return menu.
        /// </summary>
        public static StartMinigame Create( string minigameId, BbhMenuModeFsm.MenuMode menu )
        {
          var message = CreateMessage<StartMinigame>();
          message.HuntId = minigameId;
          message.ReturnToMenu = menu;
          return message;
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Minigame Messages
    public static class Minigame
    {
      public abstract class MinigameMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Reports which activity finished, stored under the lowercase key "type", with
      /// ActivityType.None as the default.
      /// </summary>
      public class MinigameComplete : MinigameMessage
      {
        public ActivityType Type
        {
          get { return GetValue<ActivityType>( "type", ActivityType.None ); }
          set { SetValue<ActivityType>( "type", value ); }
        }

        public static MinigameComplete Create( ActivityType type )
        {
          var message = CreateMessage<MinigameComplete>();
          message.Type = type;
          return message;
        }
      }

      /// <summary>
      /// Payload-free signal.
      /// </summary>
      public class MiniGameStart : MinigameMessage
      {
        public static MiniGameStart Create()
        {
          var message = CreateMessage<MiniGameStart>();
          return message;
        }
      }

      /// <summary>
      /// Payload-free signal.
      /// </summary>
      public class MiniGameEnd : MinigameMessage
      {
        public static MiniGameEnd Create()
        {
          var message = CreateMessage<MiniGameEnd>();
          return message;
        }
      }

      /// <summary>
      /// Payload-free signal.
      /// </summary>
      public class StartIntro : MinigameMessage
      {
        public static StartIntro Create()
        {
          var message = CreateMessage<StartIntro>();
          return message;
        }
      }

      /// <summary>
      /// Payload-free signal.
      /// </summary>
      public class IntroFinished : MinigameMessage
      {
        public static IntroFinished Create()
        {
          var message = CreateMessage<IntroFinished>();
          return message;
        }
      }

      /// <summary>
      /// Reports an activity and its score. The keys differ in case: "type" is lowercase and
      /// "Score" is capitalised.
      /// </summary>
      public class GameReport : MinigameMessage
      {
        public ActivityType Type
        {
          get { return GetValue<ActivityType>( "type", ActivityType.None ); }
          set { SetValue<ActivityType>( "type", value ); }
        }

        public int Score
        {
          get { return GetValue<int>( "Score", 0 ); }
          set { SetValue<int>( "Score", value ); }
        }

        /// <summary>
        /// Writes the type and then the score. For example, Create(type, 40) stores 40 under
        /// "Score".
        /// </summary>
        public static GameReport Create( ActivityType type, int score )
        {
          var message = CreateMessage<GameReport>();
          message.Type = type;
          message.Score = score;
          return message;
        }
      }
    }
    #endregion
    
    // ***************************************************************************************
    #region Purchase Messages
    public static class Purchase
    {
      /// <summary>
      /// Derives directly from LgFsmMessage with no group base. It carries success, error text and
      /// a product id.
      /// </summary>
      public class PurchaseComplete : LgFsmMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }

        public string ErrorMessage
        {
          get { return GetValue<string>( "error", string.Empty ); }
          set { SetValue<string>( "error", value ); }
        }

        /// <summary>
        /// Stored under "productid". Create does not write it, so the caller must set it if
        /// receivers need it.
        /// </summary>
        public string ProductId
        {
          get { return GetValue<string>( "productid", string.Empty ); }
          set { SetValue<string>( "productid", value ); }
        }


        /// <summary>
        /// errorMessage is optional and defaults to "", so Create(true) still writes an empty error
        /// string rather than leaving the key unwritten.
        /// </summary>
        public static PurchaseComplete Create( bool success, string errorMessage = "" )
        {
          var message = Create<PurchaseComplete>( Permissions.PublicAccess );
          message.Success = success;
          message.ErrorMessage = errorMessage;
          return message;
        }
      }

      /// <summary>
      /// Has no factory. It carries only a success flag under "success", read as false until it is
      /// set.
      /// </summary>
      public class InitComplete : LgFsmMessage
      {
        public bool Success
        {
          get { return GetValue<bool>( "success", false ); }
          set { SetValue<bool>( "success", value ); }
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region BbhStore messages
    public static class BbhStore
    {
      // Base class
      public class BaseMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Same keys and layout as BbhDiscount.PurchaseComplete, but a separate type in its own
      /// group.
      /// </summary>
      public class PurchaseComplete : BaseMessage
      {
        public bool UnverifiedSuccess
        {
          get { return GetValue<bool>( "unverified", false ); }
          set { SetValue<bool>( "unverified", value ); }
        }

        public bool VerfieidSuccess
        {
          get { return GetValue<bool>( "verified", false ); }
          set { SetValue<bool>( "verified", value ); }
        }

        public bool Cancelled
        {
          get { return GetValue<bool>( "cancelled", false ); }
          set { SetValue<bool>( "cancelled", value ); }
        }

        /// <summary>
        /// Returns the message with all three flags unwritten, so each reads false until the caller
        /// sets it.
        /// </summary>
        public static PurchaseComplete Create()
        {
          return Create<PurchaseComplete>( Permissions.PublicAccess );
        }
      }
    }
    #endregion

    // ***************************************************************************************
    #region Toast messages
    public static class Toast
    {
      // Base class
      public abstract class BbhToastMessage : LgFsmMessage
      {
      }

      /// <summary>
      /// Asks for a toast to be shown, identified by its name under "ToastName".
      /// </summary>
      public class ShowToast : BbhToastMessage
      {
        public string ToastName
        {
          get { return GetValue<string>("ToastName", string.Empty); }
          set { SetValue<string>("ToastName", value); }
        }

        /// <summary>
        /// Uses CreateMessage&lt;T&gt;() and then writes the toast name, which is passed through
        /// without any check.
        /// </summary>
        public static ShowToast Create(string toastName)
        {
          var showToastMessage = CreateMessage<ShowToast>();
          showToastMessage.ToastName = toastName;

          return showToastMessage;
        }
      }
    }
    #endregion
  }
}
