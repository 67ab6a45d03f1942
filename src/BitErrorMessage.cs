namespace Server
{
    /// <summary>
    /// One entry of Bit_error_messages_table: the message of one error bit of a BIT test.
    /// </summary>
    public class BitErrorMessage
    {
        public int robot_type;
        public int test_id;
        public int error_bit_number;
        public string message;
    }
}
