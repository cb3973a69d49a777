/*
 * Abstract base for provider-specific adapters that build DbCommand and DbDataAdapter objects for
 * one named connection string. Each instance registers itself with DBConnectionPool when it is
 * constructed. On every command it asks DBTransaction for the current transaction under that name:
 * if there is one, its connection and transaction are used; otherwise a pooled connection is
 * taken. The command builders open a closed connection and set a 1800-second timeout. They then
 * fill parameters in one of three ways: from the SQL text through ParameterPattern, through the
 * derived class's DeriveProcedureParameters, or from DbParameter objects the caller built.
 * Subclasses supply the connection, the adapter, the update commands and the procedure parameter
 * derivation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Configuration;


namespace DALRALIA.DB
{
    /// <summary>
    /// 用于Windows数据绑定控件DataGridView的DBAdapter，用来提供DBTransaction功能的适配器。
    /// </summary>
    public abstract class DBAdapter : IDBAdapter
    {
        protected SessionCollection<DataReaderSessionObject> sessionList;

        protected string dbConnectionStringName;

        /// <summary>
        /// This is the prefix used to build ParameterPattern; the constructor sets '@', and derived
        /// classes may change it through ParameterChar.
        /// </summary>
        protected char parameterChar;

        #region abstract methods
        public abstract void BuildCommands(DbDataAdapter adapter);

        public abstract void DeriveProcedureParameters(DbCommand command, KeyValuePair<string, object>[] parameters);

        public abstract DbConnection CreateConnection();

        public abstract DbDataAdapter CreateAdapter();
        #endregion

        #region constructor
        public DBAdapter(string dbConnStringName)
        {
            parameterChar = '@';
            dbConnectionStringName = dbConnStringName;
            SessionList = new SessionCollection<DataReaderSessionObject>();
            // Registration receives this before any derived constructor body has run, so fields
            // assigned there are not yet set at that moment.
            DBConnectionPool.Instance.RegisterDbAdapter(this);
        }
        #endregion

        #region virtual property

        /// <summary>
        /// The value is gotten from the application configuration file.
        /// </summary>
        public virtual string ConnectionString
        {
            get
            {
                try
                {
                    string connstr = string.Empty;
                    // Lookup order: the named entry in DBConnectionStrings.ConnStrings comes
                    // first, and only if that throws is the appSettings value with the same key
                    // read; an entry that exists but is empty does not fall back.
                    try
                    {
                        connstr = DBConnectionStrings.ConnStrings[DbConnectionStringName].ConnectionString;
                    }
                    catch
                    {
                        try
                        {
                            connstr = ConfigurationManager.AppSettings[DbConnectionStringName];
                        }
                        catch { }
                    }
                    // A blank result from both sources ends in an exception that names the key; a
                    // string that is found goes through DbUtil.EFConnStrToConnectionString before
                    // it is returned.
                    if (string.IsNullOrWhiteSpace(connstr)) throw new Exception(string.Format("根据{0}未找到对应的数据库连接字符串!", DbConnectionStringName));
                    return DbUtil.EFConnStrToConnectionString(connstr);
                }
                catch (Exception ex)
                {
                    // Every failure is rethrown as a plain Exception with the same message and the
                    // original exception as InnerException.
                    throw new Exception(ex.Message, ex);
                }
            }
        }

        public virtual string ParameterPattern
        {
            get
            {
                // Example: with the default '@' this yields the regex @\w+, which matches names
                // such as @id in SQL text.
                return string.Format(@"{0}\w+", parameterChar);
            }
        }

        public virtual char ParameterChar
        {
            get { return parameterChar; }
            set { parameterChar = value; }
        }
        #endregion

        #region real property

        public string DbConnectionStringName
        {
            get
            {
                return dbConnectionStringName;
            }
        }

        /// <summary>
        /// 获取表达式绑定代理实例的connection会根据所属Transaction的有无自动选择另一个方法为DBCommand 为CreateCommand 而 DBTransction 用beginTransaction回话方法
        /// </summary>
        public virtual DbConnection Connection
        {
            get
            {
                DbConnection conn = null;
                // Inside a transaction the transaction's own connection is returned so that
                // commands join it; otherwise DBConnectionPool supplies the connection for this
                // name.
                if (Transaction == null)
                {
                    conn = DBConnectionPool.Instance.GetConnection(DbConnectionStringName);
                }
                else
                {
                    conn = Transaction.Connection;
                }
                return conn;
            }
        }

        public DBTransaction Transaction
        {
            get
            {
                // This value is not stored: every read asks DBTransaction again, so it follows
                // whatever transaction is current for this name at that moment.
                return DBTransaction.GetCurrentTransaction(DbConnectionStringName);
            }
        }

        public SessionCollection<DataReaderSessionObject> SessionList
        {
            get { return sessionList; }
            set { sessionList = value; }
        }
        #endregion

        #region protected

        protected virtual void SetValueForParameters(DbCommand command, KeyValuePair<string, object>[] parameters)
        {
            // Null or empty parameters leave every command parameter untouched.
            if (parameters != null && parameters.Length > 0)
            {
                SortedList<string, object> lst = ExtenderCenter.ToSortedList<string, object>(parameters);
                foreach (DbParameter dp in command.Parameters)
                {
                    string pn = dp.ParameterName;
                    // Output and ReturnValue parameters are skipped; each input parameter is
                    // matched by its exact ParameterName, so keys must carry the same prefix, for
                    // example "@id".
                    if (dp.Direction == ParameterDirection.Input || dp.Direction == ParameterDirection.InputOutput)
                    {
                        if (lst.ContainsKey(pn))
                        {
                            object val = lst[pn];
                            // Null values and names that were not supplied both become DBNull, so
                            // no input parameter is left unset.
                            dp.Value = val == null ? Convert.DBNull : val;
                        }
                        else
                        {
                            dp.Value = Convert.DBNull;
                        }
                    }
                }
            }
        }
        #endregion

        #region public command methods
        public virtual void DeriveParameters(bool removeNullParameters, DbCommand command,SortedList<string,object> paramValues)
        {
            // Parameters are found in CommandText with ParameterPattern; removeNullParameters and
            // the sorted values are passed on to DbUtil.DeriveParameters.
            DbUtil.DeriveParameters(command, removeNullParameters, paramValues, ParameterPattern);
        }

        /// <summary>
        /// 通过SQL及参数构建一个DBCommand对象(转为有序集合ordinary key-value-pair params 的数组)
        /// </summary>
        /// <param name="commandString"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual DbCommand CreateCommandForSQL(bool removeNullParameters, string commandString, KeyValuePair<string, object>[] parameters)
        {
            DbConnection conn = Connection;
            DbCommand command = CreateCommand(conn);
            command.CommandType = CommandType.Text;
            command.CommandText = commandString;
            // The timeout is in seconds, so 1800 is 30 minutes.
            command.CommandTimeout = 1800;
            command.Connection = conn;
            if (Transaction != null) command.Transaction = Transaction.Transaction;
            // A closed connection is opened before the parameters are derived, and this method
            // does not close it.
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            DeriveParameters(removeNullParameters, command, ExtenderCenter.ToSortedList<string, object>(parameters));
            return command;
        }

        public virtual DbCommand CreateCommandForProcedure(string procedureName, KeyValuePair<string, object>[] parameters)
        {
            DbConnection conn = Connection;
            DbCommand command = CreateCommand(conn);
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = procedureName;
            command.CommandTimeout = 1800;
            command.Connection = conn;
            if (Transaction != null) command.Transaction = Transaction.Transaction;
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            // Parameter setup is left to the derived provider class and runs after the connection
            // is open.
            DeriveProcedureParameters(command, parameters);
            return command;
        }

        protected virtual DbCommand CreateCommand(DbConnection conn)
        {
            return conn.CreateCommand();
        }

        /// <summary>
        /// Unlike the other builders, this one adds parameters as given, with no derivation or null
        /// handling, and it does not set command.Connection, relying on conn.CreateCommand to bind
        /// it.
        /// </summary>
        public virtual DbCommand CreateCommand(string commandString, CommandType cmdType, DbParameter[] parameters)
        {
            DbConnection conn = Connection;
            DbCommand command = CreateCommand(conn);
            command.CommandText = commandString;
            command.CommandTimeout = 1800;
            command.CommandType = cmdType;
            if (Transaction != null) command.Transaction = Transaction.Transaction;
            if (conn.State == ConnectionState.Closed) conn.Open();
            command.Parameters.AddRange(parameters);
            return command;
        }
        #endregion

        #region public adapter methods
        
        public virtual DbDataAdapter CreateAdapterForQuery(bool removeNullParameters, string commandString, KeyValuePair<string, object>[] parameters)
        {
            DbDataAdapter result = CreateAdapter();
            result.SelectCommand = CreateCommandForSQL(removeNullParameters, commandString, parameters);
            return result;
        }

        public virtual DbDataAdapter CreateAdapterForQuery(string commandString, DbParameter[] parameters)
        {
            DbDataAdapter result = CreateAdapter();
            result.SelectCommand = CreateCommand(commandString, CommandType.Text, parameters);
            return result;
        }

        /// <summary>
        /// 需要构建 DbDataAdapter的InsertCommand，UpdateCommand,DeleteCommand三个属性方法体
        /// </summary>
        /// <param name="commandString"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual DbDataAdapter CreateFullDataAdapter(bool removeNullParameters, string commandString, KeyValuePair<string, object>[] parameters)
        {
            DbDataAdapter result = CreateAdapterForQuery(removeNullParameters, commandString, parameters);
            // BuildCommands fills the insert, update and delete commands, and the transaction is
            // then set on each non-null command so that updates made through this adapter run
            // inside the current transaction.
            BuildCommands(result);
            if (Transaction != null)
            {
                if (result.SelectCommand != null) result.SelectCommand.Transaction = Transaction.Transaction;
                if (result.UpdateCommand != null) result.UpdateCommand.Transaction = Transaction.Transaction;
                if (result.InsertCommand != null) result.InsertCommand.Transaction = Transaction.Transaction;
                if (result.DeleteCommand != null) result.DeleteCommand.Transaction = Transaction.Transaction;
            }
            return result;
        }

        /// <summary>
        /// Works the same as the overload above, but the select command uses DbParameter objects
        /// built by the caller.
        /// </summary>
        public virtual DbDataAdapter CreateFullDataAdapter(string commandString, DbParameter[] parameters)
        {
            DbDataAdapter result = CreateAdapterForQuery(commandString, parameters);
            BuildCommands(result);
            if (Transaction != null)
            {
                if (result.SelectCommand != null) result.SelectCommand.Transaction = Transaction.Transaction;
                if (result.UpdateCommand != null) result.UpdateCommand.Transaction = Transaction.Transaction;
                if (result.InsertCommand != null) result.InsertCommand.Transaction = Transaction.Transaction;
                if (result.DeleteCommand != null) result.DeleteCommand.Transaction = Transaction.Transaction;
            }
            return result;            
        }
        #endregion
    }
}
