CREATE DATABASE dmgl_ht
GO
USE dmgl_ht
GO
CREATE TABLE dbo.dm_zsk (
    yhid nvarchar(50) NOT NULL,
    zsid nvarchar(50) NOT NULL,
    ty bit NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    xh int NULL,
    title nvarchar(200) NULL,
    description nvarchar(1000) NULL,
    groupid nvarchar(50) NULL,
    groupname nvarchar(200) NULL,
    code nvarchar(500) NULL,
    badge nvarchar(50) NULL,
    liststyle nvarchar(50) NULL,
    keywords nvarchar(500) NULL,
    author nvarchar(100) NULL,
    tags nvarchar(200) NULL,
    tags_id nvarchar(50) NULL,
    tags_pid nvarchar(50) NULL,
    xqph nvarchar(500) NULL,
    publistime datetime NULL,
    sfyc bit NULL,
    yc_author nvarchar(100) NULL,
    viewimgurl nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, zsid)
)
GO

CREATE TABLE dbo.dm_zsk_group (
    yhid nvarchar(50) NOT NULL,
    groupid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    groupname nvarchar(200) NULL,
    totalnum int NULL,
    groupinfo nvarchar(1000) NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, groupid)
)
GO

CREATE TABLE dbo.dm_zsk_info (
    yhid nvarchar(50) NOT NULL,
    sjid nvarchar(50) NOT NULL,
    zsid nvarchar(50) NULL,
    zt int NULL,
    xh int NULL,
    infotype nvarchar(50) NULL,
    pinfo nvarchar(max) NULL,
    info nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, sjid)
)
GO

CREATE TABLE dbo.dm_zsk_tagtype (
    yhid nvarchar(50) NOT NULL,
    id nvarchar(50) NOT NULL,
    pid nvarchar(50) NULL,
    code nvarchar(200) NULL,
    mc nvarchar(100) NULL,
    xh int NULL,
    isLeaf bit NULL,
    ty bit NULL,
    zt int NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, id)
)
GO
