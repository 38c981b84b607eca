/*
 * Carries one command result from the port layer to OnBTCommandReceive handlers: the command, its
 * status, and the payload that command produced. That payload is either file records from a find
 * or upload, or one of the vessel, tracker or communication status objects.
 */
using Sydalix.Util.TrakerLibrary.TLink;
using System;
using System.Collections.Generic;

namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
    /// <summary>
    /// The BTCommand Args.
    /// </summary>
    public class BTCommandArgs : EventArgs
    {

        /// <summary>
        /// BT command.
        /// </summary>
        public BTCommand btCommand;

        /// <summary>
        /// Command status.
        /// </summary>
        public BTCommandStatus commandStatus;

        /// <summary>
        /// Vessel status.
        /// </summary>
        public VesselStatus vesselStatus;

        /// <summary>
        /// Traker status.
        /// </summary>
        public TrakerStatus trakerStatus;

        /// <summary>
        /// Commincation status.
        /// </summary>
        public CommunicationStatus communicationStatus;

        /// <summary>
        /// List Find File Response.
        /// </summary>
        public List<FindFileResponse> listFindAll = new List<FindFileResponse>();


        /// <summary>
        /// Copies the given list into a fresh one, so later changes to the caller's list do not
        /// reach handlers; a null list makes the List constructor throw.
        /// </summary>
        public BTCommandArgs(BTCommand fileCommand, List<FindFileResponse> list, BTCommandStatus status)
        {
            btCommand = fileCommand;
            commandStatus = status;
            listFindAll = new List<FindFileResponse>(list);
        }

        /// <summary>
        /// Appends to the empty list created by the field initializer, so listFindAll holds exactly
        /// this one entry, which BTFileTransfer reads as listFindAll[0] after an upload.
        /// </summary>
        public BTCommandArgs(BTCommand fileCommand, FindFileResponse findResponse, BTCommandStatus status)
        {
            btCommand = fileCommand;
            commandStatus = status;
            listFindAll.Add(findResponse);
        }

        /// <summary>
        /// Leaves listFindAll empty, and any status object not passed stays null.
        /// </summary>
        public BTCommandArgs(BTCommand fileCommand, BTCommandStatus status, VesselStatus vesselStatus = null, TrakerStatus trakerStatus = null, CommunicationStatus communicationStatus = null)
        {
            btCommand = fileCommand;
            commandStatus = status;
            this.vesselStatus = vesselStatus;
            this.trakerStatus = trakerStatus;
            this.communicationStatus = communicationStatus;
        }
    }
}
