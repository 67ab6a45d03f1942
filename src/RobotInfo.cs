/*
 * Holds the decoded configuration reply: ten numbers in reply order, with Robot_type cast from the
 * first, and two serial-number strings that start empty rather than null until a reply arrives.
 */
namespace Server
{
    /// <summary>
    /// What the robot reports in its configuration reply.
    /// </summary>
    public class RobotInfo
    {
        public RobotType Robot_type;
        public int Model_id;
        public int Brand_id;
        public int Robot_configuration;
        public int Software_release_id;
        public int Software_test_id;
        public int Monitor_release_id;
        public int Monitor_test_id;
        public int UI_software_id;
        public int BLE_software_id;
        public string Robot_serial_number = "";
        public string Mainboard_serial_number = "";
    }
}
