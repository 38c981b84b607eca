/*
 * Builds a position, time, speed and heading snapshot from a vessel-status reply, leaving fields
 * at their defaults when the reply cannot be parsed.
 */
using Sydalix.Util.TrakerLibrary.TLink;
using System;

namespace Sydalix.Util.TrakerLibrary.BTLibrary
{


	public class VesselStatus
    {
		public double longitude;

        public double latitude;

        public DateTime time;

        public ushort speed;

        public ushort heading;

        public short power;

        public VesselStatus(TLinkMessage resp)
        {

            object[] arrayResponseMessage = resp.getDataFromMessage();

            if (arrayResponseMessage != null)
            {
	            // The coordinates arrive as integers scaled by 1e-7, so 123456789 becomes
	            // 12.3456789.
	            longitude = (int)arrayResponseMessage[0] * 1e-7;
            latitude = (int)arrayResponseMessage[1] * 1e-7;

            // The raw seconds are shifted by a fixed offset before being added to the Unix epoch.
            uint timeSecs = (uint)arrayResponseMessage[2] + 315964800;
            time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            time = time.AddSeconds(timeSecs);
            
            speed = (ushort)arrayResponseMessage[3];
            heading = (ushort)arrayResponseMessage[4];
            } 
        }
    }

    
   
}
