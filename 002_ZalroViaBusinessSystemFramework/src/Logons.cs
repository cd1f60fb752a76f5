/*
 * Keeps the administrator logon list as a process-wide collection of Logon entries keyed by name.
 * The list is stored as a Base64 BinaryFormatter blob under the "logon" app setting of the
 * executable's configuration. Instance builds it on first use: the constructor deserializes that
 * setting through LogonsBinder. When the setting is missing, empty or not a Logons object, it adds
 * a default "admin" entry and tries to save it. Save writes the current Instance back to the
 * configuration file.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace ZalroVia.Business.SystemFramework
{
    /// <summary>
    /// Logon class for Logons
    /// </summary>
    [Serializable]
    public class Logon
    {
        private string _LogName;
        private string _Password;
        /// <summary>
        /// A Logon cannot change once created, and only code in this assembly can create one.
        /// </summary>
        internal Logon(string name, string pwd)
        {
            _LogName = name;
            _Password = pwd;
        }
        private Logon(SerializationInfo info, StreamingContext context)
        {

        }

        public string LogName
        {
            get
            {
                return _LogName;
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }
        }
    }

    /// <summary>
    /// An list for admin authentication
    /// </summary>
    [Serializable]
    public class Logons : NameObjectCollectionBase
    {
        [NonSerialized]
        static Logons _Instance;

        /// <summary>
        /// The base class restores the stored name/value pairs, so a deserialized list keeps its
        /// entries.
        /// </summary>
        public Logons(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private Logons()
        {
            // The new object is published first so that the indexer writes and Save below, which
            // reads Instance, work on it instead of building another list.
            _Instance = this;

            string logonStr = System.Configuration.ConfigurationManager.AppSettings["logon"];
            if ((logonStr != null) && (logonStr != ""))
            {
                byte[] logonBytes = System.Convert.FromBase64String(logonStr);
                IFormatter formatter = new BinaryFormatter();
                formatter.Binder = new LogonsBinder();
                Stream stream = new MemoryStream(logonBytes);
                stream.Position = 0;

                Object obj = null;
                try
                {
                    obj = formatter.Deserialize(stream);
                }
                catch (Exception)
                {
                    // the stored list stays as it is: the error goes to the caller, and the next call tries again
                    _Instance = null;
                    throw;
                }

                // A deserialized list replaces this object as the instance. Anything else,
                // including null, falls back to the default entry.
                if (obj != null && obj is Logons)
                {
                    _Instance = (Logons)obj;
                }
                else
                {
                    _Instance["admin"] = new Logon("admin", "admin");
                    try
                    {
                        // A failed save is ignored, so the default entry exists only in memory
                        // until a later Save succeeds.
                        Save();
                    }
                    catch { }
                }

                stream.Close();
            }
            else
            {
                _Instance["admin"] = new Logon("admin", "admin");
                try
                {
                    Save();
                }
                catch { }
            }
        }

        /// <summary>
        /// Get the <seealso cref="Logon"/> for the name
        /// </summary>
        public Logon this[string name]
        {
            get
            {
                return BaseGet(name) as Logon;
            }
            set
            {
                BaseSet(name, value);
            }
        }

        /// <summary>
        /// Instances (<see cref="Logons"/>) of logons
        /// </summary>
        public static Logons Instance
        {
            get
            {
                if (_Instance == null)
                {
                    // The constructor assigns _Instance itself, so the result need not be stored
                    // here. When reading fails the constructor throws and the instance stays null.
                    new Logons();
                }
                return _Instance;
            }
        }

        public static void Save()
        {
            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            // Reading Instance here may first construct and load the list.
            formatter.Serialize(stream, Instance);
            stream.Position = 0;

            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            byte[] bytes = reader.ReadBytes((int)stream.Length);

            //Save settings
            Configuration config =
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // Removing before adding keeps exactly one "logon" entry, and config.Save then writes
            // the running executable's configuration file.
            config.AppSettings.Settings.Remove("logon");
            config.AppSettings.Settings.Add("logon", Convert.ToBase64String(bytes));
            config.Save();
            stream.Close();
        }

        /// <summary>
        /// Only lets the stored logon list and the collection and culture types it is made of be read back.
        /// </summary>
        private sealed class LogonsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // A type is admitted only if it resolves and comes from this assembly, or from the
                // core library within the System.Collections or System.Globalization namespaces.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null &&
                    (type.Assembly == typeof(Logons).Assembly ||
                     (type.Assembly == typeof(object).Assembly &&
                      (type.Namespace == "System.Collections" || type.Namespace == "System.Globalization"))))
                {
                    return type;
                }
                throw new SerializationException("Type not allowed: " + typeName);
            }
        }
    }
}
