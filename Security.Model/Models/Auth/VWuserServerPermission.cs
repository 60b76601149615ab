namespace Security.Model.Models.Auth
{
    /// <summary>
    /// A row of the VWuserServerPermission view: a controller action a user may call, or any user
    /// when IsStatic.
    /// </summary>
    public class VWuserServerPermission
    {
        /// <summary>
        /// The user's id; 0 for a static permission that no user row grants.
        /// </summary>
        public long ID { get; set; }
        public string ControllerName { get; set; }
        public string ActionMethodName { get; set; }
        public bool IsStatic { get; set; }
    }
}
