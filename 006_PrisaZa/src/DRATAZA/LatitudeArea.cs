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

            // The area whose top edge lies further north sorts first.
            if (area.topLeft.Latitude > a.area.topLeft.Latitude)
            {
                //that goes before us.
                return -1;
            }
            else if (area.topLeft.Latitude == a.area.topLeft.Latitude)
            {
                //the same
                return 0;
            }
            //the the one behind us
            return 1; 
            
        }
    }
}
