// Stand-in for GDAL/OGR's C# bindings (namespace OSGeo.OGR; served by no registry here). Only the
// members GPSModule.getCurrentICESCode calls, handing on to NetTopologySuite.IO.Esri.Shapefile:
// Open reads a shapefile's features (null when the file can't be read, as OGR gives).
using System;
using NetTopologySuite.Features;
using NetTopologySuite.IO.Esri;

namespace OSGeo.OGR
{
    public enum wkbGeometryType
    {
        wkbPoint = 1,
    }

    public static class Ogr
    {
        public static void RegisterAll()
        {
        }

        public static DataSource Open(string path, int update)
        {
            try
            {
                return new DataSource(new Layer(Shapefile.ReadAllFeatures(path)));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class DataSource : IDisposable
    {
        readonly Layer layer;

        internal DataSource(Layer layer)
        {
            this.layer = layer;
        }

        public Layer GetLayerByIndex(int index)
        {
            return index == 0 ? layer : null;
        }

        // Open has read the features already, so no file is held open.
        public void Dispose()
        {
        }
    }

    public class Layer
    {
        readonly IFeature[] features;
        int next;

        internal Layer(IFeature[] features)
        {
            this.features = features;
        }

        public Feature GetNextFeature()
        {
            return next < features.Length ? new Feature(features[next++]) : null;
        }
    }

    public class Feature
    {
        readonly IFeature feature;

        internal Feature(IFeature feature)
        {
            this.feature = feature;
        }

        public Geometry GetGeometryRef()
        {
            return new Geometry(feature.Geometry);
        }

        public string GetFieldAsString(string name)
        {
            object value = feature.Attributes[name];
            return value == null ? "" : value.ToString().Trim();
        }
    }

    public class Geometry
    {
        NetTopologySuite.Geometries.Geometry geometry;

        public Geometry(wkbGeometryType type)
        {
        }

        internal Geometry(NetTopologySuite.Geometries.Geometry geometry)
        {
            this.geometry = geometry;
        }

        public void SetPoint(int point, double x, double y, double z)
        {
            geometry = new NetTopologySuite.Geometries.Point(x, y, z);
        }

        public bool Intersects(Geometry other)
        {
            return geometry.Intersects(other.geometry);
        }
    }
}
