using CoreModels;

namespace CoreDLL
{
    /// <summary>角色关联的应用</summary>
    [Table("_US", "dm_qxgl_js_glmk", "jsid", "yyid", "yhid")]
    public partial class bDmqxgljsglmk : DbTable<dm_qxgl_js_glmk, bDmqxgljsglmk>
    {
    }
}
