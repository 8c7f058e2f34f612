/*
 * Describes MCS input flags. vciName is a fixed table of input names, where an input's number is
 * its index. mcsflag holds a description, a short label and an enable state that can be allocated
 * only once. flag_type pairs a description with an mcs_bit.
 */
using System.Windows.Forms;

namespace DALVIREX
{
    public class mcsflag
    {
        private string Short;
        private string Text;
        private bool Alloc;
        private bool Enabled;

        /// <summary>
        /// The table has 38 names, indices 0 to 37, and the trailing comments mark every fifth
        /// index. Inserting a name shifts every later index.
        /// </summary>
        public static readonly string[] vciName=new string[]
        {
            "Ignition" , //0
            "SideLight",
            "Tailgate" ,
            "Clutch"   ,
            "Footbrake",
            "Driver Door" , //5
            "Horn"        ,
            "Handbrake"   ,
            "Wipers"      ,
            "Reverse"     ,
            "Passenger Door" , //10
            "OS Rear Door"   ,
            "NS Rear Door"   ,
            "Left Indicator" ,
            "Right Indicator",
            "Dipped Lights"  , //15
            "Rear Fog Lights" ,
            "Beam Lights" ,
            "Crank" ,
            "Engine Run",
            "Front Fog Lights" , //20
            "Bonnet" ,
            "Driver Seatbelt",
            "Hazard Lights" ,
            "Steering Stalk Up" ,
            "Steering Stalk Down" , //25
            "CAN Active"    ,
            "FOB Lock"      ,
            "FOB Unlock"    ,
            "Telephone Button" ,
            "PTT Button" , //30
            "Mode Button" ,
            "Passenger Seatbelt",
            "Rear OS Seatbelt",
            "Rear Mid Seatbelt",
            "Rear NS Seatbelt", //35
            "Auto: Park" ,
            "Auto: Lights"
        };

        /// <summary>
        /// Starts unallocated with placeholder text, so Allocate can set real values once.
        /// </summary>
        public mcsflag()
        {
            Text = "Description";
            Short = "Desc";
            Alloc = false;
            Enabled = false;
        }

        /// <summary>
        /// The first call stores all three values and marks the flag allocated; any later call
        /// throws and names the current description.
        /// </summary>
        public void Allocate(string NewDescription, string NewShort, bool EnableState)
        {
            if (Alloc)
            {
                // A second Allocate leaves the first allocation unchanged and tells the caller.
                throw new System.Exception("Error: Resource Already Allocated: " + Text);
            }
            Alloc = true;
            Text = NewDescription;
            Short = NewShort;
            Enabled = EnableState;
        }
    }

    internal struct flag_type
    {
        public string desc;
        public mcs_bit bit;

        public flag_type(string Desc, mcs_bit Bit)
        {
            bit = Bit;
            desc = Desc;
        }
    }

}
