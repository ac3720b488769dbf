// Stand-in for SubSonic 2's runtime: the ActiveRecord base class, its interfaces and the ActiveList collection.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Xml.Linq;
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
        private readonly List<string> errors = new List<string>();
        private string nullExceptionMessage = "{0} requires a value";
        private string invalidTypeExceptionMessage = "{0} is not a valid {1}";
        private string lengthExceptionMessage = "{0} is longer than {1} characters";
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
            SetDefaults();
            foreach (TableSchema.TableColumn column in baseSchema.Columns)
                if (!String.IsNullOrEmpty(column.DefaultSetting))
                    LoadValue(column.ColumnName, baseSchema.Provider.ExecuteScalar(new QueryCommand("SELECT " + column.DefaultSetting, ProviderName)));
        }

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

        /// <summary>
        /// This stub always writes SQLite SQL whatever the provider, ending the insert with SELECT
        /// last_insert_rowid(), and it ignores useUser. SubSonic builds these commands through the
        /// configured provider's SQL generator, and on save it writes the user name into CreatedBy
        /// and ModifiedBy columns where the table has them.
        /// </summary>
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

        public string NullExceptionMessage
        {
            get { return nullExceptionMessage; }
            set { nullExceptionMessage = value; }
        }

        public string InvalidTypeExceptionMessage
        {
            get { return invalidTypeExceptionMessage; }
            set { invalidTypeExceptionMessage = value; }
        }

        public string LengthExceptionMessage
        {
            get { return lengthExceptionMessage; }
            set { lengthExceptionMessage = value; }
        }

        public void ValidateColumnSettings()
        {
            errors.Clear();
            foreach (TableSchema.TableColumn column in baseSchema.Columns)
            {
                object value = GetColumnValue(column.ColumnName);
                if (value == null)
                {
                    if (!column.IsNullable && !column.AutoIncrement)
                        errors.Add(String.Format(NullExceptionMessage, column.ColumnName));
                    continue;
                }
                try
                {
                    Utility.ChangeType(value, Utility.GetSystemType(column.DataType));
                }
                catch (Exception)
                {
                    errors.Add(String.Format(InvalidTypeExceptionMessage, column.ColumnName, column.DataType));
                    continue;
                }
                string text = value as string;
                if (text != null && column.MaxLength > 0 && text.Length > column.MaxLength)
                    errors.Add(String.Format(LengthExceptionMessage, column.ColumnName, column.MaxLength));
            }
        }

        public bool HasErrors()
        {
            return errors.Count > 0;
        }

        public void LoadFromPost()
        {
            LoadFromPost(true);
        }

        public void LoadFromPost(bool validateSettings)
        {
            NameValueCollection form = HttpContext.Current.Request.Form;
            foreach (TableSchema.TableColumn column in baseSchema.Columns)
            {
                string text = form[column.ColumnName];
                if (text != null)
                    SetColumnValue(column.ColumnName, text.Length == 0 ? null : text);
            }
            loadingHistory.Add("from a form");
            if (validateSettings)
                ValidateColumnSettings();
        }

        public string Inspect()
        {
            return Inspect(true);
        }

        public string Inspect(bool includeLoadingHistory)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}: IsNew={1}, IsLoaded={2}, IsDirty={3}", TableName, IsNew, IsLoaded, IsDirty).AppendLine();
            foreach (TableSchema.TableColumnSetting setting in GetColumnSettings())
                sb.AppendFormat("{0} = {1}", setting.ColumnName, setting.CurrentValue).AppendLine();
            foreach (string error in errors)
                sb.AppendLine(error);
            if (includeLoadingHistory)
                foreach (string load in loadingHistory)
                    sb.AppendLine("Loaded " + load);
            return sb.ToString();
        }

        public string ToXML()
        {
            XElement element = new XElement(TableName);
            foreach (TableSchema.TableColumnSetting setting in GetColumnSettings())
                element.SetAttributeValue(setting.ColumnName, setting.CurrentValue);
            return element.ToString();
        }

        public object NewFromXML(string xml)
        {
            T item = new T();
            foreach (XAttribute attribute in XElement.Parse(xml).Attributes())
                item.LoadValue(attribute.Name.LocalName, attribute.Value);
            item.loadingHistory.Add("from XML");
            return item;
        }

        public void CopyTo(DataTable destination)
        {
            foreach (TableSchema.TableColumn column in baseSchema.Columns)
                if (!destination.Columns.Contains(column.ColumnName))
                    destination.Columns.Add(column.ColumnName, Utility.GetSystemType(column.DataType));
            DataRow row = destination.NewRow();
            foreach (TableSchema.TableColumnSetting setting in GetColumnSettings())
                row[setting.ColumnName] = setting.CurrentValue ?? DBNull.Value;
            destination.Rows.Add(row);
        }

        public void CopyFrom(DataRow source)
        {
            foreach (DataColumn column in source.Table.Columns)
                LoadValue(column.ColumnName, source[column]);
            loadingHistory.Add("from a DataRow");
        }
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
