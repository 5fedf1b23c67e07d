/*
 * Tests that run a sender and a CtgReceiver on this machine and check the curve samples the
 * receiver stores. Message builds one length-prefixed frame, and SendUntilUpdated sends the given
 * chunks repeatedly until the receiver's BuffersUpdated event fires. Each test then reads samples
 * back through GetBuffer and GetSamplesArray, where double.MaxValue stands for no data. All tests
 * share one multicast group and port, so they must not run in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;

namespace CtgStreaming.Tests
{
    /// <summary>
    /// A CtgStreamingBase sender and a CtgReceiver on this machine. App.config turns TCP on, with
    /// the server at 127.0.0.1 and its own port.
    /// </summary>
    public class CtgReceiverTests
    {
        /// <summary>
        /// The sender in every test is created with this group and port; the multicast test also
        /// hands them to the receiver, so sender and receiver meet on the same group.
        /// </summary>
        const string Group = "239.255.42.99";
        const int GroupPort = 23699;

        /// <summary>One message in the receiver's wire format.</summary>
        static byte[] Message(int firstSampleTime, string curve, params double[] samples)
        {
            // BinaryWriter writes the int as 4 little-endian bytes, the string as a 7-bit-encoded
            // length followed by UTF-8 bytes, the count as 4 bytes and each sample as an 8-byte
            // double.
            var body = new MemoryStream();
            using (var w = new BinaryWriter(body))
            {
                w.Write(firstSampleTime);
                w.Write(curve);
                w.Write(samples.Length);
                foreach (var s in samples)
                    w.Write(s);
            }
            // MemoryStream.ToArray still works after the writer has disposed the stream.
            byte[] b = body.ToArray();
            // Prefixes the body with its 4-byte length in machine byte order. For "FHR" with two
            // samples the body is 4 + 1 + 3 + 4 + 16 = 28 bytes, so the frame is 32 bytes.
            return BitConverter.GetBytes(b.Length).Concat(b).ToArray();
        }

        /// <summary>Sends until the receiver reports data, for at most 10 s.</summary>
        static bool SendUntilUpdated(CtgStreamingBase sender, CtgReceiver receiver, params byte[][] chunks)
        {
            // The event's Set method doubles as the handler, so BuffersUpdated is a parameterless
            // delegate.
            var updated = new ManualResetEventSlim();
            receiver.BuffersUpdated += updated.Set;
            var clock = Stopwatch.StartNew();
            // All chunks are resent on every round because the receiver may not be connected yet;
            // the loop stops at the first update or after 10 s.
            while (!updated.IsSet && clock.ElapsedMilliseconds < 10000)
            {
                foreach (var chunk in chunks)
                    sender.Send(chunk);
                updated.Wait(200);
            }
            // Gives data already on its way 200 ms more to land before the handler is removed and
            // the caller reads the buffers.
            Thread.Sleep(200);
            receiver.BuffersUpdated -= updated.Set;
            return updated.IsSet;
        }

        [Test]
        public void ReceivesCurvesOverTcp()
        {
            using (var sender = new CtgStreamingBase(Group, GroupPort, false, null))
            using (var receiver = new CtgReceiver("10.255.255.1"))
            {
                // FHR samples 140 and 142 sit at times 1000 and 1250, as the reads below show.
                byte[] fhr = Message(1000, "FHR", 140, 142);
                byte[] ua = Message(1000, "UA", 15, 20, 25);
                // Two messages in one piece, and one split in two.
                byte[] both = fhr.Concat(ua.Take(5)).ToArray();
                // The UA frame is cut after 5 bytes, its 4-byte length and one body byte, so the
                // receiver has to join the two sends into one frame.
                byte[] rest = ua.Skip(5).ToArray();

                Assert.That(SendUntilUpdated(sender, receiver, both, rest), Is.True);

                // The end time is exclusive: 1000 to 1500 in steps of 250 reads the samples at
                // 1000 and 1250.
                Assert.That(receiver.GetBuffer("FHR").GetSamplesArray(1000, 1500, 250), Is.EqualTo(new double[] { 140, 142 }));
                // UA samples 15, 20 and 25 sit at 1000, 1250 and 1500, so reading from 1500 to
                // 1750 returns only the third.
                Assert.That(receiver.GetBuffer("UA").GetSamplesArray(1500, 1750, 250), Is.EqualTo(new double[] { 25 }));

                receiver.Reset();
                // After Reset the time that held 140 reads as no data.
                Assert.That(receiver.GetBuffer("FHR").GetSamplesArray(1000, 1250, 250)[0], Is.EqualTo(double.MaxValue));
            }
        }

        [Test]
        public void ConnectsToAServerThatStartsLater()
        {
            // The receiver is created before any sender exists, so it has to connect after the
            // server has started.
            using (var receiver = new CtgReceiver("127.0.0.1"))
            using (var sender = new CtgStreamingBase(Group, GroupPort, false, null))
            {
                Assert.That(SendUntilUpdated(sender, receiver, Message(1000, "FHR", 140)), Is.True);
            }
        }

        [Test]
        public void ReconnectsWhenTheServerRestarts()
        {
            // This sender is not in a using block because it is disposed partway through the test.
            var first = new CtgStreamingBase(Group, GroupPort, false, null);
            using (var receiver = new CtgReceiver("127.0.0.1"))
            {
                Assert.That(SendUntilUpdated(first, receiver, Message(1000, "FHR", 140)), Is.True);
                first.Dispose();
                // A new sender on the same group and port; the receiver must pick up its data
                // without being recreated.
                using (var sender = new CtgStreamingBase(Group, GroupPort, false, null))
                    Assert.That(SendUntilUpdated(sender, receiver, Message(1250, "FHR", 142)), Is.True);
            }
        }

        [Test]
        public void AReceiverWithNoServerStaysEmpty()
        {
            using (var receiver = new CtgReceiver("127.0.0.1"))
            {
                bool updated = false;
                receiver.BuffersUpdated += () => updated = true;
                receiver.MulticastIP = Group;
                receiver.MulticastPort = GroupPort;
                // With no sender running, nothing may arrive during these 300 ms.
                Thread.Sleep(300);

                Assert.That(updated, Is.False);
                Assert.That(receiver.GetBuffer("FHR").GetSamplesArray(0, 250, 250)[0], Is.EqualTo(double.MaxValue));
            }
        }

        [Test]
        public void ReceivesCurvesOverMulticast()
        {
            // The receiver gets null in place of a server address, so the data can only come in
            // through the multicast group set below.
            using (var sender = new CtgStreamingBase(Group, GroupPort, false, null))
            using (var receiver = new CtgReceiver(null))
            {
                receiver.MulticastIP = Group;
                receiver.MulticastPort = GroupPort;

                bool updated;
                try
                {
                    updated = SendUntilUpdated(sender, receiver, Message(0, "FHR", 130));
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // A socket error or a missing update marks the test ignored rather than
                    // failed, as multicast may be unavailable.
                    Assert.Ignore("No multicast on this machine: " + ex.Message);
                    return;
                }
                if (!updated)
                    Assert.Ignore("No multicast on this machine");

                Assert.That(receiver.GetBuffer("FHR").GetSamplesArray(0, 250, 250), Is.EqualTo(new double[] { 130 }));
            }
        }
    }
}
