/*
 * Oracle implementation of DBAdapter built on System.Data.OracleClient, supplying connections,
 * data adapters, commands and command builders, and using ':' as the parameter prefix. Connections
 * are returned closed unless the connection string mentions SYSDBA or DBA.AlterCurrentSchema is
 * set; in those cases they come back already open, with the session's current schema switched to
 * DBA.DefaultSchemaName. Stored procedure parameters are derived from the database and then filled
 * by the base class's SetValueForParameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Linq;

namespace DALRALIA.DB
{
    public class OracleClientDataAccessAdapter : DBAdapter
    {
        
        public OracleClientDataAccessAdapter(string dbConnStringName):base(dbConnStringName)
        {
            parameterChar = ':';
        }

        private void AlterSession(OracleConnection conn,string schemaName)
        {
            try
            {
                var sql = string.Format(" ALTER SESSION SET CURRENT_SCHEMA={0} ", schemaName);
                var command = conn.CreateCommand();
                command.CommandText = sql;
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // On failure the connection is disposed before rethrowing, so CreateConnection
                // never returns a connection left open on the wrong schema.
                conn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
        public override DbConnection CreateConnection()
        {
            var conn = new OracleConnection(ConnectionString);
            // The SYSDBA check ignores case because the whole string is upper-cased first.
            if (ConnectionString.ToUpper().Contains("SYSDBA") || DBA.AlterCurrentSchema)
            {
                conn.Open();
                AlterSession(conn,DBA.DefaultSchemaName);
            }
            return conn;
        }

        /// <summary>
        /// 创建数据库适配器
        /// </summary>
        public override DbDataAdapter CreateAdapter()
        {
            return new OracleDataAdapter();
        }
      
        /// <summary>
        /// 创建数据库命令
        /// </summary>
        protected override DbCommand CreateCommand(DbConnection conn)
        {
            return (conn as OracleConnection).CreateCommand();
        }
       

        /// <summary>
        /// 创建自动构建增删改操作的命令
        /// </summary>
        public override void BuildCommands(DbDataAdapter adapter)
        {
            var commandBuilder = new OracleCommandBuilder(adapter as OracleDataAdapter);
            // OverwriteChanges makes the generated UPDATE and DELETE match rows on the primary key
            // only, so the last write wins.
            commandBuilder.ConflictOption = ConflictOption.OverwriteChanges;
        }
       
        /// <summary>
        /// 解析存储过程参数
        /// </summary>
        public override void DeriveProcedureParameters(DbCommand command, KeyValuePair<string, object>[] parameters)
        {
            OracleCommandBuilder.DeriveParameters(command as OracleCommand);
            SetValueForParameters(command, parameters);
        }
       
    }
}
