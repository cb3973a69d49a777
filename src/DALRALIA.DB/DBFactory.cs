/*
 * Maps provider invariant names to a DBType and, from that, creates DBAccess objects, data
 * adapters, update-command builders and stored-procedure parameter lists. SQL Server and
 * System.Data.OracleClient are handled directly. Every other DBType is served from four static
 * registries of delegates filled through the HowTo methods, and an unregistered type raises
 * NotImplementedException. The extension methods recover the provider name from the namespace of
 * the connection or adapter type. A process-wide switch set by UseWCF makes every provider name
 * resolve to DBType.WCF, so it must be set before access objects are created for it to affect
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Configuration;

using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Data.OleDb;

namespace DALRALIA.DB
{
  /// <summary>
  /// 数据库访问工厂类, 实现了工厂类设计模式
  /// 如何使用的话,请直接向作者咨询
  /// </summary>
  static public class DBFactory
  {
    /// <summary>
    /// 不再继承任何DataProvider的方式来创建Adapter,CommandBuilder等.
    /// </summary>
    #region 家族通讯录 providerName这个参数很重要哦!

    const string providerOfSqlServer = "System.Data.SqlClient";
    const string providerOfMsOracleClient = "System.Data.OracleClient";
    const string providerOfOleDb = "System.Data.OleDb";
    /// <summary>
    /// Odbc has no branch in GetDbType, so it resolves to UNKNOWN unless WCF mode is on.
    /// </summary>
    const string providerOfOdbc = "System.Data.Odbc";
    const string providerOfOracleODAC = "Oracle.DataAccess.Client";
    const string providerOfManagedOracleDataAccess = "Oracle.ManagedDataAccess.Client";
    const string providerOfMySql = "MySql.Data.MySqlClient";
    const string providerOfSqlLite = "System.Data.SQLite";
    /// <summary>
    /// GetDbType does not map EntityClient; CreateAccess(string) replaces it with the inner
    /// provider from the connection string.
    /// </summary>
    const string providerOfEntityFramework = "System.Data.EntityClient";
    const string providerOfWcf = "WCF";



    /// <summary>
    /// Registries keyed by DBType, filled by the HowTo methods and read by the matching factory
    /// method. Because they are static, a registration applies to the whole process.
    /// </summary>
    static Dictionary<DBType, Func<DbConnection, DbDataAdapter>> dicOfHowToCreateAdapters;
    static Dictionary<DBType, Action<DbDataAdapter>> dicOfHowToBuildCommands;
    static Dictionary<DBType, Action<DbCommand>> dicOfHowToDeriveProcedureParameters;
    static Dictionary<DBType, Func<string, DBAccess>> dicOfHowToCreateAccess;
    #endregion

    /// <summary>
    /// Global switch read by GetDbType on every call.
    /// </summary>
    static bool _use_wcf = false;

    static string _wcf_db_server_full_address;

    /// <summary>
    /// 当前是否适用WCF访问数据库,外部的实用性是这样:如果 useWcf=true, 那么不管你传递什么样的providerName名,都将适用WCF方式
    /// 否则providerName名会起作用
    /// </summary>
    public static string WCF_DB_SERVER_FULL_ADDRESS
    {
      get { return _wcf_db_server_full_address; } set { _wcf_db_server_full_address = value; }
    }
    public static void UseWCF(bool useWcf)
    {
      _use_wcf = useWcf;
    }
    public static bool WcfEnabled
    {
      get { return _use_wcf; }
    }

    public static DBType GetDbType(string providerName)
    {
      // Every concrete provider match also requires WCF mode to be off; with UseWCF(true), any
      // name, even an unknown one, returns WCF. For example, "System.Data.OleDb" gives Access with
      // the switch off and WCF with it on, and "System.Data.Odbc" gives UNKNOWN with it off.
      if (providerName == providerOfSqlServer && _use_wcf == false) return DBType.SqlServer;
      else if (providerName == providerOfMsOracleClient && _use_wcf == false) return DBType.MSOracle;
      else if (providerName == providerOfOleDb && _use_wcf == false) return DBType.Access;
      else if (providerName == providerOfOracleODAC && _use_wcf == false) return DBType.OracleDataAccess;
      else if (providerName == providerOfManagedOracleDataAccess && _use_wcf == false) return DBType.OraManagedDataAccess;
      else if (providerName == providerOfMySql && _use_wcf == false) return DBType.MySql;
      else if (providerName == providerOfSqlLite && _use_wcf == false) return DBType.SQLite;
      else if (providerName == providerOfWcf || _use_wcf == true) return DBType.WCF;
      else return DBType.UNKNOWN;
    }

    /// <summary>
    /// Creates the four empty registries before any member of the class is used.
    /// </summary>
    static DBFactory()
    {
      if (dicOfHowToCreateAdapters == null)
      {
        dicOfHowToCreateAdapters = new Dictionary<DBType, Func<DbConnection, DbDataAdapter>>();
      }
      if (dicOfHowToBuildCommands == null)
      {
        dicOfHowToBuildCommands = new Dictionary<DBType, Action<DbDataAdapter>>();
      }
      if (dicOfHowToDeriveProcedureParameters == null)
      {
        dicOfHowToDeriveProcedureParameters = new Dictionary<DBType, Action<DbCommand>>();
      }
      if (dicOfHowToCreateAccess == null)
      {
        dicOfHowToCreateAccess = new Dictionary<DBType, Func<string, DBAccess>>();
      }
    }

    public static void HowToCreateAdapter(DBType dbtype, Func<DbConnection, DbDataAdapter> methodOfCreator)
    {
      // Registering the same DBType again replaces the earlier delegate, so the last registration
      // wins; the three methods below follow the same rule.
      if (dicOfHowToCreateAdapters.Keys.Contains(dbtype)) dicOfHowToCreateAdapters[dbtype] = methodOfCreator;
      else dicOfHowToCreateAdapters.Add(dbtype, methodOfCreator);
    }
    public static void HowToBuildCommands(DBType dbtype, Action<DbDataAdapter> methodOfBuildCommand)
    {
      if (dicOfHowToBuildCommands.Keys.Contains(dbtype)) dicOfHowToBuildCommands[dbtype] = methodOfBuildCommand;
      else dicOfHowToBuildCommands.Add(dbtype, methodOfBuildCommand);
    }
    public static void HowToDeriveProcedureParameters(DBType dbtype, Action<DbCommand> methodOfDeriveProParam)
    {
      if (dicOfHowToDeriveProcedureParameters.Keys.Contains(dbtype)) dicOfHowToDeriveProcedureParameters[dbtype] = methodOfDeriveProParam;
      else dicOfHowToDeriveProcedureParameters.Add(dbtype, methodOfDeriveProParam);
    }
    public static void HowToCreateAccess(DBType dbtype, Func<string, DBAccess> methodOfCreateAccess)
    {
      if (dicOfHowToCreateAccess.Keys.Contains(dbtype)) dicOfHowToCreateAccess[dbtype] = methodOfCreateAccess;
      else dicOfHowToCreateAccess.Add(dbtype, methodOfCreateAccess);
    }

    /// <summary>
    /// 可以用扩展方法的形式实现下面的功能，不过还是直接用简单的实现吧
    /// </summary>

    public static DbDataAdapter CreateAdapter(this DbConnection conn)
    {
      // The provider name is the namespace of the connection's runtime type, for example
      // System.Data.SqlClient for SqlConnection. The built-in adapters are returned without a
      // connection, while a registered creator receives conn.
      string providerName = conn.GetType().Namespace;

      string msg = string.Format("系统暂不提供对{0}的DBAccess支持!", providerName);

      DBType dbType = DBFactory.GetDbType(providerName);

      if (dbType == DBType.SqlServer) return new SqlDataAdapter();
      else if (dbType == DBType.MSOracle) return new OracleDataAdapter();
      else
      {
        try
        {
          // Any DBType without a registered creator, including UNKNOWN and an unregistered WCF,
          // turns the KeyNotFoundException into NotImplementedException.
          Func<DbConnection, DbDataAdapter> fun = dicOfHowToCreateAdapters[dbType];
          return fun.Invoke(conn);
        }
        catch (KeyNotFoundException) { throw new NotImplementedException(msg); }
      }
    }

    public static void BuildCommands(this DbDataAdapter adapter)
    {
      string providerName = adapter.GetType().Namespace;
      string msg = string.Format("系统暂不提供对{0}的DBAccess支持!", providerName);

      DBType dbType = DBFactory.GetDbType(providerName);

      if (dbType == DBType.SqlServer)
      {
        // The builder attaches itself to the adapter to generate its insert, update and delete
        // commands. OverwriteChanges makes update and delete match rows by primary key only, so
        // the last write wins over concurrent changes.
        var builder = new SqlCommandBuilder(adapter as SqlDataAdapter);
        builder.ConflictOption = ConflictOption.OverwriteChanges; //Net4.0的并发问题
      }
      else if (dbType == DBType.MSOracle)
      {
        var builder = new OracleCommandBuilder(adapter as OracleDataAdapter);
        builder.ConflictOption = ConflictOption.OverwriteChanges;
      }
      else
      {
        // In WCF mode nothing is built and no error is raised.
        if (dbType == DBType.WCF)
        {
          ///WCF情况下不需要构造。
        }
        else
        {
          try
          {
            Action<DbDataAdapter> build = dicOfHowToBuildCommands[dbType];
            build.Invoke(adapter);
          }
          catch (KeyNotFoundException) { throw new NotImplementedException(msg); }
        }
      }


    }

    public static void DeriveProcedureParameters(this DbConnection conn, DbCommand cmd)
    {
      string providerName = conn.GetType().Namespace;

      string msg = string.Format("系统暂不提供对{0}的DBAccess支持!", providerName);

      DBType dbType = DBFactory.GetDbType(providerName);

      if (dbType == DBType.SqlServer)
      {
        // DeriveParameters asks the server for the procedure's parameter list, so cmd needs an
        // open connection and CommandType.StoredProcedure.
        SqlCommandBuilder.DeriveParameters(cmd as SqlCommand);
      }
      else if (dbType == DBType.MSOracle)
      {
        OracleCommandBuilder.DeriveParameters(cmd as OracleCommand);
      }
      else
      {
        if (dbType == DBType.WCF)
        {
          //此情况跳过,不需要调用创建参数的功能
        }
        else
        {
          try
          {
            Action<DbCommand> derive = dicOfHowToDeriveProcedureParameters[dbType];
            derive.Invoke(cmd);
          }
          catch (KeyNotFoundException) { throw new NotImplementedException(msg); }
        }
      }
    }

    /// <summary>
    /// 通过字符串的路由方式选择不同的类
    /// </summary>
    /// <param name="dbConnectionStringName"></param>
    /// <returns></returns>
    public static DBAccess CreateAccess(string dbConnectionStringName)
    {
      // The provider name comes from the named entry in DBConnectionStrings.ConnStrings.
      string providerName = DBConnectionStrings.ConnStrings[dbConnectionStringName].ProviderName;
      if (providerName == providerOfEntityFramework) //这种情况下connectionString的值会有Provider之类的额外属性有,必须特殊处理,我从ConnectionString中解析提取！
      {
        DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
        builder.ConnectionString = DBConnectionStrings.ConnStrings[dbConnectionStringName].ConnectionString;
        // For an EntityClient entry, the real provider is read from the provider keyword of the
        // connection string; for example, provider=System.Data.SqlClient gives DBType.SqlServer.
        providerName = builder["provider"].ToString();
      }

      string msg = string.Format("系统暂不提供对{0}的DBAccess支持,您可以通過DBAccessFactory.Setup方法進行註冊後再試試看!", providerName);

      DBType dbType = DBFactory.GetDbType(providerName);

      // SQL Server and System.Data.OracleClient get their built-in access classes; any other
      // DBType needs a delegate registered through HowToCreateAccess.
      if (dbType == DBType.SqlServer) return new SqlServer(dbConnectionStringName);
      else if (dbType == DBType.MSOracle) return new OracleClientDataAccess(dbConnectionStringName);
      else
      {
        try
        {
          Func<string, DBAccess> fun = dicOfHowToCreateAccess[dbType];
          return fun.Invoke(dbConnectionStringName);
        }
        catch (KeyNotFoundException) { throw new NotImplementedException(msg); }
      }
    }
    /// <summary>
    /// 通过连接字符串在web.config中的顺序下标位置来获得DB Access对象，主要应对直接在config中通过VS2005比较麻烦，几次测试没成功的问题
    /// </summary>
    /// <param name="indexOfDbConnectionStringName">从0开始</param>
    /// <returns></returns>
    public static DBAccess CreateAccess(int indexOfDbConnectionStringName)
    {
      // The index is the 0-based position in DBConnectionStrings.ConnStrings, and the entry's own
      // name is passed on. Its provider name is used without the EntityClient unwrapping done by
      // the name overload.
      ConnectionStringSettings settings = DBConnectionStrings.ConnStrings[indexOfDbConnectionStringName];
      string providerName = settings.ProviderName;
      string dbConnectionStringName = settings.Name;

      string msg = string.Format("系统暂不提供对{0}的DBAccess支持,您可以通過DBAccessFactory.Setup方法進行註冊後再試試看!", providerName);

      DBType dbType = DBFactory.GetDbType(providerName);


      if (dbType == DBType.SqlServer) return new SqlServer(dbConnectionStringName);
      else if (dbType == DBType.MSOracle) return new OracleClientDataAccess(dbConnectionStringName);
      else
      {
        try
        {
          Func<string, DBAccess> fun = dicOfHowToCreateAccess[dbType];
          return fun.Invoke(dbConnectionStringName);
        }
        catch (KeyNotFoundException) { throw new NotImplementedException(msg); }
      }
    }
    /// <summary>
    /// 通过连接字符串的Name和提供程序的ProviderName的来创建访问对象。
    /// </summary>
    /// <param name="dbConnectionStringName">暂时没在DBAccess内部起作用，在连接字符串中起作用!</param>
    /// <param name="providerName"></param>
    /// <returns></returns>
    public static DBAccess CreateAccess(string dbConnectionStringName, string providerName)
    {
      string msg = string.Format("系统暂不提供对{0}的DBAccess支持!", providerName);

      // The caller supplies the provider name, so the configuration entry's provider is not
      // consulted here.
      DBType dbType = DBFactory.GetDbType(providerName);


      if (dbType == DBType.SqlServer) return new SqlServer(dbConnectionStringName);
      else if (dbType == DBType.MSOracle) return new OracleClientDataAccess(dbConnectionStringName);
      else
      {
        try
        {
          Func<string, DBAccess> fun = dicOfHowToCreateAccess[dbType];
          return fun.Invoke(dbConnectionStringName);
        }
        catch (KeyNotFoundException) { throw new NotImplementedException(msg); }
      }
    }
  }
}
