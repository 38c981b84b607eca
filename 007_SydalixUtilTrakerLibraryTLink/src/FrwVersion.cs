/*
 * Decodes the running and factory firmware versions from a received FRW_VERSION message into
 * read-only properties. It defines no setters and generates its payload with the base method
 * unchanged.
 */
using System;
using System.Linq;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class FrwVersion : TLinkMessage
    {
        int runningMajor;
        int runningMinor;
        int runningBuild;
        DateTime runningTime;
        int factoryBuild;
        int factoryMinor;
        int factoryMajor;
        DateTime factoryTime;

        #region Running version
        public int RunningMajor
        {
            get { return runningMajor; }
        }
        public int RunningMinor
        {
            get { return runningMinor; }
        }
        public int RunningBuild
        {
            get { return runningBuild; }
        }
        public DateTime RunningTime
        {
            get { return runningTime; }
        }
        #endregion
        #region Factory version
        public int FactoryBuild
        {
            get { return factoryBuild; }
        }
        public int FactoryMinor
        {
            get { return factoryMinor; }
        }
        public int FactoryMajor
        {
            get { return factoryMajor; }
        }
        public DateTime FactoryTime
        {
            get { return factoryTime; }
        }
        #endregion

        public FrwVersion()
            :base(generateTLinkMessage("FRW_VERSION"))
        {
        }

        public FrwVersion(TLinkMessage tLink)
            : base(tLink)
        {
            Object[] data = getDataFromMessage();

            // Four leading uint values can only come from four U4 codes, so they sit at bytes 0-3,
            // 4-7, 8-11 and 12-15, which the raw byte reads below rely on.
            if (data != null && data.Length > 3 && data[0] is uint && data[1] is uint && data[2] is uint && data[3] is uint ) 
            {
                // The first 32-bit field packs the major in byte 0, the minor in byte 1 and a
                // 16-bit build in bytes 2-3; for example 01 02 00 0A gives 1.2.10.
                runningMajor = Message[0];
                runningMinor = Message[1];
                // Swapping the pair lets BitConverter read the build most significant first. The
                // second swap restores Message, whose array is shared with the message it was
                // copied from.
                Array.Reverse(Message, 2, 2);
                runningBuild = BitConverter.ToUInt16(Message, 2);
                Array.Reverse(Message, 2, 2);

                factoryMajor = Message[8];
                factoryMinor = Message[9];
                Array.Reverse(Message, 10, 2);
                factoryBuild = BitConverter.ToUInt16(Message, 10);
                Array.Reverse(Message, 10, 2);

                // The second and fourth fields are second counts added to midnight of 1970-01-01.
                UInt32 runTimeStamp = (uint)data[1];
                UInt32 facTimeStamp = (uint)data[3];
                DateTime offset = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                factoryTime = offset.AddSeconds(facTimeStamp);
                runningTime = offset.AddSeconds(runTimeStamp);
            }
        }
    }
}
