/*
 * Holds the open connection, reader and schema of a streamed query so that one Dispose call
 * releases them together.
 */
using System;
using System.Data;
using System.Data.Common;

namespace DALRALIA.DB
{
  /// <summary>
  /// 查询阅读器
  /// </summary>
  public class DataReaderSessionObject : IDisposable
  {
    public DbConnection Connection { get; set; } //数据库连接
    public DbDataReader DataReader { get; set; } //查询阅读器
    public DataTable SchemaTable { get; set; } //查询结果的Schema

    //主要用于处理重入Dispose方法！
    private bool onDisposing = false;

    public DataReaderSessionObject() { }

    #region IDisposable Members
    //释放所持有的DataReader，SchemaTable和DataConnection资源
    public void Dispose()
    {
      // Blocks re-entry while a Dispose is running; the flag is reset afterwards, so a later
      // Dispose runs again.
      if (onDisposing) return;

      onDisposing = true;
      try
      {
        SchemaTable?.Clear();
        DataReader?.Close();
        Connection?.Close();
      }
      finally
      {
        // Still disposes the reader and closes the connection if a close above throws.
        if (DataReader != null)
        {
          DataReader.Dispose();
        }
        if (Connection != null)
        {
          if (Connection.State != ConnectionState.Closed)
          {
            Connection.Close();
          }
        }
        onDisposing = false;
      }
    }
    #endregion
  }
}
