/*
 * Walks one robot through a session from the command line and prints each step's result. It sets
 * up the robot from the two arguments, then reads the link state and Robot_info, writes and reads
 * EEPROM parameter 3, and reads telemetry. Next it starts a BIT and waits for its result, then
 * builds, registers and runs a three-step diagnostic test before closing the port. Every event the
 * Manager publishes is printed as JSON as it arrives, so BIT and test message events show up
 * between the step lines.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Server;
using static Server.GlobalVariables;

// Plays the station interface's part: Example.exe PORT ROBOT_TYPE
static class Program
{
    static void Main(string[] args)
    {
        Manager.Event_published += (e) => Console.WriteLine("event " + e.GetType().Name + " " + JsonConvert.SerializeObject(e));
        var robot = new TestDeviceType { Device_type = DeviceType.Robot };

        // Enum.Parse throws on a name that is not a RobotType member, and fewer than two arguments
        // throw before it.
        Manager.Set_robot_params((RobotType)Enum.Parse(typeof(RobotType), args[1]), args[0]);
        Manager.Close_com_port(false);
        Console.WriteLine("open: " + Robot_api.Communication_device.Is_open() + ", robot: " + JsonConvert.SerializeObject(Robot_info));
        Console.WriteLine("EEPROM parameter 3 set to 1234: " + Manager.Eeprom_param_set(robot, 3, 1234, true));
        Console.WriteLine("EEPROM parameter 3 read: " + Manager.Eeprom_param_get(robot, 3) + ", " + Manager.Get_eeprom_param_result(robot, 3));
        Console.WriteLine("telemetry read: " + Manager.Telemetry_send(robot) + ", temperature " + Manager.Get_telemetry_result(robot, 0));

        Manager.Start_bit_test(0, 0, new Dictionary<int, string> { { 0, "20" } });
        // Returns as soon as Wait_for_bit_result is false, or after 5000 ms otherwise; the
        // messages printed next are whatever has been added by then.
        SpinWait.SpinUntil(() => !Wait_for_bit_result, 5000);
        Console.WriteLine("BIT error messages: " + string.Join(", ", GlobalVariables.Bit_errors_messages));

        var test = new TestType { Test_id = 1 };
        test.Test_commands.Add(new TestCommand { ID = 1, Method = "Telemetry_send" });
        // Arguments uses a collection initializer, so 0 is added to the list the field already
        // holds; a long result from 0 to 50 passes and anything outside fails.
        test.Test_commands.Add(new TestCommand { ID = 2, Method = "Get_telemetry_result", Arguments = { 0 }, Min_limit = 0, Max_limit = 50 });
        // For Bit_send, Run_command waits for the BIT result and passes or fails by Bit_test_pass.
        test.Test_commands.Add(new TestCommand { ID = 3, Method = "Bit_send", Arguments = { RobotAPI.BitTestType.Smart, 0 } });
        Manager.Add_temp_test(test);
        Manager.Start_test(1).Wait();
        Console.WriteLine("diagnostic test (saved in SW_TESTING): " + Testing.Test_state);

        Manager.Close_com_port(true);
        Console.WriteLine("open: " + Robot_api.Communication_device.Is_open());
    }
}
