/*
 * Runs the providers against a real SpatiaLite file and a local PostGIS database that hold the
 * same Node and Link tables, and compares rendered collections as strings. The static initializers
 * build the SpatiaLite file; the static constructor then recreates the PostGIS tables and writes
 * two project files into the temporary folder. The theories repeat each check on both back ends.
 */
using System;
using System.IO;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Services;
using LANNOLOR.Services.GIS;
using LANNOLOR.Services.Provider.Amelia;
using Microsoft.Data.Sqlite;
using Npgsql;
using Xunit;

public class ProviderTests
{
    // The role and database that test.sh makes.
    private const string PostGIS = "host=localhost;port=5432;database=amelia;username=amelia;password=ab=cd";
    /// <summary>
    /// {0} adds Node's geometry column for PostGIS, and {1} runs SpatiaLite's AddGeometryColumn
    /// once Node exists, so both back ends get N1 with a date, N2 with NULL, and one Link row.
    /// </summary>
    private const string Tables = "CREATE TABLE Node (MUID TEXT, TypeNo INTEGER, Diameter DOUBLE PRECISION, Built TIMESTAMP{0});{1}"
        + "INSERT INTO Node VALUES ('N1', 1, 1.5, '2024-05-01 10:00:00', ST_GeomFromText('POINT(1 2)', 0)), ('N2', 3, 0.8, NULL, ST_GeomFromText('POINT(3 4)', 0));"
        + "CREATE TABLE Link (MUID TEXT, Name TEXT); INSERT INTO Link VALUES ('L1', 'main');";
    /// <summary>
    /// Folder must stay above SpatiaLite: static initializers run in text order, and Model reads
    /// Folder.
    /// </summary>
    private static readonly string Folder = Directory.CreateTempSubdirectory().FullName;
    private static readonly string SpatiaLite = "dbfilepath=" + Model("model.sqlite", string.Format(Tables, "", "SELECT AddGeometryColumn('Node', 'Geometry', 0, 'POINT', 'XY');"));

    static ProviderTests()
    {
        using (var connection = new NpgsqlConnection("Host=localhost;Database=amelia;Username=amelia;Password='ab=cd'"))
        {
            connection.Open();
            new NpgsqlCommand("DROP TABLE IF EXISTS Node, Link;" + string.Format(Tables, ", Geometry geometry(Point)", ""), connection).ExecuteNonQuery();
        }
        // The '//' comment and the nested section check that the loader skips comments and finds
        // the module section under [Project]; DBFilePath is relative, so it resolves against
        // Folder.
        File.WriteAllText(Path.Combine(Folder, "lite.pfs"), "[Project] // model\n [AmeliaSpatialDataModule]\n  DBType = 'SpatiaLite'\n  DBFilePath = 'model.sqlite'\n EndSect\nEndSect");
        File.WriteAllText(Path.Combine(Folder, "pg.pfs"), "[AmeliaSpatialDataModule]\n DBType = 'PostGIS'\n ServerName = 'localhost'\n Port = 5432\n DBName = 'amelia'\n UserName = 'amelia'\n Password = 'ab=cd'\nEndSect");
    }

    private static string Model(string file, string sql)
    {
        var path = Path.Combine(Folder, file);
        using (var connection = new SqliteConnection("Data Source=" + path))
        {
            connection.Open();
            connection.LoadExtension("mod_spatialite");
            // InitSpatialMetadata creates geometry_columns, which the data module reads to find
            // each table's geometry column.
            new SqliteCommand("SELECT InitSpatialMetadata(1, 'NONE');" + sql, connection).ExecuteNonQuery();
        }
        return path;
    }

    private static string Render(FeatureCollection<string> fc)
    {
        // A null geometry leaves only the trailing space after a feature's values.
        return string.Join(", ", fc.Attributes.Select(a => a.Name + ":" + a.DataType.Name)) + "; "
            + string.Join("; ", fc.Features.Select(f => string.Join(", ", f.AttributeValues.Values) + " " + f.Geometry?.AsText()));
    }

