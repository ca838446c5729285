/*
 * Abstract boot step that only passes the device serial to its base.
 */
namespace ElroRia
{
    public abstract class DevComBootOperation : DevComBootObject
    {
        protected DevComBootOperation(string deviceSerial)
            : base(deviceSerial)
        {
        }

    }
}
