CREATE DATABASE dmgl_us
GO
USE dmgl_us
GO
CREATE TABLE dbo.bz_dwbm (
    yhid nvarchar(50) NOT NULL,
    bmid nvarchar(50) NOT NULL,
    bmid_f nvarchar(50) NULL,
    bmmc nvarchar(200) NULL,
    bmxx nvarchar(500) NULL,
    ty int NULL,
    bz nvarchar(500) NULL,
    hyfl nvarchar(100) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, bmid)
)
GO

CREATE TABLE dbo.bz_menus (
    yhid nvarchar(50) NOT NULL,
    cdid nvarchar(50) NOT NULL,
    cdid_f nvarchar(50) NULL,
    yyid nvarchar(50) NULL,
    dm nvarchar(100) NULL,
    jc nvarchar(200) NULL,
    qc nvarchar(200) NULL,
    address nvarchar(500) NULL,
    icon nvarchar(200) NULL,
    dxdm nvarchar(100) NULL,
    czfs nvarchar(100) NULL,
    url nvarchar(500) NULL,
    isParent bit NULL,
    isouter bit NULL,
    extenddata nvarchar(max) NULL,
    dwid nvarchar(50) NULL,
    syzt bit NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, cdid)
)
GO

CREATE TABLE dbo.bz_qxgl_czdx (
    yhid nvarchar(50) NOT NULL,
    dxid nvarchar(50) NOT NULL,
    dxlbid nvarchar(50) NULL,
    dxdm nvarchar(100) NULL,
    dxmc nvarchar(200) NULL,
    syzt bit NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, dxid)
)
GO

CREATE TABLE dbo.bz_qxgl_czlx (
    yhid nvarchar(50) NOT NULL,
    lxid nvarchar(50) NOT NULL,
    czdm nvarchar(100) NULL,
    czmc nvarchar(200) NULL,
    sx int NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, lxid)
)
GO

CREATE TABLE dbo.bz_qxgl_dxlb (
    yhid nvarchar(50) NOT NULL,
    dxlbid nvarchar(50) NOT NULL,
    yyid nvarchar(50) NULL,
    dxlbdm nvarchar(100) NULL,
    dxlbmc nvarchar(200) NULL,
    syzt bit NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, dxlbid)
)
GO

CREATE TABLE dbo.bz_sjzd_lb (
    yhid nvarchar(50) NOT NULL,
    zdlbid nvarchar(50) NOT NULL,
    yyid nvarchar(50) NULL,
    yymc nvarchar(200) NULL,
    zdlbid_f nvarchar(50) NULL,
    lb nvarchar(50) NULL,
    fzlb nvarchar(50) NULL,
    dm nvarchar(50) NULL,
    mc nvarchar(200) NULL,
    sd bit NULL,
    ty bit NULL,
    yz bit NULL,
    bzjb nvarchar(50) NULL,
    sm nvarchar(500) NULL,
    ptzd bit NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, zdlbid)
)
GO

CREATE TABLE dbo.bz_sjzd_xm (
    yhid nvarchar(50) NOT NULL,
    zdxmid nvarchar(50) NOT NULL,
    zdlbid nvarchar(50) NULL,
    zdlb nvarchar(50) NULL,
    fzlb nvarchar(50) NULL,
    dm nvarchar(50) NULL,
    mc nvarchar(200) NULL,
    fzdm nvarchar(200) NULL,
    sd bit NULL,
    ty bit NULL,
    bzjb nvarchar(50) NULL,
    xh tinyint NULL,
    sm nvarchar(500) NULL,
    ptzd bit NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (zdxmid, yhid)
)
GO

CREATE TABLE dbo.bz_xtsz (
    yhid nvarchar(50) NOT NULL,
    sjid nvarchar(50) NOT NULL,
    yyid nvarchar(50) NULL,
    yycx nvarchar(200) NULL,
    dm nvarchar(100) NULL,
    mc nvarchar(200) NULL,
    ty bit NULL,
    xs bit NULL,
    gd bit NULL,
    lx nvarchar(50) NULL,
    dqz nvarchar(max) NULL,
    mrz nvarchar(max) NULL,
    qzfw nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (sjid, yhid)
)
GO

CREATE TABLE dbo.bz_xzdq (
    yhid nvarchar(50) NOT NULL,
    dqid nvarchar(50) NOT NULL,
    dqid_f nvarchar(50) NULL,
    dqmc nvarchar(200) NULL,
    pybm nvarchar(200) NULL,
    xzjb int NULL,
    xzjbmc nvarchar(50) NULL,
    bjdm nvarchar(50) NULL,
    dqfhmc nvarchar(500) NULL,
    lng nvarchar(50) NULL,
    lat nvarchar(50) NULL,
    ty bit NULL,
    dwid nvarchar(50) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, dqid)
)
GO

