/*
 * Collects tracker identity, firmware versions and memory figures from three separate replies. The
 * constructor reads the ID, and setFrwVersion and setMemoryInfo fill the rest as their replies
 * arrive.
 */
using Sydalix.Util.TrakerLibrary.TLink;
using System;

namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
    public class TrakerStatus
    {

        /// <summary>
        /// MessageInfo
        /// </summary>
        public ulong trakerID;


        /// <summary>
        /// MessageInfo
        /// </summary>
        public uint totalMemory;


        /// <summary>
        /// MessageInfo
        /// </summary>
        public uint freeInbox;


        /// <summary>
        /// MessageInfo
        /// </summary>
        public uint freeOutbox;


        /// <summary>
        /// MessageInfo
        /// </summary>
        public uint runningVersion;


        /// <summary>
        /// MessageInfo
        /// </summary>
        public uint factoryVersion;
        public TrakerStatus(TLinkMessage resp)
        {
            if (resp.Message != null)
            {
	            // Array.Reverse works in place on the array returned by Message, and BitConverter
	            // then reads its first eight bytes in host byte order; fewer than eight bytes
	            // makes it throw.
	            Array.Reverse(resp.Message);
	            trakerID = BitConverter.ToUInt64(resp.Message, 0);
            } 
        }



        public void setFrwVersion(TLinkMessage resp)
        {
            object[] arrayResponseMessage = resp.getDataFromMessage();

            if (arrayResponseMessage != null)
            {
	            // Only elements 0 and 2 are read here, and each must be boxed as uint or the
	            // unboxing cast throws.
	            runningVersion = (uint)arrayResponseMessage[0];
	            factoryVersion = (uint)arrayResponseMessage[2];
            } 
        }


        public void setMemoryInfo(TLinkMessage resp)
        {
            object[] arrayResponseMessage = resp.getDataFromMessage();
            if (arrayResponseMessage != null)
            {
	            // The three memory figures come from elements 0 to 2 of a separate reply, each
	            // unboxed as uint.
	            totalMemory = (uint)arrayResponseMessage[0];
	            freeInbox = (uint)arrayResponseMessage[1];
	            freeOutbox = (uint)arrayResponseMessage[2];
            } 
        }
    }
}
