/*
 * When the logging flag in configuration is on, this middleware records the request's URL details
 * (path, base URL, controller, action and route parameters) as logging properties through
 * ILoggingPropagationInfo, then passes the request on. IsODataRequest picks the enrichment method
 * from the path prefix. OData requests take controller and action from path segments, and all
 * other requests take them from route data. Each enrichment method catches its own errors, and
 * InvokeAsync catches failures in resolving the logger, so enrichment problems never stop the
 * request.
 */
using Base.Log.Serilog;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Base.Log.Middlewares;

public class EndPointLoggingMiddleware
{
    private readonly RequestDelegate _next;

    public EndPointLoggingMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var configuration = context.RequestServices.GetRequiredService<IConfiguration>();
        // The default is false, so a missing key skips enrichment entirely and the request goes
        // straight to the next delegate.
        var isLoggingEnabled = configuration.GetValue<bool>(LoggingConstants.EnableLogging_ConfigKey, false);
        if (!isLoggingEnabled)
        {
            await _next(context);
            return;
        }

        // A failure here is written to Serilog's self-log, and the next delegate still runs
        // afterwards.
        try
        {
            var logger = context.RequestServices.GetRequiredService<ILogger<EndPointLoggingMiddleware>>();

            if (IsODataRequest(context))
                EnrichOdataRequestUrlInfo(context, logger);
            else
                EnrichRequestUrlInfo(context, logger);
        }
        catch (Exception ex)
        {
            SerilogSelfLogging.SelfLogError(this, ex.Message, ex);
        }

        await _next(context);
    }

    private static void EnrichRequestUrlInfo(HttpContext context, ILogger<EndPointLoggingMiddleware> logger)
    {
        try
        {
            var loggingPropertyProvider = context.RequestServices.GetRequiredService<ILoggingPropagationInfo>();

            // url
            var path = LoggingMiddlewareHelper.GetPath(context, false);
            // An empty or whitespace path leaves every logging property unset.
            if (string.IsNullOrWhiteSpace(path))
                return;

            var baseUrl = LoggingMiddlewareHelper.GetBasePath(context);

            var routeData = context.GetRouteData();
            // With no route values, for example when no endpoint matched, only the raw path and
            // base URL are recorded, with no controller or action.
            if (routeData?.Values == null || routeData?.Values?.Count == 0)
            {
                loggingPropertyProvider.AddOrUpdateProperty("HttpRequestPath", path);
                loggingPropertyProvider.AddOrUpdateProperty("HttpBaseUrl", baseUrl);

                return;
            }

            var routeValues = routeData.Values;
            var controllerName = routeValues["controller"]?.ToString();
            var action = routeValues["action"]?.ToString();

            // Keys are compared ignoring case, so "Controller" or "ACTION" are excluded too;
            // whatever remains is logged as request parameters and used to template the path.
            var nonActionAndControllerParams = routeValues
                .Where(k => !k.Key.Equals("controller", StringComparison.OrdinalIgnoreCase) && !k.Key.Equals("action", StringComparison.OrdinalIgnoreCase))
                .ToDictionary(k => k.Key, v => v.Value);

            var requestPath = path;
            foreach (var routeVal in nonActionAndControllerParams)
            {
                // Swaps each path segment equal to a parameter value for its "{name}" placeholder,
                // so "/api/orders/42" with id=42 logs as "/api/orders/{id}". A value that is not a
                // string matches no segment.
                requestPath = string.Join("/", requestPath.Split('/').Select(segment => segment == routeVal.Value as string ? "{" + routeVal.Key + "}" : segment));
            }

            // The templated path lets requests to the same endpoint with different ids share one
            // HttpRequestPath value.
            loggingPropertyProvider.AddOrUpdateProperty("HttpRequestPath", requestPath);
            loggingPropertyProvider.AddOrUpdateProperty("HttpRequestParams", LoggingMiddlewareHelper.FormatRequestParams(nonActionAndControllerParams));

            loggingPropertyProvider.AddOrUpdateProperty("HttpBaseUrl", baseUrl);
            loggingPropertyProvider.AddOrUpdateProperty("ControllerName", controllerName);
            loggingPropertyProvider.AddOrUpdateProperty("ActionName", action);
        }
        catch (Exception exception)
        {
            logger.LogError("Exception in EnrichRequestUrlInfo of EndpointLoggerMiddleware: {Message}", exception);
        }
    }

    private static void EnrichOdataRequestUrlInfo(HttpContext context, ILogger<EndPointLoggingMiddleware> logger)
    {
        try
        {
            var loggingPropertyProvider = context.RequestServices.GetRequiredService<ILoggingPropagationInfo>();

            // url
            var path = LoggingMiddlewareHelper.GetPath(context, false);
            if (string.IsNullOrWhiteSpace(path))
                return;

            var baseUrl = LoggingMiddlewareHelper.GetBasePath(context);

            // For example, "/odata/Orders/Get" splits into ["odata", "Orders", "Get"], giving
            // controller "Orders" and action "Get"; with fewer segments the missing names stay
            // null.
            var splittedPath = path.Split("/", StringSplitOptions.RemoveEmptyEntries).ToList();
            var controllerName = splittedPath.Count() > 1 ? splittedPath[1] : null;
            var actionName = splittedPath.Count() > 2 ? splittedPath[2] : null;

            loggingPropertyProvider.AddOrUpdateProperty("HttpRequestPath", path);
            loggingPropertyProvider.AddOrUpdateProperty("HttpBaseUrl", baseUrl);
            loggingPropertyProvider.AddOrUpdateProperty("ControllerName", controllerName);
            loggingPropertyProvider.AddOrUpdateProperty("ActionName", actionName);
        }
        catch (Exception exception)
        {
            logger.LogError("Exception in EnrichOdataRequestUrlInfo of EndpointLoggerMiddleware: {Message}", exception);
        }
    }

    public static bool IsODataRequest(HttpContext context)
    {
        var path = LoggingMiddlewareHelper.GetPath(context, false);

        // The match is case-sensitive and needs the trailing slash, so "/OData/x" and "/odata"
        // take the route-based branch.
        var isOdata = path.StartsWith("/odata/");
        return isOdata;
    }
}
