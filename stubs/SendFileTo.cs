// Stand-in for the Windows mail client (MAPI), a host that is not rebuilt here. The message
// the program would hand to the mail client is written to the folder DALVIREX-outbox in the
// temporary folder instead.
using System;
using System.IO;

namespace SendFileTo
{
    public class MAPI
    {
        public void SendMailPopup(string subject, string body)
        {
            string outbox = Path.Combine(Path.GetTempPath(), "DALVIREX-outbox");
            Directory.CreateDirectory(outbox);
            File.WriteAllText(Path.Combine(outbox, DateTime.Now.Ticks + ".txt"), "Subject: " + subject + "\n\n" + body);
        }
    }
}
