// Stand-in for System.Data.OleDb and the Access/Jet engine behind it (the served package works on
// Windows only). Only the members the StatVakken typed DataSet and AreaList call, handing on to
// Microsoft.Data.Sqlite: opening the connection loads the database text that "Data Source" names
// (an SQL script) into an in-memory database; "?" markers are bound by position, as OLE DB does.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection Database;
        readonly string source;

        public OleDbConnection(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
                if (part.Trim().StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase))
                    source = part.Substring(part.IndexOf('=') + 1).Trim();
        }

        public ConnectionState State
        {
            get { return Database == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        public void Open()
        {
            Database = new SqliteConnection("Data Source=:memory:");
            Database.Open();
            using (SqliteCommand load = Database.CreateCommand())
            {
                load.CommandText = File.ReadAllText(source);
                load.ExecuteNonQuery();
            }
        }

        public void Close()
        {
            if (Database != null)
                Database.Dispose();
            Database = null;
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }

    public class OleDbCommand
    {
        readonly string commandText;
        readonly OleDbConnection connection;
        readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            commandText = cmdText;
            this.connection = connection;
        }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        public OleDbConnection Connection
        {
            get { return connection; }
        }

        internal SqliteCommand ToSqlite()
        {
            SqliteCommand command = connection.Database.CreateCommand();
            var text = new StringBuilder();
            int position = 0;
            foreach (char c in commandText)
            {
                if (c == '?')
                {
                    text.Append("$p" + position);
                    command.Parameters.AddWithValue("$p" + position, parameters.Values[position]);
                    position++;
                }
                else
                    text.Append(c);
            }
            command.CommandText = text.ToString();
            return command;
        }
    }

    public class OleDbDataAdapter
    {
        readonly DataTableMappingCollection tableMappings = new DataTableMappingCollection();

        public OleDbCommand SelectCommand { get; set; }

        public DataTableMappingCollection TableMappings
        {
            get { return tableMappings; }
        }

        /// <summary>
        /// Opens the connection if it is closed (and closes it again), runs SelectCommand and loads
        /// its rows into the table that "Table" maps to.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            OleDbConnection connection = SelectCommand.Connection;
            bool opened = connection.State == ConnectionState.Closed;
            if (opened)
                connection.Open();
            try
            {
                string name = tableMappings.Contains("Table") ? tableMappings["Table"].DataSetTable : "Table";
                DataTable table = dataSet.Tables[name] ?? dataSet.Tables.Add(name);
                int before = table.Rows.Count;
                using (SqliteCommand command = SelectCommand.ToSqlite())
                using (SqliteDataReader reader = command.ExecuteReader())
                    table.Load(reader);
                return table.Rows.Count - before;
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        }
    }
}
