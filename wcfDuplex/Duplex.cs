/*
 * Implements the service: callers register their callback channel, and list queries read authors
 * by birth-date range through a stored procedure while subscribing to SQL Server change
 * notifications. When a notification fires, the handler re-runs the query over a fixed range and
 * broadcasts the result through TrainServiceRunner. That re-query also sets up a new subscription,
 * since each SqlDependency fires at most once.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.ServiceModel;
using wcfDuplex.Classes;
using wcfDuplex.Model;
using System.Data.SqlClient;
using System.Data;

namespace wcfDuplex
{
    public class Duplex : IDuplexService
    {
        public void Connect(string id)
        {
            // Takes the callback channel of the session making this call, so later broadcasts
            // reach this caller.
            IDuplexServiceClient client = OperationContext.Current.GetCallbackChannel<IDuplexServiceClient>();
            TrainServiceRunner.Register(client);
        }

        public List<Author> GetEmployeeList(DateTime startDate, DateTime endDate)
        {
            List<Author> authors = new List<Author>();

            string connectionStr = System.Configuration.ConfigurationManager.ConnectionStrings["dependencyDBConnectionString"].ConnectionString;
            string sProcedureName = "SelectCredentialsWithinDOBRange";

            // Without the permission, no query runs and an empty list is returned.
            if (CheckUserPermissions() == true)
            {
                // Restarts the notification listener for this connection string; Start must come
                // before any notification can be received.
                SqlDependency.Stop(connectionStr);
                SqlDependency.Start(connectionStr);

                using (SqlConnection conn = new SqlConnection(connectionStr))
                {
                    SqlCommand sqlCommand = new SqlCommand();
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    sqlCommand.CommandText = sProcedureName;
                    sqlCommand.Connection = conn;

                    SqlParameter startDateParam = sqlCommand.Parameters.AddWithValue("@startDate", startDate);
                    startDateParam.SqlDbType = System.Data.SqlDbType.DateTime;

                    SqlParameter endDateParam = sqlCommand.Parameters.AddWithValue("@endDate", endDate);
                    endDateParam.SqlDbType = System.Data.SqlDbType.DateTime;

                    // The dependency has to be attached before the command executes, because the
                    // subscription is registered with that execution.
                    SqlDependency dependency = new SqlDependency(sqlCommand);
                    dependency.OnChange += new OnChangeEventHandler(dependency_OnDataChangedDelegate);

                    conn.Open();
                    SqlDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    foreach (var row in reader)
                    {
                        // Each column is read by name from the reader's current row, and the birth
                        // date becomes a short date string in the current culture.
                        Author author = new Author()
                        {
                            ID = (int)reader["id"],
                            FirstName = reader["firstName"].ToString(),
                            SecondName = reader["secondName"].ToString(),
                            Address = reader["address"].ToString(),
                            DOB = Convert.ToDateTime(reader["dob"]).ToShortDateString()
                        };
                        authors.Add(author);
                    }
                }
            }
            return authors;
        }

        bool CheckUserPermissions()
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

        void dependency_OnDataChangedDelegate(object sender, SqlNotificationEventArgs e)
        {
            // The range runs from twenty years before now to one year after now, so it spans
            // twenty-one years.
            List<Author> authors = GetEmployeeList(DateTime.Now.AddYears(-20), DateTime.Now.AddYears(1));
            TrainServiceRunner.SendToClients(authors);

            SqlDependency dependency = sender as SqlDependency;
            // Detaches this handler from the dependency that just fired; the re-query above has
            // already attached it to a new one.
            dependency.OnChange -= new OnChangeEventHandler(dependency_OnDataChangedDelegate);
        }
    }
}
