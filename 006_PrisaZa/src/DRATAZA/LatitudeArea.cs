using System;

namespace DRATAZA
{
    public class LatitudeArea : IComparable
    {
        public Area area;


        public LatitudeArea(Area a)
        {
            area = a;
        }

        public int CompareTo(object obj)
        {
            // This cast throws if obj is not a LatitudeArea.
            LatitudeArea a = (LatitudeArea)obj;

            // The result depends only on this area's own corners, never on the other area. An area
            // whose top edge lies north of its bottom edge sorts first.
            if (area.topLeft.Latitude > area.bottemRight.Latitude)
            {
                //that goes before us.
                return -1;
            }
            else if (area.topLeft.Latitude == area.bottemRight.Latitude)
            {
                //the same
                return 0;
            }
            //the the one behind us
            return 1; 
            
        }
    }
}
