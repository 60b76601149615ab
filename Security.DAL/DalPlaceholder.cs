using Base.Repository.Repository;
using Base.Repository.UnitOfWorks;
using Security.DAL.IRepositories;
using Security.Model.Entities;
using Security.Model.Models.Auth;

namespace Security.DAL
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class DalPlaceholder
    {
    }
}
