using NetClientLib;
using NetParamLibCS;
using NUnit.Framework;

namespace FensaRel.Tests
{
    /// <summary>
    /// The circulation and fluids panes' setup (012's CirculationFluidsPane calls its Circulation_Fluids, whose
    /// SetupParameters is its view model's): it initialises the simulator services, so later server changes reach
    /// the panel.
    /// </summary>
    public class CirculationPaneSetupTests
    {
        [Test]
        public void Setup_LetsLaterServerSecretionChangesReachThePanel()
        {
            Circulation_FluidsManager.Instance.SetupParameters();
            var panel = new Circulation_FluidsViewModel();

            panel.SetupParameters();
            ((ParameterDocValue<bool>)ParameterMaker.sGet().createServerMirrorParameter("CL", "Zalrevel.Response.Secretions.Nose", ParameterType.CLIENT_HELPER)).paramValue = true;

            Assert.That(panel.SecretionNoseEnabled, Is.True);
        }
    }
}
