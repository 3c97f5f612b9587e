// Stand-in for WeChat's sign-in service: answers GET /sns/jscode2session as WeChat does, for the
// appid and secret it was started with. Usage: WeChat <listen prefix> <appid> <secret>
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

var listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
while (true)
{
    var context = listener.GetContext();
    var query = context.Request.QueryString;
    var code = query["js_code"];
    object answer;
    // Any non-empty code is accepted, and a reused code gives the same openid, hashed from appid
    // and code; real WeChat codes are single-use.
    if (context.Request.Url!.AbsolutePath != "/sns/jscode2session" || query["grant_type"] != "authorization_code")
        answer = new { errcode = 40002, errmsg = "invalid grant_type" };
    else if (query["appid"] != args[1] || query["secret"] != args[2])
        answer = new { errcode = 40125, errmsg = "invalid appsecret" };
    else if (string.IsNullOrEmpty(code))
        answer = new { errcode = 40029, errmsg = "invalid code" };
    else
        answer = new
        {
            openid = "o" + Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(args[1] + "/" + code)))[..27].Replace('+', '-').Replace('/', '_'),
            session_key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16))
        };
    var body = JsonSerializer.SerializeToUtf8Bytes(answer);
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}
