using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DALRALIA.DB {

  /// <summary>
  /// Holds no mutable state; every member is static and works only on its arguments, so the
  /// constant patterns below are the only data shared between calls.
  /// </summary>
  internal static class DbUtil {
    #region "Parameters"

    /// <summary>
    /// Matches a double-quoted run such as a quoted identifier; the parameter scanners delete these
    /// first so a colon or at sign inside "..." is never taken for a parameter. Single-quoted
    /// literals are handled separately by ParseStringInSQL.
    /// </summary>
    private const string StringPattern = "\"[^\"]*\"";
    private const string ParamPattern = @"[:@]\w+";

    private const string HideForNullPattern = @"\(\s*\/\*\?\s*(?<ParamNumber>\w+)\s*\<\s*(?<NotNullFilterString>[^|]*)\|(?<NullFilterString>[^>]*)\s*\>\s*\*\/[^)]*\)";

    #endregion "Parameters"

    #region "Command Text"

    /// <summary>
    /// Spaces on both sides, so BuildSelectSql output has a double space before WHERE.
    /// </summary>
    private const string C_WHERE = " WHERE ";

    /// <summary>
    /// {0} is the table name, {1} either empty or a clause already prefixed with C_WHERE.
    /// </summary>
    private const string C_SELECT_PATTERN = "SELECT * FROM {0} {1}";
    private const string C_SELECT_COUNT_PATTERN = "SELECT COUNT(*) FROM {0} {1}";

    /// <summary>
    /// Wraps any query as a derived table with an always-false filter, so running it yields the
    /// column layout but no rows.
    /// </summary>
    public const string C_TABLESCHEMA_SELECT = "SELECT * FROM ({0}) V WHERE 1=2";

    /// <summary>
    /// Plain full-table select; {0} is inserted without quoting.
    /// </summary>
    public const string C_TABLESELECT = "SELECT * FROM {0}";

    /// <summary>
    /// Placeholders: {0} data source, {1} user, {2} password; shared by both builders that take a
    /// data source name.
    /// </summary>
    public const string OracleConnectionStringPattern = @"Data Source={0};User Id={1};Password={2};Integrated Security=no;Unicode=True;";
    /// <summary>
    /// Placeholders: {0} host, {1} port, {2} service name, {3} user, {4} password, with the connect
    /// descriptor written inline as the data source.
    /// </summary>
    public const string OracleTNSConnectionStringPattern = @"Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))(CONNECT_DATA=(SERVICE_NAME={2})));User ID={3};Password={4};";
    public const string SQLServerConnectionStringPattern = @"Data Source={0};Initial Catalog={1};User Id={2};Password={3};";
    /// <summary>
    /// The driver name sits in literal braces, which string.Format would read as a format item, so
    /// BuildAccessODBCConnectionString doubles them before formatting.
    /// </summary>
    public const string AccessODBCConnectionStringPattern = @"Driver={Microsoft Access Driver (*.mdb)};Dbq={0};Uid={1};Pwd={2};";
    public const string AccessOLEConnectionStringPattern = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id={1};Password={2};";

    #endregion "Command Text"

    #region "EntityFramework methods"

    /// <summary>
    /// Parses the string as key/value pairs and returns the value of the provider key, or an empty
    /// string when the key is absent. Key lookup in DbConnectionStringBuilder ignores case, so
    /// Provider=... is found too; text that is not valid key/value syntax throws from the
    /// ConnectionString setter.
    /// </summary>
    public static string EFConnStrProvider(this string efConnectionString) {
      var mEFConnection = new DbConnectionStringBuilder();
      mEFConnection.ConnectionString = efConnectionString;
      if (mEFConnection.ContainsKey("provider")) return mEFConnection["provider"].ToString(); else return string.Empty;
    }

    /// <summary>
    /// Returns the embedded provider connection string of an entity connection string, unquoted by
    /// the builder: provider=X;provider connection string="Data Source=S;User ID=u" gives Data
    /// Source=S;User ID=u. A plain connection string without that key comes back unchanged, so
    /// callers can pass either form.
    /// </summary>
    public static string EFConnStrToConnectionString(this string efConnString) {
      var efBuilder = new DbConnectionStringBuilder();
      efBuilder.ConnectionString = efConnString;
      if (efBuilder.ContainsKey("provider connection string")) {
        return efBuilder["provider connection string"].ToString();
      } else return efConnString;
    }

    #endregion "EntityFramework methods"

    #region "Core Methods"

    /// <summary>
    /// Formats the Oracle pattern and loads it into the factory's own builder, which parses the
    /// keywords. Any failure, from formatting or from the builder, is rethrown as
    /// NotSupportedException carrying only the original message. Example: userID u, password p,
    /// dataSource ds gives Data Source=ds;User Id=u;Password=p;Integrated Security=no;Unicode=True;
    /// before the builder parses it.
    /// </summary>
    public static DbConnectionStringBuilder BuildODACConnectionString(DbProviderFactory dbProviderFactory, string userID, string password, string dataSource) {
      try {
        var mConnString = string.Format(OracleConnectionStringPattern, dataSource, userID, password);
        var mConnectionStringBuilder = dbProviderFactory.CreateConnectionStringBuilder();
        mConnectionStringBuilder.ConnectionString = mConnString;
        return mConnectionStringBuilder;
      } catch (Exception mex) {
        throw new NotSupportedException(mex.Message);
      }
    }

    /// <summary>
    /// Same format-and-load steps as BuildODACConnectionString, but the data source is a full
    /// connect descriptor built from host, port and service name. The parameters host, port,
    /// serverName, userID, password fill the pattern's placeholders in that order.
    /// </summary>
    public static DbConnectionStringBuilder BuildODACConnectionStringByTNS(DbProviderFactory dbProviderFactory, string host, string port, string serverName, string userID, string password) {
      try {
        var mConnString = string.Format(OracleTNSConnectionStringPattern, host, port, serverName, userID, password);
        var mConnectionStringBuilder = dbProviderFactory.CreateConnectionStringBuilder();
        mConnectionStringBuilder.ConnectionString = mConnString;
        return mConnectionStringBuilder;
      } catch (Exception mex) {
        throw new NotSupportedException(mex.Message);
      }
    }

    /// <summary>
    /// Produces the same text as BuildODACConnectionString, but its argument order is dataSource,
    /// userID, password instead of userID, password, dataSource, so switching between the two calls
    /// needs the arguments reordered.
    /// </summary>
    public static DbConnectionStringBuilder BuildMSOraConnectionString(DbProviderFactory dbProviderFactory, string dataSource, string userID, string password) {
      try {
        var mConnString = string.Format(OracleConnectionStringPattern, dataSource, userID, password);
        var mConnectionStringBuilder = dbProviderFactory.CreateConnectionStringBuilder();
        mConnectionStringBuilder.ConnectionString = mConnString;
        return mConnectionStringBuilder;
      } catch (Exception mex) {
        throw new NotSupportedException(mex.Message);
      }
    }

    /// <summary>
    /// Server goes to Data Source and database to Initial Catalog, then user and password; failures
    /// surface as NotSupportedException like the other builders.
    /// </summary>
    public static DbConnectionStringBuilder BuildMSSQLConnectionString(DbProviderFactory dbProviderFactory, string sqlServerName, string database, string userID, string password) {
      try {
        var mConnString = string.Format(SQLServerConnectionStringPattern, sqlServerName, database, userID, password);
        var mConnectionStringBuilder = dbProviderFactory.CreateConnectionStringBuilder();
        mConnectionStringBuilder.ConnectionString = mConnString;
        return mConnectionStringBuilder;
      } catch (Exception mex) {
        throw new NotSupportedException(mex.Message);
      }
    }

    /// <summary>
    /// Uses the OLE DB pattern with the database file path as Data Source; error handling matches
    /// the other builders.
    /// </summary>
    public static DbConnectionStringBuilder BuildAccessOLEConnectionString(DbProviderFactory dbProviderFactory, string dbFilePath, string userID, string password) {
      try {
        var mConnString = string.Format(AccessOLEConnectionStringPattern, dbFilePath, userID, password);
        var mConnectionStringBuilder = dbProviderFactory.CreateConnectionStringBuilder();
        mConnectionStringBuilder.ConnectionString = mConnString;
        return mConnectionStringBuilder;
      } catch (Exception mex) {
        throw new NotSupportedException(mex.Message);
      }
    }

    public static DbConnectionStringBuilder BuildAccessODBCConnectionString(DbProviderFactory dbProviderFactory, string dbFilePath, string userID, string password) {
      try {
        // Doubles the braces around the driver name so string.Format emits them as literal braces;
        // left single, they would be parsed as a format item and the call would fail with
        // FormatException, surfacing as NotSupportedException.
        var mConnString = string.Format(AccessODBCConnectionStringPattern.Replace("{Microsoft Access Driver (*.mdb)}", "{{Microsoft Access Driver (*.mdb)}}"), dbFilePath, userID, password);
        var mConnectionStringBuilder = dbProviderFactory.CreateConnectionStringBuilder();
        mConnectionStringBuilder.ConnectionString = mConnString;
        return mConnectionStringBuilder;
      } catch (Exception mex) {
        throw new NotSupportedException(mex.Message);
      }
    }

    #endregion "Core Methods"

    #region "Private Core Methods"

    /// <summary>
    /// Decides whether a connection already points at the target: identical text returns true at
    /// once; otherwise both strings are parsed with the provider's builder and Data Source, User ID
    /// and Initial Catalog are compared as strings. Password and all other keys are ignored, so
    /// strings differing only in password count as the same. A catalog missing on both sides
    /// compares equal because Convert.ToString(null) is empty.
    /// </summary>
    public static bool ConnectionStringIsSame(DbProviderFactory dbProvideFactory, DbConnection conn, string dbConnectionString) {
      if (conn.ConnectionString == dbConnectionString)
        return true;
      // One builder is reused: values of the current connection are read into locals before
      // ConnectionString is reassigned to the target, which replaces all its keys.
      var mDBConnBuilder = dbProvideFactory.CreateConnectionStringBuilder();
      mDBConnBuilder.ConnectionString = conn.ConnectionString;
      var mHost = mDBConnBuilder["Data Source"];
      var mUserName = mDBConnBuilder["User ID"];
      mDBConnBuilder.TryGetValue("Initial Catalog", out var mCatalog);
      mDBConnBuilder.ConnectionString = dbConnectionString;
      var mDstHost = mDBConnBuilder["Data Source"];
      var mDstUserName = mDBConnBuilder["User ID"];
      mDBConnBuilder.TryGetValue("Initial Catalog", out var mDstCatalog);
      // A null Data Source or User ID on either side counts as a mismatch instead of being
      // compared.
      if (mHost == null || mDstHost == null)
        return false;
      if (mHost.ToString() != mDstHost.ToString())
        return false;
      if (mUserName == null || mDstUserName == null)
        return false;
      if (mUserName.ToString() != mDstUserName.ToString())
        return false;
      if (Convert.ToString(mCatalog) != Convert.ToString(mDstCatalog))
        return false;
      return true;
    }

    /// <summary>
    /// Collects the text between each pair of single quotes, skipping blank pieces, so
    /// DeriveParameters can ignore tokens that sit inside literals. Example: A = 'x' AND T =
    /// '12:30' gives [x, 12:30]. Quotes are paired strictly left to right, so a doubled quote
    /// splits a literal: 'it''s' gives [it, s]. A final unpaired quote ends the scan.
    /// </summary>
    private static List<string> ParseStringInSQL(string cmd) {
      #region Variable

      var mStringListInSQL = new List<string>();
      // No quote at all means no literal, so the empty list is returned without scanning.
      if (!cmd.Contains("'"))
        return mStringListInSQL;
      var mCmdLoopStr = cmd;
      var mStrInSQL = string.Empty;
      var mLoop = true;
      var mIndex = -1;

      #endregion Variable

      // Each pass drops text up to and including an opening quote, captures up to the closing one,
      // then drops that closing quote and leaves the rest for the next pass.
      while (mLoop) {
        mIndex = mCmdLoopStr.IndexOf("'");
        if (mIndex >= 0)
          mCmdLoopStr = mCmdLoopStr.Substring(mIndex + 1);
        else {
          break;
        }
        mIndex = mCmdLoopStr.IndexOf("'");
        if (mIndex < 0) break;
        mStrInSQL = mCmdLoopStr.Substring(0, mIndex);
        if (mStrInSQL.Trim().Length > 0) mStringListInSQL.Add(mStrInSQL);
        mCmdLoopStr = mCmdLoopStr.Substring(mIndex + 1);
      }
      return mStringListInSQL;
    }

    #region "Derive db parameters"

    /// <summary>
    /// Prepares a text command in three steps: optional filter blocks are resolved against
    /// paramValues, list values are inlined into IN (...) clauses, then one parameter is created or
    /// refreshed per token found outside literals. CommandText is rewritten before parameters are
    /// bound, so the bound set follows the final SQL. paramValues must not be null; a value counts
    /// as present when it is neither null nor DBNull.
    /// </summary>
    public static void DeriveParameters(DbCommand command, bool removeNullParameter, SortedList<string, object> paramValues) {
      #region Analyze Command String

      var mCommandText = command.CommandText;
      // Line breaks become spaces; this flattened copy is used only when removeNullParameter is
      // false, since the block replacement below starts again from the raw CommandText.
      var mCommandString = mCommandText.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

      #endregion Analyze Command String

      MatchCollection mMatchCollection;
      if (removeNullParameter) {
        #region Remove unUser parameter

        var mReg = new Regex(HideForNullPattern);

        mCommandString = mReg.Replace(mCommandText, delegate (Match match) {
          var mParameterName = match.Groups["ParamNumber"].Value;
          var mNotNullFilterString = match.Groups["NotNullFilterString"].Value;
          var mNullFilterString = match.Groups["NullFilterString"].Value;
          var mReplaceStr = mNullFilterString;// default nullFilter
          if (paramValues.ContainsKey(mParameterName) && paramValues[mParameterName] != null && paramValues[mParameterName] != DBNull.Value) {
            mReplaceStr = mNotNullFilterString;
          }
          return mReplaceStr;
        });

        #endregion Remove unUser parameter
      }

      // Runs before tokens are scanned: an IN (:ids) whose value is inlined no longer holds the
      // token, so no parameter is created for it.
      mCommandString = FillValueForInParam(mCommandString, paramValues);

      // The command keeps its quoted identifiers; only the local copy is stripped next, for
      // scanning.
      command.CommandText = mCommandString;

      #region Add param

      var mParamReg = new Regex(StringPattern);

      // Double-quoted sections are removed from the scan copy so a colon or at sign inside a
      // quoted name is not read as a parameter.
      mCommandString = mParamReg.Replace(mCommandString, "");
      var mParamReg2 = new Regex(ParamPattern);

      mMatchCollection = mParamReg2.Matches(mCommandString);

      // Literal contents come from the stripped copy; a token whose text appears inside any
      // literal is skipped, e.g. :30 from '12:30'. The test is plain containment, so a real :x is
      // also skipped whenever some literal contains :x.
      var mParamInSQLStringList = ParseStringInSQL(mCommandString);

      for (var mi = 0; mi < mMatchCollection.Count; mi++) {
        var mParamName = mMatchCollection[mi].Value;

        #region if in select 'date' filter

        bool mIsParamItem = true;
        foreach (var mItem in mParamInSQLStringList) {
          if (mItem.Contains(mParamName)) {
            mIsParamItem = false;
            break;
          }
        }

        if (!mIsParamItem) {
          continue;
        }

        #endregion if in select 'date' filter

        // Drops the one-character prefix: :CustId becomes CustId, the name looked up in
        // paramValues and given to the parameter.
        mParamName = mParamName.Trim().Substring(1);

        // A token repeated in the SQL matches again; the first hit adds the parameter and later
        // hits only reassign the same value, so each name is bound once. Missing or null values
        // are bound as DBNull.
        if (!command.Parameters.Contains(mParamName)) {
          var mParam = command.CreateParameter();
          mParam.ParameterName = mParamName;
          if (paramValues.ContainsKey(mParamName) && paramValues[mParamName] != null) {
            mParam.Value = paramValues[mParamName];
            command.Parameters.Add(mParam);
          }
          else {
            mParam.Value = DBNull.Value;
            command.Parameters.Add(mParam);
          }
        }
        else {
          if (paramValues.ContainsKey(mParamName) && paramValues[mParamName] != null) {
            command.Parameters[mParamName].Value = paramValues[mParamName];
          }
          else {
            command.Parameters[mParamName].Value = DBNull.Value;
          }
        }
      }

      #endregion Add param
    }

    /// <summary>
    /// Same pipeline as the overload above with two differences: tokens are found with the caller's
    /// pattern instead of ParamPattern, and a filter block also takes its unset branch when the
    /// value's text is empty. The name is the match minus its first character, so the supplied
    /// pattern must match exactly one prefix character followed by the name.
    /// </summary>
    public static void DeriveParameters(DbCommand command, bool removeNullParameter, SortedList<string, object> paramValues, string parameterRegExpressPattern) {
      #region Analyze Command String

      var mCommandText = command.CommandText;
      var mCommandString = mCommandText.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

      #endregion Analyze Command String

      MatchCollection mMatchCollection;
      if (removeNullParameter) {
        #region Remove unUser parameter

        var mReg = new Regex(HideForNullPattern);

        mCommandString = mReg.Replace(mCommandText, delegate (Match match) {
          var mParameterName = match.Groups["ParamNumber"].Value;
          var mNotNullFilterString = match.Groups["NotNullFilterString"].Value;
          var mNullFilterString = match.Groups["NullFilterString"].Value;
          var mReplaceStr = mNullFilterString;// default nullFilter
          // Empty text counts as unset here: {Name: ""} selects the unset branch, whereas the
          // first overload selects the set branch for it.
          if (paramValues.ContainsKey(mParameterName) && paramValues[mParameterName] != null && paramValues[mParameterName] != DBNull.Value && !string.IsNullOrEmpty(paramValues[mParameterName].ToString())) {
            mReplaceStr = mNotNullFilterString;
          }
          return mReplaceStr;
        });

        #endregion Remove unUser parameter
      }

      mCommandString = FillValueForInParam(mCommandString, paramValues);

      command.CommandText = mCommandString;

      #region Add param

      var mParamReg = new Regex(StringPattern);

      mCommandString = mParamReg.Replace(mCommandString, "");
      var mParamReg2 = new Regex(parameterRegExpressPattern);

      mMatchCollection = mParamReg2.Matches(mCommandString);

      var mParamInSQLStringList = ParseStringInSQL(mCommandString);

      for (var mi = 0; mi < mMatchCollection.Count; mi++) {
        var mParamName = mMatchCollection[mi].Value;

        #region if in select 'date' filter

        bool mIsParamItem = true;
        foreach (var mItem in mParamInSQLStringList) {
          if (mItem.Contains(mParamName)) {
            mIsParamItem = false;
            break;
          }
        }

        if (!mIsParamItem) {
          continue;
        }

        #endregion if in select 'date' filter

        mParamName = mParamName.Trim().Substring(1);

        if (!command.Parameters.Contains(mParamName)) {
          var mParam = command.CreateParameter();
          mParam.ParameterName = mParamName;
          if (paramValues.ContainsKey(mParamName) && paramValues[mParamName] != null) {
            mParam.Value = paramValues[mParamName];
            command.Parameters.Add(mParam);
          }
          else {
            mParam.Value = DBNull.Value;
            command.Parameters.Add(mParam);
          }
        }
        else {
          if (paramValues.ContainsKey(mParamName) && paramValues[mParamName] != null) {
            command.Parameters[mParamName].Value = paramValues[mParamName];
          }
          else {
            command.Parameters[mParamName].Value = DBNull.Value;
          }
        }
      }

      #endregion Add param
    }

    /// <summary>
    /// Searches the command's own provider assembly for the first type whose full name ends with
    /// CommandBuilder and that has a DeriveParameters method taking this exact command type, then
    /// calls that method on the command. If no such type exists the command is left unchanged and
    /// nothing is reported.
    /// </summary>
    public static void DeriveProcedureParameters(DbCommand command) {
      var mTypes = command.GetType().Assembly.GetTypes();
      Type mCommandsBuilderInstanceType = null;
      foreach (var mType in mTypes) {
        if (mType.FullName.EndsWith("CommandBuilder") && mType.GetMethod("DeriveParameters", new[] { command.GetType() }) != null) {
          mCommandsBuilderInstanceType = mType;
          break;
        }
      }

      if (mCommandsBuilderInstanceType != null) {
        // Looked up again by name only; Invoke passes null as the target, which works only for a
        // static method.
        var mMethodInfo = mCommandsBuilderInstanceType.GetMethod("DeriveParameters");
        mMethodInfo.Invoke(null, new object[1] { command });
      }
    }

    #endregion Derive db parameters

    /// <summary>
    /// Quotes each comma-separated item unless it parses as an invariant-culture number. Example:
    /// 1, 2.5, abc gives 1,2.5,'abc' and O'Hara gives 'O''Hara'. Items are trimmed first, and an
    /// empty item becomes ''.
    /// </summary>
    private static string FormatInListItems(string segment) {
      return string.Join(",", segment.Split(',').Select(mItem => {
        var mToken = mItem.Trim();
        decimal mNumber;
        if (decimal.TryParse(mToken, NumberStyles.Float, CultureInfo.InvariantCulture, out mNumber)) return mToken;
        return "'" + mToken.Replace("'", "''") + "'";
      }));
    }

    public static string FillValueForInParam(string cmd, DbParameter[] parameters) {
      const string INPREFIX = "IN (:{0})";
      const string INSQLSERVERPREFIX = "IN (@{0})";
      const string LISTPREFIX = "(:{0})";
      const string LISTSQLSERVERPREFIX = "(@{0})";

      var mConvertstr = cmd;

      var mInString = string.Empty;
      var mInSqlServerString = string.Empty;
      var mListString = string.Empty;
      var mListSqlServerString = string.Empty;

      #region replace param in sql de

      foreach (var mParam in parameters) {
        if (mParam.Value == null || mParam.Value == DBNull.Value) {
          continue;
        }
        mInString = string.Format(INPREFIX, mParam.ParameterName);
        mInSqlServerString = string.Format(INSQLSERVERPREFIX, mParam.ParameterName);
        mListString = string.Format(LISTPREFIX, mParam.ParameterName);
        mListSqlServerString = string.Format(LISTSQLSERVERPREFIX, mParam.ParameterName);

        // Detection reads the original cmd while replacements build up in mConvertstr, so text
        // inlined for one parameter cannot trigger a match for another.
        if (cmd.Contains(mInString) || cmd.Contains(mInSqlServerString)) {
          #region Make New sql string

          // Commas and single quotes at the ends are trimmed, so ,A,B, and 'A,B' both reduce to
          // A,B before formatting.
          var mParamSegment = mParam.Value.ToString()
            .Trim(new char[] { ',', '\'' });// *New Change \'\''

          // Every branch except the string types calls FormatInListItems, so those values are
          // split on commas and quoted item by item unless numeric. Example: Int32 value 1,2,3
          // with cmd WHERE ID IN (:ids) gives WHERE ID  IN (1,2,3) .
          switch (mParam.DbType) {
            case DbType.String:
            case DbType.AnsiString:
            case DbType.AnsiStringFixedLength:
            case DbType.StringFixedLength:
              // String types quote every item, numbers included: A, B,C becomes 'A','B','C', with
              // embedded quotes doubled first.
              mParamSegment = "'" + mParamSegment.Replace("'", "''").Replace(", ", ",").Replace(",", "','") + "'";
              break;

            case DbType.Binary:
            case DbType.Byte:
            case DbType.Currency:
            case DbType.Decimal:
            case DbType.Double:
            case DbType.Int16:
            case DbType.Int32:
            case DbType.Int64:
            case DbType.SByte:
            case DbType.Single:
            case DbType.UInt16:
            case DbType.UInt32:
            case DbType.UInt64:
            case DbType.VarNumeric:
              //默认值 int,currency,double,number
              mParamSegment = FormatInListItems(mParamSegment);
              break;

            case DbType.Guid:
              mParamSegment = FormatInListItems(mParamSegment);
              break;

            case DbType.Xml:
              mParamSegment = FormatInListItems(mParamSegment);
              break;

            case DbType.Date:
              mParamSegment = FormatInListItems(mParamSegment);
              break;

            case DbType.DateTime:
              mParamSegment = FormatInListItems(mParamSegment);
              break;

            case DbType.Time:
              mParamSegment = FormatInListItems(mParamSegment);
              break;

            case DbType.DateTime2:
              mParamSegment = FormatInListItems(mParamSegment);
              break;

            case DbType.DateTimeOffset:
              mParamSegment = FormatInListItems(mParamSegment);
              break;

            case DbType.Boolean:
              mParamSegment = FormatInListItems(mParamSegment);
              break;

            default:
              mParamSegment = FormatInListItems(mParamSegment);
              break;
          }

          // The IN forms are replaced first; the bare list forms then catch other occurrences of
          // (:name) or (@name), since the IN forms no longer contain them.
          mConvertstr = mConvertstr
            .Replace(mInString, " IN (" + mParamSegment + ") ")
            .Replace(mInSqlServerString, " IN (" + mParamSegment + ") ")
            .Replace(mListString, " (" + mParamSegment + ") ")
            .Replace(mListSqlServerString, " (" + mParamSegment + ") ")
            ;

          #endregion Make New sql string
        }
      }

      #endregion replace param in sql de

      return mConvertstr;
    }

    /// <summary>
    /// Dictionary overload used by DeriveParameters. It also accepts IN(:name) without the space,
    /// and builds the list from the value's runtime type: string sequences are quoted, numeric
    /// sequences joined bare, anything else formatted from its text. Entries whose value is null or
    /// DBNull are skipped, so their tokens stay for parameter binding.
    /// </summary>
    public static string FillValueForInParam(string cmd, SortedList<string, object> paramValues) {
      const string INPREFIX = "IN (:{0})";
      const string INSQLSERVERPREFIX = "IN (@{0})";
      const string INPREFIXNoSpace = "IN(:{0})";
      const string INSQLSERVERPREFIXNoSpace = "IN(@{0})";

      var mConvertstr = cmd;

      var mInString = string.Empty;
      var mInSqlServerString = string.Empty;
      var mInNoSpaceString = string.Empty;
      var mParamSegment = string.Empty;

      #region replace param in sql de

      for (var mIndex = 0; mIndex < paramValues.Count; mIndex++) {
        if (paramValues.Values[mIndex] == null || paramValues.Values[mIndex] == DBNull.Value)
          continue;
        mInString = string.Format(INPREFIX, paramValues.Keys[mIndex]);
        mInSqlServerString = string.Format(INSQLSERVERPREFIX, paramValues.Keys[mIndex]);
        mInNoSpaceString = string.Format(INPREFIXNoSpace, paramValues.Keys[mIndex]);
        var mInSqlServerNoSpaceString = string.Format(INSQLSERVERPREFIXNoSpace, paramValues.Keys[mIndex]);
        // As in the other overload, detection tests the original cmd while replacements accumulate
        // in mConvertstr.
        if (cmd.Contains(mInString) || cmd.Contains(mInSqlServerString) || cmd.Contains(mInNoSpaceString) || cmd.Contains(mInSqlServerNoSpaceString)) {
          #region Make New sql string

          // Computed for every value but kept only by the final else branch; collection values
          // overwrite it below.
          mParamSegment = paramValues.Values[mIndex].ToString().Trim(new char[] { ',', '\'' });// *New Change \'\''
          var mData = paramValues.Values[mIndex];
          // A string is IEnumerable<char>, not IEnumerable<string>, so a single string value skips
          // this branch and is handled as text. Example: ["A", "O'Hara"] gives 'A','O''Hara'; a
          // null element gives ''.
          if (mData is IEnumerable<string>) {
            mParamSegment = "'" + String.Join("','", (mData as IEnumerable<string>).Select(mItem => mItem == null ? null : mItem.Replace("'", "''"))) + "'";
          }
          else if (mData is IEnumerable<decimal>) {
            // Numeric sequences, such as a byte array or List<int>, are joined with commas using
            // each element's default ToString, unquoted.
            mParamSegment = String.Join(",", mData as IEnumerable<decimal>);
          }
          else if (mData is IEnumerable<int>) {
            mParamSegment = String.Join(",", mData as IEnumerable<int>);
          }
          else if (mData is IEnumerable<uint>) {
            mParamSegment = String.Join(",", mData as IEnumerable<uint>);
          }
          else if (mData is IEnumerable<double>) {
            mParamSegment = String.Join(",", mData as IEnumerable<double>);
          }
          else if (mData is IEnumerable<float>) {
            mParamSegment = String.Join(",", mData as IEnumerable<float>);
          }
          else if (mData is IEnumerable<byte>) {
            mParamSegment = String.Join(",", mData as IEnumerable<byte>);
          }
          else if (mData is IEnumerable<long>) {
            mParamSegment = String.Join(",", mData as IEnumerable<long>);
          }
          else if (mData is IEnumerable<ulong>) {
            mParamSegment = String.Join(",", mData as IEnumerable<ulong>);
          }
          else if (mData is IEnumerable<short>) {
            mParamSegment = String.Join(",", mData as IEnumerable<short>);
          }
          else if (mData is IEnumerable<ushort>) {
            mParamSegment = String.Join(",", mData as IEnumerable<ushort>);
          }
          else if (mData is IEnumerable<sbyte>) {
            mParamSegment = String.Join(",", mData as IEnumerable<sbyte>);
          }
          else {
            // Plain text without an existing ',' separator is split on commas, e.g. x, y gives
            // 'x','y'. Text already in quoted-list form such as 'a','b' reaches here as a','b
            // after the trim, so it is split on ',' instead and each item re-escaped, giving
            // 'a','b' again.
            if (!mParamSegment.Contains("','")) {
              mParamSegment = "'" + mParamSegment.Replace("'", "''").Replace(", ", ",").Replace(",", "','") + "'";
            }
            else {
              mParamSegment = "'" + String.Join("','", mParamSegment.Split(new[] { "','" }, StringSplitOptions.None).Select(mItem => mItem.Replace("'", "''"))) + "'";
            }
          }

          // All four spellings get the same padded list, e.g. WHERE C IN(:codes) with ["A","B"]
          // gives WHERE C  IN ('A','B') .
          mConvertstr = mConvertstr
            .Replace(mInString, " IN (" + mParamSegment + ") ")
            .Replace(mInSqlServerString, " IN (" + mParamSegment + ") ")
            .Replace(mInNoSpaceString, " IN (" + mParamSegment + ") ")
            .Replace(mInSqlServerNoSpaceString, " IN (" + mParamSegment + ") ")
            ;

          #endregion Make New sql string
        }
      }

      #endregion replace param in sql de

      return mConvertstr;
    }

    /// <summary>
    /// Lists distinct parameter names after the given prefix character, in order of first
    /// appearance, ignoring double-quoted text. Example: A=:x OR B=:x AND C=:y with ':' gives [x,
    /// y]. Names compare case-sensitively, so :Id and :ID are both listed; single-quoted literals
    /// are not excluded here.
    /// </summary>
    public static string[] GetParameterFromCommandString(string commandString, char parameterChar) {
      var mSqlCommand = commandString;
      MatchCollection mMatchCollection;
      var mReg = new Regex(StringPattern);

      mSqlCommand = mReg.Replace(mSqlCommand, "");
      // For ':' this builds [:]\w+, the same shape as ParamPattern with a single prefix.
      var mParaPattern = string.Format(@"[{0}]\w+", parameterChar);
      var mParaReg = new Regex(mParaPattern);

      mMatchCollection = mParaReg.Matches(mSqlCommand);

      //loadParaToCollection
      var mParameterList = new List<string>();
      for (var i = 0; i < mMatchCollection.Count; i++) {
        var mPara = mMatchCollection[i].Value;
        // The prefix is removed by turning it into a space and trimming.
        mPara = mPara.Replace(parameterChar, ' ').Trim();
        var mExistsParam = false;
        for (var j = 0; j < mParameterList.Count; j++) {
          if (mParameterList[j] == mPara) {
            mExistsParam = true;
            break;
          }
        }
        if (!mExistsParam) mParameterList.Add(mPara);
      }
      return mParameterList.ToArray();
    }

    public static string[] GetParameterFromCommandString(string commandString) {
      var mSqlCommand = commandString;
      MatchCollection mMatchCollection;
      var mReg = new Regex(StringPattern);

      mSqlCommand = mReg.Replace(mSqlCommand, "");
      var mParaReg = new Regex(ParamPattern);

      mMatchCollection = mParaReg.Matches(mSqlCommand);

      //loadParaToCollection
      var mParameterList = new List<string>();
      for (var i = 0; i < mMatchCollection.Count; i++) {
        var mPara = mMatchCollection[i].Value;
        mPara = mPara.Replace(':', ' ').Trim();
        mPara = mPara.Replace('@', ' ').Trim();
        mPara = mPara.Replace('&', ' ').Trim();
        var mExistsParam = false;
        for (var j = 0; j < mParameterList.Count; j++) {
          if (mParameterList[j] == mPara) {
            mExistsParam = true;
            break;
          }
        }
        if (!mExistsParam) mParameterList.Add(mPara);
      }
      return mParameterList.ToArray();
    }

    /// <summary>
    /// 命令文本中的{0},{1}...换成参数P0,P1...(以parameterChar开头), 值作为键值对参数绑定, 不拼接到SQL中
    /// </summary>
    public static string FormatParameters(string commandString, char parameterChar, object[] values, out KeyValuePair<string, object>[] parameters) {
      // Example: WHERE A={0} AND B={1} with ':' and values [5, "x"] gives WHERE A=:P0 AND B=:P1
      // with parameters (P0, 5) and (P1, "x"). Literal braces elsewhere in commandString must be
      // doubled, and a placeholder index beyond the values throws FormatException.
      parameters = values.Select((mValue, mIndex) => new KeyValuePair<string, object>("P" + mIndex, mValue)).ToArray();
      return string.Format(commandString, parameters.Select(mParam => (object)(parameterChar + mParam.Key)).ToArray());
    }

    public static string FormatParameters(this DbConnection conn, string commandString, object[] values, out KeyValuePair<string, object>[] parameters) {
      // Chooses ':' when the connection type's namespace contains Oracle and '@' otherwise, so the
      // generated names match the prefixes ParamPattern scans for.
      return FormatParameters(commandString, conn.GetType().Namespace.Contains("Oracle") ? ':' : '@', values, out parameters);
    }

    #endregion "Private Core Methods"

    #region "Public Function"

    /// <summary>
    /// Builds a text command on conn, then lets DeriveParameters rewrite its SQL and bind values
    /// from the pairs after ToSortedList converts them. The connection is opened if closed and left
    /// open for the caller. CommandText must be set before that call because DeriveParameters reads
    /// and rewrites it.
    /// </summary>
    public static DbCommand CreateCommandForSQL(this DbConnection conn, DbTransaction tran, bool removeNullParameters, string commandString, KeyValuePair<string, object>[] parameters) {
      var cmd = conn.CreateCommand();
      cmd.CommandType = CommandType.Text;
      cmd.CommandText = commandString;
      cmd.Connection = conn;

      if (tran != null) cmd.Transaction = tran;

      if (conn.State == ConnectionState.Closed) {
        conn.Open();
      }
      DeriveParameters(cmd, removeNullParameters, parameters.ToSortedList());
      return cmd;
    }

    /// <summary>
    /// Builds a stored-procedure command, lets DBFactory.DeriveProcedureParameters set up its
    /// parameters, then assigns values only to Input and InputOutput parameters; Output and
    /// ReturnValue ones are left for ExecuteProcedure to read. Values are matched by the parameter
    /// name exactly as the command holds it, so keys must be spelt the same way, prefix included if
    /// any. Missing or null values are bound as DBNull.
    /// </summary>
    public static DbCommand CreateCommandForProcedure(this DbConnection conn, DbTransaction tran, string procedureName, KeyValuePair<string, object>[] parameters) {
      var cmd = conn.CreateCommand();
      cmd.CommandType = CommandType.StoredProcedure;
      cmd.CommandText = procedureName;
      cmd.Connection = conn;
      if (tran != null) {
        cmd.Transaction = tran;
      }
      // Opened before parameter derivation and not closed here; closing is left to the caller or
      // the execute helpers.
      if (conn.State == ConnectionState.Closed) {
        conn.Open();
      }
      DBFactory.DeriveProcedureParameters(conn, cmd);
      var mValues = parameters.ToSortedList();
      foreach (DbParameter mParam in cmd.Parameters) {
        if (mParam.Direction == ParameterDirection.Input || mParam.Direction == ParameterDirection.InputOutput)
          mParam.Value = mValues.ContainsKey(mParam.ParameterName) && mValues[mParam.ParameterName] != null ? mValues[mParam.ParameterName] : DBNull.Value;
      }
      return cmd;
    }

    /// <summary>
    /// Create CommandObj
    /// </summary>
    public static DbCommand CreateCommand(this DbConnection conn, DbTransaction tran, string commandString, CommandType cmdType, DbParameter[] parameters) {
      // Unlike CreateCommandForSQL, the text is used as given: no filter blocks, IN-list inlining
      // or token scanning, and parameters are added as supplied. The connection is opened if
      // closed.
      var cmd = conn.CreateCommand();
      cmd.CommandText = commandString;
      cmd.CommandType = cmdType;
      if (tran != null) cmd.Transaction = tran;
      if (conn.State == ConnectionState.Closed) conn.Open();
      cmd.Parameters.AddRange(parameters);
      return cmd;
    }

    /// <summary>
    /// Puts a CreateCommandForSQL command as the SelectCommand of an adapter from
    /// DBFactory.CreateAdapter, so the query goes through the same rewriting and binding.
    /// </summary>
    public static DbDataAdapter CreateAdapterForQuery(this DbConnection conn, DbTransaction tran, bool removeNullParameters, string commandString, KeyValuePair<string, object>[] parameters) {
      var mAdapter = DBFactory.CreateAdapter(conn);
      mAdapter.SelectCommand = conn.CreateCommandForSQL(tran, removeNullParameters, commandString, parameters);
      return mAdapter;
    }

    /// <summary>
    /// Same, but through CreateCommand, so the SQL and parameters are used unchanged.
    /// </summary>
    public static DbDataAdapter CreateAdapterForQuery(this DbConnection conn, DbTransaction tran, string commandString, DbParameter[] parameters) {
      var mAdapter = DBFactory.CreateAdapter(conn);
      mAdapter.SelectCommand = conn.CreateCommand(tran, commandString, CommandType.Text, parameters);
      return mAdapter;
    }

    /// <summary>
    /// Adapter whose other commands come from DBFactory.BuildCommands; afterwards each command that
    /// exists is enlisted in tran, because a command on a connection with a pending transaction
    /// must carry that transaction to run.
    /// </summary>
    public static DbDataAdapter CreateFullDataAdapter(this DbConnection conn, DbTransaction tran, bool removeNullParameters, string commandString, KeyValuePair<string, object>[] parameters) {
      var mAdapter = conn.CreateAdapterForQuery(tran, removeNullParameters, commandString, parameters);

      DBFactory.BuildCommands(mAdapter);

      if (tran != null) {
        if (mAdapter.SelectCommand != null) mAdapter.SelectCommand.Transaction = tran;
        if (mAdapter.UpdateCommand != null) mAdapter.UpdateCommand.Transaction = tran;
        if (mAdapter.InsertCommand != null) mAdapter.InsertCommand.Transaction = tran;
        if (mAdapter.DeleteCommand != null) mAdapter.DeleteCommand.Transaction = tran;
      }

      return mAdapter;
    }

    /// <summary>
    /// Same as the overload above, but the select command uses DbParameter objects and unrewritten
    /// SQL.
    /// </summary>
    public static DbDataAdapter CreateFullDataAdapter(this DbConnection conn, DbTransaction tran, string commandString, DbParameter[] parameters) {
      var mAdapter = conn.CreateAdapterForQuery(tran, commandString, parameters);

      DBFactory.BuildCommands(mAdapter);

      if (tran != null) {
        if (mAdapter.SelectCommand != null) mAdapter.SelectCommand.Transaction = tran;
        if (mAdapter.UpdateCommand != null) mAdapter.UpdateCommand.Transaction = tran;
        if (mAdapter.InsertCommand != null) mAdapter.InsertCommand.Transaction = tran;
        if (mAdapter.DeleteCommand != null) mAdapter.DeleteCommand.Transaction = tran;
      }
      return mAdapter;
    }

    /// <summary>
    /// Returns an opened connection; the caller owns it and must close or dispose it. Failures from
    /// Open propagate.
    /// </summary>
    public static DbConnection CreateDbConnection(DbProviderFactory dbFactory, string connectionString) {
      var mConnection = dbFactory.CreateConnection();
      mConnection.ConnectionString = connectionString;
      if (mConnection.State == ConnectionState.Closed) mConnection.Open();
      return mConnection;
    }

    #endregion "Public Function"

    #region "Sql Utility"

    /// <summary>
    /// BuildSelectSql
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="where">a=:a or  a=@a</param>
    /// <returns></returns>
    public static string BuildSelectSql(string tableName, string where) {
      // Example: Users with ID=:ID gives SELECT * FROM Users  WHERE ID=:ID, with two spaces from
      // the pattern and C_WHERE; a null or empty where gives SELECT * FROM Users with a trailing
      // space. The condition is inserted as written, so its tokens must be bound later.
      if (!string.IsNullOrEmpty(where))
        where = C_WHERE + where;
      where = string.Format(C_SELECT_PATTERN, tableName, where);
      return where;
    }

    /// <summary>
    /// Uses the type's simple Name as the table name, without its namespace.
    /// </summary>
    public static string BuildSelectSql<T>(string where) where T : class, new() {
      return BuildSelectSql(typeof(T).Name, where);
    }

    /// <summary>
    /// BuildSelectCountSql
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="where">a=:a or  a=@a</param>
    /// <returns></returns>
    public static string BuildSelectCountSql(string tableName, string where) {
      // Same construction as BuildSelectSql: Orders with STATUS=@s gives SELECT COUNT(*) FROM
      // Orders  WHERE STATUS=@s.
      if (!string.IsNullOrEmpty(where))
        where = C_WHERE + where;
      where = string.Format(C_SELECT_COUNT_PATTERN, tableName, where);
      return where;
    }

    public static string BuildSelectCountSql<T>(string where) where T : class, new() {
      return BuildSelectCountSql(typeof(T).Name, where);
    }

    #endregion "Sql Utility"

    #region "Utility Method"

    /// <summary>
    /// Builds an empty DataTable shaped like the reader's result: one column per schema row with
    /// its type and nullability, uniqueness where reported, and a primary key from all columns
    /// flagged IsKey. No rows are read from the reader.
    /// </summary>
    public static DataTable GetTableSchemaByDBDataReader(DbDataReader dataReader) {
      if (dataReader == null) throw new NullReferenceException("Method: GetTableSchemaByDBDataReader dataReader parameter is null. Type is DbDataReader. ");
      var mTable = new DataTable();
      var mDbSchemaTable = dataReader.GetSchemaTable();
      var mKeys = new List<DataColumn>();
      foreach (DataRow mDrow in mDbSchemaTable.Rows) {
        var mColumnName = mDrow.Field<string>("ColumnName");
        // Repeated names get numeric suffixes counted from 1 for each column: ID, ID, ID becomes
        // ID, ID1, ID2, the third trying ID1 before settling on ID2.
        for (var mi = 1; mTable.Columns.Contains(mColumnName); mi++) mColumnName = mDrow.Field<string>("ColumnName") + mi; //同名列依次命名为ID1,ID2...
        var mCol = mTable.Columns.Add(mColumnName);
        mCol.DataType = mDrow.Field<Type>("DataType");
        mCol.AllowDBNull = mDrow.Field<Boolean>("AllowDBNull");
        mCol.Unique = false;
        // IsUnique and IsKey may be DBNull in the schema table, so both are checked before
        // reading, and uniqueness defaults to false.
        if (!mDrow.IsNull("IsUnique")) {
          mCol.Unique = mDrow.Field<Boolean>("IsUnique");
        }
        if (!mDrow.IsNull("IsKey") && mDrow.Field<Boolean>("IsKey")) {
          mKeys.Add(mCol);
        }
      }
      // Setting PrimaryKey makes the key columns non-nullable; with no IsKey columns the key is
      // empty.
      mTable.PrimaryKey = mKeys.ToArray();

      return mTable;
    }

    #endregion "Utility Method"

    #region "GetDataSet"

    /// <summary>
    /// Fills one new table in a new DataSet from the adapter's SelectCommand, opening its
    /// connection if it is not open. EnforceConstraints is off so keys or constraints brought in by
    /// the fill are not checked. When transaction is null the connection is closed afterwards even
    /// if it was open on entry; with a transaction it stays open for later calls.
    /// </summary>
    public static DataSet GetDataSet(DbDataAdapter adapter, DBTransaction transaction) {
      var mData = new DataSet();
      var mDataTable = mData.Tables.Add();
      mData.EnforceConstraints = false;
      try {
        if (!(adapter.SelectCommand.Connection.State == ConnectionState.Open)) adapter.SelectCommand.Connection.Open();
        adapter.Fill(mDataTable);
        return mData;
      }
      finally {
        if (transaction == null && adapter.SelectCommand.Connection.State != ConnectionState.Closed) {
          adapter.SelectCommand.Connection.Close();
        }
      }
    }

    /// <summary>
    /// Same behaviour for a DbTransaction argument, which is only checked for null.
    /// </summary>
    public static DataSet GetDataSet(DbDataAdapter adapter, DbTransaction transaction) {
      var mData = new DataSet();
      var mDataTable = mData.Tables.Add();
      mData.EnforceConstraints = false;
      try {
        if (!(adapter.SelectCommand.Connection.State == ConnectionState.Open)) adapter.SelectCommand.Connection.Open();
        adapter.Fill(mDataTable);
        return mData;
      }
      finally {
        if (transaction == null && adapter.SelectCommand.Connection.State != ConnectionState.Closed) {
          adapter.SelectCommand.Connection.Close();
        }
      }
    }

    #endregion "GetDataSet"

    #region "ExecuteScalar"

    /// <summary>
    /// Opens a closed connection, returns the first column of the first row, and closes the
    /// connection in finally when transaction is null, exceptions included.
    /// </summary>
    public static object ExecuteScalar(DbCommand command, DBTransaction transaction) {
      try {
        if (command.Connection.State == ConnectionState.Closed) command.Connection.Open();

        return command.ExecuteScalar();
      }
      finally {
        if (transaction == null && command.Connection.State != ConnectionState.Closed) command.Connection.Close();
      }
    }

    /// <summary>
    /// Same as the DBTransaction overload.
    /// </summary>
    public static object ExecuteScalar(DbCommand command, DbTransaction transaction) {
      try {
        if (command.Connection.State == ConnectionState.Closed) command.Connection.Open();

        return command.ExecuteScalar();
      }
      finally {
        if (transaction == null && command.Connection.State != ConnectionState.Closed) command.Connection.Close();
      }
    }

    #endregion "ExecuteScalar"

    #region "ExecuteNonQuery"

    /// <summary>
    /// Returns the provider's affected-row count; connection handling matches ExecuteScalar.
    /// </summary>
    public static int ExecuteNonQuery(DbCommand command, DBTransaction transaction) {
      try {
        if (command.Connection.State == ConnectionState.Closed) command.Connection.Open();

        return command.ExecuteNonQuery();
      }
      finally {
        if (transaction == null && command.Connection.State != ConnectionState.Closed) command.Connection.Close();
      }
    }

    /// <summary>
    /// Same as the DBTransaction overload.
    /// </summary>
    public static int ExecuteNonQuery(DbCommand command, DbTransaction transaction) {
      try {
        if (command.Connection.State == ConnectionState.Closed) command.Connection.Open();

        return command.ExecuteNonQuery();
      }
      finally {
        if (transaction == null && command.Connection.State != ConnectionState.Closed) command.Connection.Close();
      }
    }

    #endregion "ExecuteNonQuery"

    #region "ExecuteProcedure"

    /// <summary>
    /// Runs a procedure command and returns its InputOutput, Output and ReturnValue parameters
    /// keyed by name; Input parameters are left out. Values are read after the connection may have
    /// been closed. DBNull results become a per-type default: string.Empty for String, AnsiString,
    /// fixed-length strings, Time, Xml and unlisted types, false for Boolean, Guid.Empty for Guid,
    /// and null for the rest. SortedList.Add throws ArgumentException if two such parameters share
    /// a name.
    /// </summary>
    public static SortedList<string, object> ExecuteProcedure(DbCommand command, DBTransaction transaction) {
      try {
        if (command.Connection.State == ConnectionState.Closed) command.Connection.Open();

        command.ExecuteNonQuery();
      }
      finally {
        if (transaction == null && command.Connection.State != ConnectionState.Closed) command.Connection.Close();
      }
      var mResult = new SortedList<string, object>();
      foreach (DbParameter mParam in command.Parameters) {
        if (mParam.Direction == ParameterDirection.InputOutput || mParam.Direction == ParameterDirection.Output || mParam.Direction == ParameterDirection.ReturnValue) {
          if (mParam.Value.GetType() == typeof(DBNull)) {
            #region Set Value for Parameter

            // Example: an Int32 output returned as DBNull yields null, while a String output
            // yields an empty string.
            switch (mParam.DbType) {
              case DbType.AnsiString:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.Binary:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Byte:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Boolean:
                mResult.Add(mParam.ParameterName, false);
                break;

              case DbType.Currency:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Date:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.DateTime:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Decimal:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Double:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Guid:
                mResult.Add(mParam.ParameterName, Guid.Empty);
                break;

              case DbType.Int16:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Int32:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Int64:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Object:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.SByte:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Single:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.String:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.Time:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.UInt16:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.UInt32:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.UInt64:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.VarNumeric:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.AnsiStringFixedLength:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.StringFixedLength:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.Xml:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.DateTime2:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.DateTimeOffset:
                mResult.Add(mParam.ParameterName, null);
                break;

              default:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;
            }

            #endregion Set Value for Parameter
          }
          else {
            mResult.Add(mParam.ParameterName, mParam.Value);
          }
        }
      }
      return mResult;
    }

    /// <summary>
    /// Same as the DBTransaction overload, for a DbTransaction argument.
    /// </summary>
    public static SortedList<string, object> ExecuteProcedure(DbCommand command, DbTransaction transaction) {
      try {
        if (command.Connection.State == ConnectionState.Closed) command.Connection.Open();

        command.ExecuteNonQuery();
      }
      finally {
        if (transaction == null && command.Connection.State != ConnectionState.Closed) command.Connection.Close();
      }
      var mResult = new SortedList<string, object>();
      foreach (DbParameter mParam in command.Parameters) {
        if (mParam.Direction == ParameterDirection.InputOutput || mParam.Direction == ParameterDirection.Output || mParam.Direction == ParameterDirection.ReturnValue) {
          if (mParam.Value.GetType() == typeof(DBNull)) {
            #region Set Value for Parameter

            switch (mParam.DbType) {
              case DbType.AnsiString:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.Binary:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Byte:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Boolean:
                mResult.Add(mParam.ParameterName, false);
                break;

              case DbType.Currency:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Date:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.DateTime:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Decimal:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Double:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Guid:
                mResult.Add(mParam.ParameterName, Guid.Empty);
                break;

              case DbType.Int16:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Int32:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Int64:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Object:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.SByte:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.Single:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.String:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.Time:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.UInt16:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.UInt32:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.UInt64:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.VarNumeric:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.AnsiStringFixedLength:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.StringFixedLength:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.Xml:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;

              case DbType.DateTime2:
                mResult.Add(mParam.ParameterName, null);
                break;

              case DbType.DateTimeOffset:
                mResult.Add(mParam.ParameterName, null);
                break;

              default:
                mResult.Add(mParam.ParameterName, string.Empty);
                break;
            }

            #endregion Set Value for Parameter
          }
          else {
            mResult.Add(mParam.ParameterName, mParam.Value);
          }
        }
      }
      return mResult;
    }

    /// <summary>
    /// Maps each parameter name to the type ExtenderCenter.DBTypeToType gives for its DbType.
    /// Nothing is executed, yet when transaction is null the connection is closed in finally,
    /// including one the caller opened. Duplicate names make Add throw.
    /// </summary>
    public static SortedList<string, Type> GetDbParameters(DbCommand command, DBTransaction transaction) {
      var mResult = new SortedList<string, Type>();

      try {
        for (var mi = 0; mi < command.Parameters.Count; mi++) {
          mResult.Add(command.Parameters[mi].ParameterName, ExtenderCenter.DBTypeToType(command.Parameters[mi].DbType));
        }
        return mResult;
      }
      finally {
        if (transaction == null && command.Connection.State != ConnectionState.Closed) command.Connection.Close();
      }
    }

    /// <summary>
    /// Same as the DBTransaction overload.
    /// </summary>
    public static SortedList<string, Type> GetDbParameters(DbCommand command, DbTransaction transaction) {
      var mResult = new SortedList<string, Type>();

      try {
        for (var mi = 0; mi < command.Parameters.Count; mi++) {
          mResult.Add(command.Parameters[mi].ParameterName, ExtenderCenter.DBTypeToType(command.Parameters[mi].DbType));
        }
        return mResult;
      }
      finally {
        if (transaction == null && command.Connection.State != ConnectionState.Closed) command.Connection.Close();
      }
    }

    #endregion "ExecuteProcedure"

    #region "UpdateDataSet"

    /// <summary>
    /// Writes changes in dataSet through the adapter's commands and returns the number of rows
    /// updated. dbTableName names the DataTable inside dataSet that Update reads, defaulting to the
    /// first table's name when blank; Tables[0] is read even when a name is given, so dataSet must
    /// contain a table. The connection is closed afterwards through SelectCommand only when no
    /// transaction is given, so the adapter needs a SelectCommand.
    /// </summary>
    public static int UpdateDataSet(DataSet dataSet, string dbTableName, DbDataAdapter adapter, DBTransaction transaction) {
      if (dataSet == null) throw new NullReferenceException("Method: UpdateDataSet dataSet parameter is null. Type is DataSet. ");

      var mDataTable = dataSet.Tables[0];
      if (String.IsNullOrWhiteSpace(dbTableName)) {
        dbTableName = mDataTable.TableName;
      }
      try {
        return adapter.Update(dataSet, dbTableName);
      }
      finally {
        if (transaction == null && adapter.SelectCommand.Connection.State != ConnectionState.Closed) {
          adapter.SelectCommand.Connection.Close();
        }
      }
    }

    /// <summary>
    /// Same as the DBTransaction overload.
    /// </summary>
    public static int UpdateDataSet(DataSet dataSet, string dbTableName, DbDataAdapter adapter, DbTransaction transaction) {
      if (dataSet == null) throw new NullReferenceException("Method: UpdateDataSet dataSet parameter is null. Type is DataSet. ");

      var mDataTable = dataSet.Tables[0];
      if (String.IsNullOrWhiteSpace(dbTableName)) {
        dbTableName = mDataTable.TableName;
      }
      try {
        return adapter.Update(dataSet, dbTableName);
      }
      finally {
        if (transaction == null && adapter.SelectCommand.Connection.State != ConnectionState.Closed) {
          adapter.SelectCommand.Connection.Close();
        }
      }
    }

    /// <summary>
    /// Writes the changes of one table through the adapter and returns the updated row count; the
    /// connection is closed afterwards through SelectCommand only when no transaction is given.
    /// </summary>
    public static int UpdateTable(DataTable table, DbDataAdapter adapter, DBTransaction transaction) {
      if (table == null) throw new NullReferenceException("Method: UpdateTable table parameter is null. Type is DataTable. ");

      try {
        return adapter.Update(table);
      }
      finally {
        if (transaction == null && adapter.SelectCommand.Connection.State != ConnectionState.Closed) {
          adapter.SelectCommand.Connection.Close();
        }
      }
    }

    /// <summary>
    /// Same as the DBTransaction overload.
    /// </summary>
    public static int UpdateTable(DataTable table, DbDataAdapter adapter, DbTransaction transaction) {
      if (table == null) throw new NullReferenceException("Method: UpdateTable table parameter is null. Type is DataTable. ");

      try {
        return adapter.Update(table);
      }
      finally {
        if (transaction == null && adapter.SelectCommand.Connection.State != ConnectionState.Closed) {
          adapter.SelectCommand.Connection.Close();
        }
      }
    }

    #endregion "UpdateDataSet"
  }
}
