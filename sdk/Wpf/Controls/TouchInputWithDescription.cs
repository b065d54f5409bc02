/*
 * A WPF TextBox coloured from the InputBackgroundBrush and ForegroundBrush resources that, when
 * pressed, opens the host's on-screen keyboard through ViewManager and takes the typed text.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Controls
{
    /// <summary>
    /// A text input for a touch screen: a touch opens the host's keyboard.
    /// </summary>
    public class TouchInputWithDescription : TextBox
    {
        public TouchInputWithDescription()
        {
            SetResourceReference(BackgroundProperty, "InputBackgroundBrush");
            SetResourceReference(ForegroundProperty, "ForegroundBrush");
        }

        public IViewManager ViewManager { get; set; }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // Without a ViewManager no keyboard opens; the current Text is passed in, and a null
            // result leaves Text unchanged.
            var text = ViewManager?.ShowKeyboard(string.Empty, Text, false);

            if (text != null)
            {
                Text = text;
            }
        }
    }
}
