/*
 * Wraps the USRCTRL_DEVFOTOSEL user control in a dialog window that collects images and hands them
 * back to the caller. Most public members pass straight through to that control or its
 * CameraDevice, so the control must exist before any of them is used. After the dialog closes, the
 * caller can read AcquireFromTwainDevice to tell a Twain request from a normal close, since both
 * set DialogResult to true. The caller can then step through the transferred images one index at a
 * time with CopyToClipBoard.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

using UESSE.Windows;
using UESSE.Media.Imaging;
using Xceed.Wpf.DataGrid;
using WandCommonView.Properties;

namespace WandCommonView
{
    /// <summary>
    /// Logica di interazione per DeviceFotoSelectionWnd.xaml
    /// </summary>
    public partial class DeviceFotoSelectionWnd : BaseWindow
    {
        /// <summary>
        /// Starts at 0 and is only set by the ScalingFactor setter, which Init calls; nothing else
        /// in this window reads it.
        /// </summary>
        private double m_dScalingFactor;
        private bool m_IsAcquireFromTwainButtonVisible;

        /// <summary>
        /// Starts as true while the Twain flag starts as false, but these defaults reach the user
        /// control only once the matching setter is called.
        /// </summary>
        private bool m_IsAcquireFromFileButtonVisible = true;

        public DeviceFotoSelectionWnd(double dScalingFactor = 1.0, bool bIsHosted = false)
        {
            IsHosted = bIsHosted;

            Init(dScalingFactor);
        }

        private void Init(double dScalingFactor)
        {
            LoadSkinInAppResources(Assembly.GetExecutingAssembly().ManifestModule.Name);

            // Set before InitializeComponent so the key is already in place when the XAML builds
            // its data grid controls.
            Licenser.LicenseKey = "XXXXX-XXXXX-XXXXX-XXXX";
            InitializeComponent();
            
            // Lets the XAML bindings resolve against this window's own properties.
            DataContext = this;

            if (IsHosted)
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
            }

            ScalingFactor = dScalingFactor;

            // Subscribed after InitializeComponent because USRCTRL_DEVFOTOSEL does not exist until
            // the XAML has been loaded.
            USRCTRL_DEVFOTOSEL.AcquireFromTwainDeviceEvent += OnAcquireFromTwainDevice;
        }

        public double ScalingFactor
        {
            get
            {
                return m_dScalingFactor;
            }
            set
            {
                if (m_dScalingFactor != value)
                {
                    m_dScalingFactor = value;
                }
            }
        }

        public ObservableCollection<ImageData> ImmaginiTrasferite
        {
            get
            {
                return USRCTRL_DEVFOTOSEL.CameraDevice.ImmaginiTrasferite;
            }
        }

        public bool IsAcquireFromFileButtonVisible
        {
            get { return m_IsAcquireFromFileButtonVisible; }
            set
            {
                // The field backs the getter, and the same value is pushed to the user control,
                // which actually shows or hides the button.
                m_IsAcquireFromFileButtonVisible = value;
                USRCTRL_DEVFOTOSEL.IsAcquireFromFileButtonVisible = value;
            }
        }

        public bool IsAcquireFromTwainButtonVisible
        {
            get { return m_IsAcquireFromTwainButtonVisible; }
            set
            {
                m_IsAcquireFromTwainButtonVisible = value;
                USRCTRL_DEVFOTOSEL.IsAcquireFromTwainButtonVisible = value;
            }
        }

        public bool IsTwainDeviceAvailable { get { return USRCTRL_DEVFOTOSEL.IsTwainDeviceAvailable; } set { USRCTRL_DEVFOTOSEL.IsTwainDeviceAvailable = value; } }

        public bool AcquireFromTwainDevice { get; set; }

        public void CameraDeviceReset()
        {
            USRCTRL_DEVFOTOSEL.CameraDevice.Reset();
        }

        /// <summary>
        /// Copies the image at iNextIndex only if it is selected, and returns false when the image
        /// is skipped or the copy fails. bEnd is only ever set to true, so the caller must reset
        /// it. For example, with 3 images and iNextIndex 3, bEnd becomes true and the method
        /// returns false.
        /// </summary>
        public bool CopyToClipBoard(int iNextIndex, ref bool bEnd, ref string sImageDescr)
        {
            bool bRes = false;
            sImageDescr = string.Empty;
            if (USRCTRL_DEVFOTOSEL.CameraDevice.ImmaginiTrasferite.Count == 0 || USRCTRL_DEVFOTOSEL.CameraDevice.ImmaginiTrasferite.Count == iNextIndex)
            {
                bEnd = true;
            }
            else
            {
                ImageData image = USRCTRL_DEVFOTOSEL.CameraDevice.ImmaginiTrasferite[iNextIndex];
                if (image != null &&
                    image.ImageSource != null &&
                    image.IsItemSelezionato)
                {
                    bRes = ImageManager.ToClipboard(image.ImageSource, ResultMessage);
                    if (!bRes)
                    {
                        // Puts the failure text in front of whatever ImageManager wrote into
                        // ResultMessage.
                        ResultMessage.Insert(0, Properties.Resources.USRMSGTXT_IMPORT_IMAGE_FROM_CLIPBOARD_FAILED + Environment.NewLine);
                    }
                    // The description is returned even when the clipboard copy failed.
                    sImageDescr = image.ItemDescr;
                }
            }

            return bRes;
        }

        public void RemoveImportedImmaginiTrasferiteItemsAndFiles()
        {
            // Removal of items and their files happens only when the import settings allow
            // deleting the original photos.
            if (USRCTRL_DEVFOTOSEL.ImportFotoSettings.IsEnabledDeleteFotoOrig)
            {
                USRCTRL_DEVFOTOSEL.RemoveImportedImmaginiTrasferiteItemsAndFiles(true);
            }
        }

        public void RestoreCurrentProcess()
        {
            USRCTRL_DEVFOTOSEL.RestoreCurrentProcess();
        }

        public bool HasMessages()
        {
            return USRCTRL_DEVFOTOSEL.HasMessages();
        }

        public string GetResMsg()
        {
            return USRCTRL_DEVFOTOSEL.GetResMsg();
        }

        private void DEVICEFOTOSEL_WINDOW_Initialized(object sender, EventArgs e)
        {
            this.ResizeToScreenWidthAsync(20.0d);
        }

        private void DEVICEFOTOSEL_WINDOW_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void DEVICEFOTOSEL_WINDOW_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Escape closes the dialog only when neither settings popup is open. Otherwise it
                // closes both popups and leaves the window open.
                if (!USRCTRL_DEVFOTOSEL.m_bPopUpCloudSettingsIsOpen && !USRCTRL_DEVFOTOSEL.m_bPopUpWebCamSettingsIsOpen)
                {
                    DialogResult = true;
                }
                else
                {
                    USRCTRL_DEVFOTOSEL.m_bPopUpCloudSettingsIsOpen = false;
                    USRCTRL_DEVFOTOSEL.POPUP_CLOUD_SETTINGS.IsOpen = false;
                    USRCTRL_DEVFOTOSEL.m_bPopUpWebCamSettingsIsOpen = false;
                    USRCTRL_DEVFOTOSEL.POPUP_WEBCAM_SETTINGS.IsOpen = false;
                }
            }
        }

        private void DEVICEFOTOSEL_WINDOW_Closed(object sender, EventArgs e)
        {
            if (!IsHosted && ResourseDizSkin != null)
            {
                // Removes the skin dictionary that LoadSkinInAppResources merged into the
                // application resources. A hosted window skips this step.
                Application.Current.Resources.MergedDictionaries.RemoveAt(Application.Current.Resources.MergedDictionaries.IndexOf(ResourseDizSkin));
            }

            if (Owner != null)
            {
                // Gives focus back to the owner window once this dialog has closed.
                Owner.Activate();
            }
        }

        protected void OnAcquireFromTwainDevice(object sender, EventArgs e)
        {
            // Set before DialogResult, because assigning DialogResult closes the dialog and the
            // caller reads this flag after that.
            AcquireFromTwainDevice = true;

            DialogResult = true;
        }
    }
}
