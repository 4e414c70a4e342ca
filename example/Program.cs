/*
 * Lists feature collections from a repository opened on the first argument: all of them when that
 * is the only argument, else the one named by the second, narrowed by item=value equality
 * conditions from the rest. Each is printed as its id, its typed attributes, and one line per
 * feature of values and WKT geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Services;
using LANNOLOR.Services.GIS;
using LANNOLOR.Services.Provider.Amelia;

// Does the host's part: prints every feature collection, or the one asked for, filtered by
// item=value conditions.
public static class Program
{
    public static int Main(string[] args)
    {
        var repository = new AmeliaFeatureRepository(args[0]);
        IEnumerable<FeatureCollection<string>> collections = null;
        if (args.Length == 1)
        {
            collections = repository.GetAll();
        }
        else
        {
            // Each argument splits at its first '=' only, so "Name=a=b" gives item Name and value
            // "a=b"; an argument without '=' has no index 1 and throws.
            var filter = args.Skip(2).Select(a => new QueryCondition(a.Split('=', 2)[0], QueryOperator.Equal, a.Split('=', 2)[1])).ToList();
            var found = filter.Any() ? repository.Get(args[1], filter, false) : repository.Get(args[1]);
            if (!found.HasValue)
            {
                Console.WriteLine("not found");
                return 1;
            }
            collections = new[] { found.Value };
        }

        foreach (var fc in collections)
        {
            Console.WriteLine(fc.Id);
            Console.WriteLine("  " + string.Join(", ", fc.Attributes.Select(a => a.Name + " (" + a.DataType.Name + ")")));
            foreach (var feature in fc.Features)
            {
                var geometry = feature.Geometry == null ? string.Empty : "  " + feature.Geometry.AsText();
                Console.WriteLine("  " + string.Join(", ", feature.AttributeValues.Values) + geometry);
            }
        }
        return 0;
    }
}
