/*
 * An event holding a list of parameter names and a list of parameter values. It keeps the lists it
 * is given by reference, so later changes to them show in the event.
 */
using System.Collections.Generic;

namespace Server.Events
{
    public class BitTestInputsEvent
    {
        public List<string> Param_names;
        public List<string> Param_values;

        public BitTestInputsEvent(List<string> param_names, List<string> param_values)
        {
            Param_names = param_names;
            Param_values = param_values;
        }
    }
}
