using System;
using System.ServiceModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Data.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Security.Permissions;
using System.Runtime.Remoting;
using SLDuplexDependency.Web.DBNotificationService;
using SLDuplexDependency.Web.Classes;
using SLDuplexDependency.Web.Model;

namespace SLDuplexDependency.Web.Duplex
{
    /// <summary>
    /// This class is responsible for handling all the duplex communication between the javascript and the silverlight 
    /// clients and the wcf service.
    /// </summary>
    public class BrowserDuplex : IBrowserDuplex
    {
        #region Constants and Fields

        // Syncroot object to synchronise sending data to the connected clients
        object syncRoot = new object();

        // Collection to store the Employees
        private ObservableCollection<Employee> employees;

        #endregion

        #region Methods

        /// <summary>
        /// Retrieves the employees whose date of birth lies within the given range and
        /// subscribes to database change notifications for that query.
        /// </summary>
        /// <param name="startDate">Start of the date of birth range</param>
        /// <param name="endDate">End of the date of birth range</param>
        /// <returns>The employees found</returns>
        public ObservableCollection<Employee> GetEmployeeList(DateTime startDate, DateTime endDate)
        {
            // Localalise variable
            employees = new ObservableCollection<Employee>();

            // The connection string to the database.
            string connString = System.Configuration.ConfigurationManager.ConnectionStrings["dependencyDBConnectionString"].ConnectionString;
            // Store the name of the stored procedure.
            string selectProc = "SelectCredentialsWithinDOBRange";

            //Only works if called after the sql user has been granted permissions.
            if (!CheckUserPermissions()) return employees;

            employees = new ObservableCollection<Employee>();

            // Start SqlDependency using our Connection String.
            // The start command also creates the queueing infrastructure in the database 
            // if it does not already exist.
            SqlDependency.Start(connString);

            // Create the connection.
            using (SqlConnection conn = new SqlConnection(connString))
            using (SqlCommand cmd = new SqlCommand())
            {
                // Define the parameters.
                SqlParameter p1 = cmd.Parameters.Add("@StartDate", SqlDbType.DateTime, 20);
                p1.Value = startDate;
                SqlParameter p2 = cmd.Parameters.Add("@EndDate", SqlDbType.DateTime, 20);
                p2.Value = endDate;

                // Set the command properties.
                cmd.Connection = conn;
                cmd.Connection.Open();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = selectProc;

                // Set Notification object to null, because if the Notification has 
                // a value from a previous dependency, it may cause this dependency to fail.
                cmd.Notification = null;


                // Declare the SqlDependency object to use in the query.
                SqlDependency dependency = new SqlDependency(cmd);

                // Subscribe to dependency change
                dependency.OnChange += dependency_OnDataChangedDelegate;

                // Make sure just in case.
                if (conn.State != ConnectionState.Open)
                    conn.Open();


                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // An Employee object where all the employee credentials
                        // will be stored and returned back to the caller.
                        Employee empDetails = new Employee();

                        empDetails.ID = reader.GetInt32(0);
                        empDetails.FirstName = reader.GetString(1);
                        empDetails.SecondName = reader.GetString(2);
                        empDetails.Address = reader.GetString(3);
                        empDetails.DOB = reader.GetDateTime(4).ToString();

                        // Add the Employee object to the employees collection.
                        employees.Add(empDetails);
                    }
                }
            }
            return employees;
        }

        /// <summary>
        /// Method to check if the user had permission to activate sqlDependency
        /// </summary>
        /// <returns></returns>
        private bool CheckUserPermissions()
        {
            try
            {
                SqlClientPermission perm = new SqlClientPermission(PermissionState.Unrestricted);
                perm.Demand();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Delegate method to handle SqlDependency OnChange event.
        /// </summary>
        void dependency_OnDataChangedDelegate(object sender, SqlNotificationEventArgs e)
        {
            // Re-Subscribe to SqlDependency, because they are one time notifications
            // for more details refer
            // http://msdn.microsoft.com/en-us/library/aa965022.aspx

            //Only handle notifications about changed data
            if (!((e.Type == SqlNotificationType.Change))) return;

            // Query the data again, which also subscribes again 
            ObservableCollection<Employee> empCol = GetEmployeeList(System.DateTime.Now.AddYears(-20), System.DateTime.Now.AddYears(1));
            // Serialize the data before it gets to javascript
            string xmlCol = SerializeObject(empCol);

            // Send the updated data back to all of the duplex clients.
            SendTriggerAuditData(xmlCol);

            // Unsubscribe to the change otherwise the count of clients will grow.
            SqlDependency sqlDep = sender as SqlDependency;
            sqlDep.OnChange -= dependency_OnDataChangedDelegate;

        }
        /// <summary>
        /// This method will send the trigger audit data to all clients.
        /// </summary>
        /// <param name="data"></param>
        public void SendTriggerAuditData(string data)
        {
            // First check if the connectedClients is greater than 0
            if (SilverlightClientsList.GetCallbackChannels().Count() > 0)
            {
                lock (syncRoot)
                {
                    IEnumerable<IDBNotificationCallbackContract> connectedClients = SilverlightClientsList.GetCallbackChannels();
                    connectedClients.ToList().ForEach(c =>
                    {
                        try { c.SendNotificationToClients(data); }
                        catch (Exception) { }
                    });
                }
            }
        }
        /// <summary>
        /// Serialize the object to XML.
        /// </summary>
        /// <param name="collEmployee"></param>
        /// <returns></returns>
        public string SerializeObject(object collEmployee)
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                XmlSerializer ser = new XmlSerializer(typeof(ObservableCollection<Employee>));
                XmlTextWriter xtw = new XmlTextWriter(stream, new UTF8Encoding(false));
                ser.Serialize(xtw, collEmployee);

                return UTF8ByteArrayToString(stream.ToArray());
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// UTF8 Encodingto dump in the memory buffer
        /// </summary>
        /// <param name="characters"></param>
        /// <returns></returns>
        private string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }
        #endregion

    }
}
