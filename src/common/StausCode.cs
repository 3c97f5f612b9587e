/*
 * Several names share each value, so turning a value such as 200 back into a name may give any of
 * them.
 */
namespace common
{
    /// <summary>
    /// 状态码：同一结果的名称取同一值
    /// </summary>
    public enum StausCode
    {
        请求成功 = 200,
        操作成功 = 200,
        成功 = 200,
        OK = 200,
        Success = 200,
        Sucess = 200,
        未获取到用户openid = 400,
        密钥不匹配 = 401,
        UNLOGIN = 401,
        NotFound = 404,
        请求失败 = 500,
        Error = 500
    }
}
