/*
 * Edits one display's configuration: which monitor it uses, whether it is enabled, whether its
 * panes run in sequence, and for each pane its division, delay, stream quality, fill mode and
 * cameras. SetDisplaySettings binds a Display object. From then on, each handler writes control
 * changes straight into displayConfig or into the Panes element picked by the data grid's
 * SelectedIndex. PaneSelectionChanged runs whenever the selected pane changes: it refreshes the
 * move buttons and reloads the pane editors. It also sets paneSelectionChanged so that
 * cmbDivision_SelectionChanged keeps the loaded pane's cameras instead of clearing them. Cameras
 * listed by SetCameraList can be dragged out of lstCameras as CameraInfoDef data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Linq;
using WinSpotMonitor.Views;
using System.Windows.Forms;
using WinSpotMonitor.Interfaces;

namespace WinSpotMonitor
{
    /// <summary>
    /// Interaction logic for DisplaySettings.xaml
    /// </summary>
    public partial class DisplaySettings : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Supplies the option lists for the combo boxes and the lists PaneSelectionChanged
        /// searches to turn stored pane values back into indexes.
        /// </summary>
        private readonly Constants constants = new Constants();
        /// <summary>
        /// Null until SetDisplaySettings runs; handlers test it because the constructor's own
        /// selections raise their events before any display is bound.
        /// </summary>
        private Display displayConfig;
        /// <summary>
        /// Set by PaneSelectionChanged and consumed by cmbDivision_SelectionChanged; true means the
        /// next division change comes from loading a pane, not from the user.
        /// </summary>
        bool paneSelectionChanged;



        /// <summary>
        /// Initializes a new instance of the <see cref="DisplaySettings"/> class.
        /// </summary>
        public DisplaySettings()
        {
            InitializeComponent();
            cmbDivision.ItemsSource = constants.DivisionOptions;
            cmbDivision.DisplayMemberPath = "Name";
            cmbDivision.SelectedValuePath = "Value";
            cmbDivision.SelectedIndex = 0;

            foreach (Screen s in Screen.AllScreens)
            {
                // Only the last character of the device name is used, so a name ending in "2"
                // gives "Monitor 2"; btnShowMonitorLabel_Click builds the same label and
                // SetDisplaySettings compares it with Display.Monitor, so the three must stay in
                // step.
                cmbMonitors.Items.Add("Monitor " + s.DeviceName[s.DeviceName.Length - 1].ToString());
            }
            cmbMonitors.SelectedIndex = 0;
            cmbStreamQuality.ItemsSource = constants.StreamQualityOptions;
            // No DisplayMemberPath is set, so the items are shown as they are;
            // PaneSelectionChanged finds them with == against the pane's StreamQuality string.
            cmbStreamQuality.SelectedValue = Constants.DEFAULT_STREAM_QUALITY;
            cmbFillMode.ItemsSource = constants.FillModeOptions;
            cmbFillMode.DisplayMemberPath = "Name";
            cmbFillMode.SelectedValuePath = "Value";
            cmbFillMode.SelectedValue = StretchMode.Preserve;
        }

        public void SetDisplaySettings(ref Display display)
        {
            // The field is assigned before the selections below, so the handlers they raise write
            // into this display rather than returning early.
            displayConfig = display;
            datagridSequencePanes.ItemsSource = displayConfig.Panes;
            // Changing the index can raise the grid's SelectionChanged, but the explicit
            // PaneSelectionChanged call at the end covers the case where index 0 was already
            // selected.
            datagridSequencePanes.SelectedIndex = 0;

            chkPaneSequence.IsChecked = displayConfig.Sequence;
            chkEnableDisplay.IsChecked = displayConfig.Enabled;

            if (displayConfig.Monitor != null)
            {
                // The cmbMonitors handler fires on this change and writes the label back into the
                // display.
                cmbMonitors.SelectedItem = displayConfig.Monitor;                
            }
            else
            {
                // A display with no saved monitor gets the first one, so after this call Monitor
                // is always set.
                cmbMonitors.SelectedIndex = 0;
                displayConfig.Monitor = cmbMonitors.SelectedItem.ToString();
            }

            PaneSelectionChanged();
        }

        private void txtDelayTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits; marking such input handled drops it, so
            // only digits can be typed.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Handles the SelectionChanged event of the cmbDivision control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void cmbDivision_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            int index = datagridSequencePanes.SelectedIndex;
            if (displayConfig == null)
            {
                gridChannelConfig.Children.Clear();
                return;
            }

            // The item is null while PaneSelectionChanged clears the combo before choosing the
            // pane's division; returning before the flag reset keeps paneSelectionChanged true for
            // that following selection.
            if (cmbDivision.SelectedItem == null)
            {
                gridChannelConfig.Children.Clear();
                return;
            }

            // A pane is selected: without one, PaneSelectionChanged disables the editors.
            displayConfig.Panes[index].Division = ((Constants.StringComboBoxOption) cmbDivision.SelectedItem).Name;
            var cameras = displayConfig.Panes[index].Cameras;

            // A division the user picks starts with an empty camera list, while one set by
            // PaneSelectionChanged keeps the pane's cameras; the reset exempts only the first
            // non-null change after a pane load.
            if (!paneSelectionChanged)
                cameras.Clear();
            paneSelectionChanged = false;

            gridChannelConfig.Children.Clear();
            // The view is built on the pane's own Cameras list; cmbStreamQuality_SelectionChanged
            // later reaches it as Children[0] through IDivisionControl.
            gridChannelConfig.Children.Add(new CameraConfigPaneGridView(ref cameras, displayConfig.Panes[index].StreamQuality, (string) cmbDivision.SelectedValue));
        }


        /// <summary>
        /// Press position in list box coordinates; null when no left-button press is pending.
        /// </summary>
        private System.Windows.Point? potentialDragStartPoint = null;
        private void lstCameras_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the first press is recorded, so the origin stays fixed until the button is
            // released.
            if (!potentialDragStartPoint.HasValue)
            {
                // Get the mouse coordinates
                var listbox = (System.Windows.Controls.ListBox)sender;
                var mouseDownPos = e.GetPosition(listbox);
                potentialDragStartPoint = mouseDownPos;
            }
        }

        private void lstCameras_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            potentialDragStartPoint = null;
        }

        private void ListBox_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!potentialDragStartPoint.HasValue)
                return;

            var listbox = (System.Windows.Controls.ListBox)sender;
            var mouseDownPos = e.GetPosition(listbox);
                        
            System.Windows.Vector diff = mouseDownPos - potentialDragStartPoint.Value;
            // The distance is Euclidean: moving from (10,10) to (11,11) gives about 1.41, which
            // starts a drag.
            if (diff.Length > 1)
            {
                // The item under the press point is used, not the one under the current pointer,
                // so the drag carries what was clicked.
                var data = (CameraInfoDef)GetDataFromListBox(listbox, potentialDragStartPoint.Value);
                if (data != null)
                {
                    // DoDragDrop returns only after the drop ends; the origin is then cleared so
                    // further moves do not start another drag. If no item lay under the press
                    // point, the origin stays and later moves try again.
                    System.Windows.DragDrop.DoDragDrop(listbox, data, System.Windows.DragDropEffects.Move);
                    potentialDragStartPoint = null;
                }
            }
        }

        /// <summary>
        /// Hit-tests the point, then climbs visual parents until ItemContainerGenerator recognises
        /// an item container, and returns that container's item; empty space or reaching the list
        /// box itself gives null.
        /// </summary>
        private static object GetDataFromListBox(System.Windows.Controls.ListBox source, System.Windows.Point point)
        {
            var element = source.InputHitTest(point) as System.Windows.UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    data = source.ItemContainerGenerator.ItemFromContainer(element);
                    
                    if (data == DependencyProperty.UnsetValue)
                    {
                        element = System.Windows.Media.VisualTreeHelper.GetParent(element) as System.Windows.UIElement;

                    }
                    if (element == source)
                        return null;
                }
                if (data != DependencyProperty.UnsetValue)
                    return data;
            }
            return null;
        }

        private void btnShowMonitorLabel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // System DPI over 96 converts screen pixels to WPF units: at 144 DPI the factor is
            // 1.5, so a screen 1920 pixels wide spans 1280 units.
            double scalingFactor = Convert.ToDouble(DpiForMonitor.GetSystemDpi()) / 96d;
            foreach (Screen s in Screen.AllScreens)
            {
                MonitorDisplay displayWindow = new MonitorDisplay("Monitor " + s.DeviceName[s.DeviceName.Length - 1].ToString());

                // Centres the label window: with Top 0, Height 1080, factor 1.5 and a window 100
                // high, Top = 0 + 360 - 50 = 310.
                displayWindow.Top = s.Bounds.Top / scalingFactor + s.Bounds.Height / scalingFactor / 2 - displayWindow.Height / 2;
                displayWindow.Left = s.Bounds.Left / scalingFactor + s.Bounds.Width / scalingFactor / 2 - displayWindow.Width / 2;
                displayWindow.Show();
            }

        }

        public void ClearCameraList()
        {
            lstCameras.Items.Clear();
        }
        /// <summary>
        /// Replaces the list's contents with the CameraInfoDef entries that the drag handlers take
        /// from it.
        /// </summary>
        public void SetCameraList(CameraDef cameras)
        {
            lstCameras.Items.Clear();
            cameras.Cameras.ForEach(delegate(CameraInfoDef cam)
            {
                lstCameras.Items.Add(cam);
            });
        }

        private void cmbMonitors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The constructor's SelectedIndex = 0 raises this event before any display is bound.
            if (displayConfig != null)
                displayConfig.Monitor = cmbMonitors.SelectedItem.ToString();
        }

        private void chkEnableDisplay_Click(object sender, RoutedEventArgs e)
        {
            displayConfig.Enabled = (bool)chkEnableDisplay.IsChecked;
        }

        private void chkPaneSequence_Click(object sender, RoutedEventArgs e)
        {
            displayConfig.Sequence = (bool)chkPaneSequence.IsChecked;
        }

        private void btnPaneNew_Click(object sender, RoutedEventArgs e)
        {
            if (displayConfig == null)
                return;

            displayConfig.Panes.Add(new Pane());
            // With three panes the new one sits at index 3, so selecting Count - 1 selects it.
            datagridSequencePanes.SelectedIndex = displayConfig.Panes.Count() - 1;
            PaneSelectionChanged();
        }

        private void btnPaneRemove_Click(object sender, RoutedEventArgs e)
        {
            int index = datagridSequencePanes.SelectedIndex;

            if (index < 0)
                return;

            displayConfig.Panes.RemoveAt(datagridSequencePanes.SelectedIndex);

            // Removing index 2 of three panes leaves two, and 2 >= 1 selects index 1; removing
            // index 0 keeps index 0, which now holds the former second pane; removing the only
            // pane selects -1.
            if (index >= displayConfig.Panes.Count() - 1)
                datagridSequencePanes.SelectedIndex = displayConfig.Panes.Count() - 1;
            else
                datagridSequencePanes.SelectedIndex = index;
            PaneSelectionChanged();
        }

        private void btnPaneUp_Click(object sender, RoutedEventArgs e)
        {
            int index = datagridSequencePanes.SelectedIndex;

            if (index < 0)
                return;

            // PaneSelectionChanged disables the up button at index 0, which keeps index - 1 in
            // range.
            displayConfig.Panes.Move(index, index - 1);
            datagridSequencePanes.SelectedIndex = index - 1;
            PaneSelectionChanged();
        }

        private void btnPaneDown_Click(object sender, RoutedEventArgs e)
        {
            int index = datagridSequencePanes.SelectedIndex;

            // The last pane cannot move down, so index + 1 stays within the list.
            if (index < 0 || index >= displayConfig.Panes.Count()-1)
                return;

            displayConfig.Panes.Move(index, index + 1);
            datagridSequencePanes.SelectedIndex = index + 1;
            PaneSelectionChanged();
        }

        private void datagridSequencePanes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PaneSelectionChanged();
        }

        private void PaneSelectionChanged()
        {
            // Set first, so the division reselection below keeps the pane's cameras.
            paneSelectionChanged = true;

            int index = datagridSequencePanes.SelectedIndex;

            if (index == 0)
            {
                btnPaneUp.IsEnabled = false;
                btnPaneDown.IsEnabled = true;
            }
            else if (index == displayConfig.Panes.Count()- 1)
            {
                btnPaneDown.IsEnabled = false;
                btnPaneUp.IsEnabled = true;
            }
            else if (index < 0)
            {
                // With no selection there is no pane to show or edit, so the editors keep their
                // previous values and are disabled.
                gridPane.IsEnabled = false;
                return;
            }
            else
            {
                btnPaneDown.IsEnabled = true;
                btnPaneUp.IsEnabled = true;
            }

            // disable ui if nothing is set
            if (displayConfig.Panes.Count() == 0)
            {
                lblAddPanes.Foreground = System.Windows.Media.Brushes.Black;
                gridPane.IsEnabled = false;
                cmbDivision.SelectedItem = null;
                return;
            }
            else
            {
                gridPane.IsEnabled = true;
            }

            // Clearing the selection first means the index assignment always raises
            // SelectionChanged, even when the new pane has the same division, so the camera view
            // is rebuilt on the new pane's list.
            cmbDivision.SelectedItem = null;
            // Panes store the division by Name, so the index is found by comparing names.
            cmbDivision.SelectedIndex = constants.DivisionOptions.FindIndex(f => f.Name == displayConfig.Panes[index].Division);
            // Setting the text raises TextChanged, which writes the same delay back to this pane.
            txtDelayTime.Text = displayConfig.Panes[index].Delay.ToString();
            cmbStreamQuality.SelectedItem = null;
            cmbStreamQuality.SelectedIndex = constants.StreamQualityOptions.FindIndex(f => f == displayConfig.Panes[index].StreamQuality);
            cmbFillMode.SelectedItem = null;
            cmbFillMode.SelectedValue = displayConfig.Panes[index].FillMode;
        }

        private void txtDelayTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            int index = datagridSequencePanes.SelectedIndex;
            // An empty box, or pasted text that is no whole number in range, is skipped so the
            // stored delay keeps its last value while the user retypes.
            int delay;
            if (displayConfig == null || !int.TryParse(txtDelayTime.Text, out delay))
                return;

            // Stores the parsed delay in the pane currently selected in the grid.
            displayConfig.Panes[index].Delay = delay;
        }

        private void cmbStreamQuality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = datagridSequencePanes.SelectedIndex;

            if (displayConfig == null || cmbStreamQuality.SelectedItem == null)
                return;

            // After storing the value, the code pushes it into the camera view that
            // cmbDivision_SelectionChanged placed in gridChannelConfig.
            displayConfig.Panes[index].StreamQuality = cmbStreamQuality.SelectedValue.ToString();
            // update the view with the new stream quality
            ((IDivisionControl)gridChannelConfig.Children[0]).SetStreamQuality(cmbStreamQuality.SelectedValue.ToString());
        }

        private void cmbFillMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = datagridSequencePanes.SelectedIndex;

            if (displayConfig == null || cmbFillMode.SelectedItem == null)
                return;

            // Stores the option's Value, the same value PaneSelectionChanged selects by through
            // SelectedValue.
            displayConfig.Panes[index].FillMode = ((Constants.ComboBoxOption) cmbFillMode.SelectedItem).Value;
        }
    }
}
