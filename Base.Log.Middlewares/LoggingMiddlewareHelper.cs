using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using System.Text;

namespace Base.Log.Middlewares
{
    /// <summary>
    /// Header names are lowercased before the lookup in toskip, so every entry here must be
    /// lowercase. A matching header is left out of the logged text.
    /// </summary>
    public static class LoggingMiddlewareHelper {

        public static readonly string[] toskip =  { "authentication", "appauthentication", "authorization", "cookie", "headerauth" };

        /// <summary>
        /// Each pair becomes "{Key: v1, v2}", and pairs are joined by a comma and a newline. For
        /// example, Accept with values a and b gives "{Accept: a, b}". An empty dictionary gives an
        /// empty string.
        /// </summary>
        public static string FormatRequestParams(IDictionary<string, object?> headers) {

            return string.Join("," + Environment.NewLine,
                    from kvp in headers
                    select $"{{{kvp.Key}: {string.Join(", ", kvp.Value)}}}");

        }

        public static string GetBasePath(HttpContext context) {

            var request = context.Request;
            var basePath = $"{request.Scheme}://{request.Host}{request.PathBase}";
            return basePath;
        }

        public static string FormatHeaders(IHeaderDictionary headers)
        {
            return string.Join("," + Environment.NewLine,
                    from kvp in headers
                    where !toskip.Contains(kvp.Key.ToLower())
                    select $"{{{kvp.Key}: {string.Join(", ", kvp.Value)}}}");

        }

        /// <summary>
        /// Same format as FormatHeaders, but no keys are skipped.
        /// </summary>
        public  static string FormatQueryString(IQueryCollection? headers) {
            return string.Join("," + Environment.NewLine,
                    from kvp in headers
                    select $"{{{kvp.Key}: {string.Join(", ", kvp.Value)}}}");
        }


        /// <summary>
        /// Reads at most HttpBodyMaxLength characters as UTF-8. Buffering and rewinding to position
        /// 0 before and after the read let later middleware read the whole body again.
        /// </summary>
        public static async Task<string?> ReadBodyFromContextAsync(HttpContext context)
        {

            IConfiguration? configuration = context.RequestServices.GetRequiredService<IConfiguration>();

            context.Request.EnableBuffering();

            // Leave the body open so the next middleware can read it.
            using var reader = new StreamReader(
                context.Request.Body,
                encoding: Encoding.UTF8,
                detectEncodingFromByteOrderMarks: false,
                bufferSize: 1024,//big enough
                leaveOpen: true);//to leave the stream open

            // Defaults to 1024 when the key is missing. A value of 0 reads nothing and returns an
            // empty string.
            int maxBodyLength = configuration.GetValue<int>(LoggingConstants.HttpBodyMaxLength_ConfigKey, 1024);

            context.Request.Body.Position = 0; // Ensure we are at position 0


            var buffer = new Char[maxBodyLength];
            var n = await reader.ReadBlockAsync(buffer, 0, maxBodyLength);

            // The result holds only the n characters actually read, so a body shorter than the
            // limit carries no trailing NUL characters.
            char[] result = new char[n];
            Array.Copy(buffer, result, n);
            var body = string.Concat(result);
            context.Request.Body.Position = 0;

            if (body is not null && body.Length == 0) return string.Empty;
            return body;
        }



        /// <summary>
        /// RawTarget keeps the query string and Path does not. Request.Path is used when the
        /// feature is absent or gives an empty value.
        /// </summary>
        public static string GetPath(HttpContext httpContext, bool includeQueryInRequestPath)
        {
            var path = includeQueryInRequestPath
                ? httpContext.Features.Get<IHttpRequestFeature>()?.RawTarget
                : httpContext.Features.Get<IHttpRequestFeature>()?.Path;

            // Duplicated code from AspNetCore logger from Microsoft
            // https://github.com/dotnet/aspnetcore/blob/main/src/Hosting/Hosting/src/Internal/HostingRequestFinishedLog.cs
            if (string.IsNullOrEmpty(path))
            {
                path = httpContext.Request.Path.ToString();
            }

            return path;
        }
    }
}
