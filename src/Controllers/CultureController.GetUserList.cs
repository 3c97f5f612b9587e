/*
 * Returns published News rows as a JSON list, but only after the decrypted Mds value matches the
 * value cached under the caller's openid. The request fields build one predicate: optional type by
 * openid, school IDs, top flag and state 1. Matching rows are sorted by a named column and may be
 * paged. They are then left-joined to a second News set to set a flag on each row. Outcomes inside
 * the try block are serialized into a ResponseMessage and returned with the default HTTP status,
 * so only StausCode and Message tell success from failure.
 */
using common;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;

namespace Elvevan.Controllers
{
    /// <summary>
    /// 文化专栏/文化新闻/视频直播/文化类型/专栏类型
    /// </summary>
    public partial class CultureController : ApiController
    {
        /// <summary>
        /// 获取文化专栏列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage GetUserList(dynamic obj)
        {
            //解密
            string Check = Encrypt.DecryptorData(Convert.ToString(obj.Mds));

            string Sys_CoID = obj.Sys_CoID;//院校
            string NewsState = obj.NewsState;
            string Order = obj.Order;
            string Asc = obj.Asc;
            string openid = obj.openid;
            int pageIndex = 0;
            int pageSize = 0;

            int g = 0;
            int IsTop = 0;

            //获取文化类型信息
            News newsopenid = db.News.Where(u => u.NewsTitle == openid).FirstOrDefault() ?? new News();

            // Paging applies only when both values are present; otherwise both stay 0 and the
            // whole sorted list is returned.
            if (obj.pageIndex != null && obj.pageSize != null)
            {

                pageIndex = obj.pageIndex;
                pageSize = obj.pageSize;
            }

            if (obj.g != null)
            {
                // A missing g or IsTop leaves 0, which turns off the matching filter below.
                g = Convert.ToInt32(obj.g);
            }
       
            if (obj.IsTop != null)
            {
                IsTop = Convert.ToInt32(obj.IsTop);
            }

            // The predicate starts always true, so each And below only narrows it; all conditions
            // are combined before any query runs.
            var query = PredicateBuilder.True<News>();
            List<News> list = new List<News>();
            string json = string.Empty;
            try
            {
                if (HttpContext.Current.Cache.Get(openid) != null)
                {
                    if (Check != "" && Check == HttpContext.Current.Cache.Get(openid).ToString())
                    {
                        //判断是什么栏目
                        if (openid != "" && g == 1)
                        {
                            // newsopenid is the News row whose NewsTitle equals openid, or a blank
                            // News when there is none; with g equal to 1, only rows whose TypeID
                            // is that row's NewsID are kept.
                            query = query.And(u => u.TypeID == newsopenid.NewsID);
                        }

                        if (Sys_CoID.Split(',').Length > 0)
                        {

                            // Sys_CoID is a comma-separated list, so "3,7" keeps rows whose
                            // Sys_CoID prints as 3 or 7; a null Sys_CoID throws here and ends in
                            // the catch branch.
                            query = query.And(u => Sys_CoID.Split(',').Contains(u.Sys_CoID.ToString()));
                        }
                        else
                        {
                            query = query.And(u => u.Sys_CoID.ToString() == Sys_CoID);
                        }

                        if (IsTop != 0)
                        {
                            query = query.And(u => u.IsTop == IsTop);
                        }

                        // Only rows with NewsState 1 are returned, whatever the other filters
                        // allow.
                        query = query.And(u => u.NewsState == 1);

                        // These rows share the openid row's type and have Sys_CoID 40; their
                        // Address text is matched against each listed NewsID in the join below.
                        var collected = db.News.Where(p => p.TypeID == newsopenid.NewsID && p.Sys_CoID == 40).ToList();//收藏

                        // Order names the sort column, passed to OrderBy with true when Asc is "1"
                        // and false when it is "0"; if Order is null or empty, or Asc is neither
                        // value, list stays empty and an empty Entity is returned.
                        if (pageIndex != 0 && pageSize != 0)
                        {
                            //Order倒叙
                            if (Order != "" && Order != null && Asc == "1")
                            {
                                // pageIndex counts from 1: pageIndex 3 with pageSize 10 skips 20
                                // rows and takes rows 21 to 30.
                                list = db.News.Where(query.Compile()).AsQueryable().OrderBy(Order, true).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                            }
                            //Order升序
                            if (Order != "" && Order != null && Asc == "0")
                            {
                                list = db.News.Where(query.Compile()).AsQueryable().OrderBy(Order, false).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                            }

                        }
                        else
                        {
                            //Order倒叙
                            if (Order != "" && Order != null && Asc == "1")
                            {
                                list = db.News.Where(query.Compile()).AsQueryable().OrderBy(Order, true).ToList();


                            }
                            //Order顺序
                            if (Order != "" && Order != null && Asc == "0")
                            {
                                list = db.News.Where(query.Compile()).AsQueryable().OrderBy(Order, false).ToList();
                            }
                        }
                        // This is a left join on NewsID text equal to Address; unmatched rows pair
                        // with a blank News, so BigAccess is false, and a row that matches several
                        // collected rows appears once per match.
                        var items =
                        from x in list
                        join y in collected on x.NewsID.ToString() equals y.Address into g2
                        from z in g2.DefaultIfEmpty(new News())
                        select new
                        {
                            // Text fields are HTML-decoded for output, and the add time is
                            // formatted as year.month.day with dots.
                            NewsID = x.NewsID,
                            Sys_CoID = Convert.ToInt32(x.Sys_CoID),
                            NewsState = Convert.ToInt32(x.NewsState),
                            NewsTitle = HttpUtility.HtmlDecode(x.NewsTitle),
                            Image = HttpUtility.HtmlDecode(x.Image),
                            NewsAddTime = Convert.ToDateTime(x.NewsAddTime).ToString("yyyy.MM.dd"),
                            NewsAccess = HttpUtility.HtmlDecode(x.NewsAccess),
                            NewsContent = HttpUtility.HtmlDecode(x.NewsContent),
                            NewsTags = HttpUtility.HtmlDecode(x.NewsTags),
                            BigAccess = string.IsNullOrEmpty(z.NewsTitle) ? false : true,
                            Address = HttpUtility.HtmlDecode(x.Address),//关联外文
                            Name = HttpUtility.HtmlDecode(x.Name)//学校姓名
                        };



                        if (items != null)
                        {
                            List<object> entity = new List<object>();
                            // Enumerating here runs the deferred join and copies its anonymous
                            // objects into a list for serialization.
                            foreach (var item in items)
                            {
                                entity.Add(item);
                            }
                            //返回列表
                            json = JsonConvert.SerializeObject(new ResponseMessage()
                            {
                                StausCode = StausCode.Success,
                                Message = "请求成功",
                                Entity = entity
                            });
                        }
                        else
                        {
                            json = JsonConvert.SerializeObject(new ResponseMessage()
                            {
                                StausCode = StausCode.Error,
                                Message = "请求失败"
                            });
                        }
                    }
                    else
                    {
                        // Reached when Check is empty or differs from the value cached for openid.
                        json = JsonConvert.SerializeObject(new ResponseMessage()
                        {
                            StausCode = StausCode.Error,
                            Message = "请求失败"
                        });
                    }
                }
                else
                {
                    // No cached value for openid means the caller must log in again.
                    json = JsonConvert.SerializeObject(new ResponseMessage()
                    {
                        StausCode = StausCode.Error,
                        Message = "请重新登录！"
                    });
                }

                return new HttpResponseMessage
                {
                    Content = new StringContent(json, Encoding.UTF8, "application/json")
                };
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the try block come back as an Error response that
                // carries the exception message.
                json = JsonConvert.SerializeObject(new ResponseMessage()
                {
                    StausCode = StausCode.Error,
                    Message = ex.Message
                });
                return new HttpResponseMessage
                {
                    Content = new StringContent(json, Encoding.UTF8, "application/json")
                };
            }

        }
    }
}
