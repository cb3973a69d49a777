/*
 * Provides the SQL Server form of the same metadata operations, plus a bulk insert of a DataTable.
 * The index queries join sys.indexes to index key and INFORMATION_SCHEMA column rows, sort by
 * index name and ordinal position, and are then grouped into a SortedList of index name to column
 * names. BuilkCopyData opens a DBTransactionScope on the connection string name, takes the
 * adapter's connection and current transaction, and streams the rows with SqlBulkCopy. On success
 * it commits; on failure it rolls back and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DALRALIA.DB
{
    /// <summary>
    /// 数据库访问类
    /// </summary>
    public sealed class SqlServer : DBAccess
    {
        public SqlServer(string dbConnStringName) : base(dbConnStringName) {
            Adapter = new SqlServerAdapter(dbConnStringName);
        }

        public override DBType DatabaseType
        {
            get
            {
                return DBType.SqlServer;
            }
        }

        /// <summary>
        /// 获取数据库系统时间
        /// </summary>
        public override DateTime GetServerDate()
        {
            string sql = "SELECT GETDATE()";

            return Convert.ToDateTime(ExecuteScalar(sql));
        }

     
        /// <summary>
        /// 获取所有表名
        /// </summary>
        public override string[] GetAllTableNames(string dbName)
        {
            // XTYPE 'U' selects user tables in the database the connection points at; DISTINCT
            // merges same-named tables from different schemas into one entry.
            string sql = @"SELECT DISTINCT NAME FROM SYSOBJECTS WHERE XTYPE='U' ORDER BY NAME";

            DataTable dt = new DataTable();
            var schemaName = DBConnectionStrings.GetSchemaName(dbName);
            dt.Merge(GetDataSet(sql).Tables[0]);

            return dt.AsEnumerable().Select(f => f.Field<string>(0)).ToArray();
        }

        /// <summary>
        /// 获取数据库唯一的字段
        /// </summary>
        public override SortedList<string, List<string>> GetUniqueColumns(string tableName)
        {
            // object_id resolves the name in the current database; an unknown name gives NULL and
            // no rows. Primary key indexes also have is_unique = 1, so unlike the Oracle version
            // this result includes the primary key's index.
            string sql = @"SELECT a.name IndexName,d.COLUMN_NAME,d.ORDINAL_POSITION
FROM sys.indexes a (NOLOCK)
INNER JOIN sys.index_columns b (NOLOCK) ON a.object_id = b.object_id and a.index_id = b.index_id 
INNER JOIN sysindexkeys c (NOLOCK) ON a.object_id = c.id and b.index_id = c.indid and b.column_id = c.colid
INNER JOIN INFORMATION_SCHEMA.COLUMNS d (NOLOCK) ON a.object_id = object_id(d.TABLE_NAME) and c.keyno = d.ORDINAL_POSITION
WHERE a.object_id = object_id(N'{0}')
  and a.is_unique = 1
ORDER BY a.name,d.ORDINAL_POSITION ";
            DataTable dt = new DataTable();
            // Doubling single quotes keeps the table name intact inside the N'' literal; null
            // becomes an empty string.
            dt.Merge(GetDataSet(string.Format(sql,(tableName ?? string.Empty).Replace("'", "''"))).Tables[0]);
            var sortedList = new SortedList<string, List<string>>();
            if (dt.Rows.Count <= 0) return sortedList;

            // Because the query sorts by index name and then ordinal position, each index's column
            // list comes out in ordinal order; Distinct prevents a duplicate-key exception from
            // SortedList.Add.
            for (List<string> indexnames = dt.AsEnumerable().Select(f => f.Field<string>("IndexName")).Distinct().ToList(); indexnames.Any(); indexnames.RemoveAt(0))
            {
                var indexname = indexnames.First();
                var columns = dt.AsEnumerable().Where(f => f.Field<string>("IndexName") == indexname).Select(f => f.Field<string>("COLUMN_NAME")).ToList();
                sortedList.Add(indexname, columns);
            }

            return sortedList;
        }

        /// <summary>
        /// 获取数据库的主键字段
        /// </summary>
        public override SortedList<string, List<string>> GetPrimaryColumns(string tableName)
        {
            // Only the primary key index passes the filter, so the result holds at most one entry.
            string sql = @"SELECT a.name IndexName,d.COLUMN_NAME,d.ORDINAL_POSITION
FROM sys.indexes a (NOLOCK)
INNER JOIN sys.index_columns b (NOLOCK) ON a.object_id = b.object_id and a.index_id = b.index_id 
INNER JOIN sysindexkeys c (NOLOCK) ON a.object_id = c.id and b.index_id = c.indid and b.column_id = c.colid
INNER JOIN INFORMATION_SCHEMA.COLUMNS d (NOLOCK) ON a.object_id = object_id(d.TABLE_NAME) and c.keyno = d.ORDINAL_POSITION
WHERE a.object_id = object_id(N'{0}')
and a.is_primary_key = 1  --and a.is_unique = 1
ORDER BY a.name,d.ORDINAL_POSITION ";
            DataTable dt = new DataTable();
            dt.Merge(GetDataSet(string.Format(sql,(tableName ?? string.Empty).Replace("'", "''"))).Tables[0]);
            var sortedList = new SortedList<string, List<string>>();
            if (dt.Rows.Count <= 0) return sortedList;

            for (List<string> indexnames = dt.AsEnumerable().Select(f => f.Field<string>("IndexName")).Distinct().ToList(); indexnames.Any(); indexnames.RemoveAt(0))
            {
                var indexname = indexnames.First();
                var columns = dt.AsEnumerable().Where(f => f.Field<string>("IndexName") == indexname).Select(f => f.Field<string>("COLUMN_NAME")).ToList();
                sortedList.Add(indexname, columns);
            }

            return sortedList;
        }

        /// <summary>
        /// 将DataTable中的数据批量插入数据库，
        /// 需保证dataTable中的DataColumns设置了正确的列名与对应的数据类型
        /// </summary>
        /// <param name="dataTable">需要插入的数据</param>
        /// <returns>插入的行数</returns>
        public override int BuilkCopyData(DataTable dataTable) {
           
            // The cast expects the adapter's connection to be a SqlConnection; any other type
            // throws InvalidCastException.
            var conn = (SqlConnection)Adapter.Connection;
           
            using (var ts = new DBTransactionScope(DbConnectionStringName))
            {
                // The transaction is read inside the scope, so the bulk copy joins whatever
                // SqlTransaction the adapter holds at that point, or none if the cast yields null.
                var transaction = Adapter.Transaction.Transaction as SqlTransaction;
               
                SqlBulkCopy sbm = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, transaction);

                // TableName must name an existing destination table.
                sbm.DestinationTableName = dataTable.TableName;
                // BulkCopyTimeout is in seconds, allowing up to 1000 seconds for the whole write.
                sbm.BulkCopyTimeout = 1000;
                foreach (DataColumn dc in dataTable.Columns)
                {
                    // Columns are mapped by name, not position, so every DataTable column name
                    // must exist in the destination table; order does not matter.
                    sbm.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                }
               
                try
                {
                    sbm.WriteToServer(dataTable);
                    //commit
                    ts.Commit();
                }
                catch(Exception ex)
                {
                    //rollback
                    ts.Rollback();
                    sbm.Close();
                    throw ex;
                }
                finally
                {
                    sbm.Close();
                }
            }
            // The count returned is the input table's row count, not a figure reported by the
            // server.
            return dataTable.Rows.Count;
        }
    }
}
