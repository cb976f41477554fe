/*
 * Provides the main window's commands: each opening command hides the application's main window
 * and shows a new instance of the screen capture, options, uploads or live window, and
 * StateChangedCommand hides a window once it is minimized. Every command property builds a new
 * DelegateCommand on each read, and NotifyError raises ErrorNotice through the toolkit's Notify.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Expression.Encoder.Devices;
using SimpleMvvmToolkit;
using LanvorioHelperLibrary;
using Lanvorio.Ffmpeg;
using System.Windows.Controls.Primitives;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Dynamic;

namespace MicroVideo
{
    /// <summary>
    /// 业务方法类
    /// </summary>
    public class MainViewModel : ViewModelBase<MainViewModel>
    {
        public MainViewModel()
        { }

        public event EventHandler<NotificationEventArgs<Exception>> ErrorNotice;

        public void ShowScreenCaptureView()
        {
            // The main window is hidden rather than closed, so it can be shown again later.
            System.Windows.Application.Current.MainWindow.Hide();
            ScreenCaptureView win = new ScreenCaptureView() {TitleText="屏幕录制" };
            win.Show();
        }

        public void ShowOptionsView()
        {
            System.Windows.Application.Current.MainWindow.Hide();
            OptionsView win = new OptionsView();
            win.Show();
        }

        public void ShowUploadsView()
        {
            System.Windows.Application.Current.MainWindow.Hide();
            UploadsView win = new UploadsView();
            win.Show();
        }

        public void ShowLiveView()
        {
            System.Windows.Application.Current.MainWindow.Hide();
            LiveView win = new LiveView();
            win.Show();
        }

        public void StateChanged(Window win)
        {
            // A null window is ignored, and a window in any state other than Minimized is left as
            // it is.
            if (win != null)
            {
                if (win.WindowState == WindowState.Minimized)
                {
                    win.Hide(); 
                }
            }
        }

        /// <summary>
        /// A new command object is returned on every get, so these commands hold no state between
        /// reads.
        /// </summary>
        public ICommand ShowScreenCaptureCommand { get { return new DelegateCommand(ShowScreenCaptureView); } }

        public ICommand ShowOptionsCommand { get { return new DelegateCommand(ShowOptionsView); } }
        
        public ICommand ShowUploadsCommand { get { return new DelegateCommand(ShowUploadsView); } }

        public ICommand ShowLiveCommand { get { return new DelegateCommand(ShowLiveView); } }

        public ICommand StateChangedCommand { get { return new DelegateCommand<Window>(StateChanged); } }

        private void NotifyError(string message, Exception error)
        {
            Notify(ErrorNotice, new NotificationEventArgs<Exception>(message, error));
        }
    }
}
