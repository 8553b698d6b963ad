/*
 * Enumerates three target kinds: default emulator, default device, and indexed device.
 */
namespace Microsoft.Phone.Tools
{
    public enum ETypeOfDevice
    {
        tdDefaultEmulator,
        tdDefaultDevice,
        tdIndexedDevice
    }
}
