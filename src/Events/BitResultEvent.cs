using System.Collections.Generic;

namespace Server.Events
{
    public class BitResultEvent
    {
        public int Bit_test_id;
        public long Bit_errors;
        public long Bit_warnings;
        public List<string> Error_messages;
        public List<string> Output_names;
        public List<string> Output_values;

        public BitResultEvent(int bit_test_id, long bit_errors, long bit_warnings, List<string> error_messages, List<string> output_names, List<string> output_values)
        {
            Bit_test_id = bit_test_id;
            Bit_errors = bit_errors;
            Bit_warnings = bit_warnings;
            Error_messages = error_messages;
            Output_names = output_names;
            Output_values = output_values;
        }
    }
}
