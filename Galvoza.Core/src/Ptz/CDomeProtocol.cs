/*
 * Drives a PTZ dome camera by turning pan, tilt, zoom, preset, mimic, menu, focus and iris
 * commands into CDome packets for one destination node. The methods tagged PtzControl receive a
 * command name and an argument object. Most of them build a packet with 16-bit addressing and
 * destination node type 2, and SendPacket serialises and sends it under SyncRoot. Position queries
 * go through RequestPacket, which empties the reply queue, sends, and then waits for a packet that
 * OnDataReceived decoded on the receive thread and queued.
 */
using System;
using Galvoza.NetMedEx.Utility;
using System.Collections;
using Galvoza.Shared;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.Ptz {
  internal class CDomeProtocol : PTZProtocol {
    /// <summary>
    /// Degrees passed to SetDirection for one menu step; 5 maps through DegreesToCDome to the speed
    /// byte (5-1)*5+10 = 30.
    /// </summary>
    private const double MenuDirectionOffset = 5;

    /// <summary>
    /// SetFocus and SetIris cast these to byte, so 64 goes out as 0x40 and -64 as 0xC0, the same
    /// bytes SetDirection uses for zoom.
    /// </summary>
    private const sbyte DataZero = 0;
    private const sbyte DataPlus = 64;
    private const sbyte DataMinus = -64;

    private UInt16 m_destAddr = 1;
    /// <summary>
    /// Sent only as the source address of a position request; a reply is accepted only if its
    /// destination address equals this value.
    /// </summary>
    private UInt16 m_srcAddr = 0x0555;

    private Hashtable m_messTypes = new Hashtable();
    /// <summary>
    /// Hands decoded packets from the receive thread to RequestPacket.
    /// </summary>
    private BlockingQueue m_messQueue = new BlockingQueue();

    internal CDomeProtocol() {
      return;
    }

    /// <summary>
    /// The cast keeps only the low 16 bits, so 65537 becomes 1 and -1 becomes 65535; the method
    /// always returns true.
    /// </summary>
    public override bool SetAddress(int address) {
      m_destAddr = (UInt16) address;
      return true;
    }

    /// <summary>
    /// Pan and tilt become speed bytes through DegreesToCDome; for zoom only the sign counts:
    /// negative sends 0xC0, positive 0x40, and zero stops. Example: pan -5 gives -30, which goes
    /// out as byte 226.
    /// </summary>
    public override bool SetDirection(double pan, double tilt, double zoom) {
      byte panData, tiltData, zoomData;
      panData = DegreesToCDome(pan);
      tiltData = DegreesToCDome(tilt);
      zoomData = 0;
      if (zoom < 0) {
        zoomData = 0xC0;
      } else if (zoom > 0) {
        zoomData = 0x40;
      }

      CDomeMotionControl pkt = new CDomeMotionControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.PanValue = panData;
      pkt.TiltValue = tiltData;
      pkt.ZoomValue = zoomData;

      SendPacket(pkt);

      return true;
    }

    /// <summary>
    /// Returns pan, tilt and zoom as a double array; all three are 0 when no matching reply
    /// arrives.
    /// </summary>
    [PtzControl("PTZ_AbsoluteGetPosition")]
    private object GetPosition(string control, object args) {
      double pan, tilt, zoom;
      PrivGetPosition(out pan, out tilt, out zoom);
      return (new double[] { pan, tilt, zoom });
    }

    [PtzControl("PTZ_AbsoluteSeekPosition")]
    private object SeekPosition(string control, object args) {
      // Arguments must be a double array of at least three items, with any extra items ignored;
      // otherwise it returns false and sends nothing.
      double[] pos = args as double[];
      if (pos == null || pos.Length < 3) {
        return false;
      }

      double pan = pos[0];
      double tilt = pos[1];
      double zoom = pos[2];

      return PrivSeekPosition(pan, tilt, zoom);
    }

    /// <summary>
    /// The count is fixed and is never read from the device.
    /// </summary>
    [PtzControl("PTZ_PresetGetCount")]
    private object GetPresetCount(string control, object args) {
      // Presets are numbered 1 to 360, but we want to index them from 0 to 359
      return 360;
    }

    [PtzControl("PTZ_PresetDefinePreset")]
    private object DefinePreset(string control, object args) {
      int toset = Convert.ToInt32(args);

      // Index 0 becomes preset 1 and index 359 becomes preset 360; anything outside that returns
      // false and sends nothing.
      toset++; // Add one to map idx to preset

      if (toset < 1 || toset > 360) {
        return false;
      }

      PrivSetPreset(toset);

      return true;
    }

    [PtzControl("PTZ_PresetSeekPreset")]
    private object SeekPreset(string control, object args) {
      int toseek = Convert.ToInt32(args);
      toseek++; // Add one to map idx to preset

      if (toseek < 1 || toseek > 360) {
        return false;
      }

      PrivSeekPreset(toseek);

      return true;
    }

    [PtzControl("PTZ_MimicGetCount")]
    private object MimicGetCount(string command, object args) {
      return 4;
    }

    /// <summary>
    /// Mimic command 1 starts recording, 2 stops recording, 3 starts playback and 6 stops playback;
    /// MimicData is index + 1, so index 0 addresses mimic 1.
    /// </summary>
    [PtzControl("PTZ_MimicStartRecording")]
    private object MimicDefineStart(string command, object args) {
      int mimic = Convert.ToInt32(args);
      ParamCheck.WithinRange(0, mimic, 4);

      CDomeMimicControl pkt = new CDomeMimicControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.MimicCommand = 1;
      pkt.MimicData = (byte) (mimic + 1);

      SendPacket(pkt);

      return null;
    }

    [PtzControl("PTZ_MimicStopRecording")]
    private object MimicDefineStop(string command, object args) {
      int mimic = Convert.ToInt32(args);
      ParamCheck.WithinRange(0, mimic, 4);

      CDomeMimicControl pkt = new CDomeMimicControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.MimicCommand = 2;
      pkt.MimicData = (byte) (mimic + 1);

      SendPacket(pkt);

      return null;
    }

    [PtzControl("PTZ_MimicStartPlayback")]
    private object MimicPlaybackStart(string command, object args) {
      int mimic = Convert.ToInt32(args);
      ParamCheck.WithinRange(0, mimic, 4);

      CDomeMimicControl pkt = new CDomeMimicControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.MimicCommand = 3;
      pkt.MimicData = (byte) (mimic + 1);

      SendPacket(pkt);

      return null;
    }

    [PtzControl("PTZ_MimicStopPlayback")]
    private object MimicPlaybackStop(string command, object args) {
      int mimic = Convert.ToInt32(args);
      ParamCheck.WithinRange(0, mimic, 4);

      CDomeMimicControl pkt = new CDomeMimicControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.MimicCommand = 6;
      pkt.MimicData = (byte) (mimic + 1);

      SendPacket(pkt);

      return null;
    }

    [PtzControl("PTZ_MenuDisplayMenu")]
    private object MenuDisplayMenu(string command, object args) {
      // Uses a set-preset command, not a seek, with preset 6.
      PrivSetPreset(0x006); // Menu PresetNumber
      return null;
    }

    [PtzControl("PTZ_MenuMoveUp")]
    [PtzControl("PTZ_MenuMoveDown")]
    [PtzControl("PTZ_MenuMoveLeft")]
    [PtzControl("PTZ_MenuMoveRight")]
    private object MenuMoveDirection(string command, object args) {
      double pan = 0, tilt = 0, zoom = 0;
      switch (command) {
      case "PTZ_MenuMoveUp": tilt += MenuDirectionOffset; break;
      case "PTZ_MenuMoveDown": tilt -= MenuDirectionOffset; break;
      case "PTZ_MenuMoveLeft": pan -= MenuDirectionOffset; break;
      case "PTZ_MenuMoveRight": pan += MenuDirectionOffset; break;
      default: return null;
      }

      // A short motion pulse followed straight away by a stop. For example, MenuMoveLeft sends pan
      // speed byte 226 and then a packet of all zeros.
      SetDirection(pan, tilt, zoom);
      SetDirection(0.0, 0.0, 0.0);

      return null;
    }

    [PtzControl("PTZ_MenuSelectItem")]
    private object MenuEnter(string command, object args) {
      // A positive zoom sends 0x40, which is followed at once by a stop.
      SetDirection(0.0, 0.0, 1.0);
      SetDirection(0.0, 0.0, 0.0);
      return null;
    }

    [PtzControl("PTZ_FocusFar")]
    private object FocusFar(string command, object args) {
      // Far focus uses the negative speed (0xC0) and near focus the positive one; iris close and
      // iris open use the opposite pairing.
      SetFocus(DataMinus);
      return null;
    }

    [PtzControl("PTZ_FocusNear")]
    private object FocusNear(string command, object args) {
      SetFocus(DataPlus);
      return null;
    }

    [PtzControl("PTZ_FocusStop")]
    private object FocusStop(string command, object args) {
      SetFocus(DataZero);
      return null;
    }

    [PtzControl("PTZ_AutoFocusOn")]
    private object FocusAutoOn(string command, object args) {
      // Auto mode is FocusCommand 2 when on and 3 when off.
      SetFocus(true);
      return null;
    }

    [PtzControl("PTZ_AutoFocusOff")]
    private object FocusAutoOff(string command, object args) {
      SetFocus(false);
      return null;
    }

    [PtzControl("PTZ_IrisClose")]
    private object IrisClose(string command, object args) {
      SetIris(DataPlus);
      return null;

    }

    [PtzControl("PTZ_IrisOpen")]
    private object IrisOpen(string command, object args) {
      SetIris(DataMinus);
      return null;
    }

    [PtzControl("PTZ_IrisStop")]
    private object IrisStop(string command, object args) {
      SetIris(DataZero);
      return null;
    }

    [PtzControl("PTZ_AutoIrisOn")]
    private object IrisAutoOn(string command, object args) {
      SetIris(true);
      return null;
    }

    [PtzControl("PTZ_AutoIrisOff")]
    private object IrisAutoOff(string command, object args) {
      SetIris(false);
      return null;
    }

    private void PrivSeekPreset(int preset) {
      CDomePresetControl pkt = new CDomePresetControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.PresetCommand = 2; // Seek
      pkt.PresetData = (UInt16) preset;

      SendPacket(pkt);

      return;
    }

    private void PrivSetPreset(int preset) {
      CDomePresetControl pkt = new CDomePresetControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.PresetCommand = 1; // Set
      pkt.PresetData = (UInt16) preset;

      SendPacket(pkt);

      return;
    }

    /// <summary>
    /// Unlike the other packets, this one uses 8-bit addressing and sets source node type 14 and
    /// m_srcAddr, so the reply can be matched by its destination address.
    /// </summary>
    private void PrivGetPosition(out double pan, out double tilt, out double zoom) {
      pan = 0.0; tilt = 0.0; zoom = 0.0;
      CDomePositionRequest toSend = new CDomePositionRequest();
      toSend.AddressMode16Bit = false;
      toSend.DestNodeType = 2;
      toSend.DestNodeAddress = m_destAddr;
      toSend.SourceNodeType = 14;
      toSend.SourceNodeAddress = m_srcAddr;
      toSend.ContentType = false;


      CDomePositionRequest replyPkt = RequestPacket(toSend) as CDomePositionRequest;
      if ( replyPkt != null && replyPkt.DestNodeAddress == toSend.SourceNodeAddress ) {
        // Pan and tilt arrive in hundredths of a degree, so 4500 gives 45.0; zoom is offset by
        // 1000 and scaled by 240, so 1240 gives 1.0.
        pan = replyPkt.PanPosition / 100.0;
        tilt = replyPkt.TiltPostion / 100.0;
        zoom = (replyPkt.ZoomPosition - 1000) / 240.0;
      }

      return;
    }

    private bool PrivSeekPosition(double pan, double tilt, double zoom) {
      CDomePositionSeek pkt = new CDomePositionSeek();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      // This is the inverse of the read scaling: pan 45.25 is sent as 4525 and zoom 1.0 as 1240.
      // It returns true without waiting for any reply.
      pkt.PanPosition = (UInt16) Math.Round(pan * 100, 0);
      pkt.TiltPostion = (UInt16) Math.Round(tilt * 100, 0);
      pkt.ZoomPosition = (UInt16) Math.Round(1000 + (zoom * 240), 0);

      SendPacket(pkt);

      return true;
    }


    private void SendPacket(CDomePacket pkt) {
      byte[] serialised;
      // Holding SyncRoot stops one send from interleaving with another send or with a request
      // waiting for its reply.
      lock (SyncRoot) {
        serialised = pkt.Serialise();
        SendData(serialised);
      }
      return;
    }

    private  CDomePacket RequestPacket(CDomePacket pkt) {
      byte[] serialised;
      CDomePacket retPkt = null;
      lock (SyncRoot) {
        // Drop packets left over from earlier requests before sending this one.
        while (m_messQueue.Dequeue(0) != null) {
        }

        serialised = pkt.Serialise();
        SendData(serialised);
        // Waits up to 1000 ms and gets null on timeout; the first packet queued is returned
        // whatever its type, so the caller checks the type and address.
        retPkt = (CDomePacket) m_messQueue.Dequeue(1000);
      }
      return retPkt;
    }

    protected override void OnDataReceived(object sender, byte[] buffer) {
      // Each received buffer is decoded as one packet; when decoding returns null, a CDomeError is
      // queued instead, so a waiting request wakes at once and ends up with zero values.
      CDomePacket pkt = CDomePacket.Deserialise(buffer);
      if (pkt == null) {
        pkt = new CDomeError();
      }

      // Messages are read in their own thread
      // queue the message until the send thread retrieves it
      m_messQueue.Enqueue(pkt);

      return;
    }

    /// <summary>
    /// Maps degrees to a speed byte piecewise on the absolute value, then restores the sign and
    /// truncates toward zero. Examples: 0.5 gives 5, 5 gives 30, 50 gives 85.8 and so 85, and 90
    /// gives 116; 104 or more gives 0. -50 gives -85, which is sent as 171.
    /// </summary>
    private byte DegreesToCDome(double deg) {
      int sign = Math.Sign(deg);
      double ret = 0.0;
      deg = Math.Abs(deg);

      if (deg < 1) {
        ret = deg * 10;
      } else if (deg >= 1 && deg < 10) {
        ret = ( deg - 1) * 5 + 10;
      } else if (deg >= 10 && deg < 79) {
        ret = ( deg - 10) * 0.77 + 55;
      } else if (deg >= 78 && deg < 104) {
        ret = ( deg - 79) * 0.769 + 108;
      }

      ret = ret * sign;

      // The value is truncated to int first, so a negative speed goes out as its two's-complement
      // byte.
      return unchecked((byte) (int) ret);
    }

    /// <summary>
    /// Every lens packet carries both focus and iris fields; here the iris is held at manual with
    /// zero speed while focus moves at the given speed.
    /// </summary>
    private void SetFocus(sbyte focus) {
      CDomeLensControl pkt = new CDomeLensControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.FocusCommand = 1; // Manual
      pkt.FocusData = (byte) focus;
      pkt.IrisCommand = 1; // Manual
      pkt.IrisData = (byte) DataZero;

      SendPacket(pkt);

      return;
    }

    /// <summary>
    /// Switching autofocus also sends the iris as manual with zero speed.
    /// </summary>
    private void SetFocus(bool auto) {
      CDomeLensControl pkt = new CDomeLensControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.FocusCommand = auto ? (byte) 2 : (byte) 3;
      pkt.FocusData = (byte) DataZero;
      pkt.IrisCommand = 1; // Manual
      pkt.IrisData = (byte) DataZero;

      SendPacket(pkt);

      return;
    }

    private void SetIris(sbyte iris) {
      CDomeLensControl pkt = new CDomeLensControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.FocusCommand = 1; // Manual
      pkt.FocusData = (byte) DataZero;
      pkt.IrisCommand = 1; // Manual
      pkt.IrisData = (byte) iris;

      SendPacket(pkt);
      return;
    }

    /// <summary>
    /// Auto iris is IrisCommand 2 when on and 3 when off, while focus is held at manual with zero
    /// speed.
    /// </summary>
    private void SetIris(bool auto) {
      CDomeLensControl pkt = new CDomeLensControl();
      pkt.AddressMode16Bit = true;
      pkt.DestNodeType = 2;
      pkt.DestNodeAddress = m_destAddr;
      pkt.ContentType = false;
      pkt.FocusCommand = 1; // Manual
      pkt.FocusData = (byte) DataZero;
      pkt.IrisCommand = auto ? (byte) 2 : (byte) 3;
      pkt.IrisData = (byte) DataZero;

      SendPacket(pkt);

      return;
    }
  };
}
