using Elvavex.Helpers;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Web.Models
{
    /// <summary>
    /// The Identity store of the account repository. Its tables are the ones Identity.sql creates
    /// (AccountDbContextVersions.InitContext), named with the "{repository}." prefix.
    /// </summary>
    public class AccountDbContext : IdentityDbContext<AccountUser>
    {
        public AccountDbContext(DbContextOptions<AccountDbContext> options)
            : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The registration hands in no options, so the account repository's database is used.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlite(SqlHelpers.GetConnectionString(AccountDbContextVersions.RepositoryName));
            }
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);

            // Same names as in Identity.sql, where "{0}" is the "{repository}." prefix.
            var prefix = AccountDbContextVersions.RepositoryName + ".";
            builder.Entity<AccountUser>().ToTable(prefix + "AccountUser");
            builder.Entity<IdentityRole>().ToTable(prefix + "AccountRole");
            builder.Entity<IdentityUserRole<string>>().ToTable(prefix + "AccountUserRole");
            builder.Entity<IdentityUserClaim<string>>().ToTable(prefix + "AccountUserClaim");
            builder.Entity<IdentityUserLogin<string>>().ToTable(prefix + "AccountUserLogin");
            builder.Entity<IdentityUserToken<string>>().ToTable(prefix + "AccountUserToken");
            builder.Entity<IdentityRoleClaim<string>>().ToTable(prefix + "AccountRoleClaim");
        }
    }
}
