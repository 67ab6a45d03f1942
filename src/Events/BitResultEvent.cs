/*
 * Published when a BIT result arrives, carrying the raw error bits, their messages and the robot's
 * output values.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class BitResultEvent
    {
        public int Bit_test_id;
        public long Bit_errors;
        public List<string> Error_messages;
        public List<string> Output_values;
    }
}
