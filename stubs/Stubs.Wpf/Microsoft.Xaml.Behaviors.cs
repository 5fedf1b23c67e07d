// Stand-in for the outside library Microsoft.Xaml.Behaviors (Microsoft.Xaml.Behaviors.Wpf, not served).
// Working replacement (logic): a behaviour is attached to one element and gets OnAttached/OnDetaching.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached.");
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }
}
