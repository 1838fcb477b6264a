/*
 * Gives the address of the uninstall pipe, which reuses the admin pipe's streamed named-pipe
 * binding.
 */
using System.ServiceModel;
using SbaServiceCore.AdminSettings;

namespace SbaServiceCore
{
    public static class UninstallUnconfigureConsts
    {
        public const string Address = "net.pipe://localhost/Sba/Uninstall";

        public static NetNamedPipeBinding GetBinding()
        {
            return AdminUserSettingsPipeConsts.GetBinding();
        }
    }
}
