// Stand-in for ThemedControlsLibrary.LinkLabel from an outside control library that no registry
// serves: a label that shows a URL as a link and raises RequestNavigate with it when clicked.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ThemedControlsLibrary
{
    public class LinkLabel : Label
    {
        public static readonly RoutedEvent RequestNavigateEvent = EventManager.RegisterRoutedEvent(
            "RequestNavigate", RoutingStrategy.Bubble, typeof(RequestNavigateEventHandler), typeof(LinkLabel));

        public LinkLabel()
        {
            Cursor = Cursors.Hand;
            Foreground = System.Windows.Media.Brushes.Blue;
        }

        public event RequestNavigateEventHandler RequestNavigate
        {
            add { AddHandler(RequestNavigateEvent, value); }
            remove { RemoveHandler(RequestNavigateEvent, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Uri uri;
            if (Uri.TryCreate(Content as string, UriKind.Absolute, out uri))
            {
                RaiseEvent(new RequestNavigateEventArgs(uri, null) { RoutedEvent = RequestNavigateEvent, Source = this });
                e.Handled = true;
            }
        }
    }
}
