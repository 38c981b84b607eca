/*
 * Gives COM clients access to a GPS receiver and to ICES area lookups through a dual interface.
 * startGPS turns parity and stop-bit names into serial-port settings, subscribes to GGA updates
 * and opens the port. Each update replaces the cached last GGA sentence, and getPosition reads
 * that sentence. Area lookups by coordinates go to an AreaList. Code lookups test the point
 * against the features of the shapefile named through setShapeFile.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using PrisaZa.GPS;
using DRATAZA;
using OSGeo.OGR;

namespace ECATCHGPSModule
{
    [ComVisibleAttribute(true), Guid("45DC6523-2DC7-48CD-88CB-4A1094AD6752")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IGPSModule
    {
        void startGPS(string GPSPortName, int GPSBaudRate, string GPSParity, int GPSDataBits, string GPSStopBit);
        void stopGPS();
        string getCurrentICESArea(double latitude, double longitude);
        string getPosition();
        string getCurrentICESCode(double latitude, double longitude);
        void setShapeFile(string filename);
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisibleAttribute(true), Guid("27EC59FC-0B4E-4009-9D86-944A70D94319")]
    public class GPSModule : IGPSModule
    {
        /// <summary>
        /// Created once in the constructor and used only by getCurrentICESArea, so it needs neither
        /// an open port nor a shapefile.
        /// </summary>
        private AreaList list;
        private GPS gps = null;
        /// <summary>
        /// This stays null until the first GGAChanged event arrives. stopGPS does not clear it, but
        /// getPosition refuses to read it while the port is closed.
        /// </summary>
        private GGA lastGGA = null;
        private string shapefile = "";

        public GPSModule()
        {
            gps = new GPS();
            list = new AreaList();
        }

        public void setShapeFile(string filename)
        {
            shapefile = filename;
        }

        public void startGPS(string GPSPortName, int GPSBaudRate, string GPSParity, int GPSDataBits, string GPSStopBit)
        {
            // Opening twice is rejected before any setting is parsed, so a live port keeps its
            // current settings.
            if (gps.IsOpen)
                throw new Exception("ERROR: GPS Port is already open.");

            try
            {
                Parity parity;
                // Names are matched exactly and case-sensitively, so "none" or "odd" falls to the
                // default branch and throws.
                switch (GPSParity)
                {
                    case "None": parity = System.IO.Ports.Parity.None; break;
                    case "Odd": parity = System.IO.Ports.Parity.Odd; break;
                    case "Even": parity = System.IO.Ports.Parity.Even; break;
                    case "Mark": parity = System.IO.Ports.Parity.Mark; break;
                    case "Space": parity = System.IO.Ports.Parity.Space; break;
                    default:
                        throw new Exception("Invalid value for GPSParity. Allowed values are: None, Odd, Even, Mark, Space");
                }

                StopBits stopBit;
                switch (GPSStopBit)
                {
                    case "None": stopBit = System.IO.Ports.StopBits.None; break;
                    case "One": stopBit = System.IO.Ports.StopBits.One; break;
                    case "Two": stopBit = System.IO.Ports.StopBits.Two; break;
                    case "OnePointFive": stopBit = System.IO.Ports.StopBits.OnePointFive; break;
                    default:
                        throw new Exception("Invalid value for GPSStopBit. Allowed values are: None, One, Two, OnePointFive");
                }

                // From here on, every GGA sentence that the GPS object raises overwrites lastGGA
                // through gps_GGAChanged.
                gps.GGAChanged += new EventHandler<GGAEventArgs>(gps_GGAChanged);
                gps.Open(GPSPortName, GPSBaudRate, parity, GPSDataBits, stopBit);
            }
            catch (Exception e)
            {
                // The error is rethrown as a plain Exception carrying only the message, so COM
                // callers get the text but not the original exception type.
                throw new Exception(e.Message);
            }
        }

        private void gps_GGAChanged(object sender, GGAEventArgs e)
        {
            lastGGA = e.GGA;
        }

        public void stopGPS()
        {
            try
            {
                // Closing a port that is already closed counts as an error instead of being
                // ignored.
                if (!gps.IsOpen)
                    throw new Exception("GPS Port is closed.");

                gps.Close();
            }
            catch (Exception e)
            {
                // When the port ended up closed the failure is reported as unknown; if it is still
                // open, its own message is passed on.
                if (!gps.IsOpen)
                    throw new Exception("Unknown error.");
                throw new Exception(e.Message);
            }
        }

        public string getCurrentICESArea(double latitude, double longitude)
        {
            return list.getArea(latitude, longitude);
        }

        public string getCurrentICESCode(double latitude, double longitude)
        {
            try
            {
                Ogr.RegisterAll();
                // The shapefile is reopened on every call and released when it returns; an empty
                // path set by default makes Ogr.Open fail until setShapeFile is called.
                using DataSource ds = Ogr.Open(shapefile, 0);
                Layer layer = ds.GetLayerByIndex(0);
                Geometry point = new Geometry(wkbGeometryType.wkbPoint);
                // SetPoint takes x, y, z, so longitude becomes x and latitude becomes y. For
                // example, latitude 57.5 and longitude 11.2 give POINT (11.2 57.5).
                point.SetPoint(0, longitude, latitude, 0.0);
                Feature feat = null;
                // Features are scanned in layer order and the first intersecting geometry wins. A
                // point on a shared border therefore gets the earlier feature's ICES_area field.
                while ((feat = layer.GetNextFeature()) != null)
                {
                    Geometry g = feat.GetGeometryRef();
                    if (g.Intersects(point))
                    {
                        return feat.GetFieldAsString("ICES_area");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The empty string means that no feature in the layer intersects the point.
            return "";
        }

        public string getPosition()
        {
            if (!gps.IsOpen)
                throw new Exception("The GPS Port is closed. Please start GPS.");

            if (lastGGA == null)
                throw new Exception("No valid positions received. Please wait.");

            if (lastGGA.Fix == GGA_Fix.None)
                throw new Exception("The GPS does not have a fix.");

            // The result has the form "latitude|longitude", joined with a pipe using the default
            // conversion of each value to a string.
            return lastGGA.Latitude + "|" + lastGGA.Logitude;
        }
    }
}
