CREATE DATABASE dmgl_edu
GO
USE dmgl_edu
GO
CREATE TABLE dbo.dm_lb (
    yhid nvarchar(50) NOT NULL,
    lbid nvarchar(50) NOT NULL,
    ty bit NULL,
    ty_sm nvarchar(200) NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    lbfl nvarchar(100) NULL,
    lbmc nvarchar(200) NULL,
    lbdm nvarchar(200) NULL,
    jfsm nvarchar(max) NULL,
    pfsm nvarchar(max) NULL,
    zysx nvarchar(max) NULL,
    zf int NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, lbid)
)
GO

CREATE TABLE dbo.dm_lb_xm (
    yhid nvarchar(50) NOT NULL,
    lbid nvarchar(50) NULL,
    xmid nvarchar(50) NOT NULL,
    ty bit NULL,
    ty_sm nvarchar(200) NULL,
    zt int NULL,
    xh int NULL,
    xmmc nvarchar(500) NULL,
    xmlx nvarchar(50) NULL,
    zdxm bit NULL,
    xmfz int NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, xmid)
)
GO

CREATE TABLE dbo.dm_lb_xmfz (
    yhid nvarchar(50) NOT NULL,
    lbid nvarchar(50) NULL,
    pgid nvarchar(50) NOT NULL,
    zt int NULL,
    fz1 int NULL,
    fz2 int NULL,
    fzsm nvarchar(500) NULL,
    jkjy nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, pgid)
)
GO

CREATE TABLE dbo.dm_lb_xmmx (
    yhid nvarchar(50) NOT NULL,
    lbid nvarchar(50) NULL,
    xmid nvarchar(50) NULL,
    pfxid nvarchar(50) NOT NULL,
    zt int NULL,
    xh int NULL,
    qz nvarchar(50) NULL,
    pfsm nvarchar(500) NULL,
    fz int NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, pfxid)
)
GO

CREATE TABLE dbo.dm_xx_njxx (
    yhid nvarchar(50) NOT NULL,
    njid nvarchar(50) NOT NULL,
    ty bit NULL,
    zt int NULL,
    dwid nvarchar(50) NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    nj int NULL,
    njmc nvarchar(100) NULL,
    njlx nvarchar(50) NULL,
    njzzid nvarchar(50) NULL,
    njzz nvarchar(50) NULL,
    njsm nvarchar(500) NULL,
    bz nvarchar(500) NULL,
    mid nvarchar(50) NULL,
    fdid nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, njid)
)
GO

CREATE TABLE dbo.dm_xx_bjxx (
    yhid nvarchar(50) NOT NULL,
    bjid nvarchar(50) NOT NULL,
    njid nvarchar(50) NULL,
    ty bit NULL,
    ty_sm nvarchar(200) NULL,
    zt int NULL,
    dwid nvarchar(50) NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    bj int NULL,
    bjmc nvarchar(100) NULL,
    bjlx nvarchar(50) NULL,
    bzrid nvarchar(50) NULL,
    bzr nvarchar(50) NULL,
    fbzrid nvarchar(50) NULL,
    fbzr nvarchar(50) NULL,
    bjsm nvarchar(500) NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, bjid)
)
GO

CREATE TABLE dbo.sj_xx_xsxx (
    yhid nvarchar(50) NOT NULL,
    xsid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NULL,
    njid nvarchar(50) NULL,
    njmc nvarchar(100) NULL,
    bjid nvarchar(50) NULL,
    bjmc nvarchar(100) NULL,
    xh nvarchar(50) NULL,
    xm nvarchar(50) NULL,
    ty bit NULL,
    ty_sj datetime NULL,
    ty_yy nvarchar(100) NULL,
    ty_sm nvarchar(200) NULL,
    ty_djr nvarchar(50) NULL,
    ty_djrid nvarchar(50) NULL,
    zt int NULL,
    fdid nvarchar(50) NULL,
    pid nvarchar(50) NULL,
    model bit NULL,
    rlcj bit NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, xsid)
)
GO

CREATE TABLE dbo.sj_files_url (
    yhid nvarchar(50) NOT NULL,
    fileid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NULL,
    dyb nvarchar(50) NULL,
    dybid nvarchar(50) NULL,
    filetype nvarchar(20) NULL,
    filename nvarchar(500) NULL,
    filesize nvarchar(50) NULL,
    fileurl nvarchar(max) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, fileid)
)
GO

