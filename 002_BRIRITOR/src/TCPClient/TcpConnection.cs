/*
 * Client side of a framed TCP link: it connects asynchronously, keeps one read pending at a time,
 * and appends received bytes to a buffer that PacketCodec.rx_search scans for complete frames.
 * Each decoded frame is raised through the Received event with its frame number in byte 0, while
 * outgoing data is wrapped by PacketCodec.SendPacket and written synchronously. Status text,
 * received data and closure are reported through events, and those raised from the connect and
 * read callbacks run on the thread where the socket operation completes, not on the UI thread.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace TCPClient
{
    class TcpConnection
    {
        public delegate void delStatus(string Text);
        public event delStatus StatusMessage;
        public delegate void delDataHandler(byte[] Data);
        public event delDataHandler Received;
        public delegate void delClientClosed();
        public event delClientClosed ClientClosed;

        private int Port;
        private string Address;
        /// <summary>
        /// Frame number for the next outgoing packet; SendPacket increments it through the ref
        /// argument, wrapping from 255 to 0.
        /// </summary>
        private byte TxFrame;
        /// <summary>
        /// Frame number of the last delivered packet; -1 never equals a byte value, so the first
        /// frame after connecting always passes.
        /// </summary>
        private int LastFrame;

        public TcpClient tcpClient;
        /// <summary>
        /// Bytes received but not yet consumed as a complete frame; a partial frame waits here
        /// until the rest arrives.
        /// </summary>
        private List<byte> rxd;

        protected virtual void OnStatMsg(string Text)
        {
            if (StatusMessage != null)
                StatusMessage(Text);
        }

        protected virtual void OnDataReceived(byte[] Data)
        {
            if (Received != null)
                Received(Data);
        }

        protected virtual void OnClientClosed()
        {
            if (ClientClosed != null)
                ClientClosed();
        }

        public TcpConnection()
        {
            rxd = new List<byte>();
            rxd.Clear();
            TxFrame = 0;
        }

        public void ASyncConnectToServer(string IPAddress, int PortNum, int TxTimeOut, int RxTimeOut)
        {
            Port = PortNum;
            Address = IPAddress;
            try
            {
                OnStatMsg("Opening Connection to Server...");
                tcpClient = new TcpClient(AddressFamily.InterNetwork);
                tcpClient.SendTimeout = TxTimeOut;
                tcpClient.ReceiveTimeout = RxTimeOut;
                tcpClient.BeginConnect(Address, Port, new AsyncCallback(ConnectCallback), tcpClient);
                // Resets duplicate filtering for the new connection.
                LastFrame = -1;
            }
            catch (Exception ex)
            {
                OnStatMsg("Connect Error (1): " + ex.Message);
            }
        }

        private void ConnectCallback(IAsyncResult AR)
        {
            TcpClient tcp = (TcpClient)AR.AsyncState;
            // Connected is checked instead of completing the connect call; a failed attempt only
            // reports status and does not raise ClientClosed.
            if (tcp.Connected)
            {
                try
                {
                    NetworkStream s = tcp.GetStream();
                    // This buffer is passed on as AsyncState and reused by every later read.
                    byte[] Data = new byte[tcp.ReceiveBufferSize];
                    s.BeginRead(Data, 0, Data.Length, new AsyncCallback(ReadCallback), Data);
                    OnStatMsg("... Connection Attempt Complete");
                }
                catch (Exception ex)
                {
                    OnStatMsg("Connect Error (2): " + ex.Message);
                    OnClientClosed();
                }
            }
            else
            {
                OnStatMsg("Connection Failed");
            }
        }

        private void ReadCallback(IAsyncResult result) //received data
        {
            NetworkStream NS;

            try
            {
                NS = tcpClient.GetStream();
            }
            catch (Exception)
            {
                return;
            }

            int Received;
            try
            {
                // A read error is handled like a zero-byte read, meaning the peer has closed.
                Received = NS.EndRead(result);
            }
            catch
            {
                Received = 0;
            }

            if (Received == 0)
            {
                // ClientClosed fires before the stream and client are closed; errors while closing
                // are ignored and no new read is started.
                OnClientClosed();
                try
                {
                    tcpClient.GetStream().Close();
                }
                catch (Exception)
                {
                    ;
                }
                try
                {
                    tcpClient.Close();
                }
                catch (Exception)
                {
                    ;
                }
            }
            else
            {
                byte[] buffer = (byte[])result.AsyncState;

                for (int i = 0; i < Received; i++)
                    rxd.Add(buffer[i]);

                // rx_search removes consumed and unmatched bytes from rxd and returns null when no
                // full frame is available, so this loop drains every complete frame now buffered.
                byte[] resp_buffer = TCPPacket.PacketCodec.rx_search(ref rxd);
                while (resp_buffer != null)
                {
                    // SendPacket transmits each frame several times in a row, so consecutive
                    // copies with the same frame number are delivered once; three copies of frame
                    // 7 raise Received a single time.
                    if (LastFrame != resp_buffer[0])
                    {
                        LastFrame = resp_buffer[0];
                        OnDataReceived(resp_buffer);
                    }
                    resp_buffer = TCPPacket.PacketCodec.rx_search(ref rxd);
                }
                try
                {
                    // Re-arming the read with the same buffer keeps exactly one receive pending.
                    NS.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReadCallback), buffer);
                }
                catch (Exception)
                {
                    ;
                }
            }
        }

        public void Send(byte[] data)
        {
            // Two 0xFF pad bytes on each side and Resend 2, so the frame goes out three times back
            // to back; 10 data bytes give 2 + 19 + 2 = 23 bytes per copy, 69 in total.
            byte[] packet = TCPPacket.PacketCodec.SendPacket(data, 2, 2, ref TxFrame);
            try
            {
                NetworkStream NS = tcpClient.GetStream();
                if (NS.CanWrite)
                {
                    NS.Write(packet, 0, packet.Length);
                }
                else
                {
                    OnStatMsg("You can not write data to this stream");
                }
            }
            catch (Exception ex)
            {
                OnStatMsg("Error: " + ex.Message);
            }
        }

        public void Close()
        {
            try
            {
                tcpClient.GetStream().Close();
                tcpClient.Close();
            }
            catch (Exception ex)
            {
                OnStatMsg("Error: " + ex.Message);
            }
        }
    }
}
