using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base;
using System.Diagnostics;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;


namespace Telbevex.Base
{
    /// <summary>
    /// Debug breadcrumb for a routed call: messages, timestamps, results and elapsed time.
    /// </summary>
    public class TrafficRouterCallInfo
    {
        /// <summary>
        /// Text values carried in a <see cref="TrafficRouterCallInfo"/> breadcrumb that begin with
        /// this prefix are explicit user-context notes.
        /// </summary>
        public const string UserNoticePrefix = "user-notice: ";

        public string caller { get; set; }

        public int duplicatePayloadId { get; set; }

        /// <summary>
        /// Elapsed milliseconds from construction to Stop().
        /// </summary>
        public long elapsed { get; set; }

        public bool exceptionEncountered { get; set; }

        public List<string> msgs { get; set; }

        public List<Tuple2_DoubleString> timestamps { get; set; }

        public int result_int { get; set; }

        public List<int> result_ints { get; set; } = null;

        public string result_str { get; set; }

        /// <summary>
        /// Timer started at construction so the breadcrumb's elapsed reflects the full call duration.
        /// </summary>
        private Stopwatch timer { get; set; }

        /// <summary>
        /// Optional live timestamp sink. When set, each recorded timestamp is also sent here
        /// with its delta and label.
        /// </summary>
        [JsonIgnore] public Action<double, string> OnTimestamp { get; set; }

        /// <summary>
        /// Global timestamping switch. Set to true to collect timestamps; false to skip.
        /// </summary>
        [JsonIgnore] public bool timestamp_enabled { get; set; } = true;

        /// <summary>
        /// Label stack for timestamps. The most recently added prefix is prepended to each timestamp,
        /// giving contextual labels like "QueryByTime: Received data".
        /// </summary>
        [JsonIgnore] public List<string> timestamp_pfx { get; set; } = new List<string>();

        // Timestamp baseline: the last recorded timestamp value. Each new timestamp is
        // recorded as (currentElapsed - _baselineTimestampElapsed), then the baselineTimestampElapsed
        // updates to Current elapsed.
        private double _baselineTimestampElapsed;

        public TrafficRouterCallInfo(string caller)
        {
            // The lists start empty rather than null, so AppendAndUpdate and AddTimestamp can add
            // to them without checks.
            this.msgs = new List<string>();
            this.timestamps = new List<Tuple2_DoubleString>();
            this.caller = caller;
            timer = new Stopwatch();
            timer.Start();
            // The first timestamp entry is always a zero-delta entry labelled with the caller, and
            // it sets the baseline at the start of the call.
            SetBaselineTimestamp(caller);
        }

        /// <summary>
        /// Add a named timestamp capturing time since the last baseline.
        /// If timestamp_pfx has entries, the most recent prefix is prepended as a contextual label.
        /// </summary>
        public void AddTimestamp(string msg) {
            // Global switch — skip all timestamping if disabled
            if (!timestamp_enabled) {
                return;
            }

            // With no prefix on the stack the label is the message alone.
            string ctx = "";
            if (timestamp_pfx != null && timestamp_pfx.Count > 0) {
                ctx = timestamp_pfx.Last() + ": ";
            }

            double currentElapsed = GetElapsed();
            // Each entry holds the time since the previous entry, not since construction: with
            // marks at 40 ms and 65 ms the second entry records 25.
            double deltaTimestamp = currentElapsed - _baselineTimestampElapsed;

            timestamps.Add(new Tuple2_DoubleString(deltaTimestamp, ctx + msg));
            // The baseline moves forward only after the entry is stored, so each delta covers one
            // step.
            _baselineTimestampElapsed = currentElapsed;
            // Exceptions from the live sink are swallowed so that a bad listener cannot break the
            // call it is timing.
            if (OnTimestamp != null) {
                try {
                    OnTimestamp(deltaTimestamp, ctx + msg);
                }
                catch {
                }
            }
            try {
                Console.WriteLine(msg);
            }
            catch {
            }
        }

