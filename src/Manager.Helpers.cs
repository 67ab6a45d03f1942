/*
 * Helpers that the rest of Manager builds on. Enum lookups use reflection over the robot API's
 * class and its base types, so a subclass's nested enum is found first. Results and messages leave
 * through Event_published, while Catch_exception only writes to standard error, so callers
 * continue after a failure. BIT rows go into BitResults in SW_TESTING, and setting that catalog
 * changes the shared Database_api.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using static Server.GlobalVariables;

namespace Server
{
    public static partial class Manager
    {
        // Raised with each event for the station's interface.
        public static event Action<object> Event_published;

        public static void Publish(object published_event)
        {
            // Handlers run synchronously on the publishing thread; with no handler the event is
            // dropped.
            Event_published?.Invoke(published_event);
        }
        /// <summary>
        /// The value of a member of an enum nested in the container type (by default Robot_api's)
        /// or its base types; -1 when there is none.
        /// </summary>
        public static int Get_index_of_enum_value(string enum_name, string value, string container_type_name = null)
        {
            // Type.GetType with a name that is not assembly-qualified searches only this assembly
            // and the core library; an unknown name gives null and so -1.
            Type type = container_type_name == null ? Robot_api.GetType() : Type.GetType(container_type_name);
            // Walks up from the derived class. Example: on an RcAPI, ("BitNormalType",
            // "Cutting_blade") gives 1.
            for (; type != null; type = type.BaseType)
            {
                Type enum_type = type.GetNestedType(enum_name);
                // Only exact, case-sensitive member names match.
                if (enum_type != null && Enum.IsDefined(enum_type, value))
                    return Convert.ToInt32(Enum.Parse(enum_type, value));
            }
            return -1;
        }
        public static int Get_api_message_id(string message_name, DeviceType device_type)
        {
            // Looks in the ApiMessageId nested in the device's class; for example, "Telemetry"
            // gives 2.
            return Get_index_of_enum_value("ApiMessageId", message_name, Devices[(int)device_type].GetType().FullName);
        }
        public static ConnectionType Get_connection_type(DeviceType device_type)
        {
            return ((RobotAPI)Devices[(int)device_type]).Connection_type;
        }
        public static void Robot_enable_periodic_communication(bool enable, int delay)
        {
            // The sleep comes before the switch, so the reader keeps its current state for delay
            // ms first.
            Thread.Sleep(delay);
            if (enable)
                Robot_connection_thread_pause_event.Set();
            else
                Robot_connection_thread_pause_event.Reset();
        }
        public static void Robot_fake_button_press(byte button)
        {
            Robot_api.Robot_fake_button_press(button);
        }
        public static void Upload_bit_data_to_sql(int bit_test_id, List<string> output_values, long bit_errors, long bit_warnings)
        {
            // Switches the shared Database_api to SW_TESTING and leaves it set for later calls.
            Database_api.Database_initial_catalog = "SW_TESTING";
            Database_api.Add_row("BitResults",
                                 new[] { "[ClientID]", "[ResultDate]", "[RobotSerialNumber]", "[BitTestID]", "[Errors]", "[Warnings]", "[OutputValues]" },
                                 new[] { ((int)Project_type).ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Robot_info.Robot_serial_number, bit_test_id.ToString(), bit_errors.ToString(), bit_warnings.ToString(), string.Join(";", output_values) },
                                 false);
        }
        public static void Show_user_message(string title, string text)
        {
            // Modal: blocks the calling thread until the box is closed.
            MessageBox.Show(text, title);
        }
        public static void Catch_exception(Exception e, string where)
        {
            // Only logs; each caller decides what to return afterwards.
            Console.Error.WriteLine(where + ": " + e);
        }
    }
}
