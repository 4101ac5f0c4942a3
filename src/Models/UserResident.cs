/*
 * Represents a UserBase subtype tied to a flat. FlatGUID is serialized, while the Flat object link
 * lives only in memory and is set with LinkFlat. Updates strip both the flat link and FlatGUID
 * from the incoming object. Removal clears this object's flat and fob links before deleting
 * through the base.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Server.Models
{
    public class UserResident : UserBase
    {
        [JsonProperty]
        [Required]
        public
        string          FlatGUID { get; set; }
        [JsonIgnore]
        protected Flat FlatObj;

        public UserResident():base() { }

        public static Dictionary<string, UserResident> Retrieve()
        {
            return SQLSelect<UserResident>();
        }

        public Flat GetFlat()
        {
            return FlatObj;
        }

        public void LinkFlat(Flat flat)
        {
            FlatObj = flat;
        }

        public string GetFlatGUID()
        {
            return FlatGUID;
        }

        public void SetFlatGUID(string value)
        {
            FlatGUID = value;
        }

        public override void UpdateTheObj(BaseObj obj)
        {
            UserResident resident = obj as UserResident;
            if (resident == null) return;
            // Together with UserBase clearing the fob link, the base update receives the incoming
            // object with no flat link, flat GUID or fob.
            resident.FlatObj = null;
            resident.FlatGUID = null;
            base.UpdateTheObj(obj);
        }

        public override void RemoveTheObj()
        {
            FlatObj = null;
            FobObj = null;
            base.RemoveTheObj();
        }
    }
}
