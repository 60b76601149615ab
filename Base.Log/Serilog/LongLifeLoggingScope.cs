/*
 * Extends DynamicLoggingScope so every pushed property is also kept in a dictionary keyed by
 * property name. The dictionary lives until disposal, which turns logging off, detaches the
 * handler and drops the stored entries.
 */
using Serilog;
using Serilog.Context;
using Serilog.Core;
using System.Collections.Generic;

namespace Base.Log.Serilog
{
    /// <summary>
    /// this will add all pushed percriteria to the context in dictionary property <see cref="LongLifeLoggingScope.properties"/>.
    /// </summary>
    public class LongLifeLoggingScope : DynamicLoggingScope
    {
        protected Dictionary<string, ProperyPushedEventArgs> properties = new Dictionary<string, ProperyPushedEventArgs>();

        internal LongLifeLoggingScope() : base()
        {
            this.ProperyPushed += LongLifeLoggingScope_ProperyPushed;
        }

        private void LongLifeLoggingScope_ProperyPushed(object? sender, ProperyPushedEventArgs e)
        {
            // Indexer assignment rather than Add, so pushing the same key twice keeps only the
            // latest event args instead of throwing.
            properties[e.KeyName] = e;
        }

        protected override void Dispose(bool disposing)
        {
            this.IsLoggingEnabled = false;
            if (disposing)
            {
                this.ProperyPushed -= this.LongLifeLoggingScope_ProperyPushed;
                properties.Clear();
                properties = null;
            }
            base.Dispose(disposing);
        }
    }
}
