/*
 * Turns a sequence of objects into the rows of a DataTable, with a column for each public property of
 * T. LinqHelper hands its sequences here.
 */
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Telnetix.Lib.Data {
    /// <summary>
    /// Loads a sequence of objects into a DataTable.
    /// </summary>
    public class ObjectShredder<T> {
        private readonly PropertyInfo[] _properties = typeof(T).GetProperties();

        /// <summary>
        /// Fills table, or a new one when table is null, with a row for each item of source; a
        /// column missing for a property of T is added first. Rows are loaded with options when
        /// given, otherwise accepted as they are.
        /// </summary>
        public DataTable Shred(IEnumerable<T> source, DataTable table, LoadOption? options) {
            if (table == null) {
                table = new DataTable(typeof(T).Name);
            }
            foreach (PropertyInfo property in _properties) {
                if (!table.Columns.Contains(property.Name)) {
                    table.Columns.Add(property.Name, property.PropertyType);
                }
            }
            foreach (T item in source) {
                object[] values = new object[table.Columns.Count];
                foreach (PropertyInfo property in _properties) {
                    values[table.Columns[property.Name].Ordinal] = property.GetValue(item, null);
                }
                if (options.HasValue) {
                    table.LoadDataRow(values, options.Value);
                } else {
                    table.LoadDataRow(values, true);
                }
            }
            return table;
        }
    }
}
