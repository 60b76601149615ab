/*
 * Logs the start and end of each HTTP request when the logging config flag is on. It builds a
 * per-request ILoggingPropagationInfo from incoming headers, cookies and the auth token.
 * InvokeAsync resolves its services from RequestServices, then fills that info in a fixed order:
 * correlation id, service order, caller, call path, trace counter, request details, user, client
 * name, and log- prefixed cookies and headers. Along the way it rewrites some request headers so
 * downstream calls carry updated values. The end-of-request log and timing headers are registered
 * through Response.OnStarting, so they run when response headers are first sent. Failures inside
 * the setup block are logged as warnings and do not stop the pipeline.
 */
using Base.Log.Enums;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using Security.BL.Tokens;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Base.Log.Middlewares;
using Base.Repository.User;
using System.Linq;
using Base.Support;
using Microsoft.Extensions.Primitives;

namespace Base.Log.Middlewares
{
    /// <summary>
    /// Resolves its dependencies per request from context.RequestServices instead of the
    /// constructor, so it can use the scoped ILoggingPropagationInfo inside a middleware that is
    /// built once.
    /// </summary>
    public class LoggingMiddleware
    {
        private readonly RequestDelegate _next;
        public LoggingMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // ! never use try catch over _next.Invoke : it will prevent logging of the error . instead use invoke code in try catch in the body of it
            var configuration = context.RequestServices.GetRequiredService<IConfiguration>();
            // A missing key reads as false, so logging is off unless configured; when off, the
            // request goes straight to the next middleware and no header is touched.
            bool isLoggingEnabled = configuration.GetValue<bool>(LoggingConstants.EnableLogging_ConfigKey, false);
            if (!isLoggingEnabled)
            {
                await _next.Invoke(context);
                return;
            }

             // Started before any setup work, so the reported total time covers this middleware's
             // own preparation plus downstream work up to the first response write.
             Stopwatch? watch = Stopwatch.StartNew();
            // The start ticks and the stopwatch are kept in HttpContext.Items so other code
            // handling the same request can read them.
            context.Items[LoggingConstants.RequestStartUtcTicks] = DateTimeOffset.UtcNow.UtcTicks;
            context.Items[LoggingConstants.ResponseTimeKey] = watch;
            var env = context.RequestServices.GetRequiredService<IWebHostEnvironment>();
            var serviceName = env.ApplicationName;

            ILogger<LoggingMiddleware> logger = context.RequestServices.GetRequiredService<ILogger<LoggingMiddleware>>();
            var loggingInfo = context.RequestServices.GetRequiredService<ILoggingPropagationInfo>();
            // Exposes the same scoped instance through HttpContext.Items for code that holds the
            // context but not the service provider.
            context.Items["ILoggingPropagationInfo"] = loggingInfo;

