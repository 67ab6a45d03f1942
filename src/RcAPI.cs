/*
 * RcAPI uses RobotAPI's protocol and adds the enums that name its BIT tests and buttons, which
 * Get_index_of_enum_value finds by reflection.
 */
namespace Server
{
    public class RcAPI : RobotAPI
    {
        public enum BitNormalType { Motors, Cutting_blade }
        public enum FakeButtonPressType { button_start, button_stop_cancel }

        public RcAPI(ConnectionType connection_type) : base(connection_type)
        {
        }
    }
}
