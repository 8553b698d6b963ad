namespace Microsoft.Phone.Tools
{
    /// <summary>
    /// A target chosen from the connectivity layer's list; its id finds the target again.
    /// </summary>
    public class DeviceInfo
    {
        private readonly string id;

        public DeviceInfo(string id, string name)
        {
            this.id = id;
        }

        public string GetId()
        {
            return this.id;
        }
    }
}
