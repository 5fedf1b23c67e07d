using FensaRel.ConfigWizard;
using NUnit.Framework;

namespace FensaRel.Tests
{
    // The reset-servo wizard opens on its intro page (012's ShowResetServo), where going back is not offered.
    public class ResetServoWizardTests
    {
        [Test]
        public void IntroPage_OffersNextButNotPrevious()
        {
            var wizard = new ResetServoViewModel();
            Assert.AreEqual(1, wizard.Page);
            Assert.IsFalse(wizard.ClickPreviousCommand.CanExecute(null));
            Assert.IsTrue(wizard.ClickNextCommand.CanExecute(null));
        }
    }
}
