/*
 * Groups a tone list selector with an optional "Manual Start" input selector. The tone node is
 * added under aParent, and the manual-start node, when requested, becomes its child.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DALVIREX
{
    partial class McsDevice
    {
        public class mcs_tone_select
        {
            private McsDevice parent;

            public mcs_input_select activate;

            public mcs_list_select tone;

            public mcs_tone_select(McsDevice Parent, mcsTreeNode aParent, string NewDesc,  List<selectItems> mcsTones, bool ManualStart, mcs_bool_func ownerEnable,int PosIndex)
            {
                parent = Parent;

                tone = new mcs_list_select(NewDesc, mcsTones,21,PosIndex);
                aParent.Nodes.Add(tone.Node);

                if (ManualStart)
                {

                    // Both nodes use image 21; the manual-start selector always gets position
                    // index 0.
                    activate = new mcs_input_select(Parent, "Manual Start", 21, ownerEnable,0);
                    tone.Node.Nodes.Add(activate.Node);
                }
            }
        }
    }
}
