/*
 * Collects analytics events and user-profile operations, turns each into a JSON string as soon as
 * it is recorded, and posts them in base64-encoded batches to the Mixpanel track and engage
 * endpoints. InitMixpanel must run first to store the token and attach the default super
 * properties. BeginReporting then sets the distinct id and moves the state machine into
 * WorkingState. WorkingState checks the queues each frame and hands a batch to a Post state, which
 * sends it, retries on transport failure and swaps back to a fresh WorkingState. The pending
 * queues, super properties, flags and error counter live on the manager and are reached by every
 * nested state through parentFsm.
 */
#define BELVIMEX_DEBUG_ASSERT

using System.Collections.Generic;
using UnityEngine;
using BelviMex.CoreClasses;
using BelviMex.HttpManager;
using System;

namespace BelviMex.MetricsManager
{
    // No public interface.  If you want to use these features, you need to be included in BelviMex.
    internal class LgMetricsManagerImpementation : ILgMetricsManager
    {
        /// <summary>
        /// Retry limit for one batch in Post.TryAgain: the batch goes offline on the failure after
        /// this many retries, so the eleventh consecutive transport failure ends reporting.
        /// </summary>
        const int _ERROR_POINT = 10;

        /// <summary>
        /// Prepended to engine-level event names and property keys, keeping them apart from product
        /// events, which get _ProductPrefix instead.
        /// </summary>
        const string _ENGINE_PREFIX = "SeldeTia";
        const string _MIXPANEL_API_ENDPOINT = "https://api.mixpanel.com/track/";
        const string _MIXPANEL_ENGAGE_ENDPOINT = "https://api.mixpanel.com/engage/";

        /// <summary>
        /// Guards BeginReporting against starting twice. It is reset only while the state machine
        /// is in its null state.
        /// </summary>
        bool playerAlreadyReporting = false;


        /// <summary>
        /// Distinct id from BeginReporting. The UserMetrics calls fall back to it when they get an
        /// empty id.
        /// </summary>
        string _UniqueId = string.Empty;
        string _ProductPrefix;
        string _ProductName;

        string _MixpanelToken;
        /// <summary>
        /// Read in Post.EnterState, so a change takes effect from the next batch that is posted.
        /// </summary>
        bool _bUseRelayServer = false;

        // Mixpanel objects
        LgJsonDictionary _SuperProperties;
        /// <summary>
        /// Cached JSON of _SuperProperties with the outer braces removed. A null or empty value
        /// means CreateEventsBatch must rebuild it, and AddSuperProperty clears it on every call.
        /// </summary>
        string _SuperPropertiesSerialized;
        /// <summary>
        /// Each entry is one complete serialized event. Super properties are spliced in only when a
        /// batch is built, so changes made later still reach events that are already queued.
        /// </summary>
        Queue<string> _PendingEventsSerialized;
        Queue<string> _PendingUserMetricsSerialized;
        /// <summary>
        /// A single reusable event object. TrackEvent fills its name and properties, serializes it,
        /// and then clears the properties.
        /// </summary>
        _Event _EventWrapper;

        bool _UserMetricsEnabled = false;

        /// <summary>
        /// Set only by OfflineState. Once it is true, TrackEvent discards every event.
        /// </summary>
        bool _bStopReporting = false;

        /// <summary>
        /// Used as a set of event names: only the keys are checked, and the bool value is never
        /// read.
        /// </summary>
        Dictionary<string, bool> _EventsToIgnore;

        /// <summary>
        /// Counts batches that Mixpanel answered with status 0, plus each batch that went offline
        /// after running out of retries. GetErrorCount exposes it.
        /// </summary>
        int _ErrorCount = 0;

        // Object construction

