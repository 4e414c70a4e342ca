// Stand-in for the modelling application's data module (LANNOLOR.Amelia.DataModule), which can't be
// had. It reads the model tables of a real SpatiaLite file or PostGIS database: a model table is one
// with a MUID column, and names match without regard to case.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services;
using LANNOLOR.Amelia.DataModule.Services.DataTables;
using Microsoft.Data.Sqlite;
using Npgsql;

namespace LANNOLOR.Amelia.DataModule.Interface
{
    public enum DBTypes
    {
        PostGIS,
        SpatiaLite
    }

    public interface IDataSource
    {
        void OpenDatabase();
        void CloseDatabase();
    }

    public interface IDataSourcePostGIS : IDataSource
    {
        string DbServer { get; set; }
        string DbName { get; set; }
        int DbPort { get; set; }
        string DbUsername { get; set; }
        string DbPasswd { get; set; }
    }

    public interface IMUTable
    {
        string TableName { get; }
        MUColumns Columns { get; }
        IEnumerable<string> GetMUIDs();
        MURow GetRow(string muid);
    }

    // A model table with a geometry column.
    public interface IMUGeomTable : IMUTable
    {
    }
}

namespace LANNOLOR.Amelia.DataModule.Interface.Services
{
    public interface IDataTableContainer
    {
        IDataSource DataSource { get; set; }
        IMUTable this[string tableName] { get; }
        IEnumerable<IMUTable> ActiveModelTables { get; }
    }
}

namespace LANNOLOR.Amelia.DataModule.Services
{
    public abstract class BaseDataSource : IDataSource
    {
        private DbConnection _connection;
        private readonly Dictionary<string, MUTable> _tables = new Dictionary<string, MUTable>(StringComparer.OrdinalIgnoreCase);

        // Lists the name of every table that has a MUID column.
        protected abstract string ModelTablesSql { get; }

        protected abstract DbConnection Connect();

        public void OpenDatabase()
        {
            _connection = Connect();
        }

        public void CloseDatabase()
        {
            _connection.Dispose();
        }

        // The row's geometry as WKB; null where it has none.
        public byte[] GetGeometry(string tableName, string muid)
        {
            var table = (MUGeomTable)Table(tableName);
            return table.Select("ST_AsBinary(" + Quote(table.GeometryColumn) + ")", muid)[0] as byte[];
        }

        internal List<string> ModelTableNames()
        {
            return Query(ModelTablesSql).Select(row => (string)row[0]).ToList();
        }

        // Null when there is no such model table.
        internal MUTable Table(string tableName)
        {
            MUTable table;
            if (_tables.TryGetValue(tableName, out table)) return table;

            var name = ModelTableNames().FirstOrDefault(n => n.Equals(tableName, StringComparison.OrdinalIgnoreCase));
            if (name != null)
            {
                var geometry = Query("SELECT f_geometry_column FROM geometry_columns WHERE lower(f_table_name) = lower(@p0)", name)
                    .Select(row => (string)row[0]).FirstOrDefault();
                var columns = new MUColumns();
                using (var command = Command("SELECT * FROM " + Quote(name) + " LIMIT 0"))
                using (var reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (!reader.GetName(i).Equals(geometry, StringComparison.OrdinalIgnoreCase))
                            columns.Add(new MUColumn(name, reader.GetName(i), reader.GetDataTypeName(i).ToLowerInvariant()));
                    }
                }
                table = geometry == null ? new MUTable(this, name, columns) : new MUGeomTable(this, name, columns, geometry);
            }
            return _tables[tableName] = table;
        }

        internal List<object[]> Query(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (var command = Command(sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        private DbCommand Command(string sql, params object[] values)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i];
                command.Parameters.Add(parameter);
            }
            return command;
        }

        internal static string Quote(string name)
        {
            return "\"" + name + "\"";
        }
    }
}

namespace LANNOLOR.Amelia.DataModule.Services.DataSource
{
    public class DataSourceSpatiaLite : BaseDataSource
    {
        // An existing SQLite file: it is opened read-write, never created.
        public string DbFileName { get; set; }

        protected override string ModelTablesSql
        {
            get { return "SELECT m.name FROM sqlite_master m JOIN pragma_table_info(m.name) c WHERE m.type = 'table' AND lower(c.name) = 'muid'"; }
        }

