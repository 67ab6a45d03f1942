using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// A diagnostic test: its commands run in list order.
    /// </summary>
    public class TestType
    {
        public int Test_id;
        public double Ambient_temperature;
        public double Battery_voltage;
        public List<TestCommand> Test_commands = new List<TestCommand>();
    }
}
