/*
 * Reads the attached displays into a list and shows them, then lets the user rearrange them with
 * the quick-layout dialog, apply them to Windows, or save and load them as JSON profiles. Every
 * action replaces the whole list through ShowDisplays, so `_displays` and the list view always
 * hold the same list object. Failures from reading, applying, saving or loading are caught and
 * shown in StatusText rather than thrown, and a failure leaves `_displays` unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DisplayAlign.Models;
using DisplayAlign.Services;
using Microsoft.Win32;

namespace DisplayAlign
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The file-dialog filter uses the form "label|pattern", so both the save and open dialogs
        /// offer only .json files.
        /// </summary>
        private const string ProfileFilter = "布局方案 (*.json)|*.json";
        private readonly NativeDisplayService _displayService = new NativeDisplayService();
        private readonly LayoutProfileService _profileService = new LayoutProfileService();
        /// <summary>
        /// The listed layout: what 应用布局 applies and 保存方案 saves. It comes from Windows, the
        /// quick-layout dialog or a loaded profile.
        /// </summary>
        private List<DisplayInfo> _displays = new List<DisplayInfo>();

        public MainWindow()
        {
            InitializeComponent();
            // A failed first read is caught inside LoadDisplays, so the window still opens, with
            // an empty list and the error in the status line.
            LoadDisplays();
        }

        private void LoadDisplays()
        {
            try
            {
                // If GetDisplays throws, ShowDisplays is skipped and the previous list stays on
                // screen; the count is read afterwards so it reflects the new list.
                ShowDisplays(_displayService.GetDisplays());
                StatusText.Text = $"已读取 {_displays.Count} 台显示器。";
            }
            catch (Exception ex)
            {
                StatusText.Text = "无法读取显示器：" + ex.Message;
            }
        }

        private void ShowDisplays(IEnumerable<DisplayInfo> displays)
        {
            // ToList runs a lazy query, such as the projection in Load_Click, exactly once, so
            // later reads of `_displays` see the same objects the view shows.
            _displays = displays.ToList();
            // A fresh List is assigned each time because a List raises no change notifications,
            // and only a new ItemsSource makes the view redraw.
            DisplayList.ItemsSource = _displays;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            LoadDisplays();
        }

        private void QuickLayout_Click(object sender, RoutedEventArgs e)
        {
            // The selected display is offered as the anchor; the dialog falls back to the primary.
            var dialog = new QuickLayoutWindow(_displays, (DisplayList.SelectedItem as DisplayInfo)?.DeviceName) { Owner = this };
            // ShowDialog returns a nullable bool, and only true replaces the list; cancelling or
            // closing the dialog keeps the current layout.
            if (dialog.ShowDialog() == true)
            {
                ShowDisplays(dialog.ResultDisplays);
                StatusText.Text = dialog.ResultMessage;
            }
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If Apply throws, the read-back below is skipped and the list still shows the
                // layout that was refused.
                _displayService.Apply(_displays);
                // Reading back shows the layout as Windows now holds it, which can differ from
                // what was sent; the service tests show the whole layout shifted so the primary
                // sits at (0, 0).
                ShowDisplays(_displayService.GetDisplays());
                StatusText.Text = "布局已应用。";
            }
            catch (Exception ex)
            {
                StatusText.Text = "应用布局失败：" + ex.Message;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Load refuses a profile without a name, so none is written.
            if (string.IsNullOrWhiteSpace(NameBox.Text))
            {
                StatusText.Text = "请先填写方案名称。";
                return;
            }

            var dialog = new SaveFileDialog { Filter = ProfileFilter };
            // A result other than true means the user cancelled, so nothing is written.
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // Create trims the name and stamps the format and application versions, as the
                // profile tests show for a padded name.
                _profileService.Save(dialog.FileName, _profileService.Create(NameBox.Text, NotesBox.Text, _displays));
                StatusText.Text = "方案已保存：" + dialog.FileName;
            }
            catch (Exception ex)
            {
                StatusText.Text = "保存方案失败：" + ex.Message;
            }
        }

        private void Load_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = ProfileFilter };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // A malformed or rule-breaking file makes Load throw, and the catch below leaves
                // the list, name and notes as they were.
                LayoutProfile profile = _profileService.Load(dialog.FileName);
                // Each saved display is copied into a new DisplayInfo field by field; nothing is
                // sent to Windows until Apply is clicked, which the status line tells the user.
                ShowDisplays(profile.Displays.Select(display => new DisplayInfo
                {
                    DeviceName = display.DeviceName,
                    MonitorId = display.MonitorId,
                    FriendlyName = display.FriendlyName,
                    WindowsNumber = display.WindowsNumber,
                    X = display.X,
                    Y = display.Y,
                    Width = display.Width,
                    Height = display.Height,
                    IsPrimary = display.IsPrimary
                }));
                // Filling the name and notes boxes means a later save writes the profile back
                // under the same name.
                NameBox.Text = profile.Name;
                NotesBox.Text = profile.Notes;
                StatusText.Text = $"已加载方案“{profile.Name}”，点击应用布局生效。";
            }
            catch (Exception ex)
            {
                StatusText.Text = "加载方案失败：" + ex.Message;
            }
        }
    }
}