        internal LgMetricsManagerImpementation()
        {
            // The containers are built through LgJsonNode.Create with CREATABLE permission, the
            // same way _UserOperations.Create builds its nodes.
            _SuperProperties = LgJsonNode.Create<LgJsonDictionary>(LgJsonNode.Permissions.CREATABLE);
            _PendingEventsSerialized = new Queue<string>();
            _EventWrapper = LgJsonNode.Create<_Event>(LgJsonNode.Permissions.CREATABLE);
            _PendingUserMetricsSerialized = new Queue<string>();
            _EventsToIgnore = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Clears and releases every container. The manager cannot track or queue anything after
        /// this, because the queues and dictionaries are set to null.
        /// </summary>
        public override void DoDestroy()
        {
            base.Destroy();
            _SuperProperties.Clear(); _SuperProperties = null;
            _PendingEventsSerialized.Clear(); _PendingEventsSerialized = null;
            _PendingUserMetricsSerialized.Clear(); _PendingUserMetricsSerialized = null;
            _EventWrapper.Clear(); _EventWrapper = null;
            _EventsToIgnore.Clear(); _EventsToIgnore = null;
        }

        // LgManager interface

        public override void InitMixpanel(string productName, string productPrefix, string token)
        {
            // These asserts only report problems. The values are stored even when they are empty.
            LgBaseClass.DebugAssert(!string.IsNullOrEmpty(productName), "Null product name provided to InitMixpanel", 2);
            LgBaseClass.DebugAssert(!string.IsNullOrEmpty(productPrefix), "Null productPrefix provided to InitMixpanel", 2);
            LgBaseClass.DebugAssert(!string.IsNullOrEmpty(token), "Null token provided to InitMixpanel", 2);

            _ProductPrefix = productPrefix;
            _MixpanelToken = token;
            _ProductName = productName;

            // The token must be stored before this call, because the token is itself attached as a
            // super property and so rides along with every event.
            _AttachDefaultSuperProperties();
        }

        public override void BeginReporting(string uniqueId)
        {
            // If the state machine has fallen back to its null state, the old reporting flag is
            // discarded so that reporting can start again.
            if (IsNullState())
            {
                playerAlreadyReporting = false;
            }

            LgBaseClass.DebugAssert(!string.IsNullOrEmpty(uniqueId), "Bad distinct id passed to BeginReporting", 2);
            LgBaseClass.DebugAssert(!string.IsNullOrEmpty(_MixpanelToken), "Need to call InitMixpanel", 2);

            // A second BeginReporting while reporting is active is ignored without any message.
            // The assert below fires only when the flag is clear but the machine is in some state
            // other than null.
            if (!playerAlreadyReporting)
            {
                if (IsNullState())
                {
                    // Replaces the device-id default for distinct_id that InitMixpanel attached,
                    // so every event sent after this point carries the player id.
                    AddSuperProperty("distinct_id", uniqueId);
                    AddEngineSuperProperty("UniqueId", uniqueId);
                    _UniqueId = uniqueId;
                    playerAlreadyReporting = true;

                    // Starts the batching loop. Events tracked before this call stay queued until
                    // WorkingState starts polling.
                    SwapState(new WorkingState());
                }
                else
                {
                    LgBaseClass.DebugAssert(false, "Begin reporting called when we are already running?", 2);
                }
            }
        }

        public override void StopReporting()
        {
            // Swaps only when not already offline, so calling this again does not log again or
            // re-enter OfflineState.
            if (!IsCurrentState(typeof(OfflineState)))
            {
                LgBaseClass.LogError("Taking metrics offline. Will no longer report.");
                SwapState(new OfflineState());
            }
        }

        public override void TrackEvent(string eventName)
        {
            TrackEvent(eventName, true);
        }

        /// <summary>
        /// The ignore list is checked against the name as the caller passed it, before any prefix
        /// is added. For example, IgnoreEvent("Start") blocks TrackEvent("Start"), but
        /// TrackEngineEvent("Start") is checked as "SeldeTiaStart".
        /// </summary>
        public void TrackEvent(string eventName, bool bAppendProductPrefix)
        {
            LgBaseClass.DebugAssert(!string.IsNullOrEmpty(_MixpanelToken), "Need to call InitMixpanel", 2);
            if (!_bStopReporting && !_EventsToIgnore.ContainsKey(eventName))
            {
                if (bAppendProductPrefix)
                {
                    eventName = _ProductPrefix + eventName;
                }

                // Properties set through AddProperty before this call are serialized together with
                // the three timestamps stamped here.
                try
                {
                    // The "time" key must be present in every serialized event. CreateEventsBatch
                    // looks for it to find where to splice in the super properties.
                    AddProperty("time", (long)LgDateTime.GetSecondsFromEpoch());
                    AddEngineProperty("LocalTime", (long)LgDateTime.GetSecondsFromEpochLocal());
                    AddEngineProperty("EpochTime", (long)LgDateTime.GetSecondsFromEpoch());
                    _EventWrapper.EventName = eventName;

                    string serializedString = _EventWrapper.Serialize();
                    _PendingEventsSerialized.Enqueue(serializedString);
                }
                finally
                {
                    // Runs even when serialization throws, so per-event properties never carry
                    // over to the next event. AddProperty therefore has to be called again before
                    // each TrackEvent.
                    _EventWrapper.Properties.Clear();
                }
            }
        }

        public override void IgnoreEvent(string eventName)
        {
            // Adding the same name twice is harmless, because the check skips duplicates that
            // Dictionary.Add would otherwise reject.
            if (!_EventsToIgnore.ContainsKey(eventName))
            {
                _EventsToIgnore.Add(eventName, true);
            }
        }

        internal void TrackEngineEvent(string eventName)
        {
            // Passes false so the product prefix is not applied on top of the engine prefix.
            TrackEvent(_ENGINE_PREFIX + eventName, false);
        }

        internal void AddEngineSuperProperty(string key, object value)
        {
            AddSuperProperty(_ENGINE_PREFIX + key, value);
        }

        public override void AddSuperProperty(string key, object value)
        {
            // Invalidates the cache before the key check, so even a call with an empty key forces
            // a rebuild on the next batch.
            _SuperPropertiesSerialized = null;
            if (!string.IsNullOrEmpty(key))
            {
                // A null value removes the key. This is the only way to drop a super property.
                if (value == null)
                {
                    _SuperProperties.Remove(key);
                }
                else
                {
                    // Values that are not numbers, strings, bools or enums are stored as their
                    // ToString text.
                    _SuperProperties.SetObjectValue(key, _ConvertToSerializableType(value));
                }
            }
        }

        internal void AddEngineProperty(string key, object value)
        {
            AddProperty(_ENGINE_PREFIX + key, value);
        }

        public override void AddProperty(string key, object value)
        {
            // Unlike AddSuperProperty, there is no null-key or null-value handling here. The value
            // goes straight to _ConvertToSerializableType.
            _EventWrapper.Properties.SetObjectValue(key, _ConvertToSerializableType(value));
        }


        // UserMetrics
        public override void UserMetrics_Enabled(bool bEnabled)
        {
            // Defaults to false. While it is off, all UserMetrics calls are dropped rather than
            // queued.
            _UserMetricsEnabled = bEnabled;
        }
        /// <summary>
        /// Each call queues a separate engage operation that holds only this key, together with the
        /// token and distinct id. The value is stored without passing through
        /// _ConvertToSerializableType.
        /// </summary>
        public override void UserMetrics_Set(string key, object value, string uniqueId)
        {
            if (_UserMetricsEnabled)
            {
                // An empty id falls back to the one from BeginReporting. Before BeginReporting has
                // run, that fallback is also empty and the assert fires.
                if (string.IsNullOrEmpty(uniqueId))
                {
                    uniqueId = _UniqueId;
                }
                LgBaseClass.DebugAssert(!string.IsNullOrEmpty(uniqueId), "Havent called BeginReporting() yet! " + key, 2);
                var operationWrapper = _UserOperations.Create(uniqueId, _MixpanelToken);
                operationWrapper.SetData.SetObjectValue(key, value);
                _PendingUserMetricsSerialized.Enqueue(operationWrapper.Serialize());
            }
        }
        
        public override void UserMetrics_SetOnce(string key, object value, string uniqueId)
        {
            if (_UserMetricsEnabled)
            {
                if (string.IsNullOrEmpty(uniqueId))
                {
                    uniqueId = _UniqueId;
                }
                LgBaseClass.DebugAssert(!string.IsNullOrEmpty(uniqueId), "Havent called BeginReporting() yet! " + key, 2);
                var operationWrapper = _UserOperations.Create(uniqueId, _MixpanelToken);
                operationWrapper.SetOnceData.SetObjectValue(key, value);
                _PendingUserMetricsSerialized.Enqueue(operationWrapper.Serialize());
            }
        }
        
        public override void UserMetrics_Add(string key, object value, string uniqueId)
        {
            if (_UserMetricsEnabled)
            {
                if(string.IsNullOrEmpty(uniqueId))
                {
                    uniqueId = _UniqueId;
                }
                LgBaseClass.DebugAssert(!string.IsNullOrEmpty(uniqueId), "Havent called BeginReporting() yet! " + key, 2);
                var operationWrapper = _UserOperations.Create(uniqueId, _MixpanelToken);
                operationWrapper.AddData.SetObjectValue(key, value);
                _PendingUserMetricsSerialized.Enqueue(operationWrapper.Serialize());
            }
        }

        /// <summary>
        /// Always uses the id from BeginReporting. The amount is sent under "$append" as a
        /// transaction stamped with the current UTC time.
        /// </summary>
        public override void UserMetrics_Add_Revenue(float value)
        {
            if (_UserMetricsEnabled)
            {
                LgBaseClass.DebugAssert(!string.IsNullOrEmpty(_UniqueId), "Havent called BeginReporting() yet!  Add revenue", 2);
                var operationWrapper = _UserOperations.Create(_UniqueId, _MixpanelToken);
                operationWrapper.AddRevenue.CreateTransaction(value);
                _PendingUserMetricsSerialized.Enqueue(operationWrapper.Serialize());
            }
        }

        public override int GetPendingEventCount()
        {
            // Counts only tracked events. Queued user-metric operations are not included.
            return _PendingEventsSerialized.Count;
        }

        public override int GetErrorCount()
        {
            return _ErrorCount;
        }

        public override void UseRelayServer(bool bUseRelay)
        {
            _bUseRelayServer = bUseRelay;
        }

        // Private functions
        private void _AttachDefaultSuperProperties()
        {
            // Keys without a prefix go to Mixpanel as they are. The keys below get the engine
            // prefix, for example "SeldeTiaLgDeviceModel".
            AddSuperProperty("token", _MixpanelToken);
            AddSuperProperty("mp_name_tag", SystemInfo.deviceName);
            // A placeholder distinct id, so that events tracked before BeginReporting still carry
            // an id. BeginReporting overwrites it.
            AddSuperProperty("distinct_id", Core.GetDeviceUniqueId());
            AddEngineSuperProperty("DeviceUniqueId", Core.GetDeviceUniqueId());
            AddEngineSuperProperty("LgDeviceModel", SystemInfo.deviceModel);
            AddEngineSuperProperty("LgDeviceSystemMem", SystemInfo.systemMemorySize);
            AddEngineSuperProperty("LgDeviceGraphicsMem", SystemInfo.graphicsMemorySize);
            // A simple sum of the two sizes. For example, 1024 graphics plus 4096 system gives
            // 5120.
            AddEngineSuperProperty("LgEstTotalMem", SystemInfo.graphicsMemorySize + SystemInfo.systemMemorySize);
            AddEngineSuperProperty("LgGraphicsDeviceName", SystemInfo.graphicsDeviceName);
            AddEngineSuperProperty("LgProcessorType", SystemInfo.processorType);
            AddEngineSuperProperty("LgOsInfo", SystemInfo.operatingSystem);
            AddEngineSuperProperty("LgProcessorType", SystemInfo.processorType);
            AddEngineSuperProperty("LgScreenSize", string.Empty + Screen.width + "x" + Screen.height);
            AddEngineSuperProperty("LgProcessorType", SystemInfo.processorType);
            // Application.platform is an enum, so _ConvertToSerializableType keeps it as the enum
            // value instead of calling ToString.
            AddEngineSuperProperty("LgRuntimePlatform", Application.platform);
        }

        /// <summary>
        /// Keeps only values the JSON layer stores directly: numbers, strings, bools and enums.
        /// Anything else is reported as its ToString text, and a debug assert is raised.
        /// </summary>
        private object _ConvertToSerializableType(object data)
        {
            object returnValue = string.Empty;

            if (_IsNumber(data) || data is string || data is bool || data.GetType().IsEnum)
            {
                returnValue = data;
            }
            else
            {
                // For example, a struct or class instance becomes whatever its ToString returns.
                returnValue = data.ToString();
                LgBaseClass.DebugAssert(false, "Not sure how to report this to mixpanel: " + returnValue, 4);
            }
            return returnValue;
        }

        /// <summary>
        /// Matches only the built-in numeric types. Other numeric-looking values fall through to
        /// ToString in _ConvertToSerializableType.
        /// </summary>
        private bool _IsNumber(object value)
        {
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }

        //Datatypes
        class _Event : LgJsonDictionary
        {
            public _Event()
                :base()
            { }

            /// <summary>
            /// The JSON "event" key. An event whose name was never set reads back as an empty
            /// string.
            /// </summary>
            public string EventName
            {
                get
                {
                    return this.GetValue<string>("event", string.Empty);
                }
                set
                {
                    this.SetValue<string>("event", value);
                }
            }

            /// <summary>
            /// The JSON "properties" object. It holds the per-event values, and CreateEventsBatch
            /// splices the super properties into its text.
            /// </summary>
            public LgJsonDictionary Properties
            {
                get
                {
                    return this.GetNode<LgJsonDictionary>("properties");
                }
                set
                {
                    this.SetNode<LgJsonDictionary>("properties", value);
                }
            }
        }

        /// <summary>
        /// One Mixpanel engage request body. The "$token" and "$distinct_id" keys identify the
        /// profile, and each operation key ($set, $set_once, $add, $append) holds its own
        /// dictionary. UserMetrics code fills exactly one operation per instance.
        /// </summary>
        class _UserOperations : LgJsonDictionary
        {
            public _UserOperations()
                : base()
            { }

            // Overhead
            public string Token
            {
                get
                {
                    return this.GetValue<string>("$token", string.Empty);
                }
                set
                {
                    this.SetValue<string>("$token", value);
                }
            }

            public string UniqueId
            {
                get
                {
                    return this.GetValue<string>("$distinct_id", string.Empty);
                }
                set
                {
                    this.SetValue<string>("$distinct_id", value);
                }
            }

            public LgJsonDictionary SetData
            {
                get
                {
                    return this.GetNode<LgJsonDictionary>("$set");
                }
                set
                {
                    this.SetNode("$set", value);
                }
            }

            public LgJsonDictionary SetOnceData
            {
                get
                {
                    return this.GetNode<LgJsonDictionary>("$set_once");
                }
                set
                {
                    this.SetNode("$set_once", value);
                }
            }

            public LgJsonDictionary AddData
            {
                get
                {
                    return this.GetNode<LgJsonDictionary>("$add");
                }
                set
                {
                    this.SetNode("$add", value);
                }
            }

            public RevenueTransaction AddRevenue
            {
                get
                {
                    return this.GetNode<RevenueTransaction>("$append");
                }
                set
                {
                    this.SetNode("$append", value);
                }
            }

            /// <summary>
            /// Builds a node with CREATABLE permission and sets the token and id, so the caller
            /// only needs to fill in one operation.
            /// </summary>
            public static _UserOperations Create(string unqiueId, string token)
            {
                _UserOperations retVal = LgJsonNode.Create<_UserOperations>(LgJsonNode.Permissions.CREATABLE);
                retVal.Token = token;
                retVal.UniqueId = unqiueId;
                return retVal;
            }
        }

        /// <summary>
        /// The value placed under "$append". It holds a "$transactions" node with a time and an
        /// amount.
        /// </summary>
        public class RevenueTransaction : LgJsonDictionary
        {
            public RevenueTransaction()
                : base()
            { }

            LgJsonDictionary Transaction
            {
                get
                {
                    return this.GetNode<LgJsonDictionary>("$transactions");
                }
                set
                {
                    this.SetNode("$transactions", value);
                }
            }

            public void CreateTransaction(float amount)
            {
                // Std output "2012-09-28T19:03:39"
                Transaction.SetValue<string>("$time", DateTime.UtcNow.ToString("s"));
                // The time uses the sortable "s" format of DateTime.UtcNow. The amount is written
                // as a float.
                Transaction.SetValue<float>("$amount", amount);
            }
        }

        /// <summary>
        /// Form fields for one POST. The asserts expect non-null IConvertible values, because
        /// Post.EnterState turns values that are not strings or byte arrays into strings with
        /// ToString.
        /// </summary>
        class HttpPayload : Dictionary<string, object>
        {
            public HttpPayload()
                : base()
            { }

            public void SetParameter(string key, object value)
            {
                LgBaseClass.DebugAssert(value != null, "Value is null, this is not cool.", 2);
                LgBaseClass.DebugAssert(value is IConvertible, "Expecting basic type as payload data", 2);
                // Overwrites an existing key instead of throwing as Dictionary.Add would, so
                // setting a parameter twice keeps the last value.
                if (ContainsKey(key))
                {
                    this[key] = value;
                }
                else
                {
                    Add(key, value);
                }
            }
            
            public static HttpPayload Create()
            {
                return new HttpPayload();
            }
        }

        /// <summary>
        /// Idle polling state. Every return from Post builds a new instance, so EnterState runs
        /// again and both timers restart from the current time.
        /// </summary>
        class WorkingState : LgFsmState<LgMetricsManagerImpementation>
        {
            /// <summary>
            /// Seconds between time-based posts, read from the "MixpanelPostInterval" param with a
            /// default of 3.
            /// </summary>
            double updateInterval;

            double lastEventPostTime;
            double lastUserMetricsTime;

            int maxBatchSize;
            
            protected override void EnterState()
            {
                base.EnterState();
                // Params are read on each entry into the state, so changing them takes effect
                // after the next post completes.
                updateInterval = Core.GetParams().GetValue<double>("MixpanelPostInterval", 3);
                maxBatchSize = Core.GetParams().GetValue<int>("MixpanelMaxBatchSize", 30);
                lastEventPostTime = LgDateTime.GetSecondsFromEpoch();
                lastUserMetricsTime = LgDateTime.GetSecondsFromEpoch();
            }

            protected override void FrameUpdate()
            {
                bool bShouldSetupEvents = false;
                // A batch goes out once the interval has passed and at least one event is queued,
                // or earlier if the queue reaches maxBatchSize. For example, with defaults of 3
                // and 30, one event waits 3 seconds, while 30 events go on the next frame.
                if(lastEventPostTime + updateInterval <= LgDateTime.GetSecondsFromEpoch())
                {
                    if(parentFsm._PendingEventsSerialized.Count > 0)
                    {
                        bShouldSetupEvents = true;
                    }
                }
                else if(parentFsm._PendingEventsSerialized.Count >= maxBatchSize)
                {
                    bShouldSetupEvents = true;
                }

                // Swapping to Post ends this instance. The timer update after the swap is
                // overwritten when the next WorkingState enters.
                if (bShouldSetupEvents)
                {
                    LgBaseClass.DebugAssert(!string.IsNullOrEmpty(parentFsm._UniqueId), "No unique id set!", 2);
                    // Spin State to Set Events Payloads
                    SwapState(new Post(_MIXPANEL_API_ENDPOINT, CreateEventsBatch()));
                    lastEventPostTime = LgDateTime.GetSecondsFromEpoch();
                }
                // Events take priority: user metrics are considered only on frames where no event
                // batch was started, and at most one Post runs at a time.
                if (!bShouldSetupEvents)
                {
                    bool bShouldSetupUserMetrics = false;
                    if (lastUserMetricsTime + updateInterval <= LgDateTime.GetSecondsFromEpoch())
                    {
                        if (parentFsm._PendingUserMetricsSerialized.Count > 0)
                        {
                            bShouldSetupUserMetrics = true;
                        }
                    }
                    else if (parentFsm._PendingUserMetricsSerialized.Count >= maxBatchSize)
                    {
                        bShouldSetupUserMetrics = true;
                    }

                    if (bShouldSetupUserMetrics)
                    {
                        SwapState(new Post(_MIXPANEL_ENGAGE_ENDPOINT, CreateUserMetricsBatch()));
                        lastUserMetricsTime = LgDateTime.GetSecondsFromEpoch();
                    }
                }
            }

            /// <summary>
            /// Builds one JSON array of up to maxBatchSize queued events. Each event gets the super
            /// properties inserted inside its properties object, and the array is then wrapped as a
            /// form payload. Events are removed from the queue here, before the post is sent.
            /// </summary>
            HttpPayload CreateEventsBatch()
            {
                // cache serialized version of the superproperties as they will be a common
                // element across  multiple calls and dont change after initialization
                if (string.IsNullOrEmpty(parentFsm._SuperPropertiesSerialized) &&
                    parentFsm._SuperProperties.Count > 0)
                {
                    var rawString = parentFsm._SuperProperties.Serialize();
                    // Removes the outer braces so the text can be inserted among another object's
                    // keys. For example, {"token":"t","a":1} becomes "token":"t","a":1.
                    rawString = rawString.Substring(1, rawString.Length - 2);
                    parentFsm._SuperPropertiesSerialized = rawString;
                }

                string eventString = "[";

                
                // Stops at maxBatchSize even when more events are queued. For example, with 40
                // pending and a limit of 30, 30 are sent and 10 stay for the next post.
                for (int i = 0; i < maxBatchSize; ++i)
                {
                    var eventSerial = parentFsm._PendingEventsSerialized.Dequeue();
                    // The first "time" text in the event is taken as the start of a properties
                    // key, because TrackEvent always writes "time" into the properties.
                    var timeKey = "\"time\"";
                    int timeIndex = eventSerial.IndexOf(timeKey);
                    var before = eventSerial.Substring(0, timeIndex);
                    var after = eventSerial.Substring(timeIndex);
                    // For example, {"event":"E","properties":{"time":5}} becomes
                    // {"event":"E","properties":{<super properties>,"time":5}}.
                    eventString += before + parentFsm._SuperPropertiesSerialized + "," + after;

                    // Breaking here, before the separator is added, avoids a trailing comma when
                    // the queue runs out first.
                    if (parentFsm._PendingEventsSerialized.Count == 0)
                    {
                        break;
                    }

                    eventString += ",";
                }

                // Removes the comma left behind when the loop ended by reaching maxBatchSize
                // rather than by emptying the queue.
                eventString = eventString.TrimEnd(',');

                eventString += "]";
                return CreateForm(eventString);
            }

            /// <summary>
            /// Joins queued engage operations as they are into a JSON array of at most maxBatchSize
            /// items. They need no splicing, because each one already carries its own token and id.
            /// </summary>
            HttpPayload CreateUserMetricsBatch()
            {
                string eventString = "[";
                for (int i = 0; i < maxBatchSize; ++i)
                {
                    var eventSerial = parentFsm._PendingUserMetricsSerialized.Dequeue();
                    eventString += eventSerial;

                    if (parentFsm._PendingUserMetricsSerialized.Count == 0)
                    {
                        break;
                    }

                    eventString += ",";
                }

                eventString = eventString.TrimEnd(',');

                eventString += "]";
                return CreateForm(eventString);
            }

            /// <summary>
            /// The JSON array is sent as a base64 "data" form field, with "ip" set to 1. The
            /// "verbose" field is added only in debug builds.
            /// </summary>
            HttpPayload CreateForm(string dataString)
            {
                var payload = HttpPayload.Create();
                string compressedString;
                LgCompressor.EncodeBase64(dataString, out compressedString);
                payload.SetParameter("data", compressedString);
                payload.SetParameter("ip", 1);

                if (LgBaseClass.IsDebug())
                {
                    payload.SetParameter("verbose", 1);
                }

                return payload;
            }
        }

        /// <summary>
        /// Sends one prepared batch. On a transport failure it keeps resending the same request,
        /// and on an HTTP success it returns to a new WorkingState. A batch is never put back in
        /// the queue, so a status-0 answer or going offline loses its events.
        /// </summary>
        class Post : LgFsmState<LgMetricsManagerImpementation>
        {
            string Url;
            HttpPayload Payload;
            LgWww www;

            int reqId;
            int failureCount;

            public Post(string url, HttpPayload payload)
            {
                Url = url;
                Payload = payload;
            }

            protected override void EnterState()
            {
                base.EnterState();
                // Reset on every entry. Each batch gets its own full set of retries.
                failureCount = 0;

                www = HttpManager.CreateRequest(Url, WwwVerb.POST, ILgHttpManager.RequestEngine.WwwUnity);

                // Strings and byte arrays become form fields directly. Other values are converted
                // with ToString, so ip 1 is sent as "1".
                foreach (var pair in Payload)
                {
                    if (pair.Value is string)
                    {
                        www.AddField(pair.Key, pair.Value as string);
                    }
                    else if (pair.Value is byte[])
                    {
                        www.AddField(pair.Key, pair.Value as byte[]);
                    }
                    else
                    {
                        var stringValue = pair.Value.ToString();
                        www.AddField(pair.Key, stringValue);
                    }
                }
                // Registered before the request is serviced, so the completion message cannot
                // arrive before a handler exists.
                AddMessageHandler<LgFsmMessages.HttpManagerMessages.RequestComplete>(ResponseHandler);

                // The relay request wraps the fully built request, so it must come after all the
                // fields are added.
                if(parentFsm._bUseRelayServer)
                {
                    www = HttpManager.CreateRelayRequest(www);
                }

                reqId = HttpManager.ServiceRequest(parentFsm.InstanceId, www, 100000);
            }

            void ResponseHandler(LgFsmMessages.HttpManagerMessages.RequestComplete m)
            {
                // Completion messages for other requests reach this handler too. Only the id of
                // the latest send or resend is accepted.
                if (m.RequestId == reqId)
                {
                    if (www.IsSuccess())
                    {
                        // Mixpanel returns a result in the payload, 1 is ok, 0 is bad
                        // The payload has some error messages to page people to
                        if (www.TextResultString.Contains("\"status\": 0"))
                        {
                            // An HTTP success whose body holds "status": 0 is counted as an error
                            // and logged together with the payload, but it is not retried.
                            LgBaseClass.LogError("Failed to post data to mixpanel: " + www.TextResultString +
                                "\n" + LgJsonNode.SerializeDictionary(Payload));
                            parentFsm._ErrorCount++;
                        }

                        SwapState(new WorkingState());
                    }
                    else
                    {
                        LgBaseClass.LogError("Error posting to mixpanel: " + www.ErrorString);

                        // After delaying frame updates by 5, TryAgain becomes the frame handler,
                        // so the resend happens on a later update rather than inside this
                        // callback.
                        this.DelayFrameUpdate(5);
                        SetFrameUpdateHandler(TryAgain);
                    }
                }
            }

            /// <summary>
            /// Counts one failure and either resends the same request or, after more than
            /// _ERROR_POINT failures, takes metrics offline and adds one to the error count.
            /// </summary>
            void TryAgain()
            {
                failureCount++;
                if (failureCount > _ERROR_POINT)
                {
                    parentFsm._ErrorCount++;
                    SwapState(new OfflineState());
                }
                else
                {
                    reqId = HttpManager.ServiceRequest(parentFsm.InstanceId, www, 100000);
                    // Removing the handler makes TryAgain run once per failure. The next
                    // ResponseHandler failure installs it again.
                    SetFrameUpdateHandler(null);
                }
            }
        }

        /// <summary>
        /// Terminal state. No transition out of it appears here, and entering it stops event
        /// tracking for the rest of the manager's life.
        /// </summary>
        class OfflineState : LgFsmState<LgMetricsManagerImpementation>
        {
            protected override void EnterState()
            {
                base.EnterState();
                // Checked in TrackEvent, so events recorded after this point are discarded instead
                // of queued.
                parentFsm._bStopReporting = true;
                LgBaseClass.LogError("Mixpanel critical failure, going to offline state");
            }
        }
    }
}
