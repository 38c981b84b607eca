/*
 * Contract for a GPS source: latest GGA, fix and open state, closing, a fix-only switch, and
 * change events.
 */
using System;

namespace PrisaZa.GPS
{
    public interface IGPS
    {
        GGA CurrentGGA { get; }
        bool IsFixed { get; }
        bool IsOpen { get; }
        void Close();
        bool getUseOnlyWithFix();
        void setUseOnlyWihtFix(bool value);
        event EventHandler<GGAEventArgs> GGAChanged;
        event EventHandler GGAMessageReceived;
        event EventHandler CommunicationChanged;
    }
}
