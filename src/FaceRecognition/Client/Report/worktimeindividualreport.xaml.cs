/*
 * Code-behind for the individual report view: it moves the time axis inward while a scroll bar is
 * visible and puts back its original margin when the bar hides.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using FaceRecognition.Events;

namespace FaceRecognition.Client.Report
{
    /// <summary>
    /// Индивидуальный отчет по рабочему времени.
    /// </summary>
    public partial class WorkTimeIndividualReport : UserControl
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public WorkTimeIndividualReport()
        {
            this.InitializeComponent();
        }

        private Thickness? axisMargin;

        private void OnScrollBarVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any sender other than a visible ScrollBar counts as hidden.
            if ((sender as ScrollBar)?.IsVisible ?? false)
            {
                // The original margin is saved only on the first show, so later shows don't
                // overwrite it with the fixed one.
                if (this.axisMargin == null)
                {
                    this.axisMargin = this.Axis.Margin;
                }

                this.Axis.Margin = new Thickness(16, 0, 18, 0);
            }
            else if (this.axisMargin.HasValue)
            {
                // Reached only after a first show; if the bar hides before ever being shown, the
                // margin is left alone.
                this.Axis.Margin = this.axisMargin.Value;
            }
        }
    }
}
