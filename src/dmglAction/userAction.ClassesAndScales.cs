/*
 * Request handlers read a JSON body from _p.bodyinfo, check the operator's rights through
 * CheckOperator, load or create models through the b* data objects or run SQL through DbHelper,
 * then put code, msg and result into _p and return Tools.HttpBackObj(_p). The first group works on
 * dm_xx_bjxx rows that belong to a dm_xx_njxx row. The 量表处理 region works on a three-level
 * hierarchy: dm_lb rows, their dm_lb_xm items and the items' dm_lb_xmmx entries. Each save follows
 * the same steps: look up by id, create a record with a new id from Tools.GetTableid when none is
 * found, copy the request fields, validate, then call Add or Update. No handler here removes a
 * row: a delete sets zt to 1, every list query filters zt=0, and ty is flipped as a separate
 * toggle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using OtherHelper;
using CoreDLL;
using DBCore;
using AuthHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CoreModels;

namespace dmglAction {
    public partial class userAction {

        /// <summary>
        /// 班级信息保存
        /// </summary>
        /// <returns></returns>
        public string bjxxSave() {

            try {

                JObject ParJo = JObject.Parse(_p.bodyinfo);

                string njid = ParJo["njid"] == null ? string.Empty : ParJo["njid"].ToString();
                string bjid = ParJo["bjid"] == null ? string.Empty : ParJo["bjid"].ToString();

                // The right checked depends only on whether the request carries a bjid: empty
                // means "add", anything else "edit", even when that bjid later matches no row and
                // a new record is created.
                CheckOperator.AppCheckOperator( Czy.czyid, "dm_xx_bjxx", string.IsNullOrEmpty( bjid ) ? "add" : "edit" );

                // njid must resolve to an existing dm_xx_njxx row for this yhid. Otherwise nothing
                // else is read or written, and only the message in the else branch is returned.
                dm_xx_njxx djn = bDmxxnjxx.GetModel( Czy.yhid, njid );

                if ( djn != null ) {

                    bool IsAdd = false;

                    dm_xx_bjxx xxbj = bDmxxbjxx.GetModel( Czy.yhid, bjid );

                    // No row for bjid, including an empty bjid, means a new record. It gets a
                    // fresh id from Tools.GetTableid, the parent's njid, the operator's yhid and
                    // dwid, and the creation fields, and IsAdd later selects Add over Update. On
                    // edit, njid and these fields keep their stored values.
                    if ( xxbj == null ) {

                        xxbj = new dm_xx_bjxx();

                        xxbj.yhid = Czy.yhid;
                        xxbj.bjid = Tools.GetTableid( Czy.dwid );
                        xxbj.njid = djn.njid;
                        xxbj.ty = false;
                        xxbj.zt = 0;
                        xxbj.dwid = Czy.dwid;
                        xxbj.cjrq = DateTime.Now;
                        xxbj.cjr = Czy.xm;
                        xxbj.cjrid = Czy.ryid;

                        IsAdd = true;

                    }

                    // A missing bj becomes DefaultValue.DefaultValueForInt, the value the checks
                    // below treat as absent. A value that Convert.ToInt32 cannot convert throws
                    // and ends in the catch.
                    xxbj.bj = ParJo["bj"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32( ParJo["bj"] );
                    xxbj.bjmc = ParJo["bjmc"] == null ? string.Empty : Convert.ToString( ParJo["bjmc"] );
                    xxbj.bjlx = ParJo["bjlx"] == null ? string.Empty : Convert.ToString( ParJo["bjlx"] );

                    xxbj.bzrid = ParJo["bzrid"] == null ? string.Empty : Convert.ToString( ParJo["bzrid"] );

                    // The name is copied from the dm_dw_rydm row for the given id. When no row
                    // matches, bzr (and fbzr below) keeps the value the record already had, which
                    // for a new record is its default.
                    dm_dw_rydm ryModel = bDmdwrydm.GetModel( Czy.yhid, xxbj.bzrid );

                    if ( ryModel != null ) {

                        xxbj.bzr = ryModel.xm;

                    }

                    xxbj.fbzrid = ParJo["fbzrid"] == null ? string.Empty : Convert.ToString( ParJo["fbzrid"] );

                    ryModel = bDmdwrydm.GetModel( Czy.yhid, xxbj.fbzrid );

                    if ( ryModel != null ) {

                        xxbj.fbzr = ryModel.xm;

                    }

                    xxbj.bjsm = ParJo["bjsm"] == null ? string.Empty : Convert.ToString( ParJo["bjsm"] );
                    xxbj.bz = ParJo["bz"] == null ? string.Empty : Convert.ToString( ParJo["bz"] );

                    xxbj.last_modified = DateTime.Now;

                    // Only the first failing check in this chain sets the message. The duplicate
                    // check below may still replace it.
                    if ( string.IsNullOrEmpty( xxbj.bjmc ) ) {
                        _p.msg = "年级名称不能为空";
                    } else if ( xxbj.bj == DefaultValue.DefaultValueForInt ) {
                        _p.msg = "年级不能为空";
                    } else if ( string.IsNullOrEmpty( xxbj.bjlx ) ) {
                        _p.msg = "年级类型不能为空";
                    } else if ( string.IsNullOrEmpty( xxbj.bzrid ) ) {
                        _p.msg = "年级组长不能为空";
                    }

                    // Another active row under the same njid with the same bjlx and bj blocks the
                    // save. The bjid<> clause leaves out the record itself, so re-saving an
                    // unchanged record passes. For example, editing row A with bj=3 is rejected
                    // only if a different row B in that njid also has bj=3 and the same bjlx.
                    List<dm_xx_bjxx> listbj = bDmxxbjxx.GetModelFilter( xxbj.yhid, " and bjlx='" + SqlValue( xxbj.bjlx ) + "' and bj='" + xxbj.bj.ToString() + "' and bjid<>'" + SqlValue( xxbj.bjid ) + "' and njid='" + SqlValue( xxbj.njid ) + "' and zt=0" );

                    if ( listbj.Count > 0 ) {
                        _p.msg = "当前班级已存在";
                    }

                    // Add or Update runs only when no check above left text in _p.msg.
                    if ( string.IsNullOrEmpty( _p.msg ) ) {
                    if ( IsAdd ) {
                        bDmxxbjxx.Add( xxbj );
                    } else {
                        bDmxxbjxx.Update( xxbj );
                    }

                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    ObjResult = JObject.Parse( JsonConvert.SerializeObject( xxbj ) );
                    // key/value and title/label repeat bjid and bjmc, so the saved record carries
                    // the same option fields as the rows returned by bjxxlist.
                    ObjResult.Add( "key", xxbj.bjid );
                    ObjResult.Add( "title", xxbj.bjmc );
                    ObjResult.Add( "value", xxbj.bjid );
                    ObjResult.Add( "label", xxbj.bjmc );
                    _p.result = ObjResult;
                    }

                } else {
                    _p.msg = "无效的年级信息";
                }

            } catch ( Exception ex ) {

                // Any exception from parsing, conversion or data access ends here. Its message is
                // returned, and this path never sets _p.code to _ok.
                _p.msg = ex.Message.ToString();
            }

            // Every path through the method ends in this one call, which receives _p with whatever
            // code, msg and result were set above.
            return Tools.HttpBackObj( _p );
        }

        /// <summary>
        /// 班级状态处理
        /// </summary>
        /// <returns></returns>
        public string bjxxState() {


            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                string njid = ParJo["njid"] == null ? string.Empty : ParJo["njid"].ToString();
                string bjid = ParJo["bjid"] == null ? string.Empty : ParJo["bjid"].ToString();
                string type = ParJo["type"] == null ? string.Empty : ParJo["type"].ToString();

                // "delete" is checked as its own right. Every other type, including "ty" and "hb",
                // is checked as "edit".
                CheckOperator.AppCheckOperator( Czy.czyid, "dm_xx_bjxx", type=="delete" ? type : "edit" );

                dm_xx_njxx djn = bDmxxnjxx.GetModel( Czy.yhid, njid );

                if ( djn != null ) {

                    // Both njid and bjid must resolve before any type is handled. The njid row
                    // also supplies njmc for the text that "hb" writes to merged rows.
                    dm_xx_bjxx xxbj = bDmxxbjxx.GetModel( Czy.yhid, bjid );

                    if ( xxbj != null ) {

                        // "ty" returns the updated record, "delete" returns no result, and a type
                        // that matches no case changes nothing and leaves _p.code and _p.msg as
                        // they were.
                        switch ( type ) {

                            case "ty"://停用或恢复使用中
                                // Each call flips ty, so sending the same request twice returns
                                // the record to its first state.
                                xxbj.ty = !xxbj.ty;
                                xxbj.last_modified = DateTime.Now;
                                bDmxxbjxx.Update( xxbj );
                                _p.code = StatusCode._ok;
                                _p.msg = "数据状态变更完成";
                                _p.result = JObject.Parse( JsonConvert.SerializeObject( xxbj ) );
                                break;
                            case "delete"://删除
                                // Setting zt to 1 drops the row from every list and duplicate
                                // query here, because they all filter zt=0. The row itself stays
                                // in the table.
                                xxbj.zt = 1;
                                xxbj.last_modified = DateTime.Now;
                                bDmxxbjxx.Update( xxbj );
                                _p.code = StatusCode._ok;
                                _p.msg = "数据删除变更完成";
                                break;
                            case "hb":

                                // "hb" collects every statement first and hands the whole list to
                                // DbHelper.ExecuteSqlTran in one call, instead of updating row by
                                // row.
                                ArrayList aryUpSql = new ArrayList();

                                string otherbjid = ParJo["otherbjid"] == null ? string.Empty : ParJo["otherbjid"].ToString();

                                // otherbjid must hold a JSON array of id strings, for example
                                // ["a","b"]. Malformed JSON throws and is reported through the
                                // catch.
                                string[] bjay = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>( otherbjid );

                                foreach ( string tybjid in bjay ) {

                                    // Ids that match no row are skipped. Each match adds two
                                    // statements: an update setting the source row's ty to true
                                    // with a ty_sm naming the target, and an update of sj_xx_xsxx.
                                    // That second update moves rows with zt=0, the target's yhid
                                    // and dwid, and the source's njid and bjid over to the target
                                    // bjid.
                                    dm_xx_bjxx mytybj = bDmxxbjxx.GetModel( Czy.yhid, tybjid );

                                    if ( mytybj != null ) {

                                        mytybj.ty = true;
                                        mytybj.ty_sm = "班级合并到"+ djn.njmc + xxbj.bjmc;

                                        aryUpSql.Add( bDmxxbjxx.UpdateSql( mytybj ) );

                                        aryUpSql.Add( "update "+ConfigSetting._EDU+".dbo.sj_xx_xsxx set bjid='"+ xxbj.bjid + "' where zt=0 and yhid='"+xxbj.yhid+"' and dwid='"+xxbj.dwid+"' and njid='"+mytybj.njid+"' and bjid='"+ mytybj.bjid + "'");

                                    }

                                }

                                // With two matching ids, aryUpSql holds four statements. If none
                                // match, the list stays empty, nothing runs, and only the message
                                // below is returned.
                                if ( aryUpSql.Count > 0 ) {

                                    DbHelper.ExecuteSqlTran( aryUpSql );

                                    _p.code = StatusCode._ok;
                                    _p.msg = "班级合并完成";

                                } else {
                                    _p.msg="没有需要执行的数据";
                                }

                                break;
                        }

                    } else {
                        _p.msg = "无效的班级信息";
                    }

                } else {
                    _p.msg = "无效的年级信息";
                }


            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }

        /// <summary>
        /// 获取班级信息列表
        /// </summary>
        /// <returns></returns>
        public string bjxxlist() {

            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                // dwid falls back to the operator's Czy.dwid and is replaced only by a non-empty
                // dwid from the request.
                string dwid = Czy.dwid;

                if ( ParJo["dwid"] != null ) {
                    if ( !string.IsNullOrEmpty( ParJo["dwid"].ToString() ) ) {
                        dwid = ParJo["dwid"].ToString();
                    }
                }

                string njid = ParJo["njid"] == null ? string.Empty : ParJo["njid"].ToString();

                // Each row carries bjid as both key and value and bjmc as both label and title,
                // plus bjlx, ordered by bj ascending. An empty njid matches only rows whose njid
                // is an empty string.
                ArrResult = DbHelper.QueryArr( "select bjid as [key],bjid as value,bjmc as label,bjmc as title,bjlx from " + ConfigSetting._EDU + ".dbo.dm_xx_bjxx where zt=0 and dwid='" + SqlValue( dwid ) + "' and njid='" + SqlValue( njid ) + "' and yhid='" + Czy.yhid + "' order by bj asc" );


                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;

            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }



        #region 量表处理


        /// <summary>
        /// 量表树数据
        /// </summary>
        /// <returns></returns>
        public string lbTree() {

            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                CheckOperator.AppCheckOperator( Czy.czyid, "dm_lb", "browse" );

                // The first level has one non-leaf node per distinct lbfl among the active dm_lb
                // rows of this yhid. Its key is the lbfl text itself, which the loop below uses to
                // fetch that group's rows.
                ArrResult = DbHelper.QueryArr( "select distinct lbfl as title,lbfl as [key],convert(bit,0) as isLeaf from " + ConfigSetting._EDU + ".dbo.dm_lb where yhid='" + Czy.yhid + "' and zt=0" );

                foreach ( JObject item1 in ArrResult ) {

                    string tylbfl = item1["key"].ToString();

                    // The second level holds the group's active dm_lb rows, marked isLeaf and
                    // keyed by lbid. Rows with ty set are included, because only zt is filtered.
                    JArray arrlb = DbHelper.QueryArr( "select lbid as [key],lbmc as title,convert(bit,1) as isLeaf,lbfl,lbmc,lbdm,jfsm,pfsm,zysx,zf,ty,ty_sm from " + ConfigSetting._EDU + ".dbo.dm_lb where yhid='" + Czy.yhid + "' and lbfl='" + SqlValue( tylbfl ) + "' and zt=0" );

                    foreach ( JObject item2 in arrlb ) {

                        // Each leaf gets xmlist (dm_lb_xm by xh), and each item gets pflist
                        // (dm_lb_xmmx by xh). One query runs per group, per dm_lb row and per
                        // item. For example, 2 groups with 3 rows each and 4 items per row make 1
                        // + 2 + 6 + 24 = 33 queries.
                        JArray arrxm = DbHelper.QueryArr( "select xmid as [key],* from " + ConfigSetting._EDU + ".dbo.dm_lb_xm where yhid='" + Czy.yhid + "' and lbid='" + item2["key"].ToString() + "' and zt=0 order by xh asc" );

                        foreach ( JObject item3 in arrxm ) {

                            JArray arrpfmx = DbHelper.QueryArr( "select pfxid as [key],* from " + ConfigSetting._EDU + ".dbo.dm_lb_xmmx where yhid='" + Czy.yhid + "' and lbid='" + item2["key"].ToString() + "' and xmid='" + item3["key"].ToString() + "' and zt=0 order by xh asc" );

                            item3.Add( "pflist", arrpfmx );

                        }

                        item2.Add( "xmlist", arrxm );


                    }

                    // children is attached only after the inner loops have filled arrlb, so each
                    // group node already holds its complete subtree.
                    item1.Add( "children", arrlb );

                }

                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;

            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }

        /// <summary>
        /// 量表基本信息
        /// </summary>
        public string lbInfo() {
            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                CheckOperator.AppCheckOperator( Czy.czyid, "dm_lb", "browse" );

                string lbid = ParJo["lbid"] == null ? string.Empty : ParJo["lbid"].ToString();

                // This builds a nesting similar to lbTree's, but from typed models for one dm_lb
                // row. pfxm holds each dm_lb_xm with its entries under pflr, and fzmx holds the
                // row's dm_lb_xmfz list ordered by fz1. The key names differ from lbTree's xmlist
                // and pflist, so the two calls return different field names.
                dm_lb lb = bDmlb.GetModel( Czy.yhid, lbid );


                if ( lb != null ) {

                    ObjResult = JObject.Parse( JsonConvert.SerializeObject( lb ) );

                    List<dm_lb_xm> listXm = bDmlbxm.GetModelFilter( lb.yhid, " and lbid='" + lb.lbid + "' and zt=0 order by xh asc" );

                    JArray arrXm = new JArray();

                    foreach ( dm_lb_xm xm in listXm ) {

                        JObject objXm = JObject.Parse( JsonConvert.SerializeObject( xm ) );

                        List<dm_lb_xmmx> listXmpf = bDmlbxmmx.GetModelFilter( lb.yhid, " and lbid='" + lb.lbid + "' and xmid='" + xm.xmid + "' and zt=0 order by xh asc" );

                        JArray arrXmpf = JArray.Parse( JsonConvert.SerializeObject( listXmpf ) );

                        objXm.Add( "pflr", arrXmpf );

                        arrXm.Add( objXm );

                    }

                    ObjResult.Add( "pfxm", arrXm );

                    //分值范围
                    List<dm_lb_xmfz> listXmpfFZ = bDmlbxmfz.GetModelFilter( lb.yhid, " and lbid='" + lb.lbid + "' and zt=0 order by fz1 asc" );

                    JArray arrXmpfFZ = JArray.Parse( JsonConvert.SerializeObject( listXmpfFZ ) );

                    ObjResult.Add( "fzmx" , arrXmpfFZ );

                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ObjResult;

                } else {
                    _p.msg = "无效的量表信息";
                }

            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }

        /// <summary>
        /// 量表信息保存
        /// </summary>
        public string lbSave() {
            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                string lbid = ParJo["lbid"] == null ? string.Empty : ParJo["lbid"].ToString();

                // As in bjxxSave, "add" is checked only for an empty lbid. A non-empty lbid that
                // matches no row still creates a new record with a new id.
                CheckOperator.AppCheckOperator( Czy.czyid, "dm_lb", string.IsNullOrEmpty( lbid ) ? "add" : "edit" );

                dm_lb lb = bDmlb.GetModel( Czy.yhid, lbid );

                bool IsAdd = false;

                if ( lb == null ) {

                    #region 新增

                    lb = new dm_lb();
                    lb.yhid = Czy.yhid;
                    lb.lbid = Tools.GetTableid( Czy.dwid );
                    lb.ty = false;
                    lb.dwid = Czy.dwid;
                    lb.zt = 0;
                    lb.cjrq = DateTime.Now;
                    lb.cjr = Czy.xm;
                    lb.cjrid = Czy.ryid;

                    IsAdd = true;
                    #endregion

                }

                lb.lbfl = ParJo["lbfl"] == null ? string.Empty : Convert.ToString( ParJo["lbfl"] );
                lb.lbmc = ParJo["lbmc"] == null ? string.Empty : Convert.ToString( ParJo["lbmc"] );
                // lbdm is derived from lbmc through Tools.GetChineseSpell only when the key is
                // absent. An lbdm sent as an empty string stays empty and fails the check below.
                lb.lbdm = ParJo["lbdm"] == null ? Tools.GetChineseSpell( lb.lbmc, false ) : Convert.ToString( ParJo["lbdm"] );
                lb.jfsm = ParJo["jfsm"] == null ? string.Empty : Convert.ToString( ParJo["jfsm"] );
                lb.pfsm = ParJo["pfsm"] == null ? string.Empty : Convert.ToString( ParJo["pfsm"] );
                lb.zysx = ParJo["zysx"] == null ? string.Empty : Convert.ToString( ParJo["zysx"] );
                lb.zf = ParJo["zf"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32( ParJo["zf"] );
                lb.bz = ParJo["bz"] == null ? string.Empty : Convert.ToString( ParJo["bz"] );

                lb.last_modified = DateTime.Now;

                // Unlike bjxxSave, every failing check appends its text, so one response can list
                // several problems. The record is saved only when the builder stays empty.
                StringBuilder sb = new StringBuilder();

                if ( string.IsNullOrEmpty( lb.lbdm ) ) {
                    sb.Append( "量表代码不能为空!" );
                }
                if ( string.IsNullOrEmpty( lb.lbfl ) ) {
                    sb.Append( "量表分类不能为空!" );
                }
                if ( string.IsNullOrEmpty( lb.lbmc ) ) {
                    sb.Append( "量表名称不能为空!" );
                }
                
                // lbxmSave later compares the sum of the item xmfz values against this zf, so zf
                // sets the cap for the items.
                if ( lb.zf == DefaultValue.DefaultValueForInt ) {
                    sb.Append( "量表总分不能为空!" );
                }

                if ( string.IsNullOrEmpty( sb.ToString() ) ) {

                    if ( IsAdd ) {
                        bDmlb.Add( lb );
                    } else {
                        bDmlb.Update( lb );
                    }

                    ObjResult = JObject.Parse( JsonConvert.SerializeObject( lb ) );

                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                    _p.result = ObjResult;

                } else {
                    _p.msg = sb.ToString();
                }


            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }

        /// <summary>
        /// 量表状态操作
        /// </summary>
        public string lbState() {
            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                string lbid = ParJo["lbid"] == null ? string.Empty : ParJo["lbid"].ToString();

                string type = ParJo["type"] == null ? string.Empty : ParJo["type"].ToString();

                CheckOperator.AppCheckOperator( Czy.czyid, "dm_lb", type=="delete" ? type : "edit" );


                dm_lb lb = bDmlb.GetModel( Czy.yhid, lbid );

                if ( lb != null ) {

                    // "ty" flips the flag and returns the record, "delete" sets zt to 1 without a
                    // result, and any other type changes nothing.
                    switch ( type ) {

                        case "ty":

                            lb.ty = !lb.ty;

                            lb.last_modified = DateTime.Now;
                            bDmlb.Update( lb );

                            _p.code = StatusCode._ok;
                            _p.msg = "状态变更完成";
                            _p.result = JObject.Parse( JsonConvert.SerializeObject( lb ) );
                            break;

                        case "delete":
                            lb.zt = 1;

                            lb.last_modified = DateTime.Now;
                            bDmlb.Update( lb );

                            _p.code = StatusCode._ok;
                            _p.msg = "量表删除完成";
                            break;
                    }

                } else {
                    _p.msg = "无效的量表信息";
                }


            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }

        /// <summary>
        /// 量表列表
        /// </summary>
        /// <returns></returns>
        public string lblist() {

            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                StringBuilder swhere = new StringBuilder();


                // The lbfl filter is added only for a non-empty lbfl. Otherwise all active dm_lb
                // rows of this yhid are listed, ordered by lbfl and then lbmc.
                if ( ParJo["lbfl"] != null ) {
                    if ( !string.IsNullOrEmpty( ParJo["lbfl"].ToString() ) ) {
                        swhere.Append( " and lbfl='" + SqlValue( ParJo["lbfl"].ToString() ) + "'" );
                    }
                }

                ArrResult = DbHelper.QueryArr( "select * from " + ConfigSetting._EDU + ".dbo.dm_lb where yhid='" + Czy.yhid + "' " + swhere.ToString() + " and zt=0 order by lbfl,lbmc asc" );


                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;

            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }

        /// <summary>
        /// 量表项目信息保存
        /// </summary>
        public string lbxmSave() {
            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                string lbid = ParJo["lbid"] == null ? string.Empty : ParJo["lbid"].ToString();

                string xmid = ParJo["xmid"] == null ? string.Empty : ParJo["xmid"].ToString();

                CheckOperator.AppCheckOperator( Czy.czyid, "dm_lb", string.IsNullOrEmpty( xmid ) ? "add" : "edit" );

                // The dm_lb row is loaded first because its zf caps the item total checked below.
                // If it is not found, nothing is saved.
                dm_lb lb = bDmlb.GetModel( Czy.yhid, lbid );

                if ( lb != null ) {

                    dm_lb_xm lbxm = bDmlbxm.GetModel( Czy.yhid, xmid );

                    bool IsAdd = false;

                    if ( lbxm == null ) {

                        lbxm = new dm_lb_xm();

                        lbxm.yhid = Czy.yhid;
                        lbxm.lbid = lb.lbid;
                        lbxm.xmid = Tools.GetTableid( Czy.dwid );
                        lbxm.ty = false;
                        lbxm.zt = 0;

                        IsAdd = true;

                    }
                    // A missing xh defaults to 1 rather than to the sentinel, so the xh check
                    // below fails only if the request sends the sentinel value itself.
                    lbxm.xh = ParJo["xh"] == null ? 1 : Convert.ToInt32( ParJo["xh"] );
                    lbxm.xmmc = ParJo["xmmc"] == null ? string.Empty : Convert.ToString( ParJo["xmmc"] );
                    lbxm.xmlx = ParJo["xmlx"] == null ? string.Empty : Convert.ToString( ParJo["xmlx"] );
                    lbxm.zdxm = ParJo["zdxm"] == null ? false : Convert.ToBoolean( ParJo["zdxm"] );
                    lbxm.xmfz = ParJo["xmfz"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32( ParJo["xmfz"] );
                    lbxm.bz = ParJo["bz"] == null ? string.Empty : Convert.ToString( ParJo["bz"] );

                    lbxm.last_modified = DateTime.Now;

                    StringBuilder sb = new StringBuilder();

                    if ( lbxm.xh == DefaultValue.DefaultValueForInt ) {
                        sb.Append( "序号不能为空!" );
                    }
                    if ( string.IsNullOrEmpty( lbxm.xmlx ) ) {
                        sb.Append( "项目类型不能为空!" );
                    }
                    if ( string.IsNullOrEmpty( lbxm.xmmc ) ) {
                        sb.Append( "项目名称不能为空!" );
                    }
                  
                    if ( lbxm.xmfz == DefaultValue.DefaultValueForInt ) {
                        sb.Append( "项目分值不能为空!" );
                    }

                    // This sums xmfz over the other active items of the same lbid. xmid<> leaves
                    // out the record being saved, so an edit replaces its old value instead of
                    // counting it twice; for a new record the fresh id excludes nothing.
                    object objOtherFz = DbHelper.GetSingle( "select sum(xmfz) from "+ConfigSetting._EDU+".dbo.dm_lb_xm where yhid='"+lbxm.yhid+"' and lbid='"+lbxm.lbid+"' and zt=0 and xmid<>'"+lbxm.xmid+"'" );

                    // When GetSingle returns null, the other items count as 0.
                    int intOtherFz = objOtherFz != null ? Convert.ToInt32( objOtherFz ) : 0;

                    intOtherFz += lbxm.xmfz;

                    // The total may equal zf but not exceed it. With zf 100 and other items
                    // summing to 70, xmfz 30 gives 100 and passes, while xmfz 40 gives 110 and is
                    // rejected.
                    if ( intOtherFz > lb.zf ) {
                        sb.Append( "项目合计分值已超过总分!" );
                    }

                    if ( string.IsNullOrEmpty( sb.ToString() ) ) {

                        if ( IsAdd ) {
                            bDmlbxm.Add( lbxm );
                        } else {
                            bDmlbxm.Update( lbxm );
                        }

                        ObjResult = JObject.Parse( JsonConvert.SerializeObject( lbxm ) );

                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        _p.result = ObjResult;
                    } else {

                        _p.msg = sb.ToString();
                    }

                } else {
                    _p.msg = "无效的量表信息";
                }


            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }

        /// <summary>
        /// 量表项目状态操作
        /// </summary>
        public string lbxmState() {
            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                string lbid = ParJo["lbid"] == null ? string.Empty : ParJo["lbid"].ToString();

                string xmid = ParJo["xmid"] == null ? string.Empty : ParJo["xmid"].ToString();

                string type = ParJo["type"] == null ? string.Empty : ParJo["type"].ToString();

                CheckOperator.AppCheckOperator( Czy.czyid, "dm_lb", type=="delete" ? type : "edit" );

                dm_lb lb = bDmlb.GetModel( Czy.yhid, lbid );

                if ( lb != null ) {

                    dm_lb_xm lbxm = bDmlbxm.GetModel( Czy.yhid, xmid );

                    if ( lbxm != null ) {

                        switch ( type ) {

                            case "ty":

                                lbxm.ty = !lbxm.ty;
                                // ty_sm is overwritten on every toggle, whether ty becomes true or
                                // false. It takes the request's text, or the fixed default when
                                // none is sent.
                                lbxm.ty_sm= ParJo["ty_sm"] == null ? "手动停用" : ParJo["ty_sm"].ToString();

                                lbxm.last_modified = DateTime.Now;
                                bDmlbxm.Update( lbxm );

                                _p.code = StatusCode._ok;
                                _p.msg = "状态变更完成";
                                _p.result = JObject.Parse( JsonConvert.SerializeObject( lbxm ) );
                                break;

                            case "delete":
                                lbxm.zt = 1;

                                lbxm.last_modified = DateTime.Now;
                                bDmlbxm.Update( lbxm );

                                _p.code = StatusCode._ok;
                                _p.msg = "量表项目删除完成";
                                break;
                        }

                    } else {
                        _p.msg = "无效的量表信息";
                    }

                } else {
                    _p.msg = "无效的量表信息";
                }


            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }

        /// <summary>
        /// 量表项目列表
        /// </summary>
        public string lbxmlist() {
            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                string lbid = ParJo["lbid"] == null ? string.Empty : ParJo["lbid"].ToString();

                // Returns the active dm_lb_xm rows of the given lbid in xh order. An empty or
                // unknown lbid simply matches no rows.
                ArrResult = DbHelper.QueryArr( "select * from " + ConfigSetting._EDU + ".dbo.dm_lb_xm where yhid='" + Czy.yhid + "' and lbid='" + SqlValue( lbid ) + "' and zt=0 order by xh asc" );


                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;

            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }


        /// <summary>
        /// 量表项目评分项保存
        /// </summary>
        public string lbxmmxSave() {
            try {

                JObject ParJo = JObject.Parse( _p.bodyinfo );

                string lbid = ParJo["lbid"] == null ? string.Empty : ParJo["lbid"].ToString();

                string xmid = ParJo["xmid"] == null ? string.Empty : ParJo["xmid"].ToString();

                string pfxid = ParJo["pfxid"] == null ? string.Empty : ParJo["pfxid"].ToString();

                CheckOperator.AppCheckOperator( Czy.czyid, "dm_lb", string.IsNullOrEmpty( pfxid ) ? "add" : "edit" );

                dm_lb lb = bDmlb.GetModel( Czy.yhid, lbid );

                dm_lb_xm lbxm = bDmlbxm.GetModel( Czy.yhid, xmid );

                // Both the dm_lb row and the dm_lb_xm row must exist. A new entry takes its lbid
                // and xmid from them, and lbxm.xmfz caps its fz.
                if ( lb != null && lbxm != null ) {

                    dm_lb_xmmx lbxmmx = bDmlbxmmx.GetModel( Czy.yhid, pfxid );

                    bool IsAdd = false;

                    if ( lbxmmx == null ) {

                        lbxmmx = new dm_lb_xmmx();
                        lbxmmx.yhid = Czy.yhid;
                        lbxmmx.lbid = lb.lbid;
                        lbxmmx.xmid = lbxm.xmid;
                        lbxmmx.pfxid = Tools.GetTableid( Czy.dwid );
                        lbxmmx.zt = 0;

                        IsAdd = true;

                    }
                    // xh defaults to 1 as in lbxmSave. qz is stored as sent and is not checked.
                    lbxmmx.xh = ParJo["xh"] == null ? 1 : Convert.ToInt32( ParJo["xh"] );
                    lbxmmx.qz = ParJo["qz"] == null ? string.Empty : Convert.ToString( ParJo["qz"] );
                    lbxmmx.pfsm = ParJo["pfsm"] == null ? string.Empty : Convert.ToString( ParJo["pfsm"] );
                    lbxmmx.fz = ParJo["fz"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32( ParJo["fz"] );
                    lbxmmx.bz = ParJo["bz"] == null ? string.Empty : Convert.ToString( ParJo["bz"] );

                    lbxmmx.last_modified = DateTime.Now;

                    StringBuilder sb = new StringBuilder();

                    if ( lbxmmx.xh == DefaultValue.DefaultValueForInt ) {
                        sb.Append( "序号不能为空!" );
                    }

                    if ( lbxmmx.fz == DefaultValue.DefaultValueForInt ) {
                        sb.Append( "分值不能为空!" );
                    }

                    if ( string.IsNullOrEmpty( lbxmmx.pfsm ) ) {
                        sb.Append( "评分项不能为空!" );
                    }

                    // Each entry is capped on its own, not summed with its siblings. With xmfz 10,
                    // fz 10 passes and fz 12 is rejected.
                    if ( lbxmmx.fz> lbxm.xmfz ) {
                        sb.Append( "分值不能超过该项的总分值!" );
                    }

                    if ( string.IsNullOrEmpty( sb.ToString() ) ) {

                        if ( IsAdd ) {
                            bDmlbxmmx.Add( lbxmmx );
                        } else {
                            bDmlbxmmx.Update( lbxmmx );
                        }

                        ObjResult = JObject.Parse( JsonConvert.SerializeObject( lbxmmx ) );

                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        _p.result = ObjResult;

                    } else {
                        _p.msg = sb.ToString();
                    }

                } else {
                    _p.msg = "无效的量表或项目信息";
                }


            } catch ( Exception ex ) {

                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj( _p );
        }

        #endregion

    }
}
