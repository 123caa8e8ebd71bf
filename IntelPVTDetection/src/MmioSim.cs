/*
 * Answers MMIO reads from the recorded simulation input instead of hardware. The constructor
 * breaks every recorded register or range into single bytes keyed by physical address, and each
 * read rebuilds a little-endian value from consecutive bytes. A read whose start address is absent
 * falls through to a hardware reader and is logged, and writes are accepted and discarded.
 * IsPresentInSimulationInput lets MmioRange report which addresses were recorded.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class MmioSim : IMmio
    {
        /// <summary>
        /// One entry per byte address; the first value added for an address is kept and later
        /// duplicates are skipped.
        /// </summary>
        private readonly Dictionary<ulong, byte> _dictionary = new Dictionary<ulong, byte>();
        /// <summary>
        /// Creating this field runs MmioHw's static setup, so building a simulator also needs the
        /// driver library to load, even when every read is found in the input.
        /// </summary>
        private readonly MmioHw _mmioHw = new MmioHw();

        /// <summary>
        /// constructor for simulator could be for a full run or incremental run simulation
        /// </summary>
        /// <param name="allOfTheMmioData"></param>
        public MmioSim(IEnumerable<Mmio> allOfTheMmioData)
        { 
            // Input order decides overlaps: because duplicates are skipped, earlier registers win
            // over later ones for shared bytes.
            foreach (var mmio in allOfTheMmioData)
            {
               AddToMmioDictionary(mmio);
            }
        }

        /// <summary>
        /// Take all of the mmio input and puts the address and value as 
        /// key/value pairs in the dictionary
        /// </summary>
        private void AddToMmioDictionary(Mmio register)
        {
            //32bit registers (ex. VTD BASE)
            if (register is Mmio32)
            {
                AddBytesToDictionary(4, register.Address, register.Value);
            }

            //64bit registers (ex. IA32_MISC register)
            else if (register is Mmio64)
            {
                AddBytesToDictionary(8, register.Address, register.Value);
            }

            //byte registers
            else if (register is Mmio8)
            {
                AddBytesToDictionary(1, register.Address, register.Value);
            }

            //word registers
            else if (register is Mmio16)
            {
                AddBytesToDictionary(2, register.Address, register.Value);
            }

            //memRanges (example FIT)
            else if (register is MmioRange)
            {
                // Each range byte j goes to Address + j; a 3-byte range at 0x1000 fills 0x1000,
                // 0x1001 and 0x1002.
                ulong streakAddress = register.Address;

                for (ulong j = 0; j < (ulong)register.Data.Bytes.Length; j++)
                {
                    if (!_dictionary.ContainsKey(register.Address + j))
                    {
                        _dictionary.Add(streakAddress + j,
                             register.Data.Bytes[j]);
                    }
                }  
            }   
        }

    

        /// <summary>
        /// helper method to add a value to the dictionary broken up by
        /// address and byte
        /// </summary>
        /// <param name="numberofBytes"></param>
        /// <param name="startAddress"></param>
        /// <param name="value"></param>
        private void AddBytesToDictionary(uint numberofBytes, ulong startAddress, ulong value)
        {
            // Bytes are stored little-endian: byte i holds bits 8*i to 8*i+7 of value. For a
            // 32-bit register with value 0x11223344 at 0x2000, 0x2000 gets 0x44, 0x2001 gets 0x33,
            // 0x2002 gets 0x22 and 0x2003 gets 0x11.
            for (ulong i = 0; i < numberofBytes; i++)
            {
                if (!_dictionary.ContainsKey(startAddress + i))
                {
                    _dictionary.Add(startAddress + i, (byte)(value >> ((int)i * 8)));
                }
            }
        }

        /// <summary>
        /// Check to see if a value for an address is present in the sim input
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public bool IsPresentInSimulationInput(ulong address)
        {
            // Only the one byte address is tested; it says nothing about the bytes after it.
            if (_dictionary.ContainsKey(address))
                return true; 
            else
                return false;
        }

        
        /// <summary>
        /// helper method to get 'x' number of bytes
        /// </summary>
        /// <param name="startAddress">address to start at</param>
        /// <param name="length">number of bytes to read</param>
        /// <returns>number of bytes from the address</returns>
        private byte[] GetGivenNumberOfBytes(ulong startAddress, ulong length)
        {
            // The array starts zeroed, and copying stops at the first address with no recorded
            // byte, so from that point on the result holds zeros. Reading 4 bytes at 0x2000 when
            // only 0x2000 and 0x2001 are recorded gives the two recorded bytes followed by two
            // zeros.
            var bytes = new byte[length];
            for (ulong i = 0; i < length; i++)
            {
                if (!_dictionary.ContainsKey(startAddress + i))
                {
                    break;
                }
                bytes[i] = _dictionary[startAddress + i];
            }

            return bytes;
        }

        // read calls from here
        
        public ulong MMIoRead_64(ulong physAddress)
        {
            // Only the start address has to be recorded to take the simulated path; BitConverter
            // then assembles the bytes in host order, which on a little-endian host matches how
            // AddBytesToDictionary split them, so 0x11223344 stored at 0x2000 reads back as
            // 0x11223344.
            if (_dictionary.ContainsKey(physAddress))
            {
                return BitConverter.ToUInt64(GetGivenNumberOfBytes(physAddress, 8), 0);
            }

            // don't throw exception, this is necessary in some circumstances (ex. BiosIns)
            var data = _mmioHw.MMIoRead_64(physAddress);
            // The hardware fallback is logged on every call with the address and the value read,
            // so a run's log shows each address the input did not cover.
            Logger.Write(string.Format("MMIoRead_64 call with address 0x{0:X} not found in simulation input, reading from hardware. Value read = 0x{1:X}", physAddress, data), "Simulator", 3);
            return data; 
        }

        public uint MMIoRead_32(ulong physAddress)
        {
            if (_dictionary.ContainsKey(physAddress))
            {
                return BitConverter.ToUInt32(GetGivenNumberOfBytes(physAddress, 4), 0);
            }

            // don't throw exception, this is necessary in some circumstances (ex. BiosIns)
            var data = _mmioHw.MMIoRead_32(physAddress);
            Logger.Write(string.Format("MMIoRead_32 call with address 0x{0:X} not found in simulation input, reading from hardware. Value read = 0x{1:X}", physAddress, data), "Simulator", 3);
            return data;
        }

        public byte MMIoRead_8(ulong physAddress)
        {
            if (_dictionary.ContainsKey(physAddress))
            {
                // A single byte needs no assembly and is returned straight from the dictionary.
                return _dictionary[physAddress];
            }

            // don't throw exception, this is necessary in some circumstances (ex. BiosIns)
            var data = _mmioHw.MMIoRead_8(physAddress);
            Logger.Write(string.Format("MMIoRead_8 call with address 0x{0:X} not found in simulation input, reading from hardware. Value read = 0x{1:X}", physAddress, data), "Simulator", 3);
            return data;
        }

        public ushort MMIoRead_16(ulong physAddress)
        {
            if (_dictionary.ContainsKey(physAddress))
            {
                return BitConverter.ToUInt16(GetGivenNumberOfBytes(physAddress, 2), 0);
            }

            // don't throw exception, this is necessary in some circumstances (ex. BiosIns)
            var data = _mmioHw.MMIoRead_16(physAddress);
            Logger.Write(string.Format("MMIoRead_16 call with address 0x{0:X} not found in simulation input, reading from hardware. Value read = 0x{1:X}", physAddress, data), "Simulator", 3);
            return data;
        }

        #region Simulator 
        /// <summary>
        /// The simulator does not write, but currently disabled instead of setting to throw exception because
        /// user has to configure all calls anyway.  Changing it to throw will break if they have doWorkaround registers.
        /// </summary>
        /// <param name="physAddress"></param>
        /// <param name="value"></param>
        public void MMIoWrite_8(ulong physAddress, byte value)
        {

        }

        /// <summary>
        /// The simulator does not write, but currently disabled instead of setting to throw exception because
        /// user has to configure all calls anyway.  Changing it to throw will break if they have doWorkaround registers.
        /// </summary>
        /// <param name="physAddress"></param>
        /// <param name="value"></param>
        public void MMIoWrite_16(ulong physAddress, ushort value)
        {

        }

        /// <summary>
        /// The simulator does not write, but currently disabled instead of setting to throw exception because
        /// user has to configure all calls anyway.  Changing it to throw will break if they have doWorkaround registers.
        /// </summary>
        /// <param name="physAddress"></param>
        /// <param name="value"></param>
        public void MMIoWrite_32(ulong physAddress, uint value)
        {
        }
        #endregion

    }
}
