/*
 * Fakes the device end of frmBoot's serial link and holds the helpers the frmBoot tests share. A
 * new Bootloader hooks the form's SerialPacket so that each packet the program transmits goes
 * first to the original sender, and is then recorded and answered. Answers are framed in Reply and
 * queued, and a background thread feeds them into rx_data and rx_search. Image writes an eHex text
 * file to a temporary path. Open resets frmBoot's static sequence field before it builds a form.
 * Dispose ends the feeder thread's loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BRIRITOR;

/// <summary>
/// Plays the bootloader of a device for frmBoot: answers each packet the program sends by
/// feeding its reply frames into SerialPacket's receive path, from a thread of its own as the
/// serial port would.
/// </summary>
public sealed class Bootloader : IDisposable
{
    /// <summary>
    /// Customer and product bytes put into the reply to command 0x22; the refusal test sets
    /// BootProd to 0x78 so the program rejects the device.
    /// </summary>
    public byte BootCust = 0x00, BootProd = 0x16;
    /// <summary>
    /// When true, packets are still recorded in Received but none is answered, so the program sees
    /// no reply at all.
    /// </summary>
    public bool Silent;
    /// <summary>
    /// Every packet the program sent, in order. It is guarded by locking the list itself, because
    /// Answer runs on whichever thread calls TxPacket while the test reads it through Sent.
    /// </summary>
    public readonly List<byte[]> Received = new List<byte[]>();
    /// <summary>
    /// The RTS line state at each 0x22 request; it is filled only when Silent is false.
    /// </summary>
    public readonly List<bool> RtsAtRequest = new List<bool>();
    private readonly SerialPacket pkt;
    /// <summary>
    /// The queue between Answer and the feeder thread; CompleteAdding in Dispose ends that thread's
    /// loop once the queue is drained.
    /// </summary>
    private readonly BlockingCollection<byte[]> replies = new BlockingCollection<byte[]>();
    /// <summary>
    /// Frame counter written into each reply; as a byte it wraps from 255 to 0.
    /// </summary>
    private byte frame;

    public Bootloader(frmBoot boot)
    {
        pkt = boot.pkt;
        // The current sender is captured before it is replaced, so the replacement still transmits
        // and only then answers.
        SerialPacket.pkt_data sent = pkt.TxPacket;
        pkt.TxPacket = d => { sent(d); Answer(d); };
        // Replies come from this thread rather than from inside Answer, so the program receives
        // them asynchronously instead of inside its own send call. As a background thread it does
        // not keep the process alive.
        new Thread(() =>
        {
            foreach (byte[] reply in replies.GetConsumingEnumerable())
            {
                pkt.rx_data.AddRange(reply);
                pkt.rx_search();
            }
        }) { IsBackground = true }.Start();
    }

    private void Answer(byte[] d)
    {
        lock (Received) Received.Add(d);
        if (Silent) return;
        // The first byte of the packet picks the answer; any other command byte gets no reply.
        switch (d[0])
        {
            case 0x22:
                RtsAtRequest.Add(pkt.Port.RtsEnable);
                // Payload order: 0x2E, 5, BootCust, BootProd, 19 ASCII characters, 30 zero bytes,
                // the bytes 1 to 12, then the 32-bit serial 4711. The upload test finds
                // 0102030405060708090A0B0C and 4711 in the history line.
                Reply(new byte[] { 0x2E, 5, BootCust, BootProd }, Encoding.ASCII.GetBytes("12:00:00Jan 01 2026"),
                      new byte[30], Enumerable.Range(1, 12).Select(i => (byte)i).ToArray(), BitConverter.GetBytes(4711u));
                break;
            case 0x25: Reply(new byte[] { 0x26 }); break;
            case 0x27:
                // Echoes request bytes 1 to 4 after 0x1F, then sends 0x28 as a separate, second
                // frame.
                Reply(new byte[] { 0x1F }, d.Skip(1).Take(4).ToArray());
                Reply(new byte[] { 0x28 });
                break;
            // Echoes request bytes 2 to 5, the block address the tests read with ToUInt32(b, 2),
            // after 0x21 and 2.
            case 0x20: Reply(new byte[] { 0x21, 2 }, d.Skip(2).Take(4).ToArray()); break;
        }
    }

    private void Reply(params byte[][] parts)
    {
        byte[] payload = parts.SelectMany(p => p).ToArray();
        // The length field is the whole frame, little-endian. The 9 counts the start byte, the
        // counter, the two length bytes, the two header CRC bytes, the two trailing CRC bytes and
        // the 0x03 end byte. Example: the one-byte reply 0x26 gives length 10 and a 10-byte frame.
        List<byte> f = new List<byte> { 0x02, frame++, (byte)(payload.Length + 9), (byte)((payload.Length + 9) >> 8) };
        ushort crc = 0;
        // The header CRC covers only the counter and the length (indices 1 to 3); the 0x02 start
        // byte is never part of either CRC.
        for (int i = 1; i < 4; i++) crc = pkt.crc_ccitt_update(crc, f[i]);
        f.Add((byte)crc); f.Add((byte)(crc >> 8));
        f.AddRange(payload);
        crc = 0;
        // The trailing CRC restarts from zero and runs from the counter to the end of the payload,
        // so it includes the header CRC appended above.
        for (int i = 1; i < f.Count; i++) crc = pkt.crc_ccitt_update(crc, f[i]);
        f.Add((byte)crc); f.Add((byte)(crc >> 8)); f.Add(0x03);
        replies.Add(f.ToArray());
    }

    public byte[][] Sent(byte command)
    {
        // Copies the matching packets under the lock, so the returned array does not change while
        // the test inspects it.
        lock (Received) return Received.Where(d => d[0] == command).ToArray();
    }

    public void Dispose()
    {
        replies.CompleteAdding();
    }

    /// <summary>
    /// An eHex file: the option lines, then 20 encrypted lines at 0x4000 and one plain line.
    /// A SysVer below 2 puts a system-information block into the plain lines instead.
    /// </summary>
    public static string Image(byte sysver = 2, byte cust = 0, byte prod = 0x17, string extra = "")
    {
        StringBuilder sb = new StringBuilder("; test image\n\n");
        // Option lines give the address as eight hex digits and one byte as two.
        Action<uint, byte> opt = (a, v) => sb.AppendFormat("[O] {0:X8} : {1:X2}\n", a, v);
        Action<string, uint, byte[]> line = (tag, a, b) =>
            sb.AppendFormat("{0} {1:X8} : {2}\n", tag, a, string.Join(" ", b.Select(x => x.ToString("X2"))));
        byte[] text = Encoding.ASCII.GetBytes("09:30:00Mar 14 2026");
        if (sysver >= 2)
        {
            // Sets option bytes 0x04 SysVer, 0x09 customer and 0x0A product. Bytes 0x0D and 0x0E
            // give the version that the load test sees as 1V2. The 19 text characters go at 0x0F
            // to 0x21.
            opt(0x04, sysver); opt(0x09, cust); opt(0x0A, prod); opt(0x0B, 0); opt(0x0C, 0x16); opt(0x0D, 1); opt(0x0E, 2);
            for (uint i = 0; i < 19; i++) opt(0x0F + i, text[i]);
        }
        else
        {
            // 48 bytes fill exactly three 16-byte lines at 0x3000, 0x3010 and 0x3020. SysVer,
            // customer and product sit at offsets 8 to 10, the version at 13 and 14 (3V4 in the
            // load test), and the text at 15 to 33.
            byte[] block = new byte[48];
            new byte[] { 0x80, 1, 0x40, 2, 0x20, 4, 0x10, 8, sysver, cust, prod, 0, 0x16, 3, 4 }.CopyTo(block, 0);
            text.CopyTo(block, 15);
            for (int i = 0; i < 3; i++) line("[L]", 0x3000 + (uint)i * 16, block.Skip(i * 16).Take(16).ToArray());
        }
        // Writes 20 lines from 0x4000 to 0x4130, 320 bytes in all. Each byte is the low byte of
        // its own address, so the line at 0x4100 begins with 0x00.
        for (uint a = 0x4000; a < 0x4140; a += 16)
            line("[E]", a, Enumerable.Range(0, 16).Select(i => (byte)(a + i)).ToArray());
        line("[L]", 0x5000, new byte[16]);
        // extra is appended unchanged after every generated line, so a test can add a line that
        // the loader must reject.
        sb.Append(extra);
        string path = Path.GetTempFileName();
        File.WriteAllText(path, sb.ToString());
        return path;
    }

    /// <summary>frmBoot as the login opens it, on port -P0 (./com0, a link to /dev/ttyS0).</summary>
    public static frmBoot Open(params string[] args)
    {
        // Creates ./com0 with ln when it is missing; WaitForExit makes sure the link exists before
        // the form starts.
        if (!File.Exists("com0"))
            System.Diagnostics.Process.Start("ln", "-sf /dev/ttyS0 com0").WaitForExit();
        // The sequence state is static: a run that an earlier test left aborted is cleared.
        Sequence(0);
        return new frmBoot(args);
    }

    /// <summary>Sets frmBoot's static sequence state (0 idle, 1 open_serial).</summary>
    public static void Sequence(int state)
    {
        // prog_seq is private and static, so reflection sets it with a null target.
        typeof(frmBoot).GetField("prog_seq", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, state);
    }

    public static string Log(frmBoot boot)
    {
        return Dialogs.Find<RichTextBox>(boot, "rtb1").Text;
    }

    public static string History()
    {
        // Reads the history file under local application data; it returns an empty string when the
        // file does not exist yet.
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALLATRO", "AppLoader", "History.csv");
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }
}
