/*
 * Code-behind of the main window that turns input into calls on the MainViewModel held in
 * DataContext: a double-click on a library container adds it to the playlist, and a mapped key
 * press becomes a KeyboardAction. Both handlers cast DataContext directly, so it must hold a
 * MainViewModel before any input arrives.
 */
using System.Windows;
using System.Windows.Input;
using MediaController.ViewModels;
using MediaController.ViewUtils;

namespace MediaController.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml. The DataContext, a MainViewModel, is set by App.
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A double-click on a library item adds it to the selected renderer's playlist.
        /// </summary>
        private void ServerTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the innermost element hit, such as a text block inside a tree
            // item. It inherits the item's DataContext, so this finds the bound container, and a
            // click anywhere else leaves the event unhandled.
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            LibraryContainerViewModel item = source == null ? null : source.DataContext as LibraryContainerViewModel;
            if (item != null)
            {
                ((MainViewModel)DataContext).AddToPlayList(item);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Media keys, and Ctrl+Right, Ctrl+Left and Ctrl+R, go to the selected renderer.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl pressed together with other modifiers still counts.
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            KeyboardAction action;
            switch (e.Key)
            {
                case Key.MediaPlayPause:
                case Key.Play:
                    action = KeyboardAction.Play;
                    break;
                case Key.MediaStop:
                    action = KeyboardAction.Stop;
                    break;
                case Key.MediaNextTrack:
                    action = KeyboardAction.NextTrack;
                    break;
                case Key.MediaPreviousTrack:
                    action = KeyboardAction.PreviousTrack;
                    break;
                case Key.VolumeUp:
                    action = KeyboardAction.VolumeUp;
                    break;
                case Key.VolumeDown:
                    action = KeyboardAction.VolumeDown;
                    break;
                case Key.VolumeMute:
                    action = KeyboardAction.Mute;
                    break;
                // The guards let plain Right, Left and R fall through to default.
                case Key.Right when ctrl:
                    action = KeyboardAction.FastForwardTrack;
                    break;
                case Key.Left when ctrl:
                    action = KeyboardAction.RewindTrack;
                    break;
                case Key.R when ctrl:
                    action = KeyboardAction.Repeat;
                    break;
                default:
                    // Unmapped keys leave Handled unset, so the focused control still gets them.
                    return;
            }
            ((MainViewModel)DataContext).ExecuteKeyboardAction(action);
            // Handling the preview (tunnelling) event stops the focused control from also acting
            // on the key.
            e.Handled = true;
        }
    }
}
