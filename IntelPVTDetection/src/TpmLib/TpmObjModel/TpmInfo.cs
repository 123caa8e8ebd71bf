using System;
using TpmLib.TddlAccess;

namespace TpmLib.TpmObjModel
{
    public class TpmInfo: ITpmInfo
    {
        private static TpmInfo _instance;

        private readonly ITddlAccess _tLib;

        TpmInfo()
        {
            _tLib = CTddlAccess.Make();
        }
        public TpmInfo(ITddlAccess tddl)
        {
            _tLib = tddl;
        }

        public static TpmInfo Instance
        {
            get { return _instance ?? (_instance = new TpmInfo()); }
        }

        /// <summary>
        /// The Instance property defers grabbing Tpm information until the Instance property 
        /// is referenced.  Use this method to flsuh the Tpm cache.  
        /// This has the effect of delaying querying the TPM until the property is referenced. 
        /// </summary>
        public static void Flush()
        {
            _instance = null;
        }

        /// <summary>
        /// Grab an Aux Tpm index, 0x10000005 (AUX) or 0x10000006 (writeState.Aux)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ITpmNvIndex GetAuxIndex(uint index)
        {
            return TpmNvIndex.Make(_tLib, index);
        }

        /// <summary>
        /// Grab an SGX Tpm index, 0x10000005 (AUX) or 0x10000006 (writeState)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ITpmNvIndex GetSgxIndex(uint index)
        {
            return TpmNvIndex.Make(_tLib, index);
        }

        /// <summary>
        /// Returns the TXT configuration policy
        /// </summary>
        public ITxtLcpPolicy LcpPolicy
        {
            get { return _lcpPol ?? (_lcpPol = TxtLcpPolicy.Make(_tLib)); }
        }

        /// <summary>
        /// Returns the Tpm Short Term (Clear) Flags
        /// </summary>
        public ITpmStClearFlags StClearFlags
        {
            get
            {
                return (_stClearFlags ?? (_stClearFlags = TpmStClearFlags.Make(_tLib)));
            }
        }

        /// <summary>
        /// Returns the TPM Permanent Flags
        /// </summary>
        public ITpmPermanentFlags PermanentFlags
        {
            get
            {
                int specRevision = Version.SpecRevision;

                return (_permFlags ?? (_permFlags = TpmPermanentFlags.Make(_tLib, specRevision)));
            }
        }

        /// <summary>
        /// Returns the Version 
        /// </summary>
        public ITpmVersionInfo Version
        {
            get
            {
                return (_version ?? (_version = TpmVersionInfo.Make(_tLib)));
            }
        }

        private TpmPermanentFlags _permFlags;
        private TpmStClearFlags _stClearFlags;
        private TpmVersionInfo _version;
        private TxtLcpPolicy _lcpPol;
    }

}
