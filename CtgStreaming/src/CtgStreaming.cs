/*
 * Carries byte messages between processes over UDP multicast, with an optional TCP path, and also
 * holds a time-indexed sample buffer and a phase sequencer built from an XML pattern.
 * CtgStreamingBase is fixed as sender or receiver by its constructor. A sender binds one UDP
 * socket per local address and writes each message to the multicast endpoint from every one of
 * them, and it also forwards the same bytes to TCP clients accepted by a background thread. A
 * receiver either joins the group on every local address, or, when the "useTcpForEFM" setting is
 * on, reads from one TCP connection whose host can come from mDNS or config. A one-second timer
 * rebuilds the UDP sockets whenever the local address list changes. CurveBuffer maps absolute
 * times to fixed-period slots and interpolates between them, and CtgGenerationPattern steps
 * through the pattern's phases using random durations.
 */
using LiquidTechnologies.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Lleap.Common.Configs;
using System.Configuration;
using MDNSServices;
namespace CtgStreaming
{
    /// <summary>
    /// Its fields are shared by the constructor, the poll timer's thread-pool callback, the
    /// listener thread and the callers of Send and Receive; the two sender lists are only touched
    /// under a lock on the list itself.
    /// </summary>
    public class CtgStreamingBase : IDisposable
    {        
        /// <summary>
        /// The receiver's multicast socket. It stays null in sender mode and in TCP receive mode.
        /// </summary>
        UdpClient _udp;
        TcpListener _tcpListener;
        Thread _tcpListenerThread;
        /// <summary>
        /// The receiver's TCP connection. InitTCPClient replaces it after each failure and leaves
        /// it null if connecting fails.
        /// </summary>
        TcpClient _tcpReceiver;

        /// <summary>
        /// One socket per local address, each bound to that address and _port. It is rebuilt under
        /// its own lock whenever the addresses change.
        /// </summary>
        List<UdpClient> _udpSenders = new List<UdpClient>();
        /// <summary>
        /// Clients accepted by TcpListenerWorker. Send removes the ones that are no longer
        /// connected or that fail.
        /// </summary>
        List<TcpClient> _tcpSenders = new List<TcpClient>();
        string _tcpIP = "";


        /// <summary>
        /// Snapshot of the addresses taken by the last InitUDP. The poll timer compares the current
        /// list against it, position by position.
        /// </summary>
        List<IPAddress> _localNetworkIPList = new List<IPAddress>();
        /// <summary>
        /// Destination for sends. In receiver mode it is passed by ref to UdpClient.Receive, which
        /// overwrites it with the source endpoint of each datagram received.
        /// </summary>
        IPEndPoint _multicast;
        bool _receiver;
        string _ip;
        int _port;
        int _tcpPort;
        /// <summary>
        /// 65535 bytes is the most one TCP read can return. Each read is copied into a new array of
        /// its exact length.
        /// </summary>
        byte[] _tcpReveiveBuf = new byte[65535];

        System.Threading.Timer _networkPollTimer;

        public CtgStreamingBase(string ip, int port, bool receiver, string tcpHost)
        {
            // The TCP port always comes from the BasePort setting, not from the port argument.
            // Both the listener and the client use it.
            _tcpPort = new ConfigStore(Log.Info, null).Build<ICtgServerSettings>().BasePort;
            _tcpIP = tcpHost;
            _receiver = receiver;
            _ip = ip;
            _port = port;
            
            // Sends go to _multicast, so it is set before any socket exists. A malformed ip string
            // makes IPAddress.Parse throw out of the constructor.
            InitMulticastEndPoint();

            // TCP receive mode needs all three conditions: receiver mode, the setting equal to
            // exactly "true" (a case-sensitive compare), and a non-empty tcpHost. A receiver that
            // fails any of them uses multicast only.
            if (receiver && ConfigurationManager.AppSettings["useTcpForEFM"] == "true" && !string.IsNullOrEmpty(tcpHost))
            {
                // The one-second sleep gives the mDNS browse time to fill ServiceList. Every
                // service that has an address overwrites _tcpIP, so the last one listed wins,
                // using its first address.
                var svc = MDNSServiceFactory.CreateService(new List<string> { "_ctgserver._tcp" });
                Thread.Sleep(1000);

                foreach (var item in svc.ServiceList)
                {
                    List<MDNSServiceItemLocation> l = item.Value.Addresses;
                    if (l.Count > 0)
                    {
                        _tcpIP = l[0].IPAddress.ToString();
                        Log.Info("EFM tcp settings from mdns first address: " + _tcpIP.ToString());
                    }
                }
                
                // A non-empty efmServerAddress setting takes precedence over both tcpHost and the
                // mDNS result.
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["efmServerAddress"]))
                {
                    _tcpIP = ConfigurationManager.AppSettings["efmServerAddress"];
                    Log.Info("Overriding EFM tcp settings from config: " + _tcpIP.ToString());
                }

