// Stand-in for SubSonic 2's runtime: table schemas, a record's column settings and query criteria.
using System;
using System.Collections.Generic;
using System.Data;

namespace SubSonic
{
    public enum TableType
    {
        Table
    }

    /// <summary>
    /// Only Equals exists here, while SubSonic's Comparison also has NotEquals, Like, GreaterThan
    /// and others.
    /// </summary>
    public enum Comparison
    {
        Equals
    }

    public class Where
    {
        public string ColumnName;
        public Comparison Comparison;
        public object ParameterValue;

        public Where(string columnName, object parameterValue)
        {
            ColumnName = columnName;
            Comparison = Comparison.Equals;
            ParameterValue = parameterValue;
        }
    }

    public static class TableSchema
    {
        public class Table
        {
            public string Name;
            public string SchemaName;
            public DataProvider Provider;
            public TableColumnCollection Columns;

            /// <summary>
            /// This stub ignores tableType, while SubSonic's Table keeps it.
            /// </summary>
            public Table(string tableName, TableType tableType, DataProvider dataProvider)
            {
                Name = tableName;
                Provider = dataProvider;
            }

            public TableColumn PrimaryKey
            {
                get { return Columns.Find(delegate(TableColumn column) { return column.IsPrimaryKey; }); }
            }
        }

        public class TableColumn
        {
            public Table Table;
            public string ColumnName;
            public DbType DataType;
            public int MaxLength;
            public bool AutoIncrement;
            public bool IsNullable;
            public bool IsPrimaryKey;
            public bool IsForeignKey;
            public bool IsReadOnly;
            public string DefaultSetting;
            public string ForeignKeyTableName;

            public TableColumn(Table table)
            {
                Table = table;
            }
        }

        public class TableColumnCollection : List<TableColumn>
        {
            public TableColumn GetColumn(string columnName)
            {
                return Find(delegate(TableColumn column) { return String.Equals(column.ColumnName, columnName, StringComparison.OrdinalIgnoreCase); });
            }
        }

        public class TableColumnSetting
        {
            public string ColumnName;
            public object CurrentValue;
            public bool IsDirty;
        }

        public class TableColumnSettingCollection : List<TableColumnSetting>
        {
        }
    }
}
