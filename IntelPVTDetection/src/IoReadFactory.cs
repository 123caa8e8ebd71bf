/*
 * Keeps one IIoRead for the whole process. The first Make call decides between hardware and
 * simulation, and later calls return that instance whatever their arguments. Reset clears it so
 * that the next call decides again.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class IoReadFactory
    {
        private static IIoRead _ioRead;

        public static void Reset()
        {
            _ioRead = null;
        }

        public static IIoRead MakeIoRead()
        {
            if (_ioRead != null)
            {
                return _ioRead;
            }

            _ioRead = new IoReadHw();
            Logger.Write("All IO read calls set to reading from hardware", "Simulator", 3);
            return _ioRead;
        }

        public static IIoRead MakeIoRead(List<IoRead> ioReadList)
        {
            if (_ioRead != null)
            {
                return _ioRead;
            }

            // An empty list means no simulated registers, so every read goes to hardware.
            if (ioReadList.Count > 0)
            {
                _ioRead = new IoReadSim(ioReadList);
                Logger.Write(string.Format("Simulating IO read calls: Sim input contains {0} IO registers",
                    ioReadList.Count), "Simulator", 3);
            }
            else
            {
                _ioRead = MakeIoRead();
            }
            return _ioRead;
        }
    }
}
