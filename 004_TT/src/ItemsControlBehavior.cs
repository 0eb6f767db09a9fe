/*
 * Applies an alternate style to the containers of every odd-indexed item in an ItemsControl, which
 * gives rows an alternating look. The style is set through an attached property, and its change
 * callback does the work. If containers already exist, they are restyled at once. Otherwise the
 * callback waits for the generator's StatusChanged event to report ContainersGenerated.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Controls;

namespace TT
{
    public class ItemsControlBehavior
    {
        /// <summary>
        /// Inherits lets descendants read the style, but the callback only acts on an ItemsControl;
        /// a null new value does nothing and does not restore earlier styles.
        /// </summary>
        public static readonly DependencyProperty AlternateItemContainerStyleProperty = DependencyProperty.RegisterAttached("AlternateItemContainerStyle", typeof(Style), typeof(ItemsControlBehavior), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnAlternateItemContainerStyleChanged)));

        public static void SetAlternateItemContainerStyle(DependencyObject element, Style value)
        {
            element.SetValue(AlternateItemContainerStyleProperty, value);
        }

        public static Style GetAlternateItemContainerStyle(DependencyObject element)
        {
            return (Style)element.GetValue(AlternateItemContainerStyleProperty);
        }

        /// <summary>
        /// Because control is typed ItemsControl, overload resolution picks the private styling
        /// overload below rather than the public setter, so no property change is raised again.
        /// </summary>
        private static void OnAlternateItemContainerStyleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as System.Windows.Controls.ItemsControl;
            if (e.NewValue != null && control != null)
            {
                //the containers have been already generated
                if (control.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                    //so we can call the style generation
                    SetAlternateItemContainerStyle(control, (Style)e.NewValue);
                else
                    control.ItemContainerGenerator.StatusChanged +=
                        new EventHandler((c, h) =>
                        {
                        //wait for the containers to generate
                        //before calling the style generation
                        if (control.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                                SetAlternateItemContainerStyle(control, (Style)e.NewValue);
                        }
                    );
            }
        }

        /// <summary>
        /// Items at indices 1, 3, 5… (the second, fourth and sixth rows) get alternateStyle; even
        /// indices keep whatever style they already have.
        /// </summary>
        private static void SetAlternateItemContainerStyle(System.Windows.Controls.ItemsControl control, Style alternateStyle)
        {
            if (control.Items != null && control.Items.Count > 0)
            {
                //loop all items
                for (int i = 0; i < control.Items.Count; i++)
                {
                    //we apply the style to items with an odd index only
                    if (i % 2 != 0)
                    {
                        //try to get the container for that item
                        var container = control.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                        // ContainerFromIndex yields null for items whose container has not been
                        // generated, for example ones not yet realized, and those items are
                        // skipped.
                        if (container != null)
                            //set style for that container
                            container.Style = alternateStyle;
                    }
                }

            }
        }
    }
}