    [Fact]
    public void ConnectionReadsKeysInAnyCaseAndWholeValues()
    {
        var connection = new Connection(" DbFilePath = 'C:\\m.sqlite' ;HOST=h; Password = ab=cd");
        // Keys match in any case, spaces and quotes are trimmed, a value keeps every '=' after the
        // first, and a missing key such as Port gives an empty string.
        Assert.Equal(new[] { "C:\\m.sqlite", "h", "ab=cd", "" }, new[] { connection.DbFilePath, connection.Host, connection.Password, connection.Port });
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OpensAndCloses(bool postGis)
    {
        var repository = new AmeliaRepository(postGis ? PostGIS : SpatiaLite);
        Assert.False(repository.IsValid);
        repository.Open();
        Assert.True(repository.IsValid);
        repository.Close();
    }

    [Theory]
    [InlineData(false, "lite.pfs")]
    [InlineData(true, "pg.pfs")]
    public void ProjectFileOpensTheDatabaseItNames(bool postGis, string projectFile)
    {
        var direct = new AmeliaFeatureRepository(postGis ? PostGIS : SpatiaLite).Get("Node").Value;
        var project = new AmeliaFeatureRepository("projectfile=" + Path.Combine(Folder, projectFile)).Get("Node").Value;
        Assert.Equal(Render(direct), Render(project));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GetGivesAttributesValuesDomainTextAndGeometry(bool postGis)
    {
        // TypeNo shows domain text (1 is Manhole, 3 is Outlet), and N2's NULL Built renders as
        // empty, which gives the double space before its point.
        Assert.Equal("MUID:String, TypeNo:Int32, Diameter:Double, Built:DateTime; N1, Manhole, 1.5, 2024-05-01 10:00:00 POINT (1 2); N2, Outlet, 0.8,  POINT (3 4)",
            Render(new AmeliaFeatureRepository(postGis ? PostGIS : SpatiaLite).Get("Node").Value), ignoreCase: true);
    }

    [Fact]
    public void FilterKeepsRowsWithEitherValue()
    {
        // The two Equal conditions on one item act as alternatives and compare domain text: Outlet
        // matches N2 and Basin matches no row, so only N2 is left.
        var filter = new[] { new QueryCondition("TypeNo", QueryOperator.Equal, "Outlet"), new QueryCondition("TypeNo", QueryOperator.Equal, "Basin") };
        Assert.Equal("N2", new AmeliaFeatureRepository(SpatiaLite).Get("Node", filter, false).Value.Features.Single().AttributeValues["MUID"]);
    }

    [Fact]
    public void GetAllGivesEveryModelTable()
    {
        Assert.Equal(new[] { "Link", "Node" }, new AmeliaFeatureRepository(SpatiaLite).GetAll().Select(fc => fc.Id).OrderBy(id => id));
    }

    [Fact]
    public void ContainsTablesAndAttributes()
    {
        var repository = new AmeliaFeatureRepository(SpatiaLite);
        // Table names match in any case, and an unknown attribute or table gives false rather than
        // throwing.
        Assert.Equal(new[] { true, false, true, false, false },
            new[] { repository.Contains("node"), repository.Contains("Pipe"), repository.ContainsAttribute("Node", "Diameter"), repository.ContainsAttribute("Node", "Width"), repository.ContainsAttribute("Pipe", "MUID") });
    }

    [Fact]
    public void RootWorkItemHoldsOneOfEachServicePerWorkItem()
    {
        var services = new RootWorkItem().Services;
        // Get with and without ensureExists return the same instance, while a second RootWorkItem
        // builds its own.
        Assert.Same(services.Get<IDataTableContainer>(), services.Get<IDataTableContainer>(true));
        Assert.NotSame(services.Get<IDataTableContainer>(), new RootWorkItem().Services.Get<IDataTableContainer>());
        Assert.All(new object[] { services.Get<IProjectFileOperations>(), services.Get<ILogService>(), services.Get<IAmlUndoRedoManager>() }, Assert.NotNull);
    }

    [Fact]
    public void BadConnectionStringsAreRefused()
    {
        Assert.Throws<ArgumentNullException>(() => new AmeliaFeatureRepository(null));
        Assert.Throws<ArgumentNullException>(() => new AmeliaRepository(null));
        // The refusal's message must not contain the password value.
        Assert.DoesNotContain("ab=cd", Assert.Throws<ArgumentException>(() => new AmeliaRepository("password=ab=cd;")).Message);
        Assert.Throws<ArgumentException>(() => new AmeliaRepository("host=a;HOST=b"));
        // A host without a port is accepted when the repository is built and fails only at Open.
        Assert.Throws<FormatException>(() => new AmeliaRepository("host=localhost").Open());
        var repository = new AmeliaRepository("database=amelia");
        // Close must still not throw after a failed Open.
        Assert.Throws<InvalidOperationException>(repository.Open);
        repository.Close();
    }

    [Fact]
    public void UnknownIdsAndOtherOperatorsGiveNothing()
    {
        var repository = new AmeliaFeatureRepository(SpatiaLite);
        // All three Get overloads give an empty Maybe for an unknown id, and a null filter is
        // accepted.
        Assert.False(repository.Get("Pipe").HasValue || repository.Get("Pipe", true).HasValue || repository.Get("Pipe", null, true).HasValue);
        var filter = new[] { new QueryCondition("TypeNo", QueryOperator.NotEqual, "Basin") };
        Assert.Equal("Only QueryOperator equal allowed", Assert.Throws<Exception>(() => repository.Get("Node", filter, false)).Message);
    }

    [Fact]
    public void ColumnOfUnsupportedTypeIsRefused()
    {
        // A BLOB column gets DbType.Object in the data module, and Get refuses it.
        var repository = new AmeliaFeatureRepository("dbfilepath=" + Model("blob.sqlite", "CREATE TABLE Pump (MUID TEXT, Data BLOB);"));
        Assert.Equal("unsupported data type", Assert.Throws<Exception>(() => repository.Get("Pump")).Message);
    }
}
