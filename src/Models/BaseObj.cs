/*
 * Persists each subclass as one row of a MySQL table named after its lowercased runtime type name,
 * holding the GUID and the object serialized to JSON and encrypted by AESHelper. The public
 * virtual CreateTheObj, UpdateTheObj and RemoveTheObj route to private insert, update and delete
 * methods, and subclasses extend those entry points. The protected SQLSelect<T> loads a whole
 * table back into a dictionary keyed by GUID. Reflection helpers build instances with a fresh
 * GUID, copy every field, or merge another object's non-null fields before saving.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Server.Helper;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Server.Models
{
    public abstract class BaseObj
    {
        [Required]
        [JsonProperty]
        public string UUID { get; set; }

        [JsonProperty]
        public string Note1 { get; set; }

        [JsonProperty]
        public string Note2 { get; set; }

        public string GetGUID()
        {
            return UUID;
        }

        public string GetNote1()
        {
            return Note1;
        }

        public string GetNote2()
        {
            return Note2;
        }

        public virtual void SetNote1(string value)
        {
            Note1 = value;
        }

        public virtual void SetNote2(string value)
        {
            Note2 = value;
        }

        public BaseObj() { }

        public BaseObj(string note1, string note2)
        {
            UUID = Guid.NewGuid().ToString();

            Note1 = note1;
            Note2 = note2;
        }

        /// <summary>
        /// Creates T with its public parameterless constructor and sets a fresh GUID string through
        /// reflection; T needs a property named UUID with a setter, or the call throws.
        /// </summary>
        public static T NewInstance<T>()
        {
            T output = Activator.CreateInstance<T>();
            BindingFlags bflags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            typeof(T).GetProperty("UUID", bflags).SetValue(output, Guid.NewGuid().ToString());
            return output;
        }

        /// <summary>
        /// Walks from Src's runtime type up to, but not including, object, so private fields of
        /// base classes are copied too, including the UUID backing field, so the copy shares Src's
        /// GUID. Src must not be null, and the new T must be of Src's runtime type or a subclass,
        /// since setting a field on any other object throws.
        /// </summary>
        public static T NewInstanceCopy<T>(T Src)
        {
            T output = Activator.CreateInstance<T>();
            BindingFlags bflags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            Type type = Src.GetType();
            do
            {
                foreach (FieldInfo finfo in type.GetFields(bflags))
                {
                    finfo.SetValue(output, finfo.GetValue(Src));
                }
                type = type.BaseType;
            } while (type != typeof(object));

            return output;
        }

        private void SQLUpdate()
        {
            using (MySqlConnection sql = new MySqlConnection(WebApiApplication.KEY_SQL))
            {
                sql.Open();
                // The table comes from the runtime type, so a DoorPanel is written to table
                // doorpanel; the whole OBJ value is replaced, and a GUID with no row changes
                // nothing.
                using (MySqlCommand cmd = new MySqlCommand(string.Format("UPDATE " + GetType().Name.ToLower() + " set OBJ=@param1 where GUID=@param2;"), sql))
                {
                    cmd.Parameters.Add("@param1", MySqlDbType.LongText).Value = AESHelper.Encrypt(JsonConvert.SerializeObject(this));
                    cmd.Parameters.Add("@param2", MySqlDbType.VarChar).Value = this.UUID;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        private void truncateresident()
        {
            using (MySqlConnection sql = new MySqlConnection(WebApiApplication.KEY_SQL))
            {
                sql.Open();
                using (MySqlCommand cmd = new MySqlCommand(string.Format("TRUNCATE TABLE userresident;"), sql))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void SQLInsert()
        {
            using (MySqlConnection sql = new MySqlConnection(WebApiApplication.KEY_SQL))
            {
                sql.Open();
                // The first of the three columns gets null, followed by the GUID and the encrypted
                // JSON, so the column order matters.
                using (MySqlCommand cmd = new MySqlCommand(string.Format("INSERT INTO " + GetType().Name.ToLower() + " VALUES (null, @param1, @param2);"), sql))
                {
                    cmd.Parameters.Add("@param1", MySqlDbType.VarChar).Value = this.UUID;
                    cmd.Parameters.Add("@param2", MySqlDbType.LongText).Value = AESHelper.Encrypt(JsonConvert.SerializeObject(this));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void SQLDelete()
        {
            using (MySqlConnection sql = new MySqlConnection(WebApiApplication.KEY_SQL))
            {
                sql.Open();
                using (MySqlCommand cmd = new MySqlCommand(string.Format("DELETE FROM " + GetType().Name.ToLower() + " where GUID=@param1;"), sql))
                {
                    cmd.Parameters.Add("@param1", MySqlDbType.VarChar).Value = this.UUID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// OBJ must be a binary column holding encrypted JSON; the GUID column, not the UUID inside
        /// the JSON, becomes the key, and a repeated GUID makes Add throw.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<string, T> SQLSelect<T>()
        {
            System.Collections.Generic.Dictionary<string, T> output = new System.Collections.Generic.Dictionary<string, T>();
            using (MySqlConnection sql = new MySqlConnection(WebApiApplication.KEY_SQL))
            {
                sql.Open();
                using (MySqlCommand cmd = new MySqlCommand(string.Format("SELECT GUID, OBJ from " + typeof(T).Name.ToLower()), sql))
                {
                    using (MySqlDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            output.Add(rd.GetString("GUID"), JsonConvert.DeserializeObject<T>(AESHelper.Decrypt((byte[])rd["OBJ"])));
                        }
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Walks this object's runtime type and its bases, taking each field from obj unless obj
        /// holds null there, then rewrites the row. With obj.Note1 null and obj.Note2 "x", Note1
        /// keeps its value and Note2 becomes "x". Value-type fields box to non-null and so are
        /// always copied. obj must be of this type or a subclass.
        /// </summary>
        private void CopyValues(BaseObj obj)
        {
            BindingFlags bflags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

            Type type = this.GetType();
            do
            {
                foreach (FieldInfo finfo in type.GetFields(bflags))
                {
                    if (finfo.GetValue(obj) != null)
                    {
                        finfo.SetValue(this, finfo.GetValue(obj));
                    }
                }
                type = type.BaseType;
            } while (type != typeof(object));

            SQLUpdate();
        }

        public virtual void CreateTheObj()
        {
            SQLInsert();
        }
        public virtual void truncatetable()
        {
            truncateresident();
        }
        public virtual void UpdateTheObj()
        {
            SQLUpdate();
        }

        /// <summary>
        /// Nulling the caller's UUID keeps this object's GUID through the merge; the passed object
        /// itself is changed.
        /// </summary>
        public virtual void UpdateTheObj(BaseObj obj)
        {
            obj.UUID = null;
            CopyValues(obj);
        }

        public virtual void RemoveTheObj()
        {
            SQLDelete();
        }
    }
}
