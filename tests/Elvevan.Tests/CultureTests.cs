/*
 * Black-box tests of the site. Post sends one action's JSON and parses the reply. Sql, Row and
 * Count seed and check the database directly, and Login makes a fresh user through the site. Every
 * category from NewCategory has seven digits, so none equals a fixed category the site uses (33,
 * 40, 41, 49), and two tests share rows only if their random categories collide.
 */
using System.Text.Json;
using Npgsql;
using Xunit;

namespace Elvevan.Tests;

/// <summary>
/// The jobs of /api/Culture, as JSON POSTs to the site that nginx and fastcgi-mono-server4 serve (./run.sh test starts it).
/// Each test keeps to rows of its own content category, seven random digits 6-8.
/// </summary>
public class CultureTests
{
    /// <summary>
    /// The base ends in a slash, so a relative action such as "Login" resolves to
    /// /api/Culture/Login.
    /// </summary>
    static readonly HttpClient Site = new() { BaseAddress = new Uri("http://127.0.0.1:8080/api/Culture/") };
    const string Database = "Host=127.0.0.1;Database=elvevan;Username=elvevan;Password=elvevan";

    static async Task<JsonElement> Post(string action, object body)
    {
        var json = new StringContent(JsonSerializer.Serialize(body), System.Text.Encoding.UTF8, "application/json");
        var text = await (await Site.PostAsync(action, json)).Content.ReadAsStringAsync();
        // An empty body gives default(JsonElement), whose GetProperty throws
        // InvalidOperationException, so a test that reads an empty reply fails at that point.
        return text == "" ? default : JsonDocument.Parse(text).RootElement;
    }

    /// <summary>
    /// Reads StausCode as a number, so it fails if the site serializes the enum as a name.
    /// </summary>
    static int Code(JsonElement answer) => answer.GetProperty("StausCode").GetInt32();

    static int[] Ids(JsonElement answer) => answer.GetProperty("Entity").EnumerateArray().Select(e => e.GetProperty("NewsID").GetInt32()).ToArray();

    /// <summary>
    /// Seven draws from 6, 7 and 8 give 3^7 = 2187 values, from 6666666 to 8888888.
    /// </summary>
    static int NewCategory() => int.Parse(string.Concat(Enumerable.Range(0, 7).Select(_ => "678"[Random.Shared.Next(3)])));

    /// <summary>
    /// Values bind by position to $1, $2 and so on. Each call opens its own connection and returns
    /// the first column of the first row, or null when there is no row.
    /// </summary>
    static async Task<object> Sql(string sql, params object[] values)
    {
        await using var connection = new NpgsqlConnection(Database);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        foreach (var value in values)
            command.Parameters.Add(new NpgsqlParameter { Value = value });
        return await command.ExecuteScalarAsync();
    }

    /// <summary>
    /// Returns the new NewsID. By default the row is visible (NewsState 1), not top and without
    /// TypeID, and day sets NewsAddTime within one month, so a larger day sorts later.
    /// </summary>
    static async Task<int> Row(int sysCoId, string title, int newsState = 1, int? typeId = null, int isTop = 0, int day = 1) =>
        (int)await Sql("INSERT INTO \"News\" (\"Sys_CoID\", \"NewsState\", \"TypeID\", \"IsTop\", \"NewsTitle\", \"NewsAddTime\") VALUES ($1, $2, $3, $4, $5, $6) RETURNING \"NewsID\"",
            sysCoId, newsState, (object)typeId ?? DBNull.Value, isTop, title, new DateTime(2026, 1, day));

    /// <summary>
    /// where is spliced into the SQL text as it stands, so callers refer to values only as $1, $2
    /// and so on; count(*) is a PostgreSQL bigint, hence long.
    /// </summary>
    static async Task<long> Count(string where, params object[] values) => (long)await Sql("SELECT count(*) FROM \"News\" WHERE " + where, values);

