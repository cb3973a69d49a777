using System;
using System.Collections.Generic;
using System.Data;

namespace DALRALIA.DB
{
    /// <summary>
    /// 扩展方法中心: 参数键值对的有序集合, 以及DbType到CLR类型的对应
    /// </summary>
    public static class ExtenderCenter
    {
        /// <summary>
        /// 把键值对转为有序集合, null或空数组得到空集合, 重复的键保留最后一个值
        /// </summary>
        public static SortedList<TKey, TValue> ToSortedList<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            // SortedList orders by the key's default comparer, so the result is sorted by key and
            // not by input order.
            SortedList<TKey, TValue> list = new SortedList<TKey, TValue>();
            if (pairs == null) return list;
            foreach (KeyValuePair<TKey, TValue> pair in pairs)
            {
                // Indexer assignment overwrites, so a repeated key keeps its last value where Add
                // would throw. A null key of reference type throws here.
                list[pair.Key] = pair.Value;
            }
            return list;
        }

        /// <summary>
        /// DbType对应的CLR类型
        /// </summary>
        public static Type DBTypeToType(DbType dbType)
        {
            // Date, DateTime and DateTime2 all map to DateTime, and Time maps to TimeSpan, so
            // mapping the result back cannot recover the original DbType.
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                case DbType.String:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    return typeof(string);
                case DbType.Binary:
                    return typeof(byte[]);
                case DbType.Byte:
                    return typeof(byte);
                case DbType.SByte:
                    return typeof(sbyte);
                case DbType.Boolean:
                    return typeof(bool);
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.VarNumeric:
                    return typeof(decimal);
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2:
                    return typeof(DateTime);
                case DbType.DateTimeOffset:
                    return typeof(DateTimeOffset);
                case DbType.Time:
                    return typeof(TimeSpan);
                case DbType.Double:
                    return typeof(double);
                case DbType.Single:
                    return typeof(float);
                case DbType.Guid:
                    return typeof(Guid);
                case DbType.Int16:
                    return typeof(short);
                case DbType.Int32:
                    return typeof(int);
                case DbType.Int64:
                    return typeof(long);
                case DbType.UInt16:
                    return typeof(ushort);
                case DbType.UInt32:
                    return typeof(uint);
                case DbType.UInt64:
                    return typeof(ulong);
                default:
                    // Any value not listed, such as DbType.Object, maps to object instead of
                    // throwing.
                    return typeof(object);
            }
        }
    }
}
