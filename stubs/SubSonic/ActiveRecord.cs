// Stand-in for SubSonic 2's runtime: the ActiveRecord base class, its interfaces and the ActiveList collection.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using SubSonic.Utilities;

namespace SubSonic
{
    public interface IRecordBase
    {
        bool IsLoaded { get; set; }
        bool IsNew { get; set; }
        bool IsDirty { get; }
        string TableName { get; }
        string ProviderName { get; }
        void MarkNew();
        void MarkClean();
        void MarkOld();
        string Inspect();
        string Inspect(bool includeLoadingHistory);
        DbType GetDBType(string columnName);
        object GetPrimaryKeyValue();
        void SetColumnValue(string columnName, object value);
        CT GetColumnValue<CT>(string columnName);
        object GetColumnValue(string columnName);
        TableSchema.Table GetSchema();
        string ToXML();
        object NewFromXML(string xml);
        void LoadAndCloseReader(IDataReader src);
        TableSchema.TableColumnSettingCollection GetColumnSettings();
        void CopyTo(DataTable destination);
        void CopyFrom(DataRow source);
        bool HasErrors();
        void ValidateColumnSettings();
        void LoadFromPost();
        void LoadFromPost(bool validateSettings);
    }

    public interface IActiveRecord : IRecordBase
    {
        string NullExceptionMessage { get; }
        string InvalidTypeExceptionMessage { get; }
        string LengthExceptionMessage { get; }
        QueryCommand GetInsertCommand(string useUser);
        QueryCommand GetUpdateCommand(string useUser);
        QueryCommand GetSaveCommand();
        QueryCommand GetSaveCommand(string useUser);
        QueryCommand GetSelectCommand();
        void Save();
        void Save(int useTransaction);
        void Save(Guid useTransaction);
        void Save(string useUser);
    }

    [Serializable]
    public abstract class ActiveRecord<T> where T : ActiveRecord<T>, new()
    {
        private static TableSchema.Table baseSchema;
        private TableSchema.TableColumnSettingCollection columnSettings;
        private readonly List<string> loadingHistory = new List<string>();
        private bool isNew;
        private bool isLoaded;

        protected static TableSchema.Table BaseSchema
        {
            get { return baseSchema; }
            set { baseSchema = value; }
        }

        protected static bool IsSchemaInitialized
        {
            get { return baseSchema != null; }
        }

        public static T FetchByID(int? id)
        {
            if (id == null)
                return null;
            T item = new T();
            item.LoadByKey(id.Value);
            return item.IsLoaded ? item : null;
        }

        #region State

        public bool IsNew
        {
            get { return isNew; }
            set { isNew = value; }
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
            set { isLoaded = value; }
        }

        public bool IsDirty
        {
            get { return GetColumnSettings().Exists(delegate(TableSchema.TableColumnSetting setting) { return setting.IsDirty; }); }
        }

        public void MarkNew()
        {
            isNew = true;
        }

        public void MarkOld()
        {
            isNew = false;
            isLoaded = true;
        }

        public void MarkClean()
        {
            foreach (TableSchema.TableColumnSetting setting in GetColumnSettings())
                setting.IsDirty = false;
        }

        #endregion

        #region Schema and Values

        public string TableName
        {
            get { return baseSchema.Name; }
        }

        public string ProviderName
        {
            get { return baseSchema.Provider.Name; }
        }

        public TableSchema.Table GetSchema()
        {
            return baseSchema;
        }

        public DbType GetDBType(string columnName)
        {
            return baseSchema.Columns.GetColumn(columnName).DataType;
        }

        public object GetPrimaryKeyValue()
        {
            return GetColumnValue(baseSchema.PrimaryKey.ColumnName);
        }

        public TableSchema.TableColumnSettingCollection GetColumnSettings()
        {
            if (columnSettings == null)
            {
                columnSettings = new TableSchema.TableColumnSettingCollection();
                foreach (TableSchema.TableColumn column in baseSchema.Columns)
                {
                    TableSchema.TableColumnSetting setting = new TableSchema.TableColumnSetting();
                    setting.ColumnName = column.ColumnName;
                    columnSettings.Add(setting);
                }
            }
            return columnSettings;
        }

        private TableSchema.TableColumnSetting GetSetting(string columnName)
        {
            return GetColumnSettings().Find(delegate(TableSchema.TableColumnSetting setting) { return String.Equals(setting.ColumnName, columnName, StringComparison.OrdinalIgnoreCase); });
        }

        public object GetColumnValue(string columnName)
        {
            return GetSetting(columnName).CurrentValue;
        }

        public CT GetColumnValue<CT>(string columnName)
        {
            object value = Utility.ChangeType(GetColumnValue(columnName), typeof(CT));
            return value == null ? default(CT) : (CT)value;
        }

        public void SetColumnValue(string columnName, object value)
        {
            TableSchema.TableColumnSetting setting = GetSetting(columnName);
            if (!Equals(setting.CurrentValue, value))
            {
                setting.CurrentValue = value;
                setting.IsDirty = true;
            }
        }

        private void LoadValue(string columnName, object value)
        {
            TableSchema.TableColumn column = baseSchema.Columns.GetColumn(columnName);
            if (column != null)
                SetColumnValue(column.ColumnName, Utility.ChangeType(value, Utility.GetSystemType(column.DataType)));
        }

