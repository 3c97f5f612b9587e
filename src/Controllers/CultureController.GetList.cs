/*
 * Returns a filtered, sorted and optionally paged list of News records as JSON for a POST body
 * read dynamically. Request fields become predicates that are chained with PredicateBuilder.And,
 * and the sorted rows are wrapped in NewsVO objects inside a ResponseMessage. Outcomes are
 * reported through StausCode in the body, with an empty result or any exception reported as
 * NotFound.
 */
using common;
using Model;
using Newtonsoft.Json;
using Elvevan.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace Elvevan.Controllers
{
    public partial class CultureController : ApiController
    {
        [HttpPost]
        public HttpResponseMessage GetList(dynamic obj)
        {
            string Sys_CoID = obj.Sys_CoID;
            string NewsState = obj.NewsState;
            string Order = obj.Order;
            string Asc = obj.Asc;
            string NewsID = obj.NewsID;
            int pageIndex = 0;
            int pageSize = 0;
            int IsTop = 0;
            // Paging applies only when both pageIndex and pageSize are supplied; otherwise both
            // stay 0 and the full sorted list is returned.
            if (obj.pageIndex != null && obj.pageSize != null)
            {
                pageIndex = obj.pageIndex;
                pageSize = obj.pageSize;
            }
            if (obj.g != null)
            {
                int g = Convert.ToInt32(obj.g);
            }
            // An IsTop of 0, or no IsTop at all, adds no IsTop filter.
            if (obj.IsTop != null)
                IsTop = Convert.ToInt32(obj.IsTop);
            var pr = PredicateBuilder.True<News>();
            List<News> list = new List<News>();
            string json = string.Empty;
            try
            {
                // Sys_CoID may be a comma-separated list, and a record matches when its Sys_CoID
                // in string form equals any entry, so "3,7" matches 3 or 7. A null Sys_CoID throws
                // here and ends in the catch block.
                if (Sys_CoID.Split(',').Length > 0)
                {
                    pr = PredicateBuilder.And<News>(pr, u => Sys_CoID.Split(',').Contains(u.Sys_CoID.ToString()));
                }
                else
                {
                    pr = PredicateBuilder.And<News>(pr, u => u.Sys_CoID.ToString() == Sys_CoID);
                }
                if (NewsID != "" && NewsID != null)
                {
                    pr = PredicateBuilder.And<News>(pr, u => u.TypeID.ToString() == NewsID);
                }
                if (IsTop != 0)
                {
                    pr = PredicateBuilder.And<News>(pr, u => u.IsTop == IsTop);
                }
                // Only records whose NewsState is 1 are returned.
                pr = PredicateBuilder.And<News>(pr, u => u.NewsState == 1);
                // pageIndex is 1-based: pageIndex 3 with pageSize 10 skips 20 rows and takes 10.
                if (pageIndex != 0 && pageSize != 0)
                {
                    // A list is loaded only when Order is non-empty and Asc is exactly "1" or "0".
                    // With any other Asc, list stays empty and the NotFound branch is taken.
                    if (Order != "" && Order != null && Asc == "1")
                    {
                        //Order必须是对象的属性名  
                        list = db.News.Where(pr.Compile()).AsQueryable().OrderBy(Order, true).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    if (Order != "" && Order != null && Asc == "0")
                    {
                        //Order必须是对象的属性名  
                        list = db.News.Where(pr.Compile()).AsQueryable().OrderBy(Order, false).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                }
                else
                {
                    if (Order != "" && Order != null && Asc == "1")
                    {
                        //Order必须是对象的属性名  
                        list = db.News.Where(pr.Compile()).AsQueryable().OrderBy(Order, true).ToList();
                    }
                    if (Order != "" && Order != null && Asc == "0")
                    {
                        //Order必须是对象的属性名  
                        list = db.News.Where(pr.Compile()).AsQueryable().OrderBy(Order, false).ToList();
                    }
                }
                // An empty list yields NotFound with no Entity.
                if (list.Count > 0)
                {
                    List<NewsVO> result = new List<NewsVO>();
                    foreach (News item in list)
                    {
                        result.Add(new NewsVO(item));
                    }
                    json = JsonConvert.SerializeObject(new ResponseMessage()
                    {
                        StausCode = StausCode.Success,
                        Message = "请求成功",
                        Entity = result
                    });
                }
                else
                {
                    json = JsonConvert.SerializeObject(new ResponseMessage() { StausCode = StausCode.NotFound, Message = "请求失败" });
                }
                // No HTTP status is set, so it stays at the HttpResponseMessage default of 200 OK,
                // and callers must read StausCode in the JSON.
                return new HttpResponseMessage { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            }
            catch (Exception ex)
            {
                // Any exception, including a bad Order property name, is returned as NotFound
                // carrying the exception message.
                json = JsonConvert.SerializeObject(new ResponseMessage() { StausCode = StausCode.NotFound, Message = ex.Message });
                return new HttpResponseMessage { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            }
        }
    }
}
