/*
 * Handles a mini-program login: it sends the client's temporary code to the jscode2session
 * endpoint, registers a first-time openid as a News row, and returns an encrypted token. The token
 * is built from openid plus session_key, and the same plain concatenation is cached under the
 * openid. Every outcome is returned as JSON in a ResponseMessage.
 */
using Model;
using Newtonsoft.Json;
using common;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace Elvevan.Controllers
{
    public partial class CultureController : ApiController
    {
        /// <summary>
        /// 登录凭证校验。通过 wx.login 接口获得临时登录凭证 code 后传到开发者服务器调用此接口完成登录流程
        /// </summary>
        /// <param name="obj">前台传入的code（登录时获取的 code）和name（用户名称）</param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage Login(dynamic obj)
        {
            // Both values come from the dynamic request body, and code is placed unescaped into
            // the query string.
            string code = obj.code;
            string name = obj.name;
            string json = string.Empty;
            var AppId = System.Configuration.ConfigurationManager.AppSettings["AppId"];
            var AppSecret = System.Configuration.ConfigurationManager.AppSettings["AppSecret"];
            //小程序登录凭证
            Uri uri = new Uri(System.Configuration.ConfigurationManager.AppSettings["WeiXinApi"] + "/sns/jscode2session?appid=" + AppId + "&secret=" + AppSecret + "&js_code=" + code + "&grant_type=authorization_code");
            // The call uses the existing weixin instance, which the next statement then replaces
            // with the deserialized reply.
            string response = weixin.GetMethod(uri);
            //把json字符串转模型
            weixin = JsonConvert.DeserializeObject<WeiXin>(response);
            // Only the steps below are guarded; failures in the HTTP call or deserialization
            // escape this method.
            try
            {
                if (!string.IsNullOrWhiteSpace(weixin.openid) && !string.IsNullOrWhiteSpace(weixin.session_key))
                {
                    //判断数据库中是否存在openid
                    if (db.News.Where(u => u.NewsTitle == weixin.openid).FirstOrDefault() == null)
                    {
                        //添加openid
                        news.Sys_CoID = 33;
                        news.NewsState = 1;
                        news.NewsTitle = weixin.openid;
                        news.NewsTags = name;
                        news.NewsAddTime = DateTime.Now;
                        // Nothing is saved when the openid already exists, so a new name on a
                        // later login is not stored.
                        db.News.Add(news);
                        db.SaveChanges();
                    }
                    session = weixin.openid + weixin.session_key;
                    // With openid "o1" and session_key "k1", the cache holds "o1k1" and the token
                    // is EncryptData("o1k1").
                    var token = Encrypt.EncryptData(weixin.openid + weixin.session_key);
                    // A repeat login overwrites the cached entry for that openid.
                    HttpContext.Current.Cache.Insert(weixin.openid, session);
                    json = JsonConvert.SerializeObject(new ResponseMessage { StausCode = StausCode.成功, Message = "成功登录", Entity = token, Openid = weixin.openid });

                }
                else
                {
                    json = JsonConvert.SerializeObject(new ResponseMessage { StausCode = StausCode.未获取到用户openid, Message = "未获取到用户openid", Entity = weixin.openid + weixin.session_key });
                }
                // The status is the default 200, so clients must check StausCode in the body.
                return new HttpResponseMessage { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") };

            }
            catch (Exception e)
            {
                // Any exception gets the same code as a missing openid, with only its message and
                // no Entity.
                json = JsonConvert.SerializeObject(new ResponseMessage { StausCode = StausCode.未获取到用户openid, Message = e.Message });
                //把结果返回客户端
                return new HttpResponseMessage { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") };

            }
        }
    }
}
