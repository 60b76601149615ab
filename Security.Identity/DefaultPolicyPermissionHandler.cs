/*
 * Decides authorization for a policy requirement from a token in a request header, rebuilds user
 * info from the token's claims, and then grants or refuses access. A request with an
 * Authentication header (either casing) passes only if the user holds role 1 or has permission for
 * the current controller and action. A request with only an AppAuthentication header passes once
 * its token reads successfully. A refused check or a caught exception writes a 422 response body
 * and fails the context, and an expired token also sets a SessionExpire header.
 */
using Base.Repository.User;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Security.BL.Managers;
using Security.BL.Tokens;
using Security.DAL.Repositories;
using Security.Model.Entities;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Security.Identity
{
    public class DefaultPolicyRequirement : IAuthorizationRequirement
    {
        public int _actionNum { get; set; }
        public DefaultPolicyRequirement(int actionNum)
        {
            _actionNum = actionNum;
        }
    }

    public class DefaultPolicyHandler : AuthorizationHandler<DefaultPolicyRequirement>
    {
        public DefaultPolicyHandler()
        {
        }

        /// <summary>
        /// Control runs in three steps: pick the header, read and validate the token, then check
        /// permissions; isValidToken and hasAccess must both end true for success.
        /// </summary>
        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext authContext, DefaultPolicyRequirement requirement)
        {
            String authHeader = "";
            Boolean isValidToken = false;
            Boolean hasAccess = false;
            bool hasFrontAuthentication = false;
            bool hasServicesAuthentication = false;
            DefaultHttpContext httpContext = authContext.Resource as DefaultHttpContext;
            ILogger<DefaultPolicyHandler> logger = (ILogger<DefaultPolicyHandler>)httpContext.RequestServices.GetService(typeof(ILogger<DefaultPolicyHandler>));
            try
            {

                if (httpContext != null)
                {
                    // The key comparison is exact, so only these two spellings count, and the
                    // Authentication header is chosen over AppAuthentication when both are
                    // present.
                    hasFrontAuthentication = httpContext.Request.Headers.Any(x => x.Key == "Authentication" || x.Key == "authentication");
                    hasServicesAuthentication = httpContext.Request.Headers.ContainsKey("AppAuthentication");
                    if (hasFrontAuthentication)
                    {
                        // Converting the header's StringValues to a string joins several values
                        // with commas.
                        authHeader = httpContext.Request.Headers.FirstOrDefault(x => x.Key == "Authentication" || x.Key == "authentication").Value;
                         logger.LogDebug("Authentication Started");
                    }
                    else if (hasServicesAuthentication)
                    {
                        logger.LogDebug("Service Call Authentication Started (App Authentication)");
                        authHeader = httpContext.Request.Headers["AppAuthentication"];
                    }
                }

                // With a missing or blank header, the token is never read, isValidToken stays
                // false, and the request gets the 422 reply below.
                if (!string.IsNullOrWhiteSpace(authHeader))
                {
                    SecurityToken token = null;
                    // The token counts only if both the principal and the out token are non-null;
                    // a SecurityTokenExpiredException thrown here goes to the expired-token catch.
                    ClaimsPrincipal claims = TokenManager.ReadToken(authHeader, out token);
                    if (token != null && claims != null)
                    {
                        // Fills the IUserInfo that the request's container provides, or a fresh
                        // UserInfo when none is registered.
                        IUserInfo user = (IUserInfo)httpContext.RequestServices.GetService(typeof(IUserInfo)) ?? new UserInfo();
                        PrepareUserInfoFromClaims(user, claims);
                        isValidToken = true;
                        // Service calls skip the permission lookup, so a readable token alone
                        // grants access.
                        if (hasServicesAuthentication)
                        {
                            hasAccess = true;
                        }
                        else
                        {
                            // The unit of work is built around the populated user, and the using
                            // declaration disposes it when this else block ends.
                            using var unitOfWork = new Base.Repository.UnitOfWorks.UnitOfWork(user, new SecurityEntities());
                            var vwUserPermissionRepository = new VWUserPermissionRepository(unitOfWork);
                            var userPermission = new VWUserPermissionManager(unitOfWork, vwUserPermissionRepository);
                            var userRoleRep = new UserRoleRepository(unitOfWork);

                            if (user != null)
                            {
                                if (unitOfWork != null)
                                {
                                    // Role id 1 grants access for any route; any other user needs
                                    // a server permission for this exact controller and action
                                    // pair.
                                    if (userRoleRep.IsInRole(user.UserId, 1))
                                    {
                                        hasAccess = true;
                                    }
                                    else {
                                        // Route values that are absent become null and are passed
                                        // on as null.
                                        var currentController = httpContext.Request.RouteValues["controller"]?.ToString();
                                        var currentAction = httpContext.Request.RouteValues["action"]?.ToString();
                                        hasAccess = userPermission.CheckUserServerPermission(user.UserId, currentController, currentAction);
                                    }
                                }
                            }
                        }
                    }
                }

                // A valid token without permission fails the same way as a missing or invalid
                // token.
                if (!isValidToken || !hasAccess)
                {
                    logger.LogWarning("Authentication Failed");
                    httpContext.Response.StatusCode = StatusCodes.Status422UnprocessableEntity;
                    // The body is the standard reason phrase for status 422.
                    await httpContext.Response.WriteAsync(new HttpResponseMessage(HttpStatusCode.UnprocessableEntity).ReasonPhrase);
                    authContext.Fail();
                }
                else
                {
                    logger.LogWarning("Authentication Succeeded");
                    authContext.Succeed(requirement);
                }
            }
            catch (SecurityTokenExpiredException ex)
            {
                logger.LogWarning(ex, "Authentication Failed: Token Expired");
                httpContext.Response.StatusCode = StatusCodes.Status422UnprocessableEntity;
                // Exposing SessionExpire lets browser script on a cross-origin page read this
                // header.
                httpContext.Response.Headers.Add("Access-Control-Expose-Headers", "SessionExpire");
                httpContext.Response.Headers.Add("SessionExpire", "true");
                // The expired token is read again only to put the user's name in the message.
                IUserInfo user = TokenManager.ReadExpiredToken(authHeader);
                await httpContext.Response.WriteAsync("You are unauthorized ! Access is denied due to Token Expire for " + user.UserName);
                
                authContext.Fail();
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Authentication Failed: Error Occured");
                httpContext.Response.StatusCode = StatusCodes.Status422UnprocessableEntity;
                await httpContext.Response.WriteAsync(new HttpResponseMessage(HttpStatusCode.UnprocessableEntity).ReasonPhrase);
                authContext.Fail();
            }
        }

        /// <summary>
        /// Runs inside the caller's try, so a parse failure or a missing required claim ends in the
        /// generic 422 reply. UserData and Sid are required: FindFirst returns null for a missing
        /// claim and .Value then throws. The other claims fall back to empty, 0, false or null.
        /// Locality must be "true" or "false" for bool.Parse. Role holds a JSON array, so "[3,7]"
        /// becomes the list {3, 7}.
        /// </summary>
        private void PrepareUserInfoFromClaims(IUserInfo user, ClaimsPrincipal claims)
        {
            user.UserId = Convert.ToInt64(claims.FindFirst(ClaimTypes.UserData).Value);
            user.OrgId = Convert.ToInt64(claims.FindFirst(ClaimTypes.Sid).Value);
            user.UserName = claims.FindFirst(ClaimTypes.Name) == null ? string.Empty : claims.FindFirst(ClaimTypes.Name).Value;
            user.IsArabicLanguage = claims.FindFirst(ClaimTypes.Locality) != null && bool.Parse(claims.FindFirst(ClaimTypes.Locality).Value);
            user.EmpId = claims.FindFirst(ClaimTypes.PrimarySid) == null ? 0 : long.Parse(claims.FindFirst(ClaimTypes.PrimarySid).Value);
            user.PhysicanId = claims.FindFirst(ClaimTypes.GroupSid) == null ? 0 : long.Parse(claims.FindFirst(ClaimTypes.GroupSid).Value);
            user.DisplayName = claims.FindFirst(ClaimTypes.NameIdentifier) == null ? string.Empty : claims.FindFirst(ClaimTypes.NameIdentifier).Value;
            user.EmployeeEnName = claims.FindFirst(ClaimTypes.GivenName) == null ? string.Empty : claims.FindFirst(ClaimTypes.GivenName).Value;
            user.RoleIDs = claims.FindFirst(ClaimTypes.Role) == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<long[]>(claims.FindFirst(ClaimTypes.Role).Value).ToList<long>();
        }
    }
}
