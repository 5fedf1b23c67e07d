using System;
using System.Threading;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The queue that runs each callback on its worker thread once the callback's handle is signaled.</summary>
    public class SynchronizedCallQueueTests
    {
        [Test]
        public void ItemsAddedWhileTheWorkerWaits_AllRunInOrder()
        {
            using (var queue = new SynchronizedCallQueue())
            using (var first = new ManualResetEvent(false))
            using (var ready = new ManualResetEvent(true))
            using (var done = new ManualResetEvent(false))
            {
                string calls = "";
                Action<string> call = name => calls += name;

                // The worker waits on the first item's handle while the next two are added.
                queue.Add(first, call, "1");
                queue.Add(ready, call, "2");
                queue.Add(ready, new Action(() => done.Set()));
                first.Set();

                Assert.That(done.WaitOne(2000), Is.True);
                Assert.That(calls, Is.EqualTo("12"));
            }
        }
    }
}
