/*
 * Provides argument checks, a process-wide registry of client callback channels keyed by client
 * id, a LINQ to SQL mapping of the dbo.Credentials table, and an Employee data contract for
 * sending records. SilverlightClientsList uses Guard to reject null or empty ids before lookups
 * and removals. The registry is a static dictionary, so every caller in the application domain
 * shares one set of clients; writes and snapshot reads take syncRoot. TeamsDataContext exposes
 * Credentials as a queryable table, while Employee carries flattened values, including date of
 * birth as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SLDuplexDependency.Web.Classes
{
    public static class Guard
    {
        /// <summary>
        /// Null is checked before Length is read, so null raises ArgumentNullException and ""
        /// raises ArgumentException; whitespace-only strings pass.
        /// </summary>
        public static void ArgumentNotNullOrEmptyString(string argumentValue, string argumentName)
        {
            ArgumentNotNull(argumentValue, argumentName);
            if (argumentValue.Length == 0) throw new ArgumentException("String parameter cannot be empty", argumentName);
        }
        public static void ArgumentNotNull(object argumentValue, string argumentName)
        {
            if (argumentValue == null) throw new ArgumentNullException(argumentName);
        }
    }
}

namespace SLDuplexDependency.Web.Classes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SLDuplexDependency.Web.DBNotificationService;


    internal static class SilverlightClientsList
    {
        /// <summary>
        /// Maps a client id (the notification service passes WCF session ids) to one callback
        /// channel; being static, it is shared by all callers in the process.
        /// </summary>
        private static Dictionary<string, IDBNotificationCallbackContract> clients = new Dictionary<string, IDBNotificationCallbackContract>();
        private static object syncRoot = new object();

        public static bool IsClientConnected(string clientId)
        {
            Guard.ArgumentNotNullOrEmptyString(clientId, "clientId");
            // Scans every entry rather than hashing; keys are unique, so at most one matches and
            // the result is true exactly when clientId is a key.
            return clients.Where(c => c.Key == clientId).Count() > 0;
        }
        public static IEnumerable<IDBNotificationCallbackContract> GetCallbackChannels()
        {
            // ToList copies the values while the lock is held, so callers can enumerate the
            // snapshot while clients are added or removed.
            lock (syncRoot) return clients.Select(c => c.Value).ToList();
        }
        public static IDBNotificationCallbackContract GetCallbackChannel(string clientId)
        {
            Guard.ArgumentNotNullOrEmptyString(clientId, "clientId");
            // Single throws InvalidOperationException when no key matches, so callers check
            // IsClientConnected first or handle the exception.
            return clients.Where(c => c.Key == clientId).Single().Value;
        }

        /// <summary>
        /// There is no Guard here: a null id passes the first check because no key equals null, and
        /// Dictionary.Add then throws ArgumentNullException.
        /// </summary>
        public static void AddCallbackChannel(string clientId, IDBNotificationCallbackContract callbackChannel)
        {
            // The id is checked before the lock and again inside it, because another caller may
            // add it in between and Dictionary.Add would throw on the duplicate; an id already
            // present keeps its first channel.
            if (clients.Where(c => c.Key == clientId).Count() == 0)
                lock (syncRoot)
                {
                    if (clients.Where(c => c.Key == clientId).Count() == 0)
                        clients.Add(clientId, callbackChannel);
                }
        }
        /// <summary>
        /// Returns true only when an entry existed and was removed, and false when the id was
        /// absent, including when another caller removed it between the outer and inner checks.
        /// </summary>
        public static bool DeleteClient(string clientId)
        {
            Guard.ArgumentNotNullOrEmptyString(clientId, "clientId");
            if (clients.Where(c => c.Key == clientId).Count() > 0)
                lock (syncRoot)
                {
                    if (clients.Where(c => c.Key == clientId).Count() > 0)
                        return clients.Remove(clientId);
                }
            return false;
        }
    }
}

namespace SLDuplexDependency.Web.Model
{
    using System.Data.Linq;
    using System.Configuration;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Collections;

    /// <summary>
    /// LINQ to SQL context for the database named dependencyDB; rows are read and written through
    /// Credentials.
    /// </summary>
    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name = "dependencyDB")]
    public class TeamsDataContext : System.Data.Linq.DataContext
    {

        /// <summary>
        /// Every context built by the constructors without a MappingSource argument uses this one
        /// static source, which builds the mapping from the Table and Column attributes.
        /// </summary>
        private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Reads the dependencyDBConnectionString entry from configuration; if that entry is
        /// missing, the indexer returns null and reading ConnectionString throws
        /// NullReferenceException.
        /// </summary>
        public TeamsDataContext() :
            base(global::System.Configuration.ConfigurationManager.ConnectionStrings["dependencyDBConnectionString"].ConnectionString,  mappingSource)
        {
        }

        public TeamsDataContext(string connection) :
            base(connection,  mappingSource)
        {
        }

        public TeamsDataContext(System.Data.IDbConnection connection) :
            base(connection,  mappingSource)
        {
        }

        /// <summary>
        /// These overloads let the caller supply another MappingSource, such as an
        /// XmlMappingSource, instead of the attribute mapping.
        /// </summary>
        public TeamsDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        public TeamsDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        public System.Data.Linq.Table<Credential> Credentials
        {
            get
            {
                // Returns the context's table for Credential, mapped to dbo.Credentials; queries
                // against it run only when enumerated.
                return this.GetTable<Credential>();
            }
        }
    }


    /// <summary>
    /// One row of dbo.Credentials; each Storage argument names the private field that LINQ to SQL
    /// reads and writes directly when loading and saving.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.Credentials")]
    public class Credential
    {
        private int _CredentialsId;

        private string _FirstName;

        private string _SecondName;

        private string _Address1;

        private string _Address2;

        private System.DateTime _DOB;
        
        private bool _Archived;

        public Credential()
        {
        }

        /// <summary>
        /// Identity column: the database assigns the value on insert (IsDbGenerated), and
        /// AutoSync.Always copies it back into the object after inserts and updates.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_CredentialsId", AutoSync = System.Data.Linq.Mapping.AutoSync.Always, DbType = "Int NOT NULL IDENTITY", IsDbGenerated = true)]
        public int CredentialsId
        {
            get
            {
                return this._CredentialsId;
            }
            set
            {
                // Assigns only when the value differs; the class raises no change events of its
                // own.
                if ((this._CredentialsId != value))
                {
                    this._CredentialsId = value;
                }
            }
        }

        /// <summary>
        /// CanBeNull = false matches the NOT NULL column, which holds at most 50 characters.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FirstName", DbType = "VarChar(50) NOT NULL", CanBeNull = false)]
        public string FirstName
        {
            get
            {
                return this._FirstName;
            }
            set
            {
                if ((this._FirstName != value))
                {
                    this._FirstName = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SecondName", DbType = "VarChar(50) NOT NULL", CanBeNull = false)]
        public string SecondName
        {
            get
            {
                return this._SecondName;
            }
            set
            {
                if ((this._SecondName != value))
                {
                    this._SecondName = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Address1", DbType = "VarChar(50) NOT NULL", CanBeNull = false)]
        public string Address1
        {
            get
            {
                return this._Address1;
            }
            set
            {
                if ((this._Address1 != value))
                {
                    this._Address1 = value;
                }
            }
        }

        /// <summary>
        /// This is the only text column without NOT NULL, so Address2 may be null.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Address2", DbType = "VarChar(50)")]
        public string Address2
        {
            get
            {
                return this._Address2;
            }
            set
            {
                if ((this._Address2 != value))
                {
                    this._Address2 = value;
                }
            }
        }

        /// <summary>
        /// A SQL Date holds no time of day, so the loaded DateTime has a zero time part.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DOB", DbType = "Date NOT NULL")]
        public System.DateTime DOB
        {
            get
            {
                return this._DOB;
            }
            set
            {
                if ((this._DOB != value))
                {
                    this._DOB = value;
                }
            }
        }


        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Archived", DbType = "Bit NOT NULL")]
        public bool Archived
        {
            get
            {
                return this._Archived;
            }
            set
            {
                if ((this._Archived != value))
                {
                    this._Archived = value;
                }
            }
        }
    }
} 

namespace SLDuplexDependency.Web.Model
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an Employee Object
    /// </summary>
    [Serializable]
    [DataContract]
    public class Employee
    {
        /// <summary>
        /// Fields backing the DataMember properties; dob is stored as text, not as a date.
        /// </summary>
        private int id;
        private string firstName;
        private string secondName;
        private string address;
        private string dob;

        /// <summary>
        /// DataContractSerializer uses these DataMember properties, while Serializable covers the
        /// fields for serializers that work on fields.
        /// </summary>
        [DataMember]
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        [DataMember]
        public string SecondName
        {
            get { return secondName; }
            set { secondName = value; }
        }

        /// <summary>
        /// A single address string, unlike Credential's Address1 and Address2; BrowserDuplex fills
        /// it from the fourth result column only.
        /// </summary>
        [DataMember]
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// BrowserDuplex fills this with DateTime.ToString(), so the format follows the server's
        /// current culture.
        /// </summary>
        [DataMember]
        public string DOB
        {
            get { return dob; }
            set { dob = value; }
        }
    }
}
