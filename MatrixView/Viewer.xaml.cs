/*
 * A WPF user control that shows a complex matrix in a DataGrid and lets the user edit, resize,
 * transpose, clear, save and load it. The two up-down controls hold the size, and changing either
 * one rebuilds the grid for the new size, replacing what it held. SetMatrix copies a matrix into a
 * new DataTable whose first column is a row index, and GetMatrix reads the cells back, skipping
 * that column. Cell edits are parsed into Complex values by the ColumnChanging handler before they
 * are stored.
 */
using NumericUpDown;
using NuCalc;
using System;
using System.Data;
using System.Globalization;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace MatrixView
{
    /// <summary>
    /// Viewer.xaml の相互作用ロジック
    /// </summary>
    public partial class Viewer : UserControl
    {
        public Viewer()
        {
            InitializeComponent();
            matrix mat = new matrix(nudRow.Value, nudCol.Value, false);
            nudRow.ValueChanged += this.NudRow_ValueChanged;
            nudCol.ValueChanged += this.NudCol_ValueChanged;
            SetMatrix(mat);
        }

        private void NudCol_ValueChanged()
        {
            matrix mat = new matrix(nudRow.Value, nudCol.Value, false);
            SetMatrix(mat);
        }

        private void NudRow_ValueChanged()
        {
            matrix mat = new matrix(nudRow.Value, nudCol.Value, false);
            SetMatrix(mat);
        }

        DataTable dt { get; set; }

        public matrix GetMatrix()
        {
            // The size comes from the up-downs, not the table, so the table must already match
            // them.
            matrix mat = new matrix(nudRow.Value, nudCol.Value, false);
            for (int i = 0; i < mat.row_size; i++)
            {
                for (int j = 0; j < mat.col_size; j++)
                {
                    // The j + 1 skips the leading "row" column. The cast needs every cell to hold
                    // a Complex, which SetMatrix and Dt_ColumnChanging provide.
                    mat[i, j] = (Complex)dt.Rows[i][j + 1];
                }
            }
            return mat;
        }

        public void SetMatrix(matrix Mat)
        {

            dt = new DataTable();
            dt.Columns.Add("row", typeof(int));
            // If Mat is null, i < null is false, so the table gets only the "row" column and no
            // rows.
            for (int i = 0; i < Mat?.col_size; i++)
            {
                // Typed as object so that an edited cell reaches Dt_ColumnChanging as text: WPF
                // binding has no converter from string to Complex.
                dt.Columns.Add(i.ToString(), typeof(object));
            }
            for (int i = 0; i < Mat?.row_size; i++)
            {
                DataRow dr = dt.NewRow();
                dr["row"] = i;
                for (int j = 0; j < Mat.col_size; j++)
                {
                    dr[j.ToString()] = Mat[i, j];
                }
                dt.Rows.Add(dr);
            }
            dg.DataContext = dt;
            // Each call builds a new table and attaches this handler to it.
            dt.ColumnChanging += this.Dt_ColumnChanging;
        }

        private void Dt_ColumnChanging(object? sender, DataColumnChangeEventArgs e)
        {
            // A null value is stored as it is, without parsing.
            if (e.ProposedValue is null) return;
            try
            {
                // For "(1.5, -2)" this gives "1.5" and " -2", which becomes Complex(1.5, -2). Any
                // parts after the second are ignored. The grid shows a decimal point whatever the
                // culture, so the parts are read the same way.
                string[] parts = ((string)e.ProposedValue).Replace("(", "").Replace(")", "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                double re = double.Parse(parts[0], CultureInfo.InvariantCulture);
                // Text with no comma, such as "3", leaves one part, so this throws and the catch
                // restores the cell. Text that is not a string fails the cast above in the same
                // way.
                double im = double.Parse(parts[1], CultureInfo.InvariantCulture);
                e.ProposedValue = new Complex(re, im);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // The edit is rejected: the cell keeps its value.
                e.ProposedValue = e.Row[e.Column];
            }
        }


        #region プロパティ

        /// <summary>
        /// Both sizes are read from the up-downs, not from the grid's table.
        /// </summary>
        public int RowSize
        {
            get { return nudRow.Value; }
        }
        public int ColSize
        {
            get { return nudCol.Value; }
        }
        #endregion

        #region Button
        private void btTranspose_Click(object sender, RoutedEventArgs e)
        {
            matrix mat = GetMatrix();
            mat.transposed = !mat.transposed;
            // The sizes are swapped so that the up-downs, which GetMatrix uses, match the new
            // shape: 2 rows by 3 columns become 3 rows by 2.
            int c = nudCol.Value;
            nudCol.Value = nudRow.Value;
            nudRow.Value = c;
            SetMatrix(mat);
        }
        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing always resets the grid to a single 1 by 1 matrix.
            matrix mat = new matrix(1, 1, false);
            nudCol.Value = 1;
            nudRow.Value = 1;
            SetMatrix(mat);
        }
        #endregion

        private void miSave_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new SaveFileDialog();
            if (sfd.ShowDialog() != true) return;
            matrix.Save(GetMatrix(), sfd.FileName, "");
        }

        private void miOpen_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog();
            if (ofd.ShowDialog() != true) return;
            try
            {
                matrix loaded = matrix.Load(ofd.FileName);
                // SetMatrix runs after both sizes are set, so the grid ends with the loaded values
                // rather than any blank matrix the ValueChanged handlers build.
                nudCol.Value = loaded.col_size;
                nudRow.Value = loaded.row_size;
                SetMatrix(loaded);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void dg_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                try
                {
                    // Only the first of the dropped files is loaded.
                    matrix loaded = matrix.Load(((string[])e.Data.GetData(DataFormats.FileDrop))[0]);
                    nudCol.Value = loaded.col_size;
                    nudRow.Value = loaded.row_size;
                    SetMatrix(loaded);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void dg_DragEnter(object sender, DragEventArgs e)
        {
            // The Copy effect is offered only for file drops. Handled is set in every case.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }
    }
}
