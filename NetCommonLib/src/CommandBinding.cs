using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace NetCommonLib
{
    /// <summary>
    /// XAML markup extension: binds the target property to the Command of the element it is set on
    /// (the session-control buttons attach it to their language property).
    /// </summary>
    public class CommandBinding : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding("Command") { RelativeSource = RelativeSource.Self }.ProvideValue(serviceProvider);
        }
    }
}
