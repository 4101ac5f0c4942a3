/*
 * Represents a UserBase subtype that adds two serialized strings, JobTitle and JobDes, with
 * getters and setters. GetJobDescription and SetJobDescription map to JobDes, whose name is the
 * JSON key. Retrieve returns the dictionary that SQLSelect gives for this type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Server.Models
{
    public class UserService : UserBase
    {
        [JsonProperty]
        public
        string          JobTitle { get; set; }
        [JsonProperty]
        public
        string          JobDes { get; set; }

        public UserService() : base() { }

        public static Dictionary<string, UserService> Retrieve()
        {
            return SQLSelect<UserService>();
        }

        public string GetJobTitle() {
            return JobTitle;
        }

        public string GetJobDescription() {
            return JobDes;
        }

        public void SetJobTitle(string value) {
            JobTitle = value;
        }

        public void SetJobDescription(string value) {
            JobDes = value;
        }
    }
}
