using System;
using System.Collections.Generic;

/// <summary>
/// Product table and reader of the system-information block of an image. The block starts with
/// the 8 magic bytes; the system version follows them, and the other fields stand at their
/// option-field numbers from the start of the block (app cust 9, app prod 10, major 13,
/// minor 14, time 15-22, date 23-33).
/// </summary>
public class sysinfo
{
    public class product_info
    {
        public byte Cust;
        public byte Prod;
        /// <summary>The product this one runs under; 0xFF means none.</summary>
        public byte HostCust = 0xFF;
        public byte HostProd = 0xFF;
        /// <summary>Flash range as offsets into the 0x80000 image, End inclusive.</summary>
        public uint Start;
        public uint End;
        public string Description = "";
    }

    public class build_info
    {
        public byte VerMajor;
        public byte VerMinor;
        public string Date;
        public string Time;
    }

    private readonly List<product_info> products = new List<product_info>
    {
        new product_info { Cust = 0x00, Prod = 0x16, Start = 0x00000, End = 0x03FFF, Description = "MCS-32 Boot" },
        new product_info { Cust = 0x00, Prod = 0x17, HostCust = 0x00, HostProd = 0x16, Start = 0x04000, End = 0x77FFF, Description = "MCS-32" },
        new product_info { Cust = 0x00, Prod = 0x78, Start = 0x00000, End = 0x03FFF, Description = "MCS-16 Boot" },
        new product_info { Cust = 0x00, Prod = 0x79, HostCust = 0x00, HostProd = 0x78, Start = 0x04000, End = 0x3FFFF, Description = "MCS-16" },
        new product_info { Cust = 0x00, Prod = 0xBA, Start = 0x00000, End = 0x01FFF, Description = "MCS-8 Boot" },
        new product_info { Cust = 0x00, Prod = 0xBB, HostCust = 0x00, HostProd = 0xBA, Start = 0x02000, End = 0x03FFF, Description = "MCS-8 Secondary Boot" },
        new product_info { Cust = 0x00, Prod = 0xB9, HostCust = 0x00, HostProd = 0xBB, Start = 0x04000, End = 0x1FFFF, Description = "MCS-8" },
    };

    public product_info get_prod(byte cust, byte prod)
    {
        return products.Find(p => p.Cust == cust && p.Prod == prod);
    }

    public static int LocateMagicNum(byte[] data, byte[] magic)
    {
        for (int i = 0; i <= data.Length - magic.Length; i++)
        {
            int j = 0;
            while (j < magic.Length && data[i + j] == magic[j]) j++;
            if (j == magic.Length) return i;
        }
        return -1;
    }

    public static void get_id_from_sysinfo(byte[] data, int si, out byte sys_ver, out byte app_cust, out byte app_prod)
    {
        sys_ver = data[si + 8];
        app_cust = data[si + 9];
        app_prod = data[si + 10];
    }

    public static build_info bi_from_sysinfo(byte[] data, int si)
    {
        build_info bi = new build_info();
        bi.VerMajor = data[si + 13];
        bi.VerMinor = data[si + 14];
        bi.Time = System.Text.Encoding.ASCII.GetString(data, si + 15, 8);
        bi.Date = System.Text.Encoding.ASCII.GetString(data, si + 23, 11);
        return bi;
    }
}