            try
            {
                // Tags this instance with the app name plus two random numbers written together;
                // for example, 4 and 27 give "MyApi_427". Each number is 1–99 because the upper
                // bound of Random.Next is exclusive.
                loggingInfo.AddOrUpdateProperty("UniqueServiceName", $"{serviceName}_{GetRandomNumber(1, 100)}{GetRandomNumber(1, 100)}");
                // Must run before ExtractingCorrelationIdHeader: when the header is missing, a new
                // GUID is written into the request headers, so the extraction below finds it.
                EnsureCorrelationIdHeaderExistance(context);

                // Increments the incoming order header, or sets it to 0, in the request headers.
                var fromServiceOrder = EnsureFromServiceOrder(context);

                var correlationId = ExtractingCorrelationIdHeader(context);
                loggingInfo.SetCorrelationId(correlationId);

                // Read before the path header is rewritten below; afterwards its last segment
                // would be this service itself rather than the caller.
                var serviceCaller = ExtractServiceCallerHeader(context, serviceName);
                loggingInfo.AddOrUpdateProperty("ServiceDirectCaller", serviceCaller);

                var serviceCallPath = ExtractServiceCallPathFromHeaders(context, serviceName);
                ////prepare the path that will be sent to the next service, but do not save it to loggingInfo , because we need current service not to be in the service path
                UpdateServiceCallPathWithCurrentServiceName(context, serviceName);
                // Stores the path as received, e.g. "A->B", while the request header now holds
                // "A->B->C" for service C.
                loggingInfo.SetServiceCallPath(serviceCallPath, serviceName);

                // A missing or non-numeric header yields 0.
                var traceLogsCounter = ExtractingTraceLogsCounter(context);
                loggingInfo.SetTraceLogCount(traceLogsCounter);

                // Each optional property below is gated by its own config flag, and GetValue<bool>
                // reads an absent flag as false.
                if (configuration.GetValue<bool>(LoggingConstants.LoggingKeys_EnableHttpRequestBodyLogging_ConfigKey))
                    loggingInfo.AddOrUpdateProperty("HttpRequestBody", await LoggingMiddlewareHelper.ReadBodyFromContextAsync(context));

                if (configuration.GetValue<bool>(LoggingConstants.LoggingKeys_EnableHttpRequestHeadersLogging_ConfigKey))
                    loggingInfo.AddOrUpdateProperty("HttpRequestHeaders", LoggingMiddlewareHelper.FormatHeaders(context.Request.Headers));

                loggingInfo.AddOrUpdateProperty("HttpRequestMethod", context.Request.Method);
                var requestPath = LoggingMiddlewareHelper.GetPath(context, false);
                loggingInfo.AddOrUpdateProperty("HttpRequestActualPath", requestPath);
                loggingInfo.AddOrUpdateProperty("HttpRequestQueryString", LoggingMiddlewareHelper.FormatQueryString(context.Request.Query));
                loggingInfo.AddOrUpdateProperty("HttpRequestSchema", context.Request.Scheme);
                loggingInfo.AddOrUpdateProperty("HttpRequestHost", context.Request.Host.ToString() ?? string.Empty);


                // True only when an AppAuthentication header is present; used as a property and to
                // skip UI network timing.
                var isAppAuthentication = IsAppAuthentication(context);
                loggingInfo.AddOrUpdateProperty("IsAppAuthentication", isAppAuthentication);

                NetworkTimeBetweenUIAndBackend(context, loggingInfo, logger, configuration, isAppAuthentication);

                // Empty when neither auth header exists; the token is still parsed for user info
                // even when token logging is off.
                string securityToken = ExtractTokenFromRequest(context);
                if (configuration.GetValue<bool>(LoggingConstants.LoggingKeys_EnableAuthenticationTokenLogging_ConfigKey))
                    loggingInfo.AddOrUpdateProperty("AuthenticationToken", securityToken);

                IUserInfo userInfo = TokenManager.ExtractUserInfo(securityToken);
                // A user counts as existing only when info was extracted and its UserId is
                // non-zero; otherwise UserName and full info fall back to empty.
                var isUserExist = (userInfo != null && userInfo.UserId != 0);

                if (configuration.GetValue<bool>(LoggingConstants.LoggingKeys_EnableUserNameLogging_ConfigKey))
                {
                    loggingInfo.AddOrUpdateProperty("UserName", isUserExist ? userInfo.UserName : string.Empty);
                    // UserId is logged as-is, so it can be 0 or null when no user was found.
                    loggingInfo.AddOrUpdateProperty("UserId", userInfo?.UserId);
                }

                if (configuration.GetValue<bool>(LoggingConstants.LoggingKeys_EnableUserFullInfoLogging_ConfigKey))
                    loggingInfo.AddOrUpdateProperty("UserFullInfo",
                        isUserExist ? userInfo.ConvertToJsonOrEmptyString() : string.Empty);

                // Cookies are processed before headers, so for the same log- name the header value
                // is applied last.
                EnrichWithClientName(context, loggingInfo);
                EnrichLogPropertiesInCookies(context, loggingInfo);
                EnrichLogPropertiesInHeaders(context, loggingInfo);
                AddStartCpuAndMemoryMetrics(context);

                // IsRequestStart is a structured property set to 1; the trace identifier is
                // concatenated into the template text itself.
                logger.LogInformation("Request started {IsRequestStart} - with id " + context.TraceIdentifier, 1);
                //IMP , NOTE: headers are not modifiable after first write to the body stream.
                context.Response.OnStarting((state) =>
                {
                    try
                    {
                        // The state is the HttpContext passed as the second argument to
                        // OnStarting.
                        var httpContext = (HttpContext)state;
                        // Stopping here measures time until headers are sent, the last point at
                        // which the timing header can still be added.
                        watch?.Stop();

                        // Any failure while adding these headers is caught below and logged as a
                        // warning instead of breaking the response.
                        httpContext.Response.Headers.Add(LoggingConstants.RequestTotalTimeHeader, new[] { watch?.ElapsedMilliseconds.ToString() });
                        // Returns this request's log count to the caller, pairing with the counter
                        // read from the same header on the way in.
                        httpContext.Response.Headers.Add(LoggingConstants.TraceLogsCounterHeaderName, new[] { loggingInfo.RequestLogsCount.ToString() });

                        var isSuccessResponse = IsSuccessStatusCode(httpContext.Response.StatusCode);

                        CPUMemoryUsage cpuMemoryUsage = GetCpuAndMemory(httpContext);


                        // Attached as a logging scope so each end-of-request entry carries the
                        // time, status and success fields.
                        var requestEndInfo = new Dictionary<string, object>
                        {
                            {"RequestTotalTime", watch?.ElapsedMilliseconds },
                            {"ResponseStatusCode", httpContext.Response.StatusCode},
                            {"ResponseStatusCodeText", httpContext.Response.StatusCode.ToString()},
                            {"IsSuccessResponse", isSuccessResponse },

                        };

                        // Recorded as 1 or 0 so it can be summed or averaged like a numeric
                        // metric.
                        loggingInfo.AddSimpleLoggingMetric("IsSuccessResponse", isSuccessResponse == true ? 1 : 0);
                        if (cpuMemoryUsage.IsDataAvailable)
                        {
                            loggingInfo.AddSimpleLoggingMetric("EstimatedCPU", cpuMemoryUsage.Cpu);
                            loggingInfo.AddSimpleLoggingMetric("EstimatedMemory", cpuMemoryUsage.Memory);
                            loggingInfo.AddSimpleLoggingMetric("EstimatedVirtualMemory", cpuMemoryUsage.VirtualMemory);
                        }



                        using (logger.BeginScope(requestEndInfo))
                        {
                            Debug.WriteLine($"total request time: {watch.ElapsedMilliseconds}");
                            // Cast to int, falling back to 0 when there is no stopwatch.
                            loggingInfo.AddSimpleLoggingMetric("RequestTotalTime", (int)(watch?.ElapsedMilliseconds ?? 0));
                            // A non-success status logs the end entry at Error level; for example,
                            // 500 gives "Request Failed" and 200 gives "Request Succeeded".
                            var level = isSuccessResponse ? LogLevel.Information : LogLevel.Error;
                            var title = level == LogLevel.Error ? "Request Failed" : "Request Succeeded";
                            logger.Log(level, $"{title} Request Total Time: ({{RequestTotalTime}}) ms , status code: ({{ResponseStatusCode}} {{ResponseStatusCodeText}})");

                            // The totals metric is built and logged only when metrics are enabled,
                            // and skipped when the info returns no metric.
                            if (configuration.GetValue<bool>(LoggingConstants.EnableMetrics_ConfigKey))
                            {
                                loggingInfo.AddRequestTotalsMetrics();
                                var metric = loggingInfo.GetRequestTotalsMetric();
                                if (metric != null)
                                    logger.LogInformation("Request Metric: {@Metric}", metric);
                            }

                            logger.LogInformation("Request ended {IsRequestEnd} - with id " + context.TraceIdentifier, 1);
                        } //end using for logging scope
                    }
                    catch (Exception ex)
                    {
                        // Swallowed after logging, so a logging failure does not keep the response
                        // from starting.
                        logger.LogWarning(ex, "failure while logging on the end of request/ on response start.");
                    }

                    return Task.CompletedTask;
                }, context);
            }
            catch (Exception ex)
            {
                // Setup errors go to debug output and the logger, and then the request still
                // proceeds to _next below.
                Debug.WriteLine("============= exception while preparing logging scope ===========");

                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
                logger.LogWarning(ex, "exception while preparing logging scope");
            }

