using System.ServiceModel;

namespace SbaServiceCore.AdminSettings
{
    public static class AdminUserSettingsPipeConsts
    {
        public const string Address = "net.pipe://localhost/Sba/AdminSettings";

        /// <summary>
        /// Streamed transfer, the mode in which named pipes also work under Mono.
        /// </summary>
        public static NetNamedPipeBinding GetBinding()
        {
            return new NetNamedPipeBinding { TransferMode = TransferMode.Streamed };
        }
    }
}
