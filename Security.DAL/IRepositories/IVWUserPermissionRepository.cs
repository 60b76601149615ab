/*
 * Declares one check of whether a user may call a given controller action.
 */
using Base.Repository.Repository;
using Security.Model.Entities;
using Security.Model.Models.Auth;

namespace Security.DAL.IRepositories
{
    public interface IVWUserPermissionRepository
    {
        bool CheckUserServerPermission(long userId, string controller, string action);
    }
}
