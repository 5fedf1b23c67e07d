/*
 * Shows or hides secretion images on a figure, one image per SecretionType. The constructor
 * collects the images by name in enum order, and the indexer maps each type to its image to read
 * or set whether it is visible.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SapsCommonResources;

namespace FensaRel
{
    /// <summary>
    /// Fluids user control for secretion visibility - Interaction logic for Fluids.xaml
    /// </summary>
    public partial class Fluids
    {
        public enum SecretionType
        {
            Sweat1,
            Sweat2,
            Sweat3,
            Sweat4,
            EyeLeft,
            EyeRight,
            EarLeft,
            EarRight,
            Nose,
            Mouth,
            Froth
        }

        /// <summary>
        /// Index i holds the image for the SecretionType with value i, because Enum.GetNames
        /// returns names in value order.
        /// </summary>
        private List<Image> imageList;

        /// <summary>
        /// Gets or sets the visibility of a specific secretion type.
        /// </summary>
        public bool this[SecretionType secretionType]
        {
            get
            {
                // Returns false for both Hidden and Collapsed.
                return imageList[(int)secretionType].Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                // Hidden keeps the image's layout space when it is not shown.
                imageList[(int)secretionType].Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Fluids()
        {
            InitializeComponent();

            imageList = new List<Image>();

            var names = Enum.GetNames(typeof(SecretionType));
            foreach (var name in names)
            {
                // Each name must match an XAML element called "secretion" plus that name; if none
                // does, a null entry is stored and the indexer throws when it is used.
                var image = (Image)FindName("secretion" + name);
                imageList.Add(image);
            }

            // Handle Asian languages
            if (Translator.Locale == "zh" || Translator.Locale == "ko" || Translator.Locale == "ja")
            {
                FontSize = 22;
            }
        }
    }
}