CREATE TABLE dbo.bz_yydm (
    yhid nvarchar(50) NOT NULL,
    yyid nvarchar(50) NOT NULL,
    yymc nvarchar(200) NULL,
    icon nvarchar(500) NULL,
    yysm nvarchar(500) NULL,
    yydzdx nvarchar(200) NULL,
    url nvarchar(500) NULL,
    yyzt nvarchar(10) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, yyid)
)
GO

CREATE TABLE dbo.dm_dw_bmdm (
    yhid nvarchar(50) NOT NULL,
    bmid nvarchar(50) NOT NULL,
    bmid_f nvarchar(50) NULL,
    bmmc nvarchar(200) NULL,
    bmxx nvarchar(500) NULL,
    ty int NULL,
    bz nvarchar(500) NULL,
    dwid nvarchar(50) NOT NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, bmid, dwid)
)
GO

CREATE TABLE dbo.dm_dw_rydm (
    yhid nvarchar(50) NOT NULL,
    ryid nvarchar(50) NOT NULL,
    ryid_f nvarchar(50) NULL,
    gh nvarchar(50) NULL,
    xm nvarchar(50) NULL,
    xb nvarchar(10) NULL,
    csrq datetime NULL,
    lxdh nvarchar(50) NULL,
    sfz_hm nvarchar(50) NULL,
    dzyx nvarchar(100) NULL,
    bmid nvarchar(50) NULL,
    bmmc nvarchar(200) NULL,
    bmgl bit NULL,
    zw nvarchar(100) NULL,
    fjhm nvarchar(50) NULL,
    txdz nvarchar(500) NULL,
    rzsj datetime NULL,
    ty bit NULL,
    ty_sm nvarchar(500) NULL,
    bz nvarchar(500) NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, ryid)
)
GO

CREATE TABLE dbo.dm_dwdm (
    yhid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NOT NULL,
    dwid_f nvarchar(50) NULL,
    dwmc nvarchar(200) NULL,
    pybm nvarchar(200) NULL,
    dwxz nvarchar(50) NULL,
    dwjb tinyint NULL,
    dwlb nvarchar(50) NULL,
    zzjhdm nvarchar(50) NULL,
    dqid nvarchar(50) NULL,
    txdz nvarchar(500) NULL,
    lng nvarchar(50) NULL,
    lat nvarchar(50) NULL,
    lxr nvarchar(50) NULL,
    lxr_dh nvarchar(50) NULL,
    syzt bit NULL,
    syzt_sm nvarchar(500) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, dwid)
)
GO

CREATE TABLE dbo.dm_qxgl_czy (
    yhid nvarchar(50) NOT NULL,
    czyid nvarchar(50) NOT NULL,
    ryid nvarchar(50) NULL,
    userid nvarchar(50) NULL,
    dwid nvarchar(50) NULL,
    bjdm nvarchar(50) NULL,
    dm nvarchar(100) NULL,
    mm nvarchar(500) NULL,
    czyjb tinyint NULL,
    czyjbmc nvarchar(100) NULL,
    mb bit NULL,
    ty bit NULL,
    bz nvarchar(500) NULL,
    pas_lastmodified datetime NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjryid nvarchar(50) NULL,
    cjr nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, czyid)
)
GO

CREATE TABLE dbo.dm_qxgl_czyjs (
    yhid nvarchar(50) NOT NULL,
    czyid nvarchar(50) NOT NULL,
    jsid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjrid nvarchar(50) NULL,
    cjr nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, czyid, jsid)
)
GO

CREATE TABLE dbo.dm_qxgl_js (
    yhid nvarchar(50) NOT NULL,
    jsid nvarchar(50) NOT NULL,
    jsdm nvarchar(200) NULL,
    jsmc nvarchar(200) NULL,
    jsjb tinyint NULL,
    jsjbmc nvarchar(100) NULL,
    sm nvarchar(500) NULL,
    ty bit NULL,
    gd bit NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjrid nvarchar(50) NULL,
    cjr nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (jsid, yhid)
)
GO

CREATE TABLE dbo.dm_qxgl_js_glmk (
    yhid nvarchar(50) NOT NULL,
    jsid nvarchar(50) NOT NULL,
    yyid nvarchar(50) NOT NULL,
    yycx nvarchar(200) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (jsid, yyid, yhid)
)
GO

CREATE TABLE dbo.dm_qxgl_js_qx (
    yhid nvarchar(50) NOT NULL,
    jsid nvarchar(50) NOT NULL,
    dxlbdm nvarchar(100) NOT NULL,
    czdm nvarchar(100) NOT NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (jsid, yhid, dxlbdm, czdm)
)
GO

