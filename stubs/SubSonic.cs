// Stand-in for SubSonic (query builder and active record), which can't be had here: only the
// members this library calls. It builds MySQL text with every value as a parameter, sends the
// column strings out as given, and runs the query on the database of StubDatabase.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SubSonic
{
    public static class TableSchema
    {
        public class Table
        {
            public Table(string name) { Name = name; }

            public string Name { get; }
        }

        public class TableColumn
        {
            public TableColumn(Table table, string columnName)
            {
                Table = table;
                ColumnName = columnName;
            }

            public Table Table { get; }

            public string ColumnName { get; }

            public override string ToString() => Table.Name + "." + ColumnName;
        }
    }

    public class Select
    {
        private readonly string[] columns;
        private readonly List<string> joins = new List<string>();
        private readonly List<string> conditions = new List<string>();
        private readonly List<object> values = new List<object>();
        private string table;
        private string column;

        public Select(params string[] columns)
        {
            this.columns = columns.Length > 0 ? columns : new[] { "*" };
        }

        public Select From(TableSchema.Table table)
        {
            this.table = table.Name;
            return this;
        }

        /// <summary>Joins the table of the first column on equality with the second.</summary>
        public Select InnerJoin(TableSchema.TableColumn joined, TableSchema.TableColumn other)
        {
            joins.Add(" INNER JOIN " + joined.Table.Name + " ON " + joined + " = " + other);
            return this;
        }

        public Select Where(string column)
        {
            this.column = column;
            return this;
        }

        public Select And(string column) => Where(column);

        public Select IsEqualTo(object value) => Condition(" = ", new[] { value }, false);

        public Select Like(string value) => Condition(" LIKE ", new object[] { value }, false);

        public Select In(IEnumerable values) => Condition(" IN ", values.Cast<object>().ToArray(), true);

        public Select NotIn(params object[] values) => Condition(" NOT IN ", values, true);

        private Select Condition(string op, object[] given, bool list)
        {
            var names = new List<string>();
            foreach (object value in given)
            {
                names.Add("@p" + values.Count);
                values.Add(value);
            }

            conditions.Add(column + op + (list ? "(" + string.Join(", ", names) + ")" : names[0]));
            return this;
        }

        public string BuildSqlStatement()
        {
            return "SELECT " + string.Join(", ", columns) + " FROM " + table + string.Concat(joins)
                + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
        }

        public DataSet ExecuteDataSet() => StubDatabase.Fill(BuildSqlStatement(), values.ToArray());

        public TCollection ExecuteAsCollection<TCollection>() where TCollection : IRecordList, new()
        {
            var collection = new TCollection();
            collection.Load(ExecuteDataSet().Tables[0]);
            return collection;
        }
    }

    public interface IRecordList
    {
        void Load(DataTable table);
    }

    /// <summary>A row of a table; IsNew while no row was loaded.</summary>
    public abstract class ActiveRecord
    {
        private DataRow row;

        protected ActiveRecord() { }

        /// <summary>Loads the first row whose column holds the value.</summary>
        protected ActiveRecord(TableSchema.Table table, string column, object value)
        {
            var rows = new Select().From(table).Where(column).IsEqualTo(value).ExecuteDataSet().Tables[0].Rows;
            if (rows.Count > 0)
                row = rows[0];
        }

        public bool IsNew => row == null;

        internal void Load(DataRow row) => this.row = row;

        protected T GetColumnValue<T>(string column)
        {
            if (row == null || row[column] is DBNull)
                return default(T);
            return (T)Convert.ChangeType(row[column], typeof(T));
        }
    }

    public class RecordList<TItem> : List<TItem>, IRecordList where TItem : ActiveRecord, new()
    {
        public void Load(DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                var item = new TItem();
                item.Load(row);
                Add(item);
            }
        }
    }
}
