/*
 * Names the Devices slot a test command targets; Run_command inserts it as the first argument of
 * Manager methods that take one.
 */
namespace Server
{
    public class TestDeviceType
    {
        public DeviceType Device_type;
    }
}
