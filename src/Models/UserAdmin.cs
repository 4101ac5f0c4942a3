/*
 * Represents an administrator stored in the useradmin table. Its OBJ column holds the
 * AES-encrypted JSON of the object, and its Secret column holds a Base64 HMAC-SHA256 of the
 * username keyed by the password. Login finds a row by that secret, so the caller must derive it
 * the same way that CreateTheObj and ResetCredential write it. Username and Password are kept out
 * of JSON, so they never enter the encrypted object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Text;
using MySql.Data.MySqlClient;
using System.Security.Cryptography;
using Server.Helper;

namespace Server.Models
{
    public class UserAdmin : UserBase
    {
        [JsonProperty]
        public
        string          StaffID { get; set; }
        [JsonProperty]
        [Required]
        public
        bool            IsInstaller { get; set; }
        [JsonProperty]
        [Required]
        public
        HashSet<string> AllowedEstate { get; set; }
        /// <summary>
        /// Serialized even though it is a field, because it carries JsonProperty.
        /// </summary>
        [JsonProperty]
        [Required]
        public
        Dictionary<string, Dictionary<string, bool>>
                        Permissions;
        /// <summary>
        /// Only the derived secret is stored; the plain username and password live only in this
        /// instance.
        /// </summary>
        [JsonIgnore]
        private string Username;
        [JsonIgnore]
        private string Password;
        [JsonProperty]
        public
        string[] FunctionKey1 { get; set; }
        [JsonProperty]
        public
        string[] FunctionKey2 { get; set; }
        [JsonProperty]
        public
        string[] FunctionKey3 { get; set; }
        [JsonProperty]
        public
        string[] FunctionKey4 { get; set; }
        [JsonProperty]
        public
        string[] FunctionKey5 { get; set; }

        public UserAdmin() : base() { }

        public void SetUsernamePassword(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public void SetStaffID(string value)
        {
            StaffID = value;
        }

        public string GetStaffID()
        {
            return StaffID;
        }

        /// <summary>
        /// auth must be the Base64 HMAC built as in CreateTheObj. Returns null when no row matches,
        /// otherwise the first row read. Decryption and JSON errors propagate. The returned admin
        /// has null Username and Password, since they are not serialized.
        /// </summary>
        public static UserAdmin Login(string auth)
        {
            using (MySqlConnection connection = new MySqlConnection(WebApiApplication.KEY_SQL))
            {
                connection.Open();
                using (MySqlCommand command = new MySqlCommand("SELECT OBJ FROM useradmin WHERE Secret=@param1;", connection))
                {
                    command.Parameters.Add("@param1", MySqlDbType.VarChar).Value = auth;
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader == null || !reader.HasRows)
                            return null;
                        if (!reader.Read()) return null;
                        // The cast requires OBJ to come back as a byte array.
                        return JsonConvert.DeserializeObject<UserAdmin>(AESHelper.Decrypt((byte[])reader["OBJ"]));
                    }
                }
            }
        }

        public static Dictionary<string, UserAdmin> Retrieve()
        {
            return SQLSelect<UserAdmin>();
        }

        /// <summary>
        /// SetUsernamePassword must be called first, since null credentials make the HMAC throw.
        /// </summary>
        public override void CreateTheObj()
        {
            using (MySqlConnection connection = new MySqlConnection(WebApiApplication.KEY_SQL))
            {
                connection.Open();
                // The insert is positional: null first, then secret, GUID and encrypted object.
                using (MySqlCommand command = new MySqlCommand("INSERT INTO useradmin VALUES (null, @param1, @param2, @param3);", connection))
                {
                    string auth = null;
                    // Password is the HMAC key and Username the message. For example, username
                    // admin with password pw stores Base64 of HMAC-SHA256 keyed by "pw" over
                    // "admin". ASCII encoding turns non-ASCII characters into '?' before hashing.
                    using (HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes(Password)))
                    {
                        auth = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(Username)));
                    }
                    command.Parameters.Add("@param1", MySqlDbType.VarChar).Value = auth;
                    command.Parameters.Add("@param2", MySqlDbType.VarChar).Value = GetGUID();
                    // The object is serialized after the secret is computed; the credentials are
                    // not part of this JSON.
                    command.Parameters.Add("@param3", MySqlDbType.Blob).Value = AESHelper.Encrypt(JsonConvert.SerializeObject(this));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Only the secret column changes; the stored object is untouched. Returns false when the
        /// database fails or holds no row for this admin.
        /// </summary>
        public bool ResetCredential(string username, string password)
        {
            string auth = null;
            // Must match the derivation in CreateTheObj, or Login will not find the row afterward.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes(password)))
            {
                auth = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(username)));
            }
            try
            {
                using (MySqlConnection connection = new MySqlConnection(WebApiApplication.KEY_SQL))
                {
                    connection.Open();
                    // The table name is the lowercased type name, useradmin, the same table that
                    // CreateTheObj and Login use.
                    using (MySqlCommand command = new MySqlCommand("UPDATE " + typeof(UserAdmin).Name.ToLower() + " SET Secret=@param1 WHERE GUID=@param2;", connection))
                    {
                        command.Parameters.Add("@param1", MySqlDbType.VarChar).Value = auth;
                        command.Parameters.Add("@param2", MySqlDbType.VarChar).Value = UUID;
                        return command.ExecuteNonQuery() == 1;
                    }
                }
            }
            catch { return false; }
        }
    }
}
