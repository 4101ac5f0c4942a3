/*
 * Creates logs, stores them, and pushes each new log to all connected clients. It also reads logs
 * back by time range, by the object they concern or by fob. All reads go through Select, which
 * adds the type and limit filters and copies every column onto the Log property of the same name.
 * Each caller supplies its own where clause and binds its parameters through a callback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MySql.Data.MySqlClient;
using Server.Models;

namespace Server.Management
{
    /// <summary>
    /// Writes logs to loggeneral and reads them back. A log about a stored object carries its ID
    /// in the Log column named after the object's class (FlatID, FobID, DoorPanelID, ...).
    /// </summary>
    public static class LogManagement
    {
        public static Log Create(LogType type, string title)
        {
            return Create(type, title, null);
        }

        public static Log Create(LogType type, string title, string content)
        {
            return Create(type, title, content, null);
        }

        public static Log Create(LogType type, string title, string content, BaseObj obj)
        {
            Log log = new Log(type, title, content);
            // The log gets an object ID only when Log has a property named after the object's
            // class plus "ID". For example, an AccessController looks for AccessControllerID.
            // Otherwise the log is stored without one.
            PropertyInfo column = obj == null ? null : IDColumn(obj);
            if (column != null)
            {
                column.SetValue(log, obj.GetGUID());
            }
            log.Insert();
            ClientManagement.NotifyLogMsg(log);
            return log;
        }

        public static ICollection<Log> Retrieve(DateTime from, DateTime to, LogType type, int limit)
        {
            // Both ends of the range are inclusive.
            return Select("TimeTick >= @from AND TimeTick <= @to", type, limit, cmd => Period(cmd, from, to));
        }

        public static ICollection<Log> Retrieve(BaseObj obj, DateTime from, DateTime to, LogType type, int limit)
        {
            PropertyInfo column = IDColumn(obj);
            if (column == null)
            {
                // An object type with no matching ID column on Log gets an empty result, and no
                // query is run.
                return new Log[0];
            }
            // The column name is joined into the SQL text, but it is a Log property name; only the
            // ID value is bound as a parameter.
            return Select("TimeTick >= @from AND TimeTick <= @to AND " + column.Name + " = @id", type, limit, cmd =>
            {
                Period(cmd, from, to);
                cmd.Parameters.AddWithValue("@id", obj.GetGUID());
            });
        }

        public static ICollection<Log> RetrieveRecentFob(string fobID, int limit)
        {
            return Select("FobID = @id", LogType.All, limit, cmd => cmd.Parameters.AddWithValue("@id", fobID));
        }

        /// <summary>
        /// The range as TimeTick values, converted the way a Log converts its own time.
        /// </summary>
        private static void Period(MySqlCommand cmd, DateTime from, DateTime to)
        {
            cmd.Parameters.AddWithValue("@from", new Log(LogType.All, from, null, null).TimeTick);
            cmd.Parameters.AddWithValue("@to", new Log(LogType.All, to, null, null).TimeTick);
        }

        private static PropertyInfo IDColumn(BaseObj obj)
        {
            return typeof(Log).GetProperty(obj.GetType().Name + "ID");
        }

        /// <summary>
        /// Newest first; LogType.All takes every type and a negative limit takes every row.
        /// </summary>
        private static ICollection<Log> Select(string where, LogType type, int limit, Action<MySqlCommand> parameters)
        {
            List<Log> logs = new List<Log>();
            // For example, type All with limit 50 gives "SELECT * FROM loggeneral WHERE ... ORDER
            // BY TimeTick DESC, id DESC LIMIT @limit". Here id orders logs that share a TimeTick.
            string sql = "SELECT * FROM loggeneral WHERE " + where
                + (type == LogType.All ? "" : " AND logType = @type")
                + " ORDER BY TimeTick DESC, id DESC"
                + (limit < 0 ? "" : " LIMIT @limit");
            using (MySqlConnection conn = new MySqlConnection(WebApiApplication.KEY_SQL))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    parameters(cmd);
                    // Both parameters are always bound; the SQL text decides whether they are
                    // used.
                    cmd.Parameters.AddWithValue("@type", (int)type);
                    cmd.Parameters.AddWithValue("@limit", limit);
                    using (MySqlDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            Log log = new Log();
                            // Every public Log property must have a column of the same name in the
                            // row, or rd[p.Name] throws. A NULL becomes null, and the integer
                            // logType column is turned back into the LogType enum.
                            foreach (PropertyInfo p in typeof(Log).GetProperties())
                            {
                                object value = rd[p.Name];
                                p.SetValue(log, value is DBNull ? null : p.PropertyType == typeof(LogType) ? Enum.ToObject(typeof(LogType), value) : value);
                            }
                            logs.Add(log);
                        }
                    }
                }
            }
            return logs;
        }
    }
}
