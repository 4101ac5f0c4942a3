/*
 * Serves as the shared base for UserAdmin, UserResident and UserService. It holds personal details
 * serialized to JSON and a Fob link kept only in memory. Most members are plain getters and
 * setters over these properties. GetAge derives whole years from Birth. UpdateTheObj strips the
 * fob link from the incoming object before handing it to the BaseObj update.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Server.Models
{
    public abstract class UserBase : BaseObj
    {
        /// <summary>
        /// Kept out of JSON, so after loading it stays null until LinkFob is called.
        /// </summary>
        [JsonIgnore]
        public
        Fob             FobObj;
        [JsonProperty]
        [Required]
        public
        string          Title { get; set; }
        [JsonProperty]
        [Required]
        public
        string          FirstName { get; set; }
        [JsonProperty]
        [Required]
        public
        string          LastName { get; set; }
        /// <summary>
        /// The full constructor sets this from DateTime.Now.ToString(), so its format follows the
        /// current culture. The parameterless constructor leaves it null.
        /// </summary>
        [JsonProperty]
        public
        string          CreateTime { get; set; }
        [JsonProperty]
        [Required]
        public
        DateTime        Birth { get; set; }
        [JsonProperty]
        [Required]
        public
        string          Gender { get; set; }
        [JsonProperty]
        public
        string          Phone { get; set; }
        [JsonProperty]
        public
        string          Email { get; set; }
        /// <summary>
        /// The lowercase name is the JSON key; code reaches it through GetVehicleReg and
        /// SetVehicleReg.
        /// </summary>
        [JsonProperty]
        public
        string          vehicle { get; set; }
        [JsonProperty]
        public
        string          PictureUri { get; set; }

        public UserBase() : base() { }
        /// <summary>
        /// Note1 and Note2 go to the BaseObj constructor. DataBirth is stored as Birth and
        /// VehicleReg as vehicle.
        /// </summary>
        public UserBase(string PictureUri, string Title, string FirstName, string LastName, DateTime DataBirth, string Gender, string Phone, string Email, string VehicleReg, string Note1, string Note2) : base(Note1, Note2) {
            this.PictureUri = PictureUri;
            this.Title = Title;
            this.FirstName = FirstName;
            this.LastName = LastName;
            this.CreateTime = DateTime.Now.ToString();
            this.Birth = DataBirth;
            this.Gender = Gender;
            this.Phone = Phone;
            this.Email = Email;
            this.vehicle = VehicleReg;
        }

        public void SetVehicleReg(string value)
        {
            vehicle = value;
        }
        public string GetVehicleReg()
        {
            return vehicle;
        }

        public string GetFirstName()
        {
            return FirstName;
        }

        public string GetLastName()
        {
            return LastName;
        }

        public string GetCreateTime()
        {
            return CreateTime;
        }

        public void SetFirstName(string value)
        {
            FirstName = value;
        }

        public void SetLastName(string value)
        {
            LastName = value;
        }

        /// <summary>
        /// Counts full years: born December 2000 gives 23 in January 2024.
        /// </summary>
        public int GetAge()
        {
            // Subtracts calendar years, then takes one off if this year's birthday is still ahead.
            // For a 29 February birth, AddYears lands on 28 February in non-leap years, so the
            // year is counted a day early.
            int age = DateTime.Now.Year - Birth.Year;
            return Birth.AddYears(age) > DateTime.Now ? age - 1 : age;
        }

        public string GetEmail()
        {
            return Email;
        }

        public string GetPhone()
        {
            return Phone;
        }

        public string GetTitle()
        {
            return Title;
        }

        public string GetGender()
        {
            return Gender;
        }

        public string GetPictureUri()
        {
            return PictureUri;
        }

        public void SetTitle(string value)
        {
            Title = value;
        }

        public void SetGender(string value)
        {
            Gender = value;
        }

        public void SetPictureUri(string value)
        {
            PictureUri = value;
        }

        public void SetEmail(string value)
        {
            Email = value;
        }

        public void SetPhone(string value)
        {
            Phone = value;
        }

        public DateTime GetBirthDay()
        {
            return Birth;
        }

        public void SetBirthDay(DateTime value)
        {
            Birth = value;
        }
        
        public void LinkFob(Fob fob)
        {
            FobObj = fob;
        }

        public Fob GetFob()
        {
            return FobObj;
        }

        public void UnlinkFob()
        {
            FobObj = null;
        }

        public override string ToString()
        {
            // Null parts concatenate as empty, so a missing title yields a leading space.
            return Title + " " + FirstName + " " + LastName;
        }

        public override void UpdateTheObj(BaseObj obj)
        {
            // A non-UserBase argument returns without updating anything.
            UserBase user = obj as UserBase;
            if (user == null) return;
            // The fob link is cleared on the incoming object, not on this one, so the base update
            // sees no fob link from it.
            user.FobObj = null;
            base.UpdateTheObj(obj);
        }
    }
}
