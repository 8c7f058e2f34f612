/*
 * Models a CAN library as a tree: a can_library holds flag and make definitions plus connection
 * points, and each canlib_conpoint keeps its own list of canlib_const entries and points back to
 * its library. A canlib_const with no name of its own borrows one from the library's flags list by
 * matching ID, so its Owner must be set before Name is read. a_node_helper pairs a click handler
 * with an enabled test and an index.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;

namespace canlib
{
    public class canlib_const 
    {
        private string _name;
        public byte ID;
        public string Name
        {
            get
            {
                // When no name was stored, the name comes from the owning library's flags list
                // instead; for example, an entry with ID 5 and a library flag with ID 5 returns
                // that flag's name. It returns null if the connection point has no library or no
                // flag matches.
                if (_name == null)
                {
                    if (Owner.Owner != null)
                    {
                        canlib_const global_def = Owner.Owner.flags.Find
                        (
                            delegate (canlib_const c)
                            {
                                // List.Find returns the first match, so if several flags share an
                                // ID, only the earliest one supplies the name.
                                return (c.ID == ID);
                            }
                        );

                        if (global_def == null)
                            return null;

                        return global_def.Name;

                    }

                    return null;
                }
                else
                    return _name; 
            }
            set { _name = value; }
        }
        public string Notes;
        public string Units;
        public bool FD;
        public bool STD;
        
        public long Stamp;
        public canlib_conpoint Owner;
    
        public canlib_const(canlib_conpoint theOwner,byte anID, string aName, string aNote, string aUnit, bool isFD, bool isSTD)
        {
            FD = isFD;
            STD = isSTD;
            ID = anID;
            // A null aName leaves _name null, which makes Name use the lookup by ID each time it
            // is read.
            Name = aName;
            Notes = aNote;
            Units = aUnit;
            Stamp = 0;
            Owner = theOwner;
        }

        /// <summary>
        /// The same as the first constructor, except that Stamp is taken from aStamp instead of
        /// being set to 0.
        /// </summary>
        public canlib_const(canlib_conpoint theOwner, byte anID, string aName, string aNote, string aUnit, bool isFD, bool isSTD, long aStamp)
        {
            FD = isFD;
            STD = isSTD;
            ID = anID;
            Name = aName;
            Notes = aNote;
            Units = aUnit;
            Stamp = aStamp;
            Owner = theOwner;
        }
    }

    public class canlib_conpoint
    {
        public int ID;
        public string Name;
        public byte Make;
        public string Details;
        public byte[] Bin;
        public can_library Owner;
        public long mru;
        public bool FD_CAN;
        public bool STD_CAN;
        public List<canlib_const> Functions;

        public canlib_conpoint(can_library theOwner, byte aMake, int anID, string aName, string someDetail, byte[] BinData)
        {
            ID = anID;
            Name = aName;
            Make = aMake;
            Details = someDetail;
            Bin = BinData;
            Owner = theOwner;
            Functions = new List<canlib_const>();
        }
    }
}

namespace DALVIREX
{
    using canlib;

    public class can_library
    {
        public int[][] make_idx;
        /// <summary>
        /// canlib_const.Name searches this list as the shared name table for entries that have no
        /// name of their own.
        /// </summary>
        public List<canlib_const> flags = new List<canlib_const>();
        public List<canlib_const> makes = new List<canlib_const>();
        public List<canlib_conpoint> conpoints = new List<canlib_conpoint>();
        public string stamp;

        public can_library()
        {
        }
    }

    public class a_node_helper
    {
        public node_click Click;
        public mcs_bool_func Enabled;
        public int index;

        public a_node_helper(node_click ClickFunc, mcs_bool_func BoolFunc, int Index)
        {
            Click = ClickFunc;
            Enabled = BoolFunc;
            index = Index;
        }
    }
} // namespace DALVIREX
