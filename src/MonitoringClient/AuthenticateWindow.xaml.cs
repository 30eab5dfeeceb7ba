/*
 * Moves the authentication window when the user drags an image with the left mouse button. A press
 * records where the pointer sits inside the image and arms a drag flag. Each later move with the
 * button held, and the release, shift the window by the pointer's offset from that point. Entering
 * or leaving the image disarms the flag, so a drag only continues while the pointer stays over the
 * image.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MonitoringClient
{
     /// <summary>
    /// Логика взаимодействия для AuthenticateWindow.xaml
    /// </summary>
    public partial class AuthenticateWindow : Window
    {
        #region Fields
        /// <summary>
        /// Measured in the image's own coordinates. The image moves with the window, so after each
        /// shift the pointer is back at this point and the value never needs updating.
        /// </summary>
        private Point _startPoint;
        private bool _isStarted;
        #endregion

        #region Construction
        public AuthenticateWindow()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Private Event Handlers
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this._startPoint = e.GetPosition(sender as IInputElement);
                this._isStarted = true;
            }
            catch (Exception ex)
            {
                SharedLIB.ErrorHandling.RegisterErrorAndContinueCurrentOperation(ex, "");
            }
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!this._isStarted)
                {
                    return;
                }
                this._isStarted = false;

                Point newPoint = e.GetPosition(sender as IInputElement);
                this.Left = this.Left + (newPoint - this._startPoint).X;
                this.Top = this.Top + (newPoint - this._startPoint).Y;
            }
            catch (Exception ex)
            {
                SharedLIB.ErrorHandling.RegisterErrorAndContinueCurrentOperation(ex, "");
            }
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            this._isStarted = false;
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            this._isStarted = false;
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (!this._isStarted || e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }
                // Example: a press at (10,5) and a move to (14,8) give an offset of (4,3), so the
                // window moves 4 right and 3 down.
                Point newPoint = e.GetPosition(sender as IInputElement);
                this.Left = this.Left + (newPoint - this._startPoint).X;
                this.Top = this.Top + (newPoint - this._startPoint).Y;
            }
            catch (Exception ex)
            {
                SharedLIB.ErrorHandling.RegisterErrorAndContinueCurrentOperation(ex, "");
            }
        }
        #endregion
    }
}
