/*
 * Drives one file through upload, send and removal from the outbox by issuing TrakerCOM requests,
 * then blocking in polling loops while onReceiveCommand advances the shared status field.
 * UploadAndSendFile starts the chain and waits. Each acknowledged reply makes the handler issue
 * the next request or move status on, and any non-acknowledged reply sets 10, which ends every
 * loop.
 */
using Sydalix.Util.TrakerLibrary.TLink;
using System.Threading;


namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
    public class BTFileTransfer
    {
        TrakerCOM traker;
        /// <summary>
        /// Each instance keeps its own transfer. status values are 0 uploading, 1 sending, 2 delete
        /// requested, 3 deleted and 10 failed.
        /// </summary>
        ulong key;
        int status = 0;

        /// <summary>
        /// The handler is registered once here, so every command reply from this TrakerCOM reaches
        /// onReceiveCommand for the lifetime of the instance.
        /// </summary>
        public BTFileTransfer(string portName, int baudRate, int id = -1, PortEngine.ConnectionType connType = PortEngine.ConnectionType.COM)
        {
            traker = new TrakerCOM(portName, baudRate, id, connType);
            traker.addOnBTCommandReceiveEvent(new TrakerCOM.OnBTCommandReceive(onReceiveCommand));
        }

        public void UploadAndSendFile(string fileName, string filePath, string recipient, string subject, uint protocol)
        {
            // Reset first, because the fields keep the previous run's values.
            status = 0;
            key = 0;

            // A false return means the upload request was not issued, so no reply would ever
            // change status and the loops below would not end.
            if (!traker.uploadFile(fileName, filePath, recipient, subject, protocol))
            {
                return;
            }

            // Status leaves 0 only when the SendFile reply arrives or a failure sets 10, because a
            // successful upload reply only requests the send; the check runs once a minute.
            while (status == 0)
            {
                Thread.Sleep(60000);
            } // wait for upload


            while (status == 1) //wait for send
            {
                // Each poll asks for the progress of the stored key, and the reply handler starts
                // the delete once progress reaches 100.
                traker.getCommunicationStatus(key, DirectoryType.Outbox);
                Thread.Sleep(60000);
            }


            // Exits on 3 once the delete is acknowledged, or on 10 after any failure, since 10 is
            // not below 3 either.
            while (status < 3) // wait for delete
            {
                Thread.Sleep(1000);
            }
        }

        private void onReceiveCommand(BTCommandArgs resp)
        {
            switch (resp.btCommand)
            {
                case BTCommand.Upload:
                    {
                        if (resp.commandStatus == BTCommandStatus.Successful)
                        {
                            // The key is stored before sendFile so that the later progress polls
                            // and the delete address the same outbox entry.
                            key = resp.listFindAll[0].key;
                            traker.sendFile(resp.listFindAll[0].key, Tx.Send, resp.listFindAll[0].fileSize);
                        }
                        else
                            status = 10;
                    } break;
                case BTCommand.Delete:
                    {
                        if (resp.commandStatus == BTCommandStatus.Ack)
                        {
                            status = 3;
                        }
                        else
                            status = 10;
                    }break;
                case BTCommand.SendFile:
                    {
                        if (resp.commandStatus == BTCommandStatus.Ack)
                        {
                            status = 1;
                        }
                        else
                            status = 10;
                    }
                    break;
                case BTCommand.GetCommunicationStatus:
                    { 
                        if (resp.commandStatus == BTCommandStatus.Ack)
                        {
                            CommunicationStatus com = resp.communicationStatus;
                            // sendProgress is -1 when the reply could not be parsed and 0 while
                            // nothing is reported, so only a full 100 moves on; setting 2 ends the
                            // send-polling loop.
                            if (com.sendProgress == 100)
                            {
                                traker.deleteFile(key, DirectoryType.Outbox);
                                status = 2;
                            }
                        }
                        else
                            status = 10;
                    }break;
                default:
                    break;
            }

        }  

    }
}
