// Stand-in for SQL Server's SqlCommand: a stored procedure becomes a call of the PostgreSQL
// function of that name, with the command's parameters in order.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : IDisposable
    {
        readonly SqlParameterCollection parameters = new SqlParameterCollection();

        internal SqlDependency Dependency;

        public SqlConnection Connection { get; set; }

        public CommandType CommandType { get; set; }

        public string CommandText { get; set; }

        /// <summary>
        /// This stub stores the notification request but never reads it, whereas SqlClient uses it
        /// to ask for a query notification.
        /// </summary>
        public SqlNotificationRequest Notification { get; set; }

        public SqlParameterCollection Parameters
        {
            get { return parameters; }
        }

        public SqlDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            NpgsqlCommand command = new NpgsqlCommand(CommandText, Connection.Inner);
            List<string> arguments = new List<string>();
            foreach (SqlParameter parameter in parameters)
            {
                // Parameter names and types are dropped and the values are bound by position as
                // $1, $2 and so on, unlike SqlClient, which binds parameters by name.
                command.Parameters.Add(new NpgsqlParameter { Value = parameter.Value });
                arguments.Add("$" + command.Parameters.Count);
            }
            if (CommandType == CommandType.StoredProcedure)
                command.CommandText = "SELECT * FROM " + CommandText + "(" + string.Join(", ", arguments) + ")";
            // Armed before the query runs, so that no change after the read goes unnoticed.
            if (Dependency != null) Dependency.Arm();
            return new SqlDataReader(command.ExecuteReader(behavior));
        }

        public void Dispose()
        {
        }
    }

    public sealed class SqlParameterCollection : List<SqlParameter>
    {
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size)
        {
            SqlParameter parameter = new SqlParameter(parameterName, sqlDbType, size);
            Add(parameter);
            return parameter;
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            SqlParameter parameter = new SqlParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }
    }
}
