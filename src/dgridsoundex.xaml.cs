/*
 * A lookup window that filters Grid by name through a SoundexParams object and returns the chosen
 * row's key. Each text change or mouse action in the name box calls FindName with the trimmed
 * text. Return or Select stores the current row's primary key in PrimaryKey and closes; Escape or
 * Cancel closes without setting it. PrimaryKey is non-empty only when a selection closed the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno
{
    public partial class DGridSoundex : Window
    {
        private SoundexParams soundex;
        public SoundexParams Soundex
        {
            get { return soundex; }
            // Setting the params also makes them the DataContext, so the window's bindings read
            // from them.
            set { soundex = value; DataContext = soundex; }
        }

        public string PrimaryKey = "";

        public DGridSoundex(SoundexParams sp)
        {
            // Assigned before InitializeComponent, so the DataContext is already set when the XAML
            // loads.
            Soundex = sp;
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void AfterLoaded(object sender, RoutedEventArgs e)
        {
            // The key handler is attached before StartGrid sets up the grid.
            Grid.ProcessKey = new DGridProcessKey(ProcessKey);
            Soundex.StartGrid(Grid);
            NameBox.Focus();
        }

        public bool SetKey()
        {
            // An empty or null key means no row is current; the user is warned and the window
            // stays open.
            PrimaryKey = Grid.GetCurrentPrimaryKey();
            var R = !string.IsNullOrEmpty(PrimaryKey);
            if (!R)
            {
                MessageBox.Show("Nothing selected !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return R; // primary key selected !
        }

        /// <summary>
        /// Returns true only when the key closed the window; a Return with no row selected keeps
        /// the window open.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            var Q = false; // set to true as exit !
            switch (Key)
            {
                case Key.Return:
                    if (SetKey())
                    {
                        Q = true;
                    }
                    break;
                case Key.Escape:
                    Q = true; // just exit !
                    break;
            }
            if (Q)
            {
                Close();
            }
            return Q;
        }

        private void SetSoundex(object sender, MouseButtonEventArgs e)
        {
            SetSoundexFilter();
        }

        private void SetFilter(object sender, TextChangedEventArgs e)
        {
            SetSoundexFilter();
        }

        public void SetSoundexFilter()
        {
            // Runs on every keystroke, so each change in the name box refilters the grid.
            Soundex.FindName(NameBox.Text.Trim(),Grid);
        }

        private void Select(object sender, RoutedEventArgs e)
        {
            if (SetKey())
            {
                Close();
            }
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

    } // class
} // namespace
