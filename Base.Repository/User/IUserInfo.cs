using System.Collections.Generic;

namespace Base.Repository.User
{
    /// <summary>
    /// Interface IUserInfo
    /// </summary>
    public interface IUserInfo
    {
        /// <summary>
        /// Gets or sets the userId.
        /// </summary>
        /// <value>The userId.</value>
        long UserId { get; set; }

        /// <summary>
        /// Gets or sets the EmpId.
        /// </summary>
        /// <value>The EmpId.</value>
        long EmpId { get; set; }
        /// <summary>
        /// Held as a long like the other ids. Implementations must use this exact property name.
        /// </summary>
        long PhysicanId { get; set; }

        /// <summary>
        /// Gets or sets the OrgId.
        /// </summary>
        /// <value>The OrgId.</value>
        long OrgId { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        string UserName { get; set; }

        /// <summary>
        /// Get FullName En.
        /// </summary>
        /// <value>The English full name.</value>
        string EmployeeEnName { get; set; }

        /// <summary>
        /// Gets or sets the Display Name.
        /// </summary>
        /// <value>The DisplayName.</value>
        string DisplayName { get; set; }


        /// <summary>
        /// Gets or sets whether the Arabic language is used.
        /// </summary>
        /// <value>The IsArabicLanguage.</value>
        bool IsArabicLanguage { get; set; }
        

        /// <summary>
        /// Gets or sets the RoleIDs.
        /// </summary>
        /// <value>The RoleIDs.</value>
        List<long> RoleIDs { get; set; }

        /// <summary>
        /// Held as a short, so values range from -32768 to 32767.
        /// </summary>
        short UserAgent { get; set; }
    }
}
