/*
 * Provides database-neutral query, update, stored-procedure, paging and streamed-read operations
 * on top of an IDBAdapter that derived classes assign. Each public operation asks the adapter to
 * build a DbCommand or DbDataAdapter. It then hands that object, with the adapter's current
 * Transaction, to DbUtil to execute, so all calls share one adapter's connection and transaction.
 * Most operations come in two overloads: one takes name/value pairs and lets the adapter create
 * the parameters, the other takes ready-made DbParameter objects. Large results can be streamed:
 * BeginAsyncQuery stores an open reader in the adapter's SessionList under a Guid,
 * GetAsyncQueryResult pulls batches of rows, and the session is closed at end of data, on a read
 * error or through AbortAsyncQuery.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace DALRALIA.DB
{
  /// <summary>
  /// 数据库访问类,这是该类库的基础类,实现了IDBAccess接口的大部分方法，将连接字符串和DbFactory抽象出来，使用者不用知道是什么数据库或具体的Connection类.
  /// 其使用方式请向作者咨询，这是最基础和最简单的封装
  /// </summary>
  public partial class DBAccess :IDBAccess
  {
    /// <summary>
    /// 默认构造函数就是为了简洁.
    /// 客户程序如何使用dbconnectionstring?如何创建这个抽象类的子类?要求提供一个工厂类来产生具体的子类对象,在这个工厂类里静态方法里
    /// 先进行路由在选择具体要返回的工厂方法!实现工厂方法也异常简单!
    /// </summary>
    /// <param name="dbConnStringName"></param>
    public DBAccess(string dbConnStringName)
    {
      // Only the connection-string name is stored here. Adapter and DatabaseType stay unset, so a
      // derived type must assign them through their protected setters before any operation runs,
      // because every operation dereferences Adapter.
      dbConnectionStringName = dbConnStringName;
    }

    #region IDBAccess 成员

    /// <summary>
    /// 8-31新的属性,用在WCF中DataService操作具体数据库
    /// </summary>
    protected string dbConnectionStringName;
    /// <summary>
    /// In this class the setter only replaces the field and touches nothing else, such as Adapter.
    /// </summary>
    public virtual string DbConnectionStringName
    {
      get { return dbConnectionStringName; } set { dbConnectionStringName = value; } //此属性存在的目的用于匿名WCF调用，每次对它的赋值会使服务对象callcontext改变！
    }

    #region Adapter相关

    /// <summary>
    /// Adapter: 声明DbConnection, 并在构造函数中赋值，当调用DBAccess的子类的构造函数时，总是先调用DBAccess类的构造函数, 如果放在子类中new 产生的话，就是subType类型的对象，而不能给父类的adapter引用调用
    /// adapter由于其自带的DbConnection可以创建很多其他对象, 这也是它把connection放在它身上的原因
    /// 对于web方式SQLHelper来说，connection不能作为参数传到web service中,而adapter可以作为参数; 当作为参数时就没有tcontext, connection对象等.
    /// </summary>
    protected IDBAdapter adapter;
    public virtual IDBAdapter Adapter
    {
      get { return adapter; }
      protected set { adapter = value; } //1-7 添加
    }

    public virtual DBType DatabaseType { get; protected set; } //在构造函数里完成

    /// <summary>
    /// 查询参数的前缀如：@,: ,?等,在每种数据提供程序中是不同的
    /// </summary>
    public virtual char ParameterChar
    {
      // Both get and set pass straight through to the adapter, so they throw
      // NullReferenceException while Adapter is unset.
      get { return adapter.ParameterChar; } set { adapter.ParameterChar = value; }
    }
    #endregion

    /// <summary>
    /// Returns the local machine's clock, not the database server's; derived types can override it
    /// to ask the server instead.
    /// </summary>
    public virtual DateTime GetServerDate()
    {
      return DateTime.Now;
    }

    /// <summary>
    /// Passing true lets the adapter create parameters from the name/value pairs. Any failure is
    /// rethrown as a plain Exception carrying the original as InnerException, so callers that catch
    /// provider-specific exception types must look at InnerException.
    /// </summary>
    public virtual DataSet GetDataSet(string commandString, params KeyValuePair<string, object>[] parameters)
    {
      try
      {
        DbDataAdapter adapter = Adapter.CreateAdapterForQuery( /**auto build params is true */true, commandString, parameters);
        return DbUtil.GetDataSet(adapter, Adapter.Transaction);
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("{0}\r\n", ex.Message), ex);
      }
    }
    /// <summary>
    /// Same flow as the name/value overload, but the given DbParameter objects are used as they
    /// are.
    /// </summary>
    public virtual DataSet GetDataSet(string commandString, params DbParameter[] parameters)
    {
      try
      {
        DbDataAdapter adapter = Adapter.CreateAdapterForQuery(commandString, parameters);
        return DbUtil.GetDataSet(adapter, Adapter.Transaction);
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("{0}\r\n", ex.Message), ex);
      }
    }

    /// <summary>
    /// 2010-06-24 修改
    /// 获得分页后的表
    /// </summary>
    /// <param name="allCount">如果allCount等于0,那么数据库访问对象返回满足条件的所有记录数量;如果>0的话,就不在查询记录总数了,页面会保存并往回送.</param>
    public virtual DataSet GetDataTableForPaging(string strSQLInfo, string strWhere, int pageSize, int pageNumber, int allCount)
    {
      try
      {
        // SQLPage rewrites the query into the paging syntax of DatabaseType. The result runs with
        // an empty parameter array, so strSQLInfo and strWhere must carry literal values, not
        // parameter placeholders.
        string strFinalSQLInfo = SQLPage.MakeSQLStringByPage(DatabaseType, strSQLInfo, strWhere, pageSize, pageNumber, allCount);
        return GetDataSet(strFinalSQLInfo, new KeyValuePair<string, object>[0]);
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("{0} \\r\\n ", ex.Message), ex);
      }
    }

    /// <summary>
    /// 获得数据表的结构,即查询AdoNet对象的Schema，不返回任何纪录
    /// </summary>
    /// <param name="commandString">命令字符串</param>
    public virtual DataSet GetDataSetSchema(string commandString, params KeyValuePair<string, object>[] parameters)
    {
      try
      {
        string sCommand = commandString;
        // Every whole-word WHERE, in any case and including ones inside subqueries, gets an
        // always-false 1=2 test, so columns come back but no rows. For example "select * from T
        // where id=@id" becomes "select * from T WHERE 1=2 AND  id=@id". Text without WHERE is
        // left unchanged by this step before the DbUtil.C_TABLESCHEMA_SELECT template wraps it.
        sCommand = Regex.Replace(sCommand, @"\bWHERE\b", "WHERE 1=2 AND ", RegexOptions.IgnoreCase);
        DbDataAdapter adapter = Adapter.CreateAdapterForQuery(true, string.Format(DbUtil.C_TABLESCHEMA_SELECT, sCommand), parameters);
        return DbUtil.GetDataSet(adapter, Adapter.Transaction);
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("{0}\r\n", ex.Message), ex);
      }
    }
    public virtual DataSet GetDataSetSchema(string commandString, params DbParameter[] parameters)
    {
      try
      {
        string sCommand = commandString;
        sCommand = Regex.Replace(sCommand, @"\bWHERE\b", "WHERE 1=2 AND ", RegexOptions.IgnoreCase);
        DbDataAdapter adapter = Adapter.CreateAdapterForQuery(string.Format(DbUtil.C_TABLESCHEMA_SELECT, sCommand), parameters);
        return DbUtil.GetDataSet(adapter, Adapter.Transaction);
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format("{0}\r\n", ex.Message), ex);
      }
    }

    /// <summary>
    /// The adapter's Transaction is passed along so the statement runs in the same transaction as
    /// the other calls on this object.
    /// </summary>
    public virtual int ExecuteNonQuery(string commandString, params KeyValuePair<string, object>[] parameters)
    {
      DbCommand comm = Adapter.CreateCommandForSQL( /**auto build params is true */true, commandString, parameters);
      return DbUtil.ExecuteNonQuery(comm, Adapter.Transaction);
    }
    public virtual int ExecuteNonQuery(string commandString, params DbParameter[] parameters)
    {
      DbCommand comm = Adapter.CreateCommand(commandString, CommandType.Text, parameters);
      return DbUtil.ExecuteNonQuery(comm, Adapter.Transaction);
    }

    /// <summary>
    /// The adapter builds the procedure's parameters from the name/value pairs, and DbUtil builds
    /// the returned SortedList from the executed command.
    /// </summary>
    public virtual SortedList<string, object> ExecuteProcedure(string procedureName, params KeyValuePair<string, object>[] parameters)
    {
      DbCommand cmd = Adapter.CreateCommandForProcedure(procedureName, parameters);
      return DbUtil.ExecuteProcedure(cmd, Adapter.Transaction);
    }
    public virtual SortedList<string, object> ExecuteProcedure(string procedureName, params DbParameter[] parameters)
    {
      DbCommand cmd = Adapter.CreateCommand(procedureName, CommandType.StoredProcedure, parameters);
      return DbUtil.ExecuteProcedure(cmd, Adapter.Transaction);
    }
    public virtual DataTable ExecuteProcedureGetTable(string procedureName, params DbParameter[] parameters)
    {
      DbDataAdapter da = Adapter.CreateAdapter();
      da.SelectCommand = Adapter.CreateCommand(procedureName, CommandType.StoredProcedure, parameters);
      //注意 这里没有运用IDbDataAdapter接口，而是直接使用了其继承类的派生类, 这是与前面的做法不一致的
      DataSet ds = DbUtil.GetDataSet(da, Adapter.Transaction);
      // Only the first table of the filled DataSet is returned; any further result sets from the
      // procedure are dropped.
      return ds.Tables[0];
    }

    //执行统计
    public virtual object ExecuteScalar(string commandString, params KeyValuePair<string, object>[] parameters)
    {
      DbCommand comm = Adapter.CreateCommandForSQL( /**auto build params is true */true, commandString, parameters); //sql为查询统计语句
      return DbUtil.ExecuteScalar(comm, Adapter.Transaction);
    }
    public virtual object ExecuteScalar(string commandString, params DbParameter[] parameters)
    {
      DbCommand comm = Adapter.CreateCommand(commandString, CommandType.Text, parameters); //sql为查询统计语句
      return DbUtil.ExecuteScalar(comm, Adapter.Transaction);
    }


    //@仅提供sqlServer, oracle 如果是Access, MySql, 其它 可以采用*这个通配符!, 也可以用通配符参数?
    public virtual SortedList<string, Type> GetDbParamtersByCommandString(string commandString, params KeyValuePair<string, object>[] parameters)
    {
      //如果没有参数,由数据库访问对象(DBAccess)自动创建参数(用推断的方式)，如果有参数则返回参数中的参数类型，参数可能是简单的(比如会返回所有值类型为StringType的类型)
      if (parameters != null && parameters.Length > 0)
      {
        // With parameters given, the adapter builds a command from them and DbUtil reports a type
        // for each parameter.
        DbCommand cmd = Adapter.CreateCommandForSQL(true, commandString, parameters);
        return DbUtil.GetDbParameters(cmd, Adapter.Transaction);
      }
      else
      {
        // Without parameters, the names are cut out of the text using the adapter's prefix
        // character, and every one is typed as string. SortedList.Add throws ArgumentException if
        // the same name comes back twice.
        string[] sParameters = DbUtil.GetParameterFromCommandString(commandString, this.Adapter.ParameterChar);  //oracle 似乎是以 : 引导的参数名:xxxx
        SortedList<string, Type> list = new SortedList<string, Type>();
        foreach (string param in sParameters)
          list.Add(param, typeof(string));
        return list;
      }
    }

    public virtual int UpdateDataSet(DataSet dataset, string dbTableName)
    {
      // A blank or whitespace table name falls back to the TableName of the DataSet's first table.
      // That name is also passed to DbUtil and fills the DbUtil.C_TABLESELECT template for the
      // adapter's select command.
      string sTableName = string.IsNullOrWhiteSpace(dbTableName) ? dataset.Tables[0].TableName : dbTableName;
      DbDataAdapter adapter = Adapter.CreateFullDataAdapter( /**auto build params is true */true, string.Format(DbUtil.C_TABLESELECT, sTableName));
      return DbUtil.UpdateDataSet(dataset, sTableName, adapter, Adapter.Transaction);
    }
    public virtual int UpdateDataSet(DataSet dataset, string dbTableName, string commandString, params KeyValuePair<string, object>[] parameters)
    {
      // A blank commandString falls back to the table-select overload, and the parameters are then
      // ignored.
      if (string.IsNullOrWhiteSpace(commandString)) return this.UpdateDataSet(dataset, dbTableName);

      DbDataAdapter adapter = Adapter.CreateFullDataAdapter( /**auto build params is true */true, commandString, parameters);
      return DbUtil.UpdateDataSet(dataset, dbTableName, adapter, Adapter.Transaction);
    }
    public virtual int UpdateDataSet(DataSet dataset, string dbTableName, string commandString, params DbParameter[] parameters)
    {
      // As in the name/value overload, a blank commandString falls back to the table-select form
      // and drops the parameters.
      if (string.IsNullOrWhiteSpace(commandString)) return this.UpdateDataSet(dataset, dbTableName);

      DbDataAdapter adapter = this.Adapter.CreateFullDataAdapter(commandString, parameters);
      return DbUtil.UpdateDataSet(dataset, dbTableName, adapter, Adapter.Transaction);
    }

    #region 异步方式阅读大数据表的方法
    /// <summary>
    /// Handles the SessionList's SessionClose event. The sender is the closing session, and
    /// disposing its DataReaderSessionObject closes the reader and the connection. Any exception,
    /// including one from a sender of another type, is swallowed so that closing the session
    /// carries on.
    /// </summary>
    protected virtual void SessionList_SessionClose(object sender, EventArgs e)
    {
      try
      {
        Session<DataReaderSessionObject> session = sender as Session<DataReaderSessionObject>;
        DataReaderSessionObject drso = session.Content;

        if (drso != null) drso.Dispose();
      }
      catch { }
    }

    public virtual Guid BeginAsyncQuery(TimeSpan timeout, string commandString, params KeyValuePair<string, object>[] parameters)
    {
      DbCommand cmd = Adapter.CreateCommandForSQL(true, commandString, parameters);

      // The connection is opened only when it is closed, so an already open connection is reused.
      if (cmd.Connection.State == ConnectionState.Closed) cmd.Connection.Open();

      // This overload reads without CommandBehavior.CloseConnection; the connection is closed by
      // DataReaderSessionObject.Dispose when the session is disposed.
      DbDataReader r = cmd.ExecuteReader();
      DataReaderSessionObject drso = new DataReaderSessionObject
      {
        Connection = cmd.Connection,
        DataReader = r,
        SchemaTable = DbUtil.GetTableSchemaByDBDataReader(r)
      };

      // The handler is attached only while no SessionClose handler exists, so repeated queries do
      // not stack duplicate subscriptions on the shared event.
      if (this.Adapter.SessionList.IsSessionCloseNull())
      {
        //这是静态事件,必须加上,以消除泄漏
        this.Adapter.SessionList.SessionClose += new EventHandler(this.SessionList_SessionClose);
      }

      // The returned Guid is the only key for later GetAsyncQueryResult and AbortAsyncQuery calls;
      // the timeout is handed to the session list as is.
      return this.Adapter.SessionList.StartSession(drso, timeout);
    }
    public virtual Guid BeginAsyncQuery(TimeSpan timeout, string commandString, params DbParameter[] parameters)
    {
      DbCommand cmd = Adapter.CreateCommand(commandString, CommandType.Text, parameters);

      if (cmd.Connection.State == ConnectionState.Closed) cmd.Connection.Open();

      // With CloseConnection, closing the reader also closes its connection.
      DbDataReader r = cmd.ExecuteReader(CommandBehavior.CloseConnection);
      DataReaderSessionObject drso = new DataReaderSessionObject
      {
        Connection = cmd.Connection,
        DataReader = r,
        SchemaTable = DbUtil.GetTableSchemaByDBDataReader(r)
      };

      if (this.Adapter.SessionList.IsSessionCloseNull())
      {
        //这是静态事件,必须加上,以消除泄漏
        this.Adapter.SessionList.SessionClose += new EventHandler(this.SessionList_SessionClose);
      }

      return this.Adapter.SessionList.StartSession(drso, timeout);
    }

    //读取完毕后要调这个方法, 以关闭会话, 释放资源
    private AsyncQueryResultData ReadEnd(Guid sessionID, DataSet result)
    {
      // The session is closed first, then QueryEnd is reported with the rows already collected.
      Adapter.SessionList.CloseSession(sessionID);
      return new AsyncQueryResultData
      {
        Message = string.Empty,
        Status = AsyncQueryStatus.QueryEnd,
        Result = result
      };
    }
    public virtual AsyncQueryResultData GetAsyncQueryResult(Guid sessionID, uint maxRecordCount)
    {
      try
      {
        DataReaderSessionObject drso = this.Adapter.SessionList.GetSessionObject(sessionID);//取回时采用GetSessionObject而不是GetActiveSessinObject

        DataSet ds = new DataSet();
        DataTable dataTable = ds.Tables.Add();

        // A missing session object is answered with QueryEnd and a DataSet holding one empty
        // table, and its id is closed anyway.
        if (drso == null)
        {
          Adapter.SessionList.CloseSession(sessionID); //如果为null了，那么这个session应该被自动关闭
          return new AsyncQueryResultData
          {
            Message = string.Empty,
            Status = AsyncQueryStatus.QueryEnd,
            Result = ds
          };
        }
        else
        {
          //刷新被放回到缓冲池session对象
          Adapter.SessionList.RefreshSession(sessionID);
        }

        //把SchemaTable的架构追加到查询集的架构上
        dataTable.Merge(drso.SchemaTable); //会复制架构

        AsyncQueryStatus status = AsyncQueryStatus.QueryProcessing;

        // The column count after the merge sizes the value buffer. The buffer is reused for every
        // row, which works because Rows.Add copies the values into a new row.
        int iColCounts = dataTable.Columns.Count;
        object[] values = new object[iColCounts];

        // At most maxRecordCount rows are read per call. With 250 rows and a batch of 100, the
        // calls return 100 and 100 rows with QueryProcessing, then 50 rows with QueryEnd. With
        // exactly 200 rows, a third call returns no rows and QueryEnd. A batch of 0 reads nothing
        // and leaves the session open.
        for (uint i = 0; i < maxRecordCount; i++)
        {
          try
          {
            if (drso.DataReader.Read())
            {
              drso.DataReader.GetValues(values); //读取物理的获取值操作是不能并发的，所以从服务器采用线程阻塞方式来获取数据!
              dataTable.Rows.Add(values);
            }
            else
            {
              status = AsyncQueryStatus.QueryEnd; //读取完毕,要关闭Session
              return ReadEnd(sessionID, ds);
            }
          }
          catch (Exception ex)
          {
            // A read error also ends the session: the error text goes into Message, and rows read
            // before the error are still returned.
            status = AsyncQueryStatus.QueryEnd; //读取错误,要关闭Session
            Adapter.SessionList.CloseSession(sessionID);
            return new AsyncQueryResultData
            {
              Message = ex.Message,
              Status = AsyncQueryStatus.QueryEnd,
              Result = ds
            };
          }
        }

        // Reaching the batch limit leaves status at QueryProcessing and the session open, so the
        // caller must call again with the same id.
        return new AsyncQueryResultData
        {
          Message = string.Empty,
          Status = status,
          Result = ds
        };
      }
      catch (Exception ex) { throw ex; }
    }
    /// <summary>
    /// Lets a caller stop before the reader is drained; the id is passed straight to CloseSession.
    /// </summary>
    public virtual void AbortAsyncQuery(Guid sessionID)
    {
      Adapter.SessionList.CloseSession(sessionID);//Closesession是返回指定的session如果存在,如果不存在就返回无
    }
    #endregion

    #endregion
  }
}
