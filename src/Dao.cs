/*
 * Data access over one SQLite database. Each BaseDao instance opens its connection from the "gw"
 * connection string on the first command, reuses it for every later command, and closes it on
 * Dispose; callers wrap a DAO in using. Subclasses pass SQL plus alternating parameter names and
 * values. Query loads the whole result into a DataTable before the reader is closed, and Read
 * wraps those rows in DataRowReader. AddFilter and the spids loop build dynamic WHERE clauses
 * whose parameter names come from the running argument count. Each derived DAO maps one table to
 * Model objects, a DataTable or a JObject.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using Common;
using Model;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace Dao
{
    /// <summary>
    /// 数据访问基类：首次使用时打开 web.config 中名为 gw 的 SQLite 连接，Dispose 时关闭
    /// </summary>
    public abstract class BaseDao : IDisposable
    {
        /// <summary>
        /// Null until the first CreateCommand. After that it stays open for every command on this
        /// instance until Dispose.
        /// </summary>
        private SqliteConnection _Connection;

        /// <summary>
        /// 执行命令，args 依次为参数名和参数值
        /// </summary>
        private SqliteCommand CreateCommand(string sql, object[] args)
        {
            if (_Connection == null)
            {
                _Connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["gw"].ConnectionString);
                _Connection.Open();
            }
            SqliteCommand cmd = new SqliteCommand(sql, _Connection);
            // args must alternate name and value. An odd-length array makes args[i + 1] throw
            // IndexOutOfRangeException. A null value is bound as DBNull, so the SQL receives NULL.
            for (int i = 0; i < args.Length; i += 2)
                cmd.Parameters.AddWithValue((string)args[i], args[i + 1] ?? DBNull.Value);
            return cmd;
        }

        protected DataTable Query(string sql, params object[] args)
        {
            using (SqliteCommand cmd = CreateCommand(sql, args))
            using (IDataReader reader = cmd.ExecuteReader())
            {
                DataTable table = new DataTable();
                // Load reads every row before the using blocks dispose the reader and command, so
                // the returned table no longer needs the connection.
                table.Load(reader);
                return table;
            }
        }

        protected IEnumerable<DataRowReader> Read(string sql, params object[] args)
        {
            // Select is lazy, but it runs over the already-loaded table, so enumerating later
            // issues no further database calls.
            return Query(sql, args).Rows.Cast<DataRow>().Select(dr => new DataRowReader(dr));
        }

        protected int Execute(string sql, params object[] args)
        {
            using (SqliteCommand cmd = CreateCommand(sql, args))
                return cmd.ExecuteNonQuery();
        }

        protected int Count(string sql, params object[] args)
        {
            // ExecuteScalar returns the first column of the first row, here a COUNT.
            // Convert.ToInt32 narrows SQLite's 64-bit integer.
            using (SqliteCommand cmd = CreateCommand(sql, args))
                return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// 追加过滤条件：空值不过滤，like 为模糊匹配
        /// </summary>
        protected static void AddFilter(StringBuilder where, List<object> args, string column, string value, bool like)
        {
            // A null or empty value adds no condition, which is how a blank search field means "no
            // filter".
            if (string.IsNullOrEmpty(value))
                return;
            // The name is derived from the current count, and each call adds two entries, so names
            // stay unique. With empty args the first filter is @p0 and the next is @p2; in
            // LoadCache six entries already exist, so the first filter is @p6.
            string name = "@p" + args.Count;
            where.Append(" AND " + column + (like ? " LIKE " : " = ") + name);
            args.Add(name);
            // In LIKE mode the value is wrapped as %value%, so it matches anywhere in the column.
            args.Add(like ? "%" + value + "%" : value);
        }

        public void Dispose()
        {
            if (_Connection != null)
                _Connection.Dispose();
        }
    }

    /// <summary>
    /// 系统用户
    /// </summary>
    public class SysUserDao : BaseDao
    {
        /// <summary>
        /// 用户名密码正确时返回用户及其权限，否则返回 null
        /// </summary>
        public SysUser Login(string userName, string password)
        {
            // Returns null when no row matches both name and password. FirstOrDefault takes the
            // first match if several exist.
            DataRowReader R = Read("SELECT USER_ID FROM SYS_USER WHERE USER_NAME = @name AND PASSWORD = @password", "@name", userName, "@password", password).FirstOrDefault();
            if (R == null)
                return null;
            SysUser user = new SysUser { UserID = R.GetInt("USER_ID") };
            // Every SYS_USER_RIGHT row for the user becomes one (code, target) pair, and these
            // pairs drive SysUser.HasRight and ContainsTargetID.
            foreach (DataRowReader right in Read("SELECT RIGHT_CODE, TARGET_ID FROM SYS_USER_RIGHT WHERE USER_ID = @id", "@id", user.UserID))
                user.Rights.Add(Tuple.Create(right.GetString("RIGHT_CODE"), right.GetString("TARGET_ID")));
            return user;
        }
    }

    /// <summary>
    /// 接入点
    /// </summary>
    public class GwApDao : BaseDao
    {
        private static List<GwAp> ToList(IEnumerable<DataRowReader> rows)
        {
            return rows.Select(R => new GwAp
            {
                ApID = R.GetInt("AP_ID"),
                ApName = R.GetString("AP_NAME"),
                ApPort = R.GetInt("AP_PORT"),
                AccessCode = R.GetString("ACCESS_CODE"),
                CMSegments = R.GetString("CM_SEGMENTS"),
                UNSegments = R.GetString("CU_SEGMENTS"),
                CTSegments = R.GetString("CT_SEGMENTS"),
                AlarmData = R.GetString("ALARM_DATA")
            }).ToList();
        }

        public GwAp Get(string apid)
        {
            // Returns null when no AP has this id.
            return ToList(Read("SELECT * FROM GW_AP WHERE AP_ID = @id", "@id", apid)).FirstOrDefault();
        }

        public List<GwAp> LoadInfoList()
        {
            return ToList(Read("SELECT * FROM GW_AP ORDER BY AP_ID"));
        }

        public List<GwAp> LoadInfoList(out int totalCount, int pageSize, int pageIndex)
        {
            // The total counts every row regardless of the page requested, so clients can compute
            // the page count.
            totalCount = Count("SELECT COUNT(*) FROM GW_AP");
            // Pages are 1-based. With pageSize 2 and pageIndex 1 the offset is 0; with pageIndex 2
            // it is 2. A pageIndex of 0 gives a negative offset.
            return ToList(Read("SELECT * FROM GW_AP ORDER BY AP_ID LIMIT @size OFFSET @offset", "@size", pageSize, "@offset", (pageIndex - 1) * pageSize));
        }

        public bool IsNameExists(string apName, int apid)
        {
            // Rows with the same id are excluded, so saving an AP under its own current name does
            // not count as a clash.
            return Count("SELECT COUNT(*) FROM GW_AP WHERE AP_NAME = @name AND AP_ID <> @id", "@name", apName, "@id", apid) > 0;
        }

        public bool IsPortExists(int apPort, int apid)
        {
            return Count("SELECT COUNT(*) FROM GW_AP WHERE AP_PORT = @port AND AP_ID <> @id", "@port", apPort, "@id", apid) > 0;
        }

        public void Update(GwAp gwap)
        {
            // This update leaves the three segment columns untouched; UpdateSegments writes those
            // on its own.
            Execute("UPDATE GW_AP SET AP_NAME = @name, AP_PORT = @port, ACCESS_CODE = @code, ALARM_DATA = @alarm WHERE AP_ID = @id",
                "@name", gwap.ApName, "@port", gwap.ApPort, "@code", gwap.AccessCode, "@alarm", gwap.AlarmData, "@id", gwap.ApID);
        }

        public void UpdateSegments(GwAp gwap)
        {
            Execute("UPDATE GW_AP SET CM_SEGMENTS = @cm, CU_SEGMENTS = @cu, CT_SEGMENTS = @ct WHERE AP_ID = @id",
                "@cm", gwap.CMSegments, "@cu", gwap.UNSegments, "@ct", gwap.CTSegments, "@id", gwap.ApID);
        }
    }

    /// <summary>
    /// 通道组
    /// </summary>
    public class GwOpGroupDao : BaseDao
    {
        public JToken GetGroup(int groupID)
        {
            DataRowReader R = Read("SELECT * FROM GW_OP_GROUP WHERE GROUP_ID = @id", "@id", groupID).FirstOrDefault();
            if (R == null)
                return null;
            // GROUP_DATA holds JSON text. It is parsed so the response nests it as a JSON
            // structure rather than a string, and stored text that is not valid JSON makes Parse
            // throw.
            return new JObject(new JProperty("groupID", R.GetInt("GROUP_ID")), new JProperty("groupName", R.GetString("GROUP_NAME")),
                new JProperty("groupData", JToken.Parse(R.GetString("GROUP_DATA"))));
        }

        public void Delete(int groupID)
        {
            Execute("DELETE FROM GW_OP_GROUP WHERE GROUP_ID = @id", "@id", groupID);
        }

        public bool IsGroupNameExists(int groupID, string groupName)
        {
            // The group's own id is excluded so that an unchanged name can be saved again.
            return Count("SELECT COUNT(*) FROM GW_OP_GROUP WHERE GROUP_NAME = @name AND GROUP_ID <> @id", "@name", groupName, "@id", groupID) > 0;
        }

        public void Update(int groupID, string groupName, string groupData)
        {
            Execute("UPDATE GW_OP_GROUP SET GROUP_NAME = @name, GROUP_DATA = @data WHERE GROUP_ID = @id", "@name", groupName, "@data", groupData, "@id", groupID);
        }

        public void Add(string groupName, string groupData)
        {
            Execute("INSERT INTO GW_OP_GROUP (GROUP_NAME, GROUP_DATA) VALUES (@name, @data)", "@name", groupName, "@data", groupData);
        }
    }

    /// <summary>
    /// 短信内容审核缓存
    /// </summary>
    public class GwAuditCacheDao : BaseDao
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 按 HASH_CODE 分组分页查询该状态、时间段内的短信，CNT 为同组条数，totalCount 为组数
        /// </summary>
        public DataTable LoadCache(DateTime startTime, DateTime endTime, int status, string content, string spids, out int totalCount, int pageSize, int pageIndex, string businessCode)
        {
            // The time window is half-open, [start, end). Times are bound as fixed-width
            // "yyyy-MM-dd HH:mm:ss" text, so the string comparison follows chronological order.
            StringBuilder where = new StringBuilder(" WHERE STATUS = @status AND CREATE_TIME >= @start AND CREATE_TIME < @end");
            List<object> args = new List<object> { "@status", status, "@start", startTime.ToString(TimeFormat), "@end", endTime.ToString(TimeFormat) };
            AddFilter(where, args, "CONTENT", content, true);
            AddFilter(where, args, "BUSINESS_CODE", businessCode, false);
            if (!string.IsNullOrEmpty(spids))
            {
                List<string> names = new List<string>();
                // Each comma-separated id gets its own parameter. For example, "SP02,SPXX" with
                // six earlier arguments binds @p6 = SP02 and @p8 = SPXX, and an id with no
                // matching rows simply matches nothing.
                foreach (string spid in spids.Split(','))
                {
                    names.Add("@p" + args.Count);
                    args.Add(names.Last());
                    args.Add(spid.Trim());
                }
                where.Append(" AND SP_ID IN (" + string.Join(", ", names) + ")");
            }
            // The count runs before @size and @offset are appended, using the same WHERE text. It
            // counts distinct hashes, that is groups, not messages.
            totalCount = Count("SELECT COUNT(DISTINCT HASH_CODE) FROM GW_AUDIT_CACHE" + where, args.ToArray());
            args.AddRange(new object[] { "@size", pageSize, "@offset", (pageIndex - 1) * pageSize });
            // Columns outside the aggregate take their values from one row of each HASH_CODE
            // group. Ordering by MIN(ID) lists groups by their earliest message, which keeps
            // paging stable.
            return Query("SELECT HASH_CODE, SP_ID, BUSINESS_CODE, FORMAT_CONTENT, CONTENT, MSG, COUNT(*) AS CNT FROM GW_AUDIT_CACHE" + where
                + " GROUP BY HASH_CODE ORDER BY MIN(ID) LIMIT @size OFFSET @offset", args.ToArray());
        }

        public DataTable LoadDetail(DateTime startTime, DateTime endTime, string hashCode)
        {
            return Query("SELECT * FROM GW_AUDIT_CACHE WHERE HASH_CODE = @hash AND CREATE_TIME >= @start AND CREATE_TIME < @end ORDER BY ID",
                "@hash", hashCode, "@start", startTime.ToString(TimeFormat), "@end", endTime.ToString(TimeFormat));
        }

        public bool UpdateCacheStatus(string hashCode, AuditingStatus status)
        {
            return UpdateCacheStatus(hashCode, status, null);
        }

        /// <summary>
        /// 更新该 HASH_CODE 短信的状态（opId 不为 null 时同时更新通道），无此短信返回 false
        /// </summary>
        public bool UpdateCacheStatus(string hashCode, AuditingStatus status, int? opId)
        {
            // When opId is null it is bound as NULL, so IFNULL keeps the current OP_ID. The update
            // covers every row with this hash, with no time window, and returns true if at least
            // one row changed.
            return Execute("UPDATE GW_AUDIT_CACHE SET STATUS = @status, OP_ID = IFNULL(@op, OP_ID) WHERE HASH_CODE = @hash",
                "@status", (int)status, "@op", opId, "@hash", hashCode) > 0;
        }
    }

    /// <summary>
    /// 状态报告码
    /// </summary>
    public class GwRptCodeDao : BaseDao
    {
        public List<RptCode> LoadRptCodeList()
        {
            return Read("SELECT * FROM GW_RPT_CODE ORDER BY OLD_CODE").Select(R => new RptCode
            {
                OldCode = R.GetString("OLD_CODE"),
                NewCode = R.GetString("NEW_CODE"),
                CreateTime = Convert.ToDateTime(R.GetString("CREATE_TIME")),
                Remark = R.GetString("REMARK")
            }).ToList();
        }

        public bool Update(string oldCode, string newCode, string remark)
        {
            // Returns false when no row has this old code. The handler turns that into an error.
            return Execute("UPDATE GW_RPT_CODE SET NEW_CODE = @new, REMARK = @remark WHERE OLD_CODE = @old", "@new", newCode, "@remark", remark, "@old", oldCode) > 0;
        }

        public void Delete(string oldCode)
        {
            // The number of affected rows is ignored, so deleting a missing code still completes
            // normally.
            Execute("DELETE FROM GW_RPT_CODE WHERE OLD_CODE = @old", "@old", oldCode);
        }
    }

    /// <summary>
    /// 通道
    /// </summary>
    public class GwOpDao : BaseDao
    {
        public List<GwOp> LoadInfoList()
        {
            return Read("SELECT OP_ID, OP_NAME FROM GW_OP ORDER BY OP_ID").Select(R => new GwOp { OpID = R.GetInt("OP_ID"), OpName = R.GetString("OP_NAME") }).ToList();
        }
    }

    /// <summary>
    /// 客户，空条件不过滤
    /// </summary>
    public class GwClientDao : BaseDao
    {
        public List<GwClient> LoadInfoList(string clientId, string clientName, string linkman, string phone)
        {
            // "1 = 1" lets every AddFilter append its condition with a leading AND, whether or not
            // earlier filters were added.
            StringBuilder where = new StringBuilder(" WHERE 1 = 1");
            List<object> args = new List<object>();
            AddFilter(where, args, "CLIENT_ID", clientId, false);
            AddFilter(where, args, "CLIENT_NAME", clientName, true);
            AddFilter(where, args, "LINKMAN", linkman, true);
            AddFilter(where, args, "PHONE", phone, false);
            return Read("SELECT CLIENT_ID FROM GW_CLIENT" + where + " ORDER BY CLIENT_ID", args.ToArray())
                .Select(R => new GwClient { ClientID = R.GetString("CLIENT_ID") }).ToList();
        }
    }

    /// <summary>
    /// 帐号，空条件不过滤
    /// </summary>
    public class GwSpDao : BaseDao
    {
        public List<GwSp> LoadInfoList(string spId, string clientId, string spName)
        {
            StringBuilder where = new StringBuilder(" WHERE 1 = 1");
            List<object> args = new List<object>();
            AddFilter(where, args, "SP_ID", spId, false);
            AddFilter(where, args, "CLIENT_ID", clientId, false);
            AddFilter(where, args, "SP_NAME", spName, true);
            return Read("SELECT SP_ID, CLIENT_ID FROM GW_SP" + where + " ORDER BY CLIENT_ID, SP_ID", args.ToArray())
                .Select(R => new GwSp { SpID = R.GetString("SP_ID"), ClientID = R.GetString("CLIENT_ID") }).ToList();
        }
    }
}
