/*
 * Process-wide state shared by Manager, Testing and RobotAPI. The robot API sits in Devices, and
 * each configuration reply replaces Robot_info. The BIT flags and lists carry a BIT result from
 * the reader thread to the waiting test. The two JSON tables are read from beside the assembly
 * when the class is first touched, so a missing file fails that first access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;

namespace Server
{
    public static class GlobalVariables
    {
        /// <summary>
        /// Default time in ms to wait for a robot reply.
        /// </summary>
        public const int SHORT_TIME_FOR_ROBOT_RESPONSE = 1000;

        // Indexed by (int)DeviceType.
        public static object[] Devices = new object[Enum.GetValues(typeof(DeviceType)).Length];
        public static RobotAPI Robot_api
        {
            // Null until a RobotAPI is stored in the slot.
            get { return (RobotAPI)Devices[(int)DeviceType.Robot]; }
            set { Devices[(int)DeviceType.Robot] = value; }
        }
        public static RobotInfo Robot_info = new RobotInfo();
        public static DatabaseAPI Database_api = new DatabaseAPI();
        public static ProjectType Project_type = ProjectType.Test_station;
        public static Version App_version = Assembly.GetExecutingAssembly().GetName().Version;

        public static bool Is_bit_test;
        public static bool Save_bit_result;
        public static bool Wait_for_bit_result;
        public static List<string> Bit_errors_messages = new List<string>();
        public static List<int> Bit_test_errors_bit = new List<int>();

        public static List<TestType> Tests_type_table = new List<TestType>();
        public static List<BitInputParams> Bit_input_params_table = Load_table<BitInputParams>("Bit_input_params.json");
        public static List<BitErrorMessage> Bit_error_messages_table = Load_table<BitErrorMessage>("Bit_error_messages.json");

        /// <summary>
        /// Starts set, so the connection thread reads from the start;
        /// Robot_enable_periodic_communication resets it and sets it again.
        /// </summary>
        public static ManualResetEvent Robot_connection_thread_pause_event = new ManualResetEvent(true);

        static List<T> Load_table<T>(string file_name)
        {
            // A file holding the JSON literal null gives a null table.
            return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file_name)));
        }
    }
}
