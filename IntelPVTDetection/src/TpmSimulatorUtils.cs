/*
 * Sends a TPM 2.0 command to a locally running TPM emulator over SimClient's socket connection and
 * returns a reply shaped like the hardware's. Each call opens a fresh connection, sends a start
 * message on the server channel, issues TPMStartup, then sends the caller's command and
 * disconnects. Both exchanges write a fixed 4-byte header, a one-byte tag, the size and the
 * command body, with half-second pauses between writes. Each then reads a 4-byte size and a
 * body of that size.
 */
using System;
using System.Diagnostics;
using SimClient;
using System.Threading;

namespace Intel.PVT.Detection
{
  public class TpmSimulatorUtils
    {
        /// <summary>
        /// Send TBS command to the Simulator 
        /// </summary>
        /// <param name="numberOfCmdbytesArray">size of the command</param>
        /// <param name="cmdBuf">the command to send to simulator</param>
        /// <param name="sc">connection to the simulator</param>
        /// <returns>response to the command</returns>
        private static byte[] TpmSimRunCommand(byte[] numberOfCmdbytesArray, byte[] cmdBuf, SocketConnection sc)
        {
            // Sent first, ahead of the tag, with the same bytes and order as in
            // TpmSimulatorStartUp.
            byte[] protocolTpmCmd = new byte[4];
            protocolTpmCmd[0] = 0;
            protocolTpmCmd[1] = 0;
            protocolTpmCmd[2] = 0;
            protocolTpmCmd[3] = 8;

            sc.SendData(protocolTpmCmd);

            byte[] cmdBufTag = { 3 };// this sends simulator "TAG+SIZE+COMMAND" ; 3=sets tag to "TpmSendCommand"
            sc.SendData(cmdBufTag);

            Thread.Sleep(500);

            // The caller must supply the 4-byte size that matches cmdBuf; it is sent as given.
            sc.SendData(numberOfCmdbytesArray);
            Thread.Sleep(500);

            sc.SendData(cmdBuf);
            Thread.Sleep(500);

            // The size is read before the body, so the body read starts at the reply itself; the
            // body goes into a buffer of the reported size.
            byte[] protocolTpmCmdResponseSize = new byte[4];
            sc.GetResponse(ref protocolTpmCmdResponseSize);

            int responseSize = (protocolTpmCmdResponseSize[0] << 24) | (protocolTpmCmdResponseSize[1] << 16)
                | (protocolTpmCmdResponseSize[2] << 8) | protocolTpmCmdResponseSize[3];
            byte[] protocolTpmCmdResponse = new byte[responseSize];
            sc.GetResponse(ref protocolTpmCmdResponse);
            return protocolTpmCmdResponse;
        }

        /// <summary>
        /// Called by Simulate20Command before every command on the new connection. It reads the
        /// 4-byte size, the 10-byte Startup reply and the 4-byte zero that ends every exchange, so
        /// they do not mix with the next command's response.
        /// </summary>
        private static void TpmSimulatorStartUp(SocketConnection sc)
        {
            byte[] protocolTpmCmd = new byte[4];
            protocolTpmCmd[0] = 0;
            protocolTpmCmd[1] = 0;
            protocolTpmCmd[2] = 0;
            protocolTpmCmd[3] = 8;
            sc.SendData(protocolTpmCmd);


            Thread.Sleep(500);
            byte[] cmdBufTag = { 3 };// this sends simulator "TAG+SIZE+COMMAND" ; 3=sets tag to "TpmSendCommand"
            sc.SendData(cmdBufTag);

            Thread.Sleep(500);

            byte[] numberOfCmdbytesArrayTpmStartUp = new byte[4];
            numberOfCmdbytesArrayTpmStartUp[0] = 0;
            numberOfCmdbytesArrayTpmStartUp[1] = 0;
            numberOfCmdbytesArrayTpmStartUp[2] = 0;
            numberOfCmdbytesArrayTpmStartUp[3] = 12;
            sc.SendData(numberOfCmdbytesArrayTpmStartUp);
            Thread.Sleep(500);

            //TPMStartup IN
            byte[] inBuf = new byte[12];
            inBuf[0] = 128; // TPM_ST_NO_SESSIONS
            inBuf[1] = 1;
            inBuf[2] = 0; // commandSize
            inBuf[3] = 0;
            inBuf[4] = 0;
            inBuf[5] = 12;
            inBuf[6] = 0; //Command: TPM_CC_TPMStartup = 0x00000144
            inBuf[7] = 0;
            inBuf[8] = 1;
            inBuf[9] = 68;
            inBuf[10] = 0; // Startup Type = TPM_SU_CLEAR = 0x0000
            inBuf[11] = 0;

            sc.SendData(inBuf);

            Thread.Sleep(500);

            byte[] protocolTpmCmdResponseSizeTpmStartUp = new byte[4];
            sc.GetResponse(ref protocolTpmCmdResponseSizeTpmStartUp);

            byte[] protocolTpmCmdResponseTpmStartUp = new byte[10];
            sc.GetResponse(ref protocolTpmCmdResponseTpmStartUp);

            byte[] protocolTpmCmdAckTpmStartUp = new byte[4];
            sc.GetResponse(ref protocolTpmCmdAckTpmStartUp);

        }


        //TBS command simulatation for 2.0
        public static byte[] Simulate20Command(byte[] numberOfCmdBytes, byte[] cmdBuf)
        {
            SocketConnection sockConnection = new SocketConnection();
            sockConnection.ConnectServer();
            sockConnection.ConnectClient();
            // Goes over the server channel rather than the TPM channel; its 4-byte reply is read,
            // and the variable is then reused for the command reply.
            byte[] startServer = new byte[] { 0, 0, 0, 1 };
            byte[] startServerResponse = new byte[4];
            sockConnection.SendServerData(startServer);
            sockConnection.GetServerResponse(ref startServerResponse);
            TpmSimulatorStartUp(sockConnection);
            startServerResponse = TpmSimRunCommand(numberOfCmdBytes, cmdBuf, sockConnection);
            sockConnection.DisconnectServer();
            sockConnection.DisconnectTPM();
            // the protocol size was already read apart, so the response matches what the hardware would have returned
            return startServerResponse;
        }

        /// <summary>
        /// True on the first running process whose name contains "simulator" (a case-sensitive
        /// match), which routes TPM 2.0 commands to the emulator. A process that exits during the
        /// scan is skipped.
        /// </summary>
        public static bool IsTpmSimRunning()
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                try
                {
                    if (process.ProcessName.Contains("simulator"))
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // The process exited during the scan, so it is not the emulator.
                }
            }
            return false;
        }
    }
}
