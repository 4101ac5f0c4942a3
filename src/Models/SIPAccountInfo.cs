/*
 * Holds a SIP account: the call ID, primary and backup server addresses, login credentials and two
 * registration flags. IndoorMonitor writes the call ID, login and primary server into provisioning
 * files, and MessagingGroup collects call IDs from it. ToString renders the account as a SIP URI.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Web;
using Server.Management;

namespace Server.Models
{
    public class SIPAccountInfo
    {
        [Required, Newtonsoft.Json.JsonProperty]
        public string SipCallID { get; set; }
        [Required, Newtonsoft.Json.JsonProperty]
        public string SipServerIP { get; set; }
        /// <summary>
        /// This backup server is optional and not marked Required, and the copying constructor does
        /// not carry it over.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string SipServerIP1 { get; set; }

        [Required, Newtonsoft.Json.JsonProperty]
        public string SipUserName { get; set; }

        [Required, Newtonsoft.Json.JsonProperty]
        public string SipPassword { get; set; }

        /// <summary>
        /// The copying constructor leaves both registration flags at false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public bool IsLocalRegister { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public bool IsRemoteRegister { get; set; }

        public SIPAccountInfo() : base() { }
        /// <summary>
        /// Copies only the call ID, primary server, user name and password. If the source has a
        /// non-empty backup server, the copy has null there, so the two compare unequal.
        /// </summary>
        public SIPAccountInfo(SIPAccountInfo account)
        {
            SipCallID = account.SipCallID;
            SipServerIP = account.SipServerIP;
            SipUserName = account.SipUserName;
            SipPassword = account.SipPassword;
        }
        /// <summary>
        /// Compares five fields joined by line breaks, so a null field equals an empty one, and
        /// registration flags are ignored; GetHashCode is not overridden to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            SIPAccountInfo o = obj as SIPAccountInfo;
            if (o == null)
                return false;
            StringBuilder sb1 = new StringBuilder(this.SipCallID);
            sb1.Append('\n').Append(this.SipServerIP);
            sb1.Append('\n').Append(this.SipServerIP1);
            sb1.Append('\n').Append(this.SipUserName);
            sb1.Append('\n').Append(this.SipPassword);
            StringBuilder sb2 = new StringBuilder(o.SipCallID);
            sb2.Append('\n').Append(o.SipServerIP);
            sb2.Append('\n').Append(o.SipServerIP1);
            sb2.Append('\n').Append(o.SipUserName);
            sb2.Append('\n').Append(o.SipPassword);
            if (sb1.ToString().Equals(sb2.ToString()))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The user name is set to the call ID and the password to a fixed default; the backup
        /// server stays null.
        /// </summary>
        public SIPAccountInfo(string CallID, string ServerIP)
        {
            this.SipCallID = CallID;
            this.SipServerIP = ServerIP;
            this.SipUserName = CallID;
            this.SipPassword = "123456";
        }

        /// <summary>
        /// All four values are stored as given, without checks.
        /// </summary>
        public SIPAccountInfo(string CallID, string ServerIP, string Username, string Password)
        {
            this.SipCallID = CallID;
            this.SipServerIP = ServerIP;
            this.SipUserName = Username;
            this.SipPassword = Password;
        }

        public string GetServerIP()
        {
            return this.SipServerIP;
        }

        public string GetBackupServerIP()
        {
            return this.SipServerIP1;
        }

        public string GetUsername()
        {
            return this.SipUserName;
        }

        public string GetPassword()
        {
            return this.SipPassword;
        }

        public string GetCallID()
        {
            return this.SipCallID;
        }

        /// <summary>
        /// Each setter changes a single field, and changing any field except the flags changes the
        /// result of Equals.
        /// </summary>
        public void SetCallID(string value)
        {
            this.SipCallID = value;
        }

        public void SetServerIP(string value)
        {
            this.SipServerIP = value;
        }

        public void SetBackupServerIP(string value)
        {
            this.SipServerIP1 = value;
        }

        public void SetUsername(string value)
        {
            this.SipUserName = value;
        }

        public void SetPassword(string value)
        {
            this.SipPassword = value;
        }

        public void SetLocalRegister(bool value)
        {
            IsLocalRegister = value;
        }

        public void SetRemoteRegister(bool value)
        {
            IsRemoteRegister = value;
        }

        public override string ToString()
        {
            return "sip:" + SipCallID + "@" + SipServerIP;
        }
    }
}
