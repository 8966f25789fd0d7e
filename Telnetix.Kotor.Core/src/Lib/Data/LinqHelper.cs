/*
 * Extension methods that turn a sequence into a DataTable by handing it to
 * ObjectShredder<T>.Shred. ToDataTable passes no table and no load option, while LoadSequence
 * passes the caller's table and option through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Telnetix.Lib.Data {
    /// <summary>
    /// Extension methods for loading sequences into a DataTable.
    /// </summary>
    public static class LinqHelper {
        /// <summary>
        /// Creates a DataTable from a sequence of objects.
        /// </summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> source) {
            return new ObjectShredder<T>().Shred(source, null, null);
        }

        /// <summary>
        /// Loads a sequence of objects into an existing DataTable.
        /// </summary>
        public static DataTable LoadSequence<T>(this IEnumerable<T> source, DataTable table, LoadOption? options) {
            // A null table is rejected here, before any shredder is built, so only ToDataTable
            // reaches Shred with a null table.
            if (table == null) {
                throw new ArgumentNullException("table");
            }

            ObjectShredder<T> shredder = new ObjectShredder<T>();
            return shredder.Shred(source, table, options);

        }

    }
}
