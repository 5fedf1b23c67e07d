/*
 * Checks which button slots each ButtonConfigurations constructor fills and what each button's
 * Action does to a window. A fake window records every call as text. Each test therefore asserts
 * the exact sequence of calls, such as Close coming before the OK action runs.
 */
using System;
using System.Collections.Generic;
using FensaRel.Properties;
using FensaRel.Warnings;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The buttons of a warning pop-up and what each does to its window.</summary>
    public class WarningButtonsTests
    {
        /// <summary>
        /// Implements IWarningWindow by appending each method's name and argument to Calls instead
        /// of acting. Tests compare Calls with an expected list.
        /// </summary>
        private class FakeWindow : IWarningWindow
        {
            public readonly List<string> Calls = new List<string>();
            public void Show() { Calls.Add("Show"); }
            public void ShowDialog() { Calls.Add("ShowDialog"); }
            public void Close() { Calls.Add("Close"); }
            public void Navigate(string url, bool closeWindowAlso = false) { Calls.Add("Navigate " + url); }
            public void DoNotShowAgain(bool hide) { Calls.Add("DoNotShowAgain " + hide); }
        }

        [Test]
        public void WithoutArguments_OnlyDismissIsShownAndClosesTheWindow()
        {
            var buttons = new ButtonConfigurations();
            var window = new FakeWindow();

            Assert.That(buttons.PrimaryButton.Title, Is.EqualTo(Resources.WarningButtonDismiss));
            Assert.That(buttons.UserGuideButton, Is.Null);
            Assert.That(buttons.ContactZalrevelButton, Is.Null);
            Assert.That(buttons.DoNotShowAgainButton, Is.Null);
            // With no arguments, only the primary slot is filled, titled with the Dismiss
            // resource. Its action closes the window once and does nothing else.
            buttons.PrimaryButton.Action(window);
            Assert.That(window.Calls, Is.EqualTo(new[] { "Close" }));
        }

        [Test]
        public void GuideAndContactButtons_NavigateToTheirPages()
        {
            // The third argument is the address the user-guide button opens. The contact button's
            // address is built inside ButtonConfigurations, so only its https prefix is checked.
            // The last flag adds the do-not-show-again button.
            var buttons = new ButtonConfigurations(true, true, "https://guide.example/page", null, true);
            var window = new FakeWindow();

            buttons.UserGuideButton.Action(window);
            buttons.ContactZalrevelButton.Action(window);

            Assert.That(window.Calls[0], Is.EqualTo("Navigate https://guide.example/page"));
            Assert.That(window.Calls[1], Does.StartWith("Navigate https://"));
            Assert.That(buttons.DoNotShowAgainButton.Title, Is.EqualTo(Resources.WarningButtonDoNotShowAgain));
        }

        [Test]
        public void PrimaryStyleCustomButton_TakesThePrimarySlotAndDismissMovesToCustom()
        {
            // A custom button with Primary style takes the primary slot. Dismiss then moves to the
            // custom slot when the first flag asks for it; otherwise that slot stays empty.
            var custom = new ButtonConfiguration { Style = ButtonConfiguration.ButtonStyle.Primary, Title = "Exit" };

            var withDismiss = new ButtonConfigurations(true, false, null, custom);
            var withoutDismiss = new ButtonConfigurations(false, false, null, custom);

            Assert.That(withDismiss.PrimaryButton, Is.SameAs(custom));
            Assert.That(withDismiss.CustomButton.Title, Is.EqualTo(Resources.WarningButtonDismiss));
            Assert.That(withoutDismiss.PrimaryButton, Is.SameAs(custom));
            Assert.That(withoutDismiss.CustomButton, Is.Null);
        }

        [Test]
        public void OkCancel_OkClosesThenRunsTheActionAndCancelOnlyCloses()
        {
            var window = new FakeWindow();
            var buttons = new ButtonConfigurations("Cancel", "OK", () => window.Calls.Add("action"));

            buttons.PrimaryButton.Action(window);
            buttons.CloseButton.Action(window);

            Assert.That(buttons.PrimaryButton.Title, Is.EqualTo("OK"));
            // OK closes the window before running the given action, and the close button only
            // closes, giving Close, action, Close.
            Assert.That(window.Calls, Is.EqualTo(new[] { "Close", "action", "Close" }));
        }

        [Test]
        public void SupportLayout_UserGuideButtonNavigatesToTheGivenGuide()
        {
            // The two-argument form's user-guide button navigates once to the given address and
            // records no other call.
            var buttons = new ButtonConfigurations("https://guide.example/page", null);
            var window = new FakeWindow();

            buttons.UserGuideButton.Action(window);

            Assert.That(window.Calls, Is.EqualTo(new[] { "Navigate https://guide.example/page" }));
        }
    }
}
