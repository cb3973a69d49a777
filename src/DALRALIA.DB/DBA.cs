/*
 * Wraps an IDBAccess accessor in a facade that runs SQL commands, stored procedures, queries,
 * schema reads, data-set updates and asynchronous queries, mostly by forwarding each call to that
 * accessor. Static members hold process-wide defaults and pick an instance: FromDb and Default
 * resolve a connection-string name through DBAccessorCache and fall back to its Get(0) entry when
 * the lookup fails. Each operation comes in up to three forms: KeyValuePair name/value pairs,
 * DbParameter objects, or a plain object array that DbUtil.FormatParameters turns into a rewritten
 * command plus pairs, using this database's ParameterChar. Writes and procedures run inside a
 * DBTransactionScope that commits on success and rolls back on any exception, except when
 * DBFactory.WcfEnabled is set, in which case they are forwarded with no scope. Scalar, query,
 * schema, paging, row and asynchronous reads never open a scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using System.Text;

namespace DALRALIA.DB
{
    /// <summary>
    /// Instance members are thin forwarders to dbAccess. They add only parameter normalisation,
    /// optional transaction wrapping, row-count checks and typed conversion. Static members hold
    /// the process-wide defaults and choose which cached instance callers receive.
    /// </summary>
    public class DBA
    {
        /// <summary>
        /// Process-wide backing field shared by every instance. Null or empty means no default has
        /// been chosen yet, and the getter fills it on demand.
        /// </summary>
        static string _defaultDbName;
        /// <summary>
        /// 默认数据源
        /// </summary>
        public static string DefaultDbName
        {
            get
            {
                // A null or empty value triggers the lazy read, so assigning null or an empty
                // string does not clear the default: the next get reloads
                // DBConnectionStrings.DefaultConnStrName. GetDba, DftDbType, Default and the
                // parameterless GetAllTableNames all depend on this value.
                if (string.IsNullOrEmpty(_defaultDbName))
                    _defaultDbName = DBConnectionStrings.DefaultConnStrName;

                return _defaultDbName;
            }
            set
            {
                // The comparison only skips a redundant write; assigning an equal value or a new
                // one leaves the field with the same content either way.
                if (_defaultDbName != value)
                    _defaultDbName = value;
            }
        }

        static string _defaultSchemaName;
        /// <summary>
        /// 默认数据模式名
        /// </summary>
        public static string DefaultSchemaName
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultSchemaName))
                {
                    // The fallback is written into the field, so it sticks. For example, read the
                    // schema while DefaultDbName is "A", then set DefaultDbName to "B":
                    // DefaultSchemaName still returns "A" until it is set explicitly or reset to
                    // null or empty.
                    _defaultSchemaName = DefaultDbName;
                }
                return _defaultSchemaName;
            }
            set
            {
                _defaultSchemaName = value;
            }
        }

        /// <summary>
        /// Process-wide flag, false until assigned through AlterCurrentSchema, and shared by every
        /// instance like the other static settings.
        /// </summary>
        static bool _alter_current_schema = false;
        public static bool AlterCurrentSchema
        {
            get
            {
                return _alter_current_schema;
            }
            set
            {
                _alter_current_schema = value;
            }
        }

        /// <summary>
        /// The accessor that every instance member delegates to. It is assigned only in the
        /// constructor, so an instance stays bound to one connection-string name for its life, and
        /// that name keys every transaction scope the instance opens.
        /// </summary>
        private IDBAccess dbAccess;

        /// <summary>
        /// 当前数据库的参数前缀字符
        /// </summary>
        public char ParameterChar
        {
            // Read by every object[] overload, which hands it to DbUtil.FormatParameters so that
            // the rewritten command and the pair names use the prefix this database expects.
            get { return this.dbAccess.ParameterChar; }
        }

        /// <summary>
        /// 当前数据库类型
        /// </summary>
        public DBType DbType
        {
            // Comes from the accessor, not from configuration, so two instances for different
            // connection names can report different database types.
            get { return this.dbAccess.DatabaseType; }
        }

        /// <summary>
        /// Shared resolver behind FromDb. A failed named lookup never reaches the caller as an
        /// error, because each failure path inside the try ends in DBAccessorCache.Get(0).
        /// </summary>
        private static DBA GetDba(string connStrName)
        {
            DBA rtnDba = null;
            try
            {
                // An empty or null name goes straight to the default name. Whatever the cache
                // returns for it, even null, is returned as it is; Get(0) is tried only if that
                // lookup throws.
                if (string.IsNullOrEmpty(connStrName))
                    return DBAccessorCache.Get(DefaultDbName);

                rtnDba = DBAccessorCache.Get(connStrName);
                // A named lookup that finds nothing falls back to the Get(0) entry rather than
                // failing, so an unknown name quietly yields that instance. For example,
                // FromDb("NoSuchName") returns DBAccessorCache.Get(0) when the cache holds no such
                // entry.
                if (rtnDba == null)
                {
                    rtnDba = DBAccessorCache.Get(0);
                }
                return rtnDba;
            }
            catch
            {
                // Any exception from either lookup is swallowed and answered with Get(0). An
                // exception thrown by Get(0) itself here escapes, because this call sits outside
                // the try.
                return DBAccessorCache.Get(0);
            }
        }

        /// <summary>
        /// 获得对特定数据库的访问器
        /// </summary>

        public static DBA FromDb(string dbConnStringName = "")
        {
            // The default argument is the empty string, so FromDb() resolves DefaultDbName. Pass a
            // connection-string name to select another cached instance.
            return GetDba(dbConnStringName);
        }

        public static DBType DftDbType
        {
            get
            {
                try
                {
                    // If the cache returns null for the default name, reading DbType throws a
                    // NullReferenceException. The catch turns that into a read from the Get(0)
                    // instance instead.
                    return DBAccessorCache.Get(DefaultDbName).DbType;
                }
                catch
                {
                    return DBAccessorCache.Get(0).DbType;
                }
            }
        }

        /// <summary>
        ///当前数据库操作 
        /// </summary>

        public static DBA Default
        {
            get
            {
                try
                {
                    // Unlike DftDbType, nothing is dereferenced here, so a null from the cache is
                    // returned to the caller. Only an exception from the lookup falls back to
                    // Get(0).
                    return DBAccessorCache.Get(DefaultDbName);
                }
                catch
                {
                    return DBAccessorCache.Get(0);
                }

            }
        }

        /// <summary>
        /// 获得数据库连接字符串配置项名称
        /// </summary>

        public string ConnectionStringName
        {
            // Every DBTransactionScope below is constructed with this name, so the transactions
            // opened through one instance are tied to that instance's connection configuration.
            get { return this.dbAccess.DbConnectionStringName; }
        }

        /// <summary>
        /// [内部调用]使用一个特定的IDBAccess实例化一个操作器对象 
        /// </summary>
        /// <param name="dbOp">数据库访问器</param>
        public DBA(IDBAccess dbOp)
        {
            // The accessor is stored without a check. A null dbOp only surfaces as a
            // NullReferenceException on the first member that forwards to it.
            this.dbAccess = dbOp;
        }

        #region 服务器信息

        /// <summary>
        /// 获取服务器时间
        /// </summary>
        public DateTime GetServerDate()
        {

            // Forwarded directly, with no transaction scope and nothing cached, so each call asks
            // the accessor again.
            return dbAccess.GetServerDate();

        }
        #endregion
        /// <summary>
        /// 可以提示的表名?
        /// </summary>
        /// <returns>string[]</returns>
        public String[] GetAllTableNames(string dbName)
        {
            // The name is forwarded as given and need not match this instance's own
            // connection-string name.
            return dbAccess.GetAllTableNames(dbName);
        }

        /// <summary>
        /// 可以提示的表名?
        /// </summary>
        /// <returns>string[]</returns>
        public String[] GetAllTableNames(int dbConnNameIndex)
        {
            // The integer selects an entry in DBConnectionStrings.ConnStrings, and that entry's
            // Name is used as dbName. An index outside the collection throws from the indexer
            // before the accessor is called. For example, index 0 passes the first configured
            // name.
            String dbName = DBConnectionStrings.ConnStrings[dbConnNameIndex].Name;
            return dbAccess.GetAllTableNames(dbName);
        }

        /// <summary>
        /// 获取一个表的主键列表
        /// </summary>
        /// <param name="tableName">表名</param>
        public SortedList<string, List<string>> GetPrimaryColumns(string tableName)
        {
            // Forwarded unchanged. The SortedList maps each key to a list of column names, as the
            // accessor builds it.
            return dbAccess.GetPrimaryColumns(tableName);
        }

        /// <summary>
        /// 获取一个表的唯一索引列表
        /// </summary>
        /// <param name="tableName">表名</param>
        public SortedList<string, List<string>> GetUniqueColumns(string tableName)
        {
            // Same shape as GetPrimaryColumns, filled by the accessor's unique-index lookup.
            return dbAccess.GetUniqueColumns(tableName);
        }

        /// <summary>
        /// 可以提示的表名?
        /// </summary>
        /// <returns>string[]</returns>
        public String[] GetAllTableNames()
        {
            // Uses the static DefaultDbName, not this instance's ConnectionStringName. An instance
            // obtained with FromDb("Other") therefore still lists tables for the default name.
            return dbAccess.GetAllTableNames(DefaultDbName);
        }
        #region 常用的操作

        #region ExecuteNoQuery
        /// <summary>
        /// 执行SQL语句，返回影响的记录数，通过参数数组描述 
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>影响的记录数量</returns>
        /// <example>
        /// int x = DBFactory.Default.ExecuteNoQueryByKeyValuePairs("update TME_DUTY set OP_NOTE=:NOTE where DUTY_ID=:DUTY_ID", Pair.Or(":NOTE", "-HAHAHAHA"), Pair.Or(":DUTY_ID", 3));
        /// </example>
        public int ExecuteNoQueryByKeyValuePairs(string commandString,
         params KeyValuePair<string, object>[] parameters)
        {
            // Holds the accessor's affected-row count, which is returned as it is and never
            // adjusted here.
            int ret = 0;
            // When DBFactory.WcfEnabled is false, the command runs inside a local
            // DBTransactionScope. When it is true, the same call is made with no scope, so this
            // class issues no Commit or Rollback at all. The same split appears in every write and
            // procedure method below.
            if (!DBFactory.WcfEnabled)
            {
                // The scope is keyed by this instance's connection-string name. The using block
                // disposes it after Commit or Rollback has run.
                using (DBTransactionScope transactionScope = new DBTransactionScope(this.dbAccess.DbConnectionStringName))
                {
                    try
                    {
                        // Null or empty parameter arrays are replaced with a new empty array, so
                        // the accessor never receives null; a non-empty array is passed through
                        // unchanged.
                        if (parameters == null || parameters.Length == 0)
                            ret = this.dbAccess.ExecuteNonQuery(commandString, new KeyValuePair<string, object>[] { });
                        else
                            ret = this.dbAccess.ExecuteNonQuery(commandString, parameters);
                        // Commit sits inside the try, so an exception thrown by Commit itself also
                        // reaches the catch and triggers Rollback. The count is returned only
                        // after a successful commit.
                        transactionScope.Commit();
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        // Any exception, whether from the command or from Commit, rolls the scope
                        // back before it is rethrown to the caller.
                        transactionScope.Rollback();
                        throw ex;
                    }
                }
            }
            else
            {
                // Same parameter normalisation as above, but no scope is opened, so whether the
                // write persists depends on the accessor alone.
                try
                {
                    if (parameters == null || parameters.Length == 0)
                        ret = this.dbAccess.ExecuteNonQuery(commandString, new KeyValuePair<string, object>[] { });
                    else
                        ret = this.dbAccess.ExecuteNonQuery(commandString, parameters);
                    return ret;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }
        /// <summary>
        /// 执行SQL语句，返回影响的记录数，通过参数数组描述 
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>影响的记录数量</returns>
        /// <example>
        /// int x = DBFactory.Default.ExecuteNoQueryByDbParameters("update TME_DUTY set OP_NOTE=:NOTE where DUTY_ID=:DUTY_ID", Pair.Or(":NOTE", "-HAHAHAHA"), Pair.Or(":DUTY_ID", 3));
        /// </example>
        public int ExecuteNoQueryByDbParameters(string commandString,
         params DbParameter[] parameters)
        {
            int ret = 0;
            // Same flow as ExecuteNoQueryByKeyValuePairs, but with DbParameter objects forwarded
            // instead of name/value pairs. The empty-array substitution and the commit-then-return
            // order are identical.
            if (!DBFactory.WcfEnabled)
            {
                using (DBTransactionScope transactionScope = new DBTransactionScope(this.dbAccess.DbConnectionStringName))
                {
                    try
                    {
                        if (parameters == null || parameters.Length == 0)
                            ret = this.dbAccess.ExecuteNonQuery(commandString, new DbParameter[] { });
                        else
                            ret = this.dbAccess.ExecuteNonQuery(commandString, parameters);
                        transactionScope.Commit();
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        transactionScope.Rollback();
                        throw ex;
                    }
                }
            }
            else
            {
                try
                {
                    if (parameters == null || parameters.Length == 0)
                        ret = this.dbAccess.ExecuteNonQuery(commandString, new DbParameter[] { });
                    else
                        ret = this.dbAccess.ExecuteNonQuery(commandString, parameters);
                    return ret;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数，通过参数数组描述 
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>影响的记录数量</returns>
        public int ExecuteNoQuery(string commandString, params object[] parameters)
        {
            // DbUtil.FormatParameters rewrites commandString using this database's ParameterChar
            // and produces the name/value pairs through its out argument. Arguments are evaluated
            // left to right, so that call assigns pairs before pairs is read as the second
            // argument. The result then goes through ExecuteNoQueryByKeyValuePairs and inherits
            // its transaction handling.
            return ExecuteNoQueryByKeyValuePairs(DbUtil.FormatParameters(commandString, ParameterChar, parameters, out var pairs), pairs);
        }
        #endregion

        #region ExecuteScalar
        /// <summary>
        /// 执行SQL语句，返回数据库执行后得到的结果，通过参数数组描述 
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>返回数据库执行后得到的结果</returns>
        /// <example>
        /// object x = DBFactory.Default.ExecuteScalarByKeyValuePairs("select sysdate from dual");
        /// </example>
        public object ExecuteScalarByKeyValuePairs(string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Scalar reads never open a transaction scope and ignore DBFactory.WcfEnabled. Only a
            // null or empty parameter array is normalised.
            if (parameters == null || parameters.Length == 0)
                return this.dbAccess.ExecuteScalar(commandString, new KeyValuePair<string, object>[] { });
            else
                return this.dbAccess.ExecuteScalar(commandString, parameters);
        }
        /// <summary>
        /// 执行SQL语句，返回数据库执行后得到的结果，通过参数数组描述 
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <typeparam name="T">返回结果类型</typeparam>
        /// <returns>返回数据库执行后得到的结果</returns>
        /// <example>
        /// int x = DBFactory.Default.ExecuteScalarByKeyValuePairs<int>("select DUTY_ID from TME_DUTY where DUTY_ID = 3");
        /// </example>

        public T ExecuteScalarByKeyValuePairs<T>(string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Delegates to the untyped overload, so the same empty-array normalisation applies
            // before conversion.
            object ret = ExecuteScalarByKeyValuePairs(commandString, parameters);
            // Both DBNull and null map to default(T), for example 0 for int and null for string.
            // Any other value goes through Convert.ChangeType, so a decimal 3 becomes int 3. A
            // value that cannot convert, or a Nullable<T> target, makes ChangeType throw
            // InvalidCastException.
            if (ret == System.Convert.DBNull || ret == null)
                return default(T);
            else
                return (T)System.Convert.ChangeType(ret, typeof(T));
        }

        /// <summary>
        /// 执行SQL语句，返回数据库执行后得到的结果，通过参数数组描述 
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>返回数据库执行后得到的结果</returns>

        public object ExecuteScalar(string commandString, params object[] parameters)
        {
            // Rewrites the command and builds the pairs through DbUtil.FormatParameters, then runs
            // the untyped scalar read. By left-to-right evaluation, pairs is filled before it is
            // passed.
            return ExecuteScalarByKeyValuePairs(DbUtil.FormatParameters(commandString, ParameterChar, parameters, out var pairs), pairs);
        }

        /// <summary>
        /// 返回数据库执行后得到的结果，通过参数数组描述 
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <typeparam name="T">返回结果类型</typeparam>
        /// <returns>返回数据库执行后得到的结果</returns>

        public T ExecuteScalar<T>(string commandString, params object[] parameters)
        {
            // Repeats the DBNull/null-to-default and ChangeType conversion of
            // ExecuteScalarByKeyValuePairs<T> instead of calling it, with the same results.
            // GetCount relies on this overload, with no parameters.
            object ret = ExecuteScalarByKeyValuePairs(DbUtil.FormatParameters(commandString, ParameterChar, parameters, out var pairs), pairs);
            if (ret == System.Convert.DBNull || ret == null)
                return default(T);
            else
                return (T)System.Convert.ChangeType(ret, typeof(T));
        }

        /// <summary>
        /// 执行SQL语句，返回数据库执行后得到的结果，通过参数数组描述 
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>返回数据库执行后得到的结果</returns>
        /// <example>
        /// object x = DBFactory.Default.ExecuteScalarByKeyValuePairs("select DUTY_ID from TME_DUTY where DUTY_ID = 3");
        /// </example>
        public object ExecuteScalarByDbParameters(string commandString, params DbParameter[] parameters)
        {
            // DbParameter counterpart of the pair-based scalar read: no transaction scope, and an
            // empty array substituted for null or empty input.
            if (parameters == null || parameters.Length == 0)
                return this.dbAccess.ExecuteScalar(commandString, new DbParameter[] { });
            else
                return this.dbAccess.ExecuteScalar(commandString, parameters);
        }
        /// <summary>
        /// 执行SQL语句，返回数据库执行后得到的结果，通过参数数组描述 
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <typeparam name="T">返回结果类型</typeparam>
        /// <returns>返回数据库执行后得到的结果</returns>
        /// <example>
        /// int x = DBFactory.Default.ExecuteScalarByKeyValuePairs<int>("select DUTY_ID from TME_DUTY where DUTY_ID = 3");
        /// </example>
        public T ExecuteScalarByDbParameters<T>(string commandString, params DbParameter[] parameters)
        {
            // Same conversion rule as the other typed scalar reads: DBNull or null gives
            // default(T), and anything else goes through Convert.ChangeType.
            object ret = ExecuteScalarByDbParameters(commandString, parameters);
            if (ret == System.Convert.DBNull || ret == null)
                return default(T);
            else
                return (T)System.Convert.ChangeType(ret, typeof(T));
        }
        #endregion

        #region ExecuteProcedure
        /// <summary>
        /// 执行一个数据库过程，通过KeyValuePair数组描述
        /// </summary>
        /// <param name="procedureName">过程名</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据库过程返回的结果集描述</returns>
        /// <remarks>
        ///sqlParme[0] = new OracleParameter("pCursor", OracleType.Cursor);  
        ///sqlParme[0].Direction = ParameterDirection.Output;
        ///DBFactory.Default.ExecuteProcedureByKeyValuePairs("GET_ALERT_RULES_LIST",
        ///    Pair.Or("pcursor", OracleType.Cursor, ParameterDirection.Output));
        /// </remarks>
        public SortedList<String, object> ExecuteProcedureByKeyValuePairs(string procedureName,
            params KeyValuePair<string, object>[] parameters)
        {
            // Procedures follow the write pattern: a DBTransactionScope keyed by the
            // connection-string name when DBFactory.WcfEnabled is false, and none when it is true.
            // The SortedList from the accessor is handed back untouched once Commit succeeds.
            if (!DBFactory.WcfEnabled)
            {
                using (DBTransactionScope transactionScope = new DBTransactionScope(this.dbAccess.DbConnectionStringName))
                {
                    try
                    {
                        // Starts null and is assigned only by the accessor call, so a null from
                        // the accessor is returned as null.
                        SortedList<string, object> ret = null;
                        if (parameters == null || parameters.Length == 0)
                            ret = this.dbAccess.ExecuteProcedure(procedureName, new KeyValuePair<string, object>[] { });
                        else
                            ret = this.dbAccess.ExecuteProcedure(procedureName, parameters);
                        // As on the non-query path, a Commit failure lands in the catch, which
                        // rolls back and rethrows.
                        transactionScope.Commit();
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        transactionScope.Rollback();
                        throw ex;
                    }
                }
            }
            else
            {
                // No scope is opened here, so this branch issues no Commit or Rollback. The
                // accessor's result or exception is passed straight back.
                try
                {
                    SortedList<string, object> ret = null;
                    if (parameters == null || parameters.Length == 0)
                        ret = this.dbAccess.ExecuteProcedure(procedureName, new KeyValuePair<string, object>[] { });
                    else
                        ret = this.dbAccess.ExecuteProcedure(procedureName, parameters);
                    return ret;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// 执行一个数据库过程，通过DbParameter数组描述
        /// </summary>
        /// <param name="procedureName">过程名</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据库过程返回的结果集描述</returns>
        /// <remarks>
        /// <![CDATA[
        ///sqlParme[0] = new OracleParameter("pCursor", OracleType.Cursor);  
        ///sqlParme[0].Direction = ParameterDirection.Output;
        ///DBFactory.Default.ExecuteProcedureByDbParameters("GET_ALERT_RULES_LIST",
        ///    DBFactory.Default.CreateParameterOr("pcursor", OracleType.Cursor, ParameterDirection.Output));
        /// ]]>
        /// </remarks>
        public SortedList<String, object> ExecuteProcedureByDbParameters(string procedureName,
            params DbParameter[] parameters)
        {
            // Identical to ExecuteProcedureByKeyValuePairs, except that DbParameter objects are
            // forwarded. These can carry a direction and a provider type, such as the output
            // cursor shown in the remarks.
            if ((!DBFactory.WcfEnabled))
            {


                using (DBTransactionScope transactionScope = new DBTransactionScope(this.dbAccess.DbConnectionStringName))
                {
                    try
                    {
                        SortedList<string, object> ret = null;
                        if (parameters == null || parameters.Length == 0)
                            ret = this.dbAccess.ExecuteProcedure(procedureName, new DbParameter[] { });
                        else
                            ret = this.dbAccess.ExecuteProcedure(procedureName, parameters);
                        transactionScope.Commit();
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        transactionScope.Rollback();
                        throw ex;
                    }
                }
            }
            else
            {
                try
                {
                    SortedList<string, object> ret = null;
                    if (parameters == null || parameters.Length == 0)
                        ret = this.dbAccess.ExecuteProcedure(procedureName, new DbParameter[] { });
                    else
                        ret = this.dbAccess.ExecuteProcedure(procedureName, parameters);
                    return ret;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public DataTable ExecuteProcedureGetTable(string procedureName, params DbParameter[] parameters)
        {
            // Unlike the other procedure methods, this one refuses an empty or null parameter
            // array, and its error message tells callers to supply an output cursor parameter. The
            // accessor is called only when parameters are supplied.
            if (!DBFactory.WcfEnabled)
            {

                using (DBTransactionScope transactionScope = new DBTransactionScope(this.dbAccess.DbConnectionStringName))
                {
                    try
                    {
                        DataTable ret = null;
                        if (parameters == null || parameters.Length == 0)
                        {
                            // The message names the procedure, then appends sample lines that
                            // declare a single output cursor parameter.
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine(string.Format("无法通过Procedure:{0}返回DataTable数据,原因: 参数为空! ", procedureName));
                            sb.AppendLine("OracleParameter[] sqlParme = new OracleParameter[1]; ");
                            sb.AppendLine("sqlParme[0] = new OracleParameter(\"pCursor\", OracleType.Cursor); ");
                            sb.AppendLine("sqlParme[0].Direction = ParameterDirection.Output;  ");
                            // This throw is inside the try, so the catch rolls back the scope that
                            // was just opened before the exception reaches the caller. No accessor
                            // call has been made at that point.
                            throw new Exception(sb.ToString());
                        }

                        else
                            ret = this.dbAccess.ExecuteProcedureGetTable(procedureName, parameters);

                        // Reached only when the accessor has returned; the DataTable is handed
                        // back after the commit.
                        transactionScope.Commit();
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        transactionScope.Rollback();
                        throw ex;
                    }
                }
            }
            else
            {
                try
                {
                    DataTable ret = null;
                    // The no-scope path refuses empty parameters in the same way; here the
                    // exception simply passes through the rethrowing catch.
                    if (parameters == null || parameters.Length == 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(string.Format("无法通过Procedure:{0}返回DataTable数据,原因: 参数为空! ", procedureName));
                        sb.AppendLine("OracleParameter[] sqlParme = new OracleParameter[1]; ");
                        sb.AppendLine("sqlParme[0] = new OracleParameter(\"pCursor\", OracleType.Cursor); ");
                        sb.AppendLine("sqlParme[0].Direction = ParameterDirection.Output;  ");
                        throw new Exception(sb.ToString());
                    }

                    else
                        ret = this.dbAccess.ExecuteProcedureGetTable(procedureName, parameters);
                    return ret;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 执行一个数据库过程，通过参数数组描述
        /// </summary>
        /// <param name="procedureName">过程名</param>
        /// <param name="parameters">参数描述, 每项为KeyValuePair(参数名, 值)</param>
        /// <returns>数据库过程返回的结果集描述</returns>
        /// <remarks>
        /// <![CDATA[
        ///sqlParme[0] = new OracleParameter("pCursor", OracleType.Cursor);  
        ///sqlParme[0].Direction = ParameterDirection.Output;
        ///DBFactory.Default.ExecuteProcedure("GET_ALERT_RULES_LIST", new KeyValuePair<string, object>("pcursor", null));
        /// ]]>
        /// </remarks>
        public SortedList<String, object> ExecuteProcedure(string procedureName, params object[] parameters)
        {
            // Unlike the other object[] overloads, this one skips DbUtil.FormatParameters and
            // casts each element to KeyValuePair<string, object>. Every argument must therefore
            // already be a boxed pair of exactly that type. A different type throws
            // InvalidCastException, and a null element throws NullReferenceException on unboxing.
            // A null array makes Array.ConvertAll throw ArgumentNullException, while an empty
            // array becomes an empty pair array.
            return ExecuteProcedureByKeyValuePairs(procedureName, Array.ConvertAll(parameters, p => (KeyValuePair<string, object>)p));
        }
        #endregion

        #region  ExecuteDataSetSchema
        /// <summary>
        /// 取出SQL语句查询的数据集结构，通过KeyValuePair集合方式描述参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集结构</returns>
        /// <example>
        /// <![CDATA[
        /// DbDataSet ds= DBFactory.Default.ExecuteGetDataSetSchemaByKeyValuePairs("select * from TME_DUTY where DUTY_ID = :DUTY_ID",
        /// new KeyValuePair<string, object>( ":DUTY_ID", 1 )); 
        /// ]]>
        /// </example>
        public DataSet ExecuteGetDataSetSchemaByKeyValuePairs(string commandString,
            params KeyValuePair<string, object>[] parameters)
        {
            // Schema reads run without a transaction scope in either mode; null or empty
            // parameters become an empty array.
            if (parameters == null || parameters.Length == 0)
                return this.dbAccess.GetDataSetSchema(commandString, new KeyValuePair<string, object>[] { });
            else
                return this.dbAccess.GetDataSetSchema(commandString, parameters);
        }

        /// <summary>
        /// 取出SQL语句查询的数据集结构，通过DbParameter数组方式描述参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集结构</returns>
        /// <example>
        /// <![CDATA[
        /// DbDataSet ds= DBFactory.Default.ExecuteGetDataSetSchemaByDbParameters("select * from TME_DUTY where DUTY_ID = :DUTY_ID",
        /// Pair.Or( ":DUTY_ID", 1 )); 
        /// ]]>
        /// </example>
        public DataSet ExecuteGetDataSetSchemaByDbParameters(string commandString,
            params DbParameter[] parameters)
        {
            // DbParameter counterpart of the pair-based schema read, with the same empty-array
            // substitution.
            if (parameters == null || parameters.Length == 0)
                return this.dbAccess.GetDataSetSchema(commandString, new DbParameter[] { });
            else
                return this.dbAccess.GetDataSetSchema(commandString, parameters);
        }
        /// <summary>
        /// 取出SQL语句查询的数据集结构，通过参数数组方式描述参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集结构</returns>
        /// <remarks>
        /// DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", new KeyValuePair<string, object>( DBFactory.Default.DbParameterChar + "DUTY_ID", 1 ));
        /// </remarks>
        public DataSet ExecuteGetDataSetSchema(string commandString, params object[] parameters)
        {

            // Goes through DbUtil.FormatParameters like the other object[] overloads, then through
            // the pair-based schema read.
            return ExecuteGetDataSetSchemaByKeyValuePairs(DbUtil.FormatParameters(commandString, ParameterChar, parameters, out var pairs), pairs);
        }

        #endregion

        /// <summary>
        /// 执行SQL语句，取出返回的记录行数
        /// </summary>
        /// <typeparam name="T">数据行类型说明</typeparam>
        /// <param name="where">Where语句</param>
        /// <returns>影响的记录数量</returns>
        /// <example>
        /// int count = operator.GetCount<CdrAlertLog>("2012-08-06 00:00:00' and '2012-08-06 23:59:59");
        /// </example>
        public int GetCount<T>(string where) where T : DataTable, new()
        {
            // The where text goes to DbUtil.BuildSelectCountSql as a plain string, and the
            // resulting SQL runs with no bound parameters. Any values inside it must already be
            // written into the text, as the example shows.
            string sql = DbUtil.BuildSelectCountSql<T>(where);
            // ExecuteScalar<int> converts the count with Convert.ChangeType, so a decimal or long
            // count becomes int. A null or DBNull result yields 0.
            return ExecuteScalar<int>(sql);
        }

        /// <summary>
        /// 执行SQL语句，取出返回的记录行数
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="where">Where语句</param>
        /// <returns>影响的记录数量</returns>
        /// <example>
        /// int count = operator.GetCount("ECHD_CDR_ALERT_LOG","2012-08-06 00:00:00' and '2012-08-06 23:59:59");
        /// </example>
        public int GetCount(string tableName, string where)
        {
            // Same as GetCount<T>, except that the table name is given directly instead of being
            // taken from T.
            string sql = DbUtil.BuildSelectCountSql(tableName, where);
            return ExecuteScalar<int>(sql);
        }

        #region ExecuteGetDataSet
        /// <summary>
        /// 取出SQL语句查询的数据集，通过KeyValuePair集合方式描述参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集</returns>
        /// <example>
        /// DbDataSet ds = DBFactory.Default.ExecuteGetDataSetByKeyValuePairs("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1)); 
        /// </example>
        public DataSet ExecuteGetDataSetByKeyValuePairs(string commandString,
            params KeyValuePair<string, object>[] parameters)
        {
            // Query reads open no transaction scope; null or empty parameters become an empty
            // array before the accessor call.
            if (parameters == null || parameters.Length == 0)
                return this.dbAccess.GetDataSet(commandString, new KeyValuePair<string, object>[] { });
            else
                return this.dbAccess.GetDataSet(commandString, parameters);
        }

        /// <summary>
        /// 取出SQL语句查询的数据集，通过DbParameter数组方式描述参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集</returns>
        /// <example>
        /// DbDataSet ds = DBFactory.Default.ExecuteGetDataSetByDbParameters("select * from TME_DUTY where DUTY_ID = :DUTY_ID", DBFactory.Default.CreateParameterOr(":DUTY_ID", 1));
        /// </example>
        public DataSet ExecuteGetDataSetByDbParameters(string commandString,
            params DbParameter[] parameters)
        {
            // DbParameter counterpart, with the same empty-array substitution and no scope.
            if (parameters == null || parameters.Length == 0)
                return this.dbAccess.GetDataSet(commandString, new DbParameter[] { });
            else
                return this.dbAccess.GetDataSet(commandString, parameters);
        }
        /// <summary>
        /// 取出SQL语句查询的数据集，通过参数数组方式描述参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集</returns>
        /// <remarks>
        /// DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", new KeyValuePair<string, object>("DUTY_ID", 1));
        /// </remarks>
        public DataSet ExecuteGetDataSet(string commandString, params object[] parameters)
        {
            // DbUtil.FormatParameters rewrites the command with ParameterChar and supplies the
            // pairs that ExecuteGetDataSetByKeyValuePairs then binds.
            return ExecuteGetDataSetByKeyValuePairs(DbUtil.FormatParameters(commandString, ParameterChar, parameters, out var pairs), pairs);
        }
        #endregion
        #region ExecuteGetData
        /// <summary>
        /// 取出SQL语句查询的数据集，通过KeyValuePair集合方式描述参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集</returns>
        /// <example>
        /// DbDataTable tb= DBFactory.Default.ExecuteGetDataByKeyValuePairs("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1)); 
        /// </example>
        public DataTable ExecuteGetDataByKeyValuePairs(string commandString,
            params KeyValuePair<string, object>[] parameters)
        {
            // Only the first table of the returned DataSet is kept, and any further result tables
            // are dropped. A DataSet with no tables makes Tables[0] throw
            // IndexOutOfRangeException.
            DataSet ds = ExecuteGetDataSetByKeyValuePairs(commandString, parameters);
            return ds.Tables[0];
        }
        /// <summary>
        /// 取出SQL语句查询的数据集，通过KeyValuePair集合方式描述参数
        /// </summary>
        /// <typeparam name="T">返回的数据集类型</typeparam>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集</returns>
        /// <example>
        ///  public List<DbDataTable> GetAlertRuleList(double? alertDuration, double? alertCallsCount, 
        ///                double? alertFaultRate, double? alertFactCalled)
        ///    { 
        ///            var ps = from o in
        ///                         DBFactory.Default.ExecuteGetDataByKeyValuePairs<DbDataTable>(
        ///                          strGetAlertRuleList,
        ///                            Pair.Or(":ALERT_RULE_GUID", seq),
        ///                            Pair.Or(":ALERT_OBJ_TYPE", alertObjType),
        ///                            Pair.Or(":ALERT_DURATION", alertDuration),
        ///                            Pair.Or(":ALERT_CALLS_COUNT", alertCallsCount),
        ///                            Pair.Or(":ALERT_FAULT_RATE", alertFaultRate),
        ///                            Pair.Or(":ALERT_FACT_CALLED", alertFactCalled)
        ///                          ).AsEnumerable() 
        ///                     select o;

        ///            List<DbDataTable> listVos = new List<DbDataTable>(); 
        ///            foreach (DbDataTable rowVo in ps)
        ///            {
        ///              listVos.Add(rowVo);
        ///            }

        ///            return listVos;   
        ///        }
        /// </example>
        public T ExecuteGetDataByKeyValuePairs<T>(string commandString,
            params KeyValuePair<string, object>[] parameters)
            where T : DataTable, new()
        {
            // A fresh T is created and the untyped result is merged into it. DataTable.Merge adds
            // missing columns by default, so T keeps its own columns and also receives any extra
            // columns from the result.
            T t = new T();
            t.Merge(ExecuteGetDataByKeyValuePairs(commandString, parameters));
            return t;
        }

        /// <summary>
        /// 取出SQL语句查询的数据集，通过DbParameter数组方式描述参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据结果集</returns>
        /// <example>
        /// DbDataTable tb = DBFactory.Default.ExecuteGetDataByDbParameters("select * from TME_DUTY where DUTY_ID = :DUTY_ID", DBFactory.Default.CreateParameterOr(":DUTY_ID", 1));
        /// </example>
        public DataTable ExecuteGetDataByDbParameters(string commandString,
            params DbParameter[] parameters)
        {
            // DbParameter counterpart: first table only, with the same behaviour when the DataSet
            // has no tables.
            DataSet ds = ExecuteGetDataSetByDbParameters(commandString, parameters);
            return ds.Tables[0];
        }
        /// <summary>
        /// 取出SQL语句查询的数据集，通过DbParameter数组方式描述参数
        /// </summary>
        /// <typeparam name="T">返回的数据集类型</typeparam>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据结果集</returns>
        /// <example>
        /// DbDataTable tb = DBFactory.Default.ExecuteGetDataByDbParameters<DbDataTable>("select * from TME_DUTY where DUTY_ID = :DUTY_ID", DBFactory.Default.CreateParameterOr(":DUTY_ID", 1));
        /// </example>
        public T ExecuteGetDataByDbParameters<T>(string commandString,
            params DbParameter[] parameters) where T : DataTable, new()
        {
            // Same merge into a fresh T as ExecuteGetDataByKeyValuePairs<T>.
            T t = new T();
            t.Merge(ExecuteGetDataByDbParameters(commandString, parameters));
            return t;
        }
        /// <summary>
        /// 取出SQL语句查询的数据集，通过参数数组方式描述参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集</returns>
        /// <remarks>
        ///  DbDataTable tb = DBFactory.Default.ExecuteGetData("select * from TME_DUTY where DUTY_ID = :DUTY_ID", new KeyValuePair<string, object>( "DUTY_ID", 1));
        /// </remarks>
        public DataTable ExecuteGetData(string commandString, params object[] parameters)
        {
            // Goes through ExecuteGetDataSet, so DbUtil.FormatParameters formats the object[]
            // arguments before the first table is taken.
            DataSet ds = ExecuteGetDataSet(commandString, parameters);
            return ds.Tables[0];
        }
        /// <summary>
        /// 取出SQL语句查询的数据集，通过参数数组方式描述参数
        /// </summary>
        /// <typeparam name="T">返回的数据集类型</typeparam>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集</returns>
        /// <example>DbDataTable tb = DBFactory.Default.ExecuteGetData<DbDataTable>("select * from TME_DUTY where DUTY_ID = :DUTY_ID", DBFactory.Default.CreateParameterOr(":DUTY_ID", 1));
        /// </example>
        public T ExecuteGetData<T>(string commandString, params object[] parameters) where T : DataTable, new()
        {
            // Merges the formatted query's first table into a fresh T, as the other typed
            // overloads do.
            T t = new T();
            t.Merge(ExecuteGetData(commandString, parameters));
            return t;
        }

        /// <summary>
        /// 取出SQL语句查询的数据集，通过参数数组方式描述参数
        /// </summary>
        /// <typeparam name="T">返回的数据集类型</typeparam>
        /// <param name="p1">第一个结果表的定义(表名, SQL语句, 参数)</param>
        /// <param name="parameters">其余结果表的定义</param>
        /// <returns>数据集</returns>
        /// <example>
        ///  var resultSetDef = new Tuple<string, string, KeyValuePair<string, object>[]>("TME_DUTY",
        ///    @"select * from TME_DUTY where DUTY_ID = :DUTY_ID", new[] { Pair.Or("DUTY_ID", nDutyId) });
        ///    var ds = DBFactory.Default.ExecuteGetDataSet<DbDataSet>(resultSetDef, new Tuple<string, string, KeyValuePair<string, object>>("TME_DUTY1",
        ///    @"select * from TME_DUTY where DUTY_ID = :DUTY_ID",
        ///    Pair.Or("DUTY_ID", nDutyId))); 
        /// </example>
        public T ExecuteGetDataSet<T>(Tuple<string, string, KeyValuePair<string, object>[]> p1,
            params Tuple<string, string, KeyValuePair<string, object>>[] parameters)
            where T : DataSet, new()
        {
            // Builds one typed DataSet from several queries. Each definition gives a table name,
            // its SQL and its parameters, and that query's first result table is merged into the
            // table of that name in c.
            T c = new T();

            DataTable t;
            // If T already defines a table with this name, it is reused and filled. If the lookup
            // returns null or throws, a new table is added to c instead. Either way the table
            // belongs to c before it is renamed and filled.
            try { t = c.Tables[p1.Item1] ?? c.Tables.Add(); }
            catch { t = c.Tables.Add(); }
            // Renaming makes the table answer to the definition's name, so any later definition
            // with the same name finds it.
            t.TableName = p1.Item1;
            // Runs the first definition's query with its pair array; only the first result table
            // of that query is used.
            t.Merge(this.ExecuteGetDataByKeyValuePairs(p1.Item2, p1.Item3));

            c.Merge(t);

            // The remaining definitions are optional; null or an empty array leaves c with only
            // the first table filled.
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var p in parameters)
                {
                    DataTable tt;
                    // A duplicate name finds the table already filled by an earlier definition, so
                    // the rows of both queries accumulate in that one table.
                    try { tt = c.Tables[p.Item1] ?? c.Tables.Add(); }
                    catch { tt = c.Tables.Add(); }
                    tt.TableName = p.Item1;
                    // Each extra definition carries a single pair rather than an array. Passing
                    // Item3 to the params argument wraps that one pair into a one-element array.
                    tt.Merge(this.ExecuteGetDataByKeyValuePairs(p.Item2, p.Item3));
                }
            }

            return c;
        }

        /// <summary>
        /// 取出SQL语句查询的数据集，通过参数数组方式描述参数
        /// </summary>
        /// <typeparam name="T">返回的数据集类型</typeparam>
        /// <param name="p1">第一个结果表的定义(表名, SQL语句, 参数)</param>
        /// <param name="parameters">其余结果表的定义</param>
        /// <returns>数据集</returns>
        /// <example>
        ///  var resultSetDef = new Tuple<string, string, DbParameter[]>("TME_DUTY",
        ///    @"select * from TME_DUTY where DUTY_ID = :DUTY_ID", new[] { DBFactory.Default.CreateParameterOr("DUTY_ID", nDutyId) });
        ///    var ds = DBFactory.Default.ExecuteGetDataSet<DbDataSet>(resultSetDef, new Tuple<string, string, DbParameter>("TME_DUTY1",
        ///    @"select * from TME_DUTY where DUTY_ID = :DUTY_ID",
        ///    DBFactory.Default.CreateParameterOr("DUTY_ID", nDutyId))); 
        /// </example>
        public T ExecuteGetDataSet<T>(Tuple<string, string, DbParameter[]> p1,
            params Tuple<string, string, DbParameter>[] parameters)
            where T : DataSet, new()
        {
            // Same assembly as the pair-based overload, using a DbParameter array for the first
            // definition and one DbParameter for each extra definition.
            T c = new T();

            DataTable t;
            // The lookup-or-add, the rename and the handling of duplicate names work exactly as in
            // the pair-based overload.
            try { t = c.Tables[p1.Item1] ?? c.Tables.Add(); }
            catch { t = c.Tables.Add(); }
            t.TableName = p1.Item1;
            t.Merge(this.ExecuteGetDataByDbParameters(p1.Item2, p1.Item3));

            c.Merge(t);

            if (parameters != null && parameters.Length > 0)
            {
                foreach (var p in parameters)
                {
                    DataTable tt;
                    try { tt = c.Tables[p.Item1] ?? c.Tables.Add(); }
                    catch { tt = c.Tables.Add(); }
                    tt.TableName = p.Item1;
                    // Item3 is a single DbParameter, which the params array of
                    // ExecuteGetDataByDbParameters wraps.
                    tt.Merge(this.ExecuteGetDataByDbParameters(p.Item2, p.Item3));
                }
            }

            return c;
        }
        #endregion

        #region ExecuteGetDataSetForPaging
        /// <summary>
        /// 从数据库获取分页结果集
        /// </summary>
        public DataSet ExecuteGetDataSetForPaging(string strSQLInfo, string strWhere, int pageSize, int pageNumber, int allCount)
        {
            // Forwarded unchanged. The paging arguments are not checked here, and no transaction
            // scope is opened.
            return this.dbAccess.GetDataTableForPaging(strSQLInfo, strWhere, pageSize, pageNumber, allCount);
        }
        #endregion

        #region ExecuteGetDataRow
        /// <summary>
        /// 取出SQL语句查询的唯一行数据集，通过KeyValuePair集合方式描述参数
        /// </summary>
        /// <param name="allowNull">是否允许没有满足条件的记录</param>
        /// <param name="allowMultiRow">是否允许返回多条记录</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>唯一行数据集</returns>
        /// <example>
        /// pplog.PeriodAlarms p = 
        ///          DBFactory.Default.ExecuteGetRowByKeyValuePairs<pplog.PeriodAlarms>(false, false,
        ///                @"select p.* from PERIOD_ALERT p
        ///                                    WHERE 
        ///                                        p.RULE_ID = :RULE_ID
        ///                                    and p.ALERT_DATE = :ALERT_DATE
        ///                                    and p.ALERT_TIME_ID = :ALERT_TIME_ID
        ///                                    and p.OBJ_ID = :OBJ_ID",
        ///                Pair.Or(":RULE_ID", ruleId),
        ///                Pair.Or(":ALERT_DATE", alertDate),
        ///                Pair.Or(":ALERT_TIME_ID", alertTimeId),
        ///                Pair.Or(":OBJ_ID", objId)); 
        /// 使用上述方法的限制是查询返回的数据集结构必须和指定方法中的参数一致(泛型T包括的列必须与返回列一致) 
        /// </example>
        public DataRow ExecuteGetRowByKeyValuePairs(bool allowNull, bool allowMultiRow,
            string commandString, params KeyValuePair<string, object>[] parameters)
        {
            try
            {
                // The query runs first, with no transaction scope; the checks below only inspect
                // rows already fetched. For example, with allowNull true and allowMultiRow false,
                // 0 rows give null, 1 row gives that row, and 2 rows throw.
                DataTable dbData = ExecuteGetDataByKeyValuePairs(commandString, parameters);
                // Zero rows is an error only when allowNull is false; otherwise execution falls
                // through and null is returned.
                if (!allowNull && dbData.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                // More than one row is an error only when allowMultiRow is false. When it is
                // allowed, only the first row is returned, and this method imposes no ordering.
                if (!allowMultiRow && dbData.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");
                // Returns the first row whenever any exist; with allowNull true and no rows, the
                // result is null rather than an exception.
                return dbData.Rows.Count > 0 ? dbData.Rows[0] : null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 取出SQL语句查询的唯一行数据集，通过KeyValuePair集合方式描述参数
        /// </summary>
        /// <param name="allowNull">是否允许没有满足条件的记录</param>
        /// <param name="allowMultiRow">是否允许返回多条记录</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>唯一行数据集</returns>
        /// <example>
        /// pplog.PeriodAlarms p = 
        ///          DBFactory.Default.ExecuteGetRowByKeyValuePairs<pplog.PeriodAlarmsDataTable, pplog.PeriodAlarmsRow>(false, false,
        ///                @"select p.* from PERIOD_ALERT p
        ///                                    WHERE 
        ///                                        p.RULE_ID = :RULE_ID
        ///                                    and p.ALERT_DATE = :ALERT_DATE
        ///                                    and p.ALERT_TIME_ID = :ALERT_TIME_ID
        ///                                    and p.OBJ_ID = :OBJ_ID",
        ///                Pair.Or(":RULE_ID", ruleId),
        ///                Pair.Or(":ALERT_DATE", alertDate),
        ///                Pair.Or(":ALERT_TIME_ID", alertTimeId),
        ///                Pair.Or(":OBJ_ID", objId)); 
        /// 使用上述方法的限制是查询返回的数据集结构必须和指定方法中的参数一致(泛型T包括的列必须与返回列一致) 
        /// </example>
        public R ExecuteGetRowByKeyValuePairs<T, R>(bool allowNull, bool allowMultiRow,
            string commandString, params KeyValuePair<string, object>[] parameters)
            where T : DataTable, new()
            where R : DataRow
        {
            try
            {
                // Fills a fresh T through ExecuteGetDataByKeyValuePairs<T>, so T's own columns
                // plus any extra result columns are present before the count checks.
                T dbData = ExecuteGetDataByKeyValuePairs<T>(commandString, parameters);
                if (!allowNull && dbData.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dbData.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");
                // With zero rows and allowNull true, default(R), which is null, is returned.
                // Otherwise the first row is cast to R, which throws InvalidCastException if T's
                // rows are not of type R.
                return dbData.Rows.Count > 0 ? (R)dbData.Rows[0] : default(R);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 取出SQL语句查询的唯一行数据集，通过DbParameter数组方式描述参数
        /// </summary>
        /// <param name="allowNull">是否允许没有满足条件的记录</param>
        /// <param name="allowMultiRow">是否允许返回多条记录</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>唯一行</returns>
        /// <example>
        /// DataRow row = DBFactory.Default.ExecuteGetRowByDbParameters(false, commandString, DBFactory.Default.CreateParameterOr(":DUTY_ID", nTestUserId));
        /// </example>
        public DataRow ExecuteGetDataRowByDbParameters(bool allowNull, bool allowMultiRow,
            string commandString, params DbParameter[] parameters)
        {
            try
            {
                // Same row-count checks as ExecuteGetRowByKeyValuePairs, over a query bound with
                // DbParameter objects.
                DataTable dbData = ExecuteGetDataByDbParameters(commandString, parameters);
                if (!allowNull && dbData.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dbData.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");

                return dbData.Rows.Count > 0 ? dbData.Rows[0] : null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 取出SQL语句查询的唯一行数据集，通过DbParameter数组方式描述参数
        /// </summary>
        /// <param name="allowNull">是否允许没有满足条件的记录</param>
        /// <param name="allowMultiRow">是否允许返回多条记录</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>唯一行</returns>
        /// <example>
        /// var tblRow = DBFactory.Default.ExecuteGetDataRowByDbParameters<CdrAlertLogDataTable,CdrAlertLogRow>(
        ///        false, strSql, DBFactory.Default.CreateParameterOr(":DUTY_ID", nTestUserId));
        /// </example>
        public R ExecuteGetDataRowByDbParameters<T, R>(bool allowNull, bool allowMultiRow,
            string commandString, params DbParameter[] parameters)
            where T : DataTable, new()
            where R : DataRow
        {
            try
            {
                // Typed DbParameter variant: T is filled, the count rules are applied, and the
                // first row is cast to R.
                T dbData = ExecuteGetDataByDbParameters<T>(commandString, parameters);
                if (!allowNull && dbData.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dbData.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");
                return dbData.Rows.Count > 0 ? (R)dbData.Rows[0] : default(R);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 取出SQL语句查询的唯一行数据集，通过参数数组方式描述参数
        /// </summary>
        /// <param name="allowNull">是否允许没有满足条件的记录</param>
        /// <param name="allowMultiRow">是否允许返回多条记录</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>唯一行</returns>
        /// <example>
        ///   var resultRow = DBFactory.Default.ExecuteGetDataRow(false, true, strSQL,
        ///        nPartition, nYear, nMonth, strStartTime, strEndTime);
        /// </example>
        public DataRow ExecuteGetDataRow(bool allowNull, bool allowMultiRow, string commandString, params object[] parameters)
        {
            try
            {
                // The object[] arguments pass through ExecuteGetData, and so through
                // DbUtil.FormatParameters, before the same row-count checks.
                DataTable dbData = ExecuteGetData(commandString, parameters);
                if (!allowNull && dbData.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dbData.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");

                return dbData.Rows.Count > 0 ? dbData.Rows[0] : null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 取出SQL语句查询的唯一行数据集，通过参数数组方式描述参数
        /// </summary>
        /// <param name="allowNull">是否允许没有满足条件的记录</param>
        /// <param name="allowMultiRow">是否允许返回多条记录</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>唯一行</returns>
        /// <example>
        ///   var resultRow = DBFactory.Default.ExecuteGetDataRow<CdrAlertLogDataTable,CdrAlertLogRow>(false, true, strSQL,
        ///        nPartition, nYear, nMonth, strStartTime, strEndTime);
        /// </example>
        public R ExecuteGetDataRow<T, R>(bool allowNull, bool allowMultiRow, string commandString, params object[] parameters)
            where T : DataTable, new()
            where R : DataRow
        {
            try
            {
                // Typed object[] variant: T is filled from the formatted query, and the first row
                // is cast to R under the same count rules.
                T dbData = ExecuteGetData<T>(commandString, parameters);
                if (!allowNull && dbData.Rows.Count == 0)
                    throw new Exception("未找到符合条件的数据行!");
                if (!allowMultiRow && dbData.Rows.Count > 1)
                    throw new Exception("返回了多行符合条件的数据行!");

                return dbData.Rows.Count > 0 ? (R)dbData.Rows[0] : default(R);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        /// <summary>
        /// 取出SQL语句查询需要的参数，通过KeyValuePair集合方式描述，如果没有参数仅仅需要替换COMMANDSTRING中的保留参数 或者只是通过了解存放在 ORDINARYSETTING的参数
        /// </summary>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>数据集</returns>
        /// <remarks>
        /// 返回值的T type含义: 1-普通参数;2-自动参数;3-查询参数;4-自定义参数;
        /// </remarks>
        /// <example>
        /// 
        /// var commandString = @"select distinct NAME "+
        ///                   "from TME_TRUNK a, TME_TRUNK_DUTY_REF c "+
        ///                  "where EXISTS (SELECT DUTY_ID FROM TME_DUTY WHERE DUTY_ID = :PARM_DUTY_ID) "+
        ///                   "and a.TRUNK_TYPE = :TRUNK_TYPE "+
        ///                   "and a.TRUNK_TYPE = :TRUNK_TYPE "+
        ///                   "and a.COUNTRY_ID = :COUNTRY_ID "+
        ///                   "and a.TRUNK_PART_ID = :TRUNK_PART_ID "+
        ///                   "and a.TRUNK_TYPE = :TRUNK_TYPE "+
        ///                   "and a.TRUNK_STATE in(:NORMAL, :ALARM, :MAINTAIN)";
        /////直接替换掉参数前面的“:”然后字典中查询即可
        /// DataSet cmdParam = 
        /// DatabaseOperator
        /// .Default
        /// .GetParametersByKeyVauePairs("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1));
        /// </example>
        public SortedList<String, Type> GetParametersByKeyVauePairs(string commandString,
            params KeyValuePair<string, object>[] parameters)
        {
            // Forwarded without normalisation: unlike most methods here, a null parameter array
            // reaches the accessor as null.
            return this.dbAccess.GetDbParamtersByCommandString(commandString, parameters);
        }

        #region UpdateDataSet
        /// <summary>
        /// 更新数据库的数据集，event返回受影响的行数
        /// </summary>
        /// <param name="dataset">数据集对象</param>
        /// <param name="dbTableName">数据库表名称</param>
        /// <returns>event返回受影响的行数</returns>
        /// <example>
        /// DbDataSet dt = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1) );
        /// dt.Tables[0].Rows[0]["MODIFY_TIME"] = DateTime.Now;
        /// int x = DBFactory.Default.UpdateDataSet(dt, "TME_DUTY"); 
        /// </example>
        public int UpdateDataSet(DataSet dataset, string dbTableName)
        {
            // Holds the accessor's count of affected rows.
            int nRet = 0;
            // DataSet updates use the same split as the other writes: a DBTransactionScope when
            // DBFactory.WcfEnabled is false, rolled back on any exception, and no scope when it is
            // true.
            if (!DBFactory.WcfEnabled)
            {
                using (DBTransactionScope transactionScope = new DBTransactionScope(this.dbAccess.DbConnectionStringName))
                {
                    try
                    {
                        // The accessor receives the DataSet and the target table name. The count
                        // is returned only after Commit succeeds.
                        nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName);
                        transactionScope.Commit();
                        return nRet;
                    }
                    catch (Exception ex)
                    {
                        transactionScope.Rollback();
                        throw ex;
                    }
                }
            }
            else
            {
                // No scope here: the accessor's count is returned directly, and an exception
                // passes through the rethrowing catch with no rollback call.
                try
                {
                    nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName);
                    return nRet;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 更新数据库的数据集，event返回受影响的行数
        /// </summary>
        /// <param name="dataset">数据集对象</param>
        /// <param name="dbTableName">数据库表名称</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>event返回受影响的行数</returns>
        public int UpdateDataSetByKeyValuePairs(DataSet dataset, string dbTableName, string commandString,
            params KeyValuePair<string, object>[] parameters)
        {
            int nRet = 0;
            // Adds a command string and pairs that the accessor receives alongside the DataSet. On
            // both paths, null or empty pairs become an empty array.
            if (!DBFactory.WcfEnabled)
            {
                using (DBTransactionScope transactionScope = new DBTransactionScope(this.dbAccess.DbConnectionStringName))
                {
                    try
                    {
                        if (parameters == null || parameters.Length == 0)
                            nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName, commandString, new KeyValuePair<string, object>[] { });
                        else
                            nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName, commandString, parameters);
                        transactionScope.Commit();
                        return nRet;
                    }

                    catch (Exception ex)
                    {
                        transactionScope.Rollback();
                        throw ex;
                    }
                }
            }
            else
            {
                try
                {
                    if (parameters == null || parameters.Length == 0)
                        nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName, commandString, new KeyValuePair<string, object>[] { });
                    else
                        nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName, commandString, parameters);
                    return nRet;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// 更新数据库的数据集，event返回受影响的行数
        /// </summary>
        /// <param name="dataset">数据集对象</param>
        /// <param name="dbTableName">数据库表名称</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>event返回受影响的行数</returns>
        public int UpdateDataSetByDbParameters(DataSet dataset, string dbTableName, string commandString,
             params DbParameter[] parameters)
        {
            int nRet = 0;
            // DbParameter counterpart of UpdateDataSetByKeyValuePairs, with the same scope,
            // normalisation and rethrow behaviour.
            if (!DBFactory.WcfEnabled)
            {
                using (DBTransactionScope transactionScope = new DBTransactionScope(this.dbAccess.DbConnectionStringName))
                {
                    try
                    {
                        if (parameters == null || parameters.Length == 0)
                            nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName, commandString, new DbParameter[] { });
                        else
                            nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName, commandString, parameters);
                        transactionScope.Commit();
                        return nRet;
                    }

                    catch (Exception ex)
                    {
                        transactionScope.Rollback();
                        throw ex;
                    }
                }
            }
            else
            {
                try
                {
                    if (parameters == null || parameters.Length == 0)
                        nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName, commandString, new DbParameter[] { });
                    else
                        nRet = this.dbAccess.UpdateDataSet(dataset, dbTableName, commandString, parameters);
                    return nRet;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// 更新数据库的数据集，event返回受影响的行数
        /// </summary>
        /// <param name="dataset">数据集对象</param>
        /// <param name="dbTableName">数据库表名称</param>
        /// <param name="commandstring">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>event返回受影响的行数</returns>
        public int UpdateDataSet(DataSet dataset, string dbTableName, string commandstring, params object[] parameters)
        {
            // Formats the command through DbUtil.FormatParameters, then takes the pair-based path
            // with its transaction handling.
            return UpdateDataSetByKeyValuePairs(dataset, dbTableName, DbUtil.FormatParameters(commandstring, ParameterChar, parameters, out var pairs), pairs);
        }
        #endregion

        #region UpdateDataTable
        /// <summary>
        /// 更新数据库的数据集，event返回受影响的行数
        /// </summary>
        /// <param name="table">数据表对象</param>
        /// <param name="dbTableName">数据库表名称</param>
        /// <returns>event返回受影响的行数</returns>

        public int UpdateDataTable(DataTable table, string dbTableName)
        {
            // Wraps the table in a new DataSet, because the update path takes a DataSet. Merge
            // copies the table's schema and rows into it rather than moving the table itself.
            DataSet ds = new DataSet();
            ds.Merge(table);
            // The copy is renamed to dbTableName, so the table inside the DataSet carries the same
            // name that is passed to the update call.
            ds.Tables[0].TableName = dbTableName;
            return UpdateDataSet(ds, dbTableName);
        }
        /// <summary>
        /// 更新数据库的数据集，event返回受影响的行数
        /// </summary>
        /// <param name="table">数据表对象</param>
        /// <param name="dbTableName">数据库表名称</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>event返回受影响的行数</returns>
        public int UpdateDataTableByKeyValuePairs(DataTable table, string dbTableName,
            string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Same wrapping as UpdateDataTable, followed by the pair-based update with its command
            // and parameters.
            DataSet ds = new DataSet();
            ds.Merge(table);
            ds.Tables[0].TableName = dbTableName;
            return UpdateDataSetByKeyValuePairs(ds, dbTableName, commandString, parameters);
        }
        /// <summary>
        /// 更新数据库的数据集，event返回受影响的行数
        /// </summary>
        /// <param name="table">数据表对象</param>
        /// <param name="dbTableName">数据库表名称</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>event返回受影响的行数</returns>
        public int UpdateDataTableByDbParameters(DataTable table, string dbTableName,
          string commandString, params DbParameter[] parameters)
        {
            // Same wrapping, followed by the DbParameter-based update.
            DataSet ds = new DataSet();
            ds.Merge(table);
            ds.Tables[0].TableName = dbTableName;
            return UpdateDataSetByDbParameters(ds, dbTableName, commandString, parameters);
        }

        /// <summary>
        /// 更新数据库的数据集，event返回受影响的行数
        /// </summary>
        /// <param name="table">数据表对象</param>
        /// <param name="dbTableName">数据库表名称</param>
        /// <param name="commandString">SQL语句</param>
        /// <param name="parameters">参数描述</param>
        /// <returns>event返回受影响的行数</returns>
        public int UpdateDataTable(DataTable table, string dbTableName, string commandString, params object[] parameters)
        {
            // Formats the command and parameters, then reuses UpdateDataTableByKeyValuePairs.
            return UpdateDataTableByKeyValuePairs(table, dbTableName, DbUtil.FormatParameters(commandString, ParameterChar, parameters, out var pairs), pairs);
        }
        #endregion

        #region UpdateRow
        /// <summary>
        /// 更新数据库中的一行数据，event返回受影响的行数
        /// </summary>
        /// <remarks>
        /// 调试通过: DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1));
        ///ds.Tables[0].Rows[0]["MODIFY_TIME"] = DateTime.Now;
        ///int x = DBFactory.Default.UpdateRow(ds.Tables[0].Rows[0], "TME_DUTY");
        /// </remarks>
        public int UpdateRow(DataRow datarow, string dbTableName)
        {
            // A null row is rejected up front with a NullReferenceException whose message names
            // this method.
            if (datarow == null)
                throw new NullReferenceException(
                    "Method: UpdateRow datarow parameter is null. Type is DataRow. ");
            DataSet ds = new DataSet();
            // DataSet.Merge on a one-element row array copies that row, together with its table's
            // schema, into the new DataSet, which then holds a single table.
            ds.Merge(new DataRow[] { datarow });
            // Tables[0] is that single table; renaming it to dbTableName ties it to the table
            // being updated.
            ds.Tables[0].TableName = dbTableName;
            return UpdateDataSet(ds, dbTableName);
        }

        /// <summary>
        /// 更新数据库中的一行数据，event返回受影响的行数
        /// </summary>
        /// <remarks>
        /// 调试通过: DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1));
        ///ds.Tables[0].Rows[0]["MODIFY_TIME"] = DateTime.Now;
        ///int x = DBFactory.Default.UpdateRow(ds.Tables[0].Rows[0], "TME_DUTY", "update TME_DUTY set OP_NOTE = :OP_NOTE where DUTY_ID=1", Pair.Or(":OP_NOTE", "校验规则111"));
        /// </remarks>
        public int UpdateRowByKeyValuePairs(DataRow datarow, string dbTableName,
            string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Same null check and single-row wrapping as UpdateRow, followed by the pair-based
            // update.
            if (datarow == null)
                throw new NullReferenceException(
                    "Method: UpdateRowByKeyValuePairs datarow parameter is null. Type is DataRow. ");
            DataSet ds = new DataSet();
            ds.Merge(new DataRow[] { datarow });
            ds.Tables[0].TableName = dbTableName;
            return UpdateDataSetByKeyValuePairs(ds, dbTableName, commandString, parameters);
        }

        /// <summary>
        /// 更新数据库中的一行数据，event返回受影响的行数
        /// </summary>
        /// <remarks>
        /// 调试通过: DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1));
        ///ds.Tables[0].Rows[0]["MODIFY_TIME"] = DateTime.Now;
        ///int x = DBFactory.Default.UpdateRow(ds.Tables[0].Rows[0], "TME_DUTY",
        /// "update TME_DUTY set OP_NOTE = :OP_NOTE where DUTY_ID=1", 
        /// DBFactory.Default.CreateParameterOr(":OP_NOTE", "校验规则111"));
        /// </remarks>
        public int UpdateRowByDbParameters(DataRow datarow, string dbTableName,
            string commandString, params DbParameter[] parameters)
        {
            // Same null check and single-row wrapping, followed by the DbParameter-based update.
            if (datarow == null)
                throw new NullReferenceException(
                    "Method: UpdateRowByDbParameters datarow parameter is null. Type is DataRow. ");
            DataSet ds = new DataSet();
            ds.Merge(new DataRow[] { datarow });
            ds.Tables[0].TableName = dbTableName;
            return UpdateDataSetByDbParameters(ds, dbTableName, commandString, parameters);
        }

        /// <summary>
        /// 更新数据库中的一行数据，event返回受影响的行数
        /// </summary>
        /// <remarks>
        /// 调试通过: DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1));
        ///ds.Tables[0].Rows[0]["MODIFY_TIME"] = DateTime.Now;
        ///int x = DBFactory.Default.UpdateRow(ds.Tables[0].Rows[0], "TME_DUTY", "update TME_DUTY set OP_NOTE = :OP_NOTE where DUTY_ID=1", "校验规则111");
        /// </remarks>
        public int UpdateRow(DataRow datarow, string dbTableName, string commandString, params object[] parameters)
        {
            // Formats through DbUtil.FormatParameters; a null datarow is still rejected inside
            // UpdateRowByKeyValuePairs.
            return UpdateRowByKeyValuePairs(datarow, dbTableName, DbUtil.FormatParameters(commandString, ParameterChar, parameters, out var pairs), pairs);
        }
        #endregion

        #region UpdateRows
        /// <summary>
        /// 更新数据库中的多行数据，event返回受影响的行数
        /// </summary>
        /// <remarks>
        /// 调试通过: 
        /// DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1));
        /// ds.Tables[0].Rows[0]["MODIFY_TIME"] = DateTime.Now;
        /// DBFactory.Default.UpdateDataTable(ds.Tables[0], "TME_DUTY");
        /// </remarks>
        public int UpdateRows(string dbTableName, params DataRow[] datarows)
        {
            // A null array is rejected. An empty one returns 0 without calling the database or
            // opening a transaction scope.
            if (datarows == null)
                throw new NullReferenceException(
                    "Method: UpdateRows datarows parameter is null. Type is DataRow[]. ");
            if (datarows.Length == 0) return 0;

            DataSet ds = new DataSet();
            // The rows are merged into a new DataSet, and only its first table is renamed to
            // dbTableName, so the array is expected to hold rows of a single table.
            ds.Merge(datarows);
            ds.Tables[0].TableName = dbTableName;
            return UpdateDataSet(ds, dbTableName);
        }
        /// <summary>
        /// 更新数据库中的多行数据，event返回受影响的行数
        /// </summary>
        /// <remarks>
        /// 调试通过: 
        /// DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1));
        /// ds.Tables[0].Rows[0]["MODIFY_TIME"] = DateTime.Now;
        /// DBFactory.Default.UpdateDataTable(ds.Tables[0], "TME_DUTY");
        /// </remarks>
        public int UpdateRowsByKeyValuePairs(DataRow[] dataRows, string dbTableName, string commandString,
             params KeyValuePair<string, object>[] parameters)
        {
            if (dataRows == null)
                throw new NullReferenceException(
                    "Method: UpdateRowsByKeyValuePairs datarows parameter is null. Type is DataRow[]. ");
            // Empty input short-circuits to 0 before any DataSet is built.
            if (dataRows.Length == 0) return 0;

            DataSet ds = new DataSet();
            ds.Merge(dataRows);
            ds.Tables[0].TableName = dbTableName;
            return UpdateDataSetByKeyValuePairs(ds, dbTableName, commandString, parameters);
        }

        /// <summary>
        /// 更新数据库中的多行数据，event返回受影响的行数
        /// </summary>
        /// <remarks>
        /// 调试通过: 
        /// DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1));
        /// ds.Tables[0].Rows[0]["MODIFY_TIME"] = DateTime.Now;
        /// DBFactory.Default.UpdateDataTable(ds.Tables[0], "TME_DUTY");
        /// </remarks>
        public int UpdateRowsByDbParameters(DataRow[] dataRows, string dbTableName,
            string commandString, params DbParameter[] parameters)
        {
            if (dataRows == null)
                throw new NullReferenceException(
                    "Method: UpdateRowsByDbParameters datarows parameter is null. Type is DataRow[]. ");
            // Same null and empty handling as UpdateRowsByKeyValuePairs before the
            // DbParameter-based update.
            if (dataRows.Length == 0) return 0;

            DataSet ds = new DataSet();
            ds.Merge(dataRows);
            ds.Tables[0].TableName = dbTableName;
            return UpdateDataSetByDbParameters(ds, dbTableName, commandString, parameters);
        }

        /// <summary>
        /// 更新数据库中的多行数据，event返回受影响的行数
        /// </summary>
        /// <remarks>
        /// 调试通过: 
        /// DbDataSet ds = DBFactory.Default.ExecuteGetDataSet("select * from TME_DUTY where DUTY_ID = :DUTY_ID", Pair.Or(":DUTY_ID", 1));
        /// ds.Tables[0].Rows[0]["MODIFY_TIME"] = DateTime.Now;
        /// DBFactory.Default.UpdateDataTable(ds.Tables[0], "TME_DUTY");
        /// </remarks>
        public int UpdateRows(DataRow[] dataRows, string dbTableName, string commandString, params object[] parameters)
        {
            // In this overload the rows come first and the trailing object[] values are command
            // parameters. In UpdateRows(string, params DataRow[]), by contrast, the trailing
            // arguments are the rows themselves.
            return UpdateRowsByKeyValuePairs(dataRows, dbTableName,
                DbUtil.FormatParameters(commandString, ParameterChar, parameters, out var pairs), pairs);
        }
        #endregion
        /// <summary>
        /// 异步查询
        /// </summary>
        #region BeginAsyncQueryByKeyValuePairs
        public Guid BeginAsyncQueryByKeyValuePairs(TimeSpan timeout, string commandString, params KeyValuePair<string, object>[] parameters)
        {
            // Only null is replaced here, and an empty array is forwarded as it is. The returned
            // Guid identifies the session for GetAsyncQueryResult and AbortAsyncQuery.
            if (parameters == null)
                return this.dbAccess.BeginAsyncQuery(timeout, commandString, new KeyValuePair<string, object>[] { });
            else
                return this.dbAccess.BeginAsyncQuery(timeout, commandString, parameters);
        }
        /// <summary>
        /// DbParameter counterpart, with the same null-only substitution.
        /// </summary>
        public Guid BeginAsyncQueryByDbParameters(TimeSpan timeout, string commandString, params DbParameter[] parameters)
        {
            if (parameters == null)
                return this.dbAccess.BeginAsyncQuery(timeout, commandString, new DbParameter[] { });
            else
                return this.dbAccess.BeginAsyncQuery(timeout, commandString, parameters);

        }
        /// <summary>
        /// Formats the command and parameters through DbUtil.FormatParameters, then starts the
        /// query with the given timeout.
        /// </summary>
        public Guid BeginAsyncQuery(TimeSpan timeout, string commandString, params object[] parameters)
        {
            return BeginAsyncQueryByKeyValuePairs(timeout, DbUtil.FormatParameters(commandString, ParameterChar, parameters, out var pairs), pairs);
        }

        /// <summary>
        /// The overloads without a timeout pass TimeSpan.MaxValue to the accessor.
        /// </summary>
        public Guid BeginAsyncQueryByKeyValuePairs(string commandString, params KeyValuePair<string, object>[] parameters)
        {
            return BeginAsyncQueryByKeyValuePairs(TimeSpan.MaxValue, commandString, parameters);
        }
        public Guid BeginAsyncQueryByDbParameters(string commandString, params DbParameter[] parameters)
        {
            return BeginAsyncQueryByDbParameters(TimeSpan.MaxValue, commandString, parameters);
        }
        public Guid BeginAsyncQuery(string commandString, params object[] parameters)
        {
            return BeginAsyncQuery(TimeSpan.MaxValue, commandString, parameters);
        }

        /// <summary>
        /// Takes the Guid returned by a Begin call. The sessionID and maxRecordCount are passed
        /// straight through, so the accessor decides how many rows one call yields.
        /// </summary>
        public AsyncQueryResultData GetAsyncQueryResult(Guid sessionID, uint maxRecordCount)
        {
            return this.dbAccess.GetAsyncQueryResult(sessionID, maxRecordCount);
        }

        /// <summary>
        /// Forwarded with the Guid from a Begin call; none of the asynchronous query methods opens
        /// a transaction scope.
        /// </summary>
        public void AbortAsyncQuery(Guid sessionID)
        {
            this.dbAccess.AbortAsyncQuery(sessionID);
        }
        #endregion
        #endregion
    }
}
