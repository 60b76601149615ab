/*
 * Holds the current user's identity, language flag and role list as plain settable properties;
 * DataRepository matches OrgId against EntityID.
 */
using System.Collections.Generic;

namespace Base.Repository.User;

    public sealed class UserInfo : IUserInfo
    {
        public long UserId { get; set; }
        public long EmpId { get; set; }
        public long OrgId { get; set; }
        public long PhysicanId { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string EmployeeEnName { get; set; }
        public bool IsArabicLanguage { get; set; }
        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        public List<long> RoleIDs { get; set; }
        public short UserAgent { get; set; }
    }
