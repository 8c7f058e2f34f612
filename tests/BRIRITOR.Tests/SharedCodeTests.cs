/*
 * Calls two internal helpers of the program through reflection, found by type name in the frmBoot
 * assembly: an RSA-based encrypted JSON round trip and a text box colour setter.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using BRIRITOR;
using Xunit;

/// <summary>The program's own shared classes that no window reaches today.</summary>
public class SharedCodeTests
{
    static Type Class(string name)
    {
        return typeof(frmBoot).Assembly.GetType(name);
    }

    [Fact]
    public void Encrypted_json_keeps_any_text()
    {
        Type enc = Class("PostEnc.post_enc");
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
        {
            // Encrypts with the public key only and decrypts with the full key pair. encJsonToObj
            // is generic, so it is closed over string[] before the call.
            string json = (string)enc.GetMethod("objToEncJson").Invoke(null, new object[] { new[] { "Straße Ω" }, rsa.ToXmlString(false) });
            string[] back = (string[])enc.GetMethod("encJsonToObj").MakeGenericMethod(typeof(string[])).Invoke(null, new object[] { json, rsa.ToXmlString(true) });
            Assert.Equal("Straße Ω", back.Single());
        }
    }

    [Fact]
    public void A_text_box_takes_the_fore_colour_it_is_given()
    {
        using (TextBox tb = new TextBox())
        {
            // Of the two colours passed, the third argument, Yellow, must become the ForeColor.
            Class("ThreadSafe.ThreadSafeUi").GetMethod("SetCol", new[] { typeof(TextBox), typeof(Color), typeof(Color) })
                .Invoke(null, new object[] { tb, Color.Navy, Color.Yellow });
            Assert.Equal(Color.Yellow, tb.ForeColor);
        }
    }
}
