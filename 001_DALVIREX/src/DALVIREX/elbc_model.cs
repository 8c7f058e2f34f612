/*
 * Plain data holders: elbc_mode pairs a mode name with its input names, and elbc_model pairs a
 * model name with its array of modes. ElbcChannel declares a model list, model and mode selectors,
 * control input selectors, a flag bit and two order settings, and has no behaviour here.
 */
namespace DALVIREX
{
    public partial class McsDevice
    {
        public class elbc_mode
        {
            public string ModeName;
            public string[] Inputs;

            public elbc_mode(string NewName, string[] NewInputs)
            {
                ModeName = NewName;
                Inputs = NewInputs;
            }
        }

        public class elbc_model
        {
            public string ModelName;
            public elbc_mode[] Modes;

            public elbc_model(string NewName, elbc_mode[] NewModes)
            {
                ModelName = NewName;
                Modes = NewModes;
            }
        }

        public partial class ElbcChannel:mcs_root
        {
            elbc_model[] models;
            public mcs_list_select Model;
            public mcs_list_select Mode;
            public mcs_input_select[] ctrl;

            public mcs_bit flag_pos;

            public UInt16Setting FlashOrder;
            public UInt16Setting DirectorOrder;


        }
    }
}
