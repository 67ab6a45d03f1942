/*
 * One entry of Bit_input_params.json: the named integer inputs one robot type's BIT test takes.
 */
using System.Collections.Generic;

namespace Server
{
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
