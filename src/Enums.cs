/*
 * Enumerations shared by the library. RobotType's member order matters because the first number of
 * the configuration reply is cast to it.
 */
namespace Server
{
    public enum RobotType { None, RS_robot, RC_robot, RX_robot, RK_robot }
    public enum ConnectionType { Serial_port }
    public enum DeviceType { Robot }
    public enum ProjectType { Test_station }
    public enum TestState { Finish_Success, Finish_Fail, Canceled, Test_not_found }
    public enum DialogsUserButton { Ok, Cancel }
}
