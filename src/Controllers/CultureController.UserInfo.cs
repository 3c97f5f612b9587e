/*
 * Returns a filtered, ordered and optionally paged list of News records as a JSON ResponseMessage.
 * Access requires the decrypted Mds value to equal the cache entry stored under the caller's
 * openid. The request's optional filters are combined into one predicate and run against db.News.
 * Each matching row is wrapped in a NewsVO. Every outcome, including an exception, is sent as
 * UTF-8 JSON with the default status code, and success or failure appears only in StausCode and
 * Message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Web;
using System.Net.Http;
using System.Web.Http;
using Model;
using common;
using System.Data.Entity;
using Newtonsoft.Json;
using Elvevan.Models;
using System.Linq.Expressions;
using System.Net.Http.Headers;
namespace Elvevan.Controllers
{
    /// <summary>
    /// 文化视界API接口
    /// </summary>
    public partial class CultureController : ApiController
    {
        /// <summary>
        /// 文化列表分页查询
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage UserInfo(dynamic obj)
        {
            // The decrypted token is later compared with the cached value for openid, so both must
            // be strings with the same contents.
            string mds = Encrypt.DecryptorData(Convert.ToString(obj.Mds));
            string Sys_CoID = obj.Sys_CoID;
            string NewsState = obj.NewsState;
            string order = obj.Order;
            string ascSort = obj.Asc;   //升序：1，降序：0
            string openid = obj.openid;     //加密openid（模拟登陆）
            int pageIndex = 0;
            int pageSize = 0;
            int g = 0;
            // If no News has NewsTitle equal to openid, a blank News is used, so the g == 1 filter
            // matches on that blank record's default NewsID.
            News newsopenid = db.News.Where(u => u.NewsTitle == openid).FirstOrDefault() ?? new News();
            // Paging is turned on only when both values are supplied; if only one is sent, both
            // stay 0 and the full ordered list is returned.
            if (obj.pageIndex != null && obj.pageSize != null)
            {
                pageIndex = obj.pageIndex;
                pageSize = obj.pageSize;
            }
            if (obj.g != null)
            {
                g = Convert.ToInt32(obj.g);
            }
            var x = PredicateBuilder.True<News>();
            var news = new List<News>();
            String strResult = String.Empty;
            try
            {
                // A missing cache entry for openid means the session is gone, so the caller is
                // told to log in again.
                if (HttpContext.Current.Cache.Get(openid) != null)
                {
                    // An empty decrypted token is rejected even if it matches the cache.
                    if (mds != "" && mds == HttpContext.Current.Cache.Get(openid).ToString())
                    {
                        if (openid != "" && g == 1)
                        {
                            x = x.And(u => u.TypeID == newsopenid.NewsID);//判断为新闻资讯
                        }
                        if (Sys_CoID != "" && Sys_CoID != null)
                        {
                            x = x.And(u => u.Sys_CoID.ToString() == Sys_CoID);
                        }
                        // Pages are 1-based: pageIndex 3 with pageSize 10 skips 20 rows and takes
                        // rows 21 to 30.
                        if (pageIndex != 0 && pageSize != 0)
                        {
                            if (order != "" && order != null && ascSort == "1")
                            {
                                // OrderBy here takes the property name as a string plus an
                                // ascending flag, and true means ascending.
                                news = db.News.Where(x).AsQueryable().OrderBy(order, true).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                            }
                            if (order != "" && order != null && ascSort == "0")
                            {
                                news = db.News.Where(x).AsQueryable().OrderBy(order, false).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                            }
                        }
                        else
                        {
                            // Without an Order value, or with an Asc other than "1" or "0", no
                            // query runs and news stays empty, so the reply is the failure
                            // message.
                            if (order != "" && order != null && ascSort == "1")
                            {
                                news = db.News.Where(x).AsQueryable().OrderBy(order, true).ToList();
                            }
                            if (order != "" && order != null && ascSort == "0")
                            {
                                news = db.News.Where(x).AsQueryable().OrderBy(order, false).ToList();
                            }
                        }
                        // An empty result is reported as a failure, not as a successful empty
                        // list.
                        if (news.Count > 0)
                        {
                            List<Elvevan.Models.NewsVO> list = new List<Elvevan.Models.NewsVO>();
                            foreach (var item in news)
                            {
                                list.Add(new NewsVO(item));
                            }
                            strResult = JsonConvert.SerializeObject(new ResponseMessage
                            {
                                StausCode = StausCode.请求成功,
                                Message = "请求成功",
                                Entity = list
                            });
                        }
                        else
                        {
                            strResult = JsonConvert.SerializeObject(new ResponseMessage
                            {
                                StausCode = StausCode.请求失败,
                                Message = "请求失败"
                            });
                        }
                    }
                    else
                    {
                        strResult = JsonConvert.SerializeObject(new ResponseMessage { StausCode = StausCode.请求失败, Message = "请求失败" });
                    }
                }
                else
                {
                    strResult = JsonConvert.SerializeObject(new ResponseMessage { StausCode = StausCode.请求失败, Message = "请重新登录！" });
                }
                return new HttpResponseMessage { Content = new StringContent(strResult, Encoding.UTF8, "application/json") };
            }
            catch (Exception ex)
            {
                // Any exception, for example a bad Order property name or a failed decryption, is
                // returned as a generic failure, and the exception details are not sent back.
                strResult = JsonConvert.SerializeObject(new ResponseMessage
                {
                    StausCode = StausCode.请求失败,
                    Message = "请求失败"
                });
                return new HttpResponseMessage { Content = new StringContent(strResult, Encoding.UTF8, "application/json") };
            }
        }
    }
}
