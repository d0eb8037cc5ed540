using System.Windows;
using System.Windows.Controls;
using BrideDor.ViewModels;

namespace BrideDor.Views.WordCloud.WordCloudSettings
{
    /// <summary>
    /// Interaction logic for UcWordCloudSettings.xaml
    /// </summary>
    public partial class UcWordCloudSettings : UserControl
    {
        public UcWordCloudSettings()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = "wordmap.jpg"; // Default file name
            dialog.DefaultExt = ".jpg"; // Default file extension
            dialog.Filter = "Png (.jpg)|*.jpg"; // Filter files by extension

            // Show save file dialog box
            var result = dialog.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                string filePath = dialog.FileName;

                btnSaveCmd.Command?.Execute(filePath);
            }
        }
    }
}
