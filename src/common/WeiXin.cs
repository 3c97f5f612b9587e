/*
 * Holds the openid and session_key of a WeChat login check, and fetches a URL body as UTF-8 text
 * with a blocking GET.
 */
using System;
using System.Net;
using System.Text;

namespace common
{
    /// <summary>
    /// 微信登录凭证校验结果
    /// </summary>
    public class WeiXin
    {
        public string openid { get; set; }
        public string session_key { get; set; }

        /// <summary>
        /// GET 请求，返回响应内容
        /// </summary>
        public string GetMethod(Uri uri)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(uri);
            }
        }
    }
}
