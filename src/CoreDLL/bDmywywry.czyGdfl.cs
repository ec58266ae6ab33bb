/*
 * Returns gdlx for the row under yhid '000000' with the given czyid, zt=0 and ty=0, or an empty
 * string when GetSingle returns null.
 */
using DBCore;

namespace CoreDLL
{
    public partial class bDmywywry
    {
        /// <summary>
        /// 运维人员可处理的工单类型，非运维人员返回空
        /// </summary>
        public static string czyGdfl(string czyid)
        {
            object gdlx = DbHelper.GetSingle("select gdlx from " + TableName + " where yhid='000000' and czyid=" + SqlValue(czyid) + " and zt=0 and ty=0");
            return gdlx == null ? string.Empty : gdlx.ToString();
        }
    }
}
