/*
 * Shows one programming job's status text and progress bar. Callers push text through Info or
 * Error and a value through Percentage, and Done colours the label for the outcome.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf_SelvaVio.Upgrade_Tool
{
    /// <summary>
    /// Interaction logic for runningstatus.xaml
    /// </summary>
    public partial class RunningStatus : UserControl
    {
        public RunningStatus()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// null restores the theme foreground from application resources; true turns the label
        /// green and replaces its text with the completion message; false turns it red and keeps
        /// the current text.
        /// </summary>
        public void Done(bool? success)
        {
            if (!success.HasValue)
            {
                this.lblStatus.Foreground = (Brush)Application.Current.Resources["ForegroundControlBrush"];
            }
            else
            {
                if (success.Value)
                {
                    this.lblStatus.Foreground = Brushes.Green;
                    this.Info = "Device programming completed";
                }
                else
                {
                    this.lblStatus.Foreground = Brushes.Red;
                }
            }
        }

        public string Info 
        {
            get 
            {
                return (string)this.lblStatus.Content;
            } 
            set
            {
                this.lblStatus.Content = value;
            }
        }

        public string Error
        {
            // The text is written before Done(false), which does not overwrite it, so the red
            // label shows this message.
            set
            {
                this.lblStatus.Content = value;
                this.Done(false);
            }
        }

        public int Percentage
        {
            get 
            { 
                return (int)this.progressBar.Value;
            }
            // Out-of-range values are clamped to the bar's limits, so 150 with Maximum 100 shows
            // 100 and "100%"; any assignment also makes the bar visible.
            set
            {
                if (value < (int)this.progressBar.Minimum)
                {
                    value = (int)this.progressBar.Minimum;
                }
                else if (value > (int)this.progressBar.Maximum)
                {
                    value = (int)this.progressBar.Maximum;
                }

                this.progressBar.Value = value;
                this.progressBar.Visibility = Visibility.Visible;
                this.lblProgrPerc.Content = value.ToString("0") + "%";
            }
        }
    }
}
