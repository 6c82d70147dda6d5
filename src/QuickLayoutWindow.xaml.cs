/*
 * Dialog that lets the user pick an anchor display, a layout template and an order for the
 * remaining displays, then previews what QuickLayoutService.Arrange computes from those choices.
 * The constructor works on clones of the given displays. Each anchor, order or template change
 * rebuilds the order list or calls UpdatePreview, which stores the latest result in _previewResult
 * and redraws the canvas. Resizing the canvas redraws that stored result without arranging again.
 * Confirm arranges once more and closes with DialogResult true only if that succeeds, exposing
 * copies through ResultDisplays and ResultMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DisplayAlign.Models;
using DisplayAlign.Services;

namespace DisplayAlign
{
    public partial class QuickLayoutWindow : Window
    {
        /// <summary>
        /// Clones of the incoming displays; both the anchor combo and Arrange read from this list.
        /// </summary>
        private readonly List<DisplayInfo> _source;
        /// <summary>
        /// Every display except the anchor, in the order the user sets; the list box binds to it,
        /// so Move calls update the UI directly.
        /// </summary>
        private readonly ObservableCollection<DisplayInfo> _order = new ObservableCollection<DisplayInfo>();
        private QuickLayoutTemplate _template = QuickLayoutTemplate.AnchorLeftGrid;
        private QuickLayoutResult _previewResult;
        /// <summary>
        /// Stays true until the constructor has built the first order, so selection events raised
        /// during setup are ignored.
        /// </summary>
        private bool _initializing = true;

        public QuickLayoutWindow(IEnumerable<DisplayInfo> displays, string preferredAnchorDeviceName)
        {
            InitializeComponent();
            _source = displays.Select(display => display.Clone()).ToList();
            AnchorCombo.ItemsSource = _source;
            // Anchor falls back from the preferred device name to the primary display to the first
            // display; with no displays it stays null and UpdatePreview does nothing.
            AnchorCombo.SelectedItem = _source.FirstOrDefault(display => display.DeviceName == preferredAnchorDeviceName)
                ?? _source.FirstOrDefault(display => display.IsPrimary)
                ?? _source.FirstOrDefault();
            OrderList.ItemsSource = _order;
            // Called directly because AnchorCombo_SelectionChanged returns early while
            // _initializing is true.
            ResetOrder();
            _initializing = false;
            // The first preview waits for Loaded, since UpdatePreview skips work until IsLoaded
            // and DrawPreview needs the canvas to have a nonzero ActualWidth and ActualHeight.
            Loaded += (_, __) =>
            {
                UpdateTemplateButtons();
                UpdatePreview();
            };
        }

        public string ResultMessage { get; private set; } = string.Empty;

        public IReadOnlyList<DisplayInfo> ResultDisplays { get; private set; }

        private DisplayInfo Anchor => AnchorCombo.SelectedItem as DisplayInfo;

        private void Template_Click(object sender, RoutedEventArgs e)
        {
            // Each template button carries an enum member name in Tag; a Tag that does not parse
            // leaves the current template unchanged.
            if (sender is Button button
                && button.Tag is string value
                && Enum.TryParse(value, out QuickLayoutTemplate template))
            {
                _template = template;
                UpdateTemplateButtons();
                UpdatePreview();
            }
        }

        private void UpdateTemplateButtons()
        {
            var buttons = new[]
            {
                (Button: HorizontalTemplateButton, Description: HorizontalTemplateDescription, Template: QuickLayoutTemplate.Horizontal),
                (Button: VerticalTemplateButton, Description: VerticalTemplateDescription, Template: QuickLayoutTemplate.Vertical),
                (Button: GridTemplateButton, Description: GridTemplateDescription, Template: QuickLayoutTemplate.Grid),
                (Button: AnchorLeftGridTemplateButton, Description: AnchorLeftGridTemplateDescription, Template: QuickLayoutTemplate.AnchorLeftGrid)
            };

            foreach (var item in buttons)
            {
                bool selected = item.Template == _template;
                // The selected template's button and description get the highlight brushes, the
                // rest get the normal theme brushes; FindResource throws if a key is missing.
                item.Button.Background = selected ? (Brush)FindResource("Primary") : (Brush)FindResource("ControlBackground");
                item.Button.BorderBrush = selected ? (Brush)FindResource("Primary") : (Brush)FindResource("PanelBorder");
                item.Button.Foreground = selected ? Brushes.White : (Brush)FindResource("TextPrimary");
                item.Description.Foreground = selected
                    ? new SolidColorBrush(Color.FromRgb(232, 245, 253))
                    : (Brush)FindResource("TextSecondary");
            }
        }

        private void AnchorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initializing)
            {
                return;
            }

            // Changing the anchor discards any manual ordering, because the old anchor must rejoin
            // the list and the new one must leave it.
            ResetOrder();
            UpdatePreview();
        }

        private void ResetOrder()
        {
            string selectedName = Anchor?.DeviceName;
            _order.Clear();
            // Sorting is by numeric DeviceNumber, so "2" comes before "10"; numbers that do not
            // parse go last via int.MaxValue, and ties are broken by DeviceName.
            foreach (DisplayInfo display in _source
                .Where(display => display.DeviceName != selectedName)
                .OrderBy(DisplaySortNumber)
                .ThenBy(display => display.DeviceName))
            {
                _order.Add(display);
            }

            // Selecting the first entry makes the move buttons usable right away; an empty list
            // gets -1.
            OrderList.SelectedIndex = _order.Count > 0 ? 0 : -1;
            UpdateOrderButtons();
        }

        private void MoveOrderUp_Click(object sender, RoutedEventArgs e)
        {
            int index = OrderList.SelectedIndex;
            // Index 0 is already at the top, and -1 means nothing is selected.
            if (index <= 0)
            {
                return;
            }

            _order.Move(index, index - 1);
            // Reselecting the moved item lets repeated clicks keep moving the same display.
            OrderList.SelectedIndex = index - 1;
            UpdatePreview();
        }

        private void MoveOrderDown_Click(object sender, RoutedEventArgs e)
        {
            int index = OrderList.SelectedIndex;
            if (index < 0 || index >= _order.Count - 1)
            {
                return;
            }

            _order.Move(index, index + 1);
            OrderList.SelectedIndex = index + 1;
            UpdatePreview();
        }

        private void OrderList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateOrderButtons();
        }

        private void UpdateOrderButtons()
        {
            int index = OrderList.SelectedIndex;
            // Same bounds as the guards in the two move handlers, so a disabled button matches a
            // click that would do nothing.
            MoveOrderUpButton.IsEnabled = index > 0;
            MoveOrderDownButton.IsEnabled = index >= 0 && index < _order.Count - 1;
        }

        private void UpdatePreview()
        {
            if (_initializing || Anchor == null || !IsLoaded)
            {
                return;
            }

            try
            {
                // Arrange receives every clone, the anchor name and the other names in the user's
                // order; its message becomes the hint text and its displays become the drawing.
                _previewResult = QuickLayoutService.Arrange(_source, Anchor.DeviceName, _order.Select(display => display.DeviceName).ToList(), _template);
                DialogHintText.Text = _previewResult.Message;
                DrawPreview(_previewResult.Displays);
            }
            catch (Exception ex)
            {
                // Clearing the result keeps Confirm_Click from closing with a layout that no
                // longer matches the choices.
                _previewResult = null;
                PreviewCanvas.Children.Clear();
                DialogHintText.Text = "无法生成预览：" + ex.Message;
            }
        }

        private void DrawPreview(IReadOnlyCollection<DisplayInfo> displays)
        {
            PreviewCanvas.Children.Clear();
            if (displays.Count == 0 || PreviewCanvas.ActualWidth <= 0 || PreviewCanvas.ActualHeight <= 0)
            {
                return;
            }

            // Bounding box of the arranged layout in desktop coordinates, so negative positions
            // are shifted to the canvas origin.
            int minX = displays.Min(display => display.X);
            int minY = displays.Min(display => display.Y);
            int maxX = displays.Max(display => display.Right);
            int maxY = displays.Max(display => display.Bottom);
            int logicalWidth = Math.Max(1, maxX - minX);
            int logicalHeight = Math.Max(1, maxY - minY);
            // Fits the box into the canvas with a 12% margin; for a 400×200 canvas and a 3840×1080
            // box, min(0.1042, 0.1852) × 0.88 gives a scale of about 0.0917.
            double scale = Math.Min(PreviewCanvas.ActualWidth / logicalWidth, PreviewCanvas.ActualHeight / logicalHeight) * 0.88;
            // Centers the scaled box; in that example the width is 352, so offsetX is (400 − 352)
            // / 2 = 24 and offsetY is (200 − 99) / 2 = 50.5.
            double offsetX = (PreviewCanvas.ActualWidth - logicalWidth * scale) / 2;
            double offsetY = (PreviewCanvas.ActualHeight - logicalHeight * scale) / 2;

            foreach (DisplayInfo display in displays)
            {
                bool isAnchor = display.DeviceName == Anchor?.DeviceName;
                // Minimum sizes of 24×18 keep very small displays visible, and the friendly name
                // is shown only when the scaled height is at least 42.
                var shape = new Border
                {
                    Width = Math.Max(24, display.Width * scale),
                    Height = Math.Max(18, display.Height * scale),
                    Background = new SolidColorBrush(isAnchor ? Color.FromRgb(43, 84, 116) : Color.FromRgb(53, 53, 53)),
                    BorderBrush = new SolidColorBrush(isAnchor ? Color.FromRgb(116, 200, 255) : Color.FromRgb(112, 112, 112)),
                    BorderThickness = new Thickness(2),
                    CornerRadius = new CornerRadius(0),
                    ToolTip = $"显示器 {DisplayNumber(display)}\n{display.FriendlyName}\n{display.Width}×{display.Height}",
                    Child = new StackPanel
                    {
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = DisplayNumber(display),
                                FontWeight = FontWeights.SemiBold,
                                HorizontalAlignment = HorizontalAlignment.Center
                            },
                            new TextBlock
                            {
                                Text = display.FriendlyName,
                                Foreground = new SolidColorBrush(Color.FromRgb(210, 210, 210)),
                                FontSize = 9,
                                TextAlignment = TextAlignment.Center,
                                TextTrimming = TextTrimming.CharacterEllipsis,
                                MaxWidth = Math.Max(18, display.Width * scale - 16),
                                Margin = new Thickness(5, 2, 5, 0),
                                Visibility = display.Height * scale >= 42 ? Visibility.Visible : Visibility.Collapsed,
                                ToolTip = display.FriendlyName
                            }
                        }
                    }
                };
                // Positions are relative to the bounding box origin, then scaled and shifted by
                // the centering offset.
                Canvas.SetLeft(shape, offsetX + (display.X - minX) * scale);
                Canvas.SetTop(shape, offsetY + (display.Y - minY) * scale);
                PreviewCanvas.Children.Add(shape);
            }
        }

        private void PreviewCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only redraws with the new canvas size; the arrangement itself is not recomputed.
            if (_previewResult != null)
            {
                DrawPreview(_previewResult.Displays);
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Arranges again before accepting, so the result always reflects the current choices.
            UpdatePreview();
            if (_previewResult == null)
            {
                return;
            }

            // Callers get copies, not the objects held by _previewResult.
            ResultDisplays = _previewResult.Displays.Select(display => display.Clone()).ToList();
            ResultMessage = _previewResult.Message;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, hence the
            // check.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private static int DisplaySortNumber(DisplayInfo display)
        {
            return int.TryParse(display.DeviceNumber, out int number) ? number : int.MaxValue;
        }

        private static string DisplayNumber(DisplayInfo display)
        {
            return int.TryParse(display.DeviceNumber, out int number) ? number.ToString() : "?";
        }
    }
}
