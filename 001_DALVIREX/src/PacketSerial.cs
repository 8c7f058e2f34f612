/*
 * Frames byte payloads for a serial link and recovers them from the incoming byte stream.
 * SendFrame wraps data as FF FF, 0x02, a frame counter, a 16-bit length, a header CRC, the
 * payload, a whole-frame CRC and 0x03. Incoming bytes collect in rx_data in the port's
 * DataReceived handler, and rx_search, a two-stage parser that keeps rx_stage and rx_length
 * between calls, hands each validated payload to PacketHandler. comm_list and comm_list_MouseMove
 * fill a ListBox with port names and show the matching description as a tooltip, linked by index
 * through tipList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;

using SerialNotifier;

public class PacketSerial
{
  /// <summary>
  /// Frame counter sent in each outgoing frame; being a byte it wraps from 255 to 0.
  /// </summary>
  byte tx_frame;
  /// <summary>
  /// Parser state kept between rx_search calls: 0 while hunting for a valid header, 1 while waiting
  /// for the rest of a frame whose length is in rx_length.
  /// </summary>
  ushort rx_stage;
  /// <summary>
  /// Total frame length from the 0x02 through the 0x03, read from a validated header.
  /// </summary>
  ushort rx_length;
  /// <summary>
  /// Index of the entry last hovered, so the tooltip is only reset when the pointer reaches another
  /// entry; -1 means none yet.
  /// </summary>
  int last_index = -1;

  public delegate void rx_handler(byte[] pkt);

  public List<byte> rx_data;
  public byte rx_frame;
  /// <summary>
  /// Port descriptions in the same order as the ListBox items added by comm_list, so an item index
  /// also indexes this list.
  /// </summary>
  public ArrayList tipList;

  public rx_handler PacketHandler; // this is the delegate that can be connected called when a packet is received

  ToolTip aTip;

  public SerialPort Port;
  public bool sp1_PortOpen
  {
    get { return Port.IsOpen; }
  }
  public string LastUsedPort = "";

  //-----------------------------//
  public PacketSerial()
  {
    tx_frame = 0;
    rx_stage = 0;
    rx_data = new List<byte>();
    tipList = new ArrayList();
    aTip = new ToolTip();
    Port = new SerialPort();
    // DataReceived is raised off the UI thread, so rx_search and PacketHandler run there too.
    Port.DataReceived += new SerialDataReceivedEventHandler(sp1_rx);
  }

  //-----------------------------//
  void sp1_rx(object sender, SerialDataReceivedEventArgs e)
  {
    // Drain every available byte before parsing so one rx_search pass sees as much of the frame as
    // has arrived.
    while (Port.BytesToRead > 0)
    {
      rx_data.Add((byte)Port.ReadByte());
    }
    rx_search();
  }

  //-----------------------------//
  public void close_sp1()
  {
    if (Port.IsOpen)
    {
      try { Port.Close(); }
      catch { }
    }
  }

  //-----------------------------//
  public static UInt16 crc_ccitt_update(UInt16 crc, byte data)
  {
    // Folds one byte into the running CRC without a table; starting from 0 and feeding bytes
    // followed by their CRC, low byte then high byte, yields 0, which rx_search uses as its check.
    data ^= (byte)crc;

    data ^= (byte)(data << 4);
    return (UInt16)(((data << 8) | ((byte)(crc >> 8))) ^ (byte)(data >> 4) ^ (data << 3));
  }

  //-----------------------------//
  public void comm_list_MouseMove(object sender, MouseEventArgs e)
  {
    string aText = "";
    int current_index = ((ListBox)sender).IndexFromPoint(e.Location);
    if (current_index != last_index)
    {
      last_index = current_index;

      // The bounds check skips positions with no item under the pointer and items without a cached
      // description.
      if ((current_index >= 0) && (current_index < tipList.Count))
      {
        aText = tipList[current_index].ToString();

        aTip.SetToolTip((ListBox)sender, aText);
        aTip.UseFading = true;
      }
    }
  }

  //-----------------------------//
  public bool open_sp1(string port_name)
  {
    if (Port.IsOpen) { Port.Close(); }

    Port.PortName = port_name;
    Port.BaudRate = 115200;
    Port.Parity = System.IO.Ports.Parity.None;
    Port.StopBits = System.IO.Ports.StopBits.One;
    Port.DataBits = 8;
    Port.Handshake = System.IO.Ports.Handshake.None;
    Port.DtrEnable = true;
    try
    {
      // "-" is treated as a placeholder entry, not a port name.
      if (Port.PortName == "-")
      {
        MessageBox.Show("Please select a valid comm port");
        return false;
      }
      Port.Open();
      if (Port.IsOpen)
      {
        // Remembered so comm_list can reselect this port after a refresh.
        LastUsedPort = port_name;
        return true;
      }
      else
      {
        MessageBox.Show("Cannot Open " + Port.PortName);
        return false;
      }
    }
    catch (Exception ex)
    {
      MessageBox.Show("Failure Attermpting to Open Serial Port: " + Port.PortName + "\n" + ex.Message);
    }
    return false;
  }

  //-----------------------------//
  public void comm_list(ListBox aListBox)
  {
    tipList.Clear();

    if (aListBox.InvokeRequired)
    {
      aListBox.Invoke(new MethodInvoker(delegate { aListBox.Items.Clear(); }));
    }
    else
    {
      aListBox.Items.Clear();
    }
    foreach (var comPort in SerialNotify.COMPortInfo.GetCOMPortsInfo())
    {
      if (aListBox.InvokeRequired)
      {
        aListBox.Invoke(new MethodInvoker(delegate { aListBox.Items.Add(comPort.Name); }));
      }
      else
      {
        aListBox.Items.Add(comPort.Name);
      }
      tipList.Add(comPort.Description); // cache the description so that we can show it when we hover over it
    }

    // IndexOf gives -1 when the last used port is no longer listed, leaving nothing selected.
    int last_used = aListBox.Items.IndexOf(LastUsedPort);
    if (last_used > -1)
    {
      try
      {
        if (aListBox.InvokeRequired)
        {
          aListBox.Invoke(new MethodInvoker(delegate
          {
            aListBox.SelectedIndex = last_used;
          }));
        }
        else
        {
          aListBox.SelectedIndex = last_used;
        }
      }
      catch
      {
      }
    }
    aListBox.Invalidate();
  }

  //-----------------------------//
  public void SendFrame(byte[] data)
  {
    if (Port.IsOpen)
    {
      UInt16 crc;
      int idx;

      // Length counts every byte from 0x02 to 0x03: STX, frame number, two length bytes, two
      // header CRC bytes, payload, two CRC bytes and ETX, i.e. payload + 9; a 4-byte payload gives
      // 13, sent as 0x0D then 0x00.
      byte length_lsb = (byte)(data.Length + 9);
      byte length_msb = (byte)((data.Length + 9) >> 8);

      string temp = string.Empty;
      string temp2 = string.Empty;

      // FF FF 02 frame_no length CRC DATA CRC ETX

      temp += (char)0xFF;
      temp += (char)0xFF;
      temp += (char)0x02;

      temp2 += (char)tx_frame; tx_frame++; // make sure that this is the same when calculating the CRC

      temp2 += (char)length_lsb;
      temp2 += (char)length_msb;

      // The header CRC covers only frame number and length and is appended low byte first.
      crc = 0;
      for (idx = 0; idx < temp2.Length; idx++) { crc = crc_ccitt_update(crc, (byte)temp2[idx]); }

      temp2 += (char)(byte)(crc);
      temp2 += (char)(byte)(crc >> 8);

      for (idx = 0; idx < data.Length; idx++)
      {
        temp2 += (char)data[idx];
      }

      // The second CRC runs over everything after the 0x02, including the header CRC and the
      // payload.
      crc = 0;
      for (idx = 0; idx < temp2.Length; idx++) { crc = crc_ccitt_update(crc, (byte)temp2[idx]); }

      temp2 += (char)(byte)(crc);
      temp2 += (char)(byte)(crc >> 8);

      temp2 += (char)0x03;

      temp = temp + temp2;

      byte[] temp_array;

      temp_array = new byte[temp.Length];

      // Each char holds a value from 0 to 255, so casting back to byte restores the exact bytes.
      for (idx = 0; idx < temp.Length; idx++)
      {
        temp_array[idx] = (byte)temp[idx];
      }
      Port.Write(temp_array, 0, temp_array.Length);
    }
  }

  //-----------------------------//
  public void rx_search()
  {
    UInt16 crc;
    UInt16 temp;
    bool finished = false;
    byte tempb;

    UInt16 chk1;

    while (finished == false)
    {
      // Six bytes are needed to test a header: 0x02, frame number, two length bytes and two CRC
      // bytes.
      if (rx_data.Count > 5)
      {
        switch (rx_stage)
        {
          case 0:
            while ((rx_data.Count > 5) && (rx_stage == 0))
            {
              // Bytes before a 0x02, including the FF FF preamble, are dropped one at a time.
              if (rx_data[0] == 0x02)
              {
                crc = 0;
                for (temp = 1; temp < 6; temp++)
                {
                  tempb = rx_data[temp];
                  crc = crc_ccitt_update(crc, tempb);
                }
                if (crc == 0)
                {
                  rx_frame = rx_data[1];
                  rx_length = (ushort)(rx_data[2] + (rx_data[3] * 256));

                  // A length under 9 cannot hold the frame's fixed bytes, so this 0x02 is
                  // discarded.
                  if (rx_length >= 9)
                  {
                    rx_stage = 1;
                  }
                  else
                  {
                    rx_data.RemoveAt(0);
                  }
                }
                else
                { // frame header CRC failed so remove a byte and try again.
                  rx_data.RemoveAt(0);
                }
              }
              else
              {
                rx_data.RemoveAt(0);
              }
            }
            break;

          case 1:
            // rx_length counts from index 0, where the 0x02 sits; rx_length 13 needs 13 buffered
            // bytes with ETX at index 12.
            if (rx_data.Count >= rx_length)
            {
              if (rx_data[rx_length - 1] == 0x03)
              {
                // short frame found so check the crc and call the frame handler function
                chk1 = 0;
                // Checks from the frame number through the trailing CRC, leaving out 0x02 and ETX.
                for (ushort index = 1; index < rx_length - 1; index++)
                {
                  tempb = rx_data[index];
                  chk1 = crc_ccitt_update(chk1, tempb);
                }

                if (chk1 == 0) // packet is correct
                {
                  // this is used to return a completed and validated packet to the app
                  byte[] array = new byte[rx_length - 3 - 6];
                  // The payload starts at index 6 and is rx_length - 9 bytes long; for 13 that is
                  // indices 6 to 9.
                  for (ushort index = 0; index < rx_length - 3 - 6; index++)
                  {
                    array[index] = rx_data[index + 6];
                  }
                  // The handler runs on the receive thread, before the frame is removed from
                  // rx_data.
                  if (PacketHandler != null) { PacketHandler.Invoke(array); }

                  // Only this frame is removed; any bytes after it stay for the next loop pass.
                  rx_data.RemoveRange(0, rx_length);
                  rx_stage = 0;
                }
                else
                {
                  // remove a single byte and start over
                  rx_data.RemoveAt(0);
                  // Dropping only the 0x02 lets a real frame starting inside the rejected bytes
                  // still be found.
                  rx_stage = 0;
                }
              }
              else
              { // we should have received ETX but didn't so remove a byte and restart.
                rx_data.RemoveAt(0);
                rx_stage = 0;
              }
            }
            else
            { // we have not received enough data yet
              // Stage stays 1 so the header is not checked again when more bytes arrive.
              finished = true;
            }
            break;
        }
      }
      else
      { // not enough data - wait
        finished = true;
      }
    }
  }
}
