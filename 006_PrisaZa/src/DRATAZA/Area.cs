using PrisaZa.GPS;

namespace DRATAZA {
    public class Area {
        public string Name;
        public WGS84Coordinate topLeft;
        public WGS84Coordinate bottemRight;

        /// <summary>
        /// topLeft is the north-west corner and bottemRight the south-east one.
        /// </summary>
        public Area(string name, double north, double south, double east, double west) {
            Name = name;
            topLeft = new WGS84Coordinate();
            bottemRight = new WGS84Coordinate();
            topLeft.Latitude = north;
            topLeft.Longitude = west;
            bottemRight.Latitude = south;
            bottemRight.Longitude = east;
        }

        /// <summary>
        /// All four bounds are inclusive: south &lt;= latitude &lt;= north and west &lt;= longitude &lt;= east.
        /// </summary>
        public bool Contains(WGS84Coordinate position) {
            if (position.Latitude >= bottemRight.Latitude && position.Latitude <= topLeft.Latitude) {
                if (position.Longitude >= topLeft.Longitude && position.Longitude <= bottemRight.Longitude) {
                    return true;
                }
            }

            return false;
        }
    }
}
