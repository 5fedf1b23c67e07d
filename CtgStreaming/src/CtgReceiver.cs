using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;

namespace CtgStreaming
{
    /// <summary>
    /// Receives the CTG curves that a CtgStreamingBase sender streams and keeps each curve in a
    /// CurveBuffer ("FHR" and "UA"). BuffersUpdated is raised on the receiving thread after each
    /// message that was added.
    ///
    /// With app.config useTcpForEFM "true" and a server address, the data comes over TCP from that
    /// server (see CtgStreamingBase). Otherwise it comes from the multicast group MulticastIP:
    /// MulticastPort, and the receiver starts once both are set; a change of either reconnects.
    ///
    /// Each message (little endian, as BinaryWriter writes it) is:
    ///   int32   length in bytes of the rest of the message
    ///   int32   time of the first sample, in ms
    ///   string  curve id, length-prefixed UTF-8 ("FHR" or "UA")
    ///   int32   sample count n
    ///   n x double  the samples, one every SamplePeriod ms
    /// Over TCP a message may arrive split or several at once; the bytes are joined until a whole
    /// message is there.
    /// </summary>
    public class CtgReceiver : ICtgData, IDisposable
    {
        public const int SamplePeriod = 250;

        // Larger length fields mean the stream is out of step; the pending bytes are then dropped.
        const int MaxMessageLength = 1 << 20;

        readonly string _serverAddress;
        readonly bool _tcp;
        readonly Dictionary<string, CurveBuffer> _buffers = new Dictionary<string, CurveBuffer>
        {
            { "FHR", new CurveBuffer(0, SamplePeriod) },
            { "UA", new CurveBuffer(0, SamplePeriod) },
        };
        readonly List<byte> _pending = new List<byte>();

        string _multicastIP;
        int _multicastPort;
        volatile CtgStreamingBase _stream;

        public event Action BuffersUpdated;

        /// <param name="serverAddress">The simulator's address for TCP, or null for multicast only.</param>
        public CtgReceiver(string serverAddress)
        {
            _serverAddress = serverAddress;
            _tcp = ConfigurationManager.AppSettings["useTcpForEFM"] == "true" && !string.IsNullOrEmpty(serverAddress);
            Connect();
        }

        public string MulticastIP
        {
            get { return _multicastIP; }
            set
            {
                if (_multicastIP == value)
                    return;
                _multicastIP = value;
                Connect();
            }
        }

        public int MulticastPort
        {
            get { return _multicastPort; }
            set
            {
                if (_multicastPort == value)
                    return;
                _multicastPort = value;
                Connect();
            }
        }

        public ICurveBuffer GetBuffer(string id)
        {
            lock (_buffers)
            {
                CurveBuffer buffer;
                return _buffers.TryGetValue(id, out buffer) ? buffer : null;
            }
        }

        /// <summary>Empties every curve; the next message sets the new time origin.</summary>
        public void Reset()
        {
            lock (_buffers)
            {
                foreach (var buffer in _buffers.Values)
                    buffer.ClearData();
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        void Connect()
        {
            // A TCP receiver is connected once, by the constructor; the multicast group does not
            // concern it.
            if (_tcp && _stream != null)
                return;

            Disconnect();
            if (!_tcp && (string.IsNullOrEmpty(_multicastIP) || _multicastPort <= 0))
                return;

            var stream = new CtgStreamingBase(_multicastIP, _multicastPort, true, _serverAddress);
            _stream = stream;
            var thread = new Thread(() => ReceiveLoop(stream)) { IsBackground = true, Name = "CtgReceiver" };
            thread.Start();
        }

        void Disconnect()
        {
            var stream = _stream;
            _stream = null;
            if (stream != null)
                stream.Dispose();
            lock (_buffers)
                _pending.Clear();
        }

        void ReceiveLoop(CtgStreamingBase stream)
        {
            while (_stream == stream)
            {
                byte[] bytes = null;
                try
                {
                    bytes = stream.Receive();
                }
                catch (Exception ex)
                {
                    if (_stream != stream)
                        break;
                    Log.Error(ex, "CTG receive failed");
                }

                if (_stream != stream)
                    break;
                if (bytes == null)
                {
                    // No connection or no data: wait before asking again.
                    Thread.Sleep(100);
                    continue;
                }

                if (AddMessages(bytes))
                    BuffersUpdated?.Invoke();
            }
        }

        bool AddMessages(byte[] bytes)
        {
            bool added = false;
            lock (_buffers)
            {
                _pending.AddRange(bytes);
                while (_pending.Count >= 4)
                {
                    int length = BitConverter.ToInt32(_pending.GetRange(0, 4).ToArray(), 0);
                    if (length < 0 || length > MaxMessageLength)
                    {
                        Log.Info("CTG stream out of step, dropping " + _pending.Count + " bytes");
                        _pending.Clear();
                        break;
                    }
                    if (_pending.Count < 4 + length)
                        break;

                    byte[] message = _pending.GetRange(4, length).ToArray();
                    _pending.RemoveRange(0, 4 + length);
                    try
                    {
                        using (var reader = new BinaryReader(new MemoryStream(message)))
                        {
                            int firstSampleTime = reader.ReadInt32();
                            string id = reader.ReadString();
                            double[] samples = new double[reader.ReadInt32()];
                            for (int i = 0; i < samples.Length; i++)
                                samples[i] = reader.ReadDouble();

                            CurveBuffer buffer;
                            if (!_buffers.TryGetValue(id, out buffer))
                                _buffers[id] = buffer = new CurveBuffer(0, SamplePeriod);
                            buffer.AddData(firstSampleTime, samples);
                            added = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Bad CTG message");
                    }
                }
            }
            return added;
        }
    }
}
