/*
 * Building blocks for the JSON handlers. PageHandler looks for the signed-in user in
 * Session["userinfo"] and calls the subclass's ProcessRequestInternal only when a user is found,
 * passing it a PageContext. If that call throws, the exception's message becomes a failed result.
 * In every case a JsonPageResult is serialized with Json.NET and written as application/json, so
 * the client always receives an object with Success and Data. PageContext reads request values and
 * DataRowReader reads table columns; both turn empty or DBNull values into null.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;

namespace Common
{
    /// <summary>
    /// Json 处理程序基类：从 Session["userinfo"] 取登录用户，未登录不执行任何操作
    /// </summary>
    public abstract class PageHandler<TUser> : IHttpHandler, IRequiresSessionState where TUser : class
    {
        public bool IsReusable
        {
            // Returning false makes ASP.NET create a new handler instance for each request instead
            // of reusing one.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            JsonPageResult result;
            // The as cast yields null both when the key is absent and when it holds another type,
            // and both cases are treated as not signed in.
            TUser user = context.Session["userinfo"] as TUser;
            if (user == null)
                result = new JsonPageResult(false, "登录已失效，请重新登录！");
            else
            {
                try
                {
                    result = ProcessRequestInternal(new PageContext<TUser>(context));
                }
                catch (Exception ex)
                {
                    // Exceptions include parse failures from PageContext and anything the subclass
                    // or its DAO throws. The client sees only ex.Message, with no stack trace.
                    result = new JsonPageResult(false, ex.Message);
                }
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(result));
        }

        public abstract JsonPageResult ProcessRequestInternal(PageContext<TUser> context);
    }

    /// <summary>
    /// 请求上下文：按 Request[name] 读取参数，空值视为未传
    /// </summary>
    public class PageContext<TUser>
    {
        private HttpContext _Context;

        public PageContext(HttpContext context)
        {
            _Context = context;
        }

        public string GetString(string name)
        {
            string value = _Context.Request[name];
            // Request[name] searches the query string, form, cookies and server variables in turn.
            // An empty value is reported as null, the same as a missing one.
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public int GetInt(string name)
        {
            return GetInt(name, 0);
        }

        public int GetInt(string name, int defaultValue)
        {
            string value = GetString(name);
            // A missing or empty value gives defaultValue. A non-numeric value such as "abc" makes
            // int.Parse throw FormatException, which ProcessRequest turns into a failed result.
            return value == null ? defaultValue : int.Parse(value);
        }

        public DateTime? GetDateTime(string name)
        {
            string value = GetString(name);
            return value == null ? (DateTime?)null : DateTime.Parse(value);
        }
    }

    /// <summary>
    /// Json 返回结果
    /// </summary>
    public class JsonPageResult
    {
        public JsonPageResult(bool success, object data)
        {
            Success = success;
            Data = data;
        }

        public bool Success { get; set; }

        public object Data { get; set; }
    }

    /// <summary>
    /// 按列名读取 DataRow，DBNull 视为 null
    /// </summary>
    public class DataRowReader
    {
        private DataRow _Row;

        public DataRowReader(DataRow row)
        {
            _Row = row;
        }

        public string GetString(string column)
        {
            return _Row.IsNull(column) ? null : Convert.ToString(_Row[column]);
        }

        public int GetInt(string column)
        {
            // A NULL column reads as 0, so callers cannot tell NULL apart from a stored zero.
            return _Row.IsNull(column) ? 0 : Convert.ToInt32(_Row[column]);
        }
    }
}
