using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace DALRALIA.DB
{
    public class SqlServerAdapter : DBAdapter
    {
        public SqlServerAdapter(string dbConnStringName):base(dbConnStringName) {
       
        }

       
        /// <summary>
        /// 创建数据库连接
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// 创建数据库适配器
        /// </summary>
        public override DbDataAdapter CreateAdapter()
        {
            return new SqlDataAdapter();
        }

        /// <summary>
        /// 创建数据库命令
        /// </summary>
        protected override DbCommand CreateCommand(DbConnection conn)
        {
            return (conn as SqlConnection).CreateCommand();
        }

        /// <summary>
        /// 创建自动构建增删改操作的命令
        /// </summary>
        public override void BuildCommands(DbDataAdapter adapter)
        {
            var commandBuilder = new SqlCommandBuilder(adapter as SqlDataAdapter);
            commandBuilder.ConflictOption = ConflictOption.OverwriteChanges;
        }

        /// <summary>
        /// 设置参数值
        /// </summary>
        protected override  void SetValueForParameters(DbCommand command, KeyValuePair<string, object>[] parameters)
        {
            // Null or empty input leaves every parameter as derived.
            if (parameters == null || parameters.Length == 0)
                return;
            var escapeParams = parameters.ToSortedList();
            foreach (DbParameter dp in command.Parameters)
            {
                // Derived names carry '@', so "@UserId" is matched against the key "UserId".
                var paramName = dp.ParameterName.Replace("@", "");
                // Output and ReturnValue parameters are left alone; an input with no matching key,
                // or with a null value, is sent as DBNull.
                if (dp.Direction == ParameterDirection.Input || dp.Direction == ParameterDirection.InputOutput)
                {
                    if (escapeParams.ContainsKey(paramName))
                    {
                        object paramValue = escapeParams[paramName];
                        dp.Value = paramValue == null ? Convert.DBNull : paramValue;
                    }
                    else
                        dp.Value = Convert.DBNull;
                }

            }
        }

        /// <summary>
        /// 解析存储过程参数
        /// </summary>
        public override void DeriveProcedureParameters(DbCommand command, KeyValuePair<string, object>[] parameters)
        {
            // Derivation fills the command's parameter collection from the procedure's definition
            // before any values are set.
            SqlCommandBuilder.DeriveParameters(command as SqlCommand);
            SetValueForParameters(command, parameters);
        }
    }
}
