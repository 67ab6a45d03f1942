/*
 * Acts as a static front end that ties test runs, robot communication and result storage together.
 * Start_test hands a run to Testing and then writes its outcome through Save_test_result into the
 * database. The send methods pick an API object from Devices by device type, or use the shared
 * Robot_api, and several of them reset an event before the request and wait on it afterwards.
 * Replies are read back from the Response_info tables by message index. Global flags such as
 * Is_bit_test, Save_bit_result and Wait_for_bit_result are set by the start methods and read by
 * Test_result_handler, so a run must be started through this class before results arrive.
 * Set_robot_params must have created Robot_api before any call that uses it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Services;
using System.Threading;
using System.Threading.Tasks;
using Server.Events;
using System.Windows.Forms;
using static Server.GlobalVariables;
using System.IO.Compression;
using static System.Math;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// With close true the port is closed. With close false, periodic communication is
        /// re-enabled and the port is opened if it is not already open.
        /// </summary>
        public static void Close_com_port(bool close)
        {
            if (close)
            {
                Robot_api.Communication_device.Close("Close_com_port");
                // Puts the connection thread's pause event into the non-signaled state after the
                // port is closed.
                Robot_connection_thread_pause_event.Reset();
            }
            else
            {
                // Periodic communication is switched back on before the open attempt, even when
                // the port is already open.
                Robot_enable_periodic_communication(true, 0);
                if (!Robot_api.Communication_device.Is_open())
                {
                    try
                    {
                        Robot_api.Communication_device.Open();
                    }
                    catch (Exception ex)
                    {
                        // IsAssignableFrom is called on the thrown type, so this is true when the
                        // exception is an UnauthorizedAccessException or one of its base types.
                        // Any other exception is caught here and dropped without a message.
                        if (ex.GetType().IsAssignableFrom(typeof(UnauthorizedAccessException)))
                        {
                            Show_user_message("Open Comport", ex.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces Robot_api with a new serial-port API object for the chosen robot family, then
        /// passes the port and type to its communication device. For RobotType.None or an unknown
        /// value no new object is made, so the existing Robot_api receives the port update.
        /// </summary>
        public static void Set_robot_params(RobotType robot_type, string port)
        {
            switch (robot_type)
            {
                case RobotType.RS_robot:
                    Robot_api = new RsAPI(ConnectionType.Serial_port);
                    break;
                case RobotType.RC_robot:
                    Robot_api = new RcAPI(ConnectionType.Serial_port);
                    break;
                case RobotType.RX_robot:
                    Robot_api = new RxAPI(ConnectionType.Serial_port);
                    break;
                case RobotType.RK_robot:
                    Robot_api = new RkAPI(ConnectionType.Serial_port);
                    break;
                case RobotType.None:
                default:
                    break;
            }
            Robot_api.Communication_device.Update_port_parameters(port, DeviceType.Robot, robot_type);
        }
        public static void Set_connect_robot_wating_time(int time)
        {
            // Applies only to the device of the current Robot_api, so Set_robot_params must run
            // first.
            Robot_api.Communication_device.Robot_get_configuration_wait_time = time;
        }
        /// <summary>
        /// Devices is indexed by the integer value of device_type, and the entry is cast to
        /// RobotAPI. The port name is changed before the open attempt, so the attempt uses the new
        /// name.
        /// </summary>
        public static void Change_com_port(DeviceType device_type, string port_name)
        {
            ((RobotAPI)Devices[(int)device_type]).Communication_device.Update_port_name(port_name);
            ((RobotAPI)Devices[(int)device_type]).Communication_device.Try_open();
        }
        public static async Task Start_test(int test_id, int? start_command = null, bool single_test = false)
        {
            // A normal test run is not a BIT run. Test_result_handler reads this flag to choose
            // which result handlers to call.
            Is_bit_test = false;

            // Only a full run, with no start command and not a single test, stores BIT uploads and
            // the final result. Partial or single runs leave the database untouched.
            if (start_command == null && !single_test)
                Save_bit_result = true;
            else
                Save_bit_result = false;

            TestState test_state = await Testing.Start_test(test_id, start_command, single_test);

            if (start_command == null && !single_test)
            {
                // Failed and canceled runs are both stored with result false. Any other end state
                // is not stored.
                if (test_state == TestState.Finish_Fail || test_state == TestState.Canceled)
                    Save_test_result(Testing.Get_test_result(), false);
                if (test_state == TestState.Finish_Success)
                    Save_test_result(Testing.Get_test_result(), true);
            }
        }
        /// <summary>
        /// Writes one TestResults row and, if the database reports no errors, one CommandResults
        /// row per result of every performed command. Returns true only when that second stage is
        /// reached. Database errors and exceptions are passed to Catch_exception, and the method
        /// returns false.
        /// </summary>
        public static bool Save_test_result(TestType test, bool test_result)
        {
            try
            {
                var save_result = false;

                // Switches the shared database API to this catalog before any insert. Later users
                // of Database_api see the changed catalog.
                Database_api.Database_initial_catalog = "SW_TESTING";

                // Columns and values below are matched by position, 19 each, so adding a column
                // needs a value at the same place.
                List<string> columns = new List<string>
                    {
                        "[ResultDate]",
                        "[ClientID]",
                        "[Result]",
                        "[ClientVersion]",
                        "[ConnectionType]",
                        "[AmbientTemperature]",
                        "[BatteryVoltage]",
                        "[RobotType]",
                        "[RobotModelID]",
                        "[RobotBrandID]",
                        "[RobotConfiguration]",
                        "[RobotSerialNumber]",
                        "[MainboardSerial]",
                        "[SoftwareVersionRelease]",
                        "[SoftwareVersionTest]",
                        "[MonitorSoftwareVersionRelease]",
                        "[MonitorSoftwareVersionTest]",
                        "[UISoftwareVersion]",
                        "[BLESoftwareVersion]"
                    };

                List<string> values = new List<string>
                    {
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        ((int)Project_type).ToString(),
                        test_result.ToString(),
                        App_version.ToString(),
                        ((int)Get_connection_type(DeviceType.Robot)).ToString(),
                        test.Ambient_temperature.ToString(),
                        test.Battery_voltage.ToString(),
                        ((int)Robot_info.Robot_type).ToString(),
                        Robot_info.Model_id.ToString(),
                        Robot_info.Brand_id.ToString(),
                        Robot_info.Robot_configuration.ToString(),
                        Robot_info.Robot_serial_number,
                        Robot_info.Mainboard_serial_number,
                        Robot_info.Software_release_id.ToString(),
                        Robot_info.Software_test_id.ToString(),
                        Robot_info.Monitor_release_id.ToString(),
                        Robot_info.Monitor_test_id.ToString(),
                        Robot_info.UI_software_id.ToString(),
                        Robot_info.BLE_software_id.ToString()
                    };

                // The extra argument asks for a NewTestId int column in the returned table. Its
                // first row also carries ErrorCount and ErrorMessages, which are read below.
                DataTable result = Database_api.Add_row_with_result("TestResults",
                                                            columns.ToArray(),
                                                            values.ToArray(),
                                                            true, new Dictionary<string, string> { { "NewTestId", "int" } });

                // A database null in either field is treated as zero errors or an empty message.
                int errors_count = result.Rows[0]["ErrorCount"] is System.DBNull ? 0 : (int)result.Rows[0]["ErrorCount"];
                string error_msgs = result.Rows[0]["ErrorMessages"] is System.DBNull ? "" : result.Rows[0]["ErrorMessages"].ToString();

                if (errors_count == 0)
                {
                    // The new test id links every CommandResults row to the TestResults row just
                    // inserted.
                    int new_test_id = (int)result.Rows[0]["NewTestId"];

                    columns = new List<string> { "[ClientID]", "[TestResultID]", "[CommandID]", "[ResultID]", "[CommandDate]", "[MeasuredResult]" };

                    // FindAll keeps only commands marked as performed, so skipped commands write
                    // no rows. A performed command with an empty Test_Results list also writes
                    // none.
                    foreach (var test_command in test.Test_commands.FindAll((comm) => comm.Command_performed))
                    {
                        foreach (var command_result in test_command.Test_Results)
                        {

                            values = new List<string>();
                            values.Add(((int)Project_type).ToString());
                            values.Add(new_test_id.ToString());
                            values.Add(test_command.ID.ToString());
                            values.Add(command_result.ID.ToString());
                            // Each command row gets its own timestamp taken at insert time, not
                            // the run's time.
                            values.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            values.Add(command_result.Result_values.ToString());

                            Database_api.Add_row("CommandResults", columns.ToArray(), values.ToArray(), false);
                        }
                    }
                    save_result = true;
                }
                else
                    Catch_exception(new Exception(error_msgs), "Save_test_result");

                return save_result;
            }
            catch (Exception e)
            {
                Catch_exception(e, "Save_test_result");
                return false;
            }

        }
        /// <summary>
        /// Keeps at most one test per Test_id in Tests_type_table. Find returns the first match,
        /// which is removed, and the new test is appended at the end.
        /// </summary>
        public static void Add_temp_test(TestType test)
        {
            TestType existing_test = Tests_type_table.Find((t) => t.Test_id == test.Test_id);

            if (existing_test != null)
                Tests_type_table.Remove(existing_test);

            Tests_type_table.Add(test);
        }
        /// <summary>
        /// When wait_for_ack is false the send result is ignored and true is returned, so false can
        /// only come from a waited call.
        /// </summary>
        public static bool Miscellaneous_send(TestDeviceType device, int miscellaneous_type, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            bool result = ((RobotAPI)Devices[(int)device.Device_type]).Robot_send_miscellaneous(miscellaneous_type, parameters, wait_for_ack, max_waiting_time);
            if (wait_for_ack)
            {
                return result;
            }
            else
            { 
                return true;
            }
        }
        /// <summary>
        /// Stores the requested index in a static field on RobotAPI, resets Robot_api's event,
        /// sends the request through the device's API and waits up to max_waiting_time ms. Returns
        /// true if the event is signaled in time, false on timeout. The reset comes before the send
        /// so an earlier signal cannot end the wait. The value itself is read later through
        /// Get_eeprom_param_result.
        /// </summary>
        public static bool Eeprom_param_get(TestDeviceType device, int param_index, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            RobotAPI.Requested_eeprom_param_index = param_index;

            Robot_api.Eeprom_params_received.Reset();

            ((RobotAPI)Devices[(int)device.Device_type]).Robot_get_eeprom_param(param_index);
            return Robot_api.Eeprom_params_received.WaitOne(max_waiting_time);
        }
        public static bool Eeprom_param_set(TestDeviceType device, int param_id, uint param_value, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Robot_set_eeprom_param(param_id, param_value, wait_for_ack, max_waiting_time);
        }

        public static bool Eeprom_string_set(TestDeviceType device, int param_id, string param_value)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Robot_set_eeprom_string(param_id, param_value);
        }
        /// <summary>
        /// Sends the string request, then reads the string stored at param_id in the Response_info
        /// entry for Eeprom_string_get. This method waits on no event between the two steps.
        /// </summary>
        public static string Eeprom_string_get(TestDeviceType device, int param_id)
        {
            ((RobotAPI)Devices[(int)device.Device_type]).Robot_get_eeprom_string(param_id);
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_api_message_id("Eeprom_string_get", DeviceType.Robot)].api_parameters[param_id].parameter_string;
        }
        public static bool Factory_defualt(TestDeviceType device, int factory_default, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            return Robot_api.Factory_default_performe((RobotAPI.FactoryDefaultType)factory_default, wait_for_ack, max_waiting_time);

        }
        /// <summary>
        /// Builds a raw packet with six fixed header bytes, the message id in the fourth byte and
        /// the parameters after them. The length byte counts the checksum too. For example, with
        /// two parameter bytes the list holds 8 bytes, the length becomes 9, and the checksum makes
        /// the packet 9 bytes long. Returns whether Api_params_returned is signaled within
        /// max_waiting_time ms, whatever wait_for_ack is.
        /// </summary>
        public static bool Device_send_api_message(TestDeviceType device, int api_message_id, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            List<byte> packet = new List<byte>();

            packet.Add(0xAA);
            packet.Add(0x00);
            packet.Add(0x1E);
            packet.Add((byte)api_message_id);
            packet.Add(0x00);
            packet.Add(0x00);

            packet.AddRange(parameters);

            //length
            packet[1] = (byte)(packet.Count() + 1);

            //checksum
            packet.Add(GlobalFunctions.Check_sum(packet.ToArray(), packet[1]));

            // Reset before sending so only a reply to this packet ends the wait below.
            Robot_api.Api_params_returned.Reset();

            ((RobotAPI)Devices[(int)device.Device_type]).Robot_packet_send(packet.ToArray());

            if (Robot_api.Api_params_returned.WaitOne(max_waiting_time))
            {
                return true;
            }
            else
                return false;
        }
        public static bool Telemetry_send(TestDeviceType device, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // Uses the same event as Device_send_api_message, so the two calls must not overlap.
            Robot_api.Api_params_returned.Reset();

            ((RobotAPI)Devices[(int)device.Device_type]).Robot_get_telemetry();

            if (Robot_api.Api_params_returned.WaitOne(max_waiting_time))
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Clears the pass flag and both error lists before starting, so results from an earlier
        /// BIT run do not mix with this one. The call always passes true as its last argument,
        /// whatever wait_for_ack holds.
        /// </summary>
        public static void Bit_send(TestDeviceType device, byte test_type, int test_id, Dictionary<int,string> param_to_change = null, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            Testing.Bit_test_pass = false;
            GlobalVariables.Bit_errors_messages = new List<string>();
            Bit_test_errors_bit = new List<int>();

            ((RobotAPI)Devices[(int)device.Device_type]).Robot_start_bit(test_type, test_id, param_to_change, true);
        }
        /// <summary>
        /// Starts a BIT run by test name on the current Robot_api. Unlike the overload below it
        /// leaves Wait_for_bit_result as it is.
        /// </summary>
        public static void Start_bit_test(byte test_type, string test_name, Dictionary<int, string> param_to_change = null)
        {
            Is_bit_test = true;
            GlobalVariables.Bit_errors_messages = new List<string>();
            Bit_test_errors_bit = new List<int>();
            Robot_api.Robot_start_bit(test_type, test_name, param_to_change, true);
        }
        public static void Start_bit_test(byte test_type, int test_id, Dictionary<int, string> param_to_change = null)
        {
            Is_bit_test = true;
            // Stop_test_by_system_failure clears this flag again.
            Wait_for_bit_result = true;
            GlobalVariables.Bit_errors_messages = new List<string>();
            Bit_test_errors_bit = new List<int>();
            Robot_api.Robot_start_bit(test_type, test_id, param_to_change, true);
        }
        /// <summary>
        /// Each getter finds the reply table by the message name's index in the ApiMessageId enum
        /// and returns the parameter at index. They return what was last stored and send nothing.
        /// </summary>
        public static long Get_telemetry_result(TestDeviceType device, int index)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[index].parameter;
        }
        public static long Get_miscellaneous_result(TestDeviceType device, int index)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Miscellaneous")].api_parameters[index].parameter;
        }
        public static long Get_A2d_result(TestDeviceType device, int index)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "A2d")].api_parameters[index].parameter;
        }
        public static long Get_eeprom_param_result(TestDeviceType device, int index)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Eeprom_param_get")].api_parameters[index].parameter;
        }
        public static long Get_default_eeprom_param_result(TestDeviceType device, int index)
        {
            return ((RobotAPI)Devices[(int)device.Device_type]).Response_info[Get_index_of_enum_value("ApiMessageId", "Eeprom_param_get_default")].api_parameters[index].parameter;
        }
        public static long Get_ack_result(TestDeviceType device, int index)
        {
            return 0;
        }

        public static void User_response_ready(DialogsUserButton user_selected_button)
        {
            Testing.User_response_ready(user_selected_button);
        }

        /// <summary>
        /// Both branches pass the outputs to Bit_result_handler. Non-BIT runs also go to
        /// Diagnostic_bit_result_handler with the pass value. Uploading happens only for smart
        /// tests during a run that Start_test marked for saving.
        /// </summary>
        public static void Test_result_handler(int bit_test_id, List<string> output_names, List<string> output_values, long bit_errors, long bit_warnings, bool smart_test, bool? pass = null, string test_name = "", List<string> input_values=null, List<string> input_names = null)
        {
            if (Is_bit_test)
                Testing.Bit_result_handler(bit_test_id, output_names, output_values, bit_errors, bit_warnings, smart_test, test_name, input_values, input_names);
            else
            {
                Testing.Bit_result_handler(bit_test_id, output_names, output_values, bit_errors, bit_warnings, smart_test, test_name, input_values, input_names);
                Testing.Diagnostic_bit_result_handler(bit_errors, bit_warnings, smart_test, pass);
            }

            if (Save_bit_result && smart_test)
                Upload_bit_data_to_sql(bit_test_id, output_values, bit_errors, bit_warnings);
        }
        /// <summary>
        /// async void, so callers cannot await it. Control returns to them at the first await that
        /// does not complete at once.
        /// </summary>
        public static async void Test_update_message(string message, string image_path = null, DialogsUserButton ok_button_text = DialogsUserButton.Ok, DialogsUserButton cancel_button_text = DialogsUserButton.Cancel)
        {
            await Testing.Send_test_message_event(message, image_path, ok_button_text, cancel_button_text);
        }

        /// <summary>
        /// Gathers the input names and values for the current robot type and test, then publishes
        /// them as two parallel lists. If no entry matches, an event with empty lists is still
        /// published.
        /// </summary>
        public static void Get_bit_test_input_params(int test_type)
        {
            List<string> bit_params = new List<string>();
            List<string> bit_param_values = new List<string>();

            foreach (var bit_input_param in Bit_input_params_table)
            {
                if (bit_input_param.robot_type == (int)Robot_info.Robot_type && bit_input_param.test_id == test_type)
                {
                    foreach (var param in bit_input_param.input_params)
                    {
                        bit_params.Add(param.param_name);
                        bit_param_values.Add(param.param_value.ToString());
                    }
                }
            }
            
            Publish(new BitTestInputsEvent(bit_params, bit_param_values));
        }
        /// <summary>
        /// Same lookup for a given robot type, returned as a dictionary. A repeated param_name
        /// among the matching entries makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<string, string> Get_bit_test_input_params(int test_type, RobotType robot_type)
        {
            Dictionary<string, string> bit_params = new Dictionary<string, string>();

            foreach (var bit_input_param in Bit_input_params_table)
            {
                if (bit_input_param.robot_type == (int)robot_type && bit_input_param.test_id == test_type)
                {
                    foreach (var param in bit_input_param.input_params)
                    {
                        bit_params.Add(param.param_name, param.param_value.ToString());
                    }
                }
            }
            return bit_params;
        }
        /// <summary>
        /// Chooses the API type name whose BitNormalType enum gives the numeric test id for the
        /// name. An unlisted robot type leaves the name empty.
        /// </summary>
        public static List<string> Get_bit_error_messages(string bit_test_type, RobotType robot_type, long error_number)
        {
            string normal_type_enum_name = "";

            switch (robot_type)
            {
                case RobotType.RS_robot:
                    normal_type_enum_name = "Server.RsAPI";
                    break;
                case RobotType.RC_robot:
                    normal_type_enum_name = "Server.RcAPI";
                    break;
                case RobotType.RX_robot:
                    normal_type_enum_name = "Server.RxAPI";
                    break;
                case RobotType.RK_robot:
                    normal_type_enum_name = "Server.RkAPI";
                    break;
            }

            return Get_bit_error_messages(Get_index_of_enum_value("BitNormalType", bit_test_type, normal_type_enum_name), robot_type, error_number);
        }
        /// <summary>
        /// Maps each set bit of error_number to the message registered for that bit, test and robot
        /// type, in order from bit 0 upward. For example, 5 (binary 101) gives the messages for
        /// bits 0 and 2, and a set bit with no entry gives nothing. Only bits 0 to 31 are checked.
        /// A null table gives an empty list.
        /// </summary>
        public static List<string> Get_bit_error_messages(int bit_test_id, RobotType robot_type, long error_number)
        {
            if (GlobalVariables.Bit_error_messages_table == null)
                return new List<string>();

            long mask_bit = 1;
            const int int_size = 32;

            Dictionary<int, string> error_messages_map = new Dictionary<int, string>();
            List<string> error_messages = new List<string>();

            foreach (var error_message_type in Bit_error_messages_table)
            {
                if (error_message_type.test_id == bit_test_id && error_message_type.robot_type == (int)robot_type)
                {
                    // Two table entries with the same bit number for this test and robot type make
                    // Dictionary.Add throw ArgumentException.
                    error_messages_map.Add(error_message_type.error_bit_number, error_message_type.message);
                }
            }

            for (int i = 0; i < int_size; i++)
            {
                if ((error_number & mask_bit) != 0)
                {
                    if (error_messages_map.ContainsKey(i))
                    {
                        error_messages.Add(error_messages_map[i]);
                    }
                }
                // mask_bit is a long, so the shift to bit 31 stays positive.
                mask_bit <<= 1;
            }

            return error_messages;
        }
        /// <summary>
        /// Records the failure text in the BIT error list, if one exists, and clears
        /// Wait_for_bit_result, which ends a run started by the int overload of Start_bit_test.
        /// </summary>
        public static void Stop_test_by_system_failure(string system_failure)
        {
            if (GlobalVariables.Bit_errors_messages != null)
                GlobalVariables.Bit_errors_messages.Add(system_failure);

            Wait_for_bit_result = false;
        }
        /// <summary>
        /// Marks the test as canceled and, when asked, sends the robot a simulated button press.
        /// Exceptions go to Catch_exception rather than up to the caller.
        /// </summary>
        public static void Cancel_diagnostic_process(bool send_stop_to_robot = true, bool test_canceled = true)
        {
            try
            {
                Testing.Test_canceled = test_canceled;
                // In programmer mode periodic communication is turned back on before anything is
                // sent.
                if (Robot_api.Communication_device.Software_programmer_mode)
                    Robot_enable_periodic_communication(true,0);
                if (send_stop_to_robot)
                {
                    byte fake_button_type;
                    // The button index comes from a different enum or entry for each robot family.
                    // An unknown type falls back to the fixed value below.
                    switch (Robot_info.Robot_type)
                    {
                        case RobotType.RC_robot:
                            fake_button_type = (byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop_cancel");
                            break;
                        case RobotType.RS_robot:
                            fake_button_type = (byte)Get_index_of_enum_value("MenuButtonsIndex", "button_cancel");
                            break;
                        case RobotType.RX_robot:
                        case RobotType.RK_robot:
                            fake_button_type = (byte)Get_index_of_enum_value("FakeButtonPressType", "button_stop");
                            break;
                        default:
                            fake_button_type = 0x32;
                            break;
                    }
                    Robot_fake_button_press(fake_button_type);
                    // For RX robots, after a 400 ms pause on the calling thread, an
                    // automatic-operation message with a single zero parameter is also sent.
                    if (Robot_info.Robot_type == RobotType.RX_robot)
                    {
                        Thread.Sleep(400);
                        Robot_api.Robot_automatic_operation(new List<byte> { 0 });
                    }
                }
            }
            catch(Exception e)
            {
                Catch_exception(e, "Cancel_diagnostic_process");
            }

        }
    }
}
