/*
 * Provides two POST endpoints that store per-user records in the News table: Collect adds or
 * removes a copy of an existing news row, and Message adds a text entry. Both first check that the
 * cache holds a value under the caller's openid and that this value equals the decrypted Mds
 * field; otherwise they answer UNLOGIN. A user is identified by a News row whose NewsTitle equals
 * the openid, and each saved row points back to that row through TypeID. Copies are tagged
 * Sys_CoID 40 and messages Sys_CoID 41, and every outcome, including an exception, is returned as
 * a JSON ResponseMessage.
 */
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
            // Mds is decrypted before use, and only the decrypted text is compared with the string
            // cached for this openid.
            string mds = Encrypt.DecryptorData(Convert.ToString(obj.Mds));
            string Sys_CoID = Convert.ToString(obj.Sys_CoID);
            string NewsID = Convert.ToString(obj.NewsID);
            string openid = Convert.ToString(obj.openid);
            // IsDel "0" means collect; any other value, including an empty one, takes the removal
            // branch.
            string IsDel = Convert.ToString(obj.IsDel);
            try
            {
                if (HttpContext.Current.Cache.Get(openid) != null)
                {
                    // An empty decrypted Mds is rejected even when the cached value is also empty.
                    if (mds != "" && mds == HttpContext.Current.Cache.Get(openid).ToString())
                    {
                        if (IsDel=="0")
                        {
                            // The user's own row is found by NewsTitle equal to openid in any
                            // Sys_CoID, and its NewsID becomes the TypeID that owns the copy.
                            News newsopenid = db.News.Where(u => u.NewsTitle == openid).FirstOrDefault();
                            // NewsID is matched as text, so "12" matches ID 12 but "012" matches
                            // nothing.
                            News item = db.News.Where(u => u.NewsID.ToString() == NewsID).FirstOrDefault();
                            // A copy counts as a duplicate when a Sys_CoID 40 row with the same
                            // title already belongs to this user. In that case nothing is saved,
                            // result stays empty, and the response body is empty.
                            if (db.News.Where(u=>u.Sys_CoID==40&&u.NewsTitle==item.NewsTitle&&u.TypeID==newsopenid.NewsID).FirstOrDefault()==null)
                            {
                                news.Sys_CoID = 40;
                                news.NewsState = 1;
                                news.TypeID = newsopenid.NewsID;
                                news.NewsAuthor = newsopenid.NewsTags;
                                // IsTop holds the client-sent Sys_CoID as an integer; a
                                // non-numeric value throws and is handled by the catch.
                                news.IsTop = Convert.ToInt32(Sys_CoID);
                                // Address stores the source row's ID as text, linking the copy
                                // back to its original.
                                news.Address = item.NewsID.ToString();
                                news.NewsTitle = item.NewsTitle;
                                news.NewsAccess = item.NewsAccess;
                                news.NewsContent = item.NewsContent;
                                news.Image = item.Image;
                                news.NewsTags = item.NewsTags;
                                news.Name = item.Name;
                                news.NewsAddTime = item.NewsAddTime;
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
                            News newsopenid = db.News.Where(u => u.NewsTitle == openid).FirstOrDefault();
                            News item = db.News.Where(u => u.NewsID.ToString() == NewsID).FirstOrDefault();
                            // The row to delete is located by the same title-and-owner rule that
                            // the collect branch uses for its duplicate check.
                            News z = db.News.Where(u => u.Sys_CoID == 40 && u.NewsTitle == item.NewsTitle&&u.TypeID==newsopenid.NewsID).FirstOrDefault();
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
                // The response keeps the default HTTP 200 status, so success or failure travels
                // only in the JSON StausCode.
                return new HttpResponseMessage
                {
                    Content = new StringContent(result, Encoding.UTF8, "application/json")
                };
            }
            catch (Exception ex)
            {
                // Failures also report UNLOGIN, with the exception text as the message.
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
            string mds = Encrypt.DecryptorData(Convert.ToString(obj.Mds));
            string NewsContent = Convert.ToString(obj.NewsContent);
            string openid = Convert.ToString(obj.openid);
            try
            {
                if (HttpContext.Current.Cache.Get(openid) != null)
                {
                    if (mds != "" && mds == HttpContext.Current.Cache.Get(openid).ToString())
                    {
                        // Unlike Collect, the user row must also have Sys_CoID 33. If there is no
                        // such row, nothing is saved and result stays empty.
                        News newsopenid = db.News.Where(u => u.NewsTitle == openid && u.Sys_CoID == 33).FirstOrDefault();
                        if (newsopenid != null)
                        {
                            // Messages are stored as Sys_CoID 41 rows owned through TypeID. Each
                            // one copies the user's NewsTags and uses the server's local time as
                            // its add time.
                            news2.Sys_CoID = 41;
                            news2.NewsState = 1;
                            news2.TypeID = newsopenid.NewsID;
                            news2.NewsTags = newsopenid.NewsTags;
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
