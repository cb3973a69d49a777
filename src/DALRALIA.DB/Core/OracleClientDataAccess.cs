/*
 * Reads database metadata (server time, a schema's table names, and the column lists of unique and
 * primary-key indexes) by formatting SQL against Oracle data dictionary views and running it
 * through the inherited GetDataSet and ExecuteScalar. The two index methods share one pattern.
 * They copy the first result table into a fresh DataTable, collect the distinct index or
 * constraint names, then gather each name's columns into a SortedList keyed by that name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DALRALIA.DB
{
    /// <summary>
    /// 数据库访问类
    /// </summary>
    public class OracleClientDataAccess : DBAccess
    {
        public OracleClientDataAccess(string dbConnStringName) : base(dbConnStringName) {
            Adapter = new OracleClientDataAccessAdapter(dbConnStringName);
        }

        public override DBType DatabaseType
        {
            get
            {
                return DBType.MSOracle;
            }
        }

        /// <summary>
        /// 获取数据库系统时间
        /// </summary>
        public override DateTime GetServerDate()
        {
            string sql = "SELECT SYSDATE FROM DUAL";

            return Convert.ToDateTime(ExecuteScalar(sql));
        }

      

        /// <summary>
        /// 获取所有表名
        /// </summary>
        public override string[] GetAllTableNames(string dbName)
        {
            // The schema name resolved from dbName fills {0}, and OWNER is compared as an exact
            // string, so it must match the case stored in the dictionary.
            string sql = @"SELECT OBJECT_NAME
  FROM ALL_OBJECTS
 WHERE OBJECT_TYPE = 'TABLE'
   AND OWNER = '{0}'
   ORDER BY OBJECT_NAME";

            DataTable dt = new DataTable();
            var schemaName = DBConnectionStrings.GetSchemaName(dbName);
          
            // Tables[0] expects the query to return at least one table; Merge copies its rows into
            // the local table.
            dt.Merge(GetDataSet(string.Format(sql,schemaName)).Tables[0]);

            // Column 0 is OBJECT_NAME, so the array follows the ORDER BY, sorted by name.
            return dt.AsEnumerable().Select(f => f.Field<string>(0)).ToArray();
        }

        /// <summary>
        /// 获取数据库唯一的字段
        /// </summary>
        public override SortedList<string, List<string>> GetUniqueColumns(string tableName)
        {
            // USER_ views limit results to the current user's schema, and the NOT IN clause drops
            // the index whose name equals the table's primary key constraint, so only non-primary
            // unique indexes remain.
            string sql = @" SELECT T.INDEX_NAME, T.TABLE_NAME, T.COLUMN_NAME
  FROM USER_IND_COLUMNS T, USER_INDEXES I
 WHERE     T.INDEX_NAME = I.INDEX_NAME
       AND I.UNIQUENESS = 'UNIQUE'
       AND T.TABLE_NAME = '{0}'
       AND T.INDEX_NAME NOT IN (SELECT CONSTRAINT_NAME
          FROM USER_CONSTRAINTS
         WHERE TABLE_NAME = '{0}' AND CONSTRAINT_TYPE = 'P') ";
            DataTable dt = new DataTable();
            // Doubling single quotes keeps a quote in the table name inside the SQL literal; a
            // null name becomes an empty string, which matches no table and yields an empty list.
            dt.Merge(GetDataSet(string.Format(sql,(tableName ?? string.Empty).Replace("'", "''"))).Tables[0]);
            var sortedList = new SortedList<string, List<string>>();
            if (dt.Rows.Count <= 0) return sortedList;

            // Each pass takes the first remaining distinct name, collects its columns, then
            // removes it. For example, rows (IX_A,C1), (IX_A,C2), (IX_B,C3) give {IX_A:[C1,C2],
            // IX_B:[C3]}. Distinct keeps SortedList.Add from throwing on a repeated key.
            for (List<string> indexnames = dt.AsEnumerable().Select(f => f.Field<string>("INDEX_NAME")).Distinct().ToList(); indexnames.Any(); indexnames.RemoveAt(0))
            {
                var indexname = indexnames.First();
                // Columns keep the order the rows came back in, and the query has no ORDER BY.
                var columns = dt.AsEnumerable().Where(f =>f.Field<string>("INDEX_NAME") == indexname).Select(f => f.Field<string>("COLUMN_NAME")).ToList();
                sortedList.Add(indexname,columns);
            }
           
            return sortedList;
        }

        /// <summary>
        /// 获取数据库的主键字段
        /// </summary>
        public override SortedList<string, List<string>> GetPrimaryColumns(string tableName)
        {
            // The subquery is compared with =, so it expects at most one primary key constraint
            // per table; POSITION is selected but not used to order the columns.
            string sql = @" SELECT  OWNER,CONSTRAINT_NAME , TABLE_NAME, COLUMN_NAME, POSITION
  FROM USER_CONS_COLUMNS
 WHERE CONSTRAINT_NAME =
       (SELECT CONSTRAINT_NAME
          FROM USER_CONSTRAINTS
         WHERE TABLE_NAME = '{0}' AND CONSTRAINT_TYPE = 'P') ";
            DataTable dt = new DataTable();
            dt.Merge(GetDataSet(string.Format(sql, (tableName ?? string.Empty).Replace("'", "''"))).Tables[0]);
            var sortedList = new SortedList<string, List<string>>();
            if (dt.Rows.Count <= 0) return sortedList;

            for (List<string> indexnames = dt.AsEnumerable().Select(f => f.Field<string>("CONSTRAINT_NAME")).Distinct().ToList(); indexnames.Any(); indexnames.RemoveAt(0))
            {
                var indexname = indexnames.First();
                var columns = dt.AsEnumerable().Where(f => f.Field<string>("CONSTRAINT_NAME") == indexname).Select(f => f.Field<string>("COLUMN_NAME")).ToList();
                sortedList.Add(indexname, columns);
            }

            return sortedList;
        }

        
    }
}