        public void SetDefaults()
        {
            foreach (TableSchema.TableColumnSetting setting in GetColumnSettings())
                setting.CurrentValue = null;
        }

        public void ForceDefaults()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Loading

        public void LoadByKey(object keyID)
        {
            LoadByParam(baseSchema.PrimaryKey.ColumnName, keyID);
        }

        public void LoadByParam(string columnName, object paramValue)
        {
            Load(new Query(baseSchema).WHERE(columnName, paramValue).ExecuteReader(), "by " + columnName + ": " + paramValue);
        }

        public void LoadAndCloseReader(IDataReader src)
        {
            Load(src, "from a reader");
        }

        private void Load(IDataReader rdr, string how)
        {
            using (rdr)
            {
                if (rdr.Read())
                {
                    for (int i = 0; i < rdr.FieldCount; i++)
                        LoadValue(rdr.GetName(i), rdr.GetValue(i));
                    loadingHistory.Add(how);
                    MarkOld();
                    MarkClean();
                }
            }
        }

        #endregion

        #region Commands and Save

        public QueryCommand GetInsertCommand(string useUser)
        {
            List<string> names = new List<string>();
            QueryCommand cmd = CommandOfColumns(names, true);
            cmd.CommandSql = "INSERT INTO [" + TableName + "] " + (names.Count == 0 ? "DEFAULT VALUES" : "([" + String.Join("], [", names) + "]) VALUES (@" + String.Join(", @", names) + ")") + "; SELECT last_insert_rowid()";
            return cmd;
        }

        public QueryCommand GetUpdateCommand(string useUser)
        {
            List<string> names = new List<string>();
            QueryCommand cmd = CommandOfColumns(names, false);
            string key = baseSchema.PrimaryKey.ColumnName;
            cmd.Parameters["@" + key] = GetPrimaryKeyValue();
            cmd.CommandSql = "UPDATE [" + TableName + "] SET " + String.Join(", ", names.ConvertAll(delegate(string name) { return "[" + name + "] = @" + name; })) + " WHERE [" + key + "] = @" + key;
            return cmd;
        }

        private QueryCommand CommandOfColumns(List<string> names, bool forInsert)
        {
            QueryCommand cmd = new QueryCommand(null, ProviderName);
            foreach (TableSchema.TableColumn column in baseSchema.Columns)
            {
                if (column.IsReadOnly || (forInsert ? column.AutoIncrement : column.IsPrimaryKey))
                    continue;
                names.Add(column.ColumnName);
                cmd.Parameters["@" + column.ColumnName] = GetColumnValue(column.ColumnName);
            }
            return cmd;
        }

        public QueryCommand GetSaveCommand()
        {
            return GetSaveCommand("");
        }

        public QueryCommand GetSaveCommand(string useUser)
        {
            return IsNew ? GetInsertCommand(useUser) : GetUpdateCommand(useUser);
        }

        public QueryCommand GetSelectCommand()
        {
            return new Query(baseSchema).WHERE(baseSchema.PrimaryKey.ColumnName, GetPrimaryKeyValue()).BuildSelectCommand();
        }

        public void Save()
        {
            Save("");
        }

        public void Save(int useTransaction)
        {
            Save(useTransaction.ToString());
        }

        public void Save(Guid useTransaction)
        {
            Save(useTransaction.ToString());
        }

        public void Save(string useUser)
        {
            object newId = baseSchema.Provider.ExecuteScalar(GetSaveCommand(useUser));
            if (IsNew && baseSchema.PrimaryKey.AutoIncrement)
                LoadValue(baseSchema.PrimaryKey.ColumnName, newId);
            MarkOld();
            MarkClean();
        }

        #endregion

        #region Record Tools

        public string NullExceptionMessage
        {
            get { throw new NotImplementedException(); }
        }

        public string InvalidTypeExceptionMessage
        {
            get { throw new NotImplementedException(); }
        }

        public string LengthExceptionMessage
        {
            get { throw new NotImplementedException(); }
        }

        public void ValidateColumnSettings()
        {
            throw new NotImplementedException();
        }

        public bool HasErrors()
        {
            throw new NotImplementedException();
        }

        public void LoadFromPost()
        {
            throw new NotImplementedException();
        }

        public void LoadFromPost(bool validateSettings)
        {
            throw new NotImplementedException();
        }

        public string Inspect()
        {
            throw new NotImplementedException();
        }

        public string Inspect(bool includeLoadingHistory)
        {
            throw new NotImplementedException();
        }

        public string ToXML()
        {
            throw new NotImplementedException();
        }

        public object NewFromXML(string xml)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(DataTable destination)
        {
            throw new NotImplementedException();
        }

        public void CopyFrom(DataRow source)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    [Serializable]
    public class ActiveList<ItemType, ListType> : BindingList<ItemType> where ListType : ActiveList<ItemType, ListType>
    {
        protected List<Where> wheres = new List<Where>();

        public ListType Where(string columnName, object value)
        {
            wheres.Add(new SubSonic.Where(columnName, value));
            return (ListType)this;
        }
    }
}
