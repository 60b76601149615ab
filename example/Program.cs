// Example host: the host's part for the libraries, with one protected endpoint on
// /{controller}/{action} that answers with the request's user.
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Base.Log;
using Base.Log.Middlewares;
using Base.Repository.Interceptors;
using Base.Repository.User;
using Base.Support;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Security.Identity;
using Security.Identity.GlobalRequestHandler;
using LogLevel = Base.Log.Enums.LogLevel;

// EF6 finds the ADO.NET provider of AuditDataEntities' connection string here.
DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseNewLogging();
builder.Services.AddHttpContextAccessor();
builder.Services.AddCoreNewLogging();
builder.Services.AddDbLoggingInterceptors();
builder.Services.AddScoped<IUserInfo, UserInfo>();
builder.Services.AddAuthorization(options => options.AddPolicy("Permission", policy => policy.Requirements.Add(new DefaultPolicyRequirement(0))));
builder.Services.AddSingleton<IAuthorizationHandler, DefaultPolicyHandler>();
builder.Services.AddSingleton<IAuthorizationMiddlewareResultHandler, HandlerResponseResultHandler>();

var app = builder.Build();
ServiceActivator.Configure(app.Services);
app.UsePreflight();
app.UseLoggingMiddleware();
app.UseRouting();
app.UseEndpointLoggingMiddleware();
app.UseAuthorization();
app.RegisterDbLoggingInterceptors();
app.MapGet("/{controller}/{action}", (IUserInfo user) =>
{
    LogFactory<Program>.Log(LogLevel.Info, "Answered " + user.UserName);
    return user;
}).RequireAuthorization("Permission");
app.Run();

/// <summary>
/// Leaves a failed request's response as DefaultPolicyHandler wrote it (422), instead of a
/// challenge.
/// </summary>
internal sealed class HandlerResponseResultHandler : IAuthorizationMiddlewareResultHandler
{
    public Task HandleAsync(RequestDelegate next, HttpContext context, AuthorizationPolicy policy, PolicyAuthorizationResult authorizeResult) =>
        authorizeResult.Succeeded ? next(context) : Task.CompletedTask;
}
