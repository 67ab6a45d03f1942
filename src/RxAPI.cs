/*
 * RxAPI uses RobotAPI's protocol and adds the enums naming its BIT tests and buttons, which are
 * looked up by reflection.
 */
namespace Server
{
    public class RxAPI : RobotAPI
    {
        public enum BitNormalType { Motors, Brushes }
        public enum FakeButtonPressType { button_start, button_home, button_stop }

        public RxAPI(ConnectionType connection_type) : base(connection_type)
        {
        }
    }
}
