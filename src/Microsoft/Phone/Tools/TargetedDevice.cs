/*
 * Pairs a device type with a device index; the one-argument constructor sets the index to -1,
 * which marks that no index was given.
 */
using Microsoft.VisualStudio.CommonProject.SmartDevice;
namespace Microsoft.Phone.Tools
{
    public class TargetedDevice
    {
        public TargetedDevice(ETypeOfDevice device)
        {
            this.device = device;
            this.deviceIndex = -1;

        }

        public TargetedDevice(ETypeOfDevice device, int deviceIndex)
        {
            this.device = device;
            this.deviceIndex = deviceIndex;
        }

        internal int deviceIndex;
        internal ETypeOfDevice device;
    }
}
