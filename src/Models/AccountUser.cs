/*
 * An ASP.NET Identity user that also takes part in the repository persistence layer. It records
 * which repository holds it, and UUID is simply an alias of UserName. Constructors default
 * RepositoryName to AccountDbContextVersions.RepositoryName unless a Repository is passed in. Init
 * turns a placeholder object into a real one.
 */
using Elvavex.Contents;
using Elvavex.Persistency;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Elvavex.Web.Models
{
    /// <summary>
    /// Identity user
    /// </summary>
    public class AccountUser : IdentityUser, IRepositoryPersistable, IUser
    {
        /// <summary>
        /// Neither mapped to the database nor serialized. It starts true and becomes false only
        /// through Init.
        /// </summary>
        [NotMapped, JsonIgnore]
        public virtual bool IsDummy { get; set; } = true;

        public AccountUser()
            : base()
        {
            RepositoryName = AccountDbContextVersions.RepositoryName;
        }

        public AccountUser(string userName)
            : base(userName)
        {
            RepositoryName = AccountDbContextVersions.RepositoryName;
        }

        /// <summary>
        /// Takes the repository name from the passed Repository instead of the account default. A
        /// null repo throws NullReferenceException.
        /// </summary>
        public AccountUser(Repository repo,string userName)
            : base(userName)
        {
            RepositoryName = repo.Name;
        }

        /// <summary>
        /// Jméno repozitář, ve kterém bude uživatel zapsán
        /// </summary>
        [JsonIgnore]
        public virtual string RepositoryName { get; set; }

        /// <summary>
        /// Uživatelské jméno
        /// </summary>
        public virtual string UUID { get => UserName; set => UserName = value; }

        /// <summary>
        /// Datum vytvoření
        /// </summary>
        public DateTime UtcCreationDate { get; set; }

        /// <summary>
        /// Datum poslední editace
        /// </summary>
        public DateTime UtcLastModificationDate { get; set; }

        /// <summary>
        /// ID uživatele
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Uživatelské celé jméno
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Clears the placeholder flag and copies RepositoryName from the given object. The
        /// argument must implement IRepositoryPersistable, or the cast throws InvalidCastException.
        /// </summary>
        public void Init(IPersistable dummy)
        {
            this.IsDummy = false;
            this.RepositoryName =  ((IRepositoryPersistable)dummy).RepositoryName;
        }


    }
}
