/*
 * Carries optional context for a log call: the LogProperties bag and three typed IDs marked
 * obsolete.
 */
using System;
using System.Collections.Generic;

namespace Base.Log
{
    /// <summary>
    /// Allow You To Implement More Properties...
    /// </summary>
    public class LogAdditionalData
    {
        /// <summary>
        /// DBLogger writes these three IDs, as strings, into log4net's LogicalThreadContext.
        /// </summary>
        [Obsolete("Use LogProperties instead")]
        public Guid? RequestID { get;  set; }
        [Obsolete("Use LogProperties instead")]
        public long? VisitID { get; set; }
        [Obsolete("Use LogProperties instead")]
        public long? EntityID { get; set; }
        public Dictionary<string, object> LogProperties { get; set; }

        public LogAdditionalData() : this(new Dictionary<string, object>()) { }

        public LogAdditionalData(Dictionary<string, object> properties)
        {
            // A null argument becomes an empty dictionary, so LogProperties starts non-null.
            LogProperties = properties ?? new Dictionary<string, object>();
        }
    }
}
