/*
 * Reply shape: status code, message text, any payload in Entity, and the user's openid.
 */
namespace common
{
    /// <summary>
    /// 接口返回模型
    /// </summary>
    public class ResponseMessage
    {
        public StausCode StausCode { get; set; }
        public string Message { get; set; }
        public object Entity { get; set; }
        public string Openid { get; set; }
    }
}
