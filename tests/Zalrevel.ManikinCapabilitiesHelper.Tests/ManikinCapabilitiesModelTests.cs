/*
 * Tests ManikinCapabilitiesModel on a small document with two manikins in overlapping groups,
 * three responses and one sensor. SetUp writes the XML to a temporary file, parses it into
 * ManikinCapabilities and wraps it in a new model, so feature-group changes in one test do not
 * reach another. The tests cover support rules, choices and defaults chosen by manikin and
 * dependency, ranges, optional feature groups, compatibility status and group listing. The last
 * test uses the shared model built from its embedded document instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using Zalrevel.ManikinCapabilitiesHelper;
using Zalrevel.ManikinCapabilitiesLib;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace Zalrevel.ManikinCapabilitiesHelper.Tests
{
    // A capabilities file with two manikins (SimMan3G, SimBaby), read as the editor reads it.
    public class ManikinCapabilitiesModelTests
    {
        /// <summary>
        /// Rhythm has an Infant-only Values block before a general one with numeric Values.
        /// IsAgonal depends on Rhythm and has a block for ASYSTOLE. Deliver has range 1–10, is
        /// unsupported on the Infant group, optional on the Adult manikin and tied to a hardware
        /// feature group. The Empty group has no manikins.
        /// </summary>
        const string Document = @"<ManikinCapabilities DataVersion='2'>
  <ManikinGroup Name='Adult'><Manikin Name='SimMan3G'/></ManikinGroup>
  <ManikinGroup Name='Infant'><Manikin Name='SimBaby'/></ManikinGroup>
  <ManikinGroup Name='Empty'/>
  <ManikinGroup Name='Both'><Manikin Name='SimMan3G'/><Manikin Name='SimBaby'/></ManikinGroup>
  <Responses>
    <Response Id='Zalrevel.Response.Ecg.Rhythm' DataType='String'>
      <Values Manikin='Infant' Default='SINUS'><Choice Name='SINUS'/><Choice Name='ASYSTOLE'/></Values>
      <Values Default='SINUS'><Choice Name='SINUS' Value='1'/><Choice Name='VFIB' Value='2'/><Choice Name='ASYSTOLE' Value='3'/></Values>
    </Response>
    <Response Id='Zalrevel.Response.Ecg.IsAgonal' DataType='Bool' DependsOn='Zalrevel.Response.Ecg.Rhythm'>
      <Values DependencyValue='ASYSTOLE' Default='true'><Choice Name='true'/><Choice Name='false'/></Values>
      <Values Default='false'/>
    </Response>
    <Response Id='Zalrevel.Response.Pregnant.DeliverInXContractions' DataType='Integer' Decimals='0' HwFeatureGroup='DELIVERY_MODULE_SYSTEM'>
      <NotSupportedOn><Manikin Name='Infant'/></NotSupportedOn>
      <OptionalOn><Manikin Name='SimMan3G'/></OptionalOn>
      <Values Default='3' Min='1' Max='10'/>
    </Response>
  </Responses>
  <Sensors><Sensor Id='Zalrevel.Sensor.Pulse'><SupportedOn><Manikin Name='Adult'/></SupportedOn></Sensor></Sensors>
</ManikinCapabilities>";

        const AllResponsesEnum Rhythm = AllResponsesEnum.Zalrevel_Response_Ecg_Rhythm;
        const AllResponsesEnum IsAgonal = AllResponsesEnum.Zalrevel_Response_Ecg_IsAgonal;
        const AllResponsesEnum Deliver = AllResponsesEnum.ZalrevelResponsePregnantDeliverInXContractions;
        const ManikinNameEnum Adult = ManikinNameEnum.SimMan3G;
        const ManikinNameEnum Baby = ManikinNameEnum.SimBaby;

        /// <summary>
        /// Declared in the opposite order to the document. GetEnumChoices returns SINUS then
        /// ASYSTOLE, so document order wins, and VFIB is dropped because the enum lacks it.
        /// </summary>
        enum Rhythms { ASYSTOLE, SINUS }

        ManikinCapabilitiesModel model;

        [SetUp]
        public void Load()
        {
            string file = Path.Combine(Path.GetTempPath(), "caps-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, Document);
            try
            {
                var capabilities = new ManikinCapabilities();
                capabilities.FromXml(File.ReadAllText(file));
                model = new ManikinCapabilitiesModel(capabilities);
            }
            finally
            {
                // The temporary file is removed even when parsing throws.
                File.Delete(file);
            }
        }

        [Test]
        public void SupportFollowsSupportedOnNotSupportedOnAndGroups()
        {
            Assert.That(model.HasFeature(Rhythm, Adult) && model.HasFeature(Rhythm, Baby), Is.True);
            Assert.That(model.HasFeature(Deliver, Adult), Is.True);
            // Baby is false because the Baby constant belongs to the Infant group named in
            // NotSupportedOn.
            Assert.That(model.HasFeature(Deliver, Baby), Is.False, "NotSupportedOn names the Infant group");
            Assert.That(model.HasFeature(Deliver, ManikinNameEnum.SimMom), Is.True, "a manikin in no list has what is not restricted");
            Assert.That(model.HasFeature(AllResponsesEnum.Unknown, Adult), Is.False);
            // The sensor is supported on the Adult group only, and an unknown sensor id is never
            // compatible.
            Assert.That(model.IsSensorCompatible("Zalrevel.Sensor.Pulse", PlatformNameEnum.Unknown, Adult), Is.True);
            Assert.That(model.IsSensorCompatible("Zalrevel.Sensor.Pulse", PlatformNameEnum.Unknown, Baby), Is.False);
            Assert.That(model.IsSensorCompatible("Zalrevel.Sensor.None", PlatformNameEnum.Unknown, Adult), Is.False);
        }

        [Test]
        public void ChoicesAndDefaultsComeFromTheFirstValuesFittingManikinAndDependency()
        {
            // Baby fits the Infant block first and gets two choices. Adult falls through to the
            // general block and gets three.
            Assert.That(model.GetChoices(Rhythm, Baby), Is.EqualTo(new[] { "SINUS", "ASYSTOLE" }));
            Assert.That(model.GetChoices(Rhythm, Adult), Is.EqualTo(new[] { "SINUS", "VFIB", "ASYSTOLE" }));
            Assert.That(model.GetEnumChoices(typeof(Rhythms), Rhythm, Adult), Is.EqualTo(new object[] { Rhythms.SINUS, Rhythms.ASYSTOLE }));

            Assert.That(model.GetDependency(IsAgonal), Is.EqualTo(Rhythm));
            Assert.That(model.GetDependency(Rhythm), Is.EqualTo(AllResponsesEnum.Unknown));
            string defaultValue;
            // Without a dependency value the dependency's default (SINUS) applies.
            Assert.That(model.GetChoices(IsAgonal, false, out defaultValue, PlatformNameEnum.Unknown, Adult), Is.Empty);
            Assert.That(defaultValue, Is.EqualTo("false"));
            Assert.That(model.GetChoices(IsAgonal, false, out defaultValue, PlatformNameEnum.Unknown, Adult, dep => "ASYSTOLE"), Is.EqualTo(new[] { "true", "false" }));
            Assert.That(defaultValue, Is.EqualTo("true"));

            // Choice names map to their Value attributes: VFIB→2, and 3 maps back to ASYSTOLE.
            // Baby's block has no Value attributes, and Deliver has no choices, so its map is
            // empty.
            var map = model.GetEnumMap(Rhythm, out defaultValue, Adult);
            Assert.That(defaultValue, Is.EqualTo("SINUS"));
            Assert.That(map.LookUp("VFIB"), Is.EqualTo("2"));
            Assert.That(map.ReverseLookUp("3"), Is.EqualTo("ASYSTOLE"));
            Assert.That(model.GetEnumMap(Rhythm, out defaultValue, Baby).LookUp("SINUS"), Is.EqualTo("SINUS"), "an unmapped choice is sent as its name");
            Assert.That(model.GetEnumMap(Deliver, out defaultValue, Adult).IsEmpty, Is.True);
        }

        [Test]
        public void RangeGivesLimitsOrNullWithTheDefault()
        {
            // Deliver gives Min 1, Max 10 and Default 3. IsAgonal has no numeric range, so null is
            // returned with the default "false" in the out value.
            var range = model.GetRange(Deliver, PlatformNameEnum.Unknown, Adult);
            Assert.That(new[] { range.Min, range.Max, range.Default }, Is.EqualTo(new[] { 1d, 10d, 3d }));
            string propValue;
            Assert.That(model.GetRange(IsAgonal, PlatformNameEnum.Unknown, Adult, null, null, out propValue), Is.Null);
            Assert.That(propValue, Is.EqualTo("false"));
            Assert.That(model.GetDefaultValue(Deliver, Adult), Is.EqualTo("3"));
        }

        [Test]
        public void OptionalResponseNeedsItsFeatureGroupOnceTheSimulatorReportsGroups()
        {
            Assert.That(model.IsParameterOptional(Deliver, Adult), Is.True);
            Assert.That(model.IsParameterOptional(Rhythm, Adult), Is.False);
            // Until feature groups are reported, every optional response counts as present.
            Assert.That(model.HasFeature(Deliver, Adult), Is.True, "all optionals count as present at first");

            // The reported list lacks DELIVERY_MODULE_SYSTEM, so optional Deliver disappears on
            // Adult while non-optional Rhythm stays. The unknown "NoSuchGroup" is not listed among
            // the groups.
            model.SetAvailableFeatureGroups(new List<string> { "Airway", "NoSuchGroup" }, Adult);
            Assert.That(model.HasFeature(Deliver, Adult), Is.False);
            Assert.That(model.HasFeature(Rhythm, Adult), Is.True);
            Assert.That(model.GetHwFeatureGroups(), Is.EqualTo(new[] { SimulatorFeaturesEnum.Airway }));

            model.SetAvailableFeatureGroups(new List<string> { "DELIVERY_MODULE_SYSTEM" }, Adult);
            Assert.That(model.HasFeature(Deliver, Adult), Is.True);

            // After this call ReplaceableFace counts as available, but NotDefined still does not.
            model.SetAllOptionalsAvailable();
            Assert.That(model.HasHwFeatureGroup(SimulatorFeaturesEnum.ReplaceableFace), Is.True);
            Assert.That(model.HasHwFeatureGroup(SimulatorFeaturesEnum.NotDefined), Is.False);
        }

        [Test]
        public void CompatibilityChecksSupportChoicesRangeAndOptional()
        {
            // Support is checked before the value, so Deliver on Baby is FeatureNotSupported. VFIB
            // is not among Baby's choices, "2" is VFIB's mapped value, 11 is above Max 10, and 10
            // is in range but optional on Adult.
            Assert.That(Check(Deliver, Baby, "3"), Is.EqualTo(CompatibilityStatusEnum.FeatureNotSupported));
            Assert.That(Check(Rhythm, Baby, "VFIB"), Is.EqualTo(CompatibilityStatusEnum.ValueNotAllowed));
            Assert.That(Check(Rhythm, Adult, "2"), Is.EqualTo(CompatibilityStatusEnum.Compatible), "a mapped value is allowed");
            Assert.That(Check(Deliver, Adult, "11"), Is.EqualTo(CompatibilityStatusEnum.ValueOutOfRange));
            Assert.That(Check(Deliver, Adult, "10"), Is.EqualTo(CompatibilityStatusEnum.CompatibleButOptional));
            Assert.That(Check(Deliver, ManikinNameEnum.SimMom, "1"), Is.EqualTo(CompatibilityStatusEnum.Compatible));
        }

        /// <summary>
        /// Platform Unknown, WriteProtect and a null last argument are fixed so that each case
        /// differs only in response, manikin and value.
        /// </summary>
        CompatibilityStatusEnum Check(AllResponsesEnum response, ManikinNameEnum manikin, string value)
        {
            return model.IsCompatible(response, PlatformNameEnum.Unknown, manikin, SetTypeEnum.WriteProtect, value, null);
        }

        [Test]
        public void GroupsAreListedLargestFirstAndUnknownGroupsAreNull()
        {
            // Both has two manikins and comes first. Adult and Infant tie at one and appear in
            // document order, and Empty comes last.
            Assert.That(model.GetSortedGroups(), Is.EqualTo(new[] { "Both", "Adult", "Infant", "Empty" }));
            Assert.That(model.GetGroup("Empty"), Is.Empty);
            Assert.That(model.GetGroup("NoSuchGroup"), Is.Null);
            // The second argument may be the manikin's own name or a group that contains it.
            Assert.That(model.ManikinSameOrInGroup(Baby, "SimBaby"), Is.True);
            Assert.That(model.ManikinSameOrInGroup(Baby, "Infant"), Is.True);
            Assert.That(model.ManikinSameOrInGroup(Baby, "Adult"), Is.False);
        }

        [Test]
        public void SharedModelReadsTheEmbeddedDefaultDocument()
        {
            // get() and Instance return the same object. Its embedded document makes Deliver
            // unsupported on the Adult constant and sets the child age threshold to 1 year.
            var shared = ManikinCapabilitiesModel.get();
            Assert.That(ManikinCapabilitiesModel.Instance, Is.SameAs(shared));
            Assert.That(shared.GetGroup("Infant"), Does.Contain(ManikinNameEnum.SimBaby));
            Assert.That(shared.HasFeature(Deliver, ManikinNameEnum.SimMom), Is.True);
            Assert.That(shared.HasFeature(Deliver, ManikinNameEnum.SimMan3G), Is.False);
            Assert.That(shared.AgeThresholdChild_Years, Is.EqualTo(1));
        }
    }
}
