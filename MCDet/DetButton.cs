/*
 * Provides a "det" button that computes the determinant of the matrix in ope1 and shows it in rslt
 * as a 1x1 matrix. ope1 and rslt must be assigned before a click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MatrixView;
using NuCalc;

namespace MCDet
{
    public class DetButton : PluginSet.IButton
    {
        public Button button { get; set; }
        public Viewer ope1 { get; set; }
        public Viewer ope2 { get; set; }
        public Viewer rslt { get; set; }

        public DetButton()
        {
            button = new Button();
            button.Content = "det";
            button.Click += Button_Click;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Numerics.Complex det = ope1.GetMatrix().Determinant();
                // Wraps the scalar determinant in a matrix because rslt displays only matrices.
                matrix detMatrix = new matrix(1, 1, false);
                detMatrix[0, 0] = det;
                rslt.SetMatrix(detMatrix);
            }
            catch (Exception ex)
            {
                // Any failure, including an unassigned viewer, becomes a message box.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
