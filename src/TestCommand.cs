using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// One step of a diagnostic test: the Manager method it calls with its arguments after the
    /// device. A number it returns passes within Min_limit and Max_limit (null: no limit).
    /// </summary>
    public class TestCommand
    {
        public int ID;
        public TestDeviceType Device = new TestDeviceType();
        public string Method;
        public List<object> Arguments = new List<object>();
        public double? Min_limit;
        public double? Max_limit;
        public bool Command_performed;
        public List<TestResult> Test_Results = new List<TestResult>();
    }
}
