/*
 * Serves I/O port reads from a table built from simulation input and falls back to hardware for
 * addresses not in it, logging each such read. Misses are not stored, so a repeated miss reads the
 * hardware again. The same table serves both 8-bit and 32-bit reads, because entries are keyed by
 * address only.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class IoReadSim : IIoRead
    {
        readonly Dictionary<ulong, uint> _dictionary = new Dictionary<ulong, uint>();
        /// <summary>
        /// Created together with the simulator, so driver access is needed even when every address
        /// is simulated.
        /// </summary>
        readonly IoReadHw _ioReadHw = new IoReadHw();

        public IoReadSim(List<IoRead> ioReadList)
        {
            foreach (var ioRead in ioReadList)
            {
                // When an address appears more than once, the first entry wins and later ones are
                // ignored.
                if (!_dictionary.ContainsKey(ioRead.Address))
                {
                    // The cast keeps only the low 32 bits, so a value of 0x100000005 is stored as
                    // 5.
                    _dictionary.Add(ioRead.Address, (uint)ioRead.Value);
                }
            }
        }

        /// <summary>
        /// Returns the value for the address from the simulation input,
        /// or reads it from hardware if the address is not present
        /// </summary>
        /// <param name="physAddress"></param>
        /// <returns></returns>
        public uint ReadIoPort_8(uint physAddress)
        {
            if(_dictionary.ContainsKey(physAddress))
            {
                return _dictionary[physAddress];
            }

            uint ioRead = _ioReadHw.ReadIoPort_8(physAddress);
            Logger.Write(string.Format("IoRead_8 call with address 0x{0:X} not found in simulation input, reading from hardware. Value read = 0x{1:X}", physAddress, ioRead), "Simulator", 3);

            return ioRead;
        }

        public uint ReadIOPort_32(uint physAddress)
        {
            if (_dictionary.ContainsKey(physAddress))
            {
                return _dictionary[physAddress];
            }

            uint ioRead = _ioReadHw.ReadIOPort_32(physAddress);
            Logger.Write(string.Format("IoRead_32 call with address 0x{0:X} not found in simulation input, reading from hardware. Value read = 0x{1:X}", physAddress, ioRead), "Simulator", 3);
            
            return ioRead;
  
        }

        public bool IsPresentInSimulationInput(ulong address)
        {
            return _dictionary.ContainsKey(address);
        }
    }
}
