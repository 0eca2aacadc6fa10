/*
 * Creates the identity tables of the account database and seeds them with fixed roles and
 * administrator accounts. InitContext prepares the repository schema and runs the embedded
 * identity SQL script once, then records a marker row in SchemaInfos so later calls skip the
 * script. SeedRoles creates the two role names if they are missing. SeedUsers inserts each fixed
 * user with raw SQL when UserManager cannot find it, adds it to SytemAdminRole, and confirms its
 * e-mail. The order is InitContext, then SeedRoles, then SeedUsers, because the role assignment
 * needs the role to exist. All methods take the results of the asynchronous Identity calls
 * synchronously.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Elvavex.Web.Models
{
    /// <summary>
    /// Databázové verze pro account databázi
    /// </summary> 
    public class AccountDbContextVersions
    {
        /// <summary>
        /// Role names: SeedRoles creates both of them, and SeedUsers adds every newly inserted user
        /// to SytemAdminRole only.
        /// </summary>
        public const string SytemAdminRole = "SystemAdmin";
        public const string AdminRole = "WebAdmin";
        /// <summary>
        /// A mutable static field rather than a constant. It names the repository and DbContext
        /// used here, and it supplies the schema prefix and the marker key in InitContext.
        /// AccountUser constructors also read it as the default repository.
        /// </summary>
        public static string RepositoryName = "account";

        private readonly RoleManager<IdentityRole> roleManager;
        private readonly Microsoft.AspNetCore.Identity.UserManager<AccountUser> userManager;
        private readonly SignInManager<AccountUser> _signInManager;

        public AccountDbContextVersions(RoleManager<IdentityRole> roleManager,
                                    UserManager<AccountUser> userManager, SignInManager<AccountUser> signInManager)
        {
            this.roleManager = roleManager;
            this.userManager = userManager;
            this._signInManager = signInManager;
        }

        /// <summary>
        /// Inicializuje schéma a identity tabulky v account databázi
        /// </summary>
        public void InitContext()
        {
            var repository = new Repository(RepositoryName).AsActual(false);
           
            //inicializace DB
            using (var context = RepositoryDbContext.Create(RepositoryName))
            {
                context.InitializeSchema();

                // With the default name this gives "account__account". If a SchemaInfos row with
                // this name exists, the identity script has already run and the whole block is
                // skipped.
                var identityKey = RepositoryName + "__account";
                var dbIdentity = context.SchemaInfos.FirstOrDefault(it => it.Name == identityKey);

                if (dbIdentity == null)
                {                 //Identita
                    var dbIdentityScript = "";
                    // The script is an embedded resource. If the resource name does not match,
                    // GetManifestResourceStream returns null and the StreamReader constructor
                    // throws ArgumentNullException. Before the split, string.Format replaces {0}
                    // in the script with the schema prefix "account.", so any literal braces in
                    // the script must be doubled.
                    using (var sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream("Elvavex.Web.Services.Authentication.Identity.sql")))
                    {
                        dbIdentityScript = sr.ReadToEnd();
                    }

                    //dáme tam schéma name
                    dbIdentityScript = string.Format(dbIdentityScript, $"{RepositoryName}.");

                    // GO is a batch separator understood by SQL tools, not by the server, so the
                    // script is cut at each "GO" and the pieces are sent one by one.
                    // StringSplitOptions.None keeps empty pieces too.
                    var dbIdentityRows = dbIdentityScript.Split("GO", StringSplitOptions.None);
                    foreach (var row in dbIdentityRows)
                    {
                        // Each batch runs in its own try block. A failing batch is logged and the
                        // loop moves on to the next one.
                        try
                        {
                            context.Database.ExecuteSqlRaw(row);
                        }
                        catch (Exception e)
                        {
                            LogHelper.LogException<AccountDbContextVersions>(e);
                        }
                    }

                    //aby se tohle nespouštělo každý krát, tak sem dáme záznam o vytvoření
                    dbIdentity = new SchemaDbInfo() { Name = identityKey, Version = decimal.One };
                    // The marker row has Version 1. It is saved whether or not every batch
                    // succeeded, so later calls never rerun the script.
                    context.SchemaInfos.Add(dbIdentity);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Puts every IdentityError description on its own line and wraps the text in a plain
        /// Exception. SeedRoles throws it when role creation fails.
        /// </summary>
        private Exception createException(IEnumerable<IdentityError> errors)
        {
            var sb = new StringBuilder();
            foreach (var item in errors)
                sb.AppendLine(item.Description);
            return new Exception(sb.ToString());
        }

        /// <summary>
        /// One fixed account: UserName is used to look the user up through UserManager, and Sql is
        /// the INSERT statement that creates the row when the lookup finds nothing.
        /// </summary>
        private class SeedUser
        {
            public string UserName { get; set; }
            public string Sql { get; set; }
            public string? Password { get; set; }

            public SeedUser(string userName, string sql, string? password = null)
            {
                UserName = userName;
                Sql = sql;
                Password = password;
            }
        }

        /// <summary>
        /// Creates each missing role through RoleManager. Existing roles are left alone, so
        /// repeated calls only create what is still absent. A failed create throws with the joined
        /// error descriptions.
        /// </summary>
        public void SeedRoles()
        {
            var roleNames = new string[] { SytemAdminRole, AdminRole };
            foreach (var roleName in roleNames)
            {
                if (!roleManager.RoleExistsAsync(roleName).AsyncResult())
                {
                    var role = new IdentityRole(roleName);
                    var result = roleManager.CreateAsync(role).AsyncResult();
                    if (!result.Succeeded)
                        throw createException(result.Errors);
                }
            }
        }

        public void SeedUsers()
        {
            var repository = new Repository(RepositoryName);

            // Each INSERT writes a full identity row into [dbo].[base.AccountUser] with a fixed
            // Id, EmailConfirmed set to 1, RepositoryName 'base', and UUID equal to the user name.
            var users = new SeedUser[]{
                new SeedUser(
                    "admin.one",
                    @"INSERT [dbo].[base.AccountUser] ([Id], [UserName], [NormalizedUserName], [Email], [NormalizedEmail], [EmailConfirmed], [PasswordHash], [SecurityStamp], [ConcurrencyStamp], [PhoneNumber], [PhoneNumberConfirmed], [TwoFactorEnabled], [LockoutEnd], [LockoutEnabled], [AccessFailedCount], [RepositoryName], [UUID], [UtcCreationDate], [UtcLastModificationDate], [UserId], [FullName]) VALUES (N'd26ff97c-27a4-47b8-a311-e06accfcb237', N'admin.one', N'ADMIN.ONE', N'admin.one@company.example', N'ADMIN.ONE@COMPANY.EXAMPLE', 1, N'<PASSWORD_HASH>', N'<SECURITY_STAMP>', N'85d17c15-1fd1-4d33-9a8c-e5f25f04f5e2', NULL, 0, 0, NULL, 1, 0, N'base', N'admin.one', CAST(N'2018-05-24T11:42:45.2233333' AS DateTime2), CAST(N'2018-05-24T11:42:45.2233333' AS DateTime2), NULL, N'Admin One')"
                ),
                new SeedUser(
                     "admin.two",
                     @"INSERT [dbo].[base.AccountUser] ([Id], [UserName], [NormalizedUserName], [Email], [NormalizedEmail], [EmailConfirmed], [PasswordHash], [SecurityStamp], [ConcurrencyStamp], [PhoneNumber], [PhoneNumberConfirmed], [TwoFactorEnabled], [LockoutEnd], [LockoutEnabled], [AccessFailedCount], [RepositoryName], [UUID], [UtcCreationDate], [UtcLastModificationDate], [UserId], [FullName]) VALUES (N'9667a5eb-6c17-4057-9f70-af009191f8fe', N'admin.two', N'ADMIN.TWO', N'admin.two@company.example', N'ADMIN.TWO@COMPANY.EXAMPLE', 1, N'<PASSWORD_HASH>', N'<SECURITY_STAMP>', N'5a8ee627-e62f-4937-ba8e-14f9aad56b8d', NULL, 0, 0, NULL, 1, 0, N'base', N'admin.two', CAST(N'2018-05-24T11:42:45.2233333' AS DateTime2), CAST(N'2018-05-24T11:42:45.2233333' AS DateTime2), NULL, N'Admin Two')"
                )
            };

            foreach (var usrInfo in users)
            {
                // A user that is already found skips both the insert and the role assignment, and
                // goes on to the e-mail check only.
                var user = userManager.FindByNameAsync(usrInfo.UserName).AsyncResult();
                if (user == null)
                {
                    using (var db = RepositoryDbContext.Create(RepositoryName))
                    {
                        // The raw INSERT runs in its own short-lived context on the account
                        // repository. The user is then loaded again by name, so AddToRoleAsync
                        // receives an AccountUser object for the new row.
                        db.Database.ExecuteSqlRaw(usrInfo.Sql);
                    }
                    user = userManager.FindByNameAsync(usrInfo.UserName).AsyncResult();
                    // The result of AddToRoleAsync is not inspected. The role must already exist,
                    // which is why SeedRoles runs first.
                    userManager.AddToRoleAsync(user, SytemAdminRole).Wait();
                }

                // Applies to both existing and new users. A confirmation token is generated and
                // consumed at once, so Identity marks the e-mail confirmed without sending
                // anything. Failure throws with the user name.
                if (!user.EmailConfirmed)
                {
                    var token = userManager.GenerateEmailConfirmationTokenAsync(user).AsyncResult();
                    var resultConfirm = userManager.ConfirmEmailAsync(user, token).AsyncResult();
                    if (!resultConfirm.Succeeded)
                        throw new System.Exception("Cannot validate user " + user.UserName);
                }
            }
        }
    }
}
