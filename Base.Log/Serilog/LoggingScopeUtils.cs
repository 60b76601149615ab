/*
 * Exposes one generic method that turns any value into JSON text, used by property builders when
 * serializing.
 */
using Base.Support;
using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Base.Log.Serilog
{
    public static class LoggingScopeUtils
    {
        public static string ConvertToJson<TValue>(TValue value)
        {
            return value.ConvertToJsonOrEmptyString();
        }
    }
}
