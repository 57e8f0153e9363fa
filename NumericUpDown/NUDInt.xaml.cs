/*
 * An integer spin box: the up and down buttons step Value by one, and pressing Enter parses the
 * typed text into Value. Each set of Value rewrites the text box and raises ValueChanged, and
 * button handlers raise their own events afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NumericUpDown
{
    /// <summary>
    /// Interaction logic for NUDInt.xaml
    /// </summary>
    public partial class NUDInt : UserControl
    {
        public NUDInt()
        {
            InitializeComponent();
            Binding binding = new Binding();
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            binding.Path = new PropertyPath("Value");
            // The setter also writes tb.Text directly, so the box follows changes made to Value in
            // code.
            tb.SetBinding(TextBox.TextProperty, binding);
        }
        /// <summary>
        /// Starts at 1; no minimum or maximum is enforced.
        /// </summary>
        private int _Value = 1;

        public int Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                tb.Text = _Value.ToString();
                // Raised on every set, even when the new value equals the old one.
                ValueChanged?.Invoke();
            }
        }
        public delegate void ValueChangedDelegate();
        public event ValueChangedDelegate? ValueChanged;
        public delegate void UpButtonClickedDelegate(object sender, RoutedEventArgs e);
        public event UpButtonClickedDelegate? UpButtonClicked;
        public delegate void DownButtonClickedDelegate(object sender, RoutedEventArgs e);
        public event DownButtonClickedDelegate? DownButtonClicked;

        private void btDown_Click(object sender, RoutedEventArgs e)
        {
            Value--;
            // Runs after the decrement and ValueChanged, so handlers see the new value.
            DownButtonClicked?.Invoke(sender, e);
        }

        private void btUp_Click(object sender, RoutedEventArgs e)
        {
            Value++;
            UpButtonClicked?.Invoke(sender, e);
        }

        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                try
                {
                    // For example, "42" sets Value to 42; "abc" throws, and Value keeps its old
                    // value.
                    Value = int.Parse(tb.Text);
                }
                catch(Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }
    }


}
