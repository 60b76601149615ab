using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Base.Repository.User;
using Base.Support;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace Security.BL.Tokens
{
    /// <summary>
    /// Reads the JWT tokens that callers send; they are signed with HMAC SHA-256 using the key in
    /// the configuration setting Security:TokenKey (at least 32 characters).
    /// </summary>
    public static class TokenManager
    {
        private const string TokenKey_ConfigKey = "Security:TokenKey";

        /// <summary>
        /// Validates signature and lifetime; an expired token throws SecurityTokenExpiredException.
        /// </summary>
        public static ClaimsPrincipal ReadToken(string token, out SecurityToken validatedToken)
        {
            return Validate(token, true, out validatedToken);
        }

        /// <summary>
        /// Validates the signature only, so an expired token still gives its user.
        /// </summary>
        public static IUserInfo ReadExpiredToken(string token)
        {
            return ToUserInfo(Validate(token, false, out _));
        }

        /// <summary>
        /// The user of a valid token, or null when the token is empty or does not validate.
        /// </summary>
        public static IUserInfo ExtractUserInfo(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
                return null;
            try
            {
                return ToUserInfo(ReadToken(token, out _));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static ClaimsPrincipal Validate(string token, bool validateLifetime, out SecurityToken validatedToken)
        {
            var key = ConfigurationCreator.GetConfiguration()[TokenKey_ConfigKey];
            var parameters = new TokenValidationParameters
            {
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)),
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = validateLifetime,
                ClockSkew = TimeSpan.Zero
            };
            return new JwtSecurityTokenHandler().ValidateToken(token, parameters, out validatedToken);
        }

        private static IUserInfo ToUserInfo(ClaimsPrincipal claims)
        {
            string Claim(string type) => claims.FindFirst(type)?.Value;
            return new UserInfo
            {
                UserId = Convert.ToInt64(Claim(ClaimTypes.UserData)),
                OrgId = Convert.ToInt64(Claim(ClaimTypes.Sid)),
                UserName = Claim(ClaimTypes.Name) ?? string.Empty,
                IsArabicLanguage = Claim(ClaimTypes.Locality) != null && bool.Parse(Claim(ClaimTypes.Locality)),
                EmpId = Convert.ToInt64(Claim(ClaimTypes.PrimarySid)),
                PhysicanId = Convert.ToInt64(Claim(ClaimTypes.GroupSid)),
                DisplayName = Claim(ClaimTypes.NameIdentifier) ?? string.Empty,
                EmployeeEnName = Claim(ClaimTypes.GivenName) ?? string.Empty,
                RoleIDs = Claim(ClaimTypes.Role) == null ? null : JsonConvert.DeserializeObject<long[]>(Claim(ClaimTypes.Role)).ToList()
            };
        }
    }
}
