/*
 * Builds a timeline for a POST request by selecting News rows for a company with NewsState 1,
 * sorting them by a property the caller names and optionally paging them. Under each selected row
 * it nests the News entries of company 49 whose TypeID equals that row's NewsID. The result goes
 * out as a ResponseMessage JSON body; an empty result or any exception produces an error status
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using common;
using Model;
using Elvevan.Models;

namespace Elvevan.Controllers
{
    public partial class CultureController : ApiController
    {
        /// <summary>
        /// 获取时间轴
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage GetMonthList(dynamic obj)
        {
            string Sys_CoID = obj.Sys_CoID;
            string NewsState = obj.NewsState;
            string Order = obj.Order;  // 排序为的属性名称
            string Asc = obj.Asc;   // 1升序 0降序
            int pageIndex = 0;
            int pageSize = 0;
            // Paging needs both values present; otherwise both stay 0 and the unpaged branch below
            // runs.
            if (obj.pageIndex != null && obj.pageSize != null)
            {
                pageIndex = Convert.ToInt32(obj.pageIndex);
                pageSize = Convert.ToInt32(obj.pageSize);
            }
             if(obj.g != null)
            {
                Convert.ToInt32(obj.g);
            }

            #region 条件拼接
            var predicate = common.PredicateBuilder.True<News>();
            List<News> list = new List<News>();
            List<News> entries = new List<News>();
            string Json = string.Empty;
            #endregion
            try
            { 
            // Null and empty both skip the company filter, and the match compares Sys_CoID as text
            // through ToString.
            if (Sys_CoID != "" && Sys_CoID != null)
            {
                predicate = common.PredicateBuilder.And<News>(predicate, u => u.Sys_CoID.ToString() == Sys_CoID);
            }
                    // This filter is added on every call, whatever NewsState the request sends.
                    predicate = common.PredicateBuilder.And<News>(predicate, u => u.NewsState == 1);

                if (pageIndex != 0 &&pageSize !=0)
                {
                    // If Order is empty or Asc is neither "1" nor "0", no branch assigns, so list
                    // stays empty and the error response is returned.
                    if (Order != "" && Order != null && Asc == "1")
                    {
                        // Compile turns the predicate into a delegate, so filtering runs in memory
                        // over db.News before ordering; for example, pageIndex 3 and pageSize 10
                        // skip 20 rows and take 10.
                        list = db.News.Where(predicate.Compile()).AsQueryable().OrderBy(Order, true).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    if (Order != "" && Order != null && Asc == "0")
                    {
                        list = db.News.Where(predicate.Compile()).AsQueryable().OrderBy(Order,false).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                }
                else
                {
                    if (Order != "" && Order != null && Asc == "1")
                    {
                        list = db.News.Where(predicate.Compile()).AsQueryable().OrderBy(Order, true).ToList();
                    }
                    if (Order != "" && Order != null && Asc == "0")
                    {
                        list = db.News.Where(predicate.Compile()).AsQueryable().OrderBy(Order, false).ToList();
                    }

                }

                // Loaded once so every parent row below searches the same in-memory list instead
                // of querying again.
                entries = db.News.Where(u => u.Sys_CoID == 49).ToList();
                

                List<object> entity= new List<object>();
                foreach (var item in list)
                {
                    List<NewsVO> newsList= new List<NewsVO>();
                    foreach (var item2 in entries.Where(u=>u.TypeID==item.NewsID).ToList())
                    {
                        newsList.Add(new NewsVO(item2));
                    };
                    // The JSON key NewsID carries the parent's NewsTitle, and NewsList is empty
                    // when no entry matches.
                    var month = new { NewsID = item.NewsTitle, NewsList = newsList };
                    entity.Add(month);
                }





                #region 返回结果
                // Success depends only on list having rows; parents with no nested entries still
                // count.
                if (list.Count > 0)
                {
                    Json = Newtonsoft.Json.JsonConvert.SerializeObject(new common.ResponseMessage()
                    {
                        StausCode = common.StausCode.Sucess,
                        Message = "请求成功",
                        Entity = entity
                    });
                }
                else
                {
                    Json = Newtonsoft.Json.JsonConvert.SerializeObject(new common.ResponseMessage()
                    {
                        StausCode = common.StausCode.Error,
                        Message = "请求失败"
                    });
                }
                return new HttpResponseMessage { Content = new StringContent(Json, Encoding.UTF8, "application/json") };
                #endregion
            }
            catch (Exception ex)
            {
                // The exception's own message is passed to the caller as the response Message.
                Json = Newtonsoft.Json.JsonConvert.SerializeObject(new common.ResponseMessage()
                {
                    StausCode = common.StausCode.Error,
                    Message = ex.Message
                });
                return new HttpResponseMessage { Content = new StringContent(Json, Encoding.UTF8, "application/json") };
            }

        }


    }
}
