/*
 * Defines the abstract contract for reading flash descriptor sections, SFDP data and chip identity
 * responses for a given IPch. GetDeviceJedecData is the only shared logic, and it builds on
 * GetAllJedecIdData.
 */
using System.Collections.Generic;
using Intel.PVT.Common;

namespace Intel.PVT.Detection.Platform.PlatformLib.SPI
{
    public abstract class ISpiFlashApi
    {
        public abstract List<byte[]> GetSfdpData(IPch currentPch);

        public abstract byte[] GetSpiComponentSection(IPch currentPch);
        public abstract byte[] GetSpiMasterSection(IPch currentPch);
        public abstract byte[] GetSpiRegionSection(IPch currentPch);
        public abstract byte[] GetSpiDescriptorMap(IPch currentPch);

        public abstract byte GetNumberOfFlashComponents(IPch currentPch);
        public abstract List<byte[]> GetAllJedecIdData(IPch currentPch);

        /// <summary>
        /// deviceNumber counts from 1, so 1 or 2 selects responses[0] or responses[1]. A number
        /// above 2 returns null, and so does a number past the list's end, for example 2 when only
        /// one response exists. Bytes 0, 1 and 2 become Manufacturer, Capacity and MemoryType.
        /// </summary>
        public JedecIdOpCodeResponse GetDeviceJedecData(IPch currentPch, int deviceNumber)
        {
            if(deviceNumber > 2)
                return null;
            
            var responses = GetAllJedecIdData(currentPch);
            if(responses.Count < deviceNumber)
                return null;

            byte[] res = responses[deviceNumber - 1];
            JedecIdOpCodeResponse toRet = new JedecIdOpCodeResponse(0)
            {
                Manufacturer = res[0], Capacity = res[1], MemoryType = res[2]
            };
            return toRet;
        }
    }
}
