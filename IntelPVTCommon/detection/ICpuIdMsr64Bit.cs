/*
 * Declares the calls served by the 64-bit CPUID/MSR helper process, which a 32-bit process on a
 * 64-bit operating system reaches over a pipe (CpuIdMsr64BitService.PipeService): CPUID and MSR
 * reads, either on the processor the helper runs on or on a given logical processor.
 */
using Intel.PVT.Detection.Chuck;

namespace Intel.PVT.Common.Interfaces
{
    public interface ICpuIdMsr64Bit
    {
        void GetCpuId(CpuQueryType queryType, uint ecxValue, out uint a, out uint b, out uint c, out uint d);

        void GetCpuIdWithLogicalProcessorAffinity(CpuQueryType queryType, uint ecxValue, LogicalProcessor lp,
            out uint a, out uint b, out uint c, out uint d);

        ulong ReadMSR(uint msrAddress);

        ulong ReadMsrWithLogicalProcessorAffinity(uint msrAddress, LogicalProcessor lp);
    }
}