CREATE TABLE dbo.dm_sjzd_lb (
    yhid nvarchar(50) NOT NULL,
    zdlbid nvarchar(50) NOT NULL,
    yyid nvarchar(50) NULL,
    yymc nvarchar(200) NULL,
    zdlbid_f nvarchar(50) NULL,
    lb nvarchar(50) NULL,
    fzlb nvarchar(50) NULL,
    dm nvarchar(50) NULL,
    mc nvarchar(200) NULL,
    sd bit NULL,
    ty bit NULL,
    yz bit NULL,
    bzjb nvarchar(50) NULL,
    sm nvarchar(500) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, zdlbid)
)
GO

CREATE TABLE dbo.dm_sjzd_xm (
    yhid nvarchar(50) NOT NULL,
    zdxmid nvarchar(50) NOT NULL,
    zdlbid nvarchar(50) NULL,
    zdlb nvarchar(50) NULL,
    fzlb nvarchar(50) NULL,
    dm nvarchar(50) NULL,
    mc nvarchar(200) NULL,
    fzdm nvarchar(200) NULL,
    sd bit NULL,
    ty bit NULL,
    bzjb nvarchar(50) NULL,
    xh tinyint NULL,
    sm nvarchar(500) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (zdxmid, yhid)
)
GO

CREATE TABLE dbo.dm_xtsz (
    yhid nvarchar(50) NOT NULL,
    sjid nvarchar(50) NOT NULL,
    yyid nvarchar(50) NULL,
    yycx nvarchar(200) NULL,
    dm nvarchar(100) NULL,
    mc nvarchar(200) NULL,
    ty bit NULL,
    xs bit NULL,
    gd bit NULL,
    lx nvarchar(50) NULL,
    dqz nvarchar(max) NULL,
    mrz nvarchar(max) NULL,
    qzfw nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (sjid, yhid)
)
GO

CREATE TABLE dbo.dm_xtsz_local (
    yhid nvarchar(50) NOT NULL,
    sjid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NOT NULL,
    yyid nvarchar(50) NULL,
    yycx nvarchar(200) NULL,
    dm nvarchar(100) NULL,
    mc nvarchar(200) NULL,
    ty bit NULL,
    xs bit NULL,
    gd bit NULL,
    lx nvarchar(50) NULL,
    dqz nvarchar(max) NULL,
    mrz nvarchar(max) NULL,
    qzfw nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, sjid, dwid)
)
GO

CREATE TABLE dbo.dm_yhz (
    yhid nvarchar(50) NOT NULL,
    yhzmc nvarchar(200) NULL,
    yhzfl nvarchar(100) NULL,
    yhzlx nvarchar(100) NULL,
    fzr nvarchar(50) NULL,
    fzr_dh nvarchar(50) NULL,
    fzr_yx nvarchar(100) NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid)
)
GO

CREATE TABLE dbo.dm_yw_cpxx (
    yhid nvarchar(50) NOT NULL,
    cpid nvarchar(50) NOT NULL,
    cpmc nvarchar(200) NULL,
    cpsm nvarchar(max) NULL,
    cpjg nvarchar(200) NULL,
    yyms nvarchar(200) NULL,
    fmimg nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    ty bit NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, cpid)
)
GO

CREATE TABLE dbo.dm_yw_ywry (
    yhid nvarchar(50) NOT NULL,
    czyid nvarchar(50) NOT NULL,
    gdlx nvarchar(500) NULL,
    ty int NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, czyid)
)
GO

CREATE TABLE dbo.sj_xlh (
    yhid nvarchar(50) NOT NULL,
    xlh nvarchar(max) NULL,
    stoken nvarchar(max) NULL,
    exptime datetime NULL,
    sy bit NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    cjrq datetime NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid)
)
GO

CREATE TABLE dbo.sj_xlh_yymx (
    yhid nvarchar(50) NOT NULL,
    yyid nvarchar(50) NOT NULL,
    yymc nvarchar(200) NULL,
    exptime datetime NULL,
    ty bit NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    cjrq datetime NULL,
    bz nvarchar(500) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, yyid)
)
GO

CREATE TABLE dbo.sj_yw_gdjl (
    yhid nvarchar(50) NOT NULL,
    gdid nvarchar(50) NOT NULL,
    dh nvarchar(50) NULL,
    gdlx nvarchar(50) NULL,
    gdrq datetime NULL,
    gdtitle nvarchar(200) NULL,
    gdlr nvarchar(max) NULL,
    tjyhid nvarchar(50) NULL,
    tjyhmc nvarchar(200) NULL,
    tjdwid nvarchar(50) NULL,
    tjdwmc nvarchar(200) NULL,
    tjr nvarchar(50) NULL,
    tjrid nvarchar(50) NULL,
    gdsl bit NULL,
    gdsl_sj datetime NULL,
    gdsl_slr nvarchar(50) NULL,
    gdsl_slrid nvarchar(50) NULL,
    gdsl_sljg nvarchar(50) NULL,
    gdsl_sljgsm nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    cjrq datetime NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, gdid)
)
GO

