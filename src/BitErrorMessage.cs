/*
 * One row of Bit_error_messages.json, the message for one error bit of a BIT test.
 */
namespace Server
{
    public class BitErrorMessage
    {
        public int robot_type;
        public int test_id;
        public int error_bit_number;
        public string message;
    }
}
