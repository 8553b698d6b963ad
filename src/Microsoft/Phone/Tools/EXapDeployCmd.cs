/*
 * The five deploy commands. The example parses them from "cmd" plus a verb, ignoring case.
 */
namespace Microsoft.Phone.Tools
{
    public enum EXapDeployCmd
    {
        cmdInstallLaunch,
        cmdUpdate,
        cmdLaunch,
        cmdUninstall,
        cmdEnumerateDevices
    }
}