CREATE TABLE dbo.sj_yw_yhxx (
    yhid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NOT NULL,
    dwmc nvarchar(200) NULL,
    sjly nvarchar(100) NULL,
    dqid nvarchar(50) NULL,
    txdz nvarchar(500) NULL,
    dwlb nvarchar(100) NULL,
    ywlx nvarchar(100) NULL,
    gzznum int NULL,
    lxr nvarchar(50) NULL,
    lxr_dh nvarchar(50) NULL,
    ty bit NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, dwid)
)
GO

CREATE TABLE dbo.sj_yw_yhxx_cp (
    yhid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NOT NULL,
    cpid nvarchar(50) NOT NULL,
    cpmc nvarchar(200) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, dwid, cpid)
)
GO

CREATE TABLE dbo.sj_yw_yhxx_ywxx (
    yhid nvarchar(50) NOT NULL,
    sjid nvarchar(50) NOT NULL,
    dwid nvarchar(50) NULL,
    sjlb nvarchar(100) NULL,
    xh int NULL,
    v1 nvarchar(1000) NULL,
    v2 nvarchar(1000) NULL,
    v3 nvarchar(1000) NULL,
    ty bit NULL,
    sm nvarchar(500) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    cjrq datetime NULL,
    cjr nvarchar(50) NULL,
    cjrid nvarchar(50) NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, sjid)
)
GO

CREATE TABLE dbo.sj_yw_yhzcjl (
    yhid nvarchar(50) NOT NULL,
    zcid nvarchar(50) NOT NULL,
    zcyhid nvarchar(50) NULL,
    zcrq datetime NULL,
    zcr nvarchar(50) NULL,
    zcrid nvarchar(50) NULL,
    y_xlh nvarchar(max) NULL,
    x_xlh nvarchar(max) NULL,
    bz nvarchar(500) NULL,
    dwid nvarchar(50) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, zcid)
)
GO

CREATE TABLE dbo.sj_yw_yybbgl (
    yhid nvarchar(50) NOT NULL,
    sjid nvarchar(50) NOT NULL,
    cpid nvarchar(50) NULL,
    cpmc nvarchar(200) NULL,
    wjfl nvarchar(100) NULL,
    wjflxh int NULL,
    wjtitle nvarchar(200) NULL,
    wjsm nvarchar(max) NULL,
    wjdx nvarchar(50) NULL,
    wjdz nvarchar(1000) NULL,
    scr nvarchar(50) NULL,
    scrq datetime NULL,
    yxq datetime NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, sjid)
)
GO

CREATE TABLE dbo.sj_yw_yyxzjl (
    yhid nvarchar(50) NOT NULL,
    xzid nvarchar(50) NOT NULL,
    sjid nvarchar(50) NULL,
    xzrq datetime NULL,
    xzr nvarchar(50) NULL,
    xzrid nvarchar(50) NULL,
    bz nvarchar(500) NULL,
    zt int NULL,
    last_modified datetime NULL,
    PRIMARY KEY (yhid, xzid)
)
GO

CREATE VIEW dbo.vw_yw_ywry AS
select czy.yhid, czy.czyid, czy.ryid, czy.dwid, ry.gh, ry.xm, ry.xb, ry.lxdh, ry.dzyx, ry.bmid, ry.bmmc, ry.zw, ywry.gdlx, isnull(ywry.ty, 1) as ty, ywry.bz, czy.zt, ywry.last_modified
from dbo.dm_qxgl_czy czy
inner join dbo.dm_dw_rydm ry on ry.yhid = czy.yhid and ry.ryid = czy.ryid and ry.zt = 0
left join dbo.dm_yw_ywry ywry on ywry.yhid = '000000' and ywry.czyid = czy.czyid and ywry.zt = 0
GO

CREATE VIEW dbo.vw_bbgl_xzjl AS
select xz.yhid, xz.xzid, xz.sjid, bb.cpid, bb.cpmc, bb.wjfl, bb.wjflxh, bb.wjtitle, bb.wjsm, bb.wjdx, bb.scr, bb.scrq, xz.xzrq, xz.xzr, xz.xzrid, xz.bz, xz.zt, xz.last_modified
from dbo.sj_yw_yyxzjl xz
inner join dbo.sj_yw_yybbgl bb on bb.yhid = xz.yhid and bb.sjid = xz.sjid
GO
