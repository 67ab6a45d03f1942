/*
 * Runs a diagnostic test from Tests_type_table on a worker task, calling Manager methods by name
 * through reflection, one command at a time. Test_canceled, waiting_for_user and
 * Wait_for_bit_result are plain static flags polled every 10 ms, and User_response_ready and
 * Bit_result_handler clear them from other threads. A command passes by its return value, or for
 * Bit_send by Bit_test_pass from the BIT handler. One failure makes the test Finish_Fail, but
 * later commands still run. The outcome is stored in Test_state, and the run's commands stay
 * available through Get_test_result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Server.Events;
using static Server.GlobalVariables;

namespace Server
{
    public static class Testing
    {
        /// <summary>
        /// Milliseconds a Bit_send command waits for the result; after that it uses Bit_test_pass
        /// as it stands, possibly from an earlier BIT.
        /// </summary>
        const int BIT_RESULT_WAIT_TIME = 10000;

        public static bool Test_canceled;
        /// <summary>
        /// Set from the latest BIT result; Run_command returns it for Bit_send.
        /// </summary>
        public static bool Bit_test_pass;
        // The end state of the test last run.
        public static TestState Test_state;

        static TestType last_test;
        /// <summary>
        /// True while a TestMessageEvent awaits User_response_ready, which holds back the next
        /// command.
        /// </summary>
        static bool waiting_for_user;
        /// <summary>
        /// Output values of the latest BIT result, recorded as the Bit_send command's results.
        /// </summary>
        static List<string> bit_output_values;

        // Runs the commands from index start_command (only that one with single_test).
        public static Task<TestState> Start_test(int test_id, int? start_command, bool single_test)
        {
            // Test_state is written inside the task, so it holds the new state once the task
            // completes and keeps the previous run's state until then.
            return Task.Run(() => Test_state = Run_test(test_id, start_command, single_test));
        }
        static TestState Run_test(int test_id, int? start_command, bool single_test)
        {
            Test_canceled = false;
            // If several tests share an id, Find returns the first.
            last_test = Tests_type_table.Find((t) => t.Test_id == test_id);
            if (last_test == null)
                return TestState.Test_not_found;

            List<TestCommand> commands = last_test.Test_commands;
            // Every command is reset, including ones outside the range that runs, so results from
            // an earlier run are cleared.
            foreach (var command in commands)
            {
                command.Command_performed = false;
                command.Test_Results = new List<TestResult>();
            }
            bool pass = true;
            // Example: with 5 commands and start_command 2, indices 2 to 4 run, or only 2 with
            // single_test; a start past the end runs none and reports Finish_Success.
            foreach (var command in commands.Skip(start_command ?? 0).Take(single_test ? 1 : commands.Count))
            {
                if (Test_canceled)
                    break;
                // &= keeps running later commands after a failure.
                pass &= Run_command(command);
                // A command that opened a user dialog holds the loop here, with no timeout, until
                // the user answers or the test is canceled.
                Wait_until(() => !waiting_for_user || Test_canceled, Timeout.Infinite);
            }
            // Canceled takes precedence over a failure, even when the cancel comes after the last
            // command.
            if (Test_canceled)
                return TestState.Canceled;
            return pass ? TestState.Finish_Success : TestState.Finish_Fail;
        }
        // A bool passes when true, a number within the limits, Bit_send when the BIT result does.
        static bool Run_command(TestCommand command)
        {
            try
            {
                // GetMethod finds a public method by exact name; an unknown or overloaded name
                // makes the lines below throw, and the catch counts that as a failure.
                MethodInfo method = typeof(Manager).GetMethod(command.Method);
                ParameterInfo[] parameters = method.GetParameters();
                List<object> arguments = new List<object>(command.Arguments);
                // The command's Device goes first for methods whose first parameter is a
                // TestDeviceType, so Arguments hold only the rest.
                if (parameters[0].ParameterType == typeof(TestDeviceType))
                    arguments.Insert(0, command.Device);
                // Missing trailing arguments take the parameter's default value, which is
                // DBNull.Value when it has none; IConvertible values are converted to the
                // parameter type, so a number read as a long can fill an int parameter.
                object[] call_arguments = parameters.Select((parameter, i) => i >= arguments.Count ? parameter.DefaultValue
                                                            : arguments[i] is IConvertible ? Convert.ChangeType(arguments[i], parameter.ParameterType) : arguments[i]).ToArray();

                bool is_bit = command.Method == "Bit_send";
                // Cleared for each command so an earlier BIT's outputs are not reused.
                bit_output_values = new List<string>();
                if (is_bit)
                    Wait_for_bit_result = true;
                // The method is static, so the target is null; exceptions it throws come wrapped
                // in TargetInvocationException and are logged as failures.
                object result = method.Invoke(null, call_arguments);
                command.Command_performed = true;

                if (is_bit)
                {
                    // Waits up to BIT_RESULT_WAIT_TIME, then records the outputs as TestResults
                    // numbered from 0.
                    Wait_until(() => !Wait_for_bit_result || Test_canceled, BIT_RESULT_WAIT_TIME);
                    command.Test_Results = bit_output_values.Select((output, i) => new TestResult { ID = i, Result_values = output }).ToList();
                    return Bit_test_pass;
                }
                if (result != null)
                    command.Test_Results.Add(new TestResult { Result_values = result });
                // Limits apply only to results boxed as long; with Max_limit 50, a result of 60
                // fails and 50 passes.
                if (result is long value)
                    return (command.Min_limit == null || value >= command.Min_limit) && (command.Max_limit == null || value <= command.Max_limit);
                // Null and non-bool results pass; a bool passes only when true.
                return !(result is bool passed) || passed;
            }
            catch (Exception e)
            {
                Manager.Catch_exception(e, "Run_command " + command.Method);
                return false;
            }
        }
        static void Wait_until(Func<bool> condition, int timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 10 ms; Timeout.Infinite (-1) waits only for the condition.
            while (!condition() && (timeout == Timeout.Infinite || watch.ElapsedMilliseconds < timeout))
                Thread.Sleep(10);
        }
        public static TestType Get_test_result()
        {
            return last_test;
        }

        public static Task Send_test_message_event(string message, string image_path, DialogsUserButton ok_button_text, DialogsUserButton cancel_button_text)
        {
            waiting_for_user = true;
            Manager.Publish(new TestMessageEvent { Message = message, Image_path = image_path, Ok_button = ok_button_text, Cancel_button = cancel_button_text });
            // waiting_for_user is set before publishing, so an answer that comes back quickly is
            // not overwritten; the task ends on the answer or on a cancel.
            return Task.Run(() => Wait_until(() => !waiting_for_user || Test_canceled, Timeout.Infinite));
        }
        public static void User_response_ready(DialogsUserButton user_selected_button)
        {
            // |= means a later Ok never undoes a cancel; Run_test clears Test_canceled at the
            // start of each run.
            Test_canceled |= user_selected_button == DialogsUserButton.Cancel;
            waiting_for_user = false;
        }

        public static void Bit_result_handler(int bit_test_id, List<string> output_names, List<string> output_values, long bit_errors, long bit_warnings, bool smart_test, string test_name, List<string> input_values, List<string> input_names)
        {
            // Messages and error bits are appended to the shared lists, which this method never
            // clears.
            GlobalVariables.Bit_errors_messages.AddRange(Manager.Get_bit_error_messages(bit_test_id, Robot_info.Robot_type, bit_errors));
            // Only bits 0 to 31 are checked; errors 0x5 add bits 0 and 2.
            for (int i = 0; i < 32; i++)
                if ((bit_errors & (1L << i)) != 0)
                    Bit_test_errors_bit.Add(i);
            Bit_test_pass = bit_errors == 0;
            bit_output_values = output_values;
            Manager.Publish(new BitResultEvent { Bit_test_id = bit_test_id, Bit_errors = bit_errors, Error_messages = GlobalVariables.Bit_errors_messages, Output_values = output_values });
            // Cleared last, after Bit_test_pass and the outputs are set, so the waiting
            // Run_command sees them complete.
            Wait_for_bit_result = false;
        }
        public static void Diagnostic_bit_result_handler(long bit_errors, long bit_warnings, bool smart_test, bool? pass)
        {
            // An explicit pass verdict overrides the error bits; null falls back to passing only
            // when there are no errors.
            Bit_test_pass = pass ?? bit_errors == 0;
        }
    }
}
