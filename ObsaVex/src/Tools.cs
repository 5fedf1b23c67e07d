/*
 * Registers three attached properties and the static Get/Set pairs that XAML needs to read and
 * write them on any DependencyObject through GetValue and SetValue.
 */
using System.Windows;

namespace ObsaVex
{
    /// <summary>
    /// Attached properties the views set on their controls: the prefix of the language resources
    /// of a container, and the name and advice a click on the control is logged with.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Inherits makes a prefix set on a container flow down to the elements inside it, unless
        /// one of them sets its own. The default is null.
        /// </summary>
        public static readonly DependencyProperty LangResContainerPrefixProperty =
            DependencyProperty.RegisterAttached("LangResContainerPrefix", typeof(string), typeof(Tools), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Returns null when neither the element nor any container above it sets a prefix.
        /// </summary>
        public static string GetLangResContainerPrefix(DependencyObject element) { return (string)element.GetValue(LangResContainerPrefixProperty); }
        public static void SetLangResContainerPrefix(DependencyObject element, string value) { element.SetValue(LangResContainerPrefixProperty, value); }

        /// <summary>
        /// Not inherited, unlike the prefix, so the name applies only to the element it is set on.
        /// </summary>
        public static readonly DependencyProperty LocalClickEventNameProperty =
            DependencyProperty.RegisterAttached("LocalClickEventName", typeof(string), typeof(Tools), new PropertyMetadata(null));

        public static string GetLocalClickEventName(DependencyObject element) { return (string)element.GetValue(LocalClickEventNameProperty); }
        public static void SetLocalClickEventName(DependencyObject element, string value) { element.SetValue(LocalClickEventNameProperty, value); }

        /// <summary>
        /// Typed as object, so any value can be attached as advice and is returned without a cast.
        /// </summary>
        public static readonly DependencyProperty LocalClickEventAdviceProperty =
            DependencyProperty.RegisterAttached("LocalClickEventAdvice", typeof(object), typeof(Tools), new PropertyMetadata(null));

        public static object GetLocalClickEventAdvice(DependencyObject element) { return element.GetValue(LocalClickEventAdviceProperty); }
        public static void SetLocalClickEventAdvice(DependencyObject element, object value) { element.SetValue(LocalClickEventAdviceProperty, value); }
    }
}
