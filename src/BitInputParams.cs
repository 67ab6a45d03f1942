using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// One entry of Bit_input_params_table: the input parameters of a BIT test of a robot type.
    /// </summary>
    public class BitInputParams
    {
        public int robot_type;
        public int test_id;
        public List<BitInputParam> input_params;

        public class BitInputParam
        {
            public string param_name;
            public long param_value;
        }
    }
}