    /// <summary>Logs a new user in; gives the token, the openid and the user's row.</summary>
    static async Task<(string Mds, string Openid, int User)> Login()
    {
        // A fresh GUID code gives a fresh openid, so each call creates a new user.
        var answer = await Post("Login", new { code = Guid.NewGuid().ToString(), name = "Ann" });
        var openid = answer.GetProperty("Openid").GetString();
        // The user's row is the Sys_CoID 33 row whose NewsTitle is the openid.
        return (answer.GetProperty("Entity").GetString(), openid, (int)await Sql("SELECT \"NewsID\" FROM \"News\" WHERE \"NewsTitle\" = $1 AND \"Sys_CoID\" = 33", openid));
    }

    [Fact]
    public async Task Login_adds_the_user_once_and_answers_its_token()
    {
        var code = Guid.NewGuid().ToString();
        var first = await Post("Login", new { code, name = "Ann" });
        Assert.Equal(200, Code(first));
        Assert.Equal("成功登录", first.GetProperty("Message").GetString());
        var openid = first.GetProperty("Openid").GetString();
        Assert.False(string.IsNullOrEmpty(first.GetProperty("Entity").GetString()));
        // Exactly one visible user row exists, with the openid as NewsTitle and the name in
        // NewsTags.
        Assert.Equal(1L, await Count("\"Sys_CoID\" = 33 AND \"NewsState\" = 1 AND \"NewsTitle\" = $1 AND \"NewsTags\" = 'Ann'", openid));

        // Logging in again with the same code must keep the openid and add no second row.
        var again = await Post("Login", new { code, name = "Ann" });
        Assert.Equal(openid, again.GetProperty("Openid").GetString());
        Assert.Equal(1L, await Count("\"NewsTitle\" = $1", openid));
        Assert.NotEqual(openid, (await Post("Login", new { code = code + "2", name = "Bob" })).GetProperty("Openid").GetString());

        // With an empty code, the sign-in service returns an error, and the test expects status
        // 400 and no openid.
        var none = await Post("Login", new { code = "", name = "Ann" });
        Assert.Equal(400, Code(none));
        Assert.Equal("未获取到用户openid", none.GetProperty("Message").GetString());
    }

    [Fact]
    public async Task The_logged_in_jobs_refuse_a_token_that_does_not_match_and_an_openid_that_never_logged_in()
    {
        var (_, openid, user) = await Login();
        // The second user's token is sent with the first user's openid, so every job must reject
        // the mismatch.
        var other = await Login();
        foreach (var action in new[] { "UserInfo", "GetUserList", "Collect", "Message", "DeleteMessage" })
        {
            // Sys_CoID 41 is the message category checked at the end, so a Message call accepted
            // by mistake would leave a row.
            var body = new { Mds = other.Mds, openid, Sys_CoID = "41", Order = "NewsID", Asc = "1", NewsID = "0", IsDel = "0", NewsContent = "x", Array = "[0]" };
            Assert.NotEqual(200, Code(await Post(action, body)));
            // The with expression copies the body with only openid changed, to one that never
            // logged in.
            Assert.Equal("请重新登录！", (await Post(action, body with { openid = "never-" + openid })).GetProperty("Message").GetString());
        }
        Assert.Equal(0L, await Count("\"Sys_CoID\" = 41 AND \"TypeID\" = $1", user));
    }

    [Fact]
    public async Task UserInfo_with_g_1_gives_the_users_own_rows_of_that_Sys_CoID_in_order_and_paged()
    {
        var (mds, openid, user) = await Login();
        var category = NewCategory();
        // Rows are inserted out of date order, so the expected order can come only from sorting on
        // NewsAddTime.
        var late = await Row(category, "late", typeId: user, day: 9);
        var early = await Row(category, "early", typeId: user, day: 2);
        var middle = await Row(category, "middle", typeId: user, day: 5);
        // A row with another TypeID and a row in another category must both stay out of the
        // result.
        await Row(category, "someone else's", typeId: user + 100000);
        await Row(NewCategory(), "another category", typeId: user);
        var body = new { Mds = mds, openid, Sys_CoID = category.ToString(), Order = "NewsAddTime", Asc = "1", g = 1 };

        Assert.Equal(new[] { early, middle, late }, Ids(await Post("UserInfo", body)));
        Assert.Equal(new[] { late, middle, early }, Ids(await Post("UserInfo", body with { Asc = "0" })));
        // The with expression cannot add members, hence a new object. pageIndex counts from 1, so
        // page 2 of size 1 in ascending order is the middle row, which shows paging comes after
        // sorting.
        Assert.Equal(new[] { middle }, Ids(await Post("UserInfo", new { body.Mds, body.openid, body.Sys_CoID, body.Order, body.Asc, body.g, pageIndex = 2, pageSize = 1 })));
    }

