/*
 * Shows a window of body-sound popups, one per auscultation location, and the UI elements that
 * mark each location. The constructor gathers the XAML popups in a fixed order and gives each its
 * list position as Index. GetBodySoundPopup, GetSoundEnum and GetSoundArea all depend on that
 * Index matching the numeric value of AuscultationLocation. The constructor also fills the public
 * static map of per-location containers and targets. SetManikinVisibility switches the
 * posterior-lung and bowel markers for two manikin variants, visibility changes are re-raised as
 * VisibleChanged, and Escape closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using SapsCommonResources;
using SimulatorService;
using SimulatorService.Sound;
using Lleap.Ui.Base.Bases.Windows;
using Window = System.Windows.Window;

namespace FensaRel
{
    public partial class BodySoundWindow : LleapBaseWindow
    {
        /// <summary>
        /// List position is the lookup key: each popup's index here becomes its Index and is cast
        /// to AuscultationLocation, so reordering or inserting entries changes which popup a
        /// location resolves to.
        /// </summary>
        private List<BodySoundPopup> popupList = new List<BodySoundPopup>();

        /// <summary>
        /// Static, so it is shared by every instance; each constructor run overwrites the entries
        /// through the indexer, leaving the elements of the most recently built window in place.
        /// </summary>
        public static Dictionary<AuscultationLocation, System.Collections.Generic.List<UIElement>> visibilityElements 
            = new Dictionary<AuscultationLocation, List<UIElement>>();

        public BodySoundWindow(LleapEventHubHandlerService lleapEventHubHandlerService) 
            : base(lleapEventHubHandlerService)
        {
            InitializeComponent();
            // The add order must follow the AuscultationLocation numbering, because the first
            // popup added gets Index 0 and is returned for the location whose value is 0.
            popupList.Add(aorticHeart);
            popupList.Add(pulmonaryHeart);
            popupList.Add(tricuspidHeart);
            popupList.Add(mitralHeart);
            popupList.Add(bowel);
            popupList.Add(rightUpperLobeAnteriorLungs);
            popupList.Add(rightMiddleLobeAnteriorLungs);
            popupList.Add(leftUpperLobeAnteriorLungs);
            popupList.Add(rightUpperLobePosteriorLungs);
            popupList.Add(rightLowerLobePosteriorLungs);
            popupList.Add(leftUpperLobePosteriorLungs);
            popupList.Add(leftLowerLobePosteriorLungs);
            popupList.Add(rightLowerLobeAnteriorLungs);
            popupList.Add(leftLowerLobeAnteriorLungs);
            popupList.Add(wholeHeart);
            popupList.Add(leftWholeAnteriorLungs);
            popupList.Add(leftWholePosteriorLungs);
            popupList.Add(rightWholeAnteriorLungs);
            popupList.Add(rightWholePosteriorLungs);
            popupList.Add(upperLeftBowel);
            popupList.Add(lowerLeftBowel);
            popupList.Add(upperRightBowel);
            popupList.Add(lowerRightBowel);

            // Indexer assignment replaces an existing key instead of throwing, so building a
            // second window does not fail on duplicate locations.
            visibilityElements[AuscultationLocation.AorticR] = new List<UIElement>() { aorticHeartContainer, aorticHeartTarget };
            visibilityElements[AuscultationLocation.Pulmonic] = new List<UIElement>() { pulmonaryHeartContainer, pulmonaryHeartTarget };
            visibilityElements[AuscultationLocation.Mitral] = new List<UIElement>() { mitralHeartContainer, mitralHeartTarget };
            visibilityElements[AuscultationLocation.Tricuspid] = new List<UIElement>() { tricuspidHeartContainer, tricuspidHeartTarget };
            visibilityElements[AuscultationLocation.RLowerAnt] = new List<UIElement>() { rightLowerAnteriorLungContainer, rightLowerAnteriorLungTarget };
            visibilityElements[AuscultationLocation.RMiddleAnt] = new List<UIElement>() { rightMiddleAnteriorLungContainer, rightMiddleAnteriorLungTarget };
            visibilityElements[AuscultationLocation.RUpperAnt] = new List<UIElement>() { rightUpperAnteriorLungContainer, rightUpperAnteriorLungTarget };
            visibilityElements[AuscultationLocation.LLowerAnt] = new List<UIElement>() { leftLowerAnteriorLungContainer, leftLowerAnteriorLungTarget };
            visibilityElements[AuscultationLocation.LUpperAnt] = new List<UIElement>() { leftUpperAnteriorLungContainer, leftUpperAnteriorLungTarget };
            // This entry has a second target; SetManikinVisibility hides that extra target for
            // some manikins.
            visibilityElements[AuscultationLocation.RLowerPost] = new List<UIElement>() { rightLowerPosteriorLungContainer, rightLowerPosteriorLungTarget, rightLowerPosteriorLungTarget2 };
            visibilityElements[AuscultationLocation.RUpperPost] = new List<UIElement>() { rightUpperPosteriorLungContainer, rightPosteriorLungTarget };
            // The third element here is also one that SetManikinVisibility hides for some
            // manikins.
            visibilityElements[AuscultationLocation.LLowerPost] = new List<UIElement>() { leftLowerPosteriorLungContainer, leftLowerPosteriorLungTarget, leftMiddlePosteriorLungTarget };
            visibilityElements[AuscultationLocation.LUpperPost] = new List<UIElement>() { leftUpperPosteriorLungContainer, leftPosteriorLungTarget };
            visibilityElements[AuscultationLocation.Bowel] = new List<UIElement>() { bowel };
            visibilityElements[AuscultationLocation.LLeft] = new List<UIElement>() { lowerLeftBowelContainer };
            visibilityElements[AuscultationLocation.LRight] = new List<UIElement>() { lowerRightBowelContainer };
            visibilityElements[AuscultationLocation.ULeft] = new List<UIElement>() { upperLeftBowelContainer };
            visibilityElements[AuscultationLocation.URight] = new List<UIElement>() { upperRightBowelContainer };
            // The post-increment assigns before counting up, so the 23 popups get Index 0 through
            // 22.
            int ix = 0;
            //Set index on all popups
            foreach (BodySoundPopup popup in popupList)
            {
                popup.Index = ix++;
            }

            // Forwarded by BodySoundWindow_IsVisibleChanged to this window's own VisibleChanged
            // event.
            IsVisibleChanged += BodySoundWindow_IsVisibleChanged;

            // For the Chinese, Korean and Japanese locale codes the window font is set to 13;
            // other locales keep the size it already had.
            if (Translator.Locale == "zh" ||
                Translator.Locale == "ko" ||
                Translator.Locale == "ja")
            {
                FontSize = 13;
            }
        }


        public BodySoundPopup GetBodySoundPopup(AuscultationLocation location)
        {
            // Casts the location to a list index; a location whose value falls outside 0 to 22
            // throws ArgumentOutOfRangeException.
            return popupList[(int) location];
        }

        public AuscultationArea GetSoundArea(BodySoundPopup popup)
        {
            // Goes from popup to location through its Index, then lets SoundService map that
            // location to its area.
            return SoundService.GetAreaForLocation(GetSoundEnum(popup));
        }

        public AuscultationLocation GetSoundEnum(BodySoundPopup popup)
        {
            // Inverse of GetBodySoundPopup: the Index given in the constructor is the location's
            // numeric value.
            return (AuscultationLocation) popup.Index;
        }

        /// <summary>
        /// Each call first restores the defaults, then applies the flags in order. With both flags
        /// false, the double arrows and extra posterior targets show and the single arrows stay
        /// hidden. With either flag true, the posterior markers flip to single arrows only.
        /// simBaby2 also hides the bowel image and label, and it is applied last.
        /// </summary>
        public void SetManikinVisibility(bool p77, bool simBaby2)
        {
            leftMiddlePosteriorLungTarget.Visibility = Visibility.Visible;
            rightLowerPosteriorLungTarget2.Visibility = Visibility.Visible;
            leftLowerPosteriorDoubleArrow.Visibility = Visibility.Visible;
            leftLowerPosteriorSingleArrow.Visibility = Visibility.Hidden;
            rightLowerPosteriorDoubleArrow.Visibility = Visibility.Visible;
            rightLowerPosteriorSingleArrow.Visibility = Visibility.Hidden;
            if (p77)
            {
                leftMiddlePosteriorLungTarget.Visibility = Visibility.Hidden;
                rightLowerPosteriorLungTarget2.Visibility = Visibility.Hidden;
                leftLowerPosteriorDoubleArrow.Visibility = Visibility.Hidden;
                leftLowerPosteriorSingleArrow.Visibility = Visibility.Visible;
                rightLowerPosteriorDoubleArrow.Visibility = Visibility.Hidden;
                rightLowerPosteriorSingleArrow.Visibility = Visibility.Visible;
            }

            if (simBaby2)
            {
                BowelImage.Visibility = Visibility.Hidden;
                bowelLabel.Visibility = Visibility.Hidden;
                leftLowerPosteriorDoubleArrow.Visibility = Visibility.Hidden;
                rightLowerPosteriorDoubleArrow.Visibility = Visibility.Hidden;
                rightLowerPosteriorLungTarget2.Visibility = Visibility.Hidden;
                leftMiddlePosteriorLungTarget.Visibility = Visibility.Hidden;
                leftLowerPosteriorSingleArrow.Visibility = Visibility.Visible;
                rightLowerPosteriorSingleArrow.Visibility = Visibility.Visible;
            }
        }

        private void BodySoundWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The null check covers the case where nothing has subscribed. Handlers receive null
            // instead of an EventArgs instance.
            if (VisibleChanged != null)
                VisibleChanged(this, null);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Close runs first, and the key is still passed to the base handler afterwards.
            if (e.Key == Key.Escape)
                Close();
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Raised by BodySoundWindow_IsVisibleChanged every time the window's IsVisible value
        /// flips.
        /// </summary>
        public event EventHandler VisibleChanged;
    }
}
