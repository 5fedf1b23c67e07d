/*
 * Checks the shared LogFilterManager: which log items are shown at a given level under the basic
 * and detailed views, how an element without a level counts, and that an unknown element throws
 * KeyNotFoundException. The selected view persists on the object Get returns, so TearDown resets
 * it to the basic view.
 */
using System.Collections.Generic;
using NUnit.Framework;
using UnifiedTools;
using Zalrevel.UnifiedLogLib;

namespace UnifiedTools.Tests
{
    public class LogFilterManagerTests
    {
        [TearDown]
        public void SelectBasicView()
        {
            LogFilterManager.Get().SelectedFilter = "LogFilter_BasicView";
        }

        [Test]
        public void ItemIsShownUpToTheLargerOfElementAndViewCaps()
        {
            var filter = LogFilterManager.Get();
            Assert.That(filter.SelectedFilter, Is.EqualTo("LogFilter_BasicView"));
            // Under the basic view Comment is shown up to level 5, so level 6 is hidden.
            Assert.That(filter.IsLogItemShown("Comment", 5), Is.True);
            Assert.That(filter.IsLogItemShown("Comment", 6), Is.False);
            Assert.That(filter.IsLogItemShown("ParameterValues", 2), Is.False);
            Assert.That(filter.IsLogItemShown("FinalUdvValues", 1), Is.True);

            var element = new LogElementType();
            element.LogItem.ChoiceSelectedElement = "FinalParameterValues";
            Assert.That(filter.IsLogItemShown(element), Is.False, "an item without a level counts as 999");
            element.Level = 1;
            Assert.That(filter.IsLogItemShown(element), Is.True);

            // The detailed view shows InitialUdvValues at level 5, which is a higher cap than the
            // basic view's.
            filter.SelectedFilter = "LogFilter_DetailedView";
            Assert.That(filter.IsLogItemShown("InitialUdvValues", 5), Is.True);
            Assert.That(() => filter.GetFilterLevel("NoSuchElement"), Throws.TypeOf<KeyNotFoundException>());
        }
    }
}