    [Fact]
    public async Task GetList_filters_by_the_Sys_CoID_list_TypeID_IsTop_and_NewsState_and_pages_after_sorting()
    {
        int first = NewCategory(), second = NewCategory();
        var a = await Row(first, "a", day: 3);
        var b = await Row(second, "b", day: 1, isTop: 1, typeId: 7);
        var c = await Row(first, "c", day: 2, isTop: 1);
        var d = await Row(first, "d", day: 4);
        // NewsState 0 keeps this row out of GetList.
        await Row(first, "hidden", newsState: 0, day: 5);
        // Dropping the last digit turns 7868676 into 786867. That text appears inside the list
        // string, so this row would be caught by a substring match.
        await Row(first / 10, "of a category whose digits are in the list", day: 6);
        var list = first + "," + second;

        // Expected b, c, a, d is plain day order 1, 2, 3, 4 across both categories.
        Assert.Equal(new[] { b, c, a, d }, Ids(await Post("GetList", new { Sys_CoID = list, Order = "NewsAddTime", Asc = "1" })));
        // Descending gives d, a, c, b, and page 2 of size 2 is c, b.
        Assert.Equal(new[] { c, b }, Ids(await Post("GetList", new { Sys_CoID = list, Order = "NewsAddTime", Asc = "0", pageIndex = 2, pageSize = 2 })));
        Assert.Equal(new[] { b, c }, Ids(await Post("GetList", new { Sys_CoID = list, Order = "NewsAddTime", Asc = "1", IsTop = 1 })));
        // NewsID "7" selects b, the row with TypeID 7, not a row whose NewsID is 7.
        Assert.Equal(new[] { b }, Ids(await Post("GetList", new { Sys_CoID = list, NewsID = "7", Order = "NewsID", Asc = "1" })));
        // A category with no rows gets 404.
        Assert.Equal(404, Code(await Post("GetList", new { Sys_CoID = NewCategory().ToString(), Order = "NewsID", Asc = "1" })));
    }

    [Fact]
    public async Task GetUserList_gives_the_list_with_the_users_marks_paged_after_sorting()
    {
        var (mds, openid, user) = await Login();
        var category = NewCategory();
        // Ascending, "earlier" (day 2) comes first, so page 2 of size 1 holds this row.
        var item = await Row(category, "later", day: 9);
        await Row(category, "earlier", day: 2);
        await Row(category / 10, "of a category whose digits are in the list", day: 5);
        var body = new { Mds = mds, openid, Sys_CoID = category.ToString(), Order = "NewsAddTime", Asc = "1", pageIndex = 2, pageSize = 1 };
        var answer = await Post("GetUserList", body);
        Assert.Equal(200, Code(answer));
        Assert.Equal(new[] { item }, Ids(answer));
        // BigAccess is false because the user has not collected the item.
        Assert.False(answer.GetProperty("Entity")[0].GetProperty("BigAccess").GetBoolean());

        // Deleting the user's own row must not stop GetUserList from listing items.
        await Sql("DELETE FROM \"News\" WHERE \"NewsID\" = $1", user);
        Assert.Equal(new[] { item }, Ids(await Post("GetUserList", body)));
    }

