/*
 * Times named code sections with Unity's real-time clock. StartSample records a start time for a
 * name, and EndSample moves the elapsed seconds into a totals dictionary, adding them to any
 * earlier total for that name. A name must be ended before it can be started again. Totals can be
 * read one at a time, listed by name, or serialized as JSON. Reset empties both dictionaries,
 * while Destroy also discards them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Simple class which can be used for measuring time using
    /// key based dictionary styles.
    ///
    /// ONLY able to measure sections of code deterministically.
    /// </summary>
    public class LgCodeProfiler : LgBaseClass
    {
        /// <summary>
        /// Start times by name, kept only while a sample is open.
        /// </summary>
        Dictionary<string, float> _StartedSamples = null;
        /// <summary>
        /// Accumulated elapsed seconds by name, kept until Reset or Destroy.
        /// </summary>
        Dictionary<string, float> _MeasuredSamples = null;

        public LgCodeProfiler()
            : base()
        {
            _StartedSamples = new Dictionary<string, float>();
            _MeasuredSamples = new Dictionary<string, float>();
        }

        public void Destroy()
        {
            _StartedSamples.Clear();
            _MeasuredSamples.Clear();

            _StartedSamples = null;
            _MeasuredSamples = null;
        }

        public bool Exists(string name)
        {
            return _StartedSamples.ContainsKey(name);
        }

        public void StartSample(string name)
        {
            DebugAssert(!_StartedSamples.ContainsKey(name), "Missmatched start/stop to StartSample, or name used more than once!", 2);
            _StartedSamples.Add(name, Time.realtimeSinceStartup);
        }

        public void EndSample(string name)
        {
            // Reading the clock before the assert keeps the assert's own cost out of the
            // measurement.
            float end_time = Time.realtimeSinceStartup;
            DebugAssert(_StartedSamples.ContainsKey(name), "Missmatched start/stop to EndSample, or name used more than once!", 2);
            float elapsed = end_time - _StartedSamples[name];

            // Dropping the start entry lets the same name be started again later.
            _StartedSamples.Remove(name);

            //this extra bit is to cope with recursion.
            if (_MeasuredSamples.ContainsKey(name))
            {
                // Repeated samples add up, so 0.2 s followed by 0.3 s stores 0.5 s for that name.
                elapsed += _MeasuredSamples[name];
                _MeasuredSamples.Remove(name);
            }
            _MeasuredSamples.Add(name, elapsed);
        }

        public float GetSample(string name)
        {
            DebugAssert(_MeasuredSamples.ContainsKey(name), "Sample was not taken for key: " + name, 2);
            return _MeasuredSamples[name];
        }

        public string PrintResults()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (KeyValuePair<string, float> pair in _MeasuredSamples)
            {
                dict.Add(pair.Key, pair.Value);
            }
            // The values are copied into an object dictionary so the JSON builder can take them.
            return LgJsonNode.CreateFromJson<LgJsonDictionary>(dict, LgJsonNode.Permissions.READONLY).Serialize();
        }

        public string[] GetSampleNames()
        {
            string[] names = new string[_MeasuredSamples.Count];
            _MeasuredSamples.Keys.CopyTo(names, 0);
            return names;
        }

        public void Reset()
        {
            _StartedSamples.Clear();
            _MeasuredSamples.Clear();
        }
    }
}
