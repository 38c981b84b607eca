using System;

namespace PrisaZa.GPS
{
    /// <summary>
    /// A GGA Message has been found
    /// </summary>
    public class GGAEventArgs : EventArgs
    {
        /// <summary>
        /// The actual GGA
        /// </summary>
        private GGA _gga;
        /// <summary>
        /// Holds the GGA reference that was passed in, which may be null.
        /// </summary>
        public GGAEventArgs(GGA gga)
        {
            _gga = gga;
        }
        /// <summary>
        /// Gets the actual GGA
        /// </summary>
        public GGA GGA
        {
            get { return _gga; }
        }
    }
}
