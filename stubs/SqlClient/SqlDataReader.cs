// Stand-in for SQL Server's SqlDataReader, reading through Npgsql's reader.
using System;
using System.Collections;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader : IEnumerable, IDisposable
    {
        readonly NpgsqlDataReader inner;

        internal SqlDataReader(NpgsqlDataReader inner)
        {
            this.inner = inner;
        }

        public object this[string name]
        {
            get { return inner[name]; }
        }

        public bool Read()
        {
            return inner.Read();
        }

        public int GetInt32(int i)
        {
            return inner.GetInt32(i);
        }

        public string GetString(int i)
        {
            return inner.GetString(i);
        }

        public DateTime GetDateTime(int i)
        {
            return inner.GetDateTime(i);
        }

        // Each step reads the next row.
        public IEnumerator GetEnumerator()
        {
            return inner.GetEnumerator();
        }

        public void Dispose()
        {
            inner.Dispose();
        }
    }
}
