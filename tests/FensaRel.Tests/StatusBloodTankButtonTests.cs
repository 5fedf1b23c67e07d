using FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls;
using FensaRel.Manikin_PC_Status;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>The manikin status's blood-tank button: its window fills the tank, then the button shows it.</summary>
    public class StatusBloodTankButtonTests
    {
        [Test]
        public void BloodTankWindowFilled_ButtonShowsAFullTank()
        {
            var status = Manikin_PC_StatusManager.Instance;
            status.SetupParameters();
            status.manikinStatus_ViewModel.BloodTankEnabled = true; // as set up for a manikin with a blood tank

            new BloodTankConfigurationViewModel().Add5000ButtonCommand.Execute(null);
            status.BloodTankUpdated();

            Assert.That(status.manikinStatus_ViewModel.BloodTankImageSource, Does.EndWith("/BloodTank_100.png"));
        }
    }
}
