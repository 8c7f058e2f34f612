/*
 * Wraps an object in a JSON envelope using hybrid encryption: the object is serialized to UTF-8
 * JSON and encrypted with a fresh Triple DES key and IV, and that key and IV are themselves
 * encrypted with an RSA public key given as XML. encJsonToObj reverses the steps with the matching
 * RSA private key, recovers the Triple DES key and IV, then decrypts and deserializes into T. Both
 * directions rely on the providers' default cipher mode and padding, so these must match on each
 * end.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using System.Security.Cryptography;

namespace PostEnc
{
    class post_enc
    {
        [Serializable]
        private class pEncData
        {
            public string EncryptedKey;  //Encrypted Key
            public string EncryptedData;  //encrypted data
        }

        public static string objToEncJson(object obj, string publicKey)
        {
            pEncData packet = new pEncData();

            // A new provider generates a random key and IV, so each call encrypts with different
            // secrets.
            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                // The key length is stored in a single byte ahead of the key, so both lengths are
                // kept within what one byte can hold.
                if (tdes.Key.Length > 250) throw new Exception();
                if (tdes.IV.Length > 250) throw new Exception();
                // Layout is one length byte, then the key, then the IV; with the default 24-byte
                // key and 8-byte IV this is 1 + 24 + 8 = 33 bytes.
                byte[] tdes_packet = new byte[1 + tdes.Key.Length + tdes.IV.Length];
                int i = 0;

                tdes_packet[i++] = (byte)tdes.Key.Length;
                for (int j = 0; j < tdes.Key.Length; j++)
                    tdes_packet[i++] = tdes.Key[j];

                for (int j = 0; j < tdes.IV.Length; j++)
                    tdes_packet[i++] = tdes.IV[j];


                RSACryptoServiceProvider pubRSA = new RSACryptoServiceProvider();
                pubRSA.FromXmlString(publicKey);
                // The false argument selects PKCS#1 v1.5 padding rather than OAEP; decryption
                // passes the same flag.
                packet.EncryptedKey = Convert.ToBase64String(pubRSA.Encrypt(tdes_packet, false));
                pubRSA.Dispose();

                packet.EncryptedData = Convert.ToBase64String(Transform(ObjectToByteArray(obj), tdes.CreateEncryptor()));
            }

            return ((new JavaScriptSerializer()).Serialize(packet));
        }

        public static T encJsonToObj<T>(string jsonString, string PrivateKey)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            pEncData packet = js.Deserialize<pEncData>(jsonString);

            byte[] encrypted_packet = System.Convert.FromBase64String(packet.EncryptedKey);
            byte[] encrypted_data = System.Convert.FromBase64String(packet.EncryptedData);

            RSACryptoServiceProvider privRSA = new RSACryptoServiceProvider();
            privRSA.FromXmlString(PrivateKey);
            byte[] clear_packet = privRSA.Decrypt(encrypted_packet, false);
            privRSA.Dispose();

            // The first byte gives the key length and the IV takes the remainder: for a 33-byte
            // packet starting with 24, the key is bytes 1 to 24 and the IV is 33 - 24 - 1 = 8
            // bytes.
            byte[] key = new byte[clear_packet[0]];
            byte[] vi = new byte[clear_packet.Length - clear_packet[0] - 1];

            int i = 1;
            for (int j = 0; j < key.Length; j++)
                key[j] = clear_packet[i++];

            for (int j = 0; j < vi.Length; j++)
                vi[j] = clear_packet[i++];


            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
                return(ByteArrayToObject<T>(Transform(encrypted_data, tdes.CreateDecryptor(key, vi))));
        }

        private static byte[] Transform(byte[] input, ICryptoTransform CryptoTransform)
        {
            // create stream
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            // create crypto stream using the CryptoTransform (ICryptoTransform) passed to the function
            CryptoStream cryptStream = new CryptoStream(memStream, CryptoTransform, CryptoStreamMode.Write);
            // write the output to the buffer
            cryptStream.Write(input, 0, input.Length);
            // FlushFinalBlock writes the last padded block; without it the output would be short
            // and decryption would fail.
            cryptStream.FlushFinalBlock();
            // position and reset
            memStream.Position = 0;

            // readback and return value
            byte[] ret = memStream.ToArray();
            memStream.Close();
            cryptStream.Close();
            return ret;
        }

        private static byte[] ObjectToByteArray(Object obj)
        {
            if (obj == null)
                return null;
            JavaScriptSerializer oSerializer = new JavaScriptSerializer();
            return System.Text.Encoding.UTF8.GetBytes(oSerializer.Serialize(obj));
        }

        private static T ByteArrayToObject<T>(byte[] arrBytes)
        {
            string json1 = System.Text.Encoding.UTF8.GetString(arrBytes);
            JavaScriptSerializer js = new JavaScriptSerializer();

            return (js.Deserialize<T>(json1));
        }
    }
}
