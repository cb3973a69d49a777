/*
 * Runs one pass against a MySQL table. It registers the provider, then uses DBA.Default to
 * recreate EXAMPLE_ITEM, insert five rows, read them back, fetch one page, and edit one row. Every
 * step after the first relies on the earlier steps having run on the same database.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace DALRALIA.DB
{
    /// <summary>
    /// 示例: 注册MySQL提供程序, 然后通过DBA.Default建表、插入、读取、分页和更新
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            MySqlAccess.Register();
            DBA db = DBA.Default;

            // Dropping first lets the program be rerun: otherwise IDs 1 to 5 would collide with
            // the primary key.
            db.ExecuteNoQuery("DROP TABLE IF EXISTS EXAMPLE_ITEM");
            db.ExecuteNoQuery("CREATE TABLE EXAMPLE_ITEM (ID INT PRIMARY KEY, NAME VARCHAR(50))");
            for (int i = 1; i <= 5; i++)
            {
                db.ExecuteNoQueryByKeyValuePairs("INSERT INTO EXAMPLE_ITEM (ID, NAME) VALUES (@ID, @NAME)",
                    new KeyValuePair<string, object>("ID", i), new KeyValuePair<string, object>("NAME", "item " + i));
            }

            Print("rows read back:", db.ExecuteGetDataByKeyValuePairs("SELECT * FROM EXAMPLE_ITEM WHERE ID >= @ID ORDER BY ID", new KeyValuePair<string, object>("ID", 1)));
            Print("page 2 of 2 rows where ID > 1:", db.ExecuteGetDataSetForPaging("SELECT ID, NAME FROM EXAMPLE_ITEM", "ID > 1", 2, 2, 0).Tables[0]);

            // The row is fetched and edited locally; nothing reaches the database until UpdateRow.
            DataRow row = db.ExecuteGetRowByKeyValuePairs(false, false, "SELECT * FROM EXAMPLE_ITEM WHERE ID = @ID", new KeyValuePair<string, object>("ID", 3));
            row["NAME"] = "item 3 (updated)";
            db.UpdateRow(row, "EXAMPLE_ITEM");
            // Reading the name back confirms that the update was written to the table.
            Console.WriteLine("row 3 after update: " + db.ExecuteScalarByKeyValuePairs("SELECT NAME FROM EXAMPLE_ITEM WHERE ID = @ID", new KeyValuePair<string, object>("ID", 3)));
        }

        private static void Print(string title, DataTable table)
        {
            Console.WriteLine(title);
            foreach (DataRow row in table.Rows)
            {
                // ItemArray gives every column value in column order, so each row prints on one
                // line.
                Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
            }
        }
    }
}
