using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace TT
{
    /// <summary>
    /// A single value of type T held in a dependency property, so that plain objects can take
    /// part in data binding and be told when the value changes.
    /// </summary>
    public class DependencyPropertyHelper<T> : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(DependencyPropertyHelper<T>),
            new PropertyMetadata(default(T), (d, e) => ((DependencyPropertyHelper<T>)d).OnValueChanged(e)));

        public event DependencyPropertyChangedEventHandler ValueChanged;

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        /// <summary>
        /// Binds the target's property to path on source.
        /// </summary>
        public static BindingExpressionBase AddBinding(string path, object source, BindingMode mode, DependencyObject target, DependencyProperty targetProperty)
        {
            return AddBinding(path, source, mode, target, targetProperty, null);
        }

        public static BindingExpressionBase AddBinding(string path, object source, BindingMode mode, DependencyObject target, DependencyProperty targetProperty, IValueConverter converter)
        {
            Binding binding = new Binding(path) { Source = source, Mode = mode, Converter = converter };
            return BindingOperations.SetBinding(target, targetProperty, binding);
        }

        /// <summary>
        /// Binds the target's dependency property of the given name to path on source.
        /// </summary>
        public static BindingExpressionBase AddBinding(string path, object source, BindingMode mode, DependencyObject target, string targetPropertyName, IValueConverter converter)
        {
            return AddBinding(path, source, mode, target, GetDependencyProperty(target, targetPropertyName), converter);
        }

        /// <summary>
        /// The dependency property that obj's type (or a base type) registers under name, found
        /// through its public static NameProperty field; null when there is none.
        /// </summary>
        public static DependencyProperty GetDependencyProperty(object obj, string name)
        {
            FieldInfo field = obj.GetType().GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field == null ? null : field.GetValue(null) as DependencyProperty;
        }
    }
}
