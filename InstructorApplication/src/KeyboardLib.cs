using System.Windows;
using System.Windows.Input;
using ObsaVex;

namespace InstructorApplication
{
    /// <summary>
    /// Keys that work in every window of the program: F11 toggles full screen, Escape leaves it, and the Pause key
    /// pauses or resumes the session. They are published as events, as the menu does.
    /// </summary>
    static class KeyboardLib
    {
        static bool isSetUp;

        public static void SetupKeyboardHook()
        {
            if( isSetUp )
                return;
            isSetUp = true;
            EventManager.RegisterClassHandler( typeof( Window ), Keyboard.PreviewKeyDownEvent, new KeyEventHandler( OnPreviewKeyDown ) );
        }

        static void OnPreviewKeyDown( object sender, KeyEventArgs e )
        {
            switch( e.Key )
            {
                case Key.F11:
                    e.Handled = Messenger.Publish( EventEnum.ToggleFullScreen );
                    break;
                case Key.Escape:
                    Messenger.Publish( EventEnum.ExitFullScreen );
                    break;
                case Key.Pause:
                    e.Handled = Messenger.Publish( EventEnum.TogglePaused );
                    break;
            }
        }
    }
}
