/*
 * Code-behind for a popup that edits one body part's sound scheme and volume through two combo
 * boxes. Selection changes in either box raise SoundSchemeChanged or SoundVolumeChanged to
 * subscribers, but only while IsEventsEnabled is true. Callers fill the scheme list with
 * ClearSoundSchemeItems and AddSoundSchemeItem before setting SoundScheme, because the setter can
 * only select an existing item. A scheme change also repaints the popup background and every Path
 * sibling in the parent Grid.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Lleap.Ui.Base.Bases.UserControls;

using SapsCommonResources;

namespace FensaRel
{
    /// <summary>
    /// Interaction logic for BodySoundPopup.xaml
    /// </summary>
    public partial class BodySoundPopup : LleapBaseSpecialIotUserControl
    {
        public delegate void IntegerChangedEventHandler(object sender, int val);
        public delegate void StringChangedEventHandler(object sender, string val);

        public event IntegerChangedEventHandler SoundVolumeChanged;
        public event StringChangedEventHandler SoundSchemeChanged;

        public int Index { get; set; } = -1;

        /// <summary>
        /// When false, selection changes still update the visuals but raise neither event, so
        /// SoundVolume and SoundScheme can be set from code without notifying subscribers.
        /// </summary>
        private bool isEventsEnabled = true;
        public bool IsEventsEnabled
        {
            get { return isEventsEnabled; }
            set { isEventsEnabled = value; }
        }

        /// <summary>
        /// Both templates are looked up once here and applied when IsPartlyEnabled is set to false.
        /// </summary>
        private ControlTemplate comboBoxTemplateFrame, comboBoxTemplateWithoutFrame;

        public BodySoundPopup()
        {
            InitializeComponent();
            comboBoxTemplateFrame = TryFindResource("comboBoxTemplateFrame") as ControlTemplate;
            comboBoxTemplateWithoutFrame = TryFindResource("comboBoxTemplateWithoutFrame") as ControlTemplate;

            soundScheme.SelectionChanged += soundScheme_SelectionChanged;
            soundVolume.SelectionChanged += soundVolume_SelectionChanged;

            if (Translator.Locale == "ja")
            {
                (this.FindName("soundScheme") as ComboBox).FontSize = 11;
            }
        }

        private void soundVolume_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ctrl = sender as ComboBox;
            if (IsEventsEnabled && SoundVolumeChanged != null)
                SoundVolumeChanged(this, 100 - ctrl.SelectedIndex * 10);
        }


        private void soundScheme_SelectionChanged(object sender, SelectionChangedEventArgs ev)
        {
            var ctrl = sender as ComboBox;

            // Only a selected item whose Key is "NORMAL" gets the normal brush. No selection, for
            // example after the items are cleared, gets the other brush.
            Brush b = (ctrl.SelectedIndex != -1 && (ctrl.SelectedItem as NamedString).Key == "NORMAL") ?
                (Brush)FindResource("BubbleBackgroundNormal") : (Brush)FindResource("BubbleBackgroundNotNormal");


            this.backgroundRectangle.Fill = b;
            // Parent must be a Grid. Each Path in it is given the same fill, so shapes drawn
            // beside the popup match its background.
            foreach (UIElement e in (Parent as Grid).Children)
            {
                if (e is Path)
                    (e as Path).Fill = backgroundRectangle.Fill;
            }

            // The event is skipped when nothing is selected, although the background is still
            // repainted above.
            if (IsEventsEnabled && SoundSchemeChanged != null && ctrl.SelectedIndex != -1)
                SoundSchemeChanged(this, (ctrl.SelectedItem as NamedString).Key);

        }

        private string _bodyPartName = "";
        [Category("Custom")]
        [Description("The name of the body part")]
        public object BodyPartName
        {
            get { return _bodyPartName; }
            set
            {
                _bodyPartName = value as string;
                bodyPartName.Content = Translator.gettextTranslate(_bodyPartName, false);
            }
        }

        [Category("Custom")]
        [Description("The sound names available in the combobox")]
        protected ItemCollection SoundSchemeItems
        {
            get { return soundScheme.Items; }
        }

        public void ClearSoundSchemeItems()
        {
            SoundSchemeItems.Clear();
        }

        public void AddSoundSchemeItem(string item, string translatedItem)
        {
            SoundSchemeItems.Add(new NamedString(translatedItem, item));
        }

        [Category("Custom")]
        [Description("The sound volume")]
        public int SoundVolume
        {
            // This is the inverse of the setter.
            get { return 100 - soundVolume.SelectedIndex * 10; }
            // Integer division rounds to the nearest multiple of ten. For 73, (73+5)/10 = 7,
            // giving index 3, which reads back as 70. For 100 the index is 0, and for 0 it is 10.
            set { soundVolume.SelectedIndex = 10 - (value + 5) / 10; }
        }

        [Category("Custom")]
        [Description("The sound volume")]
        public object SoundScheme
        {
            get { return (soundScheme.SelectedItem as NamedString).Key; }
            set
            {
                // Items are matched by Key. If nothing matches, the current selection is kept.
                foreach (object o in soundScheme.Items)
                {
                    if ((o as NamedString).Key.Equals(value))
                    {
                        soundScheme.SelectedItem = o;
                        break;
                    }
                }
            }
        }

        [Category("Custom")]
        [Description("Whether to show the extra information text or not")]
        public bool ShowExtraInformation
        {
            get { return extraInformation.Visibility == Visibility.Visible; }
            set
            {
                extraInformation.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private string _extraInformation = "";
        [Category("Custom")]
        [Description("The extra information to show")]
        public object ExtraInformation
        {
            get { return _extraInformation; }
            set
            {
                _extraInformation = value as string;
                extraInformation.Content = Translator.gettextTranslate(_extraInformation, false);
            }
        }

        public bool IsPartlyEnabled
        {
            set
            {
                soundScheme.IsEnabled = value;
                soundVolume.IsEnabled = value;
                // Templates are swapped only when disabling. Setting true re-enables the boxes but
                // keeps whatever template they have.
                if (!value)
                {
                    soundScheme.Template = comboBoxTemplateFrame;
                    soundVolume.Template = comboBoxTemplateWithoutFrame;
                }
            }
        }
    }
}
