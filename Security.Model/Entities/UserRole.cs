namespace Security.Model.Entities
{
    /// <summary>
    /// A role held by a user.
    /// </summary>
    public class UserRole
    {
        public long UserID { get; set; }
        public long RoleID { get; set; }
    }
}
