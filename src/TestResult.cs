/*
 * One recorded outcome of a test command: a returned value, or one indexed BIT output string.
 */
namespace Server
{
    public class TestResult
    {
        public int ID;
        public object Result_values;
    }
}
