/*
 * Internal enum listing five slider colors, from Red to White.
 */
using System.Windows;
using System.Windows.Controls;
using ObsaVex;


namespace FensaRel.Controls
{
    enum SliderColor { Red, Green, Blue, Yellow, White }


}
