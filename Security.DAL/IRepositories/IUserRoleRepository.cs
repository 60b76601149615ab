/*
 * Declares a single check of whether a user holds a role.
 */
using Base.Repository.Repository;
using Security.Model.Entities;

namespace Security.DAL.IRepositories
{
    public interface IUserRoleRepository
    {
        bool IsInRole(long UserID, long RoleID);
    }
}
