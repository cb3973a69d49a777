/*
 * Helpers shared by the data-access layer: column-name constants for audit and bill fields, a
 * debug switch read by the connection pool, and a rough classification of SQL text. They also
 * convert between '@' and ':' parameter prefixes, build name/value parameter lists from DataRows,
 * and split a script into statements. GenParameters decides which values to supply by searching
 * the SQL for the connection's parameter character followed by a column or constant name, so names
 * match as plain substrings. The prefix conversions take their parameter names from
 * DbUtil.GetParameterFromCommandString, and ParseSqlBlocks splits on blank lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DALRALIA.DB
{
    /// <summary>
    /// 公共类
    /// </summary>
    public static class DBPublic
    {
        #region 列名统一常量值
        /// <summary>
        /// 创建者列名
        /// </summary>
        public const string colName_CREATED_BY = "CREATED_BY";     //创建者数据库栏位名
        /// <summary>
        /// GenParameters searches the SQL for each of these names with the parameter character in
        /// front and uses the bare name as the key; the three BILL_ID forms receive billId and
        /// every other name in this group receives userName.
        /// </summary>
        public const string colName_CREATE_BY = "CREATE_BY";     //创建者数据库栏位名
        public const string colName_VCREATED_BY = "V_CREATED_BY";     //创建者数据库栏位名
        public const string colName_VCREATE_BY = "V_CREATE_BY";     //创建者数据库栏位名
        public const string colName_PCREATED_BY = "P_CREATED_BY";    
        public const string colName_PCREATE_BY = "P_CREATE_BY";     
        public const string colName_UPDATED_BY = "UPDATED_BY";     //更新者数据库栏位名
        public const string colName_UPDATE_BY = "UPDATE_BY";     //更新者数据库栏位名
        public const string colName_LAST_UPDATED_BY = "LAST_UPDATED_BY";     //更新者数据库栏位名
        public const string colName_LAST_UPDATE_BY = "LAST_UPDATE_BY";     //更新者数据库栏位名
        public const string colName_VUPDATED_BY = "V_UPDATED_BY";     //更新者数据库栏位名
        public const string colName_VUPDATE_BY = "V_UPDATE_BY";     //更新者数据库栏位名
        public const string colName_VLAST_UPDATED_BY = "V_LAST_UPDATED_BY";     //更新者数据库栏位名
        public const string colName_VLAST_UPDATE_BY = "V_LAST_UPDATE_BY";     //更新者数据库栏位名
        public const string colName_PUPDATED_BY = "P_UPDATED_BY";
        public const string colName_PUPDATE_BY = "P_UPDATE_BY";
        public const string colName_PUSER = "P_USER";     //操作者数据库栏位名
        public const string colName_PUSERNAME = "P_USER_NAME";     //操作者数据库栏位名
        public const string colName_PLAST_UPDATED_BY = "P_LAST_UPDATED_BY";
        public const string colName_PLAST_UPDATE_BY = "P_LAST_UPDATE_BY";
        public const string colName_BillID = "BILL_ID";     //单据ID数据库栏位名
        public const string colName_PBILLID = "P_BILL_ID";     //单据ID数据库栏位名
        public const string colName_VBILLID = "V_BILL_ID";     //单据ID数据库栏位名
        /// <summary>
        /// Parameter names whose upper-case form occurs inside this text are skipped by ToOraSql
        /// and ToSqlServerSql.
        /// </summary>
        public const string TIME_STR = "HH24:MI:SS:MM";
        public const string COL_QUERY_SESSION_ID = "~SESSION_ID~";
        #endregion

        /// <summary>
        /// 是否打印debug部分信息。
        /// </summary>
        public static bool EnableDebugOutPut = false;
        /// <summary>
        /// 判断SQL语句是否为存储过程名
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static  bool isProcedure(this string cmd)
        {
            // Every whitespace character becomes a space, so "SELECT\n*" still matches "SELECT ".
            // Text counts as a procedure only when none of the four keywords followed by a space
            // appears anywhere: "PKG_ORDER.UPDATE_STATUS" gives true because "UPDATE_" has no
            // space, while "update t set a=1" gives false. A null cmd throws.
            string upper = Regex.Replace(cmd.ToUpper(), @"\s", " ");

            if (upper.Contains("SELECT ")) return false;
            if (upper.Contains("INSERT ")) return false;
            if (upper.Contains("UPDATE ")) return false;
            if (upper.Contains("DELETE ")) return false;

            return true;
        }

        /// <summary>
        /// 判断SQL语句是否为查询语句
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static bool isSelect(this string cmd)
        {
            // True for any text containing SELECT and a space, including INSERT ... SELECT
            // statements or SELECT inside a string literal.
            string upper = Regex.Replace(cmd.ToUpper(), @"\s", " ");
            if (upper.Contains("SELECT ")) return true;
            return false;
        }

        /// <summary>
        /// 判断数据库类型
        /// </summary>
        /// <param name="dbtype"></param>
        /// <returns></returns>
        public static bool IsOracle(DBType dbtype)
        {
            // WCF is counted together with the three Oracle provider types.
            if (dbtype == DBType.MSOracle ||
                dbtype == DBType.OracleDataAccess ||
                dbtype == DBType.OraManagedDataAccess ||
                dbtype == DBType.WCF)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断数据库类型
        /// </summary>
        /// <param name="dba"></param>
        /// <returns></returns>
        public static bool IsOracle(this DBA dba)
        {
            // A ':' parameter character alone decides; otherwise the answer comes from DbType.
            if(dba.ParameterChar == ':')
            {
                return true;
            }
            else
            {
                return IsOracle(dba.DbType);
            }
        }

        /// <summary>
        /// SQl语句转为Oracle格式
        /// </summary>
        /// <param name="srcSql"></param>
        /// <returns></returns>
        public static string ToOraSql(this string srcSql)
        {
            // Rewrites "@name" to ":name" for each extracted name. Replace works on the whole
            // text, string literals included, and on longer names sharing a prefix: replacing
            // "@ID" also turns "@ID2" into ":ID2". Names such as "MI" or "SS", whose upper-case
            // form lies within TIME_STR, are skipped.
            StringBuilder cmd = new StringBuilder(srcSql);

            string[] parameterList = DbUtil.GetParameterFromCommandString(srcSql);
            foreach (string parameterName in parameterList)
            {
                if(TIME_STR.Contains(parameterName.ToUpper()))
                {
                    continue;
                }
                cmd.Replace("@" + parameterName, ":" + parameterName);
            }
            return cmd.ToString();
        }

        /// <summary>
        /// SQl语句转为SQL Server格式
        /// </summary>
        /// <param name="srcSql"></param>
        /// <returns></returns>
        public static string ToSqlServerSql(this string srcSql)
        {
            // The reverse of ToOraSql; if the name list contains "MI" or "SS", the TIME_STR skip
            // leaves the ":MI:SS" inside a mask such as 'HH24:MI:SS' unchanged instead of turning
            // it into "@MI@SS".
            StringBuilder cmd = new StringBuilder(srcSql);

            string[] parameterList = DbUtil.GetParameterFromCommandString(srcSql);
            foreach (string parameterName in parameterList)
            {
                if (TIME_STR.Contains(parameterName.ToUpper()))
                {
                    continue;
                }
                cmd.Replace(":" + parameterName, "@" + parameterName);
            }
            return cmd.ToString();
        }

        /// <summary>
        /// SQL语句传递参数按照约定(以DBType和parameterDataRow的栏位值为依据逐个判断是否需要填充参数值)
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="connStrName"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <param name="billId"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static KeyValuePair<string, object>[] GenParameters(this string sqlCommand, string connStrName, DataRow oldValue, DataRow newValue, string billId = "", string userName = "")
        {
            // The prefix comes from the connection's DBA, so the SQL must already use that
            // connection's parameter character; keys in the result carry no prefix. billId and
            // userName default to empty strings, not DBNull.
            string parameterChar = DBA.FromDb(connStrName).ParameterChar.ToString();

            List<KeyValuePair<string, object>> pairList = new List<KeyValuePair<string, object>>();

            if (oldValue != null)
            {
                string inds = "";
                string oldInds = "";

                // For each old-row column, ":OLD_COL" yields key OLD_COL and ":COL" yields key
                // COL, both with the old value. Matching is by substring, so column NAME also
                // matches inside ":NAME_CN" and is supplied even if only NAME_CN is used.
                foreach (DataColumn column in oldValue.Table.Columns)
                {
                    string colName = column.ColumnName;
                    inds = parameterChar + colName;
                    string colName_old_Ind = ("OLD_" + column.ColumnName);
                    oldInds = parameterChar + colName_old_Ind;

                    if (sqlCommand.Contains(oldInds))
                    {
                        // The per-key count check keeps at most one entry per name across both
                        // rows.
                        if (pairList.Count(f => f.Key == colName_old_Ind) <= 0)
                        {
                            pairList.Add(new KeyValuePair<string, object>(colName_old_Ind, oldValue[column]));
                        }
                    }


                    if (sqlCommand.Contains(inds))
                    {
                        if (pairList.Count(f => f.Key == colName) <= 0)
                        {
                            pairList.Add(new KeyValuePair<string, object>(colName, oldValue[column]));
                        }
                    }
                }
            }
            if (newValue != null)
            {
                string indn = "";
                string newIndn = "";

                foreach (DataColumn column in newValue.Table.Columns)
                {
                    string colName = column.ColumnName;
                    indn = parameterChar + colName;
                    string colName_new_Ind = ("NEW_" + column.ColumnName);
                    newIndn = parameterChar + colName_new_Ind;

                    if (sqlCommand.Contains(newIndn))
                    {
                        if (pairList.Count(f => f.Key == colName_new_Ind) <= 0)
                        {
                            pairList.Add(new KeyValuePair<string, object>(colName_new_Ind, newValue[column]));
                        }
                    }


                    if (sqlCommand.Contains(indn))
                    {
                        // The plain name is added from the new row only if the old row did not
                        // already supply it, so with both rows the plain name binds to the old
                        // value. Example with ':': SQL "update T set QTY=:NEW_QTY where QTY=:QTY",
                        // old QTY=5, new QTY=7 gives QTY=5 and NEW_QTY=7.
                        if (pairList.Count(f => f.Key == colName) <= 0)
                        {
                            pairList.Add(new KeyValuePair<string, object>(colName, newValue[column]));
                        }
                    }
                }
            }

            // The fixed names are appended without the per-key check, so a row column with one of
            // these names that also appears in the SQL ends up as two entries under one key.
            // Substring matching applies: ":P_USER" lies inside ":P_USER_NAME", so SQL using only
            // :P_USER_NAME gets both P_USER and P_USER_NAME, each set to userName.
            if (sqlCommand.Contains(parameterChar + colName_BillID))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_BillID, billId));
            }
            if (sqlCommand.Contains(parameterChar + colName_PBILLID))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PBILLID, billId));
            }
            if (sqlCommand.Contains(parameterChar + colName_VBILLID))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VBILLID, billId));
            }
            if (sqlCommand.Contains(parameterChar + colName_CREATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_CREATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_CREATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_CREATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_LAST_UPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_LAST_UPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_LAST_UPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_LAST_UPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PUSER))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PUSER, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PUSERNAME))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PUSERNAME, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VCREATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VCREATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VCREATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VCREATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VLAST_UPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VLAST_UPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VLAST_UPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VLAST_UPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PCREATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PCREATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PCREATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PCREATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PLAST_UPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PLAST_UPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PLAST_UPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PLAST_UPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PUPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PUPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PUPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PUPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_UPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_UPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_UPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_UPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VUPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VUPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VUPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VUPDATE_BY, userName));
            }
            return pairList.ToArray();
        }
        /// <summary>
        /// SQL语句传递参数按照约定(以DBType和parameterDataRow的栏位值为依据逐个判断是否需要填充参数值)
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="connStrName"></param>
        /// <param name="parameterDataRow"></param>
        /// <param name="billId"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static KeyValuePair<string, object>[] GenParameters(this string sqlCommand, string connStrName, DataRow parameterDataRow, string billId = "", string userName = "")
        {
            // Same prefix rule as the two-row overload: names are searched with this character in
            // front and stored without it.
            string parameterChar = DBA.FromDb(connStrName).ParameterChar.ToString();

            List<KeyValuePair<string, object>> pairList = new List<KeyValuePair<string, object>>();

            if (parameterDataRow != null)
            {
                string colName = "";
                string ind = "";

                foreach (DataColumn column in parameterDataRow.Table.Columns)
                {
                    colName = column.ColumnName;
                    ind = parameterChar + column.ColumnName;

                    // No duplicate check is needed for the plain name, since a DataTable holds
                    // each column name once.
                    if (sqlCommand.Contains(ind))
                    {
                        pairList.Add(new KeyValuePair<string, object>(colName, parameterDataRow[column]));
                    }

                    colName = "P_" + column.ColumnName;
                    ind = parameterChar + colName;

                    // A ":P_" form is filled from the unprefixed column unless the table has its
                    // own P_ column, which is then supplied by its own iteration. Example with
                    // ':': row QTY=7 and SQL "PKG.SAVE(:P_QTY)" gives P_QTY=7.
                    if (sqlCommand.Contains(ind) && !parameterDataRow.Table.Columns.Contains(colName))
                    {
                        pairList.Add(new KeyValuePair<string, object>(colName, parameterDataRow[column]));
                    }
                }
            }

            // The fixed bill and user names follow the same substring and no-deduplication rules
            // as in the two-row overload.
            if (sqlCommand.Contains(parameterChar + colName_BillID))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_BillID, billId));
            }
            if (sqlCommand.Contains(parameterChar + colName_PBILLID))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PBILLID, billId));
            }
            if (sqlCommand.Contains(parameterChar + colName_VBILLID))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VBILLID, billId));
            }
            if (sqlCommand.Contains(parameterChar + colName_CREATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_CREATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_CREATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_CREATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_LAST_UPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_LAST_UPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_LAST_UPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_LAST_UPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PUSER))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PUSER, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PUSERNAME))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PUSERNAME, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VCREATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VCREATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VCREATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VCREATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VLAST_UPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VLAST_UPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VLAST_UPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VLAST_UPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PCREATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PCREATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PCREATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PCREATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PLAST_UPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PLAST_UPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PLAST_UPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PLAST_UPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PUPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PUPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_PUPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_PUPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_UPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_UPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_UPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_UPDATE_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VUPDATED_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VUPDATED_BY, userName));
            }
            if (sqlCommand.Contains(parameterChar + colName_VUPDATE_BY))
            {
                pairList.Add(new KeyValuePair<string, object>(colName_VUPDATE_BY, userName));
            }
            return pairList.ToArray();
        }

        /// <summary>
        /// 解析脚本提取SQL块列表。
        /// </summary>
        /// <param name="cmd">需分析的脚本</param>
        /// <returns></returns>
        public static List<string> ParseSqlBlocks(this string cmd)
        {
            List<string> sqlBlocks = new List<string>();

            // Leading and trailing CR/LF are trimmed (the second Trim repeats the first), then
            // CRLF is unified to LF so splitting on '\n' gives clean lines.
            StringBuilder cmdParser = new StringBuilder(cmd.Trim('\r', '\n').Trim('\r', '\n'));
            StringBuilder sqlBlock = new StringBuilder();

            //统一交互换行符
            cmdParser = cmdParser.Replace("\r\n", "\n");

            string[] sqlLines = cmdParser.ToString().Split('\n');

            foreach (string line in sqlLines)
            {
                // An empty or whitespace-only line ends the current block; runs of blank lines add
                // nothing, because an empty builder is skipped before clearing.
                if (string.IsNullOrWhiteSpace(line))
                {
                    if (sqlBlock.Length > 1)
                    {
                        // The END; test ignores spaces and case, so "end ;" counts and the final
                        // semicolon is kept. Other blocks lose trailing semicolons and line
                        // breaks. "END IF;" compacts to "ENDIF;", which does not end with "END;",
                        // so its semicolon is stripped.
                        if (sqlBlock.ToString().Replace(" ", "").TrimEnd('\r', '\n', '\0').ToUpper().EndsWith("END;"))
                            sqlBlocks.Add(sqlBlock.ToString().TrimEnd('\r', '\n', '\0'));
                        else
                            sqlBlocks.Add(sqlBlock.ToString().TrimEnd('\r', '\n', ';', '\0'));
                    }
                    sqlBlock.Clear();
                }
                else
                {
                    // Each line is stored with one leading space and AppendLine's
                    // Environment.NewLine, so returned blocks are indented by one space per line.
                    sqlBlock.AppendLine(string.Format(" {0}", line));
                }
            }

            // Flushes the last block when the script does not end with a blank line.
            if (sqlBlock.Length > 1)
            {
                if (sqlBlock.ToString().Replace(" ", "").TrimEnd('\r', '\n', '\0').ToUpper().EndsWith("END;"))
                    sqlBlocks.Add(sqlBlock.ToString().TrimEnd('\r', '\n', '\0'));
                else
                    sqlBlocks.Add(sqlBlock.ToString().TrimEnd('\r', '\n', ';', '\0'));
            }
            // Example: "select 1 from dual;\n\nbegin\n  p;\nend;" gives two blocks, " select 1
            // from dual" and " begin", "   p;", " end;" joined by newlines.
            return sqlBlocks;
        }


    }
}
