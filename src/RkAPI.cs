/*
 * RkAPI uses RobotAPI's protocol and adds its own BIT test and button enums, which are looked up
 * by reflection.
 */
namespace Server
{
    public class RkAPI : RobotAPI
    {
        public enum BitNormalType { Motors, Arm }
        public enum FakeButtonPressType { button_start, button_stop }

        public RkAPI(ConnectionType connection_type) : base(connection_type)
        {
        }
    }
}
