/*
 * Builds by hand a typed DataSet with one table, VAKKEN, which holds a name column and four double
 * columns for the bounds. It also gives a table adapter that points an OLE DB Jet connection at
 * StatVakken.sql in the assembly's folder. The adapter maps the source table name "Table" to
 * VAKKEN but gets no select command here.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;

namespace DRATAZA
{
    /// <summary>
    /// Typed DataSet of the StatVakken database: the table VAKKEN of ICES statistical rectangles.
    /// </summary>
    public class StatVakkenDataSet : DataSet
    {
        private VAKKENDataTable tableVAKKEN;

        public StatVakkenDataSet()
        {
            DataSetName = "StatVakkenDataSet";
            tableVAKKEN = new VAKKENDataTable();
            Tables.Add(tableVAKKEN);
        }

        public VAKKENDataTable VAKKEN
        {
            get { return tableVAKKEN; }
        }

        public class VAKKENDataTable : DataTable
        {
            public VAKKENDataTable()
                : base("VAKKEN")
            {
                Columns.Add("ICESNAME", typeof(string));
                Columns.Add("NORTH", typeof(double));
                Columns.Add("SOUTH", typeof(double));
                Columns.Add("EAST", typeof(double));
                Columns.Add("WEST", typeof(double));
            }

            public VAKKENRow this[int index]
            {
                get { return (VAKKENRow)Rows[index]; }
            }

            /// <summary>
            /// These two overrides make the rows the table creates VAKKENRow instances; without
            /// them the cast in the indexer would throw InvalidCastException.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new VAKKENRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(VAKKENRow);
            }
        }

        public class VAKKENRow : DataRow
        {
            internal VAKKENRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string ICESNAME
            {
                // Throws when the cell is DBNull, since DBNull cannot be cast to string.
                get { return (string)this["ICESNAME"]; }
            }
        }
    }

    namespace StatVakkenDataSetTableAdapters
    {
        /// <summary>
        /// Connection to the StatVakken database beside the assembly, and the adapter that fills
        /// VAKKEN.
        /// </summary>
        public class VAKKENTableAdapter
        {
            private OleDbConnection connection;
            private OleDbDataAdapter adapter;

            public VAKKENTableAdapter()
            {
                // The database is looked for beside the assembly file, not in the working
                // directory.
                string folder = Path.GetDirectoryName(typeof(VAKKENTableAdapter).Assembly.Location);
                connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(folder, "StatVakken.sql"));
                adapter = new OleDbDataAdapter();
                // Fill's default result name "Table" is mapped to VAKKEN, so rows go into the
                // existing VAKKEN table instead of a new one.
                adapter.TableMappings.Add(new DataTableMapping("Table", "VAKKEN"));
            }

            public OleDbConnection Connection
            {
                get { return connection; }
            }

            public OleDbDataAdapter Adapter
            {
                get { return adapter; }
            }
        }
    }
}
