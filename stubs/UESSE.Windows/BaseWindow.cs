// Stand-in for the maker's UESSE.Windows: the dialogs' base window, window helpers, the file
// dialog, a digits-only text box and a bool-to-visibility converter.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace UESSE.Windows
{
    public class BaseWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>True when the window runs inside the maker's host program.</summary>
        public bool IsHosted { get; set; }

        public StringBuilder ResultMessage { get; } = new StringBuilder();

        public bool HasMessages { get { return ResultMessage.Length > 0; } }

        public string Messages { get { return ResultMessage.ToString(); } }

        /// <summary>The skin merged into the application's resources by LoadSkinInAppResources.</summary>
        public ResourceDictionary ResourseDizSkin { get; private set; }

        protected void OnPropertyChanged(string sPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sPropertyName));
        }

        /// <summary>Merges the skin dictionary of the module into the application's resources.</summary>
        protected void LoadSkinInAppResources(string sModuleName)
        {
            if (Application.Current == null)
            {
                return;
            }
            ResourseDizSkin = new ResourceDictionary();
            ResourseDizSkin["SkinModuleName"] = sModuleName;
            Application.Current.Resources.MergedDictionaries.Add(ResourseDizSkin);
        }
    }

    public static class WindowsExtensionMethods
    {
        public static Window GetParentWindow(this DependencyObject element)
        {
            return Window.GetWindow(element);
        }

        /// <summary>After layout, sizes the window to the screen's width less dMarginPerc percent, centred.</summary>
        public static void ResizeToScreenWidthAsync(this Window window, double dMarginPerc)
        {
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                Rect area = SystemParameters.WorkArea;
                window.Width = area.Width * (100.0 - dMarginPerc) / 100.0;
                window.Left = area.Left + (area.Width - window.Width) / 2;
            }), DispatcherPriority.Loaded);
        }

        /// <summary>After layout (updated first when bUpdateLayout), centres the window, dTopOffset lower.</summary>
        public static void CenterOnScreenAsync(this Window window, double dTopOffset = 0d, bool bUpdateLayout = false)
        {
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (bUpdateLayout)
                {
                    window.UpdateLayout();
                }
                Rect area = SystemParameters.WorkArea;
                window.Left = area.Left + (area.Width - window.ActualWidth) / 2;
                window.Top = area.Top + (area.Height - window.ActualHeight) / 2 + dTopOffset;
            }), DispatcherPriority.Loaded);
        }
    }

    public static class WindowsUtility
    {
        public static string[] OpenFileDialog(Window owner, string sTitle, string sFilter, int iFilterIndex, out bool bDlgResult,
                                              bool bMultiselect, bool bCheckFileExists, bool bCheckPathExists, bool bRestoreDirectory)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = string.Format(sTitle, string.Empty),
                Filter = sFilter,
                FilterIndex = iFilterIndex,
                Multiselect = bMultiselect,
                CheckFileExists = bCheckFileExists,
                CheckPathExists = bCheckPathExists,
                RestoreDirectory = bRestoreDirectory
            };
            bDlgResult = dlg.ShowDialog(owner) == true;
            return bDlgResult ? dlg.FileNames : new string[0];
        }
    }
}

namespace UESSE.Windows.Controls.ExtendedControls
{
    /// <summary>A text box that takes digits only.</summary>
    public class NumericTextBox : TextBox
    {
        public NumericTextBox()
        {
            DataObject.AddPastingHandler(this, (s, e) =>
            {
                string sText = e.DataObject.GetData(typeof(string)) as string;
                if (sText == null || !sText.All(char.IsDigit))
                {
                    e.CancelCommand();
                }
            });
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
            base.OnPreviewTextInput(e);
        }
    }
}

namespace UESSE.Windows.Data.Converters
{
    /// <summary>True is Visible, false Collapsed; ConverterParameter "true" inverts.</summary>
    public class BoolToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as bool? == true) != IsInverted(parameter) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as Visibility? == Visibility.Visible) != IsInverted(parameter);
        }

        private static bool IsInverted(object parameter)
        {
            return string.Equals(parameter as string, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