        /// <summary>
        /// Copies another callinfo's breadcrumbs and response fields into this callinfo.
        /// </summary>
        public void AppendAndUpdate(TrafficRouterCallInfo callinfo) {
            if (callinfo == null) {
                return;
            }

            // Breadcrumbs add up, but the result fields below are overwritten by the other
            // callinfo's values, even when those are zero or null.
            msgs.AddRange(callinfo.msgs);
            timestamps.AddRange(callinfo.timestamps);
            // An error in either callinfo keeps the merged one marked as failed.
            exceptionEncountered = exceptionEncountered || callinfo.exceptionEncountered;
            result_int = callinfo.result_int;
            result_ints = callinfo.result_ints;
            result_str = callinfo.result_str;
            duplicatePayloadId = callinfo.duplicatePayloadId;
        }

        /// <summary>
        /// Update timestamp baseline and record when it happened
        /// </summary>
        public void SetBaselineTimestamp(string msg) {
            // Record a zero entry for the baseline
            timestamps.Add(new Tuple2_DoubleString(0, msg));
            // Unlike AddTimestamp, this records no delta; it only moves the baseline to now.
            _baselineTimestampElapsed = GetElapsed();
        }

        /// <summary>
        /// After Stop() the timer is null, so calling this, AddTimestamp or SetBaselineTimestamp
        /// afterwards throws.
        /// </summary>
        public long GetElapsed() {
            return timer.ElapsedMilliseconds;
        }

        public string GetTimestampsOutput() {
            StringBuilder sb = new StringBuilder();
            foreach (var t in timestamps) {
                sb.AppendLine($"{t.Item2} took {t.Item1}ms");
            }

            return sb.ToString();
        }

        public void SetException(Exception ex) {
            if (ex != null) {
                exceptionEncountered = true;
                if (ex.StackTrace != null) {
                    // The stack trace is cut to its first 255 characters; the full text still goes
                    // in through ex.ToString() below.
                    msgs.Add(ex.StackTrace.Substring(0, Math.Min(ex.StackTrace.Length, 255)));
                }
                msgs.Add("Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Stop is idempotent: a second call returns early and keeps the first elapsed value.
        /// </summary>
        public void Stop() {
            if (timer == null) {
                return;
            }

            // Elapsed stays 0 until Stop is called, so ToString and the JSON report 0 ms for a
            // call that was never stopped.
            elapsed = timer.ElapsedMilliseconds;
            timer.Stop();
            timer = null;
        }

        public override string ToString() {
            if (exceptionEncountered) {
                // Messages show only for failed calls; a successful call reports just its
                // duration.
                return $"Call encountered an error and took {elapsed} ms. " + string.Join(". ", msgs);
            }
            else {
                return $"Call was successful and took {elapsed} ms. ";
            }
        }

        public string SerializeToJson() {
            JsonSerializer serializer = new JsonSerializer();
            StringBuilder sb = new StringBuilder();
            using (var stringWriter = new StringWriter(sb)) {
                using (JsonWriter writer = new JsonTextWriter(stringWriter)) {
                    // Members marked with JsonIgnore, such as the sink, the switch and the prefix
                    // stack, are left out of the JSON.
                    serializer.Serialize(writer, this);
                }
            }
            return sb.ToString();
        }

        public void SerializeToPath(string path) {
            JsonSerializer serializer = new JsonSerializer();
            // StreamWriter overwrites any existing file at this path.
            using (StreamWriter writer = new StreamWriter(path)) {
                using (JsonWriter jsonWriter = new JsonTextWriter(writer)) {
                    serializer.Serialize(jsonWriter, this);
                }
            }
        }
    }

    public static class ZipHelpers
    {
        /// <summary>
        /// Only the first entry in the archive is written out; any further entries are ignored.
        /// </summary>
        public static void UnzipToFile(byte[] zipped, string fullFileName) {
            byte[] buffer = new byte[4096];
            var s = new ZipInputStream(new MemoryStream(zipped));
            var entry = s.GetNextEntry();
            using (FileStream output = File.Create(fullFileName)) {
                ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(s, output, buffer);
            }
        }
        /// <summary>
        /// Unzip from compressed bytes to uncompressed bytes.
        /// </summary>
        public static byte[] UnzipToBytes(byte[] zipped) {
            byte[] decompressed;
            byte[] buffer = new byte[4096];
            using (var compressedStream = new MemoryStream(zipped)) {
                using (var s = new ZipInputStream(compressedStream)) {
                    // As with UnzipToFile, only the first entry's bytes are returned.
                    var entry = s.GetNextEntry();
                    using var memoryStream = new MemoryStream();
                    ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(s, memoryStream, buffer);
                    decompressed = memoryStream.ToArray();
                }
            }
            return decompressed;
        }
    }
}
