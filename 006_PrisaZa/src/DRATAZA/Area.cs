using PrisaZa.GPS;

namespace DRATAZA {
    public class Area {
        public string Name;
        public WGS84Coordinate topLeft;
        public WGS84Coordinate bottemRight;

        /// <summary>
        /// The arguments are stored crosswise, with west and east as Latitude and north and south
        /// as Longitude.
        /// </summary>
        public Area(string name, double north, double south, double east, double west) {
            Name = name;
            topLeft = new WGS84Coordinate();
            bottemRight = new WGS84Coordinate();
            topLeft.Latitude = west;
            topLeft.Longitude = north;
            bottemRight.Latitude = east;
            bottemRight.Longitude = south;
        }

        /// <summary>
        /// All four bounds are inclusive; if a top-left value exceeds its bottom-right counterpart,
        /// nothing matches.
        /// </summary>
        public bool Contains(WGS84Coordinate position) {
            if (position.Latitude >= topLeft.Latitude && position.Latitude <= bottemRight.Latitude) {
                if (position.Longitude >= topLeft.Longitude && position.Longitude <= bottemRight.Longitude) {
                    return true;
                }
            }

            return false;
        }
    }
}
