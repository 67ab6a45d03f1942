/*
 * Speaks the robot's framed request and reply protocol over CommunicationDevice. Robot_send resets
 * the ApiResponse slot for its message id before writing, so a wait only sees a reply that arrives
 * after the send. Replies come back on the connection thread in Packet_received. It decodes them
 * by id into Robot_info, into the id's parameter slots or into the BIT result handler, then
 * signals that slot's Received event. Callers that do not wait read the slots later, after
 * Api_params_returned or Eeprom_params_received is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using static Server.GlobalVariables;

namespace Server
{
    /// <summary>
    /// Frames as Manager.Device_send_api_message builds them; the robot answers each with a frame
    /// of the same id. Numbers are 4-byte little-endian, indexes and types one byte.
    /// </summary>
    public class RobotAPI
    {
        /// <summary>
        /// Numbers start at 1 and count up: Telemetry is 2, Bit_result 12, Automatic_operation 14.
        /// Each number is the fourth frame byte and the index into Response_info.
        /// </summary>
        public enum ApiMessageId { Configuration = 1, Telemetry, Miscellaneous, A2d, Eeprom_param_get, Eeprom_param_get_default, Eeprom_param_set, Eeprom_string_get, Eeprom_string_set, Factory_default, Bit_start, Bit_result, Fake_button_press, Automatic_operation }
        public enum FactoryDefaultType { Eeprom_params, Eeprom_strings }
        /// <summary>
        /// Sent as the BIT request's first data byte; a Bit_result whose first data byte equals
        /// Smart (1) is reported as a smart test.
        /// </summary>
        public enum BitTestType { Normal, Smart }

        public class ApiParameter
        {
            /// <summary>
            /// A 32-bit number from a reply, sign-extended into the long.
            /// </summary>
            public long parameter;
            public string parameter_string = "";
        }
        public class ApiResponse
        {
            public ApiParameter[] api_parameters = Enumerable.Range(0, MAX_API_PARAMETERS).Select((i) => new ApiParameter()).ToArray();
            /// <summary>
            /// Reset by Robot_send before each request and set by Packet_received after any reply
            /// with this id, including replies nobody asked for.
            /// </summary>
            public ManualResetEvent Received = new ManualResetEvent(false);
        }

        const int MAX_API_PARAMETERS = 64;
        // The EEPROM parameter index that the next Eeprom_param_get reply is stored at.
        public static int Requested_eeprom_param_index;

        public ConnectionType Connection_type;
        public CommunicationDevice Communication_device;
        /// <summary>
        /// One slot for every possible id byte, so any id byte in a received frame has a slot, even
        /// one outside ApiMessageId.
        /// </summary>
        public ApiResponse[] Response_info = Enumerable.Range(0, 256).Select((i) => new ApiResponse()).ToArray();
        /// <summary>
        /// Both events are set by matching replies and are not reset anywhere in this class, so
        /// once set they stay set.
        /// </summary>
        public ManualResetEvent Eeprom_params_received = new ManualResetEvent(false);
        public ManualResetEvent Api_params_returned = new ManualResetEvent(false);

        public RobotAPI(ConnectionType connection_type)
        {
            Connection_type = connection_type;
            // Each RobotAPI gets its own device and so its own reader thread.
            Communication_device = new CommunicationDevice(this);
        }

        public void Robot_packet_send(byte[] packet)
        {
            Communication_device.Write(packet);
        }
        // With wait_for_ack: whether the reply came within max_waiting_time.
        bool Robot_send(ApiMessageId message_id, IEnumerable<byte> data, bool wait_for_ack = false, int max_waiting_time = SHORT_TIME_FOR_ROBOT_RESPONSE)
        {
            // Six header bytes: start byte 0xAA, a length placeholder, 0x1E, the id and two zero
            // bytes.
            List<byte> packet = new List<byte> { 0xAA, 0x00, 0x1E, (byte)message_id, 0x00, 0x00 };
            packet.AddRange(data);
            // The length counts the header, the data and the checksum still to come; with no data
            // that is 6 + 1 = 7.
            packet[1] = (byte)(packet.Count + 1);
            // Check_sum adds bytes 0 to length - 2, which is exactly the list built so far.
            // Example: AA 07 1E 02 00 00 sums to 209 (0xD1), so the telemetry request is AA 07 1E
            // 02 00 00 D1.
            packet.Add(GlobalFunctions.Check_sum(packet.ToArray(), packet[1]));

            // Reset before writing, so a reply seen earlier cannot satisfy this wait.
            Response_info[(int)message_id].Received.Reset();
            Robot_packet_send(packet.ToArray());
            // Without wait_for_ack this returns true at once whether or not the robot answers;
            // WaitOne returns false on timeout.
            return !wait_for_ack || Response_info[(int)message_id].Received.WaitOne(max_waiting_time);
        }
        public bool Robot_get_configuration(int max_waiting_time)
        {
            return Robot_send(ApiMessageId.Configuration, new byte[0], true, max_waiting_time);
        }
        public void Robot_get_telemetry()
        {
            Robot_send(ApiMessageId.Telemetry, new byte[0]);
        }
        public bool Robot_send_miscellaneous(int miscellaneous_type, List<byte> parameters, bool wait_for_ack, int max_waiting_time)
        {
            // Data: the type byte, then the parameter bytes as given.
            return Robot_send(ApiMessageId.Miscellaneous, new[] { (byte)miscellaneous_type }.Concat(parameters), wait_for_ack, max_waiting_time);
        }
        public void Robot_get_eeprom_param(int param_index)
        {
            // The index is cut to one byte; the reply is stored at Requested_eeprom_param_index,
            // not at this index.
            Robot_send(ApiMessageId.Eeprom_param_get, new[] { (byte)param_index });
        }
        public bool Robot_set_eeprom_param(int param_id, uint param_value, bool wait_for_ack, int max_waiting_time)
        {
            // Data: the id byte, then the value's four bytes in BitConverter order; 1234 on a
            // little-endian machine gives D2 04 00 00.
            return Robot_send(ApiMessageId.Eeprom_param_set, new[] { (byte)param_id }.Concat(BitConverter.GetBytes(param_value)), wait_for_ack, max_waiting_time);
        }
        public bool Robot_set_eeprom_string(int param_id, string param_value)
        {
            // ASCII encoding sends characters it lacks as '?'; the call always waits up to the
            // default 1000 ms.
            return Robot_send(ApiMessageId.Eeprom_string_set, new[] { (byte)param_id }.Concat(Encoding.ASCII.GetBytes(param_value)), true);
        }
        public void Robot_get_eeprom_string(int param_id)
        {
            Robot_send(ApiMessageId.Eeprom_string_get, new[] { (byte)param_id });
        }
        public bool Factory_default_performe(FactoryDefaultType factory_default, bool wait_for_ack, int max_waiting_time)
        {
            return Robot_send(ApiMessageId.Factory_default, new[] { (byte)factory_default }, wait_for_ack, max_waiting_time);
        }
        public bool Robot_start_bit(byte test_type, string test_name, Dictionary<int, string> param_to_change, bool wait_for_ack)
        {
            // An unknown test name gives -1, which goes out as the id bytes FF FF FF FF.
            return Robot_start_bit(test_type, Manager.Get_index_of_enum_value("BitNormalType", test_name), param_to_change, wait_for_ack);
        }
        public bool Robot_start_bit(byte test_type, int test_id, Dictionary<int, string> param_to_change, bool wait_for_ack)
        {
            // Data: test type byte, four-byte test id, then for each changed parameter a one-byte
            // index and a four-byte value. Example: type 0, id 0 and {0: "20"} give 00 00000000 00
            // 14000000.
            List<byte> data = new List<byte> { test_type };
            data.AddRange(BitConverter.GetBytes(test_id));
            // A null dictionary means no changed parameters.
            foreach (var param in param_to_change ?? new Dictionary<int, string>())
            {
                data.Add((byte)param.Key);
                // int.Parse throws FormatException on a non-numeric value, before anything is
                // sent.
                data.AddRange(BitConverter.GetBytes(int.Parse(param.Value)));
            }
            return Robot_send(ApiMessageId.Bit_start, data, wait_for_ack);
        }
        public void Robot_fake_button_press(byte button)
        {
            Robot_send(ApiMessageId.Fake_button_press, new[] { button });
        }
        public void Robot_automatic_operation(List<byte> parameters)
        {
            Robot_send(ApiMessageId.Automatic_operation, parameters);
        }

        public void Packet_received(byte[] packet)
        {
            // Frame layout: the id at byte 3, and data from byte 6 up to, but not including, the
            // checksum.
            int message_id = packet[3];
            byte[] data = packet.Skip(6).Take(packet.Length - 7).ToArray();
            // The slots for the reply's own id, which several cases below fill.
            ApiParameter[] api_parameters = Response_info[message_id].api_parameters;

            switch ((ApiMessageId)message_id)
            {
                case ApiMessageId.Configuration:
                    // Ten four-byte numbers fill data bytes 0 to 39, and the rest is ASCII split
                    // at NUL bytes into the two serial numbers. Fewer than 40 data bytes, or no
                    // NUL between the serial numbers, throws; the connection thread logs the error
                    // and Received is not set.
                    int[] numbers = Enumerable.Range(0, 10).Select((i) => Read_number(data, i)).ToArray();
                    string[] serial_numbers = Encoding.ASCII.GetString(data, 40, data.Length - 40).Split('\0');
                    // A new object each time, so a reference taken earlier keeps the old values.
                    Robot_info = new RobotInfo
                    {
                        Robot_type = (RobotType)numbers[0], Model_id = numbers[1], Brand_id = numbers[2], Robot_configuration = numbers[3],
                        Software_release_id = numbers[4], Software_test_id = numbers[5], Monitor_release_id = numbers[6], Monitor_test_id = numbers[7],
                        UI_software_id = numbers[8], BLE_software_id = numbers[9], Robot_serial_number = serial_numbers[0], Mainboard_serial_number = serial_numbers[1]
                    };
                    break;
                case ApiMessageId.Telemetry:
                case ApiMessageId.Miscellaneous:
                case ApiMessageId.A2d:
                case ApiMessageId.Eeprom_param_get_default:
                    // Each whole four-byte number goes to slot i; fewer than four trailing bytes
                    // are ignored, and slots past the count keep their older values.
                    for (int i = 0; i < data.Length / 4; i++)
                        api_parameters[i].parameter = Read_number(data, i);
                    Api_params_returned.Set();
                    break;
                case ApiMessageId.Eeprom_param_get:
                    // Only the reply's first number is kept.
                    api_parameters[Requested_eeprom_param_index].parameter = Read_number(data, 0);
                    Eeprom_params_received.Set();
                    break;
                case ApiMessageId.Eeprom_string_get:
                    // Data byte 0 is the string's index and the rest its ASCII text; only Received
                    // below signals that it arrived.
                    api_parameters[data[0]].parameter_string = Encoding.ASCII.GetString(data, 1, data.Length - 1);
                    break;
                case ApiMessageId.Bit_result:
                    // Test type, test id, errors, warnings, then name=value;name=value.
                    var outputs = Encoding.ASCII.GetString(data, 13, data.Length - 13).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select((output) => output.Split('='));
                    // Byte offsets: 0 type, 1 test id, 5 errors, 9 warnings, 13 outputs. Example:
                    // outputs "t=25;v=12;" give names {t, v} and values {25, 12}; an entry without
                    // '=' throws at output[1].
                    Manager.Test_result_handler(BitConverter.ToInt32(data, 1), outputs.Select((output) => output[0]).ToList(), outputs.Select((output) => output[1]).ToList(),
                                                BitConverter.ToInt32(data, 5), BitConverter.ToInt32(data, 9), data[0] == (byte)BitTestType.Smart);
                    break;
            }
            // Set for every id, handled or not, after the slots are filled, so a waiter in
            // Robot_send reads complete data; an exception above skips it.
            Response_info[message_id].Received.Set();
        }
        static int Read_number(byte[] data, int index)
        {
            // Number i starts at byte 4 * i; fewer than four bytes left there throws.
            return BitConverter.ToInt32(data, index * 4);
        }
    }
}
