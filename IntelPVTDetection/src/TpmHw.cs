/*
 * Sends TPM commands to the real device through TpmLib's TDDL access layer. TPM 2.0 commands go to
 * the local emulator instead whenever one is running.
 */
using System;
using Intel.PVT.Common;
using TpmLib.TddlAccess;


namespace Intel.PVT.Detection
{
    public class TpmHw : ITpmCmdRsp
    {
        private TpmLib.TddlAccess.ITddlAccess _tddl;
        public TpmHw()
        {
            GetTpmLib();
        }

        public byte[] GetTpmCmdRspPair(byte[] tpmCmd)
        {
            // TpmType is static library state, so it is set on every call to select TPM 1.2
            // handling for this request.
            TpmLib.TddlAccess.CTddlAccess.TpmType = TddlAccessTbsDefs.TbsTpmVersion.TPM12;
            return TpmLib.TddlAccess.CTddlAccess.GetValidatedTpmData(_tddl, tpmCmd);
        }

        public byte[] GetTpm20CmdRspPair(byte[] numberOfBytes, byte[] tpmCmd)
        {
            // The emulator check runs on every call, so starting or stopping the emulator changes
            // the route without rebuilding this object.
            if (TpmSimulatorUtils.IsTpmSimRunning())
            {
                return TpmSimulatorUtils.Simulate20Command(numberOfBytes, tpmCmd);
            }
            else
            {
                TpmLib.TddlAccess.CTddlAccess.TpmType = TddlAccessTbsDefs.TbsTpmVersion.TPM20;
                TpmLib.TddlAccess.CTddlAccess.IsTpm20 = true;
                return TpmLib.TddlAccess.CTddlAccess.GetValidatedTpmData(_tddl, tpmCmd);
            }
        }


        public uint submit(byte[] cmd, out byte[] rsp)
        {
            return _tddl.Submit(cmd, out rsp);
        }

        public void GetTpmLib()
        {
            try
            {
                // A load failure is caught and leaves _tddl null instead of failing construction.
                _tddl = TpmLib.TddlAccess.CTddlAccess.Make();
            }
            catch (Exception)
            {
                _tddl = null;
            }
        }
    }
}
