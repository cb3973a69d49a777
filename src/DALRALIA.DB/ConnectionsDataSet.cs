/*
 * A hand-built typed DataSet holding one table, ConnectionStringInfo, with four string columns.
 * The table overrides row creation so that every row it makes is a ConnectionStringInfoRow. This
 * lets NewConnectionStringInfoRow cast without failing, and lets the row's properties read and
 * write columns by name. Callers create a row, set its properties, then add it with
 * AddConnectionStringInfoRow.
 */
using System;
using System.Data;

namespace DALRALIA.DB
{
    /// <summary>
    /// 数据库连接串信息数据集(强类型DataSet), 由DBConnectionStrings.GetConnectionStringTable填充
    /// </summary>
    public class ConnectionsDataSet : DataSet
    {
        public ConnectionsDataSet()
        {
            // The set holds only this table, so it is Tables[0].
            Tables.Add(new ConnectionStringInfoDataTable());
        }

        /// <summary>
        /// 数据库连接串信息表
        /// </summary>
        public class ConnectionStringInfoDataTable : DataTable
        {
            public ConnectionStringInfoDataTable() : base("ConnectionStringInfo")
            {
                Columns.Add("Name", typeof(string));
                Columns.Add("ConnectionString", typeof(string));
                Columns.Add("ProviderName", typeof(string));
                Columns.Add("Description", typeof(string));
            }

            public ConnectionStringInfoRow NewConnectionStringInfoRow()
            {
                // NewRow goes through NewRowFromBuilder, so the cast holds. The row stays detached
                // until it is added.
                return (ConnectionStringInfoRow)NewRow();
            }

            public void AddConnectionStringInfoRow(ConnectionStringInfoRow row)
            {
                Rows.Add(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ConnectionStringInfoRow(builder);
            }

            /// <summary>
            /// DataTable uses this type when it builds row arrays, so it must match the type
            /// returned by NewRowFromBuilder.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(ConnectionStringInfoRow);
            }
        }

        /// <summary>
        /// 数据库连接串信息行
        /// </summary>
        public class ConnectionStringInfoRow : DataRow
        {
            internal ConnectionStringInfoRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Name
            {
                // A new row holds DBNull.Value until the column is set, and "as string" turns that
                // into null instead of throwing.
                get { return this["Name"] as string; }
                set { this["Name"] = value; }
            }

            public string ConnectionString
            {
                get { return this["ConnectionString"] as string; }
                set { this["ConnectionString"] = value; }
            }

            public string ProviderName
            {
                get { return this["ProviderName"] as string; }
                set { this["ProviderName"] = value; }
            }

            public string Description
            {
                get { return this["Description"] as string; }
                set { this["Description"] = value; }
            }
        }
    }
}
