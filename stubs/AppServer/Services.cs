// AppServer's services: stand-ins for the framework server's cache, file storage, update service
// and data accessor, doing the real work in memory, in folders and on SQLite.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.ServiceModel;
using ZENSANIA.Data;
using ZENSANIA.Data.Access;
using ZENSANIA.Data.Linq;
using ZENSANIA.Data.Mapping;
using ZENSANIA.Distributed;
using ZENSANIA.Services;

namespace AppServer
{
    public class CacheService : ICacheService
    {
        private readonly ConcurrentDictionary<string, byte[]> values = new ConcurrentDictionary<string, byte[]>();

        public void Set(string key, byte[] value)
        {
            values[key] = value;
        }

        public byte[] Get(string key)
        {
            byte[] value;
            values.TryGetValue(key, out value);
            return value;
        }

        public void Remove(string key)
        {
            byte[] value;
            values.TryRemove(key, out value);
        }

        public bool Exist(string key)
        {
            return values.ContainsKey(key);
        }

        public double Memory()
        {
            return values.Values.Sum(v => v == null ? 0 : (double)v.Length);
        }

        public int Count()
        {
            return values.Count;
        }
    }

    /// <summary>
    /// Files under the root folder, in a folder per organization and, inside it, per directory.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class StorageService : IStorageService
    {
        private readonly string root;

        public StorageService(string root)
        {
            this.root = root;
        }

        private string PathOf(string organization, string directory, string fileName)
        {
            return Path.Combine(root, organization ?? string.Empty, directory ?? string.Empty, fileName);
        }

        public bool FileIsExists(string organization, string directory, string fileName)
        {
            return File.Exists(PathOf(organization, directory, fileName));
        }

        public byte[] GetFile(string organization, string directory, string fileName)
        {
            return File.ReadAllBytes(PathOf(organization, directory, fileName));
        }

        public void SaveFile(string organization, string directory, string fileName, byte[] data)
        {
            string path = PathOf(organization, directory, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        public void DeleteFile(string organization, string directory, string fileName)
        {
            File.Delete(PathOf(organization, directory, fileName));
        }
    }

    /// <summary>
    /// The files of the update folder, and the text of its config file.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class UpdateService : IUpdateService
    {
        private readonly string folder;
        private readonly string configName;

        public UpdateService(string folder, string configName)
        {
            this.folder = folder;
            this.configName = configName;
            Directory.CreateDirectory(folder);
        }

        public DateTime GetSmartUpdateTime()
        {
            return Directory.GetFiles(folder).Select(File.GetLastWriteTime).DefaultIfEmpty(DateTime.MinValue).Max();
        }

        public int GetSmartFileCount(DateTime lastTime)
        {
            return Directory.GetFiles(folder).Count(f => File.GetLastWriteTime(f) > lastTime);
        }

        public string GetSmartUpdateConfig()
        {
            return File.ReadAllText(Path.Combine(folder, configName));
        }

        public byte[] DownloadSmartFile(string smartFileName)
        {
            return File.ReadAllBytes(Path.Combine(folder, smartFileName));
        }
    }

    /// <summary>
    /// SQL on a SQLite file through Mono.Data.Sqlite, which DbProviderFactories gives; the command's
    /// parameters are bound as parameters. Connections take no part in an ambient transaction:
    /// transactions do not cross to this accessor, and Mono's net.tcp channels leave one behind on
    /// the thread that opens them.
    /// </summary>
    public class SqliteAccessor : IDataAccessor
    {
        private readonly DbProviderFactory factory = DbProviderFactories.GetFactory("Mono.Data.Sqlite");
        private readonly string connectionString;

        public SqliteAccessor(string file)
        {
            connectionString = "Data Source=" + file + ";Enlist=N";
        }

        private System.Data.Common.DbCommand Open(ZENSANIA.Data.Access.DbCommand command)
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
            System.Data.Common.DbCommand dbCommand = connection.CreateCommand();
            dbCommand.CommandText = command.CommandText;
            dbCommand.CommandType = command.CommandType;
            if (command.Parameters != null)
                foreach (var parameter in command.Parameters)
                {
                    DbParameter dbParameter = dbCommand.CreateParameter();
                    dbParameter.ParameterName = parameter.Key;
                    dbParameter.Value = parameter.Value ?? DBNull.Value;
                    dbCommand.Parameters.Add(dbParameter);
                }
            return dbCommand;
        }

        public int Execute(ZENSANIA.Data.Access.DbCommand command)
        {
            using (System.Data.Common.DbCommand dbCommand = Open(command))
            using (dbCommand.Connection)
                return dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// The first row for a dictionary (null when there is none), the first column's values for a
        /// list; a data reader closes its connection when it is closed.
        /// </summary>
        public object Query(ZENSANIA.Data.Access.DbCommand command)
        {
            System.Data.Common.DbCommand dbCommand = Open(command);
            if (command.ResultType == ResultType.DataReader)
                return dbCommand.ExecuteReader(CommandBehavior.CloseConnection);

            using (dbCommand)
            using (dbCommand.Connection)
            {
                if (command.ResultType == ResultType.Scalar)
                    return dbCommand.ExecuteScalar();

                DataTable table = new DataTable("Table");
                using (DbDataReader reader = dbCommand.ExecuteReader())
                    table.Load(reader);
                DataColumn[] columns = table.Columns.Cast<DataColumn>().ToArray();
                DataRow[] rows = table.Rows.Cast<DataRow>().ToArray();

                switch (command.ResultType)
                {
                    case ResultType.DataSet:
                        DataSet set = new DataSet();
                        set.Tables.Add(table);
                        return set;
                    case ResultType.Dictionary:
                        return rows.Length == 0 ? null : columns.ToDictionary(c => c.ColumnName, c => rows[0][c]);
                    case ResultType.ArrayList:
                        return rows.Select(r => r[0]).ToList();
                    case ResultType.Matrix:
                        Matrix matrix = new Matrix();
                        matrix.Columns.AddRange(columns.Select(c => c.ColumnName));
                        matrix.Rows.AddRange(rows.Select(r => r.ItemArray));
                        return matrix;
                    case ResultType.Schema:
                        DbTableSchema schema = new DbTableSchema();
                        schema.Columns.AddRange(columns.Select(c => c.ColumnName));
                        schema.Types.AddRange(columns.Select(c => c.DataType));
                        return schema;
                    default:
                        return table;
                }
            }
        }

        public string GetQueryLanguage()
        {
            return MemoryOrm.TypeName(typeof(TSqlLanguage));
        }
    }
}
