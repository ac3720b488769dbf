// Stand-in for SubSonic 2's runtime: providers, commands and queries, run through ADO.NET's DbProviderFactories.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace SubSonic
{
    public static class DataService
    {
        private static readonly Dictionary<string, DataProvider> providers = new Dictionary<string, DataProvider>();

        public static Dictionary<string, DataProvider> Providers
        {
            get { return providers; }
        }

        /// <summary>
        /// Any name gets a provider here, made on first request and kept in the dictionary.
        /// SubSonic instead builds its providers from the SubSonicService configuration section.
        /// </summary>
        public static DataProvider GetInstance(string providerName)
        {
            if (!providers.ContainsKey(providerName))
                providers[providerName] = new DataProvider(providerName);
            return providers[providerName];
        }
    }

    public class DataProvider
    {
        private readonly string name;
        private ConnectionStringSettings settings;
        private readonly Dictionary<string, TableSchema.Table> schemas = new Dictionary<string, TableSchema.Table>();

        public DataProvider(string providerName)
        {
            name = providerName;
        }

        public string Name
        {
            get { return name; }
        }

        public void AddSchema(string tableName, TableSchema.Table schema)
        {
            schemas[tableName] = schema;
        }

        public IDataReader GetReader(QueryCommand qry)
        {
            return CreateCommand(qry).ExecuteReader(CommandBehavior.CloseConnection);
        }

        public object ExecuteScalar(QueryCommand qry)
        {
            DbCommand cmd = CreateCommand(qry);
            using (cmd.Connection)
                return cmd.ExecuteScalar();
        }

        private DbCommand CreateCommand(QueryCommand qry)
        {
            if (settings == null)
                settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string named '" + name + "' in the program's config.");
            DbConnection conn = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            conn.ConnectionString = settings.ConnectionString;
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = qry.CommandSql;
            foreach (KeyValuePair<string, object> parameter in qry.Parameters)
            {
                DbParameter dbParameter = cmd.CreateParameter();
                dbParameter.ParameterName = parameter.Key;
                dbParameter.Value = parameter.Value ?? DBNull.Value;
                cmd.Parameters.Add(dbParameter);
            }
            conn.Open();
            return cmd;
        }
    }

    public class QueryCommand
    {
        public string CommandSql;
        public string ProviderName;
        public Dictionary<string, object> Parameters = new Dictionary<string, object>();

        public QueryCommand(string sql, string providerName)
        {
            CommandSql = sql;
            ProviderName = providerName;
        }
    }

    public class Query
    {
        private readonly TableSchema.Table table;
        private readonly List<Where> wheres = new List<Where>();

        public Query(TableSchema.Table tableSchema)
        {
            table = tableSchema;
        }

        public Query WHERE(string columnName, object paramValue)
        {
            wheres.Add(new Where(columnName, paramValue));
            return this;
        }

        public IDataReader ExecuteReader()
        {
            return table.Provider.GetReader(BuildSelectCommand());
        }

        internal QueryCommand BuildSelectCommand()
        {
            QueryCommand cmd = new QueryCommand("SELECT * FROM [" + table.Name + "]", table.Provider.Name);
            for (int i = 0; i < wheres.Count; i++)
            {
                cmd.CommandSql += (i == 0 ? " WHERE [" : " AND [") + wheres[i].ColumnName + "] = @p" + i;
                cmd.Parameters["@p" + i] = wheres[i].ParameterValue;
            }
            return cmd;
        }
    }
}
