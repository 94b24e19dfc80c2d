// Stand-in for an MQTT client library (none is served for .NET Framework here): MQTT 3.1.1 over
// TCP with QoS 0 only: connect, subscribe, receive PUBLISH, disconnect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Mqtt
{
    public class MqttClient
    {
        private TcpClient tcp;
        private Stream stream;

        /// <summary>
        /// Raised on the reading thread with the topic and the UTF-8 payload of each PUBLISH.
        /// </summary>
        public event Action<string, string> MessageReceived;

        public void Connect(string host, int port, string clientId)
        {
            tcp = new TcpClient(host, port);
            stream = tcp.GetStream();
            List<byte> body = new List<byte>();
            AddString(body, "MQTT");
            body.AddRange(new byte[] { 4, 2, 0, 0 }); // level 3.1.1, clean session, no keep-alive
            AddString(body, clientId);
            Send(0x10, body);
            byte[] connack = new byte[4];
            ReadFully(connack);
            if (connack[0] != 0x20 || connack[3] != 0)
            {
                throw new IOException("MQTT CONNACK " + connack[3]);
            }
            new Thread(Read) { IsBackground = true }.Start();
        }

        public void Subscribe(string topic)
        {
            List<byte> body = new List<byte> { 0, 1 };
            AddString(body, topic);
            body.Add(0);
            Send(0x82, body);
        }

        public void Disconnect()
        {
            Send(0xE0, new List<byte>());
            tcp.Close();
        }

        private void Read()
        {
            try
            {
                while (true)
                {
                    int type = stream.ReadByte();
                    int length = 0;
                    for (int shift = 0, b = 0x80; (b & 0x80) != 0; shift += 7)
                    {
                        b = stream.ReadByte();
                        if (b < 0 || type < 0)
                        {
                            return;
                        }
                        length |= (b & 0x7F) << shift;
                    }
                    byte[] packet = new byte[length];
                    ReadFully(packet);
                    if ((type >> 4) == 3)
                    {
                        int topicLength = packet[0] << 8 | packet[1];
                        int start = 2 + topicLength;
                        MessageReceived?.Invoke(Encoding.UTF8.GetString(packet, 2, topicLength),
                            Encoding.UTF8.GetString(packet, start, length - start));
                    }
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
        }

        private void ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
            }
        }

        private void Send(byte header, List<byte> body)
        {
            List<byte> packet = new List<byte> { header };
            int length = body.Count;
            do
            {
                packet.Add((byte)(length & 0x7F | (length > 0x7F ? 0x80 : 0)));
                length >>= 7;
            }
            while (length > 0);
            packet.AddRange(body);
            stream.Write(packet.ToArray(), 0, packet.Count);
        }

        private static void AddString(List<byte> body, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.Add((byte)(bytes.Length >> 8));
            body.Add((byte)bytes.Length);
            body.AddRange(bytes);
        }
    }
}
