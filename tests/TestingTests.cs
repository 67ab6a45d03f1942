using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MySqlConnector;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;
using static Server.Tests.RobotLinkTests;

namespace Server.Tests
{
    /// <summary>
    /// BIT and diagnostic tests against the RS robot stand-in and the SW_TESTING database.
    /// </summary>
    public class TestingTests : IDisposable
    {
        public TestingTests()
        {
            Connect(RobotType.RS_robot, RS_PORT);
        }
        public void Dispose()
        {
            Manager.Close_com_port(true);
        }
        static object Query(string sql)
        {
            using (var connection = new MySqlConnection(File.ReadAllText("Database.config").Trim() + ";Database=SW_TESTING"))
            {
                connection.Open();
                return new MySqlCommand(sql, connection).ExecuteScalar();
            }
        }
        static T Published<T>(Action action) where T : class
        {
            T published = null;
            var received = new ManualResetEvent(false);
            Action<object> handler = (e) => { if (e is T t) { published = t; received.Set(); } };
            Manager.Event_published += handler;
            action();
            received.WaitOne(3000);
            Manager.Event_published -= handler;
            return published;
        }

        [Fact]
        public void Bit_test_input_params_of_the_robot_type()
        {
            var inputs = Published<BitTestInputsEvent>(() => Manager.Get_bit_test_input_params(0));
            Assert.Equal(new[] { "max_temperature", "max_motor_current" }, inputs.Param_names);
            Assert.Equal(new[] { "60", "1000" }, inputs.Param_values);
            Assert.Equal(new Dictionary<string, string> { { "max_brush_current", "800" } }, Manager.Get_bit_test_input_params(1, RobotType.RX_robot));
        }

        [Fact]
        public void Standalone_bit_reports_the_messages_of_the_error_bits()
        {
            Assert.NotNull(Published<BitResultEvent>(() => Manager.Start_bit_test(0, "Motors")));
            Assert.Empty(GlobalVariables.Bit_errors_messages);

            // Limits below the robot's temperature (bit 0) and motor current (bit 2).
            var result = Published<BitResultEvent>(() => Manager.Start_bit_test(0, 0, new Dictionary<int, string> { { 0, "20" }, { 2, "200" } }));
            Assert.Equal(0b101, result.Bit_errors);
            Assert.Equal(new[] { "Temperature too high", "Motor current too high" }, GlobalVariables.Bit_errors_messages);
            Assert.Equal(new[] { 0, 2 }, Bit_test_errors_bit);
            Assert.False(Wait_for_bit_result);

            Wait_for_bit_result = true;
            Manager.Stop_test_by_system_failure("Robot lost");
            Assert.Equal("Robot lost", GlobalVariables.Bit_errors_messages[2]);
            Assert.False(Wait_for_bit_result);
        }

        [Fact]
        public void Bit_error_messages_by_name_and_by_id()
        {
            var messages = new[] { "Temperature too high", "Motor current too high" };
            Assert.Equal(messages, Manager.Get_bit_error_messages("Motors", RobotType.RS_robot, 0b101));
            Assert.Equal(messages, Manager.Get_bit_error_messages(0, RobotType.RS_robot, 0b101));
            Assert.Empty(Manager.Get_bit_error_messages("Motors", RobotType.None, 0b101));
            var table = Bit_error_messages_table;
            Bit_error_messages_table = null;
            Assert.Empty(Manager.Get_bit_error_messages(0, RobotType.RS_robot, 0b101));
            Bit_error_messages_table = table;
        }

        [Fact]
        public void Diagnostic_test_is_judged_and_only_full_runs_are_saved()
        {
            var test = new TestType { Test_id = 900 };
            test.Test_commands.Add(new TestCommand { ID = 1, Method = "Telemetry_send" });
            test.Test_commands.Add(new TestCommand { ID = 2, Method = "Get_telemetry_result", Arguments = { 0 }, Min_limit = 0, Max_limit = 50 });
            test.Test_commands.Add(new TestCommand { ID = 3, Method = "Eeprom_param_get", Arguments = { 1 } });
            test.Test_commands.Add(new TestCommand { ID = 4, Method = "Bit_send", Arguments = { RobotAPI.BitTestType.Smart, 0 } });
            Manager.Add_temp_test(new TestType { Test_id = 900 });
            Manager.Add_temp_test(test);
            Assert.Same(test, Tests_type_table.FindLast((t) => t.Test_id == 900));
            Assert.Single(Tests_type_table.FindAll((t) => t.Test_id == 900));

            object bit_rows = Query("SELECT COUNT(*) FROM BitResults");
            Manager.Start_test(900).Wait();
            Assert.Equal("True", Query("SELECT Result FROM TestResults ORDER BY ID DESC LIMIT 1"));
            // The telemetry ack, the value, the EEPROM ack and the BIT's four outputs.
            Assert.Equal(7L, Query("SELECT COUNT(*) FROM CommandResults WHERE TestResultID = (SELECT MAX(ID) FROM TestResults)"));
            Assert.Equal((long)bit_rows + 1, Query("SELECT COUNT(*) FROM BitResults"));
            Assert.True(Manager.Save_test_result(Testing.Get_test_result(), true));

            test.Test_commands[1].Max_limit = 20;
            Manager.Start_test(900).Wait();
            Assert.Equal("False", Query("SELECT Result FROM TestResults ORDER BY ID DESC LIMIT 1"));

            object test_rows = Query("SELECT COUNT(*) FROM TestResults");
            Manager.Start_test(900, 1).Wait();
            Manager.Start_test(900, 3, true).Wait();
            Assert.Equal(test_rows, Query("SELECT COUNT(*) FROM TestResults"));
            Assert.True(test.Test_commands[3].Command_performed);
            Assert.Equal((long)bit_rows + 2, Query("SELECT COUNT(*) FROM BitResults"));
        }

        [Fact]
        public void Operator_answer_or_cancel_decides_the_run()
        {
            var test = new TestType { Test_id = 901 };
            test.Test_commands.Add(new TestCommand { ID = 1, Method = "Test_update_message", Arguments = { "Put the robot on the stand" } });
            test.Test_commands.Add(new TestCommand { ID = 2, Method = "Telemetry_send" });
            Manager.Add_temp_test(test);
            var answers = new Action[] { () => Manager.User_response_ready(DialogsUserButton.Ok), () => Manager.User_response_ready(DialogsUserButton.Cancel), () => Manager.Cancel_diagnostic_process() };
            foreach (var answer in answers)
            {
                string message = null;
                Action<object> handler = (e) => { if (e is TestMessageEvent m) { message = m.Message; answer(); } };
                Manager.Event_published += handler;
                Manager.Start_test(901).Wait();
                Manager.Event_published -= handler;

                bool ok = answer == answers[0];
                Assert.Equal("Put the robot on the stand", message);
                Assert.Equal(ok, test.Test_commands[1].Command_performed);
                Assert.Equal(ok.ToString(), Query("SELECT Result FROM TestResults ORDER BY ID DESC LIMIT 1"));
            }
        }
    }
}
