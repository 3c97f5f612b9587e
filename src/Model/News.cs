/*
 * Entity for one row of the News table, read and written through db_ElvevanEntities.News. Every
 * column except NewsID is nullable or a string, so any of those properties may come back null.
 */
using System;

namespace Model
{
    /// <summary>
    /// 信息表：Sys_CoID 区分用户、收藏、留言与各类文化内容
    /// </summary>
    public partial class News
    {
        public int NewsID { get; set; }
        public int? Sys_CoID { get; set; }
        public int? NewsState { get; set; }
        public int? TypeID { get; set; }
        public int? IsTop { get; set; }
        public string NewsTitle { get; set; }
        public string NewsTags { get; set; }
        public string NewsAuthor { get; set; }
        public string NewsAccess { get; set; }
        public string NewsContent { get; set; }
        public string Image { get; set; }
        public string Address { get; set; }
        public string Name { get; set; }
        public DateTime? NewsAddTime { get; set; }
    }
}
