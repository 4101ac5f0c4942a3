/*
 * Represents one log entry and writes it as a row of the loggeneral table. The timed constructors
 * stamp each entry twice: as a local dd/MM/yyyy HH:mm:ss string and as Unix seconds. They also
 * start every related-entity ID as empty. Callers set whichever IDs apply and then call Insert.
 * The public properties and the paired Get/Set methods reach the same values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using Server.Management;
using MySql.Data.MySqlClient;

namespace Server.Models
{
    public class Log
    {
        [Required]
        public string TimeString { get; set; }
        [Required]
        public double TimeTick { get; set; }
        [Required]
        public LogType logType { get; set; }
        [Required]
        public string Title { get; set; }

        public string Content { get; set; }

        // Additional Elements
        public string FobID { get; set; }
        /// <summary>
        /// An empty ID means not set. Insert writes these IDs as text in the order they are
        /// declared here.
        /// </summary>
        public string AccessControllerID { get; set; }
        public string AccessDoorID { get; set; }
        public string UserResidentID { get; set; }
        public string FlatID { get; set; }
        public string DoorPanelID { get; set; }
        public string UserServiceID { get; set; }
        public string UserAdminID { get; set; }
        public string MessagingGroupID { get; set; }
        public string IndoorMonitorID { get; set; }

        public Log()
        {
            // Force constructor as public for web service serialization
        }

        /// <summary>
        /// Stamps the entry with the current local time.
        /// </summary>
        public Log(LogType type, string Title, string Content)
            : this(type, DateTime.Now, Title, Content)
        { }
        public Log(LogType type, DateTime time, string Title, string Content)
        {
            // Day comes first and the clock runs to 24 hours, so two in the afternoon shows as 14.
            TimeString = time.ToString("dd/MM/yyyy HH:mm:ss");
            // The time is converted to UTC, with a Local or Unspecified kind treated as local, and
            // then measured in seconds from the epoch. A time that converts to 00:01:30 UTC on the
            // epoch day gives 90, and fractions of a second stay in the double.
            TimeTick = (TimeZoneInfo.ConvertTimeToUtc(time) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            this.logType = type;
            this.Title = Title;
            this.Content = Content;
            // Null content becomes empty here.
            if (Content == null)
                this.Content = string.Empty;

            // Additional Elements
            FobID = string.Empty;
            // All related IDs start empty rather than null on this path; the parameterless
            // constructor leaves them null.
            AccessControllerID = string.Empty;
            AccessDoorID = string.Empty;
            UserResidentID = string.Empty;
            FlatID = string.Empty;
            DoorPanelID = string.Empty;
            UserServiceID = string.Empty;
            UserAdminID = string.Empty;
            MessagingGroupID = string.Empty;
            IndoorMonitorID = string.Empty;
        }

        /// <summary>
        /// Opens a new connection for each call and closes it on return. Parameters are positional
        /// against the table's columns after the first, which receives null, so any change to this
        /// list or its order must match the table.
        /// </summary>
        public bool Insert()
        {
            // This covers entries built by the parameterless constructor, or given null through
            // SetContent.
            if (Content == null)
                Content = string.Empty;
            using (MySqlConnection conn = new MySqlConnection(WebApiApplication.KEY_SQL))
            {
                conn.Open();
                using (MySqlCommand query = new MySqlCommand("INSERT INTO loggeneral VALUES (null, @param1, @param2, @param3, @param4, @param5, @param6, @param7, @param8, @param9, @param10, @param11, @param12, @param13, @param14, @param15);", conn))
                {
                    query.Parameters.Add("@param1", MySqlDbType.TinyText).Value = TimeString;
                    query.Parameters.Add("@param2", MySqlDbType.Double).Value = TimeTick;
                    // The log type is stored as its integer value, so renumbering LogType changes
                    // what stored rows mean.
                    query.Parameters.Add("@param3", MySqlDbType.Int32).Value = (int)logType;
                    query.Parameters.Add("@param4", MySqlDbType.TinyText).Value = Title;
                    query.Parameters.Add("@param5", MySqlDbType.TinyText).Value = Content;
                    query.Parameters.Add("@param6", MySqlDbType.TinyText).Value = FobID;
                    query.Parameters.Add("@param7", MySqlDbType.TinyText).Value = AccessControllerID;
                    query.Parameters.Add("@param8", MySqlDbType.TinyText).Value = AccessDoorID;
                    query.Parameters.Add("@param9", MySqlDbType.TinyText).Value = UserResidentID;
                    query.Parameters.Add("@param10", MySqlDbType.TinyText).Value = FlatID;
                    query.Parameters.Add("@param11", MySqlDbType.TinyText).Value = DoorPanelID;
                    query.Parameters.Add("@param12", MySqlDbType.TinyText).Value = UserServiceID;
                    query.Parameters.Add("@param13", MySqlDbType.TinyText).Value = UserAdminID;
                    query.Parameters.Add("@param14", MySqlDbType.TinyText).Value = MessagingGroupID;
                    query.Parameters.Add("@param15", MySqlDbType.TinyText).Value = IndoorMonitorID;
                    query.ExecuteNonQuery();
                }
            }
            // Returns true whenever the insert ran; a failed open or statement throws instead of
            // returning false.
            return true;
        }

        public string GetTimeString()
        {
            return TimeString;
        }

        public double GetTimeTick()
        {
            return TimeTick;
        }

        public LogType GetLogType()
        {
            return logType;
        }

        public string GetTitle()
        {
            return Title;
        }

        public string GetContent()
        {
            return Content;
        }

        /// <summary>
        /// Each setter changes one form of the time only. SetTimeString leaves TimeTick unchanged
        /// and SetTimeTick leaves the string unchanged, so the two can disagree.
        /// </summary>
        public void SetTimeString(string value)
        {
            TimeString = value;
        }

        /// <summary>
        /// Takes whole seconds as a long, widened into the double property.
        /// </summary>
        public void SetTimeTick(long value)
        {
            TimeTick = value;
        }

        public void SetLogType(LogType value)
        {
            logType = value;
        }

        public void SetTitle(string value)
        {
            Title = value;
        }

        public void SetContent(string value)
        {
            Content = value;
        }

        /// <summary>
        /// The ID accessors from here on read and write the same properties that Insert sends as
        /// parameters 6 to 15.
        /// </summary>
        public string GetFobID()
        {
            return FobID;
        }

        public void SetFobID(string value)
        {
            FobID = value;
        }

        public string GetAccessControllerID()
        {
            return AccessControllerID;
        }

        public void SetAccessControllerID(string value)
        {
            AccessControllerID = value;
        }

        public string GetAccessDoorID()
        {
            return AccessDoorID;
        }

        public void SetAccessDoorID(string value)
        {
            AccessDoorID = value;
        }

        public string GetFlatID()
        {
            return FlatID;
        }

        public void SetFlatID(string value)
        {
            FlatID = value;
        }

        public string GetDoorPanelID()
        {
            return DoorPanelID;
        }

        public void SetDoorPanelID(string value)
        {
            DoorPanelID = value;
        }

        public string GetUserServiceID()
        {
            return UserServiceID;
        }

        public void SetUserServiceID(string value)
        {
            UserServiceID = value;
        }

        public string GetUserAdminID()
        {
            return UserAdminID;
        }

        public void SetUserAdminID(string value)
        {
            UserAdminID = value;
        }

        public string GetUserResidentID()
        {
            return UserResidentID;
        }

        public void SetUserResidentID(string value)
        {
            UserResidentID = value;
        }

        public string GetMessagingGroupID()
        {
            return MessagingGroupID;
        }

        public void SetMessagingGroupID(string value)
        {
            MessagingGroupID = value;
        }

        public string GetIndoorMonitorID()
        {
            return IndoorMonitorID;
        }

        public void SetIndoorMonitorID(string value)
        {
            IndoorMonitorID = value;
        }
    }
}
