CREATE DATABASE dmgl_au
GO
USE dmgl_au
GO
CREATE TABLE dbo.sj_registerinfo (
    yhid nvarchar(50) NOT NULL,
    userid nvarchar(50) NOT NULL,
    userphone nvarchar(50) NULL,
    useremail nvarchar(100) NULL,
    usertype nvarchar(20) NULL,
    username nvarchar(100) NULL,
    userpassword nvarchar(500) NULL,
    ty bit NULL,
    lastlogin datetime NULL,
    dwid nvarchar(50) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    cjrq datetime NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, userid)
)
GO

CREATE TABLE dbo.sj_registerinfo_bind (
    yhid nvarchar(50) NOT NULL,
    sjid nvarchar(50) NOT NULL,
    userid nvarchar(50) NULL,
    bind_userid nvarchar(100) NULL,
    userid_dyb nvarchar(20) NULL,
    cjrq datetime NULL,
    bz nvarchar(100) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, sjid)
)
GO
