// Stand-in for the uOSC library's server: a real UDP socket bound on `port` while the component is
// enabled; each frame it parses the datagrams that came in (OSC messages and bundles, with i, f, s
// and b arguments) and hands each message to onDataReceived.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace uOSC
{
    public struct Message
    {
        public string address;
        public object[] values;
    }

    public class uOscServer : MonoBehaviour
    {
        private int iPort = 3333;
        private UdpClient udp;

        public UnityEvent<Message> onDataReceived = new UnityEvent<Message>();
        public UnityEvent<int> onServerStarted = new UnityEvent<int>();
        public UnityEvent<int> onServerStopped = new UnityEvent<int>();

        /// <summary>
        /// A running server moves to the new port at once.
        /// </summary>
        public int port
        {
            get { return iPort; }
            set
            {
                if (iPort == value) return;
                bool bRunning = udp != null;
                StopServer();
                iPort = value;
                if (bRunning) StartServer();
            }
        }

        void OnEnable()
        {
            StartServer();
        }

        void OnDisable()
        {
            StopServer();
        }

        void Update()
        {
            while (udp != null && udp.Available > 0)
            {
                IPEndPoint remote = null;
                byte[] data = udp.Receive(ref remote);
                Parse(data, 0, data.Length);
            }
        }

        private void StartServer()
        {
            udp = new UdpClient(iPort);
            onServerStarted.Invoke(iPort);
        }

        private void StopServer()
        {
            if (udp == null) return;
            udp.Close();
            udp = null;
            onServerStopped.Invoke(iPort);
        }

        private void Parse(byte[] data, int iStart, int iEnd)
        {
            int i = iStart;
            string address = ReadString(data, ref i);
            if (address == "#bundle")
            {
                // time tag, then elements each preceded by its size
                i += 8;
                while (i < iEnd)
                {
                    int iSize = ReadInt(data, ref i);
                    Parse(data, i, i + iSize);
                    i += iSize;
                }
                return;
            }

            string tags = ReadString(data, ref i);
            List<object> values = new List<object>();
            for (int t = 1; t < tags.Length; t++)
            {
                switch (tags[t])
                {
                    case 'i': values.Add(ReadInt(data, ref i)); break;
                    case 'f': values.Add(BitConverter.Int32BitsToSingle(ReadInt(data, ref i))); break;
                    case 's': values.Add(ReadString(data, ref i)); break;
                    case 'b':
                        int iSize = ReadInt(data, ref i);
                        values.Add(data.AsSpan(i, iSize).ToArray());
                        i += (iSize + 3) & ~3;
                        break;
                }
            }
            onDataReceived.Invoke(new Message { address = address, values = values.ToArray() });
        }

        private static int ReadInt(byte[] data, ref int i)
        {
            int value = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(i));
            i += 4;
            return value;
        }

        // OSC strings end with a zero and are padded to four bytes.
        private static string ReadString(byte[] data, ref int i)
        {
            int iEnd = Array.IndexOf(data, (byte)0, i);
            string s = Encoding.UTF8.GetString(data, i, iEnd - i);
            i = (iEnd + 4) & ~3;
            return s;
        }
    }
}
