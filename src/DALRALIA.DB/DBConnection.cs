/*
 * Extension methods on DbConnection that run SQL text and stored procedures, read results into
 * DataSet, DataTable, DataRow or scalar form, and write DataSet, DataTable or DataRow changes
 * back. The internal overloads take an explicit transaction, which may be null. Each one asks a
 * DbUtil factory for a command or adapter, then passes it to a DbUtil runner. The public overloads
 * take parameters in three shapes: key/value pairs, DbParameter arrays, or positional objects that
 * FormatParameters turns into text plus pairs. All of them funnel into the internal overloads.
 * Writes and procedure calls run in a transaction begun on conn and are committed or rolled back,
 * reads pass a null transaction, and table and row updates wrap their input in a new DataSet and
 * reuse the DataSet update path.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;

namespace DALRALIA.DB
{
    /// <summary>
    /// 数据库对象
    /// </summary>
    public static class DBConnection
    {
        #region Public Methods // 公共方法

        #region DataSet // 数据集

        /// <summary>
        /// 自动判断参数类型[KeyValuePair - 标准键值对]查询数据
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static DataSet GetDataSet(this DbConnection conn, DbTransaction tran, string commandString, KeyValuePair<string, object>[] parameters)
        {
            // The true argument is a flag that only the key/value forms of the DbUtil factories
            // take; the DbParameter overload below calls its factory without it. The adapter is
            // built with tran, so a read can run inside a caller's transaction, and a null tran
            // means no transaction. DbUtil.GetDataSet then fills and returns the set.
            DbDataAdapter adapter = DbUtil.CreateAdapterForQuery(conn, tran, true, commandString, parameters);
            return DbUtil.GetDataSet(adapter, tran);
        }

        /// <summary>
        /// 根据[DbParameter - 数据库参数]查询数据
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static DataSet GetDataSet(this DbConnection conn, DbTransaction tran, string commandString, DbParameter[] parameters)
        {
            // Same flow as the key/value overload, but the caller's DbParameter objects go to the
            // factory as given and no flag is passed.
            DbDataAdapter adapter = DbUtil.CreateAdapterForQuery(conn, tran, commandString, parameters);
            return DbUtil.GetDataSet(adapter, tran);
        }

        /// <summary>
        /// 自动判断参数类型[KeyValuePair - 标准键值对]生成DataSet架构
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static DataSet GetDataSetSchema(this DbConnection conn, DbTransaction tran, string commandString, KeyValuePair<string, object>[] parameters)
        {
            // The caller's text is the argument of the format held in DbUtil.C_TABLESCHEMA_SELECT,
            // so the query actually run is that wrapper around commandString. Braces inside
            // commandString are not read as format items, because it is an argument and not the
            // format.
            DbDataAdapter adapter = DbUtil.CreateAdapterForQuery(conn, tran, true, string.Format(DbUtil.C_TABLESCHEMA_SELECT, commandString), parameters);
            return DbUtil.GetDataSet(adapter, tran);
        }

        /// <summary>
        /// 自动判断参数类型[KeyValuePair - 标准键值对]生成DataSet架构
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static DataSet GetDataSetSchema(this DbConnection conn, DbTransaction tran, string commandString, DbParameter[] parameters)
        {
            // DbParameter counterpart of the schema read: commandString is wrapped in
            // C_TABLESCHEMA_SELECT the same way and filled through DbUtil.GetDataSet.
            DbDataAdapter adapter = DbUtil.CreateAdapterForQuery(conn, tran, string.Format(DbUtil.C_TABLESCHEMA_SELECT, commandString), parameters);
            return DbUtil.GetDataSet(adapter, tran);
        }

        #endregion DataSet // 数据集

        #region Execute // 执行命令

        #region ExecuteNonQuery // 执行增删改

        /// <summary>
        /// 自动判断参数类型[KeyValuePair - 标准键值对]执行增删改
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static int ExecuteNonQuery(this DbConnection conn, DbTransaction tran, string commandString, KeyValuePair<string, object>[] parameters)
        {
            // Key/value pairs go to CreateCommandForSQL with the same true flag as the query
            // builders. DbUtil.ExecuteNonQuery returns a count, which the public wrappers pass on
            // as the affected-row count.
            DbCommand cmd = DbUtil.CreateCommandForSQL(conn, tran, true, commandString, parameters);
            return DbUtil.ExecuteNonQuery(cmd, tran);
        }

        /// <summary>
        /// 根据[DbParameter - 数据库参数]执行增删改
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static int ExecuteNonQuery(this DbConnection conn, DbTransaction tran, string commandString, DbParameter[] parameters)
        {
            // With DbParameter objects the generic CreateCommand is used, and CommandType.Text is
            // set explicitly so commandString is sent as SQL text, not as a procedure name.
            DbCommand cmd = DbUtil.CreateCommand(conn, tran, commandString, CommandType.Text, parameters);
            return DbUtil.ExecuteNonQuery(cmd, tran);
        }

        #endregion ExecuteNonQuery // 执行增删改

        #region ExecuteProcedure // 执行存储过程

        /// <summary>
        /// 自动判断参数类型[KeyValuePair - 标准键值对]执行存储过程
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="procedureName">存储过程名称</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static SortedList<string, object> ExecuteProcedure(this DbConnection conn, DbTransaction tran, string procedureName, KeyValuePair<string, object>[] parameters)
        {
            // Pairs go to the procedure-specific factory. DbUtil.ExecuteProcedure runs the command
            // and returns a SortedList keyed by name, which the public wrappers return after
            // commit.
            DbCommand cmd = DbUtil.CreateCommandForProcedure(conn, tran, procedureName, parameters);
            return DbUtil.ExecuteProcedure(cmd, tran);
        }

        /// <summary>
        /// 根据[DbParameter - 数据库参数]执行存储过程
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="procedureName">存储过程名称</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static SortedList<string, object> ExecuteProcedure(this DbConnection conn, DbTransaction tran, string procedureName, DbParameter[] parameters)
        {
            // Here the generic factory is told CommandType.StoredProcedure, so procedureName must
            // name a procedure rather than hold SQL text.
            DbCommand cmd = DbUtil.CreateCommand(conn, tran, procedureName, CommandType.StoredProcedure, parameters);
            return DbUtil.ExecuteProcedure(cmd, tran);
        }

        #endregion ExecuteProcedure // 执行存储过程

        #region ExecuteScalar // 执行查询第一行第一列

        /// <summary>
        /// 自动判断参数类型[KeyValuePair - 标准键值对]查询第一行第一列
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static object ExecuteScalar(this DbConnection conn, DbTransaction tran, string commandString, KeyValuePair<string, object>[] parameters)
        {
            // The command is built the same way as the non-query one. DbUtil.ExecuteScalar returns
            // the raw object, which may be null or DBNull; the typed public wrappers map both of
            // those to default(T).
            DbCommand cmd = DbUtil.CreateCommandForSQL(conn, tran, true, commandString, parameters);
            return DbUtil.ExecuteScalar(cmd, tran);
        }

        /// <summary>
        /// 根据[DbParameter - 数据库参数]查询第一行第一列
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns></returns>
        internal static object ExecuteScalarByDbParameters(this DbConnection conn, DbTransaction tran, string commandString, DbParameter[] parameters)
        {
            // DbParameter counterpart using CommandType.Text. The public
            // ExecuteScalarByDbParameters overloads reach the database through this method with a
            // null transaction.
            DbCommand cmd = DbUtil.CreateCommand(conn, tran, commandString, CommandType.Text, parameters);
            return DbUtil.ExecuteScalar(cmd, tran);
        }

        #endregion ExecuteScalar // 执行查询第一行第一列

        #endregion Execute // 执行命令

        #region GetDbParamtersByCommandString // 根据命令文本获取数据库参数列表

        /// <summary>
        /// 根据[KeyValuePair - 标准键值对]或[命令文本]获取数据库参数列表
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        internal static SortedList<string, Type> GetDbParamtersByCommandString(this DbConnection conn, DbTransaction tran, string commandString, KeyValuePair<string, object>[] parameters)
        {
            // When at least one pair is supplied, a real command is built from the text and pairs,
            // and DbUtil.GetDbParameters reads back a list mapping names to types. A null or empty
            // array takes the text-parsing branch instead.
            if (parameters != null && parameters.Length > 0)
            {
                DbCommand cmd = DbUtil.CreateCommandForSQL(conn, tran, true, commandString, parameters);
                return DbUtil.GetDbParameters(cmd, tran);
            }
            else
            {
                // Without pairs, the names come only from parsing the command text, so there is no
                // type information and every name is given typeof(string).
                string[] paras = DbUtil.GetParameterFromCommandString(commandString);
                SortedList<string, Type> result = new SortedList<string, Type>();
                foreach (string item in paras)
                {
                    // SortedList.Add throws ArgumentException on a repeated key, so this succeeds
                    // only if GetParameterFromCommandString yields each name once. The result is
                    // ordered by name, not by position in the text.
                    result.Add(item, typeof(string));
                }
                return result;
            }
        }

        #endregion GetDbParamtersByCommandString // 根据命令文本获取数据库参数列表

        #region UpdateDataSet // 同步更新DataSet数据集

        /// <summary>
        /// 根据[标准键值对]或[数据库参数]更新DataSet
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="dataset">待更新DataSet对象</param>
        /// <param name="dbTableName">更新到数据库的表名称</param>
        /// <returns></returns>
        internal static int UpdateDataSet(this DbConnection conn, DbTransaction tran, DataSet dataset, string dbTableName)
        {
            // A null, empty or whitespace dbTableName falls back to the name of the set's first
            // table: a set whose Tables[0] is named "Orders", with dbTableName "", updates against
            // "Orders". Tables[0] throws IndexOutOfRangeException when the set has no tables.
            string tableName = string.IsNullOrWhiteSpace(dbTableName) ? dataset.Tables[0].TableName : dbTableName;
            // The adapter's select text is C_TABLESELECT formatted with the chosen table name, and
            // an empty pair array is passed because this overload has no caller parameters.
            // DbUtil.UpdateDataSet then applies the set's changes for that table name through the
            // adapter, under tran.
            DbDataAdapter adapter = DbUtil.CreateFullDataAdapter(conn, tran, true, string.Format(DbUtil.C_TABLESELECT, tableName), new KeyValuePair<string, object>[0]);
            return DbUtil.UpdateDataSet(dataset, tableName, adapter, tran);
        }

        /// <summary>
        /// 根据[标准键值对]或[数据库参数]更新DataSet
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="dataset">待更新DataSet对象</param>
        /// <param name="dbTableName">更新到数据库的表名称</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        internal static int UpdateDataSet(this DbConnection conn, DbTransaction tran, DataSet dataset, string dbTableName, string commandString, KeyValuePair<string, object>[] parameters)
        {
            // Blank command text delegates to the table-name overload above, and parameters is not
            // used at all on that path.
            if (string.IsNullOrWhiteSpace(commandString))
            {
                return UpdateDataSet(conn, tran, dataset, dbTableName);
            }
            else
            {
                // With command text, the adapter is built from the caller's text and pairs, and
                // dbTableName is passed on unchanged; the first-table fallback of the other
                // overload is not applied here.
                DbDataAdapter adapter = DbUtil.CreateFullDataAdapter(conn, tran, true, commandString, parameters);
                return DbUtil.UpdateDataSet(dataset, dbTableName, adapter, tran);
            }
        }

        /// <summary>
        /// 根据[标准键值对]或[数据库参数]更新DataSet
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tran">事务对象,可能为空</param>
        /// <param name="dataset">待更新DataSet对象</param>
        /// <param name="dbTableName">更新到数据库的表名称</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        internal static int UpdateDataSet(this DbConnection conn, DbTransaction tran, DataSet dataset, string dbTableName, string commandString, DbParameter[] parameters)
        {
            // Same blank-text fallback as the key/value overload; the DbParameter array is ignored
            // on that path.
            if (string.IsNullOrWhiteSpace(commandString))
            {
                return UpdateDataSet(conn, tran, dataset, dbTableName);
            }
            else
            {
                // The DbParameter adapter is built from the caller's text, and dbTableName is
                // passed through unchanged.
                DbDataAdapter adapter = DbUtil.CreateFullDataAdapter(conn, tran, commandString, parameters);
                return DbUtil.UpdateDataSet(dataset, dbTableName, adapter, tran);
            }
        }

        #endregion UpdateDataSet // 同步更新DataSet数据集

        #region database // 数据库相关

        #region Execute // 执行命令

        #region ExecuteNonQuery // 执行增删改

        /// <summary>
        /// 标准键值对-执行增删改
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数列表</param>
        /// <returns>受影响行数</returns>
        public static int ExecuteNonQueryByKeyValuePairs(this DbConnection conn, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            int executeCount = 0;
            // The transaction is begun on conn, so conn must already be open. The using block
            // disposes the transaction on every exit: after Commit on success, or after Rollback
            // on failure.
            using (DbTransaction tran = conn.BeginTransaction())
            {
                try
                {
                    // A null or empty params array is replaced by a new empty array, so the
                    // internal overload never receives null.
                    if (parameters == null || parameters.Length == 0)
                        executeCount = conn.ExecuteNonQuery(tran, commandString, new KeyValuePair<string, object>[0]);
                    else
                        executeCount = conn.ExecuteNonQuery(tran, commandString, parameters);
                    // Commit comes before return, so a count is reported only for work that was
                    // committed.
                    tran.Commit();
                    return executeCount;
                }
                catch (Exception ex)
                {
                    // Any exception while building, running or committing the command rolls the
                    // transaction back before it is rethrown to the caller.
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 数据库参数-执行增删改
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns>受影响行数</returns>
        public static int ExecuteNonQueryByDbParameters(this DbConnection conn, string commandString, params DbParameter[] parameters)
        {
            int executeCount = 0;
            // Same pattern as the key/value method: begin on the open conn, run, commit, or roll
            // back and rethrow. A null or empty DbParameter array becomes an empty array before
            // the internal call.
            using (DbTransaction tran = conn.BeginTransaction())
            {
                try
                {
                    if (parameters == null || parameters.Length == 0)
                        executeCount = conn.ExecuteNonQuery(tran, commandString, new DbParameter[0]);
                    else
                        executeCount = conn.ExecuteNonQuery(tran, commandString, parameters);
                    tran.Commit();
                    return executeCount;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 根据[替换作为符串组件]执行增删改
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(按位置绑定到{0},{1}...)</param>
        /// <returns>受影响行数</returns>
        public static int ExecuteNonQuery(this DbConnection conn, string commandString, params object[] parameters)
        {
            // FormatParameters, an extension on conn, turns the text and positional values into
            // the text to run plus a pair array written to pairs. C# evaluates arguments left to
            // right, so pairs is assigned by the first argument before the second reads it. The
            // pairs then take the transactional key/value path.
            return conn.ExecuteNonQueryByKeyValuePairs(conn.FormatParameters(commandString, parameters, out var pairs), pairs);
        }

        #endregion ExecuteNonQuery // 执行增删改

        #region ExecuteScalar // 执行查询第一行第一列

        /// <summary>
        /// 标准键值对-查询第一行第一列
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数列表</param>
        /// <returns></returns>
        public static object ExecuteScalarByKeyValuePairs(this DbConnection conn, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            //未开启事务
            if (parameters == null || parameters.Length == 0)
                return conn.ExecuteScalar((DbTransaction)null, commandString, new KeyValuePair<string, object>[0]);
            else
                return conn.ExecuteScalar((DbTransaction)null, commandString, parameters);
        }

        /// <summary>
        /// 标准键值对-查询第一行第一列并根据类型T返回
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数列表</param>
        /// <typeparam name="T">返回值类型</typeparam>
        /// <returns></returns>
        public static T ExecuteScalarByKeyValuePairs<T>(this DbConnection conn, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // The untyped call runs the query with no transaction and returns the raw first-column
            // value.
            object scalar = conn.ExecuteScalarByKeyValuePairs(commandString, parameters);
            // A null result (no row) or DBNull (SQL NULL) yields default(T): 0 for int, null for
            // string. Any other value goes through Convert.ChangeType, so a long 42 with T = int
            // gives 42. The value must be convertible to T, or the conversion throws.
            if (scalar == Convert.DBNull || scalar == null)
                return default(T);
            else
                return (T)Convert.ChangeType(scalar, typeof(T));
        }

        /// <summary>
        /// 根据[替换作为符串组件]查询第一行第一列
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(按位置绑定到{0},{1}...)</param>
        /// <returns>返回查询操作的结果，即在结果集第一行第一列没有返回任何内容</returns>
        public static object ExecuteScalar(this DbConnection conn, string commandString, params object[] parameters)
        {
            // Positional form of the untyped scalar: FormatParameters supplies both the text and
            // the pairs, and the read runs with no transaction.
            return conn.ExecuteScalarByKeyValuePairs(conn.FormatParameters(commandString, parameters, out var pairs), pairs);
        }

        /// <summary>
        /// 根据[替换作为符串组件]查询第一行第一列并根据类型T返回
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(按位置绑定到{0},{1}...)</param>
        /// <typeparam name="T">返回值类型</typeparam>
        /// <returns>返回查询操作的结果，即在结果集第一行第一列没有返回任何内容</returns>
        public static T ExecuteScalar<T>(this DbConnection conn, string commandString, params object[] parameters)
        {
            // The positional conversion is the same as in ExecuteScalar, followed by the same
            // null/DBNull-to-default(T) rule as the typed key/value scalar.
            object scalar = conn.ExecuteScalarByKeyValuePairs(conn.FormatParameters(commandString, parameters, out var pairs), pairs);
            if (scalar == Convert.DBNull || scalar == null)
                return default(T);
            else
                return (T)Convert.ChangeType(scalar, typeof(T));
        }

        /// <summary>
        /// 数据库参数-查询第一行第一列
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <returns>返回查询操作的结果，即在结果集第一行第一列没有返回任何内容</returns>
        public static object ExecuteScalarByDbParameters(this DbConnection conn, string commandString, params DbParameter[] parameters)
        {
            // A null or empty DbParameter array is normalized to an empty array. The cast gives
            // null the DbTransaction type, so the call binds to the internal overload, and the
            // read runs with no transaction.
            if (parameters == null || parameters.Length == 0)
                return conn.ExecuteScalarByDbParameters((DbTransaction)null, commandString, new DbParameter[0]);
            else
                return conn.ExecuteScalarByDbParameters((DbTransaction)null, commandString, parameters);
        }

        /// <summary>
        /// 数据库参数-查询第一行第一列并根据类型T返回
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数(参数名称,参数值)</param>
        /// <typeparam name="T">返回的值类型</typeparam>
        /// <returns>返回查询操作的结果，即在结果集第一行第一列没有返回任何内容</returns>
        public static T ExecuteScalarByDbParameters<T>(this DbConnection conn, string commandString, params DbParameter[] parameters)
        {
            // Same mapping as the other typed scalars: null or DBNull gives default(T), for
            // example 0m for decimal; otherwise the value is converted with Convert.ChangeType.
            object scalar = conn.ExecuteScalarByDbParameters(commandString, parameters);
            if (scalar == Convert.DBNull || scalar == null)
                return default(T);
            else
                return (T)Convert.ChangeType(scalar, typeof(T));
        }

        #endregion ExecuteScalar // 执行查询第一行第一列

        #region ExecuteProcedure // 执行存储过程

        /// <summary>
        /// 标准键值对-执行存储过程
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="procedureName">存储过程名称</param>
        /// <param name="parameters">参数值数组 参见KeyValuePairHelper.CreateKeyValuePair</param>
        /// <returns>存储过程返回结果</returns>
        public static SortedList<string, object> ExecuteProcedureByKeyValuePairs(this DbConnection conn, string procedureName, params KeyValuePair<string, object>[] parameters)
        {
            // The procedure call runs in its own transaction begun on conn, which must be open,
            // and the result list is returned only after Commit.
            using (DbTransaction tran = conn.BeginTransaction())
            {
                try
                {
                    SortedList<string, object> result = null;
                    // A null or empty parameters array becomes an empty pair array before the
                    // internal call.
                    if (parameters == null || parameters.Length == 0)
                        result = conn.ExecuteProcedure(tran, procedureName, new KeyValuePair<string, object>[0]);
                    else
                        result = conn.ExecuteProcedure(tran, procedureName, parameters);
                    tran.Commit();
                    return result;
                }
                catch (Exception ex)
                {
                    // On any failure the transaction is rolled back and the exception rethrown, so
                    // no result list reaches the caller.
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 数据库参数-执行存储过程
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="procedureName">存储过程名称</param>
        /// <param name="parameters">参数值数组 参见KeyValuePairHelper.CreateKeyValuePair</param>
        /// <returns>存储过程返回结果</returns>
        public static SortedList<string, object> ExecuteProcedureByDbParameters(this DbConnection conn, string procedureName, params DbParameter[] parameters)
        {
            // DbParameter version of the transactional procedure call, with the same order: begin,
            // run, commit, or roll back and rethrow.
            using (DbTransaction tran = conn.BeginTransaction())
            {
                try
                {
                    SortedList<string, object> result = null;
                    // A null or empty DbParameter array becomes an empty array before the internal
                    // call.
                    if (parameters == null || parameters.Length == 0)
                        result = conn.ExecuteProcedure(tran, procedureName, new DbParameter[0]);
                    else
                        result = conn.ExecuteProcedure(tran, procedureName, parameters);
                    tran.Commit();
                    return result;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 根据[参数值数组]执行存储过程
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="procedureName">存储过程名称</param>
        /// <param name="parameters">参数值数组 参见KeyValuePairHelper.CreateKeyValuePair</param>
        /// <returns>存储过程返回结果</returns>
        public static SortedList<string, object> ExecuteProcedure(this DbConnection conn, string procedureName, params object[] parameters)
        {
            // Each element must be a boxed KeyValuePair<string, object>. The cast is an unboxing
            // conversion, so any other value throws InvalidCastException, and a null array makes
            // Array.ConvertAll throw ArgumentNullException. Unlike the other positional overloads,
            // this one does not use FormatParameters, and procedureName is passed on unchanged.
            return conn.ExecuteProcedureByKeyValuePairs(procedureName, Array.ConvertAll(parameters, p => (KeyValuePair<string, object>)p));
        }

        #endregion ExecuteProcedure // 执行存储过程

        #endregion Execute // 执行命令

        #region GetDataSetSchema // 根据命令文本生成架构

        /// <summary>
        /// 标准键值对-生成架构
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static DataSet GetDataSetSchemaByKeyValuePairs(this DbConnection conn, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Schema reads run with no transaction, and a null or empty pair array becomes an
            // empty one. The cast in the first branch binds null to the DbTransaction overload.
            if (parameters == null || parameters.Length == 0)
                return conn.GetDataSetSchema((DbTransaction)null, commandString, new KeyValuePair<string, object>[0]);
            else
                return conn.GetDataSetSchema(null, commandString, parameters);
        }

        /// <summary>
        /// 数据库参数-生成架构
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static DataSet GetDataSetSchemaByDbParameters(this DbConnection conn, string commandString, params DbParameter[] parameters)
        {
            // DbParameter schema read with no transaction; a null or empty array is normalized to
            // an empty array.
            if (parameters == null || parameters.Length == 0)
                return conn.GetDataSetSchema(null, commandString, new DbParameter[0]);
            else
                return conn.GetDataSetSchema(null, commandString, parameters);
        }

        /// <summary>
        /// 根据[替代字符串组件]生成架构
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static DataSet GetDataSetSchema(this DbConnection conn, string commandString, params object[] parameters)
        {
            // Positional form: FormatParameters yields the text and pairs, which then go through
            // the key/value schema read.
            return conn.GetDataSetSchemaByKeyValuePairs(conn.FormatParameters(commandString, parameters, out var pairs), pairs);
        }
        #endregion GetDataSetSchema // 根据命令文本生成架构

        #region GetCount // 获得total结果集行数

        /// <summary>
        /// 表或视图-根据过滤条件获得数据表行数
        /// </summary>
        /// <typeparam name="T">DataTable类型</typeparam>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="where">过滤条件</param>
        /// <returns></returns>
        public static int GetCount<T>(this DbConnection conn, string @where) where T : DataTable, new()
        {
            // DbUtil.BuildSelectCountSql builds the count query from the typed table T and the
            // filter. The where text becomes part of the SQL itself; no parameter values are bound
            // for it.
            string sqlstr = DbUtil.BuildSelectCountSql<T>(@where);
            // The call passes no positional values, yet it still goes through FormatParameters.
            // Because the result comes through ExecuteScalar<int>, a null result gives 0 and a
            // long or decimal count is converted to int by Convert.ChangeType.
            return conn.ExecuteScalar<int>(sqlstr);
        }

        /// <summary>
        /// 表或视图-根据过滤条件获得数据表行数
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="tableName">数据表名称</param>
        /// <param name="where">过滤条件</param>
        /// <returns></returns>
        public static int GetCount(this DbConnection conn, string tableName, string @where)
        {
            // Same count path, but with an explicit table name instead of the typed table T.
            string sqlstr = DbUtil.BuildSelectCountSql(tableName, @where);
            return conn.ExecuteScalar<int>(sqlstr);
        }

        #endregion GetCount // 获得total结果集行数

        #region GetDataSet // 根据命令文本生成DataSet数据集

        /// <summary>
        /// 标准键值对-查询数据集(多表)
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static DataSet GetDataSetByKeyValuePairs(this DbConnection conn, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Data set reads run with no transaction, and a null or empty pair array becomes an
            // empty array.
            if (parameters == null || parameters.Length == 0)
                return conn.GetDataSet((DbTransaction)null, commandString, new KeyValuePair<string, object>[0]);
            else
                return conn.GetDataSet(null, commandString, parameters);
        }

        /// <summary>
        /// 数据库参数-查询数据集(多表)
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static DataSet GetDataSetByDbParameters(this DbConnection conn, string commandString, params DbParameter[] parameters)
        {
            // DbParameter data set read with no transaction; a null or empty array is normalized
            // first.
            if (parameters == null || parameters.Length == 0)
                return conn.GetDataSet(null, commandString, new DbParameter[0]);
            else
                return conn.GetDataSet(null, commandString, parameters);
        }

        /// <summary>
        /// 根据[替换作为符串组件]查询数据集(多表)
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static DataSet GetDataSet(this DbConnection conn, string commandString, params object[] parameters)
        {
            // Positional data set read: FormatParameters supplies the text and pairs for the
            // key/value read.
            return conn.GetDataSetByKeyValuePairs(conn.FormatParameters(commandString, parameters, out var pairs), pairs);
        }
        #endregion GetDataSet // 根据命令文本生成DataSet数据集

        #region GetDataTable // 获取数据表

        /// <summary>
        /// 标准键值对-获取DataTable
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static DataTable GetDataTableByKeyValuePairs(this DbConnection conn, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Only the first table of the filled set is returned, so any further result sets are
            // dropped. A set with no tables makes Tables[0] throw.
            DataSet dataset = conn.GetDataSetByKeyValuePairs(commandString, parameters);
            return dataset.Tables[0];
        }

        /// <summary>
        /// 标准键值对-获取类型T的DataTable
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数</param>
        /// <typeparam name="T">数据表类型</typeparam>
        /// <returns></returns>
        public static T GetDataTableByKeyValuePairs<T>(this DbConnection conn, string commandString, params KeyValuePair<string, object>[] parameters) where T : DataTable, new()
        {
            // The new T supplies the typed table's own columns. Merge then copies in the rows of
            // the untyped result and adds any result columns that T lacks, so the returned table
            // holds at least the query's columns.
            T dataTable = new T();
            dataTable.Merge(conn.GetDataTableByKeyValuePairs(commandString, parameters));
            return dataTable;
        }

        /// <summary>
        /// 数据库参数-获取DataTable
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static DataTable GetDataTableByDbParameters(this DbConnection conn, string commandString, params DbParameter[] parameters)
        {
            // Returns the first table of a DbParameter read; any further result sets are dropped
            // here too.
            DataSet dataset = conn.GetDataSetByDbParameters(commandString, parameters);
            return dataset.Tables[0];
        }

        /// <summary>
        /// 数据库参数-获取类型T的DataTable
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数</param>
        /// <typeparam name="T">数据表类型</typeparam>
        /// <returns></returns>
        public static T GetDataTableByDbParameters<T>(this DbConnection conn, string commandString, params DbParameter[] parameters) where T : DataTable, new()
        {
            // Builds the typed copy by merging the DbParameter result into a new T, with the same
            // column handling as the key/value version.
            T dataTable = new T();
            dataTable.Merge(conn.GetDataTableByDbParameters(commandString, parameters));
            return dataTable;
        }

        /// <summary>
        /// 根据[替换作为符串组件]获取DataTable
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数(按位置绑定到{0},{1}...)</param>
        /// <returns></returns>
        public static DataTable GetDataTable(this DbConnection conn, string commandString, params object[] parameters)
        {
            // Positional read: returns the first table of the set produced by the positional
            // GetDataSet.
            DataSet dataset = conn.GetDataSet(commandString, parameters);
            return dataset.Tables[0];
        }

        /// <summary>
        /// 根据[替换作为符串组件]获取类型T的DataTable
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数(按位置绑定到{0},{1}...)</param>
        /// <typeparam name="T">数据表类型</typeparam>
        /// <returns></returns>
        public static T GetDataTable<T>(this DbConnection conn, string commandString, params object[] parameters) where T : DataTable, new()
        {
            // Merges the positional result into a new T, as the other typed table readers do.
            T dataTable = new T();
            dataTable.Merge(conn.GetDataTable(commandString, parameters));
            return dataTable;
        }

        /// <summary>
        /// 自定义DataSet
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="p1">
        /// 第一个DataTable
        /// Item1-表名称，Item2-命令字符串，Item3-命令参数
        /// </param>
        /// <param name="parameters">
        /// 其余DataTable
        /// Item1-表名称，Item2-命令字符串，Item3-命令参数
        /// </param>
        /// <typeparam name="T">自定义数据集类型</typeparam>
        /// <returns></returns>
        public static T GetDataSet<T>(this DbConnection conn, Tuple<string, string, KeyValuePair<string, object>[]> p1, params Tuple<string, string, KeyValuePair<string, object>>[] parameters) where T : DataSet, new()
        {
            // T may be a typed DataSet that already defines tables, and the lookups below reuse a
            // table of the requested name when T has one.
            T dataSet = new T();
            DataTable dataTable;
            try
            {
                // The name indexer returns null when no table has that name, and ?? then adds a
                // new empty table. The catch also adds a table when the indexer throws, for
                // example on a null name.
                dataTable = dataSet.Tables[p1.Item1] ?? dataSet.Tables.Add();
            }
            catch { dataTable = dataSet.Tables.Add(); }
            // The found or new table is given the requested name before it is filled, so a newly
            // added table with a default name takes Item1.
            dataTable.TableName = p1.Item1;
            // The first tuple's Item3 is a whole pair array, so the first query may take any
            // number of parameters. Its first result table is merged into the set's table, and
            // missing columns are added.
            dataTable.Merge(conn.GetDataTableByKeyValuePairs(p1.Item2, p1.Item3));
            dataSet.Merge(dataTable);

            #region 其他数据表

            // The further tuples are optional; with a null or empty array the set comes back with
            // only the first table filled.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (Tuple<string, string, KeyValuePair<string, object>> item in parameters)
                {
                    try
                    {
                        // The same reuse-or-add rule applies to each extra tuple. A table found or
                        // added here already belongs to dataSet, so no separate merge into the set
                        // follows.
                        dataTable = dataSet.Tables[item.Item1] ?? dataSet.Tables.Add();
                    }
                    catch { dataTable = dataSet.Tables.Add(); }
                    dataTable.TableName = item.Item1;
                    // Each extra tuple carries a single KeyValuePair rather than an array, so it
                    // is wrapped in a one-element array. Every extra query therefore runs with
                    // exactly one parameter, and with no transaction.
                    dataTable.Merge(conn.GetDataTableByKeyValuePairs(item.Item2, new KeyValuePair<string, object>[] { item.Item3 }));
                }
            }

            #endregion 其他数据表

            // The set holds one table per distinct Item1 name, filled in tuple order. A tuple that
            // repeats a name merges its rows into the same table again.
            return dataSet;
        }

        /// <summary>
        /// 自定义DataSet
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="p1">
        /// 第一个DataTable
        /// Item1-表名称，Item2-命令字符串，Item3-命令参数
        /// </param>
        /// <param name="parameters">
        /// 其余DataTable
        /// Item1-表名称，Item2-命令字符串，Item3-命令参数
        /// </param>
        /// <typeparam name="T">自定义数据集类型</typeparam>
        /// <returns></returns>
        public static T GetDataSet<T>(this DbConnection conn, Tuple<string, string, DbParameter[]> p1, params Tuple<string, string, DbParameter>[] parameters) where T : DataSet, new()
        {
            // DbParameter version of the custom data set builder; the table lookup, fallback add
            // and renaming follow the key/value version.
            T dataSet = new T();
            DataTable dataTable;
            try
            {
                dataTable = dataSet.Tables[p1.Item1] ?? dataSet.Tables.Add();
            }
            catch { dataTable = dataSet.Tables.Add(); }
            dataTable.TableName = p1.Item1;
            // The first tuple's Item3 is a DbParameter array and is passed as given, so the first
            // query may take any number of parameters.
            dataTable.Merge(conn.GetDataTableByDbParameters(p1.Item2, p1.Item3));
            dataSet.Merge(dataTable);

            #region 其他数据表

            // With a null or empty array of extra tuples, only the first table is filled.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (Tuple<string, string, DbParameter> item in parameters)
                {
                    try
                    {
                        dataTable = dataSet.Tables[item.Item1] ?? dataSet.Tables.Add();
                    }
                    catch { dataTable = dataSet.Tables.Add(); }
                    dataTable.TableName = item.Item1;
                    // Each extra tuple holds one DbParameter, wrapped in a one-element array, so
                    // each extra query runs with exactly one parameter.
                    dataTable.Merge(conn.GetDataTableByDbParameters(item.Item2, new DbParameter[] { item.Item3 }));
                }
            }

            #endregion 其他数据表

            // Tables are named by Item1 and filled in tuple order; a repeated name reuses and
            // refills the same table.
            return dataSet;
        }

        #endregion GetDataTable // 获取数据表

        #region GetDataRow // 获取行

        /// <summary>
        /// 标准键值对-查询DataRow
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="allowNull">是否允许为空</param>
        /// <param name="allowMultiRow">是否允许多行</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数"</param>
        /// <returns></returns>
        public static DataRow GetDataRowByKeyValuePairs(this DbConnection conn, bool allowNull, bool allowMultiRow, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            try
            {
                // The whole result is loaded into a table before the checks, so the row count is
                // known before any row is returned.
                DataTable dt = conn.GetDataTableByKeyValuePairs(commandString, parameters);
                // With allowNull false, an empty result throws; with allowNull true, it returns
                // null below.
                if (!allowNull && dt.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                // With allowMultiRow false, two or more rows throw; with it true, the first row is
                // returned and the rest are ignored. With allowNull true and allowMultiRow false:
                // 0 rows give null, 1 row gives that row, and 3 rows give an exception.
                if (!allowMultiRow && dt.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");
                return dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 标准键值对-查询DataRow
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="allowNull">是否允许为空</param>
        /// <param name="allowMultiRow">是否允许多行</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数"</param>
        /// <typeparam name="T">DataTable类型</typeparam>
        /// <typeparam name="R">DataRow类型</typeparam>
        /// <returns></returns>
        public static R GetDataRowByKeyValuePairs<T, R>(this DbConnection conn, bool allowNull, bool allowMultiRow, string commandString, params KeyValuePair<string, object>[] parameters)
            where T : DataTable, new()
            where R : DataRow
        {
            try
            {
                // The rows come from a new T filled by merge, so they have T's row type. The cast
                // to R in the return throws InvalidCastException unless R matches that row type.
                T dt = conn.GetDataTableByKeyValuePairs<T>(commandString, parameters);
                if (!allowNull && dt.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dt.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");
                // R is constrained to DataRow, a reference type, so default(R) here is null.
                return dt.Rows.Count > 0 ? (R)dt.Rows[0] : default(R);
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 数据库参数-查询DataRow
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="allowNull">是否允许为空</param>
        /// <param name="allowMultiRow">是否允许多行</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static DataRow GetDataRowByDbParameters(this DbConnection conn, bool allowNull, bool allowMultiRow, string commandString, params DbParameter[] parameters)
        {
            try
            {
                // DbParameter form of the row read: the same empty and multi-row checks, then the
                // first row or null.
                DataTable dt = conn.GetDataTableByDbParameters(commandString, parameters);
                if (!allowNull && dt.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dt.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");
                return dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 数据库参数-查询DataRow
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="allowNull">是否允许为空</param>
        /// <param name="allowMultiRow">是否允许多行</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数</param>
        /// <typeparam name="T">DataTable类型</typeparam>
        /// <typeparam name="R">DataRow类型</typeparam>
        /// <returns></returns>
        public static R GetDataRowByDbParameters<T, R>(this DbConnection conn, bool allowNull, bool allowMultiRow, string commandString, params DbParameter[] parameters)
            where T : DataTable, new()
            where R : DataRow
        {
            try
            {
                // DbParameter typed row read: the rows come from a new T, so R must match T's row
                // type for the cast below to succeed.
                T dt = conn.GetDataTableByDbParameters<T>(commandString, parameters);
                if (!allowNull && dt.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dt.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");
                return dt.Rows.Count > 0 ? (R)dt.Rows[0] : default(R);
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 根据[替换作为符串组件]查询DataRow
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="allowNull">是否允许为空</param>
        /// <param name="allowMultiRow">是否允许多行</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数(按位置绑定到{0},{1}...)</param>
        /// <returns></returns>
        public static DataRow GetDataRow(this DbConnection conn, bool allowNull, bool allowMultiRow, string commandString, params object[] parameters)
        {
            try
            {
                // Positional row read: FormatParameters runs inside GetDataTable, then the same
                // empty and multi-row checks follow.
                DataTable dt = conn.GetDataTable(commandString, parameters);
                if (!allowNull && dt.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dt.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");
                return dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 根据[替换作为符串组件]查询DataRow
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="allowNull">是否允许为空</param>
        /// <param name="allowMultiRow">是否允许多行</param>
        /// <param name="commandString">命令字符串</param>
        /// <param name="parameters">命令参数(按位置绑定到{0},{1}...)</param>
        /// <typeparam name="T">DataTable类型</typeparam>
        /// <typeparam name="R">DataRow类型</typeparam>
        /// <returns></returns>
        public static R GetDataRow<T, R>(this DbConnection conn, bool allowNull, bool allowMultiRow, string commandString, params object[] parameters)
            where T : DataTable, new()
            where R : DataRow
        {
            try
            {
                // Positional typed row read; R must match the row type of T, as in the other typed
                // row readers.
                T dt = conn.GetDataTable<T>(commandString, parameters);
                if (!allowNull && dt.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dt.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");
                return dt.Rows.Count > 0 ? (R)dt.Rows[0] : default(R);
            }
            catch (Exception ex) { throw ex; }
        }

        #endregion GetDataRow // 获取行

        #region GetParametersByKeyVauePairs // 根据命令文本获取数据库参数列表

        /// <summary>
        /// 根据[KeyValuePair - 标准键值对]或[命令文本]获取数据库参数列表
        /// </summary>
        /// <param name="conn">数据库连接对象</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令参数</param>
        /// <returns></returns>
        public static SortedList<string, Type> GetParametersByKeyVauePairs(this DbConnection conn, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Passes a null transaction. With no pairs, the names come from parsing the text and
            // every name maps to typeof(string).
            return conn.GetDbParamtersByCommandString(null, commandString, parameters);
        }

        #endregion GetParametersByKeyVauePairs // 根据命令文本获取数据库参数列表

        #region UpdateDataSet // 更新DataSet数据集

        /// <summary>
        /// 更新DataSet
        /// </summary>
        /// <param name="conn">数据库连接操作对象</param>
        /// <param name="dataset">要更新的非空数据集。如果数据集存在未提交的新记录(RowState为Added)，会向对应表插入记录</param>
        /// <param name="dbTableName">指定数据源中用于生成SQL语句的表名称，如果为空，将直接使用数据集中的第一张表进行更新</param>
        /// <returns>受影响的行数</returns>
        public static int UpdateDataSet(this DbConnection conn, DataSet dataset, string dbTableName)
        {
            int updateCount = 0;
            // The update runs in a transaction begun on conn, which must be open, so all changes
            // are committed together or rolled back together on any exception.
            using (DbTransaction tran = conn.BeginTransaction())
            {
                try
                {
                    // Takes the table-name path: a blank dbTableName means the first table's name,
                    // and the adapter selects that table through C_TABLESELECT.
                    updateCount = conn.UpdateDataSet(tran, dataset, dbTableName);
                    tran.Commit();
                    return updateCount;
                }
                catch (Exception ex)
                {
                    // Rollback undoes, in the database, any rows the adapter already wrote in this
                    // transaction before the exception is rethrown.
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 根据[标准键值对]或[数据库参数]更新DataSet
        /// </summary>
        /// <param name="conn">数据库连接操作对象</param>
        /// <param name="dataset">要更新的非空数据集。如果数据集存在未提交的新记录(RowState为Added)，会向对应表插入记录</param>
        /// <param name="dbTableName">指定数据源中用于生成SQL语句的表名称，如果为空，将直接使用数据集中的第一张表进行更新</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">参数</param>
        /// <returns>受影响的行数</returns>
        public static int UpdateDataSetByKeyValuePairs(this DbConnection conn, DataSet dataset, string dbTableName, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            int updateCount = 0;
            // Same begin, commit, or roll back and rethrow order as the plain DataSet update.
            using (DbTransaction tran = conn.BeginTransaction())
            {
                try
                {
                    // A null or empty pair array becomes an empty array. A blank commandString
                    // still falls back to the table-name path inside the internal overload.
                    if (parameters == null || parameters.Length == 0)
                        updateCount = conn.UpdateDataSet(tran, dataset, dbTableName, commandString, new KeyValuePair<string, object>[0]);
                    else
                        updateCount = conn.UpdateDataSet(tran, dataset, dbTableName, commandString, parameters);
                    tran.Commit();
                    return updateCount;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 根据[标准键值对]或[数据库参数]更新DataSet
        /// </summary>
        /// <param name="conn">数据库连接操作对象</param>
        /// <param name="dataset">要更新的非空数据集。如果数据集存在未提交的新记录(RowState为Added)，会向对应表插入记录</param>
        /// <param name="dbTableName">指定数据源中用于生成SQL语句的表名称，如果为空，将直接使用数据集中的第一张表进行更新</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">参数</param>
        /// <returns>受影响的行数</returns>
        public static int UpdateDataSetByDbParameters(this DbConnection conn, DataSet dataset, string dbTableName, string commandString, params DbParameter[] parameters)
        {
            int updateCount = 0;
            // DbParameter version with the same transaction order and the same blank-text
            // fallback.
            using (DbTransaction tran = conn.BeginTransaction())
            {
                try
                {
                    // A null or empty DbParameter array is normalized to an empty array before the
                    // internal update.
                    if (parameters == null || parameters.Length == 0)
                        updateCount = conn.UpdateDataSet(tran, dataset, dbTableName, commandString, new DbParameter[0]);
                    else
                        updateCount = conn.UpdateDataSet(tran, dataset, dbTableName, commandString, parameters);
                    tran.Commit();
                    return updateCount;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 根据[替代字符串组件]更新DataSet
        /// </summary>
        /// <param name="conn">数据库连接操作对象</param>
        /// <param name="dataset">要更新的非空数据集。如果数据集存在未提交的新记录(RowState为Added)，会向对应表插入记录</param>
        /// <param name="dbTableName">指定数据源中用于生成SQL语句的表名称，如果为空，将直接使用数据集中的第一张表进行更新</param>
        /// <param name="commandstring">命令文本</param>
        /// <param name="parameters">按位置绑定到{0},{1}...的参数</param>
        /// <returns>受影响的行数</returns>
        public static int UpdateDataSet(this DbConnection conn, DataSet dataset, string dbTableName, string commandstring, params object[] parameters)
        {
            // Positional update: FormatParameters converts commandstring and the values into text
            // and pairs, which then take the transactional key/value update.
            return conn.UpdateDataSetByKeyValuePairs(dataset, dbTableName, conn.FormatParameters(commandstring, parameters, out var pairs), pairs);
        }

        #endregion UpdateDataSet // 更新DataSet数据集

        #region UpdateDataTable // 更新DataTable数据集

        /// <summary>
        /// 根据[数据表非空]更新数据表
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="table">待更新DataTable</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <returns></returns>
        public static int UpdateDataTable(this DbConnection conn, DataTable table, string dbTableName)
        {
            // The table is copied into a new DataSet so the DataSet update path can be reused.
            // Rows keep their RowState through Merge, so Added rows are still inserted.
            DataSet dataset = new DataSet();
            dataset.Merge(table);
            // The copy is renamed to dbTableName so the set's table name matches the name given to
            // the update. The caller's own table keeps its name.
            dataset.Tables[0].TableName = dbTableName;
            return conn.UpdateDataSet(dataset, dbTableName);
        }

        /// <summary>
        /// 根据[标准键值对]或[数据库参数]更新数据表
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="table">待更新DataTable</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令文本参数</param>
        /// <returns></returns>
        public static int UpdateDataTableByKeyValuePairs(this DbConnection conn, DataTable table, string dbTableName, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Same copy-and-rename as UpdateDataTable, after which the key/value update runs with
            // the caller's text and pairs.
            DataSet dataset = new DataSet();
            dataset.Merge(table);
            dataset.Tables[0].TableName = dbTableName;
            return conn.UpdateDataSetByKeyValuePairs(dataset, dbTableName, commandString, parameters);
        }

        /// <summary>
        /// 根据[标准键值对]或[数据库参数]更新数据表
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="table">待更新DataTable</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令文本参数</param>
        /// <returns></returns>
        public static int UpdateDataTableByDbParameters(this DbConnection conn, DataTable table, string dbTableName, string commandString, params DbParameter[] parameters)
        {
            // Same copy-and-rename, followed by the DbParameter update.
            DataSet dataset = new DataSet();
            dataset.Merge(table);
            dataset.Tables[0].TableName = dbTableName;
            return conn.UpdateDataSetByDbParameters(dataset, dbTableName, commandString, parameters);
        }

        /// <summary>
        /// 根据[替代字符串组件]更新数据表
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="table">待更新DataTable</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">按位置绑定到{0},{1}...的参数</param>
        /// <returns></returns>
        public static int UpdateDataTable(this DbConnection conn, DataTable table, string dbTableName, string commandString, params object[] parameters)
        {
            // Positional form: the text and values become pairs through FormatParameters and go to
            // the key/value table update.
            return conn.UpdateDataTableByKeyValuePairs(table, dbTableName, conn.FormatParameters(commandString, parameters, out var pairs), pairs);
        }

        #endregion UpdateDataTable // 更新DataTable数据集

        #region UpdateRow // 更新行

        #region UpdateRow // 根据[数据行非空]更新行

        /// <summary>
        /// 更新行
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="datarow">要更新的数据行，如果RowState为Added也会更新至数据库</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <returns></returns>
        public static int UpdateRow(this DbConnection conn, DataRow datarow, string dbTableName)
        {
            // A null row is rejected up front with a NullReferenceException that names the method,
            // before any transaction is begun.
            if (datarow == null)
                throw new NullReferenceException("Method: UpdateRow datarow parameter is null. Type is DataRow. ");
            DataSet dataset = new DataSet();
            // Merging a one-row array copies the row's table schema and the row itself into the
            // new set, keeping its RowState.
            dataset.Merge(new DataRow[] { datarow });
            // The single table in the new set takes dbTableName, so its name matches the name
            // passed to the update.
            dataset.Tables[0].TableName = dbTableName;
            return conn.UpdateDataSet(dataset, dbTableName);
        }

        #endregion UpdateRow // 根据[数据行非空]更新行

        #region UpdateRowByKeyValuePairs // 根据[标准键值对]更新单行

        #region UpdateRowByKeyValuePairs // ER050

        /// <summary>
        /// 更新行
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="datarow">要更新的数据行，如果RowState为Added也会更新至数据库</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令文本参数</param>
        /// <returns></returns>
        public static int UpdateRowByKeyValuePairs(this DbConnection conn, DataRow datarow, string dbTableName, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Same null guard. The row then takes the key/value update path with commandString,
            // where blank text falls back to a select of the whole table.
            if (datarow == null)
                throw new NullReferenceException("Method: UpdateRowByKeyValuePairs datarow parameter is null. Type is DataRow. ");
            DataSet dataset = new DataSet();
            dataset.Merge(new DataRow[] { datarow });
            dataset.Tables[0].TableName = dbTableName;
            return conn.UpdateDataSetByKeyValuePairs(dataset, dbTableName, commandString, parameters);
        }

        #endregion UpdateRowByKeyValuePairs // ER050

        #region UpdateRowByDbParameters // 根据[数据库参数]更新单行

        /// <summary>
        /// 更新行
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="datarow">要更新的数据行，如果RowState为Added也会更新至数据库</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令文本参数</param>
        /// <returns></returns>
        public static int UpdateRowByDbParameters(this DbConnection conn, DataRow datarow, string dbTableName, string commandString, params DbParameter[] parameters)
        {
            // Same null guard and single-row copy, followed by the DbParameter update.
            if (datarow == null)
                throw new NullReferenceException("Method: UpdateRowByDbParameters datarow parameter is null. Type is DataRow. ");
            DataSet dataset = new DataSet();
            dataset.Merge(new DataRow[] { datarow });
            dataset.Tables[0].TableName = dbTableName;
            return conn.UpdateDataSetByDbParameters(dataset, dbTableName, commandString, parameters);
        }

        #endregion UpdateRowByDbParameters // 根据[数据库参数]更新单行

        #region UpdateRowByFormatString // 根据[替代字符串组件]更新单行

        /// <summary>
        /// 更新行
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="datarow">要更新的数据行，如果RowState为Added也会更新至数据库</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">按位置绑定到{0},{1}...的参数</param>
        /// <returns></returns>
        public static int UpdateRow(this DbConnection conn, DataRow datarow, string dbTableName, string commandString, params object[] parameters)
        {
            // FormatParameters runs before the null check in UpdateRowByKeyValuePairs, so the
            // command text is converted first and a null row still throws there.
            return conn.UpdateRowByKeyValuePairs(datarow, dbTableName, conn.FormatParameters(commandString, parameters, out var pairs), pairs);
        }

        #endregion UpdateRowByFormatString // 根据[替代字符串组件]更新单行
        #endregion UpdateRowByKeyValuePairs // 根据[标准键值对]更新单行

        #endregion UpdateRow // 更新行

        #region UpdateRows // 更新行集

        #region UpdateRows // 根据[DataRow非空]更新行集

        /// <summary>
        /// 更新行集
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="datarows">要更新的数据行，如果RowState为Added也会更新至数据库</param>
        /// <returns></returns>
        public static int UpdateRows(this DbConnection conn, string dbTableName, params DataRow[] datarows)
        {
            // A null array throws; an empty array returns 0 below without touching the database or
            // beginning a transaction.
            if (datarows == null)
                throw new NullReferenceException("Method: UpdateRows datarows parameter is null. Type is DataRow[]. ");
            int rowCount = datarows.Length;
            if (rowCount == 0)
                return 0;
            else
            {
                DataSet dataset = new DataSet();
                // All the rows are merged into one new set, where rows from the same source table
                // share one table, and the first table is then renamed to dbTableName.
                dataset.Merge(datarows);
                dataset.Tables[0].TableName = dbTableName;
                return conn.UpdateDataSet(dataset, dbTableName);
            }
        }

        #endregion UpdateRows // 根据[DataRow非空]更新行集

        #region UpdateRowsByKeyValuePairs // 根据[标准键值对]更新多行

        /// <summary>
        /// 更新行集
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="dataRows">要更新的数据行，如果RowState为Added也会更新至数据库</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令文本参数</param>
        /// <returns></returns>
        public static int UpdateRowsByKeyValuePairs(this DbConnection conn, DataRow[] dataRows, string dbTableName, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Same null and empty-array guards as UpdateRows, followed by the key/value update
            // with the caller's text.
            if (dataRows == null)
                throw new NullReferenceException("Method: UpdateRowsByKeyValuePairs datarows parameter is null. Type is DataRow[]. ");
            int rowCount = dataRows.Length;
            if (rowCount == 0)
                return 0;
            else
            {
                DataSet dataset = new DataSet();
                dataset.Merge(dataRows);
                dataset.Tables[0].TableName = dbTableName;
                return conn.UpdateDataSetByKeyValuePairs(dataset, dbTableName, commandString, parameters);
            }
        }

        #endregion UpdateRowsByKeyValuePairs // 根据[标准键值对]更新多行

        #region UpdateRowsByDbParameters // 根据[数据库参数]更新多行

        /// <summary>
        /// 更新行集
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="dataRows">要更新的数据行，如果RowState为Added也会更新至数据库</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">命令文本参数</param>
        /// <returns></returns>
        public static int UpdateRowsByDbParameters(this DbConnection conn, DataRow[] dataRows, string dbTableName, string commandString, params DbParameter[] parameters)
        {
            // Same guards, followed by the DbParameter update.
            if (dataRows == null)
                throw new NullReferenceException("Method: UpdateRowsByDbParameters datarows parameter is null. Type is DataRow[]. ");
            int rowCount = dataRows.Length;
            if (rowCount == 0)
                return 0;
            else
            {
                DataSet dataset = new DataSet();
                dataset.Merge(dataRows);
                dataset.Tables[0].TableName = dbTableName;
                return conn.UpdateDataSetByDbParameters(dataset, dbTableName, commandString, parameters);
            }
        }

        #endregion UpdateRowsByDbParameters // 根据[数据库参数]更新多行

        #region UpdateRows // 根据[替代字符串组件]更新多行

        /// <summary>
        /// 更新行集
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="dataRows">要更新的数据行，如果RowState为Added也会更新至数据库</param>
        /// <param name="dbTableName">数据库目标表名</param>
        /// <param name="commandString">命令文本</param>
        /// <param name="parameters">按位置绑定到{0},{1}...的参数</param>
        /// <returns></returns>
        public static int UpdateRows(this DbConnection conn, DataRow[] dataRows, string dbTableName, string commandString, params object[] parameters)
        {
            // Positional form: the text and values become pairs through FormatParameters, then go
            // to the key/value multi-row update with its null and empty guards.
            return conn.UpdateRowsByKeyValuePairs(dataRows, dbTableName, conn.FormatParameters(commandString, parameters, out var pairs), pairs);
        }

        #endregion UpdateRows // 根据[替代字符串组件]更新多行

        #endregion UpdateRows // 更新行集

        #endregion database // 数据库相关

        #endregion Public Methods // 公共方法
    }
}
