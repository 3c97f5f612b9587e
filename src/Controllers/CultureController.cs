/*
 * Deletes news records for a WeChat-style user identified by openid, after checking a decrypted
 * token against a value cached under that openid. The caller's own record (NewsTitle equal to the
 * openid, Sys_CoID 33) supplies the NewsID that the targeted rows must carry as TypeID. The
 * result, or any exception message, is returned as serialized common.ResponseMessage JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Model;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography;

namespace Elvevan.Controllers
{
    public partial class CultureController : ApiController
    {
        /// <summary>
        /// DeleteMessage reads and deletes through this context and uses none of the other fields
        /// below.
        /// </summary>
        private db_ElvevanEntities db = new db_ElvevanEntities();
        protected string session = string.Empty;
        private common.WeiXin weixin = new common.WeiXin();
        private News news = new News();
        private News news2 = new News();
        #region 删除信息

        /// <summary>
        /// 删除信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage DeleteMessage(dynamic obj)
        {
            string rd = string.Empty;
            string mds = common.Encrypt.DecryptorData(Convert.ToString(obj.Mds));//验证信息
            string Sys_CoID = obj.Sys_CoID;                                      //院校ID
            // A body value of "[5,8]" becomes {"5","8"}; spaces are kept, so "[5, 8]" yields " 8",
            // which matches no NewsID string.
            string[] array = Convert.ToString(obj.Array).Trim('[', ']').Split(',');                                            //ID
            string openid = obj.openid;                                          //openid
            try
            {
                if (HttpContext.Current.Cache.Get(openid) != null)
                {
                    // The non-empty test refuses an empty decrypted token even if the cached value
                    // is also empty.
                    if (mds != "" && mds == HttpContext.Current.Cache.Get(openid).ToString())
                    {
                        //删除公告和政策信息
                        var newsopenid = db.News.Where(u => u.NewsTitle == openid && u.Sys_CoID == 33).FirstOrDefault();
                        // With no owner row, owner is 0 and the block below is skipped, so nothing
                        // is deleted and rd keeps its initial value.
                        int owner = newsopenid == null ? 0 : newsopenid.NewsID;
                        List<News> listnew = new List<News>();
                        // Both IDs are compared as text, so Sys_CoID "12" matches 12 but "012"
                        // does not.
                        listnew = db.News.Where(u => u.Sys_CoID.ToString() == Sys_CoID && array.Contains(u.NewsID.ToString()) && u.TypeID == owner).ToList();
                        if (newsopenid != null)
                        {
                            db.News.RemoveRange(listnew);
                            // The rows are removed only once SaveChanges commits them.
                            db.SaveChanges();
                            rd = JsonConvert.SerializeObject(new common.ResponseMessage()
                            {
                                StausCode = common.StausCode.操作成功
                            });
                        }
                    }
                    else
                    {
                        rd = JsonConvert.SerializeObject(new common.ResponseMessage()
                        {
                            StausCode = common.StausCode.密钥不匹配,
                            Message = "请重新登录！"
                        });
                    }
                }
                else
                {
                    rd = JsonConvert.SerializeObject(new common.ResponseMessage()
                    {
                        StausCode = common.StausCode.密钥不匹配,
                        Message = "请重新登录！"
                    });
                }

                // The status code is left at its default of 200 OK, so clients must read StausCode
                // in the body.
                HttpResponseMessage result = new HttpResponseMessage
                {
                    Content = new StringContent(rd, Encoding.GetEncoding("UTF-8"), "application/json")
                };
                return result;
            }
            catch (Exception ee)
            {
                // Any failure, including a missing openid or an undecryptable Mds, is reported
                // with the same key-mismatch code, carrying the exception text instead of the
                // re-login prompt.
                rd = JsonConvert.SerializeObject(new common.ResponseMessage()
                {
                    StausCode = common.StausCode.密钥不匹配,
                    Message = ee.Message
                });

                HttpResponseMessage result = new HttpResponseMessage
                {
                    Content = new StringContent(rd, Encoding.GetEncoding("UTF-8"), "application/json")
                };
                return result;
            }
        }
        #endregion

    }
}
