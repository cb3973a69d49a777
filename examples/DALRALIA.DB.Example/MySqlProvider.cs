/*
 * Adds MySQL support to the data layer from outside it. MySqlAccess binds a MySqlAdapter to the
 * named connection string and tags itself as DBType.MySql. Its static Register gives DBFactory
 * four factories under that type: access, data adapter, command building and procedure-parameter
 * derivation. The example calls Register before touching DBA. The adapter's instance methods and
 * the factory registrations share BuildMySqlCommands and MySqlCommandBuilder.DeriveParameters, so
 * both routes configure commands the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace DALRALIA.DB
{
    /// <summary>
    /// 调用方提供的MySQL(MariaDB)数据访问类: DBFactory不内置MySQL, 由调用方在第一次使用DBA之前注册
    /// </summary>
    public class MySqlAccess : DBAccess
    {
        public MySqlAccess(string dbConnStringName) : base(dbConnStringName)
        {
            Adapter = new MySqlAdapter(dbConnStringName);
            DatabaseType = DBType.MySql;
        }

        /// <summary>
        /// 获取数据库系统时间
        /// </summary>
        public override DateTime GetServerDate()
        {
            // NOW() is evaluated by the server, so this reports the database clock rather than the
            // local machine's.
            return Convert.ToDateTime(ExecuteScalar("SELECT NOW()"));
        }

        /// <summary>
        /// 向DBFactory注册MySQL的访问类, 以及DbConnection扩展方法所用的适配器、命令构建和存储过程参数推导
        /// </summary>
        public static void Register()
        {
            DBFactory.HowToCreateAccess(DBType.MySql, name => new MySqlAccess(name));
            // The connection argument is ignored; each call returns a new MySqlDataAdapter that is
            // not bound to any command.
            DBFactory.HowToCreateAdapter(DBType.MySql, conn => new MySqlDataAdapter());
            DBFactory.HowToBuildCommands(DBType.MySql, MySqlAdapter.BuildMySqlCommands);
            // The cast throws InvalidCastException if the command is not a MySqlCommand.
            DBFactory.HowToDeriveProcedureParameters(DBType.MySql, cmd => MySqlCommandBuilder.DeriveParameters((MySqlCommand)cmd));
        }
    }

    /// <summary>
    /// MySQL(MariaDB)的DBAdapter
    /// </summary>
    public class MySqlAdapter : DBAdapter
    {
        public MySqlAdapter(string dbConnStringName) : base(dbConnStringName)
        {
        }

        public override DbConnection CreateConnection()
        {
            return new MySqlConnection(ConnectionString);
        }

        public override DbDataAdapter CreateAdapter()
        {
            return new MySqlDataAdapter();
        }

        public override void BuildCommands(DbDataAdapter adapter)
        {
            BuildMySqlCommands(adapter);
        }

        internal static void BuildMySqlCommands(DbDataAdapter adapter)
        {
            // Creating the builder attaches it to the adapter, which then generates insert, update
            // and delete commands, so the local variable does not need to be kept.
            var commandBuilder = new MySqlCommandBuilder((MySqlDataAdapter)adapter);
            // OverwriteChanges makes generated updates and deletes match rows by primary key only,
            // so the last write wins.
            commandBuilder.ConflictOption = ConflictOption.OverwriteChanges;
        }

        public override void DeriveProcedureParameters(DbCommand command, KeyValuePair<string, object>[] parameters)
        {
            // The server is queried for the procedure's parameter list first, so the values can
            // only be assigned after Parameters has been filled.
            MySqlCommandBuilder.DeriveParameters((MySqlCommand)command);
            SetValueForParameters(command, parameters);
        }
    }
}
