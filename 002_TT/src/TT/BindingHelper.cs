/*
 * Walks a WPF element tree to push pending TextBox text into the bound sources, and to ask whether
 * any TextBox reports a validation error. Both methods recurse through Panel children. Only the
 * error check also descends into a Border's single child; other element types end the walk.
 * Calling RecursiveUpdateSource before HasErrors lets validation rules run on the latest text.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace TT
{
    public class BindingHelper
    {
        public static void RecursiveUpdateSource(UIElement parent)
        {
            // Panels are walked but not updated themselves; a Border or any other non-Panel,
            // non-TextBox element ends the walk here.
            if (parent is Panel)
            {
                foreach (FrameworkElement child in ((Panel)parent).Children)
                {
                    RecursiveUpdateSource(child);
                }
            }
            else
            {
                BindingExpression bindingExpression = null;
                if (parent is TextBox)
                {
                    // Only the Text binding is pushed; other bound properties of the TextBox keep
                    // their normal update trigger.
                    bindingExpression = ((TextBox)parent).GetBindingExpression(TextBox.TextProperty);
                }
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
            }
        }

        public static bool HasErrors(UIElement parent)
        {
            bool hasErr = false;
            if (parent is Panel)
            {
                foreach (FrameworkElement child in ((Panel)parent).Children)
                {
                    // Once an error is found, the || short-circuits, so the remaining children are
                    // not visited.
                    hasErr = hasErr || HasErrors(child);
                }
            }
            else if (parent is Border)
            {
                hasErr = hasErr || HasErrors(((Border)parent).Child);
            }
            else if (parent is TextBox)
            {
                hasErr = hasErr || Validation.GetHasError((TextBox)parent);
            }
            return hasErr;
        }
    }
}
