/*
 * Decides whether a user may call a controller action by querying permission view rows through the
 * inherited Get() query. A row grants access when its controller and action names match, ignoring
 * case and surrounding spaces, and either its ID equals the user id or it is marked static.
 */
using Base.Repository.Repository;
using Base.Repository.UnitOfWorks;
using Security.DAL.IRepositories;
using Security.Model.Entities;
using Security.Model.Models.Auth;
using System;
using System.Linq;

namespace Security.DAL.Repositories
{
    public class VWUserPermissionRepository : EFRepository<VWuserServerPermission, long>, IVWUserPermissionRepository
    {
        public VWUserPermissionRepository(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        public bool CheckUserServerPermission(long userId, string controller, string action)
        {
            bool result = false;

            // For example, a controller of " Users " and a stored "users" both become "users"; a
            // matching static row grants access to any user id.
            result = Get()
                .Where(p => p.ControllerName.ToLower().Trim() == controller.ToLower().Trim() &&
                            p.ActionMethodName.ToLower().Trim() == action.ToLower().Trim() && 
                            (p.ID == userId || p.IsStatic == true )).Count() > 0;

            _unitOfWork.Dispose();

            return result;
        }
    }
}
