/*
 * Reads tables of an Amelia database through AmeliaRepository and turns each into a GIS feature
 * collection: the table's columns become its attributes and its rows become its features. Every
 * public method builds a fresh AmeliaRepository from the stored connection string, opens it, reads
 * and closes it, so no connection outlives a call. The Get overloads first check that the table
 * exists through Contains, which opens a repository of its own, and then build the result with
 * _BuildFeatureCollection. GetAll does the same for every active model table. Domain-coded values
 * are replaced by their domain values, and an optional list of equality conditions filters the
 * features.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services;
using LANNOLOR.Amelia.DataModule.Services.DataSource;
using LANNOLOR.Amelia.DataModule.Services.DataTables;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;

namespace LANNOLOR.Services.Provider.Amelia
{
    [Obsolete("provider will change soon, do not use in projects")]
    public class AmeliaFeatureRepository : GIS.BaseGisRepository<string>
    {
        /// <summary>
        /// Kept as given; each call hands it to a new AmeliaRepository, which parses it through
        /// Connection.
        /// </summary>
        private readonly string _connectionString;

        public AmeliaFeatureRepository(string connectionString)
        {
            // A null string fails here rather than at the first call that opens a repository.
            if (connectionString == null) throw new ArgumentNullException("connectionString");
            _connectionString = connectionString;
        }


        public override bool Contains(string id)
        {
            var repository = new AmeliaRepository(_connectionString);
            repository.Open();
            // DataTables is null until Open has run, so Open must come first; a table counts as
            // present when the indexer returns non-null for its name.
            var contains = (repository.DataTables[id] != null);
            repository.Close();
            return contains;
        }

        public override Maybe<GIS.FeatureCollection<string>> Get(string id)
        {
            // An unknown table gives an empty Maybe here, because the builder indexes the table
            // without any null check.
            if (!Contains(id))
                return Maybe.Empty<GIS.FeatureCollection<string>>();

            var repository = new AmeliaRepository(_connectionString);
            repository.Open();

            var fc = _BuildFeatureCollection(repository, id);

            repository.Close();

            return fc.ToMaybe();
        }

        public override Maybe<GIS.FeatureCollection<string>> Get(string id, bool associations)
        {
            if (!Contains(id))
                return Maybe.Empty<GIS.FeatureCollection<string>>();

            var repository = new AmeliaRepository(_connectionString);
            repository.Open();

            var fc = _BuildFeatureCollection(repository, id);

            repository.Close();

            return fc.ToMaybe();
        }

        public override Maybe<GIS.FeatureCollection<string>> Get(string id, IEnumerable<QueryCondition> filter, bool associations)
        {
            if (!Contains(id))
                return Maybe.Empty<GIS.FeatureCollection<string>>();

            var repository = new AmeliaRepository(_connectionString);
            repository.Open();

            // The conditions are handed on unchanged; features are dropped inside the builder
            // after they are built, not in the query against the database.
            var fc = _BuildFeatureCollection(repository, id, filter);

            repository.Close();

            return fc.ToMaybe();
        }

        public override IEnumerable<GIS.FeatureCollection<string>> GetAll()
        {
            var repository = new AmeliaRepository(_connectionString);
            repository.Open();

            // ToList runs the Select now, while the repository is still open; a deferred query
            // would read the tables after Close.
            var fcs = repository.DataTables.ActiveModelTables.Select(table => _BuildFeatureCollection(repository, table.TableName)).ToList();

            repository.Close();

            return fcs;
        }


        public override bool ContainsAttribute(string id, string name)
        {
            var repository = new AmeliaRepository(_connectionString);
            repository.Open();

            var exists = false;
            // Contains opens and closes a repository of its own, and only the column lookup below
            // uses the one opened here; a null column result is taken as absent.
            if (Contains(id))
            {
                exists = (repository.DataTables[id].Columns[name] != null);
            }

            repository.Close();

            return exists;
        }


        /// <summary>
        /// Attributes are added in column order, so attribute i, column i and data value i line up,
        /// and the loops below rely on that index match.
        /// </summary>
        private GIS.FeatureCollection<string> _BuildFeatureCollection(AmeliaRepository repository, string tableName, IEnumerable<QueryCondition> filter = null)
        {
            // create FC
            var fc = new GIS.FeatureCollection<string>(tableName, tableName);

            // create attributes
            var columns = repository.DataTables[tableName].Columns;
            for (int i = 0; i < columns.Count; i++)
            {
                // AsType throws for any column type other than double, int, DateTime and string,
                // and that aborts the whole build.
                fc.Attributes.Add(new GIS.Attribute(columns[i].Field, columns[i].DbType.AsType()));
            }

            // create features & fill attribute values
            var ds = repository.DataTables.DataSource as BaseDataSource;
            // Geometry is read straight from the data source by MUID, so the source must be a
            // BaseDataSource.
            if (ds == null) throw new Exception("data base error");
            // Decided once per table: only geometry tables get a geometry parsed from WKB, and
            // rows of other tables become features without one.
            var hasGeometry = repository.DataTables[tableName] is IMUGeomTable;

            foreach (var muid in repository.DataTables[tableName].GetMUIDs())
            {
                var data = repository.DataTables[tableName].GetRow(muid);

                var feature = hasGeometry
                    ? new GIS.Feature(LANNOLOR.Services.Provider.GeoAPI.Geometry.FromWkb(ds.GetGeometry(tableName, muid)))
                    : new GIS.Feature();

                for (int i = 0; i < data.Data.Length; i++)
                {
                    var attr = fc.Attributes[i];

                    if (repository.DataTables[tableName].Columns[i].IsDomain)
                    {
                        var domain = Domains.GetDomainForTableColumn(tableName, repository.DataTables[tableName].Columns[i].Field);
                        int key;
                        // Example: the raw value "3" in a column whose domain holds key 3 stores
                        // domain[3]; "abc", a missing domain or an absent key keeps the raw
                        // string.
                        if (int.TryParse(data.Data[i], out key) && domain != null && domain.ContainsKey(key))
                        {
                            feature.AttributeValues.Add(attr.Name, domain[key]);
                        }
                        else
                        {
                            feature.AttributeValues.Add(attr.Name, data.Data[i]);
                        }
                    }
                    else
                    {
                        feature.AttributeValues.Add(attr.Name, data.Data[i]);
                    }
                }

                // filter?
                var include = true;
                // Conditions are ORed: a feature is kept once any one of them matches, and a null
                // or empty list keeps every feature.
                if (filter != null && filter.Any())
                {
                    include = false;
                    foreach (var qc in filter)
                    {
                        // Because of the break below, conditions after the first match are not
                        // reached for that feature, so this check only covers those tried before
                        // it.
                        if (qc.QueryOperator != QueryOperator.Equal)
                        {
                            throw new Exception("Only QueryOperator equal allowed");
                        }
                        // The comparison is on strings, so a domain column must be matched by its
                        // domain value and not by its stored key.
                        if (feature.AttributeValues[qc.Item].ToString() == qc.Value.ToString())
                        {
                            include = true;
                            break;
                        }
                    }
                }

                if (include)
                {
                    fc.Features.Add(feature);
                }
            }

            return fc;
        }
    }
}
