-- Security schema of ZalroVia.Business.Security (SQL Server): users, roles, permissions and their relations.
CREATE TABLE SECUsers (
    UserId uniqueidentifier NOT NULL DEFAULT (NEWID()) PRIMARY KEY,
    UserName nvarchar(50) NOT NULL UNIQUE,
    FriendName nvarchar(50) NULL,
    Password nvarchar(50) NULL,
    Description nvarchar(255) NULL,
    Email nvarchar(100) NULL
);

CREATE TABLE SECRoles (
    ID int NOT NULL PRIMARY KEY,
    Name nvarchar(50) NOT NULL,
    Description nvarchar(255) NULL
);

CREATE TABLE SECPermissions (
    ID int NOT NULL PRIMARY KEY,
    FunctionKey nvarchar(100) NOT NULL,
    Name nvarchar(50) NULL,
    Description nvarchar(255) NULL,
    Type int NULL,
    ParentID int NULL,
    IsStop bit NOT NULL DEFAULT (0)
);

CREATE TABLE SECRoleUserRelation (
    UserId uniqueidentifier NOT NULL,
    RoleId int NOT NULL,
    PRIMARY KEY (UserId, RoleId)
);

CREATE TABLE SECPermissionRoleRelation (
    RoleID int NOT NULL,
    PermissionID int NOT NULL,
    PRIMARY KEY (RoleID, PermissionID)
);
