/*
 * Shows the main page's event list in a grid and reveals a "more" button only when the grid loads
 * the last event row and the server has not yet reported that no more events exist. Clicking the
 * button sends a request for more events. ReloadEvent then rebinds the grid and records the
 * previously last loaded row, which the next LayoutUpdated scrolls back to before refitting the
 * column. NoMoreEvent stops the button from appearing again for the rest of the dialog's life.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace NetPalp
{
    public partial class DlgEvent : ChildWindow
    {
        public MainPage mainPage = null;

        public DlgEvent(MainPage mainPage)
        {
            InitializeComponent();

            this.mainPage = mainPage;
            this.dtgEvent.ItemsSource = this.mainPage.events;
            btnMore.Visibility = Visibility.Collapsed;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void AdjustColumnWidth()
        {
            // Sizing column 1 to its cells measures only the rows realized right now; the second
            // assignment freezes that measured width in pixels so it stays put as other rows load.
            dtgEvent.Columns[1].Width = new DataGridLength(0, DataGridLengthUnitType.SizeToCells);
            DataGridColumn column = dtgEvent.Columns[1];
            dtgEvent.Columns[1].Width = new DataGridLength(column.ActualWidth, DataGridLengthUnitType.Pixel);
        }

        private void dtgEvent_Loaded(object sender, RoutedEventArgs e)
        {
            // adjust column width
            AdjustColumnWidth();
        }

        /// <summary>
        /// Lets the first loaded row fit the column once, before the grid's own Loaded handler
        /// runs.
        /// </summary>
        bool isFirstLoadRow = true;

        /// <summary>
        /// Highest row index the grid has loaded so far, -1 before the first row; it only ever
        /// grows.
        /// </summary>
        int rowLastLoad = -1;
        bool hasMoreEvent = true;
        private void dtgEvent_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (isFirstLoadRow)
            {
                AdjustColumnWidth();
                isFirstLoadRow = false;
            }
            if (e.Row.GetIndex() > rowLastLoad)
            {
                rowLastLoad = e.Row.GetIndex();
            }

            // With 20 events the button appears when row 19 loads and is the highest row seen,
            // unless NoMoreEvent was called.
            if (rowLastLoad == mainPage.events.Count - 1 && hasMoreEvent 
                && e.Row.GetIndex() == rowLastLoad)
            {
                btnMore.Visibility = Visibility.Visible;
            }
        }

        private void dtgEvent_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            // Any row below the highest one unloading hides the button again.
            if (e.Row.GetIndex() < rowLastLoad)
            {
                btnMore.Visibility = Visibility.Collapsed;
            }
        }

        private void btnMore_Click(object sender, RoutedEventArgs e)
        {
            mainPage.SendCommandToServer(new Command("moreEvent"));
            // Hidden right away so it cannot be pressed twice before the last row loads again.
            btnMore.Visibility = Visibility.Collapsed;
        }

        int rowToScroll = -1;
        public void ReloadEvent()
        {
            // Clearing first makes the grid rebind even though the same list instance is assigned
            // again.
            dtgEvent.ItemsSource = null;
            dtgEvent.ItemsSource = mainPage.events;
            rowToScroll = rowLastLoad;
        }
        private void dtgEvent_LayoutUpdated(object sender, EventArgs e)
        {
            // -1 means no scroll is pending; resetting it afterwards makes this run once per
            // reload.
            if (mainPage.events.Count > 0 && rowToScroll != -1)
            {
                Event lastEvent = mainPage.events[rowToScroll];
                dtgEvent.ScrollIntoView(lastEvent, dtgEvent.Columns[0]);

                rowToScroll = -1;
                AdjustColumnWidth();
            }
        }

        public void NoMoreEvent()
        {
            hasMoreEvent = false;
        }
    }
}
