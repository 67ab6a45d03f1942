/*
 * Runs BIT tests and scripted test sequences through Manager against a connected RS robot, then
 * checks published events, global state and the rows written to the SW_TESTING database. The
 * constructor connects and Dispose closes the port, so each test starts on a fresh link. Published
 * subscribes to Manager.Event_published around an action and returns the event of the wanted type.
 * Query reads one scalar from the database to confirm what a run stored. Temporary tests are built
 * from TestCommand lists and registered with Add_temp_test, and Start_test then runs them by id.
 */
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
    // Against the RS robot stand-in and the SW_TESTING database.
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
            // The connection string is the trimmed text of Database.config with the database name
            // appended.
            using (var connection = new MySqlConnection(File.ReadAllText("Database.config").Trim() + ";Database=SW_TESTING"))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, so COUNT(*) comes back
                // as a boxed long and is compared with long values below.
                return new MySqlCommand(sql, connection).ExecuteScalar();
            }
        }
        static T Published<T>(Action action)
        {
            T published = default(T);
            // Keeps the last event of type T that arrives and ignores events of other types.
            Action<object> handler = (e) => { if (e is T t) published = t; };
            Manager.Event_published += handler;
            action();
            // If no such event arrives within 3000 ms the default is returned, which is null for
            // event classes.
            SpinWait.SpinUntil(() => published != null, 3000);
            // Unsubscribing stops the handler from catching events from later tests.
            Manager.Event_published -= handler;
            return published;
        }

        [Fact]
        public void Bit_test_input_params_of_the_robot_type()
        {
            // With test index 0 the input names and values arrive as a published event, while the
            // overload that takes a robot type returns them as a dictionary keyed by name.
            var inputs = Published<BitTestInputsEvent>(() => Manager.Get_bit_test_input_params(0));
            Assert.Equal(new[] { "max_temperature", "max_motor_current" }, inputs.Param_names);
            Assert.Equal(new[] { "60", "1000" }, inputs.Param_values);
            Assert.Equal("800", Manager.Get_bit_test_input_params(1, RobotType.RX_robot)["max_brush_current"]);
        }

        [Fact]
        public void Standalone_bit_reports_the_messages_of_the_error_bits()
        {
            // With the robot's own limits no error bit is set, and the message list stays empty.
            Assert.Equal(0, Published<BitResultEvent>(() => Manager.Start_bit_test(0, "Motors")).Bit_errors);
            Assert.Empty(GlobalVariables.Bit_errors_messages);

            // Limits below the robot's temperature (bit 0) and motor current (bit 2).
            Published<BitResultEvent>(() => Manager.Start_bit_test(0, 0, new Dictionary<int, string> { { 0, "20" }, { 2, "200" } }));
            Assert.Equal(new[] { "Temperature too high", "Motor current too high" }, GlobalVariables.Bit_errors_messages);
            // The wait flag is cleared once the BIT result arrives.
            Assert.False(Wait_for_bit_result);

            Wait_for_bit_result = true;
            // A system failure appends its reason after the two BIT messages, at index 2, and
            // clears the wait flag.
            Manager.Stop_test_by_system_failure("Robot lost");
            Assert.Equal("Robot lost", GlobalVariables.Bit_errors_messages[2]);
            Assert.False(Wait_for_bit_result);
        }

        [Fact]
        public void Bit_error_messages_by_name_and_by_id()
        {
            var messages = new[] { "Temperature too high", "Motor current too high" };
            // 0b101 sets bits 0 and 2, which gives the temperature and motor current messages. The
            // test name "Motors" and test id 0 select the same entry.
            Assert.Equal(messages, Manager.Get_bit_error_messages("Motors", RobotType.RS_robot, 0b101));
            Assert.Equal(messages, Manager.Get_bit_error_messages(0, RobotType.RS_robot, 0b101));
            // With no robot type, no messages are returned.
            Assert.Empty(Manager.Get_bit_error_messages("Motors", RobotType.None, 0b101));
            var table = Bit_error_messages_table;
            // With the table removed, the lookup by id gives an empty list. The table is put back
            // afterwards so later tests still have it.
            Bit_error_messages_table = null;
            Assert.Empty(Manager.Get_bit_error_messages(0, RobotType.RS_robot, 0b101));
            Bit_error_messages_table = table;
        }

        [Fact]
        public void Diagnostic_test_is_judged_and_only_full_runs_are_saved()
        {
            var test = new TestType { Test_id = 900 };
            test.Test_commands.Add(new TestCommand { ID = 1, Method = "Telemetry_send" });
            // Telemetry value 0 must lie within 0..50 for the run to pass. Lowering the maximum to
            // 20 below makes the run fail, so the value is between 21 and 50.
            test.Test_commands.Add(new TestCommand { ID = 2, Method = "Get_telemetry_result", Arguments = { 0 }, Min_limit = 0, Max_limit = 50 });
            test.Test_commands.Add(new TestCommand { ID = 3, Method = "Eeprom_param_get", Arguments = { 1 } });
            test.Test_commands.Add(new TestCommand { ID = 4, Method = "Bit_send", Arguments = { RobotAPI.BitTestType.Smart, 0 } });
            // Adding a second test with the same id replaces the first, as Find returns the later
            // object.
            Manager.Add_temp_test(new TestType { Test_id = 900 });
            Manager.Add_temp_test(test);
            Assert.Same(test, Tests_type_table.Find((t) => t.Test_id == 900));

            long bit_rows = (long)Query("SELECT COUNT(*) FROM BitResults");
            // Start_test returns a task, and waiting on it makes the run finish before the
            // database is read.
            Manager.Start_test(900).Wait();
            Assert.Equal(TestState.Finish_Success, Testing.Test_state);
            Assert.Equal("True", Query("SELECT Result FROM TestResults ORDER BY ID DESC LIMIT 1"));
            // The telemetry ack, the value, the EEPROM ack and the BIT's four outputs.
            Assert.Equal(7L, Query("SELECT COUNT(*) FROM CommandResults WHERE TestResultID = (SELECT MAX(ID) FROM TestResults)"));
            // A full run that includes a BIT command adds one BitResults row.
            Assert.Equal(bit_rows + 1, Query("SELECT COUNT(*) FROM BitResults"));
            Assert.True(Manager.Save_test_result(Testing.Get_test_result(), true));

            test.Test_commands[1].Max_limit = 20;
            Manager.Start_test(900).Wait();
            Assert.Equal(TestState.Finish_Fail, Testing.Test_state);

            object test_rows = Query("SELECT COUNT(*) FROM TestResults");
            // Runs started with a start argument leave the TestResults count where the failed full
            // run left it. Across that failed run and these two starts, one more BitResults row is
            // added.
            Manager.Start_test(900, 1).Wait();
            Manager.Start_test(900, 3, true).Wait();
            Assert.Equal(test_rows, Query("SELECT COUNT(*) FROM TestResults"));
            Assert.Equal(bit_rows + 2, Query("SELECT COUNT(*) FROM BitResults"));
        }

        [Fact]
        public void Operator_answer_or_cancel_decides_the_run()
        {
            var test = new TestType { Test_id = 901 };
            // The first command shows an operator message, and the outcome of the run depends on
            // the answer the handler gives when it sees that message.
            test.Test_commands.Add(new TestCommand { ID = 1, Method = "Test_update_message", Arguments = { "Put the robot on the stand" } });
            test.Test_commands.Add(new TestCommand { ID = 2, Method = "Telemetry_send" });
            Manager.Add_temp_test(test);
            var answers = new Action[] { () => Manager.User_response_ready(DialogsUserButton.Ok), () => Manager.User_response_ready(DialogsUserButton.Cancel), () => Manager.Cancel_diagnostic_process() };
            foreach (var answer in answers)
            {
                // The handler answers from inside the event while Start_test is still running.
                Action<object> handler = (e) => { if (((TestMessageEvent)e).Message == "Put the robot on the stand") answer(); };
                Manager.Event_published += handler;
                Manager.Start_test(901).Wait();
                Manager.Event_published -= handler;

                // Only the Ok button lets the run succeed. The Cancel button and a cancelled
                // process both end it as Canceled, with the latest TestResults row reading False.
                bool ok = answer == answers[0];
                Assert.Equal(ok ? TestState.Finish_Success : TestState.Canceled, Testing.Test_state);
                Assert.Equal(ok.ToString(), Query("SELECT Result FROM TestResults ORDER BY ID DESC LIMIT 1"));
            }
        }
    }
}
