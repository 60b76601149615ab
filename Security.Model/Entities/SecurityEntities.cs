using Base.Repository.Interceptors;
using Base.Support;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Security.Model.Models.Auth;

namespace Security.Model.Entities
{
    /// <summary>
    /// The security database on PostgreSQL; its connection string is the SecurityEntities one of
    /// the host's configuration, and its schema is Schema/security.sql. Its SQL commands are logged
    /// when the host's services turn SQL logging on.
    /// </summary>
    public class SecurityEntities : DbContext
    {
        public DbSet<UserRole> UserRoles { get; set; }
        public DbSet<VWuserServerPermission> VWuserServerPermissions { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(ConfigurationCreator.GetConfiguration().GetConnectionString(nameof(SecurityEntities)));
            using (var scope = ServiceActivator.GetScope())
            {
                optionsBuilder.AddLoggingConfigurations(scope?.ServiceProvider);
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<UserRole>().ToTable("UserRole").HasKey(r => new { r.UserID, r.RoleID });
            modelBuilder.Entity<VWuserServerPermission>().ToView("VWuserServerPermission").HasNoKey();
        }
    }
}
