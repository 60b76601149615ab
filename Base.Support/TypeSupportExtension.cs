/*
 * Extension methods that turn strings into numbers, and objects into JSON text, without throwing.
 * Each falls back to null, zero or an empty string when conversion fails.
 */
using Base.Support;
using Newtonsoft.Json;
using System;

namespace Base.Support
{
    public static class TypeSupportExtension
    {
        /// <summary>
        /// With reference loops ignored, Json.NET skips a property that points back to an object
        /// already being written, instead of throwing.
        /// </summary>
        private static JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// TryParse uses the current culture. Null, empty, "12.5" and an out-of-range value such as
        /// "3000000000" all give null.
        /// </summary>
        public static int? ParseToIntOrNull(this string value)
        {
            if (Int32.TryParse(value, out int result))
                return result;

            return null;

        }

        /// <summary>
        /// Returns 0 on failure, so a failed parse cannot be told apart from a real "0".
        /// </summary>
        public static int ParseToIntOrDefault(this string value)
        {
            if (Int32.TryParse(value, out int result))
                return result;

            return 0;

        }

        /// <summary>
        /// "3000000000" parses here, while the int version rejects it.
        /// </summary>
        public static long? ParseToLongOrNull(this string value)
        {
            if (long.TryParse(value, out long result))
                return result;

            return null;

        }

        public static long ParseToLongOrDefault(this string value)
        {
            if (long.TryParse(value, out long result))
                return result;

            return 0;

        }

        public static string ConvertToJsonOrEmptyString<TValue>(this TValue value)
        {
            try
            {
                // For reference and nullable types, a null value returns an empty string instead
                // of the JSON text "null". For other value types default(TValue) is not null, so
                // the check is skipped.
                if (default(TValue) == null && value == null)
                    return string.Empty;

                var result = JsonConvert.SerializeObject(value, _settings);

                return result;
            }
            catch (Exception)
            {
                // Serialization exceptions are swallowed, so an empty string can mean either null
                // input or a failure.
                return string.Empty;
            }

        }
    }
}
