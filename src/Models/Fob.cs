using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Server.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Server.Models
{
    /// <summary>
    /// Access fob. Linking to a user is in memory only; the owner is stored through UserGUID.
    /// </summary>
    public class Fob : BaseObj
    {
        /// <summary>
        /// This is fob capability.
        /// </summary>
        [JsonProperty]
        public bool IsFobEnabled { get; set; }

        /// <summary>
        /// This is fob expiration.
        /// </summary>
        [JsonProperty]
        public bool NeedExpireFob { get; set; }

        /// <summary>
        /// This is fob expiration timestamp.
        /// </summary>
        [JsonProperty]
        public DateTime ValidUntil { get; set; }

        /// <summary>
        /// The session user.
        /// </summary>
        [JsonIgnore]
        public UserBase User { get; set; }

        /// <summary>
        /// The fob number.
        /// </summary>
        [JsonProperty]
        public string AccessID { get; set; }

        /// <summary>
        /// The fob owners.
        /// </summary>
        [JsonProperty]
        public string UserGUID { get; set; }

        /// <summary>
        /// The list of doors access.
        /// </summary>
        [JsonProperty]
        public HashSet<string> AccessDoorList { get; set; }

        /// <summary>
        /// Time windows during which the fob may be used; their format is not checked here.
        /// </summary>
        [JsonProperty]
        public HashSet<string> AccessTimeList { get; set; }

        /// <summary>
        /// This is the recorded time when fob issued.
        /// </summary>
        [JsonProperty]
        public DateTime TimeWhenIssued { get; set; }

        /// <summary>
        /// This is the total usage count.
        /// </summary>
        [JsonProperty]
        public Int64 TotalUsedCount { get; set; }

        public Fob() { }

        public static System.Collections.Generic.Dictionary<string, Fob> Retrieve()
        {
            return SQLSelect<Fob>();
        }

        /// <summary>
        /// Not stored; User is ignored by JSON and so is absent after loading.
        /// </summary>
        public void LinkUser(UserBase User)
        {
            this.User = User;
        }

        public UserBase GetUser()
        {
            return User;
        }

        public override string ToString()
        {
            return AccessID;
        }
    }
}
