-- ASP.NET Core Identity tables of the account repository, for SQLite: the EF Core Identity store
-- (IdentityDbContext<AccountUser>, string keys, the default schema without passkeys) plus the
-- AccountUser columns. The loader puts the repository prefix in front of every table name.
CREATE TABLE "{0}AccountRole" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_{0}AccountRole" PRIMARY KEY,
    "Name" TEXT NULL,
    "NormalizedName" TEXT NULL,
    "ConcurrencyStamp" TEXT NULL
);
GO
CREATE TABLE "{0}AccountUser" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_{0}AccountUser" PRIMARY KEY,
    "UserName" TEXT NULL,
    "NormalizedUserName" TEXT NULL,
    "Email" TEXT NULL,
    "NormalizedEmail" TEXT NULL,
    "EmailConfirmed" INTEGER NOT NULL,
    "PasswordHash" TEXT NULL,
    "SecurityStamp" TEXT NULL,
    "ConcurrencyStamp" TEXT NULL,
    "PhoneNumber" TEXT NULL,
    "PhoneNumberConfirmed" INTEGER NOT NULL,
    "TwoFactorEnabled" INTEGER NOT NULL,
    "LockoutEnd" TEXT NULL,
    "LockoutEnabled" INTEGER NOT NULL,
    "AccessFailedCount" INTEGER NOT NULL,
    "RepositoryName" TEXT NULL,
    "UUID" TEXT NULL,
    "UtcCreationDate" TEXT NOT NULL,
    "UtcLastModificationDate" TEXT NOT NULL,
    "UserId" TEXT NULL,
    "FullName" TEXT NULL
);
GO
CREATE TABLE "{0}AccountRoleClaim" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_{0}AccountRoleClaim" PRIMARY KEY AUTOINCREMENT,
    "RoleId" TEXT NOT NULL,
    "ClaimType" TEXT NULL,
    "ClaimValue" TEXT NULL,
    CONSTRAINT "FK_{0}AccountRoleClaim_{0}AccountRole_RoleId" FOREIGN KEY ("RoleId") REFERENCES "{0}AccountRole" ("Id") ON DELETE CASCADE
);
GO
CREATE TABLE "{0}AccountUserClaim" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_{0}AccountUserClaim" PRIMARY KEY AUTOINCREMENT,
    "UserId" TEXT NOT NULL,
    "ClaimType" TEXT NULL,
    "ClaimValue" TEXT NULL,
    CONSTRAINT "FK_{0}AccountUserClaim_{0}AccountUser_UserId" FOREIGN KEY ("UserId") REFERENCES "{0}AccountUser" ("Id") ON DELETE CASCADE
);
GO
CREATE TABLE "{0}AccountUserLogin" (
    "LoginProvider" TEXT NOT NULL,
    "ProviderKey" TEXT NOT NULL,
    "ProviderDisplayName" TEXT NULL,
    "UserId" TEXT NOT NULL,
    CONSTRAINT "PK_{0}AccountUserLogin" PRIMARY KEY ("LoginProvider", "ProviderKey"),
    CONSTRAINT "FK_{0}AccountUserLogin_{0}AccountUser_UserId" FOREIGN KEY ("UserId") REFERENCES "{0}AccountUser" ("Id") ON DELETE CASCADE
);
GO
CREATE TABLE "{0}AccountUserRole" (
    "UserId" TEXT NOT NULL,
    "RoleId" TEXT NOT NULL,
    CONSTRAINT "PK_{0}AccountUserRole" PRIMARY KEY ("UserId", "RoleId"),
    CONSTRAINT "FK_{0}AccountUserRole_{0}AccountRole_RoleId" FOREIGN KEY ("RoleId") REFERENCES "{0}AccountRole" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_{0}AccountUserRole_{0}AccountUser_UserId" FOREIGN KEY ("UserId") REFERENCES "{0}AccountUser" ("Id") ON DELETE CASCADE
);
GO
CREATE TABLE "{0}AccountUserToken" (
    "UserId" TEXT NOT NULL,
    "LoginProvider" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "Value" TEXT NULL,
    CONSTRAINT "PK_{0}AccountUserToken" PRIMARY KEY ("UserId", "LoginProvider", "Name"),
    CONSTRAINT "FK_{0}AccountUserToken_{0}AccountUser_UserId" FOREIGN KEY ("UserId") REFERENCES "{0}AccountUser" ("Id") ON DELETE CASCADE
);
GO
CREATE UNIQUE INDEX "{0}RoleNameIndex" ON "{0}AccountRole" ("NormalizedName");
GO
CREATE INDEX "IX_{0}AccountRoleClaim_RoleId" ON "{0}AccountRoleClaim" ("RoleId");
GO
CREATE INDEX "{0}EmailIndex" ON "{0}AccountUser" ("NormalizedEmail");
GO
CREATE UNIQUE INDEX "{0}UserNameIndex" ON "{0}AccountUser" ("NormalizedUserName");
GO
CREATE INDEX "IX_{0}AccountUserClaim_UserId" ON "{0}AccountUserClaim" ("UserId");
GO
CREATE INDEX "IX_{0}AccountUserLogin_UserId" ON "{0}AccountUserLogin" ("UserId");
GO
CREATE INDEX "IX_{0}AccountUserRole_RoleId" ON "{0}AccountUserRole" ("RoleId");
