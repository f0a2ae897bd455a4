/*
 * Reads the file named by FileName into a fixed-width text block and lets the user resize that
 * text in half-point steps. It can save the shown text as a .txt file, in a folder chosen through
 * FileFolder that starts at the global data path.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Dorleno.Miscellaneous;
namespace Dorleno.Printing {
    // Interaction logic for TextPrintPreview.xaml
    public partial class TextPrintPreview {
        public string FileName;
        public TextPrintPreview() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // A missing file leaves the preview empty instead of raising an error.
            if (File.Exists(FileName)) {
                PreviewBox.Text = File.ReadAllText(FileName);
            }
        }

        private void ZoomIn(object sender, MouseButtonEventArgs e) {
            // The bound is tested before each step, so starting from 12 it takes 24 clicks to
            // reach 24; zoom-out stops the same way at 2.
            if (PreviewBox.FontSize < 24) {
                PreviewBox.FontSize += 0.5;
            }
        }

        private void ZoomOut(object sender, MouseButtonEventArgs e) {
            if (PreviewBox.FontSize > 2) {
                PreviewBox.FontSize -= 0.5;
            }
        }

        private void SaveText(object sender, MouseButtonEventArgs e) {
            try {
                Printer.CheckDataPath();
                FileFolder saveDialog = new FileFolder { FileName = "", FolderName = Settings.Global.DataPath, Owner = Owner };
                saveDialog.ShowDialog();
                if (!saveDialog.IsCancelled) {
                    // The path is built as folder, backslash, name and .txt, and an existing file
                    // with that name is removed and replaced.
                    string FileName = saveDialog.FolderName + @"\" + saveDialog.FileName + ".txt";
                    if (File.Exists(FileName)) {
                        File.Delete(FileName);
                    }
                    File.WriteAllText(FileName, PreviewBox.Text);
                    AlertBox.MessageBoxEx("Save to\n" + FileName, "Save", MessageBoxButton.OK, MessageBoxImage.Information, false);
                }
            } catch (Exception exception) {
                ExceptionMessage.ShowError(exception, "Error");
            }
        }

        private void Close_Click(object sender, MouseButtonEventArgs e) {
            Close();
        }

    }
}
