/*
 * Looks up the ICESNAME of the VAKKEN row whose bounds contain a point, by querying through the
 * typed table adapter and taking the first returned row.
 */
using System;
using System.Data.OleDb;
using DRATAZA;

namespace DRATAZA
{
    public class AreaList
    {

        DRATAZA.StatVakkenDataSetTableAdapters.VAKKENTableAdapter tableAdapter;

        public AreaList()
        {
            tableAdapter = new StatVakkenDataSetTableAdapters.VAKKENTableAdapter();
        }

        public string getArea(double latitude, double longitude)
        {
            StatVakkenDataSet dataSet = new StatVakkenDataSet();
            string query = "select ICESNAME from VAKKEN where SOUTH <= ?"
                + " AND NORTH >= ? AND EAST >= ?"
                + " AND WEST <= ?";

            try
            {
                OleDbCommand command = new OleDbCommand(query, tableAdapter.Connection);
                // OLE DB binds ? placeholders by position, so these four must stay in SOUTH,
                // NORTH, EAST, WEST order; latitude 52.5 yields SOUTH <= 52.5 AND NORTH >= 52.5.
                command.Parameters.AddWithValue("@south", latitude);
                command.Parameters.AddWithValue("@north", latitude);
                command.Parameters.AddWithValue("@east", longitude);
                command.Parameters.AddWithValue("@west", longitude);
                tableAdapter.Adapter.SelectCommand = command;
                tableAdapter.Adapter.Fill(dataSet);
                // With no matching row this index throws; with overlapping boxes the first
                // returned row wins.
                return dataSet.VAKKEN[0].ICESNAME;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
