/*
 * Builds a display-ready copy of a news record by HTML-decoding its text fields, formatting the
 * add time as a dotted date and setting the author flag to false. The grouping constructor only
 * stores the grouping and leaves every property at its default.
 */
using Model;
using System;
using System.Linq;

namespace Elvevan.Models
{
    /// <summary>
    /// 列表模型
    /// </summary>
    public class NewsVO
    {
        private IGrouping<int?, Model.News> item;

        public int NewsID { get; set; }
        public int? Sys_CoID { get; set; }
        public int? NewsState { get; set; }
        public string NewsTitle { get; set; }
        public string Image { get; set; }
        public string NewsContent { get; set; }
        public string NewsAddTime { get; set; }

        public string NewsAccess { get; set; }
        public string NewsTags { get; set; }
        public bool NewsAuthor { get; set; }

        public string Address { get; set; }
        public string Name { get; set; }

         
        public NewsVO(Model.News newsl)
        {

            NewsID = newsl.NewsID;
            // Convert.ToInt32 turns a null source value into 0, so these nullable properties are
            // never null after this constructor.
            Sys_CoID = Convert.ToInt32(newsl.Sys_CoID);
            NewsState = Convert.ToInt32(newsl.NewsState);
            NewsTitle = System.Web.HttpUtility.HtmlDecode(newsl.NewsTitle);
            Image = System.Web.HttpUtility.HtmlDecode(newsl.Image);
            // A null add time converts to DateTime.MinValue and is shown as "0001.01.01".
            NewsAddTime = Convert.ToDateTime(newsl.NewsAddTime).ToString("yyyy.MM.dd");
            NewsAccess = System.Web.HttpUtility.HtmlDecode(newsl.NewsAccess);
            NewsContent = System.Web.HttpUtility.HtmlDecode(newsl.NewsContent);
            NewsTags = System.Web.HttpUtility.HtmlDecode(newsl.NewsTags);
            Address = System.Web.HttpUtility.HtmlDecode(newsl.Address);
            Name = System.Web.HttpUtility.HtmlDecode(newsl.Name);
            NewsAuthor = false;
        }

        public NewsVO(IGrouping<int?, Model.News> item)
        {
            this.item = item;
        }

    }
}
