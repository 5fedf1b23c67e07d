/*
 * Scrolls the attached `TextBox` to its end on every text change, so the newest text stays in
 * view; the handler is added in `OnAttached` and removed in `OnDetaching`.
 */
using System;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace FensaRel
{
    public class TextBoxUpdateBehavior : Behavior<TextBox>
    {
        public TextBoxUpdateBehavior()
        {

        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += AssociatedObjectOnTextChanged;
        }

        private void AssociatedObjectOnTextChanged(Object sender, TextChangedEventArgs args)
        {
            TextBox tb = (TextBox)sender;
            tb.ScrollToEnd();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removing the handler stops scrolling once the behavior is detached.
            AssociatedObject.TextChanged -= AssociatedObjectOnTextChanged;
        }
    }
}
