/*
 * The tests cover a set of client helpers. FolderManager lists cases and maps temporary and
 * session paths. ScenarioExtractor reads a comment from a scenario archive or from the store's
 * map. TelemetryRelayManager runs the cached-event relay between its server and client sides.
 * Parameter visibility groups silence handlers while hidden. The last tests cover Messenger's
 * type-keyed publish and Profiler's counting. SetUp marks the server connection as working and
 * makes a fresh folder, which TearDown deletes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using NetClientLib;
using NetParamLibCS;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace ObsaVex.Tests
{
    [TestFixture]
    public class OtherTests
    {
        /// <summary>
        /// The per-test folder from Server.NewFolder; the case, archive and relay-cache tests write
        /// into it.
        /// </summary>
        private string folder;

        [SetUp]
        public void Connect()
        {
            // The connection flag is set before TestSetup.Connected, and both are set before any
            // manager or parameter is used.
            NetClientManager.sGet().ServerConnectionOk = true;
            TestSetup.Connected();
            folder = Server.NewFolder();
        }

        [TearDown]
        public void Clean()
        {
            Directory.Delete(folder, true);
        }

        [Test]
        public void CasesAreListedByFilter()
        {
            // Of the four files only the .scx one matches the flat filter. The nested c.scx is
            // also found, so the flat search goes into subfolders.
            foreach (string name in new[] { "a.scx", "t.thx", "b.txt", "noext" })
                File.WriteAllText(Path.Combine(folder, name), "");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "c.scx"), "");

            var flat = FolderManager.Get().GetCases(folder, ".scx");
            Assert.That(flat.Select(e => Path.GetFileName(e.path)), Is.EquivalentTo(new[] { "a.scx", "c.scx" }));

            // With no filter and tree mode on, a.scx and t.thx appear without their extensions,
            // b.txt and noext are left out, and the subfolder becomes a node.
            var tree = FolderManager.Get().GetCases(folder, null, true);
            Assert.That(tree.Select(e => e.niceName), Is.EquivalentTo(new[] { "sub", "a", "t" }));
            // The one entry under the sub node has a relative path that starts at the root
            // folder's own name, not below it.
            Assert.That(tree.Single(e => e.niceName == "sub").next.Single().relativePath, Is.EqualTo(Path.Combine(Path.GetFileName(folder), "sub")));
        }

        [Test]
        public void TempNamesAndSessionFolders()
        {
            string temp = Path.Combine(Path.GetTempPath(), "obsavex-temp-name.txt");
            // A file already sits at the temp path. GetTempName returns that path, which keeps the
            // file name but sits in the temp folder, and removes the file there.
            File.WriteAllText(temp, "old");
            Assert.That(FolderManager.GetTempName(Path.Combine(folder, "obsavex-temp-name.txt")), Is.EqualTo(temp));
            Assert.That(File.Exists(temp), Is.False);

            Assert.That(FolderManager.Get().MakeRelativeServerPath(Path.Combine(folder, "x.scx")), Is.EqualTo(Path.Combine("CurrentSession", "x.scx")));
            // The call leaves the session folder existing, under the machine name and the client
            // name.
            string session = FolderManager.Get().GetCurrentSessionFolder();
            Assert.That(Directory.Exists(session), Is.True);
            Assert.That(session, Does.EndWith(Path.Combine(Environment.MachineName, "TestClient", "CurrentSession")));
        }

        [Test]
        public void ScenarioCommentIsReadFromItsArchive()
        {
            string file = Path.Combine(folder, "case.sce");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // Extra-field lengths of 6, 0 and 4 force the reader to skip each extra field by
                // its length. Commenx.txt has the same length as Comment.txt, so only an exact
                // name match can pick the right entry.
                StoredEntry(writer, "Other.txt", "skip me", 6);
                StoredEntry(writer, "Commenx.txt", "not this", 0);
                StoredEntry(writer, "Comment.txt", "Line one\tLine two\r\n", 4);
            }
            // The tab becomes CRLF and the trailing CRLF is dropped.
            Assert.That(ScenarioExtractor.getComment(file), Is.EqualTo("Line one\r\nLine two"));
            // A path to a file that does not exist throws rather than giving an empty comment.
            Assert.That(() => ScenarioExtractor.getComment(Path.Combine(folder, "case.zip")), Throws.Exception);

            string simStore = Path.Combine(folder, "store.scx");
            // A store scenario's comment comes from the static map, with no file at all, and gets
            // the same tab conversion. The key is removed afterwards because the map outlives the
            // test.
            Simbox.Client.SimboxManager.SimStoreScenarios[simStore] = "From\tstore";
            Assert.That(ScenarioExtractor.getComment(simStore), Is.EqualTo("From\r\nstore"));
            Simbox.Client.SimboxManager.SimStoreScenarios.Remove(simStore);
        }

        /// <summary>A stored zip entry: local header with the given extra field length, name and data.</summary>
        private static void StoredEntry(BinaryWriter writer, string name, string text, short extraLength)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            // Fields follow the zip local-header order: the signature, version 20, flags 0, method
            // 0 (stored), then a zero time/date and CRC. Both sizes are the data length because
            // nothing is compressed.
            writer.Write(0x04034b50);
            writer.Write((short)20);
            writer.Write((short)0);
            writer.Write((short)0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(data.Length);
            writer.Write(data.Length);
            writer.Write((short)name.Length);
            writer.Write(extraLength);
            // The name goes in as ASCII, so name.Length equals its byte count. The extra field is
            // zero bytes that the reader must step over.
            writer.Write(Encoding.ASCII.GetBytes(name));
            writer.Write(new byte[extraLength]);
            writer.Write(data);
        }

        /// <summary>
        /// The relay's constructor asks WMI for the OS name, which Mono does not implement, so the
        /// protocol runs on an instance whose cache folder is set directly.
        /// </summary>
        private TelemetryRelayManager Relay()
        {
            // GetUninitializedObject skips the constructor, so every field keeps its default. Only
            // the private cache folder is set, through reflection, which points the relay at this
            // test's folder.
            var relay = (TelemetryRelayManager)FormatterServices.GetUninitializedObject(typeof(TelemetryRelayManager));
            typeof(TelemetryRelayManager).GetField("_cacheFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(relay, folder);
            return relay;
        }

        [Test]
        public void RelaySendsTheLastCachedEventAndRemovesItWhenSent()
        {
            TelemetryRelayManager relay = Relay();
            // Creating a relay request caches the event as a file in the cache folder.
            relay.Create3GRelayRequest(new Zalrevel.Events.Models.ApplicationSessionEnd(), "app");

            // The server side answers a send request with JSON carrying IsSuccess, EventType and
            // EventData. EventData is itself a JSON string.
            JObject data = JObject.Parse(relay.OnRelayRequestChangedOnServer(relay.Create3GRelaySendRequest()));
            Assert.That((bool)data["IsSuccess"], Is.True);
            Assert.That((string)data["EventType"], Is.EqualTo("ApplicationSessionEnd"));
            Assert.That((string)JObject.Parse((string)data["EventData"])["ApplicationName"], Is.EqualTo("app"));

            string sentType = null;
            // The client side hands the event JSON and its type to the sender delegate. It returns
            // the reply meant for the server and whether the event was sent.
            var (reply, sent) = relay.OnRelayRequestChangedOnClient(data.ToString(), (json, type) => { sentType = type; return true; });
            Assert.That(sent, Is.True);
            Assert.That(sentType, Is.EqualTo("ApplicationSessionEnd"));

            // Feeding the client's reply back to the server side deletes the cached file, which
            // empties the folder.
            relay.OnRelayRequestChangedOnServer(reply);
            Assert.That(Directory.GetFiles(folder), Is.Empty);

            // With nothing cached, the server reports IsSuccess false, and the client side then
            // returns a null reply and false.
            JObject empty = JObject.Parse(relay.OnRelayRequestChangedOnServer(relay.Create3GRelaySendRequest()));
            Assert.That((bool)empty["IsSuccess"], Is.False);
            Assert.That(relay.OnRelayRequestChangedOnClient(empty.ToString(), (json, type) => true), Is.EqualTo(((string)null, false)));
        }

        [Test]
        public void RelaySkipsACachedFileWithoutType()
        {
            TelemetryRelayManager relay = Relay();
            string bad = Path.Combine(folder, "_nameless.json");
            File.WriteAllText(bad, "{}");
            // The typeless file is backdated by an hour, so its age differs from the typed
            // event's. The reply still names the typed event.
            File.SetCreationTime(bad, DateTime.Now.AddHours(-1));
            File.SetLastWriteTime(bad, DateTime.Now.AddHours(-1));
            relay.Create3GRelayRequest(new Zalrevel.Events.Models.ApplicationSessionStart(), "app");

            JObject data = JObject.Parse(relay.OnRelayRequestChangedOnServer(relay.Create3GRelaySendRequest()));
            Assert.That((string)data["EventType"], Is.EqualTo("ApplicationSessionStart"));
        }

        [Test]
        public void VisibilityGroupsSwitchTheirHandlers()
        {
            ParameterContainerGroup group = ParameterVisibilityGroupManager.Get(this);
            // A second instance of the same class gets the very same group.
            Assert.That(ParameterVisibilityGroupManager.Get(new OtherTests()), Is.SameAs(group));
            int calls = 0;
            PropertyChangedEventHandler handler = (s, e) => calls++;
            // The value exists at 0 before the mirror is made, and creating the mirror calls the
            // handler no times.
            Server.Set("Visibility test", 0);
            group.createServerMirrorParameter("UT", "Visibility test", ParameterType.DOC, SendBehavior.SERVER, handler);
            // A group starts visible, so the handler hears changes before any visibility report.
            Server.Set("Visibility test", 5);
            Assert.That(calls, Is.EqualTo(1));
            calls = 0;

            group.parameterContainerVisibilityChanged(false);
            // Hiding and then showing the group calls the handler once even though the server
            // value did not change.
            group.parameterContainerVisibilityChanged(true);
            Assert.That(calls, Is.EqualTo(1));
            Server.Set("Visibility test", 1);
            Assert.That(calls, Is.EqualTo(2));

            // Shared visibility is kept per owner, and an owner can be any object. With its only
            // owner hidden, the group is hidden and changes stay silent.
            group.parmeterContainerSharedVisibilityChanged("first owner", false);
            Server.Set("Visibility test", 2);
            Assert.That(calls, Is.EqualTo(2));
            // A second owner showing the group makes it visible again, with one catch-up call,
            // while the first owner still reports hidden.
            group.parmeterContainerSharedVisibilityChanged(2, true);
            Assert.That(calls, Is.EqualTo(3));
            Server.Set("Visibility test", 3);
            Assert.That(calls, Is.EqualTo(4));

            // Once both owners report hidden, server changes reach the handler no more.
            group.parmeterContainerSharedVisibilityChanged(2, false);
            Server.Set("Visibility test", 4);
            Assert.That(calls, Is.EqualTo(4));
        }

        private class Note { public string Text; }
        private string received;
        private void OnNote(Note note) { received = note.Text; }

        [Test]
        public void MessengerDeliversToSubscribersOfTheType()
        {
            Messenger.Subscribe<Note>(OnNote);
            // Publish returns true when a subscriber of the message's type got it. A Uri has no
            // subscriber, so Publish gives false.
            Assert.That(Messenger.Publish(new Note { Text = "hello" }), Is.True);
            Assert.That(received, Is.EqualTo("hello"));
            Assert.That(Messenger.Publish(new Uri("http://localhost/")), Is.False);
        }

        private class Tick { }
        private int ticks;
        /// <summary>
        /// On its first call only, the handler subscribes itself again.
        /// </summary>
        private void OnTick(Tick tick) { if (ticks++ == 0) Messenger.Subscribe<Tick>(OnTick); }

        [Test]
        public void MessengerLetsAHandlerSubscribeWhileItRuns()
        {
            Messenger.Subscribe<Tick>(OnTick);
            // A subscription added while Publish runs is not called in that same publish, so the
            // count stays at 1.
            Assert.That(Messenger.Publish(new Tick()), Is.True);
            Assert.That(ticks, Is.EqualTo(1));
        }

        [Test]
        public void ProfilerCountsOnlyWhileEnabled()
        {
            // Profiler is static, so its entries are cleared before counting.
            Profiler.Clear();
            Profiler.Enabled = false;
            Profiler.Report("draw");
            Assert.That(Profiler.GetEntries(), Is.Empty);

            Profiler.Enabled = true;
            Profiler.Report("draw");
            Profiler.Report("draw");
            Profiler.Enabled = false;
            // Two reports under one name while enabled form one entry with Count 2, and the
            // description starts with that name and an opening bracket.
            Assert.That(Profiler.GetEntries().Single().Count, Is.EqualTo(2));
            Assert.That(Profiler.GetDescription(), Does.StartWith("draw("));
        }
    }
}
