// Test helper: the far end of one loopback link, speaking the networking stand-in's framing
// (message type, length, payload), to stand for a phone or a server in a test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.Networking;

/// <summary>
/// Holds one TCP connection: a background thread stores each incoming frame, and tests read them
/// later through Got and Count while Send writes on the caller's thread.
/// </summary>
public sealed class RawPeer : IDisposable
{
    private readonly TcpClient socket;
    /// <summary>
    /// Every frame so far, in arrival order; nothing is removed, so later reads also see earlier
    /// frames. Both threads lock it.
    /// </summary>
    private readonly List<KeyValuePair<short, byte[]>> received = new List<KeyValuePair<short, byte[]>>();

    public RawPeer(TcpClient socket)
    {
        this.socket = socket;
        // Each frame is a 16-bit type, a 32-bit length, then that many bytes; once the stream
        // fails or ends, the exception quietly ends the thread.
        new Thread(() =>
        {
            try
            {
                BinaryReader r = new BinaryReader(socket.GetStream());
                while (true)
                {
                    short type = r.ReadInt16();
                    byte[] payload = r.ReadBytes(r.ReadInt32());
                    lock (received) received.Add(new KeyValuePair<short, byte[]>(type, payload));
                }
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
    }

    public static RawPeer Connect(int port)
    {
        return new RawPeer(new TcpClient("127.0.0.1", port));
    }

    public void Send(short type, MessageBase msg)
    {
        NetworkWriter w = new NetworkWriter();
        msg.Serialize(w);
        byte[] payload = w.ToArray();
        // Writes the same layout the reader thread expects; Flush sends it before Send returns.
        BinaryWriter bw = new BinaryWriter(socket.GetStream());
        bw.Write(type);
        bw.Write(payload.Length);
        bw.Write(payload);
        bw.Flush();
    }

    /// <summary>
    /// Deserializes every stored frame of that type afresh on each call.
    /// </summary>
    public List<T> Got<T>(short type) where T : MessageBase, new()
    {
        List<T> list = new List<T>();
        lock (received)
        {
            foreach (KeyValuePair<short, byte[]> m in received)
            {
                if (m.Key != type) continue;
                T msg = new T();
                msg.Deserialize(new NetworkReader(m.Value));
                list.Add(msg);
            }
        }
        return list;
    }

    public int Count(short type)
    {
        lock (received) return received.FindAll(m => m.Key == type).Count;
    }

    public void Dispose()
    {
        socket.Close();
    }
}

/// <summary>
/// A message with no fields, for types that carry nothing.
/// </summary>
public class EmptyMsg : MessageBase
{
}
