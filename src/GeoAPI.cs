using NetTopologySuite.IO;

namespace LANNOLOR.Services.Provider.GeoAPI
{
    public static class Geometry
    {
        // Reads WKB; null, as for a row without geometry, gives null.
        public static NetTopologySuite.Geometries.Geometry FromWkb(byte[] wkb)
        {
            return wkb == null ? null : new WKBReader().Read(wkb);
        }
    }
}