    [Fact]
    public async Task Collect_adds_the_users_copy_once_and_IsDel_removes_it()
    {
        var (mds, openid, user) = await Login();
        var category = NewCategory();
        var item = await Row(category, "collected " + category);
        var collect = new { Mds = mds, openid, Sys_CoID = category.ToString(), NewsID = item.ToString(), IsDel = "0" };
        var list = new { Mds = mds, openid, Sys_CoID = category.ToString(), Order = "NewsID", Asc = "1" };

        Assert.Equal(200, Code(await Post("Collect", collect)));
        // A second identical Collect must not add a second copy.
        await Post("Collect", collect);
        // A collection is a Sys_CoID 40 row with the user's row id in TypeID and the item's
        // NewsID, as text, in Address.
        Assert.Equal(1L, await Count("\"Sys_CoID\" = 40 AND \"TypeID\" = $1 AND \"Address\" = $2", user, item.ToString()));
        Assert.True((await Post("GetUserList", list)).GetProperty("Entity")[0].GetProperty("BigAccess").GetBoolean());

        // IsDel "1" removes the copy, and BigAccess turns false again.
        Assert.Equal(200, Code(await Post("Collect", collect with { IsDel = "1" })));
        Assert.Equal(0L, await Count("\"Sys_CoID\" = 40 AND \"TypeID\" = $1", user));
        Assert.False((await Post("GetUserList", list)).GetProperty("Entity")[0].GetProperty("BigAccess").GetBoolean());
    }

    [Fact]
    public async Task GetMonthList_gives_each_item_with_its_entries_paged_after_sorting()
    {
        var category = NewCategory();
        var february = await Row(category, "February", day: 28);
        var january = await Row(category, "January", day: 1);
        // An entry is a Sys_CoID 49 row whose TypeID is its item's NewsID.
        var entry = await Row(49, "entry", typeId: february);
        var answer = await Post("GetMonthList", new { Sys_CoID = category.ToString(), Order = "NewsAddTime", Asc = "1", pageIndex = 2, pageSize = 1 });
        var month = Assert.Single(answer.GetProperty("Entity").EnumerateArray());
        // Ascending, January (day 1) fills page 1, so page 2 holds February; in this reply NewsID
        // carries the item's title as a string.
        Assert.Equal("February", month.GetProperty("NewsID").GetString());
        Assert.Equal(entry, Assert.Single(month.GetProperty("NewsList").EnumerateArray()).GetProperty("NewsID").GetInt32());
    }

    [Fact]
    public async Task Message_adds_a_message_row_for_the_user()
    {
        var (mds, openid, user) = await Login();
        Assert.Equal(200, Code(await Post("Message", new { Mds = mds, openid, NewsContent = "hello" })));
        // The message row is Sys_CoID 41, visible, with the user's row id in TypeID and the name
        // in NewsTags.
        Assert.Equal(1L, await Count("\"Sys_CoID\" = 41 AND \"NewsState\" = 1 AND \"TypeID\" = $1 AND \"NewsContent\" = 'hello' AND \"NewsTags\" = 'Ann'", user));
    }

    [Fact]
    public async Task DeleteMessage_deletes_the_users_listed_rows_of_that_Sys_CoID_and_nothing_without_a_user_row()
    {
        var (mds, openid, user) = await Login();
        var category = NewCategory();
        var first = await Row(category, "first", typeId: user);
        var second = await Row(category, "second", typeId: user);
        var kept = await Row(category, "kept", typeId: user);
        var others = await Row(category, "someone else's", typeId: user + 100000);
        // The last element is kept followed by a 0, such as 1230 for 123, so it names no row and
        // kept must survive; others belongs to another user and must survive too.
        var body = new { Mds = mds, openid, Sys_CoID = category.ToString(), Array = $"[{first},{second},{others},{kept}0]" };

        Assert.Equal(200, Code(await Post("DeleteMessage", body)));
        // Only first and second are deleted, leaving kept and others.
        Assert.Equal(2L, await Count("\"Sys_CoID\" = $1", category));
        Assert.Equal(2L, await Count("\"NewsID\" IN ($1, $2)", kept, others));

        // Once the user's row is gone, DeleteMessage must delete nothing, even when kept is listed
        // exactly.
        await Sql("DELETE FROM \"News\" WHERE \"NewsID\" = $1", user);
        await Post("DeleteMessage", body with { Array = $"[{kept}]" });
        Assert.Equal(2L, await Count("\"Sys_CoID\" = $1", category));
    }
}
