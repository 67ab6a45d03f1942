/*
 * Drives the robot link through Manager against robots answering on two port paths, checking
 * connection, EEPROM values, telemetry, timeouts and the cancel sequence. Each test calls Connect
 * first, which replaces the shared Robot_info and opens the link, and Dispose closes the port
 * after every test. Replies are read back through Manager getters or Robot_info. Requests the
 * robot received are checked by reading the tail of the port's log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static Server.GlobalVariables;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    // Against the robot stand-ins that stubs/start.sh starts.
    public class RobotLinkTests : IDisposable
    {
        /// <summary>
        /// Each port path has a sibling file with ".log" appended, which Log_ends_with reads to see
        /// the requests the robot received.
        /// </summary>
        public const string RS_PORT = "/tmp/robot/rs";
        public const string RX_PORT = "/tmp/robot/rx";
        /// <summary>
        /// One device descriptor is passed to every Manager call that targets the robot.
        /// </summary>
        public static readonly TestDeviceType Robot = new TestDeviceType { Device_type = DeviceType.Robot };

        internal static void Connect(RobotType robot_type, string port)
        {
            // Robot_info is replaced before connecting, so the assertions only see fields that
            // this connection fills in and none left by an earlier test.
            Robot_info = new RobotInfo();
            Manager.Set_robot_params(robot_type, port);
            Manager.Set_connect_robot_wating_time(2000);
            // The connect test expects the port to be open once this returns, so with false this
            // call leaves the link connected.
            Manager.Close_com_port(false);
        }
        public void Dispose()
        {
            // Closing after each test lets the next test's Connect start from a closed port.
            Manager.Close_com_port(true);
        }
        static bool Log_ends_with(string port, params string[] requests)
        {
            // Compares the last requests.Length log lines with the expected ones in order,
            // re-reading the file until they match or 3000 ms pass. For ("request 13 02", "request
            // 14 00") the final line must be the 14 request and the line before it the 13 request.
            return SpinWait.SpinUntil(() => File.ReadAllLines(port + ".log").Reverse().Take(requests.Length).SequenceEqual(requests.Reverse()), 3000);
        }

        [Fact]
        public void Connect_fills_robot_info_and_close_closes_the_port()
        {
            Connect(RobotType.RS_robot, RS_PORT);
            Assert.True(Robot_api.Communication_device.Is_open());
            Assert.Equal(RobotType.RS_robot, Robot_info.Robot_type);
            Assert.Equal("RS-0001", Robot_info.Robot_serial_number);
            Assert.Equal("MB-1001", Robot_info.Mainboard_serial_number);
            Assert.Equal(5, Robot_info.BLE_software_id);

            Manager.Close_com_port(true);
            Assert.False(Robot_api.Communication_device.Is_open());
        }

        [Fact]
        public void A_missing_port_stays_closed_and_change_com_port_moves_to_another()
        {
            // No robot answers on this path, so the link stays closed.
            Connect(RobotType.RS_robot, "/tmp/robot/missing");
            Assert.False(Robot_api.Communication_device.Is_open());

            // The robot type comes from the robot now answering, RX, not from the RS type passed
            // to Connect.
            Manager.Change_com_port(DeviceType.Robot, RX_PORT);
            Assert.Equal(RobotType.RX_robot, Robot_info.Robot_type);
        }

        [Fact]
        public void Eeprom_param_set_get_default_and_factory_default()
        {
            Connect(RobotType.RS_robot, RS_PORT);
            // Parameter 3 is set to 4242, so the read-back can be told apart from the default of
            // 103.
            Assert.True(Manager.Eeprom_param_set(Robot, 3, 4242, true));
            Assert.True(Manager.Eeprom_param_get(Robot, 3));
            Assert.Equal(4242, Manager.Get_eeprom_param_result(Robot, 3));

            // The default is fetched through the generic send, with the message id looked up by
            // name.
            Assert.True(Manager.Device_send_api_message(Robot, Manager.Get_api_message_id("Eeprom_param_get_default", DeviceType.Robot), new List<byte>()));
            Assert.Equal(103, Manager.Get_default_eeprom_param_result(Robot, 3));

            // A factory default of the EEPROM parameters brings parameter 3 back to its default of
            // 103.
            Assert.True(Manager.Factory_defualt(Robot, (int)RobotAPI.FactoryDefaultType.Eeprom_params, true));
            Manager.Eeprom_param_get(Robot, 3);
            Assert.Equal(103, Manager.Get_eeprom_param_result(Robot, 3));
        }

        [Fact]
        public void Eeprom_string_get_reads_the_string_set()
        {
            Connect(RobotType.RS_robot, RS_PORT);
            Assert.True(Manager.Eeprom_string_set(Robot, 2, "station 7"));
            // It reads the last stored reply: the second call reads the first one's.
            Manager.Eeprom_string_get(Robot, 2);
            // SpinUntil repeats the read for up to 1000 ms until the stored reply holds the string
            // that was set.
            Assert.True(SpinWait.SpinUntil(() => Manager.Eeprom_string_get(Robot, 2) == "station 7", 1000));
        }

        [Fact]
        public void Telemetry_miscellaneous_and_a2d_values()
        {
            Connect(RobotType.RS_robot, RS_PORT);
            Assert.True(Manager.Telemetry_send(Robot));
            Assert.Equal(12600, Manager.Get_telemetry_result(Robot, 1));

            Assert.True(Manager.Miscellaneous_send(Robot, 5, new List<byte> { 1, 2, 3 }, true));
            // The expected 6 equals the sum of the payload bytes 1, 2 and 3.
            Assert.Equal(6, Manager.Get_miscellaneous_result(Robot, 1));

            Assert.True(Manager.Device_send_api_message(Robot, Manager.Get_api_message_id("A2d", DeviceType.Robot), new List<byte>()));
            // The A2d value is the telemetry value scaled from 20000 to 1023 with integer
            // division: 12600 * 1023 = 12889800, and 12889800 / 20000 gives 644.
            Assert.Equal(12600 * 1023 / 20000, Manager.Get_A2d_result(Robot, 1));
        }

        [Fact]
        public void A_request_the_robot_does_not_answer_returns_false_after_the_waiting_time()
        {
            Connect(RobotType.RS_robot, RS_PORT);
            Stopwatch watch = Stopwatch.StartNew();
            // The robot leaves id 0x7F unanswered, so the call waits its 300 ms and returns false.
            // The range also shows it returns before the 2000 ms connection wait would end.
            Assert.False(Manager.Device_send_api_message(Robot, 0x7F, new List<byte>(), true, 300));
            Assert.InRange(watch.ElapsedMilliseconds, 300, 2000);
        }

        [Fact]
        public void Cancel_diagnostic_process_sends_the_robot_types_stop()
        {
            Connect(RobotType.RS_robot, RS_PORT);
            Manager.Cancel_diagnostic_process();
            // Cancelling also marks the running test as canceled.
            Assert.True(Testing.Test_canceled);
            // An RS robot receives a single 13 request with argument 01.
            Assert.True(Log_ends_with(RS_PORT, "request 13 01"));
            Manager.Close_com_port(true);

            // Reconnecting to RX shows that the stop sequence depends on the robot type: 13 02
            // followed by 14 00.
            Connect(RobotType.RX_robot, RX_PORT);
            Manager.Cancel_diagnostic_process();
            Assert.True(Log_ends_with(RX_PORT, "request 13 02", "request 14 00"));
        }
    }
}
