using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using common;

namespace Elvevan.Controllers
{
    public partial class CultureController:ApiController
    {
        //采集
        [HttpPost]
        public HttpResponseMessage Collect(dynamic obj)
        {
            string result = String.Empty;
            string openid = Encrypt.DecryptorData(Convert.ToString(obj.Mds));
            string Sys_CoID = Convert.ToString(obj.Sys_CoID);
            string NewsID = Convert.ToString(obj.NewsID);
            string openid2 = Convert.ToString(obj.openid);
            string IsDel = Convert.ToString(obj.IsDel);
            try
            {
                if (HttpContext.Current.Cache.Get(openid2) != null)
                {
                    if (openid != "" && openid == HttpContext.Current.Cache.Get(openid2).ToString())
                    {
                        if (IsDel=="0")
                        {
                            News newsopenid = db.News.Where(u => u.NewsTitle == openid2).FirstOrDefault();
                            News newss = db.News.Where(u => u.NewsID.ToString() == NewsID).FirstOrDefault();
                            if (db.News.Where(u=>u.Sys_CoID==40&&u.NewsTitle.ToString()==newss.NewsTitle&&u.TypeID==newsopenid.NewsID).FirstOrDefault()==null)
                            {
                                news.Sys_CoID = 40;
                                news.NewsState = 1;
                                news.TypeID = newsopenid.NewsID;
                                news.NewsAuthor = newsopenid.NewsTags;
                                news.IsTop = Convert.ToInt32(Sys_CoID);
                                news.Address = newss.NewsID.ToString();
                                news.NewsTitle = newss.NewsTitle;
                                news.NewsAccess = newss.NewsAccess;
                                news.NewsContent = newss.NewsContent;
                                news.Image = newss.Image;
                                news.NewsTags = newss.NewsTags;
                                news.Name = newss.Name;
                                news.NewsAddTime = newss.NewsAddTime;
                                db.News.Add(news);
                                db.SaveChanges();
                                result = JsonConvert.SerializeObject(new ResponseMessage
                                {
                                    StausCode = StausCode.OK
                                });
                            }
                        }
                        else
                        {
                            News newsopenid = db.News.Where(u => u.NewsTitle == openid2).FirstOrDefault();
                            News newss = db.News.Where(u => u.NewsID.ToString() == NewsID).FirstOrDefault();
                            News z = db.News.Where(u => u.Sys_CoID == 40 && u.NewsTitle.ToString() == newss.NewsTitle&&u.TypeID==newsopenid.NewsID).FirstOrDefault();
                            db.News.Remove(z);
                            db.SaveChanges();
                            result = JsonConvert.SerializeObject(new ResponseMessage
                            {
                                StausCode = StausCode.OK
                            });
                        }
                    }
                    else
                    {
                        result = JsonConvert.SerializeObject(new ResponseMessage
                        {
                            StausCode = StausCode.UNLOGIN,
                            Message = "请重新登录！"
                        });
                    }
                }
                else
                {
                    result = JsonConvert.SerializeObject(new ResponseMessage
                    {
                        StausCode = StausCode.UNLOGIN,
                        Message = "请重新登录！"
                    });
                }
                return new HttpResponseMessage
                {
                    Content = new StringContent(result, Encoding.UTF8, "application/json")
                };
            }
            catch (Exception ex)
            {
                result = JsonConvert.SerializeObject(new ResponseMessage
                {
                    StausCode = StausCode.UNLOGIN,
                    Message = ex.Message
                });
                return new HttpResponseMessage
                {
                    Content = new StringContent(result, Encoding.UTF8, "application/json")
                };
            }
        }

        //采集留言
        [HttpPost]
        public HttpResponseMessage Message(dynamic obj)
        {
            string result = String.Empty;
            string openid = Encrypt.DecryptorData(Convert.ToString(obj.Mds));
            string NewsContent = Convert.ToString(obj.NewsContent);
            string openid2 = Convert.ToString(obj.openid);
            try
            {
                if (HttpContext.Current.Cache.Get(openid2) != null)
                {
                    if (openid != "" && openid == HttpContext.Current.Cache.Get(openid2).ToString())
                    {
                        News zT = db.News.Where(u => u.NewsTitle == openid2 && u.Sys_CoID == 33).FirstOrDefault();
                        if (zT != null)
                        {
                            news2.Sys_CoID = 41;
                            news2.NewsState = 1;
                            news2.TypeID = zT.NewsID;
                            news2.NewsTags = zT.NewsTags;
                            news2.NewsContent = NewsContent;
                            news2.NewsAddTime = DateTime.Now;
                            db.News.Add(news2);
                            db.SaveChanges();
                            db.SaveChanges();
                            result = JsonConvert.SerializeObject(new ResponseMessage
                            {
                                StausCode = StausCode.OK
                            });
                        }
                    }
                    else
                    {
                        result = JsonConvert.SerializeObject(new ResponseMessage
                        {
                            StausCode = StausCode.UNLOGIN,
                            Message = "请重新登录！"
                        });
                    }
                }
                else
                {
                    result = JsonConvert.SerializeObject(new ResponseMessage
                    {
                        StausCode = StausCode.UNLOGIN,
                        Message = "请重新登录！"
                    });
                }
                return new HttpResponseMessage
                {
                    Content = new StringContent(result, Encoding.UTF8, "application/json")
                };
            }
            catch (Exception ex)
            {
                result = JsonConvert.SerializeObject(new ResponseMessage
                {
                    StausCode = StausCode.UNLOGIN,
                    Message = ex.Message
                });
                return new HttpResponseMessage
                {
                    Content = new StringContent(result, Encoding.UTF8, "application/json")
                };
            }
        }

    }
}
