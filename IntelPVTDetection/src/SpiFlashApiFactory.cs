/*
 * Hands out one shared SPI flash reader per process. Whichever overload runs first creates and
 * caches either the hardware reader or a simulator built from recorded regions. Every later call
 * returns that cached object whatever arguments it gets, so Reset must run before switching
 * sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Detection.Platform.PlatformLib.SPI;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class SpiFlashApiFactory
    {

        private static ISpiFlashApi _spiFlashApi;

        public static void Reset()
        {
            _spiFlashApi = null;
        }

        public static ISpiFlashApi MakeSpiFlashApi()
        {
            if (_spiFlashApi != null)
                return _spiFlashApi;

            _spiFlashApi = new SpiFlashHw();
            // Logged only when the instance is first created, not on cached returns.
            Logger.Write("SPI_Flash calls set to reading from hardware", "Simulator", 3);
            return _spiFlashApi;
        }

        public static ISpiFlashApi MakeSpiFlashApi(List<SpiFlashRegion> spiData, SpiFlashInfo spiFlashData)
        {
            if (_spiFlashApi != null)
                return _spiFlashApi;

            _spiFlashApi = new SpiFlashSim(spiData, spiFlashData);
            Logger.Write(
                string.Format("Simulating SPI_Flash calls: Sim input contains {0} regions.", spiData.Count),
                "Simulator",
                3);
            return _spiFlashApi;
        }
    }
}
