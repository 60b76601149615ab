using Base.Repository.UnitOfWorks;
using Security.DAL.IRepositories;

namespace Security.BL.Managers
{
    /// <summary>
    /// Answers whether a user may call a controller action.
    /// </summary>
    public class VWUserPermissionManager
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IVWUserPermissionRepository _vwUserPermissionRepository;

        public VWUserPermissionManager(IUnitOfWork unitOfWork, IVWUserPermissionRepository vwUserPermissionRepository)
        {
            _unitOfWork = unitOfWork;
            _vwUserPermissionRepository = vwUserPermissionRepository;
        }

        /// <summary>
        /// True when the user, or a static permission, allows the controller action.
        /// </summary>
        public bool CheckUserServerPermission(long userId, string controller, string action)
        {
            return _vwUserPermissionRepository.CheckUserServerPermission(userId, controller, action);
        }
    }
}