CREATE TABLE dbo.dm_mindinfo (
    yhid nvarchar(50) NOT NULL,
    mid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NULL,
    mmc nvarchar(100) NULL,
    mip nvarchar(50) NULL,
    ty bit NULL,
    zt int NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, mid)
)
GO

CREATE TABLE dbo.dm_wtjd (
    yhid nvarchar(50) NOT NULL,
    wtid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    wtfl nvarchar(100) NULL,
    xh int NULL,
    wtlr nvarchar(max) NULL,
    wtda nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, wtid)
)
GO

CREATE TABLE dbo.dm_event (
    yhid nvarchar(50) NOT NULL,
    eventcode nvarchar(50) NOT NULL,
    eventtext nvarchar(200) NULL,
    ty bit NULL,
    zt int NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, eventcode)
)
GO

CREATE TABLE dbo.dm_location (
    yhid nvarchar(50) NOT NULL,
    locationid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NULL,
    locationname nvarchar(200) NULL,
    locationtype nvarchar(50) NULL,
    locationinfo nvarchar(500) NULL,
    ty bit NULL,
    zt int NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, locationid)
)
GO

CREATE TABLE dbo.sj_xx_xljk (
    yhid nvarchar(50) NOT NULL,
    sjid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NULL,
    njid nvarchar(50) NULL,
    bjid nvarchar(50) NULL,
    xsid nvarchar(50) NULL,
    xm nvarchar(50) NULL,
    lbid nvarchar(50) NULL,
    pgrq datetime NULL,
    df int NULL,
    fxfl nvarchar(50) NULL,
    fxdj nvarchar(50) NULL,
    jkjy nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, sjid)
)
GO

CREATE VIEW dbo.vw_xx_njxx AS
select nj.yhid, nj.njid, nj.ty, nj.zt, nj.dwid, nj.cjrq, nj.cjr, nj.cjrid, nj.nj, nj.njmc, nj.njlx, nj.njzzid, nj.njzz, nj.njsm, nj.bz, nj.mid, md.mmc, md.mip, nj.fdid, nj.last_modified,
    (select count(1) from dbo.dm_xx_bjxx bj where bj.yhid = nj.yhid and bj.njid = nj.njid and bj.zt = 0) as bjsl
from dbo.dm_xx_njxx nj
left join dbo.dm_mindinfo md on md.yhid = nj.yhid and md.mid = nj.mid
GO

CREATE VIEW dbo.vw_xx_xsxx AS
select xs.yhid, xs.xsid, xs.dwid, xs.njid, xs.njmc, xs.bjid, xs.bjmc, xs.xh, xs.xm, xs.ty, xs.zt, xs.fdid, xs.pid, xs.model, xs.rlcj, f.fileid, f.fileurl, xs.last_modified
from dbo.sj_xx_xsxx xs
left join dbo.sj_files_url f on f.yhid = xs.yhid and f.dyb = 'sj_xx_xsxx' and f.dybid = xs.xsid and f.zt = 0
where xs.zt = 0
GO

