/*
 * Defines a fixed set of tracing levels, each pairing a display name with a TraceEventType. The
 * constructor is private, so the four static fields are the only instances and can be compared by
 * reference.
 */
using System.Diagnostics;

namespace CloudConnector.Domain {
    public class TracingLevel {
        /// <summary>
        /// None is paired with Critical, the most severe event type.
        /// </summary>
        public static readonly TracingLevel None = new TracingLevel("None", TraceEventType.Critical);
        public static readonly TracingLevel Information = new TracingLevel("Information", TraceEventType.Information);
        public static readonly TracingLevel Warning = new TracingLevel("Warning", TraceEventType.Warning);
        public static readonly TracingLevel Error = new TracingLevel("Error", TraceEventType.Error);

        public readonly string Level;
        public readonly TraceEventType TraceEventType;


        private TracingLevel(string level, TraceEventType type) {
            Level = level;
            TraceEventType = type;
        }

        public override string ToString() {
            return Level;
        }

        /// <summary>
        /// Matching ignores case, so "warning" gives Warning; null or any other text gives None.
        /// </summary>
        public static TracingLevel GetTracingLevel(string level) {
            if (level == null) {
                return None;
            }
            switch (level.ToUpperInvariant()) {
            case "INFORMATION":
                return Information;
            case "WARNING":
                return Warning;
            case "ERROR":
                return Error;
            default:
                return None;
            }
        }
    }
}