        protected override DbConnection Connect()
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = DbFileName, Mode = SqliteOpenMode.ReadWrite, Pooling = false };
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            connection.LoadExtension("mod_spatialite");
            return connection;
        }
    }

    public class DataSourcePostGIS : BaseDataSource, IDataSourcePostGIS
    {
        public string DbServer { get; set; }
        public string DbName { get; set; }
        public int DbPort { get; set; }
        public string DbUsername { get; set; }
        public string DbPasswd { get; set; }

        protected override string ModelTablesSql
        {
            get { return "SELECT table_name::text FROM information_schema.columns WHERE table_schema = current_schema() AND lower(column_name) = 'muid'"; }
        }

        protected override DbConnection Connect()
        {
            var builder = new NpgsqlConnectionStringBuilder { Host = DbServer, Port = DbPort, Database = DbName, Username = DbUsername, Password = DbPasswd };
            var connection = new NpgsqlConnection(builder.ToString());
            connection.Open();
            return connection;
        }
    }
}

namespace LANNOLOR.Amelia.DataModule.Services.DataTables
{
    public class DataTableContainer : IDataTableContainer
    {
        public IDataSource DataSource { get; set; }

        public IMUTable this[string tableName]
        {
            get { return ((BaseDataSource)DataSource).Table(tableName); }
        }

        public IEnumerable<IMUTable> ActiveModelTables
        {
            get
            {
                var dataSource = (BaseDataSource)DataSource;
                return dataSource.ModelTableNames().Select(dataSource.Table).ToList();
            }
        }
    }

    public class MUTable : IMUTable
    {
        private readonly BaseDataSource _dataSource;

        internal MUTable(BaseDataSource dataSource, string tableName, MUColumns columns)
        {
            _dataSource = dataSource;
            TableName = tableName;
            Columns = columns;
        }

        public string TableName { get; }

        // Every column but the geometry column, in table order.
        public MUColumns Columns { get; }

        public IEnumerable<string> GetMUIDs()
        {
            return _dataSource.Query("SELECT " + BaseDataSource.Quote(Columns["MUID"].Field) + " FROM " + BaseDataSource.Quote(TableName))
                .Select(row => Text(row[0])).ToList();
        }

        // The row's values of Columns in the invariant culture; NULL is an empty string.
        public MURow GetRow(string muid)
        {
            return new MURow { Data = Select(string.Join(", ", Columns.Select(c => BaseDataSource.Quote(c.Field))), muid).Select(Text).ToArray() };
        }

        internal object[] Select(string selectList, string muid)
        {
            var sql = string.Format("SELECT {0} FROM {1} WHERE CAST({2} AS TEXT) = @p0", selectList, BaseDataSource.Quote(TableName), BaseDataSource.Quote(Columns["MUID"].Field));
            return _dataSource.Query(sql, muid)[0];
        }

        private static string Text(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class MUGeomTable : MUTable, IMUGeomTable
    {
        internal MUGeomTable(BaseDataSource dataSource, string tableName, MUColumns columns, string geometryColumn)
            : base(dataSource, tableName, columns)
        {
            GeometryColumn = geometryColumn;
        }

        public string GeometryColumn { get; }
    }

    public class MUColumns : List<MUColumn>
    {
        // Null for an unknown field.
        public MUColumn this[string field]
        {
            get { return Find(c => c.Field.Equals(field, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class MUColumn
    {
        // The DbType follows the declared type; any other type, such as a BLOB, gives Object.
        internal MUColumn(string tableName, string field, string typeName)
        {
            Field = field;
            DbType = typeName.Contains("int") ? DbType.Int32
                : new[] { "real", "double", "float", "numeric" }.Any(typeName.Contains) ? DbType.Double
                : typeName.Contains("date") || typeName.Contains("time") ? DbType.DateTime
                : typeName.Contains("text") || typeName.Contains("char") ? DbType.String
                : DbType.Object;
            IsDomain = Domains.GetDomainForTableColumn(tableName, field) != null;
        }

        public string Field { get; }
        public DbType DbType { get; }
        public bool IsDomain { get; }
    }

    public class MURow
    {
        public string[] Data { get; internal set; }
    }

    // The model's domains, key to text, as a fixed table: this model has one, the node types.
    public static class Domains
    {
        private static readonly Dictionary<string, Dictionary<int, string>> _domains = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase)
        {
            { "Node.TypeNo", new Dictionary<int, string> { { 1, "Manhole" }, { 2, "Basin" }, { 3, "Outlet" } } }
        };

        // Null for a column that has no domain.
        public static Dictionary<int, string> GetDomainForTableColumn(string tableName, string field)
        {
            Dictionary<int, string> domain;
            return _domains.TryGetValue(tableName + "." + field, out domain) ? domain : null;
        }
    }
}