            // Runs outside the try, so downstream exceptions propagate to outer handlers instead
            // of being caught here.
            await _next.Invoke(context);
        }

        #region private Methods


        private void AddStartCpuAndMemoryMetrics(HttpContext context)
        {
        }

        private static CPUMemoryUsage GetCpuAndMemory(HttpContext context)
        {
            return CPUMemoryUsage.Null;
        }

        /// <summary>
        /// Prefers a cookie over a header of the same name; a cookie value is also copied into the
        /// request headers through TryAdd, which keeps any header already present.
        /// </summary>
        private static void EnrichWithClientName(HttpContext context, ILoggingPropagationInfo loggingInfo)
        {
            var hasClientName = context.Request.Cookies.TryGetValue(LoggingConstants.ClientNameHeaderName, out var clientNameValue);
            if (!hasClientName)
                clientNameValue =
                context.Request.Headers[LoggingConstants.ClientNameHeaderName];

            if (!string.IsNullOrEmpty(clientNameValue) && hasClientName)
            {
                context.Request.Headers.TryAdd(LoggingConstants.ClientNameHeaderName, clientNameValue);
            }

            // May pass a null or empty value when neither the cookie nor the header has one.
            loggingInfo.SetClientName(clientNameValue);
        }

        private static void EnrichLogPropertiesInCookies(HttpContext context, ILoggingPropagationInfo loggingInfo)
        {
            // Any error is ignored, so bad enrichment input does not block the request.
            try
            {
                // Only cookie names starting with "log-" (case-sensitive) count; for example,
                // "log-tenant=5" becomes property tenant with int 5, while a non-numeric value
                // stays a string.
                var logCookies = context.Request.Cookies.Where(c => !string.IsNullOrWhiteSpace(c.Key) && c.Key.StartsWith("log-")).ToList();
                foreach (var logCookie in logCookies)
                {
                    // Replace removes every "log-" occurrence, not just the prefix, so
                    // "log-a-log-b" becomes "a-b".
                    var logCookieName = logCookie.Key.Replace("log-", "");

                    if (!string.IsNullOrWhiteSpace(logCookieName) && !string.IsNullOrWhiteSpace(logCookie.Value))
                    {
                        if (int.TryParse(logCookie.Value, out int intValue))
                            loggingInfo.AddOrUpdateServicePropagationProperty(logCookieName, intValue);
                        else
                            loggingInfo.AddOrUpdateServicePropagationProperty(logCookieName, logCookie.Value);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void EnrichLogPropertiesInHeaders(HttpContext context, ILoggingPropagationInfo loggingInfo)
        {
            try
            {
                // The same rule as for cookies, but a header such as "Log-Tenant" is skipped
                // because the prefix check is case-sensitive.
                var logHeaders = context.Request.Headers.Where(c => !string.IsNullOrWhiteSpace(c.Key) && c.Key.StartsWith("log-")).ToList();
                foreach (var logHeader in logHeaders)
                {
                    var logHeaderName = logHeader.Key.Replace("log-", "");
                    if (string.IsNullOrWhiteSpace(logHeaderName) || logHeader.Value.Count == 0)
                    {
                        continue;
                    }

                    // Only the first value of a multi-valued header is used.
                    if (int.TryParse(logHeader.Value[0], out int intValue))
                        loggingInfo.AddOrUpdateServicePropagationProperty(logHeaderName, intValue);
                    else
                        loggingInfo.AddOrUpdateServicePropagationProperty(logHeaderName, logHeader.Value[0]);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Measures how long the request took from the UI's send timestamp to this point and flags
        /// it when slow.
        /// </summary>
        private static void NetworkTimeBetweenUIAndBackend(HttpContext context, ILoggingPropagationInfo loggingInfo,
            ILogger<LoggingMiddleware> logger, IConfiguration config, bool isAppAuthentication)
        {
            var networkTimeStampFromUi = ExtractUISendTimestamp(context);


            // Skipped for app-authenticated calls and when the timestamp header is missing or
            // unparsable, which ExtractUISendTimestamp signals with MinValue.
            if (!isAppAuthentication && networkTimeStampFromUi != DateTimeOffset.MinValue)
            {
                // The threshold defaults to 1000 ms when not configured.
                var uiNetworkTimeThreshold = config.GetValue<int>(LoggingConstants.UINetworkTimeThresholdInMilliSec_ConfigKey, 1000);

                //from sent time to execution time
                var uiNetworkMS =
                    Math.Round(DateTimeOffset.UtcNow.Subtract(networkTimeStampFromUi).TotalMilliseconds);
                // Example: a request sent 1500 ms ago gives 1500, which meets the 1000 ms default
                // and logs a warning. Any clock difference between the UI and the server feeds
                // directly into this value.
                loggingInfo.AddSimpleLoggingMetric("UINetworkTime", uiNetworkMS);

                if (uiNetworkMS >= uiNetworkTimeThreshold )
                {
                   // Added only when the time is poor; fast requests get no IsPoorUINetworkTime
                   // metric.
                   loggingInfo.AddSimpleLoggingMetric("IsPoorUINetworkTime", true);

                    var uinetmetrics = new Dictionary<string, object>
                    {
                        { "UINetworkTime", uiNetworkMS },
                        { "UINetworkTimeThreshold", uiNetworkTimeThreshold },
                        { "IsPoorUINetworkTime", true},
                    };

                    using (logger.BeginScope(uinetmetrics))
                    {
                        logger.LogWarning("poor ui to backend network time ({UINetworkTime} ms), threshold ({UINetworkTimeThreshold} ms)", 
                            uiNetworkMS, uiNetworkTimeThreshold);
                    }
                }

                loggingInfo.AddOrUpdateProperty("UINetworkTime", uiNetworkMS);
            }
        }

        private static bool IsSuccessStatusCode(int statusCode)
        {
            // && binds tighter than ||, so the check is true for 200–299 and for 101; 204 is a
            // success, while 304 and 404 are not.
            if (statusCode >= 200
                && statusCode <= 299
                || statusCode == StatusCodes.Status101SwitchingProtocols)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Generates a GUID only when the header is absent; an existing header is kept even if its
        /// value is empty.
        /// </summary>
        private static void EnsureCorrelationIdHeaderExistance(HttpContext context)
        {
            string correlationId = string.Empty;
            var hasCorrelationId =
                context.Request.Headers.ContainsKey(LoggingConstants.CorrelationIdHeaderName);

            Debug.WriteLine(context.Request.Headers[LoggingConstants.CorrelationIdHeaderName]);
            Debug.WriteLine($"===================== correlation exists: {hasCorrelationId}=========================");

            if (hasCorrelationId)
                return;

            correlationId =  Guid.NewGuid().ToString();
            context.Request.Headers[LoggingConstants.CorrelationIdHeaderName] = correlationId;
        }

        private static string ExtractServiceCallPathFromHeaders(HttpContext context, string serviceName)
        {
            var serviceCallPath = string.Empty;
            serviceCallPath = context.Request.Headers[LoggingConstants.ServiceCallPathHeaderName].ToString() ?? string.Empty;

            return serviceCallPath;
        }

        /// <summary>
        /// Appends "-&gt;" and the service name, so an empty incoming path becomes "-&gt;C"; the
        /// split in ExtractServiceCallerHeader drops the empty leading segment.
        /// </summary>
        private static string UpdateServiceCallPathWithCurrentServiceName(HttpContext context, string serviceName)
        {
            var path = ExtractServiceCallPathFromHeaders(context, serviceName);
            var updatedPath = path + "->" + serviceName;

            context.Request.Headers[LoggingConstants.ServiceCallPathHeaderName] = updatedPath;
            return updatedPath;
        }

        private static string? ExtractServiceCallerHeader(HttpContext context, string serviceName)
        {
            var serviceCallPath = string.Empty;
            serviceCallPath = context.Request.Headers[LoggingConstants.ServiceCallPathHeaderName].ToString() ?? string.Empty;

            // The caller is the last segment of the incoming path, e.g. "A->B" gives "B"; the
            // result is empty when the header is missing.
            var callerService = serviceCallPath?.Split("->", StringSplitOptions.RemoveEmptyEntries)?.LastOrDefault();
            return callerService ?? string.Empty;
        }

        /// <summary>
        /// Reads the correlationId header value, or an empty string when it is missing.
        /// </summary>
        /// <param name="context"></param>
        private static string ExtractingCorrelationIdHeader(HttpContext context)
        {
            StringValues correlationId = context.Request.Headers[LoggingConstants.CorrelationIdHeaderName];

            string corrId = string.Empty;
            // Only the first value is taken when the header repeats.
            if (correlationId.Count > 0)
                corrId = correlationId[0];

            return corrId;
        }

        private static int ExtractingTraceLogsCounter(HttpContext context)
        {
            StringValues traceLogsCounter = context.Request.Headers[LoggingConstants.TraceLogsCounterHeaderName];
            
            int counter = 0;

            // For example, "7" gives 7, while "x" or a missing header gives 0.
            if (traceLogsCounter.Count > 0 && int.TryParse(traceLogsCounter[0], out counter))
                return counter;
            else return 0;
        }

        /// <summary>
        /// Ensuring if FromServiceOrder header is existing and increase it by one .
        /// if not existing add it with zero value. 
        /// this value will be used for tracking real called service order
        /// </summary>
        /// <param name="context"></param>
        private static int  EnsureFromServiceOrder(HttpContext context)
        {
            try
            {
                var value = context.Request.Headers[LoggingConstants.ServiceOrderHeaderName];
                int order = 0;
                if (value.Count > 0 && int.TryParse(value[0], out order))
                {
                    // For example, an incoming "3" becomes "4" in the request headers and 4 is
                    // returned.
                    context.Request.Headers[LoggingConstants.ServiceOrderHeaderName] = (order + 1).ToString();
                    return (order + 1);
                }
                else
                {
                    context.Request.Headers[LoggingConstants.ServiceOrderHeaderName] = "0";
                    return 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }

        }

        private static string ExtractTokenFromRequest(HttpContext context)
        {
            string authenticationToken = string.Empty;
            // ASP.NET Core request header lookups ignore case.
            bool hasAuthKey = context.Request.Headers.ContainsKey("Authentication");
            bool hasAppAuthKey = context.Request.Headers.ContainsKey("AppAuthentication");
            if (context == null || (!hasAppAuthKey && !hasAuthKey))
                return authenticationToken;

            // Takes the first header, in enumeration order, named Authentication or
            // AppAuthentication; its StringValues converts to a string, joining multiple values
            // with commas.
            authenticationToken =
                context.Request.Headers.FirstOrDefault(x => x.Key.Equals("Authentication", StringComparison.OrdinalIgnoreCase) || x.Key.Equals("AppAuthentication", StringComparison.OrdinalIgnoreCase)).Value;

            return authenticationToken;
        }

        private static bool IsAppAuthentication(HttpContext context)
        {
            bool hasAuthKey = context.Request.Headers.ContainsKey("Authentication");
            bool hasAppAuthKey = context.Request.Headers.ContainsKey("AppAuthentication");
            if (context == null || (!hasAppAuthKey && !hasAuthKey))
                return false;

            return hasAppAuthKey;
        }

        private static DateTimeOffset ExtractUISendTimestamp(HttpContext context)
        {
            var requestTimeFromUI = context.Request.Headers[LoggingConstants.UIRequestTimestampHeaderName];

            System.Diagnostics.Trace.WriteLine(" ui network time = " + requestTimeFromUI.FirstOrDefault());
            DateTimeOffset parseResult = DateTimeOffset.MinValue;

            // Parsed with the server's current culture; AssumeUniversal treats a value without an
            // offset as UTC.
            if (requestTimeFromUI.Count > 0 && DateTimeOffset.TryParse(requestTimeFromUI[0], CultureInfo.CurrentCulture,
                    DateTimeStyles.AssumeUniversal, out parseResult))
            {
                System.Diagnostics.Trace.WriteLine("parsed ui network time = " + parseResult.ToString());
                return parseResult;
            }

            System.Diagnostics.Trace.WriteLine("parsed ui failed");
            return DateTimeOffset.MinValue;
        }

        private static int GetRandomNumber(int from, int to)
        {
            // A new Random is created on each call, and the upper bound of Next is exclusive.
            Random random = new Random();
            return random.Next(from, to);
        }
        #endregion private methods
    }
}
