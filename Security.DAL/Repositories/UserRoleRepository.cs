/*
 * Answers role membership by querying user-role rows through the inherited Get() query, using the
 * unit of work passed to the constructor.
 */
using Base.Repository.Repository;
using Base.Repository.UnitOfWorks;
using Security.DAL.IRepositories;
using Security.Model.Entities;
using System.Linq;

namespace Security.DAL.Repositories
{
    public class UserRoleRepository : EFRepository<UserRole, long>, IUserRoleRepository
    {
        public UserRoleRepository(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        public bool IsInRole(long UserID, long RoleID)
        {
            // True when at least one row pairs the user with the role; duplicate rows do not
            // change the result.
            return Get().Any(u => u.UserID == UserID && u.RoleID == RoleID);
        }
    }
}
