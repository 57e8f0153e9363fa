using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TalvaBex.View
{
    public class SnapshotSaver
    {
        public void Save(FrameworkElement control)
        {
            if (control == null)
            {
                return;
            }

            try
            {
                // Fractional sizes are truncated at 96 DPI, so 300.7 wide gives 300 pixels; a zero
                // size throws and is shown below.
                RenderTargetBitmap targetBitmap = new RenderTargetBitmap((int)control.ActualWidth, (int)control.ActualHeight, 96d, 96d, PixelFormats.Pbgra32);
                targetBitmap.Render(control);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(targetBitmap));
                using MemoryStream stream = new MemoryStream();
                encoder.Save(stream);
                // The image is read from the start of what the encoder wrote.
                stream.Position = 0;

                // The stream stays open as long as the image, because an Image read with
                // FromStream needs it for its whole lifetime; both are disposed on leaving.
                using System.Drawing.Image drawingImage = System.Drawing.Image.FromStream(stream);

                var saveFileDialog = new System.Windows.Forms.SaveFileDialog
                {
                    Filter = "Image file (*.png)|*.png",
                };

                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    drawingImage.Save(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
