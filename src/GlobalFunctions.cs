namespace Server
{
    public static class GlobalFunctions
    {
        /// <summary>
        /// The low byte of the sum of the first length - 1 bytes: the frame without its checksum.
        /// </summary>
        public static byte Check_sum(byte[] packet, byte length)
        {
            int sum = 0;
            for (int i = 0; i < length - 1; i++)
                sum += packet[i];
            return (byte)sum;
        }
    }
}
