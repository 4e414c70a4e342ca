/*
 * Defines an abstract source of feature collections looked up by id, and the collection it
 * returns: a list of typed attribute definitions plus a list of features, each an optional
 * geometry with a name-to-value map. Lookups by id return a Maybe, so a missing collection comes
 * back as an empty result rather than null.
 */
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace LANNOLOR.Services.GIS
{
    // A source of feature collections, each known by an id.
    public abstract class BaseGisRepository<TCollectionId>
    {
        public abstract bool Contains(TCollectionId id);
        public abstract Maybe<FeatureCollection<TCollectionId>> Get(TCollectionId id);
        public abstract Maybe<FeatureCollection<TCollectionId>> Get(TCollectionId id, bool associations);
        public abstract Maybe<FeatureCollection<TCollectionId>> Get(TCollectionId id, IEnumerable<QueryCondition> filter, bool associations);
        public abstract IEnumerable<FeatureCollection<TCollectionId>> GetAll();
        public abstract bool ContainsAttribute(TCollectionId id, string name);
    }

    /// <summary>
    /// Attributes describes the columns and each Feature's AttributeValues is keyed by attribute
    /// name, but nothing here checks that the two match.
    /// </summary>
    public class FeatureCollection<TId>
    {
        public FeatureCollection(TId id, string name)
        {
            Id = id;
            Name = name;
            // Both lists start empty and have no setter, so callers fill them in place with Add.
            Attributes = new List<Attribute>();
            Features = new List<Feature>();
        }

        public TId Id { get; }
        public string Name { get; }
        public List<Attribute> Attributes { get; }
        public List<Feature> Features { get; }
    }

    public class Attribute
    {
        public Attribute(string name, Type dataType)
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; }
        public Type DataType { get; }
    }

    public class Feature
    {
        /// <summary>
        /// A feature made this way has a null Geometry, which Program prints as no WKT.
        /// </summary>
        public Feature() : this(null)
        {
        }

        public Feature(Geometry geometry)
        {
            Geometry = geometry;
            AttributeValues = new Dictionary<string, object>();
        }

        public Geometry Geometry { get; }

        // Attribute name to value.
        public Dictionary<string, object> AttributeValues { get; }
    }
}
