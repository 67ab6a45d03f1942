/*
 * RsAPI uses RobotAPI's protocol and adds its BIT test and menu button enums, which are looked up
 * by reflection.
 */
namespace Server
{
    public class RsAPI : RobotAPI
    {
        public enum BitNormalType { Motors, Sensors }
        public enum MenuButtonsIndex { button_ok, button_cancel }

        public RsAPI(ConnectionType connection_type) : base(connection_type)
        {
        }
    }
}
