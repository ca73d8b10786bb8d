/*
 * End-to-end tests over HTTP against the running site. Each test signs in as admin, operator or
 * guest, using the user name as the password, and keeps the session cookie in its client. It then
 * posts form fields to the .ashx handlers or fetches .aspx pages. Helpers build on one another:
 * Post encodes the form, Call parses the JSON body, and Succeeds and Data pick out its Success and
 * Data fields. Most tests change stored rows and then confirm the change through a page or a
 * follow-up handler call.
 */
using System.Net;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// Drives the site that test.sh serves (address in GW_URL) over HTTP, signed in through Default.aspx.
/// </summary>
public class SiteTests
{
    const string Ap = "GwApHandler.ashx", Group = "GwOpGroupHandler.ashx", Audit = "GwAuditCacheHandler.ashx", Rpt = "GwRptCodeHandler.ashx";

    /// <summary>
    /// Setting GW_URL points the tests at another site; otherwise the built-in base address is
    /// used.
    /// </summary>
    static readonly Uri Site = new(Environment.GetEnvironmentVariable("GW_URL") ?? "http://127.0.0.1:8180/");

    /// <summary>
    /// Each client has its own cookie container, so sessions never mix between users or tests.
    /// </summary>
    static HttpClient NewClient() => new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = Site };

    static Task<HttpResponseMessage> Post(HttpClient client, string url, params string[] pairs) =>
        client.PostAsync(url, new FormUrlEncodedContent(pairs.Chunk(2).Select(p => KeyValuePair.Create(p[0], p[1]))));

    static async Task<HttpClient> SignIn(string user)
    {
        HttpClient client = NewClient();
        // The sign-in response is ignored. What matters is the session cookie it leaves in the
        // client.
        await Post(client, "Default.aspx", "userName", user, "password", user);
        return client;
    }

    static async Task<JsonNode> Call(HttpClient client, string handler, params string[] pairs) =>
        JsonNode.Parse(await (await Post(client, handler, pairs)).Content.ReadAsStringAsync())!;

    static async Task<bool> Succeeds(HttpClient client, string handler, params string[] pairs) =>
        (bool)(await Call(client, handler, pairs))["Success"]!;

    static async Task<JsonNode> Data(HttpClient client, string handler, params string[] pairs) =>
        (await Call(client, handler, pairs))["Data"]!;

    static Task<JsonNode> LoadAudit(HttpClient client, string status, params string[] filters) =>
        Data(client, Audit, ["action", "load", "StartTime", "2026-01-01", "EndTime", "2026-01-02", "auditingStatus", status, .. filters]);

    [Fact]
    public async Task SignInRefusesWrongPasswordAndReachesPageWithRightOne()
    {
        HttpClient client = NewClient();
        HttpResponseMessage wrong = await Post(client, "Default.aspx", "userName", "admin", "password", "wrong");
        Assert.Contains("用户名或密码错误", await wrong.Content.ReadAsStringAsync());
        HttpResponseMessage right = await Post(client, "Default.aspx", "userName", "admin", "password", "admin");
        // HttpClient follows the redirect, so RequestUri is the final page and not Default.aspx.
        Assert.EndsWith("/gwstatisprofit.aspx", right.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("gwrptcode.aspx", await right.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task HandlerWithoutSessionRunsNothing()
    {
        // Without a session the handler returns Success false. The next line confirms DELIVRD is
        // still listed, which shows the delete never ran.
        Assert.False(await Succeeds(NewClient(), Rpt, "action", "delete", "oldCode", "DELIVRD"));
        Assert.Contains("DELIVRD", await (await SignIn("admin")).GetStringAsync("gwrptcode.aspx"));
    }

    [Fact]
    public async Task PagesCheckSessionAndRight()
    {
        HttpResponseMessage noSession = await NewClient().GetAsync("gwrptcode.aspx");
        Assert.EndsWith("/_Session.aspx", noSession.RequestMessage!.RequestUri!.AbsolutePath);
        // Operator has a session but lacks the right this page checks, so it is redirected to
        // gwerror.aspx.
        HttpResponseMessage noRight = await (await SignIn("operator")).GetAsync("gwrptcode.aspx");
        Assert.EndsWith("/gwerror.aspx", noRight.RequestMessage!.RequestUri!.AbsolutePath);
    }

    [Fact]
    public async Task RptCodePageListsSeededCodes()
    {
        string page = await (await SignIn("admin")).GetStringAsync("gwrptcode.aspx");
        Assert.Contains("<td>DELIVRD</td><td>0</td>", page);
        Assert.Contains("disEdit('DELIVRD')", page);
    }

    [Fact]
    public async Task RptCodeSaveChangesNewCodeAndRemark()
    {
        HttpClient admin = await SignIn("admin");
        Assert.True(await Succeeds(admin, Rpt, "action", "save", "oldCode", "EXPIRED", "newCode", "9", "remark", "超时&过期"));
        // NOCODE matches no row, so Update returns false and the handler's exception produces a
        // failed result.
        Assert.False(await Succeeds(admin, Rpt, "action", "save", "oldCode", "NOCODE", "newCode", "9"));
        string page = await admin.GetStringAsync("gwrptcode.aspx");
        Assert.Contains("<td>EXPIRED</td><td>9</td>", page);
        // The ampersand in the remark comes back HTML-encoded on the page.
        Assert.Contains("<td>超时&amp;过期</td>", page);
    }

    [Fact]
    public async Task RptCodeDeleteRemovesCode()
    {
        HttpClient admin = await SignIn("admin");
        Assert.True(await Succeeds(admin, Rpt, "action", "delete", "oldCode", "REJECTD"));
        Assert.DoesNotContain("REJECTD", await admin.GetStringAsync("gwrptcode.aspx"));
    }

    [Fact]
    public async Task StatisProfitOffersTargetedChannelsAndAllAccounts()
    {
        string page = await (await SignIn("operator")).GetStringAsync("gwstatisprofit.aspx");
        Assert.Contains(">1-移动通道<", page);
        Assert.DoesNotContain("联通通道", page);
        Assert.Contains(">C1-SP01<", page);
        Assert.Contains(">C1-SP02<", page);
    }

    [Fact]
    public async Task StatisProfitWithoutRight502AlertsBack()
    {
        string page = await (await SignIn("guest")).GetStringAsync("gwstatisprofit.aspx");
        Assert.Contains("history.back()", page);
        Assert.DoesNotContain("<select", page);
    }

    [Fact]
    public async Task ApListGivesPageOfRowsAndCount()
    {
        JsonNode data = await Data(await SignIn("admin"), Ap, "action", "loadToGwApPageList", "pageSize", "2", "pageIndex", "1");
        // Data is a serialized pair: Item1 is the rendered HTML rows and Item2 is the total row
        // count. The total is 3 even though the page size is 2.
        Assert.Equal(3, (int)data["Item2"]!);
        Assert.Contains("<td>AP1</td><td>7001</td>", (string)data["Item1"]!);
        Assert.Contains("未启用告警", (string)data["Item1"]!);
        // No third row cell appears, confirming that paging cut the list to two rows.
        Assert.DoesNotContain("<td>3</td>", (string)data["Item1"]!);
    }

    [Fact]
    public async Task ApSaveUpdatesAp()
    {
        HttpClient admin = await SignIn("admin");
        Assert.True(await Succeeds(admin, Ap, "action", "save", "apid", "3", "apName", "AP3b", "apPort", "7013", "accessCode", "code3&b",
            "cmSegments", "139", "cuSegments", "186", "ctSegments", "189", "apInThreshold", "20", "apPendingThreshold", "300"));
        JsonNode ap = await Data(admin, Ap, "action", "getAp", "apid", "3");
        Assert.Equal(["AP3b", "7013", "code3&b", "139", "186", "189"],
            new[] { "ApName", "ApPort", "AccessCode", "CMSegments", "UNSegments", "CTSegments" }.Select(k => ap[k]!.ToString()));
        string rows = (string)(await Data(admin, Ap, "action", "loadToGwApPageList"))["Item1"]!;
        // The access code is HTML-encoded in the rendered rows, while getAp returned it raw.
        Assert.Contains("code3&amp;b", rows);
        Assert.Contains("20条/5分钟", rows);
        Assert.Contains("300条", rows);
    }

    [Fact]
    public async Task ApSaveRefusesZeroIdAndTakenNameOrPort()
    {
        HttpClient admin = await SignIn("admin");
        // The three saves are refused for different reasons: an id of 0, the name AP1 already used
        // by another AP, and port 7001 already in use.
        Assert.False(await Succeeds(admin, Ap, "action", "save", "apid", "0", "apName", "AP0", "apPort", "7000"));
        Assert.False(await Succeeds(admin, Ap, "action", "save", "apid", "2", "apName", "AP1", "apPort", "7002", "accessCode", "x"));
        Assert.False(await Succeeds(admin, Ap, "action", "save", "apid", "2", "apName", "AP2", "apPort", "7001", "accessCode", "x"));
        JsonNode ap = await Data(admin, Ap, "action", "getAp", "apid", "2");
        // AP2 still has its earlier values, which shows that refused saves write nothing.
        Assert.Equal(["AP2", "7002", "code2"], new[] { "ApName", "ApPort", "AccessCode" }.Select(k => ap[k]!.ToString()));
    }

    [Fact]
    public async Task OpGroupSaveAddsAndUpdates()
    {
        HttpClient admin = await SignIn("admin");
        // A groupID of 0 adds a new group, which the following lines expect to find at id 10.
        Assert.True(await Succeeds(admin, Group, "action", "save", "groupID", "0", "groupName", "G10", "groupData", "[{\"opid\":1,\"weight\":3}]"));
        JsonNode group = await Data(admin, Group, "action", "getGroup", "groupid", "10");
        Assert.Equal("G10", (string)group["groupName"]!);
        Assert.Equal(3, (int)group["groupData"]![0]!["weight"]!);
        Assert.True(await Succeeds(admin, Group, "action", "save", "groupID", "10", "groupName", "G10b", "groupData", "[{\"opid\":2,\"weight\":7}]"));
        group = await Data(admin, Group, "action", "getGroup", "groupid", "10");
        Assert.Equal("G10b", (string)group["groupName"]!);
        Assert.Equal(2, (int)group["groupData"]![0]!["opid"]!);
    }

    [Fact]
    public async Task OpGroupSaveRefusesBadInput()
    {
        HttpClient admin = await SignIn("admin");
        // Every case must fail: an empty name, data that is not an array, weights of 11 and 0, and
        // the name G1 already in use.
        foreach ((string name, string data) in new[] { ("", "[{\"opid\":1,\"weight\":1}]"), ("Gx", "{\"opid\":1}"), ("Gx", "[{\"opid\":1,\"weight\":11}]"),
            ("Gx", "[{\"opid\":1,\"weight\":0}]"), ("G1", "[{\"opid\":1,\"weight\":1}]") })
            Assert.False(await Succeeds(admin, Group, "action", "save", "groupID", "0", "groupName", name, "groupData", data));
    }

    [Fact]
    public async Task OpGroupDeleteRemovesGroup()
    {
        HttpClient admin = await SignIn("admin");
        Assert.NotNull(await Data(admin, Group, "action", "getGroup", "groupid", "9"));
        Assert.True(await Succeeds(admin, Group, "action", "delete", "groupID", "9"));
        // Data is null after the delete because GetGroup returns null for a missing id.
        Assert.Null((await Call(admin, Group, "action", "getGroup", "groupid", "9"))["Data"]);
    }

    [Fact]
    public async Task AuditLoadGroupsByHashAndFilters()
    {
        HttpClient admin = await SignIn("admin");
        // SPXX matches nothing, so only SP02's single group is counted.
        JsonNode bySp = await LoadAudit(admin, "0", "spids", "SP02,SPXX");
        Assert.Equal(1, (int)bySp["Item2"]!);
        Assert.Contains("<td>促销活动</td><td></td><td>1</td>", (string)bySp["Item1"]!);
        JsonNode byContent = await LoadAudit(admin, "0", "content", "验证码");
        Assert.Equal(1, (int)byContent["Item2"]!);
        Assert.Contains("<td>2  <a", (string)byContent["Item1"]!);
        Assert.Equal(1, (int)(await LoadAudit(admin, "0", "interfacename", "B2"))["Item2"]!);
    }

    [Fact]
    public async Task AuditLoadDetailReturnsMessagesOfHash()
    {
        JsonArray detail = (await Data(await SignIn("admin"), Audit, "action", "loadDetail", "hashCode", "H1",
            "startTime", "2026-01-01", "endTime", "2026-01-02")).AsArray();
        // The messages come back in ID order, as LoadDetail sorts them.
        Assert.Equal(["验证码1234", "验证码5678"], detail.Select(m => (string)m!["CONTENT"]!));
    }

    [Fact]
    public async Task AuditSaveAndAuditAllMoveGroups()
    {
        HttpClient admin = await SignIn("admin");
        Assert.True(await Succeeds(admin, Audit, "action", "saveAudit", "hashCode", "H3", "status", "1"));
        Assert.False(await Succeeds(admin, Audit, "action", "saveAudit", "hashCode", "HX", "status", "1"));
        // auditAll takes a JSON array of hashes, and its report lists only the ones that failed.
        // HX has no rows, so UpdateCacheStatus returns false for it.
        string report = (string)(await Data(admin, Audit, "action", "auditAll", "hashCodes", "[\"H4\",\"HX\"]", "status", "2"))!;
        Assert.Contains("HX：审核失败", report);
        Assert.DoesNotContain("H4：", report);
        Assert.Contains("通知三", (string)(await LoadAudit(admin, "1"))["Item1"]!);
        Assert.Contains("通知四", (string)(await LoadAudit(admin, "2"))["Item1"]!);
        // The groups moved to status 1 and 2 must no longer appear among the pending status 0
        // groups.
        string pending = (string)(await LoadAudit(admin, "0"))["Item1"]!;
        Assert.DoesNotContain("通知三", pending);
        Assert.DoesNotContain("通知四", pending);
    }

    [Fact]
    public async Task AuditApproveAllNeedsChannelAndStoresIt()
    {
        HttpClient admin = await SignIn("admin");
        // An opid of 0 is refused. Opid 2 is then accepted and stored in OP_ID, and STATUS becomes
        // 1.
        Assert.False(await Succeeds(admin, Audit, "action", "approveAll", "hashCodes", "[\"H5\"]", "opid", "0"));
        Assert.True(await Succeeds(admin, Audit, "action", "approveAll", "hashCodes", "[\"H5\"]", "opid", "2"));
        JsonNode message = (await Data(admin, Audit, "action", "loadDetail", "hashCode", "H5", "startTime", "2026-01-01", "endTime", "2026-01-02"))[0]!;
        Assert.Equal(1, (int)message["STATUS"]!);
        Assert.Equal(2, (int)message["OP_ID"]!);
    }
}