CREATE PROCEDURE dbo.proc_xsxx_xljk @yhid varchar(50), @dwid varchar(50), @njid varchar(50), @bjid varchar(50), @xm nvarchar(50), @fxfl nvarchar(50), @fxdj nvarchar(50), @type varchar(20)
AS
BEGIN
    IF @type='xltotal'
    BEGIN
        select l.fxfl, count(1) as num
        from dbo.sj_xx_xljk l
        where l.yhid = @yhid and l.zt = 0 and (@dwid = '' or l.dwid = @dwid) and (@njid = '' or l.njid = @njid) and (@bjid = '' or l.bjid = @bjid) and (@xm = '' or l.xm like '%' + @xm + '%')
        group by l.fxfl
        order by l.fxfl asc;
    END
    IF @type='xldjtotal'
    BEGIN
        select l.fxfl, l.fxdj, count(1) as num
        from dbo.sj_xx_xljk l
        where l.yhid = @yhid and l.zt = 0 and (@dwid = '' or l.dwid = @dwid) and (@njid = '' or l.njid = @njid) and (@bjid = '' or l.bjid = @bjid) and (@xm = '' or l.xm like '%' + @xm + '%') and l.fxfl = @fxfl
        group by l.fxfl, l.fxdj
        order by l.fxdj asc;
    END
    IF @type='fxdjtotal'
    BEGIN
        select l.fxdj, count(1) as num
        from dbo.sj_xx_xljk l
        where l.yhid = @yhid and l.zt = 0 and (@dwid = '' or l.dwid = @dwid) and (@njid = '' or l.njid = @njid) and (@bjid = '' or l.bjid = @bjid) and (@xm = '' or l.xm like '%' + @xm + '%')
        group by l.fxdj
        order by l.fxdj asc;
    END
    IF @type='qxtotal'
    BEGIN
        select convert(varchar(7), l.pgrq, 120) as rq, count(1) as num
        from dbo.sj_xx_xljk l
        where l.yhid = @yhid and l.zt = 0 and (@dwid = '' or l.dwid = @dwid) and (@njid = '' or l.njid = @njid) and (@bjid = '' or l.bjid = @bjid) and (@xm = '' or l.xm like '%' + @xm + '%')
        group by convert(varchar(7), l.pgrq, 120)
        order by rq asc;
    END
    IF @type='xlmx'
    BEGIN
        select l.sjid, l.xsid, l.xm, xs.xh, l.dwid, l.njid, nj.njmc, l.bjid, bj.bjmc, l.lbid, lb.lbmc, l.pgrq, l.df, l.fxfl, l.fxdj, l.jkjy, l.bz
        from dbo.sj_xx_xljk l
        left join dbo.sj_xx_xsxx xs on xs.yhid = l.yhid and xs.xsid = l.xsid
        left join dbo.dm_xx_njxx nj on nj.yhid = l.yhid and nj.njid = l.njid
        left join dbo.dm_xx_bjxx bj on bj.yhid = l.yhid and bj.bjid = l.bjid
        left join dbo.dm_lb lb on lb.yhid = l.yhid and lb.lbid = l.lbid
        where l.yhid = @yhid and l.zt = 0 and (@dwid = '' or l.dwid = @dwid) and (@njid = '' or l.njid = @njid) and (@bjid = '' or l.bjid = @bjid) and (@xm = '' or l.xm like '%' + @xm + '%') and (@fxfl = '' or l.fxfl = @fxfl) and (@fxdj = '' or l.fxdj = @fxdj)
        order by l.pgrq desc, l.xm asc;
        select convert(varchar(7), l.pgrq, 120) as rq, l.fxfl, count(1) as num
        from dbo.sj_xx_xljk l
        where l.yhid = @yhid and l.zt = 0 and (@dwid = '' or l.dwid = @dwid) and (@njid = '' or l.njid = @njid) and (@bjid = '' or l.bjid = @bjid) and (@xm = '' or l.xm like '%' + @xm + '%') and (@fxfl = '' or l.fxfl = @fxfl) and (@fxdj = '' or l.fxdj = @fxdj)
        group by convert(varchar(7), l.pgrq, 120), l.fxfl
        order by rq asc, l.fxfl asc;
    END
    IF @type='xllist'
    BEGIN
        select l.sjid, l.xsid, l.xm, xs.xh, l.dwid, l.njid, nj.njmc, l.bjid, bj.bjmc, l.lbid, lb.lbmc, l.pgrq, l.df, l.fxfl, l.fxdj, l.jkjy, l.bz
        from dbo.sj_xx_xljk l
        left join dbo.sj_xx_xsxx xs on xs.yhid = l.yhid and xs.xsid = l.xsid
        left join dbo.dm_xx_njxx nj on nj.yhid = l.yhid and nj.njid = l.njid
        left join dbo.dm_xx_bjxx bj on bj.yhid = l.yhid and bj.bjid = l.bjid
        left join dbo.dm_lb lb on lb.yhid = l.yhid and lb.lbid = l.lbid
        where l.yhid = @yhid and l.zt = 0 and (@dwid = '' or l.dwid = @dwid) and (@njid = '' or l.njid = @njid) and (@bjid = '' or l.bjid = @bjid) and (@xm = '' or l.xm like '%' + @xm + '%') and (@fxfl = '' or l.fxfl = @fxfl) and (@fxdj = '' or l.fxdj = @fxdj)
        order by l.pgrq desc, l.xm asc;
    END
    IF @type='qxlist'
    BEGIN
        select convert(varchar(7), l.pgrq, 120) as rq, l.fxfl, count(1) as num
        from dbo.sj_xx_xljk l
        where l.yhid = @yhid and l.zt = 0 and (@dwid = '' or l.dwid = @dwid) and (@njid = '' or l.njid = @njid) and (@bjid = '' or l.bjid = @bjid) and (@xm = '' or l.xm like '%' + @xm + '%') and (@fxfl = '' or l.fxfl = @fxfl) and (@fxdj = '' or l.fxdj = @fxdj)
        group by convert(varchar(7), l.pgrq, 120), l.fxfl
        order by rq asc, l.fxfl asc;
    END
END
GO
