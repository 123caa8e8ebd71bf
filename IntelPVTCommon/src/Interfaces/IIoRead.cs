/*
 * Declares 8-bit and 32-bit I/O port reads. Implemented by IoReadHw and IoReadSim. The second
 * method is spelt with a capital IO, as its implementers and callers spell it.
 */
namespace Intel.PVT.Common
{
    /// <summary>
    /// Reads I/O ports
    /// </summary>
    public interface IIoRead
    {
        uint ReadIoPort_8(uint port);

        uint ReadIOPort_32(uint port);
    }
}
