/*
 * Declares an enum naming two bleeding rate configurations for bleeding controls.
 */
using NetParamLibCS;
using NetClientLib;
using System.Windows.Controls;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
	public enum BleedingRateConfig { Uterus, SimMan3G };

}
