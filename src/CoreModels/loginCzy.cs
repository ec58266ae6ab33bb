/*
 * Mutable data holder for a signed-in operator, made of twelve auto-properties with no behaviour,
 * so each value is whatever the code filling it assigns.
 */
namespace CoreModels
{
    /// <summary>登录操作员（含单位、人员，cjgly为超级管理员）</summary>
    public class loginCzy
    {
        public string yhid { get; set; }
        public string dwid { get; set; }
        public string czyid { get; set; }
        /// <summary>
        /// Tools.GetDqid_xq treats a level of 0 as having no region prefix.
        /// </summary>
        public int czyjb { get; set; }
        public string dqid { get; set; }
        public string dwmc { get; set; }
        public byte dwjb { get; set; }
        public string xm { get; set; }
        public string ryid { get; set; }
        public bool cjgly { get; set; }
        public string bmid { get; set; }
        public string userid { get; set; }
    }
}