                // Only one connect attempt is made here. A failure is just logged, and Receive
                // keeps retrying.
                InitTCPClient();
            }
            else if(!receiver)
            {
                InitTCPListener();
            }

            // In TCP receive mode InitUDP returns at once, so no multicast socket is created.
            InitUDP();

            // The first poll runs after 1000 ms and then every 1000 ms. It runs on a thread-pool
            // thread and can overlap calls to Send and Receive.
            _networkPollTimer = new System.Threading.Timer(OnPollNetworkInterfaces, null, 1000, 1000);
        }

        /// <summary>
        /// Closes the old connection, ignoring errors, and then connects synchronously to
        /// _tcpIP:_tcpPort. If that throws, _tcpReceiver stays null, so the next Receive falls into
        /// its reconnect branch and calls this method again.
        /// </summary>
        void InitTCPClient()
        {
            Log.Info("Init TCPClient");
            if (_tcpReceiver != null)
            {
                try
                {
                    _tcpReceiver.Close();
                }
                catch
                { }

                _tcpReceiver = null;
            }

            try
            {
                _tcpReceiver = new TcpClient(_tcpIP, _tcpPort);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Init TCP Exception");
            }
        }

        /// <summary>
        /// Stops any earlier listener and aborts its thread before binding a new one on every local
        /// address at _tcpPort. Any failure is only logged.
        /// </summary>
        void InitTCPListener()
        {
            Log.Info("Init TCPListener at " + _tcpPort.ToString());
            try
            {
                if(_tcpListener != null)
                {
                    _tcpListener.Stop();
                    _tcpListener = null;
                }
                if (_tcpListenerThread != null)
                {
                    _tcpListenerThread.Abort();
                    _tcpListenerThread = null;
                }

                _tcpListener = new TcpListener(IPAddress.Any, _tcpPort);
                _tcpListener.Start();


                _tcpListenerThread = new Thread(new ThreadStart(TcpListenerWorker));
                _tcpListenerThread.Start();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error initializing tcp listener");
            }
        }

        /// <summary>
        /// Blocks in AcceptTcpClient and adds each client under the list lock. After any accept
        /// error it waits 3 s and tries again. An Abort is first logged by the inner catch, and the
        /// runtime then rethrows ThreadAbortException at the end of that catch, so the outer
        /// handler ends the loop.
        /// </summary>
        void TcpListenerWorker()
        {
            Log.Info("TcpListenerWorker running");
            try
            {
                while (true)
                {
                    try
                    {
                        var client = _tcpListener.AcceptTcpClient();

                        lock (_tcpSenders)
                        {
                            Log.Info("TCP Client added");
                            _tcpSenders.Add(client);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Exception while accepting calls");
                        Thread.Sleep(3000);
                    }
                }
            }
            catch (ThreadAbortException)
            { 
                // do nothing
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception in TcpListenerWorker");
            }
            Log.Info("TcpListenerWorker stopped");
        }

        /// <summary>
        /// Rebuilds the UDP sockets when the count differs or when any address differs at the same
        /// position, so a reordering also counts as a change. For example, a snapshot [A, B]
        /// against a current list [B, A] triggers a rebuild. Errors only go to the console.
        /// </summary>
        void OnPollNetworkInterfaces(object state)
        {
            try
            {
                var interfaces = GetNetworkInterfaces();
                bool reinit = false;

                reinit |= interfaces.Count != _localNetworkIPList.Count;

                if (!reinit)
                {
                    for (int i = 0; i < interfaces.Count; i++)
                    {
                        if (!interfaces[i].Equals(_localNetworkIPList[i]))
                        {
                            reinit = true;
                            break;
                        }
                    }
                }

                if (reinit)
                {
                    // Only the UDP side is rebuilt. The TCP listener, the accepted clients and the
                    // receiver's TCP connection are left as they are.
                    InitUDP();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Makes the same TCP-mode test as the constructor, using _tcpIP. _tcpIP stays non-empty in
        /// that mode, so timer polls never create multicast sockets there.
        /// </summary>
        void InitUDP()
        {
            if (_receiver && ConfigurationManager.AppSettings["useTcpForEFM"] == "true" && !string.IsNullOrEmpty(_tcpIP))
            {
                // tcp path
                return;
            }

            Log.Info("InitUDP");
            // The old sockets are closed before new ones bind the same port. A Receive blocked on
            // the old socket then ends through one of its exception handlers and returns null.
            if (_udp != null)
            {
                _udp.Close();
                _udp = null;
            }

            lock (_udpSenders)
            {
                foreach (var s in _udpSenders)
                {
                    s.Close();
                }
                _udpSenders.Clear();
            }


            // The snapshot is taken before the receiver or sender setup reads it, so the sockets
            // and the timer's comparison use the same list.
            _localNetworkIPList = GetNetworkInterfaces();
            if (_receiver)
            {
                InitUDPReceiver();
            }
            else
            {
                InitUDPSender();
            }
        }

        /// <summary>
        /// Despite its name, returns addresses rather than interfaces. It collects every unicast
        /// address that is not IPv6 from each interface that is up and supports multicast, in
        /// enumeration order. An interface that throws SocketException is skipped.
        /// </summary>
        List<IPAddress> GetNetworkInterfaces()
        {
            List<IPAddress> ret = new List<IPAddress>();
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    if (netInterface.OperationalStatus != OperationalStatus.Up || !netInterface.SupportsMulticast)
                        continue;

                    var props = netInterface.GetIPProperties();
                    for (int i = 0; i < props.UnicastAddresses.Count; i++)
                    {
                        var addr = props.UnicastAddresses[i].Address;
                        if (addr.AddressFamily != AddressFamily.InterNetworkV6)
                            ret.Add(addr);
                    }
                }
                catch (SocketException)
                {
                    // ignore interface
                }
            }

            return ret;
        }

        /// <summary>
        /// A null ip gives a null endpoint.
        /// </summary>
        void InitMulticastEndPoint()
        {
            if (_ip == null)
            {
                _multicast = null;
                return;
            }

            _multicast = new IPEndPoint(IPAddress.Parse(_ip), _port);
        }

        /// <summary>
        /// The listener thread is aborted before the listener is stopped, so the worker ends
        /// through ThreadAbortException instead of entering its 3 s retry loop.
        /// </summary>
        public void Dispose()
        {
            if (_udp != null)
            {
                _udp.Close();
                _udp = null;
            }

            lock(_udpSenders)
            {
                foreach (var s in _udpSenders)
                {
                    s.Close();
                }
            }

            if(_tcpListenerThread != null)
            {
                _tcpListenerThread.Abort();
                _tcpListenerThread = null;
            }

            if(_tcpListener != null)
            {
                _tcpListener.Stop();
                _tcpListener = null;
            }
            
            lock(_tcpSenders)
            {
                foreach(var s in _tcpSenders)
                {
                    s.Close();
                }
            }

            if (_networkPollTimer != null)
            {
                _networkPollTimer.Dispose();
                _networkPollTimer = null;
            }
        }

        /// <summary>
        /// ReuseAddress is set before Bind so other sockets can share _port. Group membership is
        /// added once per local address so datagrams arriving on each interface are delivered. A
        /// failure for one address is logged and the loop continues with the others.
        /// </summary>
        void InitUDPReceiver()
        { 
            Log.Info("Init UDP Receiver");
            _udp = new UdpClient();
            try
            {
                Log.Info("Set socket options");
                _udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _udp.ExclusiveAddressUse = false;
                
                _udp.Client.Bind(new IPEndPoint(IPAddress.Any, _port));

                Log.Info("Bind to networks");

                foreach (var addr in _localNetworkIPList)
                {
                    try
                    {
                        Console.WriteLine($"StreamReceiver Adding membership for: {addr.ToString()}");
                        Log.Info($"StreamReceiver Adding membership for: { addr.ToString()}");

                        var mo = new MulticastOption(IPAddress.Parse(_ip), addr);

                        _udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mo);
                        
                        Console.WriteLine("Membership added");
                        Log.Info("Membership added");
                    }
                    catch (SocketException ex)
                    {
                        Log.Error(ex, "Error setting socket option");
                    }
                }

                Log.Info("Join multicast group: " + _ip);
                // This extra join lets the system pick the interface. If it throws, the outer
                // handlers log the error, and the per-address memberships already added stay in
                // place.
                _udp.JoinMulticastGroup(IPAddress.Parse(_ip));
                Log.Info("InitReceiver done");
            }
            catch (ObjectDisposedException ex)
            {
                Console.WriteLine(ex.ToString());
                Log.Error(ex, "Error");
            }
            catch (SocketException ex)
            {
                Console.WriteLine(ex.ToString());
                Log.Error(ex, "Error");
            }
            catch (ArgumentNullException ex)
            {
                Console.WriteLine(ex.ToString());
                Log.Error(ex, "Error");
            }
            catch (System.Security.SecurityException ex)
            {
                Console.WriteLine(ex.ToString());
                Log.Error(ex, "Error");
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.ToString());
                Log.Error(ex, "Error");
            }
        }

        /// <summary>
        /// Blocks until data arrives and returns one chunk, or returns null when there is nothing
        /// to return. The branches are tried in order: the UDP socket, a connected TCP client, a
        /// reconnect in TCP mode, and null in sender mode. Callers treat null as "try again". The
        /// attribute lets the debugger step over this method as non-user code.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public byte[] Receive()
        {
            try
            {
                // The local copy keeps the timer from swapping or nulling _udp between the null
                // check and the call.
                var udp = _udp;
                if (_receiver && udp != null)
                {
                    // Each call returns exactly one datagram.
                    byte[] receiveBytes = udp.Receive(ref _multicast);
                    return receiveBytes;
                }
                else if(_receiver && _tcpReceiver != null && _tcpReceiver.Client != null && _tcpReceiver.Client.Connected)
                {
                    try
                    {
                        // TCP is a byte stream, so one read returns whatever has arrived, up to
                        // 65535 bytes. A message sent by one Send may therefore come back split
                        // across calls or joined with the next one.
                        int len = _tcpReceiver.Client.Receive(_tcpReveiveBuf, 0, _tcpReveiveBuf.Length, SocketFlags.None);
                        // A length of 0 means the peer closed the connection, so the connection
                        // is reopened and null is returned.
                        if(len > 0 && len <= _tcpReveiveBuf.Length)
                        {
                            byte[] buf = new byte[len];
                            Array.Copy(_tcpReveiveBuf, buf, len);
                            return buf;
                        }
                        else
                        {
                            InitTCPClient();
                            return null;
                        }
                    }
                    catch
                    {
                        // Any read error closes and reopens the connection, and the reconnect
                        // blocks inside this call.
                        InitTCPClient();
                        return null;
                    }
                   
                }
                else if (_receiver && ConfigurationManager.AppSettings["useTcpForEFM"] == "true" && !string.IsNullOrEmpty(_tcpIP))
                {
                    // With no live connection, each call makes one reconnect attempt. A caller
                    // that loops on Receive retries with no pause other than the connect itself.
                    InitTCPClient();
                    return null;
                }
                else
                {
                    return null;
                }
            }
            catch (SocketException ex)
            {                
                Log.Error(ex, "Error receiving");
                return null;
            }
            catch (ObjectDisposedException ex)
            {
                Log.Error(ex, "Error receiving");
                return null;
            }
        }

        /// <summary>
        /// Each socket is bound to one local address and the multicast port, so its datagrams carry
        /// that address as their source. An address that fails to bind is written to the console
        /// and gets no socket.
        /// </summary>
        void InitUDPSender()
        {
            Log.Info("Init UDP Sender");
            lock (_udpSenders)
            {
                foreach (var ip in _localNetworkIPList)
                {
                    try
                    {
                        var s = new UdpClient();
                        s.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        s.ExclusiveAddressUse = false;

                        s.Client.Bind(new IPEndPoint(ip, _port));

                        _udpSenders.Add(s);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing in receiver mode. Otherwise msg goes out as one datagram from each sender
        /// socket, and then the same bytes go to each accepted TCP client.
        /// </summary>
        public void Send(byte[] msg)
        {
            if (!_receiver)
            {
                lock (_udpSenders)
                {
                    foreach (var s in _udpSenders)
                    {
                        // Sends to every interface socket. A socket that fails is logged and
                        // the rest still send.
                        try
                        {
                            s.Send(msg, msg.Length, _multicast);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error sending");
                        }
                    }
                }

                lock(_tcpSenders)
                {
                    // Failed clients are collected and removed after the loop, because removing
                    // them from _tcpSenders during the foreach would throw
                    // InvalidOperationException.
                    List<TcpClient> cleanUp = new List<TcpClient>();
                    foreach(var c in _tcpSenders)
                    {
                        try
                        {
                            // Connected reflects the last operation on the socket, so a peer that
                            // closed is often found only when a later Send fails.
                            if(c.Client != null && c.Client.Connected)
                            {
                                c.Client.Send(msg, 0, msg.Length, SocketFlags.None);
                            }
                            else
                            {
                                cleanUp.Add(c);
                            }
                        }
                        catch
                        {
                            cleanUp.Add(c);
                        }
                    }

                    foreach(var c in cleanUp)
                    {
                        try
                        {
                            c.Close();
                        }
                        catch
                        { }
                        _tcpSenders.Remove(c);
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Slot i holds the value for time bufferStartTime + i * samplePeriod, with times being ints in
    /// the same unit as dt. double.MaxValue is returned for any time the buffer cannot answer.
    /// </summary>
    public class CurveBuffer : ICurveBuffer
    {
        private int samplePeriod;
        private int bufferStartTime;
        private List<double> sampleData;
        double squareLow;
        double squareHigh;
        /// <summary>
        /// Counted in samples, not time units.
        /// </summary>
        int squareHalfPeriod;

        // Constructors
        public CurveBuffer(int timestamp, int dt)
        {
            // Both fill levels are double.MaxValue, the same value GetSample returns for times
            // outside the buffer, so slots filled after a large gap read like missing data at
            // exact slot times.
            squareLow = double.MaxValue;
            squareHigh = double.MaxValue;
            squareHalfPeriod = 100;

            // dt is the divisor in AddData, GetSample and DropDataBefore, so it must not be zero.
            this.samplePeriod = dt;
            this.bufferStartTime = timestamp;
            this.sampleData = new List<double>();
        }

        /// <summary>
        /// cnt is the number of leading input samples that fall on slots already filled. Those are
        /// skipped and the rest are appended. For example, with nextIndex 12, inputIndex 10 and 5
        /// samples, cnt is 2, so samples[2..4] are appended and Count becomes 17. If cnt is at
        /// least sampleCnt, nothing is added. As called from AddData, cnt is never negative.
        /// </summary>
        void AddNewData(int nextIndex, int inputIndex, double[] samples, int sampleCnt)
        {
            int cnt = nextIndex - inputIndex;
            if(cnt >= sampleCnt)
            {
                return;
            }
            if (cnt != 0)
            {
                Console.WriteLine("Dropping input. "+ cnt.ToString() + " samples");
                
            }
            for(int i = cnt; i < sampleCnt; i++)
            {
                this.AddSample(samples[i]);
            }
        }

        /// <summary>
        /// inputIndex comes from integer division, so an unaligned time rounds toward the start.
        /// For example, with start 1000, period 250 and firstSampleTime 2100, inputIndex is 1100 /
        /// 250 = 4. With Count 4 the samples are appended directly, and with Count 3 one padding
        /// slot is added first.
        /// </summary>
        public void AddData(int firstSampleTime, double[] samples)
        {
            //Add data assuming it fits between the current sampleData timestamps and buffer contents is in the same rate

            int cnt = samples.Length;
            // A start time of 0 with no samples means the buffer is empty or was cleared, so the
            // first data sets the time origin. Data that starts at time 0 keeps that origin.
            if (this.bufferStartTime == 0 && this.sampleData.Count == 0)
            {
                this.bufferStartTime = firstSampleTime;
            }

            int nextIndex = this.sampleData.Count;
            int inputIndex = (firstSampleTime - this.bufferStartTime) / this.samplePeriod;

            // A gap of more than 50 slots is filled in blocks of 2 * squareHalfPeriod (200)
            // samples, and the fill stops at inputIndex. For example, with Count 10 and
            // inputIndex 100, the buffer grows to 100. AddNewData then skips no input
            // samples.
            if(inputIndex > nextIndex + 50)
            {
                Console.WriteLine("Dropped data");
                while (this.sampleData.Count < inputIndex)
                {
                    for (int i = 0; i < squareHalfPeriod && this.sampleData.Count < inputIndex; i++)
                    {
                        this.sampleData.Add(squareLow);
                    }
                    for (int i = 0; i < squareHalfPeriod && this.sampleData.Count < inputIndex; i++)
                    {
                        this.sampleData.Add(squareHigh);
                    }
                }
                // After the fill, Count equals inputIndex, so AddNewData skips nothing and appends
                // every sample.
                AddNewData(sampleData.Count, inputIndex, samples, cnt);
            }
            else if(inputIndex > nextIndex)
            {
                Console.WriteLine("Dropped data");
                // samples must be non-empty here because samples[0] is read. For example, with
                // Count 10 and inputIndex 13, three copies of samples[0] are added before the new
                // data.
                while (this.sampleData.Count < inputIndex)
                {
                    this.sampleData.Add(samples[0]);
                }
                AddNewData(sampleData.Count, inputIndex, samples, cnt);
            }
            else
            {
                // This branch covers exact continuation (cnt 0) and input that overlaps existing
                // slots.
                AddNewData(nextIndex, inputIndex, samples, cnt);
            }
        }

        public void AddSample(double sample)
        {
            this.sampleData.Add(sample);
        }

        public void DropDataBefore(int time)
        {
            // time is absolute, as in GetSample. The start moves forward by exactly the removed
            // slots. RemoveRange throws if index is greater than Count.
            int index = (time - this.bufferStartTime) / this.samplePeriod;
            // For example, with start 1000, period 250 and time 1600, index is 2. Two slots are
            // removed and the start becomes 1500, so time 1600 can still be interpolated. A time
            // before the start gives a negative index, and RemoveRange then throws.
            this.sampleData.RemoveRange(0, index);
            this.bufferStartTime = this.bufferStartTime + index * this.samplePeriod;
        }

        public void ClearData()
        {
            // Resetting the start to 0 with an empty list makes the next AddData take its
            // firstSampleTime as the new origin. samplePeriod is kept.
            this.bufferStartTime = 0;
            this.sampleData.Clear();
        }


        /// <summary>
        /// For example, with start 0, period 250 and samples [10, 20]: time 100 gives remainder 100
        /// and index 0, so the result is 10 + 10 * 100 / 250 = 14; time 250 returns 20 exactly;
        /// time 300 would need slot 2, so double.MaxValue is returned.
        /// </summary>
        public double GetSample(int time)
        {
            time = time - this.bufferStartTime;
            if (time < 0)
            {
                return  double.MaxValue;
            }

            int samplePeriods = time % this.samplePeriod;
            int beginIndex = time / this.samplePeriod;

            if (samplePeriods == 0)
            {
                // Time is exact
                if (beginIndex >= this.sampleData.Count)
                {
                    return double.MaxValue;
                }
                else
                {
                    return this.sampleData[beginIndex];
                }
            }
            else
            {
                // Interpolate if needed
                if (beginIndex + 1 >= this.sampleData.Count)
                {
                    return double.MaxValue;
                }
                else
                {
                    double a = this.sampleData[beginIndex];
                    double b = this.sampleData[beginIndex + 1];
                    return a + (b - a) * samplePeriods / this.samplePeriod;
                }
            }
        }

        /// <summary>
        /// Samples at from, from + dt and so on while the time is below to. For example, from 0, to
        /// 1000 and dt 250 give times 0, 250, 500 and 750. from &gt;= to gives an empty list, and
        /// dt must be positive.
        /// </summary>
        public override List<double> GetSamplesArray(int from, int to, int dt)
        {
            List<double> ret = new List<double>();
            for(int i = from; i < to; i+=dt)
            {
                ret.Add(GetSample(i));
            }
            return ret;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by a caller change the buffer.
        /// </summary>
        public List<double> Samples { get { return this.sampleData; } }
    }   

    /// <summary>
    /// The phases come from the XML parsed by CtgPatternType.FromXml. Tick cycles through them,
    /// holding each phase for a random time between its MinDuration and MaxDuration, scaled by
    /// 1000.
    /// </summary>
    class CtgGenerationPattern
    {
        private int currentPhase = 0;
        private Zalrevel.ScenarioFileLib.CtgPatternType patt;
    
        /// <summary>
        /// The setter does not change the phase directly. It stores an override that the next
        /// unblocked Tick applies modulo the phase count. For example, with 3 phases, Step = 5
        /// leads to phase 2. Setting -1 cancels a pending override.
        /// </summary>
        public int Step { get { return currentPhase; } set { overridePhase = value; } }

        public CtgGenerationPattern(string xml)
        {
            patt = new Zalrevel.ScenarioFileLib.CtgPatternType();
            patt.FromXml(xml);
            this.IsCombined = false;
            this.IsFHR = false;
            this.IsBV = false;
            this.IsUA = false;
            // The first known parameter family found sets its own flag. A parameter from another
            // family sets IsCombined, clears the three family flags and stops the scan. For
            // example, FhrBaseline followed by UaHeight ends with only IsCombined true. Unlisted
            // ids are ignored, so a pattern with none of them leaves every flag false.
            foreach (Zalrevel.ScenarioFileLib.CtgPhase phase in patt.PhaseCol)
            {
                foreach(Zalrevel.ScenarioFileLib.CtgParam param in phase.ParamCol)
                {
                    switch(param.Id)
                    {
                        case "FhrBaseline":
                        case "FhrOffset":
                        case "FhrAcc":
                        case "FhrLateDecel":
                        case "FhrVariableDecel":
                        case "FhrSynchedDecel":
                        case "FhrEarlyDecel":
                        case "FhrSinusoid":
                        case "FhrCustomDecel":
                        case "FhrCustomDecelDepth":
                        case "FhrCustomDecelSmooth":
                        case "FhrCustomDecelSlope":
                        case "FhrCustomDecelAccTime":
                        case "FhrCustomDecelDecTime":
                        case "FhrCustomDecelPreTime":
                        case "FhrCustomDecelDuration":
                            if (this.IsUA || this.IsBV)
                            {
                                this.IsCombined = true;
                                // This break leaves only the switch. The IsCombined check after
                                // the switch then ends the parameter loop.
                                break;
                            }
                            this.IsFHR = true;
                            break;
                        case "LTVGain":
                        case "LTVFreq":
                        case "STVGain":
                            if(this.IsUA || this.IsFHR)
                            {
                                this.IsCombined = true;
                                break;
                            }
                            this.IsBV = true;
                            break;
                        case "UaBaseline":
                        case "UaOffset":
                        case "UaDuration":
                        case "UaHeight":
                        case "UaInterval":
                            if (this.IsFHR || this.IsBV)
                            {
                                this.IsCombined = true;
                            }
                            else
                            {
                                this.IsUA = true;
                            }
                            break;
                        default:
                            break;
                    }
                    if(this.IsCombined)
                    {
                        this.IsFHR = false;
                        this.IsBV = false;
                        this.IsUA = false;
                        break;
                    }
                }

                // The inner break leaves only the parameter loop, so this second check is needed
                // to stop scanning the remaining phases.
                if (this.IsCombined)
                    break;
            }
        }

        /// <summary>
        /// The pattern must have at least one phase. With a single phase, expiresAt becomes 0 and
        /// every later Tick returns null, so that phase stays in effect.
        /// </summary>
        public Zalrevel.ScenarioFileLib.CtgPhase Init(int timestamp)
        {
            currentPhase = 0;
            var ret = patt.PhaseCol[currentPhase];
            if (patt.PhaseCol.Count > 1)
            {
                // rnd.Next(1000) gives 0 to 999, so the duration runs from MinDuration up to just
                // under MaxDuration. For example, with Min 30, Max 60 and a draw of 500: 30 * 500
                // / 1000 + 30 = 45, so expiry is timestamp + 45000.
                expiresAt = timestamp + (1000 * ((ret.MaxDuration - ret.MinDuration) * rnd.Next(1000) / 1000 + ret.MinDuration));
            }
            else
            {
                expiresAt = 0;
            }
            return ret;
        }

        /// <summary>
        /// A non-null result means a new phase has started and a new expiry has been set; null
        /// means no change. expiresAt -1 means Init has not run, and 0 means a single phase. The
        /// block check comes before the override check, so a pending Step override waits until
        /// blocking ends.
        /// </summary>
        public Zalrevel.ScenarioFileLib.CtgPhase Tick(int timestamp, bool blockPhaseChange = false)
        {            
            if(expiresAt == -1)
            {
                return Init(timestamp);
            }
            else if(expiresAt == 0)
            {
                return null;
            }
            else if(blockPhaseChange)
            {
                return null;
            }
            else if(overridePhase != -1)
            {
                currentPhase = overridePhase % patt.PhaseCol.Count;
                overridePhase = -1;
            }
            else if(expiresAt <= timestamp)
            {                
                // Wraps around to the start. For example, with 3 phases, phase 2 is followed by
                // phase 0.
                currentPhase = (currentPhase + 1) % patt.PhaseCol.Count;                
            }
            else
            {
                return null;
            }

            var ret = patt.PhaseCol[currentPhase];
            // The new expiry is measured from this tick's timestamp, not from the old expiry, so a
            // late tick shifts every later phase.
            expiresAt = timestamp + (1000 * ((ret.MaxDuration - ret.MinDuration) * rnd.Next(1000) / 1000 + ret.MinDuration));
            return ret;
        }

        public bool IsCombined { get; set; }

        public bool IsFHR { get; set; }

        public bool IsBV { get; set; }

        public bool IsUA { get; set; }

        Random rnd = new Random();
        /// <summary>
        /// -1 means Init has not run yet, and 0 marks a single-phase pattern that never changes
        /// phase.
        /// </summary>
        int expiresAt = -1;
        /// <summary>
        /// -1 means no Step override is pending.
        /// </summary>
        int overridePhase = -1;
    }
}
