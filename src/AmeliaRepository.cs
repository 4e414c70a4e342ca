/*
 * Opens an Amelia data source from a connection string and exposes its table container. Connection
 * splits the string into keyed values. Open picks a PostGIS server when a host is given, otherwise
 * a SpatiaLite file, otherwise it reads a project file and takes the database type and settings
 * stored there. Open must run before DataTables is used, and Close ends the database session. Each
 * repository owns its own RootWorkItem, so its services and table container are not shared with
 * other instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services.DataSource;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.ProjectNodeData.Interface;

namespace LANNOLOR.Services.Provider.Amelia
{
    [Obsolete("provider will change soon, do not use in projects")]
    public class AmeliaRepository
    {
        private readonly Connection _connection;
        private IDataSource _dataSource;
        private IDataTableContainer _dataTables;
        /// <summary>
        /// Created with the repository; its constructor registers the services that Open resolves.
        /// </summary>
        private readonly RootWorkItem _rootWorkItem = new RootWorkItem();

        public AmeliaRepository(string connectionString)
        {
            if (connectionString == null) throw new ArgumentNullException("connectionString");
            _connection = new Connection(connectionString);
        }

        /// <summary>
        /// True only after Open has assigned a table container.
        /// </summary>
        public bool IsValid
        {
            get { return _dataTables != null; }
        }

        internal IDataTableContainer DataTables
        {
            get { return _dataTables; }
        }

        public void Open()
        {
            // connecting to the database using the defined connection string
            if (!string.IsNullOrWhiteSpace(_connection.Host))
            {
                // Host wins over dbfilepath and projectfile when several are given; int.Parse
                // throws FormatException when a host comes without a numeric port, as in
                // "Host=db;Database=x".
                _dataSource = DataSourcePostGIS(_connection.Host, _connection.Database, int.Parse(_connection.Port), _connection.UserName, _connection.Password);
            }
            else if (!string.IsNullOrWhiteSpace(_connection.DbFilePath))
            {
                var dataSource = new DataSourceSpatiaLite();
                dataSource.DbFileName = _connection.DbFilePath;

                _dataSource = dataSource;
            }
            else if (!string.IsNullOrWhiteSpace(_connection.ProjectFile))
            {
                var ameliaProject = _rootWorkItem.Services.Get<IProjectFileOperations>();
                // The loader is added before Read, and the module data read below comes from what
                // Read loaded.
                ameliaProject.AddModuleLoader(ProjectFileReaderEnum.AmeliaSpatialDataModule);
                ameliaProject.Read(_connection.ProjectFile);

                var dataModule = ameliaProject.ProjectRootNodeData.ModuleData;
                // A project whose database type is neither of these two leaves _dataSource null,
                // and the check below throws.
                if (dataModule.DBType == DBTypes.PostGIS)
                {
                    _dataSource = DataSourcePostGIS(dataModule.ServerName, dataModule.DBName, dataModule.Port, dataModule.UserName, dataModule.Password);
                }
                else if (dataModule.DBType == DBTypes.SpatiaLite)
                {
                    var dataSource = new DataSourceSpatiaLite();
                    dataSource.DbFileName = dataModule.DBFilePath;

                    _dataSource = dataSource;
                }
            }
            if (_dataSource == null) throw new InvalidOperationException("The connection string names no PostGIS or SpatiaLite database.");

            _dataTables = _rootWorkItem.Services.Get<IDataTableContainer>(true); // create it
            // The container is given its source before OpenDatabase, so table reads go through
            // this source.
            _dataTables.DataSource = _dataSource;

            _dataSource.OpenDatabase();
        }

        /// <summary>
        /// Does nothing before Open has found a database.
        /// </summary>
        public void Close()
        {
            _dataSource?.CloseDatabase();
        }

        /// <summary>
        /// Only creates and configures the source; the connection itself is made later, by
        /// OpenDatabase in Open.
        /// </summary>
        private IDataSourcePostGIS DataSourcePostGIS(string dbServer, string dbName, int dbPort, string dbUsername, string dbPasswd)
        {
            var dataSource = new DataSourcePostGIS();
            dataSource.DbServer = dbServer;
            dataSource.DbName = dbName;
            dataSource.DbPort = dbPort;
            dataSource.DbUsername = dbUsername;
            dataSource.DbPasswd = dbPasswd;
            return dataSource;

        }
    }

    /// <summary>
    /// Holds the connection-string values by key; a key missing from the string becomes an empty
    /// string, never null.
    /// </summary>
    public class Connection
    {
        public Connection(string connectionString)
        {
            Dictionary<string, string> vars;
            try
            {
                // Keys are trimmed and lower-cased, values only trimmed. A segment without '='
                // fails on the index, and a repeated key makes ToDictionary throw, so both surface
                // as ArgumentException. A trailing ';' yields an empty segment that also fails.
                // A value keeps every '=' after its key's own.
                vars = connectionString.Split(';').ToDictionary(r => r.Split('=')[0].Trim().ToLower(), r => r.Split('=', 2)[1].Trim());
            }
            catch
            {
                throw new ArgumentException("Bad connection string format. Connection string must at least contain a database definition (database=<database definition>).", "connectionString");
            }

            ProjectFile = vars.ContainsKey("projectfile") ? vars["projectfile"] : string.Empty;
            // Trim removes every leading and trailing quote of one kind and then of the other, so
            // 'C:\data\a.sqlite' and "C:\data\a.sqlite" both become C:\data\a.sqlite.
            ProjectFile = ProjectFile.Trim('\'').Trim('"');

            DbFilePath = vars.ContainsKey("dbfilepath") ? vars["dbfilepath"] : string.Empty;
            DbFilePath = DbFilePath.Trim('\'').Trim('"');

            DbFlavour = vars.ContainsKey("dbflavour") ? vars["dbflavour"] : string.Empty;

            Port = vars.ContainsKey("port") ? vars["port"] : string.Empty;
            // Missing keys are not an error here; Open throws InvalidOperationException later when
            // none of host, dbfilepath or projectfile leads to a database.
            Host = vars.ContainsKey("host") ? vars["host"] : string.Empty;
            Database = vars.ContainsKey("database") ? vars["database"] : string.Empty;
            UserName = vars.ContainsKey("username") ? vars["username"] : string.Empty;
            Password = vars.ContainsKey("password") ? vars["password"] : string.Empty;
        }

        public string ProjectFile { get; set; }
        public string DbFilePath { get; set; }
        public string DbFlavour { get; set; }
        public string Port { get; set; }
        public string Host { get; set; }
        public string Database { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
