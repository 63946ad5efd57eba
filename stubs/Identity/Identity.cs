// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity.Core and .EntityFramework), which is
// not served here. It holds only the members the program calls, doing the real work: users, roles
// and user-role rows in the tables of the program's own DbContext, PBKDF2-hashed passwords, and the
// validation errors the controllers show.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    /// <summary>
    /// Holds only Id, UserName, PasswordHash, SecurityStamp and Roles, whereas Identity 2's
    /// IdentityUser also carries email, phone, lockout and access-failure fields and Claims and
    /// Logins collections.
    /// </summary>
    public class IdentityUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
            Roles = new HashSet<IdentityUserRole>();
        }

        [Key]
        [MaxLength(128)]
        public virtual string Id { get; set; }

        [MaxLength(256)]
        public virtual string UserName { get; set; }

        public virtual string PasswordHash { get; set; }

        public virtual string SecurityStamp { get; set; }

        public virtual ICollection<IdentityUserRole> Roles { get; set; }
    }

    public class IdentityRole
    {
        public IdentityRole()
        {
            Id = Guid.NewGuid().ToString();
            Users = new HashSet<IdentityUserRole>();
        }

        public IdentityRole(string roleName) : this()
        {
            Name = roleName;
        }

        [Key]
        [MaxLength(128)]
        public string Id { get; set; }

        [Required]
        [MaxLength(256)]
        public string Name { get; set; }

        public virtual ICollection<IdentityUserRole> Users { get; set; }
    }

    public class IdentityUserRole
    {
        [Key, Column(Order = 0), MaxLength(128)]
        public virtual string UserId { get; set; }

        [Key, Column(Order = 1), MaxLength(128)]
        public virtual string RoleId { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString) { }

        public virtual IDbSet<TUser> Users { get; set; }

        public virtual IDbSet<IdentityRole> Roles { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Unlike Identity 2's IdentityDbContext, no unique index is put on
            // AspNetUsers.UserName or AspNetRoles.Name, and no claims or logins tables are mapped.
            // Names stay unique only through the checks in the managers.
            modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
            modelBuilder.Entity<TUser>().HasMany(u => u.Roles).WithRequired().HasForeignKey(r => r.UserId);
            modelBuilder.Entity<IdentityRole>().ToTable("AspNetRoles").HasMany(r => r.Users).WithRequired().HasForeignKey(r => r.RoleId);
            modelBuilder.Entity<IdentityUserRole>().ToTable("AspNetUserRoles");
        }
    }

    public class UserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context) { Context = context; }

        public DbContext Context { get; private set; }
    }

    public class RoleStore<TRole> where TRole : IdentityRole
    {
        public RoleStore(DbContext context) { Context = context; }

        public DbContext Context { get; private set; }
    }
}

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        public IdentityResult(params string[] errors)
        {
            Errors = errors ?? new string[0];
            // An empty error list counts as success, and a null list becomes empty. In Identity 2,
            // any result built from errors has Succeeded false, and a null list gets a default
            // message.
            Succeeded = Errors.Count() == 0;
        }

        public static IdentityResult Success { get { return new IdentityResult(); } }

        public bool Succeeded { get; private set; }

        public IEnumerable<string> Errors { get; private set; }
    }

    /// <summary>PBKDF2 (SHA-1, 1000 rounds, 16-byte salt) password hashes, salt and key in one Base64 string.</summary>
    public static class PasswordHasher
    {
        public static string HashPassword(string password)
        {
            using (var derive = new Rfc2898DeriveBytes(password, 16, 1000))
            {
                // The stored value is the salt followed by the key, 48 bytes, with no leading
                // format byte. Identity 2 writes 49 bytes starting with a zero marker, so its
                // hashes are read here with the salt one byte off and fail to verify.
                var bytes = new byte[48];
                Buffer.BlockCopy(derive.Salt, 0, bytes, 0, 16);
                Buffer.BlockCopy(derive.GetBytes(32), 0, bytes, 16, 32);
                return Convert.ToBase64String(bytes);
            }
        }

        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            // A null password gives false here, where Identity 2's hasher throws
            // ArgumentNullException.
            if (hashedPassword == null || password == null)
                return false;
            var bytes = Convert.FromBase64String(hashedPassword);
            var salt = new byte[16];
            Buffer.BlockCopy(bytes, 0, salt, 0, 16);
            using (var derive = new Rfc2898DeriveBytes(password, salt, 1000))
                return derive.GetBytes(32).SequenceEqual(bytes.Skip(16));
        }
    }

    public class UserManager<TUser> : IDisposable where TUser : IdentityUser
    {
        private readonly DbContext db;

        public UserManager(UserStore<TUser> store) { db = store.Context; }

        /// <summary>
        /// Identity 2's default UserManager also requires at least six characters. User names get
        /// no character check here, whereas Identity 2's default UserValidator allows only
        /// alphanumeric names.
        /// </summary>
        public const int RequiredLength = 6;

        private IdentityResult Validate(TUser user, string password)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(user.UserName))
                errors.Add("Name cannot be null or empty.");
            else if (db.Set<TUser>().Any(u => u.UserName == user.UserName && u.Id != user.Id))
                errors.Add("Name " + user.UserName + " is already taken.");
            if (password != null && password.Length < RequiredLength)
                errors.Add("Passwords must be at least " + RequiredLength + " characters.");
            return new IdentityResult(errors.ToArray());
        }

        public IdentityResult Create(TUser user, string password)
        {
            // A null password becomes empty and fails the length check, where Identity 2's Create
            // throws ArgumentNullException. Name and password errors come back together in one
            // result.
            var result = Validate(user, password ?? "");
            if (!result.Succeeded)
                return result;
            user.PasswordHash = PasswordHasher.HashPassword(password);
            user.SecurityStamp = Guid.NewGuid().ToString();
            db.Set<TUser>().Add(user);
            db.SaveChanges();
            return result;
        }

        public TUser FindById(string userId)
        {
            return db.Set<TUser>().Find(userId);
        }

        /// <summary>The user with this name and password, or null.</summary>
        public TUser Find(string userName, string password)
        {
            var user = db.Set<TUser>().FirstOrDefault(u => u.UserName == userName);
            return user != null && PasswordHasher.VerifyHashedPassword(user.PasswordHash, password) ? user : null;
        }

        public IdentityResult Update(TUser user)
        {
            var result = Validate(user, null);
            if (result.Succeeded)
            {
                if (db.Entry(user).State == EntityState.Detached)
                    db.Entry(user).State = EntityState.Modified;
                db.SaveChanges();
            }
            return result;
        }

        public IList<string> GetRoles(string userId)
        {
            return (from ur in db.Set<IdentityUserRole>()
                    join r in db.Set<IdentityRole>() on ur.RoleId equals r.Id
                    where ur.UserId == userId
                    select r.Name).ToList();
        }

        public bool IsInRole(string userId, string role)
        {
            return GetRoles(userId).Contains(role);
        }

        public IdentityResult AddToRole(string userId, string role)
        {
            var found = db.Set<IdentityRole>().FirstOrDefault(r => r.Name == role);
            // A missing role gives a failed result here, while Identity 2's EntityFramework
            // UserStore throws InvalidOperationException for it.
            if (found == null)
                return new IdentityResult("Role " + role + " does not exist.");
            // Here and in ChangePassword, RemovePassword and AddPassword, an unknown user Id gives
            // a failed result, where Identity 2's UserManager throws InvalidOperationException.
            if (FindById(userId) == null)
                return new IdentityResult("UserId not found.");
            if (IsInRole(userId, role))
                return new IdentityResult("User already in role.");
            db.Set<IdentityUserRole>().Add(new IdentityUserRole { UserId = userId, RoleId = found.Id });
            db.SaveChanges();
            return IdentityResult.Success;
        }

        public IdentityResult RemoveFromRole(string userId, string role)
        {
            var row = (from ur in db.Set<IdentityUserRole>()
                       join r in db.Set<IdentityRole>() on ur.RoleId equals r.Id
                       where ur.UserId == userId && r.Name == role
                       select ur).FirstOrDefault();
            if (row == null)
                return new IdentityResult("User is not in role.");
            db.Set<IdentityUserRole>().Remove(row);
            db.SaveChanges();
            return IdentityResult.Success;
        }

        public IdentityResult ChangePassword(string userId, string currentPassword, string newPassword)
        {
            var user = FindById(userId);
            if (user == null)
                return new IdentityResult("UserId not found.");
            if (!PasswordHasher.VerifyHashedPassword(user.PasswordHash, currentPassword))
                return new IdentityResult("Incorrect password.");
            return SetPassword(user, newPassword);
        }

        public IdentityResult RemovePassword(string userId)
        {
            var user = FindById(userId);
            if (user == null)
                return new IdentityResult("UserId not found.");
            // The security stamp is left as it was, whereas Identity 2 renews it when the password
            // is removed.
            user.PasswordHash = null;
            db.SaveChanges();
            return IdentityResult.Success;
        }

        public IdentityResult AddPassword(string userId, string password)
        {
            var user = FindById(userId);
            if (user == null)
                return new IdentityResult("UserId not found.");
            if (user.PasswordHash != null)
                return new IdentityResult("User already has a password set.");
            return SetPassword(user, password);
        }

        private IdentityResult SetPassword(TUser user, string password)
        {
            if (password == null || password.Length < RequiredLength)
                return new IdentityResult("Passwords must be at least " + RequiredLength + " characters.");
            user.PasswordHash = PasswordHasher.HashPassword(password);
            user.SecurityStamp = Guid.NewGuid().ToString();
            db.SaveChanges();
            return IdentityResult.Success;
        }

        public void Dispose() { }
    }

    public class RoleManager<TRole> : IDisposable where TRole : IdentityRole
    {
        private readonly DbContext db;

        public RoleManager(RoleStore<TRole> store) { db = store.Context; }

        public IQueryable<TRole> Roles { get { return db.Set<TRole>(); } }

        public bool RoleExists(string roleName)
        {
            return Roles.Any(r => r.Name == roleName);
        }

        public TRole FindById(string roleId)
        {
            return db.Set<TRole>().Find(roleId);
        }

        private IdentityResult Validate(TRole role)
        {
            if (string.IsNullOrWhiteSpace(role.Name))
                return new IdentityResult("Name cannot be null or empty.");
            if (Roles.Any(r => r.Name == role.Name && r.Id != role.Id))
                return new IdentityResult("Name " + role.Name + " is already taken.");
            return IdentityResult.Success;
        }

        public IdentityResult Create(TRole role)
        {
            var result = Validate(role);
            if (result.Succeeded)
            {
                db.Set<TRole>().Add(role);
                db.SaveChanges();
            }
            return result;
        }

        public IdentityResult Update(TRole role)
        {
            var result = Validate(role);
            if (result.Succeeded)
            {
                if (db.Entry(role).State == EntityState.Detached)
                    db.Entry(role).State = EntityState.Modified;
                db.SaveChanges();
            }
            return result;
        }

        /// <summary>Deletes the role with this role's Id, which may have been read through another context.</summary>
        public IdentityResult Delete(TRole role)
        {
            db.Set<TRole>().Remove(FindById(role.Id));
            db.SaveChanges();
            return IdentityResult.Success;
        }

        public void Dispose() { }
    }

    public static class IdentityExtensions
    {
        /// <summary>The user's Id, from the identity's NameIdentifier claim.</summary>
        public static string GetUserId(this IIdentity identity)
        {
            var claims = identity as ClaimsIdentity;
            var claim = claims == null ? null : claims.FindFirst(ClaimTypes.NameIdentifier);
            return claim == null ? null : claim.Value;
        }
    }
}
