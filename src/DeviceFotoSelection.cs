/*
 * Collects photos into the ImmaginiTrasferite list of the WIA handler's CameraDevice, from several
 * sources: files picked in a dialog, a watched cloud folder, an external webcam app whose output
 * folder is watched, a built-in webcam window, a WIA device, or a TWAIN scan that subscribers of
 * AcquireFromTwainDeviceEvent perform. Errors from settings loading, imports, watchers and
 * deletions collect in the shared m_sbResMsg buffer, which the host reads through HasMessages and
 * GetResMsg. Cloud and webcam settings are loaded in the constructor, edited in two popups and
 * saved on apply, and a popup closed without saving reloads its settings from disk. The host
 * window is found on Loaded, and in stand-alone mode the import paths set its DialogResult as soon
 * as images arrive. Watcher events arrive on thread-pool threads, so their handlers hand the work
 * to the dispatcher.
 */
#pragma warning disable CS1591



namespace WandCommonView
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using UESSE.Common.Sys;
    using UESSE.Media.Imaging;
    using UESSE.Windows;

    /// <summary>
    /// Logica di interazione per DeviceFotoSelection.xaml
    /// </summary>
    public partial class DeviceFotoSelection : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty IsHostedProperty =
            DependencyProperty.Register("IsHosted", typeof(bool), typeof(DeviceFotoSelection), new UIPropertyMetadata(false));

        public bool IsHosted
        {
            get => (bool)this.GetValue(IsHostedProperty);
            set => this.SetValue(IsHostedProperty, value);
        }

        /// <summary>
        /// Defaults to true, unlike the other flags, so the file import button shows unless the
        /// host turns it off.
        /// </summary>
        public static readonly DependencyProperty IsAcquireFromFileButtonVisibleProperty =
             DependencyProperty.Register("IsAcquireFromFileButtonVisible", typeof(bool), typeof(DeviceFotoSelection), new UIPropertyMetadata(true));

        public bool IsAcquireFromFileButtonVisible
        {
            get => (bool)this.GetValue(IsAcquireFromFileButtonVisibleProperty);
            set => this.SetValue(IsAcquireFromFileButtonVisibleProperty, value);
        }

        /// <summary>
        /// Defaults to false, so the TWAIN button stays hidden unless the host enables it.
        /// </summary>
        public static readonly DependencyProperty IsAcquireFromTwainButtonVisibleProperty =
             DependencyProperty.Register("IsAcquireFromTwainButtonVisible", typeof(bool), typeof(DeviceFotoSelection), new UIPropertyMetadata(false));

        public bool IsAcquireFromTwainButtonVisible
        {
            get => (bool)this.GetValue(IsAcquireFromTwainButtonVisibleProperty);
            set => this.SetValue(IsAcquireFromTwainButtonVisibleProperty, value);
        }

        /// <summary>
        /// Read by BTN_SEL_TWAIN_Click; while it is false, the TWAIN button only posts a no-device
        /// message and raises no event.
        /// </summary>
        public static readonly DependencyProperty IsTwainDeviceAvailableProperty =
             DependencyProperty.Register("IsTwainDeviceAvailable", typeof(bool), typeof(DeviceFotoSelection), new UIPropertyMetadata(false));

        public bool IsTwainDeviceAvailable
        {
            get => (bool)this.GetValue(IsTwainDeviceAvailableProperty);
            set => this.SetValue(IsTwainDeviceAvailableProperty, value);
        }

        /// <summary>
        /// Uses the resource assembly name cached in the Loaded handler as the message box caption;
        /// before Loaded it returns the empty string.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                var appName = string.Empty;
                if (this.m_AssemblyAppName != null)
                {
                    appName = this.m_AssemblyAppName.Name;
                }

                return appName;
            }
        }

        /// <summary>
        /// In StandAlone the import paths set the parent's DialogResult right away and message
        /// boxes are suppressed; in ControlledByParentWnd errors are shown and the parent decides
        /// when to close. The field defaults to StandAlone because it is the first member.
        /// </summary>
        private enum UIMode
        {
            StandAlone,
            ControlledByParentWnd }

        /// <summary>
        /// Shared error and info buffer, appended to by the settings loaders, AddImage, both
        /// watcher error handlers and the deletion routine; the file and cloud import paths clear
        /// it after showing it.
        /// </summary>
        private StringBuilder m_sbResMsg = new StringBuilder();

        /// <summary>
        /// Set on Loaded; BTN_OK and BTN_CHIUDI check it for null, while the import paths that set
        /// its DialogResult expect Loaded to have run.
        /// </summary>
        private Window m_ParentWnd;
        /// <summary>
        /// Owns the CameraDevice whose ImmaginiTrasferite list every import path fills; a finished
        /// WIA load reports back through the callback passed to it.
        /// </summary>
        private WIADeviceHandler WIA_HANDLER;
        private WIADeviceHandler.LoadCompletedCallback LoadCompletedCallBack;

        /// <summary>
        /// Last external webcam app launched; it is disposed before the next launch, which releases
        /// the Process object and does not end the app.
        /// </summary>
        private System.Diagnostics.Process m_WebCamAppProcess = null;
        /// <summary>
        /// Limits the delete-failure warning to one per call of
        /// RemoveImportedImmaginiTrasferiteItemsAndFiles.
        /// </summary>
        private bool m_bWarningDelAppended = false;

        /// <summary>
        /// Watches the cloud folder; built by SetupFileWatcher, stopped by the TWAIN button and on
        /// Unloaded.
        /// </summary>
        private FileSystemWatcher m_FSwatcher = null;
        /// <summary>
        /// Watches the webcam app's output folder; built only when the webcam button or apply is
        /// used.
        /// </summary>
        private FileSystemWatcher m_WebcamAppFSwatcher = null;

        private System.Reflection.AssemblyName m_AssemblyAppName;
        private UIMode m_UIMode;

        // if we are in  StandAlone Mode must the dialog result as true or false?
        private bool m_bParentDlgResultIfStandAloneMode = true;

        /// <summary>
        /// Settings are loaded first, each failure going to m_sbResMsg, so the popups and the
        /// auto-load can use them. An auto-load here runs before Loaded, so m_ParentWnd and
        /// ApplicationName are not set yet; in the default stand-alone mode LoadFromCloudFolder
        /// shows no message box, so neither is needed.
        /// </summary>
        public DeviceFotoSelection()
        {
            this.InitializeComponent();

            this.WebCamSettings = UESSE.Touch.Data.WebCamSettings.LoadState(UESSE.Touch.Data.Utility.FileNamesUtility.GetWebCamSettingsDataFileName(this.m_sbResMsg), this.m_sbResMsg);
            this.CloudSettings = UESSE.Touch.Data.CloudSettings.LoadState(UESSE.Touch.Data.Utility.FileNamesUtility.GetCloudSettingsDataFileName(this.m_sbResMsg), this.m_sbResMsg);
            this.ImportFotoSettings = UESSE.Touch.Data.ImportFotoSettings.LoadState(UESSE.Touch.Data.Utility.FileNamesUtility.GetImportFotoSettingsDataFileName(this.m_sbResMsg), this.m_sbResMsg);

            this.LoadCompletedCallBack = new WIADeviceHandler.LoadCompletedCallback(LoadFotoCompleted);

            // CameraDevice comes from this handler, so every later use of CameraDevice depends on
            // this line having run.
            this.WIA_HANDLER = new WIADeviceHandler(this.LoadCompletedCallBack);

            // XAML bindings resolve against the control itself, reaching CameraDevice and the
            // visibility flags.
            this.DataContext = this;

            // I setting di Setup devono essere non nulli
            this.POPUP_WEBCAM_SETTINGS.DataContext = this.WebCamSettings;
            this.POPUP_CLOUD_SETTINGS.DataContext = this.CloudSettings;

            if (this.CloudSettings.IsEnabledImportFromCloud && this.CloudSettings.IsEnabledAutoLoadImagesFromCloudFolder)
            {
                this.LoadFromCloudFolder();
            }
        }

        public bool HasMessages() => this.m_sbResMsg.Length > 0;

        /// <summary>
        /// Reading does not clear the buffer, so repeated calls return the same text plus anything
        /// appended since.
        /// </summary>
        public string GetResMsg() => this.m_sbResMsg.ToString();

        /// <summary>
        /// Rebuilds the cloud watcher from the current CloudSettings: the old one stops raising
        /// events and is dropped, and a new one is made only when cloud import is on and the folder
        /// string is not empty. Runs on Loaded and after the cloud settings are applied.
        /// </summary>
        private void SetupFileWatcher()
        {
            if (this.m_FSwatcher != null)
            {
                this.m_FSwatcher.EnableRaisingEvents = false;
                this.m_FSwatcher = null;
            }

            if (this.CloudSettings.IsEnabledImportFromCloud && (this.CloudSettings.CloudFolder.Length > 0))
            {
                this.m_FSwatcher = new FileSystemWatcher();
                try
                {
                    // Setting Path throws ArgumentException when the folder does not exist; the
                    // catch records the message and leaves a watcher that never raises events.
                    this.m_FSwatcher.Path = this.CloudSettings.CloudFolder.PathAddBackslash();

                    // LastWrite changes raise Changed, which has no handler, so only new and
                    // renamed files are imported.
                    this.m_FSwatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;

                    // diventa una proprietà
                    this.m_FSwatcher.Filter = this.CloudSettings.FileWatcherFilter;
                    // Created and Renamed share one handler, so a temporary file renamed to a name
                    // that matches the filter is still imported.
                    this.m_FSwatcher.Created += new FileSystemEventHandler(OnWatcherFileCreated);
                    this.m_FSwatcher.Renamed += new RenamedEventHandler(OnWatcherFileRenamed);
                    this.m_FSwatcher.Error += OnWatcherFileError;

                    // Events are enabled only after all handlers are attached, so no event is
                    // raised before its handler exists.
                    this.m_FSwatcher.EnableRaisingEvents = true;
                }
                catch (ArgumentException excp)
                {
                    this.m_sbResMsg.Append(excp.Message);
                }
            }
        }

        /// <summary>
        /// Same build-and-replace steps as SetupFileWatcher, but for WebcamAppFolder and its own
        /// filter and handlers; runs before the external webcam app starts and after the webcam
        /// settings are applied.
        /// </summary>
        private void SetupWebcamAppFileWatcher()
        {
            if (this.m_WebcamAppFSwatcher != null)
            {
                this.m_WebcamAppFSwatcher.EnableRaisingEvents = false;
                this.m_WebcamAppFSwatcher = null;
            }

            if (this.WebCamSettings.IsEnabledImportFromWebcamApp && (this.WebCamSettings.WebcamAppFolder.Length > 0))
            {
                this.m_WebcamAppFSwatcher = new FileSystemWatcher();
                try
                {
                    this.m_WebcamAppFSwatcher.Path = this.WebCamSettings.WebcamAppFolder.PathAddBackslash();

                    this.m_WebcamAppFSwatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;

                    // diventa una proprietà
                    this.m_WebcamAppFSwatcher.Filter = this.WebCamSettings.FileWatcherFilter;

                    this.m_WebcamAppFSwatcher.Created += new FileSystemEventHandler(OnWatcherWebcamAppFileCreated);
                    this.m_WebcamAppFSwatcher.Renamed += new RenamedEventHandler(OnWatcherWebcamAppFileRenamed);
                    this.m_WebcamAppFSwatcher.Error += OnWatcherWebcamAppFileError;

                    this.m_WebcamAppFSwatcher.EnableRaisingEvents = true;
                }
                catch (ArgumentException excp)
                {
                    this.m_sbResMsg.Append(excp.Message);
                }
            }
        }

        /// <summary>
        /// Replaces the list with every file from the cloud folder that matches the one filter
        /// pattern. bError starts as the listing's own result and is OR-ed with each AddImage
        /// failure, so one bad file makes the result false while the other files are still added.
        /// Returns true only if listing and every file succeeded.
        /// </summary>
        private bool LoadFromCloudFolder()
        {
            var bError = false;

            // le immagini precedenti dovrebbero esssere state deallocate
            this.CameraDevice.ImmaginiTrasferite.Clear();

            var extensions = new string[] { this.CloudSettings.FileWatcherFilter };
            foreach (var fileName in this.CloudSettings.CloudFolder.GetFilesFrom(extensions, true, out bError, this.m_sbResMsg))
            {
                bError |= !this.AddImage(fileName);
            }

            // Message box only in parent-controlled mode; in stand-alone mode the text stays in
            // the buffer for the host.
            if (bError && !this.IsStandAloneMode && this.m_sbResMsg.Length > 0)
            {
                _ = MessageBox.Show(this.m_sbResMsg.ToString(), this.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.m_sbResMsg.Clear();
            }

            // Decoded images land on the large object heap, so the next full collection, forced
            // here, also compacts it; CompactOnce resets itself after that collection.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            // Set to true even when the folder held no matching files.
            this.CameraDevice.HaImmaginiTrasferite = true;
            return !bError;
        }

        /// <summary>
        /// Decodes one file through ImageManager.CreateImageData and adds each returned item to
        /// ImmaginiTrasferite, at the end or, with bAddFront, at the start; with
        /// bAddToLocalItemsControl the item is also selected in the grid. Returns false when
        /// decoding reports failure or throws one of the three caught types. Only a thrown
        /// exception sets m_bParentDlgResultIfStandAloneMode to false, and nothing sets it back, so
        /// later stand-alone closes give DialogResult false.
        /// </summary>
        private bool AddImage(string strFullPathfileName, bool bAddFront = false, bool bAddToLocalItemsControl = false)
        {
            var result = true;
            try
            {
                var imageDatas = ImageManager.CreateImageData(strFullPathfileName, out result, WandModel.Opzione.FOTO_RESOLUTION_1080, 128, false);
                // A null list with a true result counts as success with nothing added.
                if (result && (imageDatas != null))
                {
                    // dovrebbe essere al massimo una sola immagine
                    foreach (var idSingola in imageDatas)
                    {
                        idSingola.IsItemSelezionato = bAddToLocalItemsControl;

                        // Freezing fails on a non-freezable image, hence the check; a frozen
                        // thumbnail can be read from other threads and needs no change tracking.
                        if (idSingola.ImageThumbnail.CanFreeze)
                        {
                            idSingola.ImageThumbnail.Freeze();
                        }

                        // Watcher imports pass true so the newest file appears at the top.
                        if (bAddFront)
                        {
                            this.CameraDevice.ImmaginiTrasferite.Insert(0, idSingola);
                        }
                        else
                        {
                            this.CameraDevice.ImmaginiTrasferite.Add(idSingola);
                        }

                        if (bAddToLocalItemsControl)
                        {
                            idSingola.IsItemSelezionato = true;
                            // Puts the item in the grid selection, which BTN_OK copies back into
                            // IsItemSelezionato in stand-alone mode.
                            this.XCEED_DATAGRID_FOTO_DEVICE.SelectedItems.Add(idSingola);
                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException argExc)
            {
                this.m_sbResMsg.AppendLine(argExc.Message);
                this.m_bParentDlgResultIfStandAloneMode = false;
                result = false;
            }
            catch (InvalidOperationException inExc)
            {
                this.m_sbResMsg.AppendLine(inExc.Message);
                this.m_bParentDlgResultIfStandAloneMode = false;
                result = false;
            }
            catch (ImageManagerException managerExc)
            {
                this.m_sbResMsg.AppendLine(managerExc.UserMessage);
                this.m_bParentDlgResultIfStandAloneMode = false;
                result = false;
            }

            return result;
        }

        private void ApplicaCloudSettings()
        {
            if (this.CloudSettings != null)
            {
                this.CloudSettings.SaveState(this.m_sbResMsg);

                // Applying the settings reloads the whole folder when import and auto-load are on,
                // replacing the images already in the list.
                if (this.CloudSettings.IsEnabledImportFromCloud && this.CloudSettings.IsEnabledAutoLoadImagesFromCloudFolder)
                {
                    this.LoadFromCloudFolder();
                }
            }

            // Closed only after SaveState, because the Closed handler reloads unsaved settings.
            this.POPUP_CLOUD_SETTINGS.IsOpen = false;
            // Rebuilt last so the watcher uses the folder and filter that were just saved.
            this.SetupFileWatcher();
        }

        /// <summary>
        /// Saving before closing matters because POPUP_WEBCAM_SETTINGS_Closed reloads from disk
        /// whenever StateSaved is false; the watcher is then rebuilt with the saved folder and
        /// filter.
        /// </summary>
        private void ApplicaWebCamSettings()
        {
            if (this.WebCamSettings != null)
            {
                this.WebCamSettings.SaveState(this.m_sbResMsg);
            }

            this.POPUP_WEBCAM_SETTINGS.IsOpen = false;
            this.SetupWebcamAppFileWatcher();
        }

        /// <summary>
        /// Removes every selected item. Selected items with a WIA item ID are first deleted on the
        /// device, if it is ready. Then each selected item leaves the list, and if it came from the
        /// file system its file is deleted too. One failed file delete adds one warning per call.
        /// An ArgumentOutOfRangeException ends the pass quietly, leaving unvisited items in place.
        /// </summary>
        public void RemoveImportedImmaginiTrasferiteItemsAndFiles(bool bSilent = true)
        {
            this.m_bWarningDelAppended = false;
            try
            {
                // prima gli itemssource delle immagini trasferite
                if ((this.CameraDevice != null) && this.CameraDevice.IsWIADeviceReady)
                {
                    // Deferred query, evaluated again by each ToArray call below.
                    var itemsToDel =
                        from IMG_ITEM in this.CameraDevice.ImmaginiTrasferite
                            where IMG_ITEM.IsItemSelezionato && (IMG_ITEM.WIAItemID.Length > 0)
                            select IMG_ITEM.WIAItemID;

                    if (itemsToDel.ToArray().Length > 0)
                    {
                        this.CameraDevice.DeleteItems(itemsToDel.ToArray());
                    }
                }

                // Walks backwards so RemoveAt never moves an item that has not been visited yet;
                // this pass runs even when the device is not ready.
                for (var i = this.CameraDevice.ImmaginiTrasferite.Count - 1; i >= 0; i--)
                {
                    if (this.CameraDevice.ImmaginiTrasferite[i].IsItemSelezionato)
                    {
                        // se è stata selezionata data deve essere caricata dal fs
                        if (this.CameraDevice.ImmaginiTrasferite[i].IsLoadedFromFileSystem)
                        {
                            if (!FileSystemUtility.TryDeleteFile(this.CameraDevice.ImmaginiTrasferite[i].FullItemName) && !this.m_bWarningDelAppended)
                            {
                                this.m_bWarningDelAppended = true;
                                this.m_sbResMsg.AppendLine()
                                    .Append(Properties.Resources.USRMSGTXT_WARNING_DEL_IMPORTED);
                            }
                        }

                        this.CameraDevice.ImmaginiTrasferite.RemoveAt(i);
                    }
                }

                // Pass false to append a confirmation message for the host to show on close.
                if (!bSilent)
                {
                    // usato per conferma/info nello UserMsg in fase di chiusura fotodevicesel
                    this.m_sbResMsg.AppendLine().Append(Properties.Resources.USRMSGTXT_DEL_OK);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        /// <summary>
        /// Brings this process's main window forward: ShowWindowAsync with 3 (SW_SHOWMAXIMIZED),
        /// then 5 (SW_SHOW), then SetForegroundWindow. Does nothing when the process has no main
        /// window handle.
        /// </summary>
        public void RestoreCurrentProcess()
        {
            var theProcess = System.Diagnostics.Process.GetCurrentProcess();

            if (theProcess.MainWindowHandle != IntPtr.Zero)
            {
                var hHandle = new System.Runtime.InteropServices.HandleRef(null, theProcess.MainWindowHandle);
                UESSE.Common.PInvoke.PInvokeUser32.ShowWindowAsync(hHandle, 3); // SW_SHOWMAXIMIZED
                UESSE.Common.PInvoke.PInvokeUser32.ShowWindowAsync(hHandle, 5);
                UESSE.Common.PInvoke.PInvokeUser32.SetForegroundWindow(theProcess.MainWindowHandle);
            }
        }

        /// <summary>
        /// Runs on the watcher's thread and only appends to the buffer; nothing is shown until the
        /// buffer is read or displayed.
        /// </summary>
        public void OnWatcherFileError(object sender, ErrorEventArgs e) =>
            this.m_sbResMsg.AppendLine(Properties.Resources.USRMSGTXT_FILEWATCHER_ERROR)
                .Append(e.GetException().Message);

        /// <summary>
        /// RenamedEventArgs derives from FileSystemEventArgs, so FullPath is the new name.
        /// </summary>
        private void OnWatcherFileRenamed(object sender, RenamedEventArgs e) => this.OnWatcherFileCreated(sender, e);

        /// <summary>
        /// Watcher events arrive on a thread-pool thread, so the import is queued to the UI
        /// dispatcher at Background priority, where the bound list can be changed.
        /// HaImmaginiTrasferite becomes true whatever AddImage returns.
        /// </summary>
        private void OnWatcherFileCreated(object sender, FileSystemEventArgs e) =>
        this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.AddImage(e.FullPath, true);
                        this.CameraDevice.HaImmaginiTrasferite = true;
                    }),
                    System.Windows.Threading.DispatcherPriority.Background);

        public void OnWatcherWebcamAppFileError(object sender, ErrorEventArgs e) =>
            this.m_sbResMsg.AppendLine(Properties.Resources.USRMSGTXT_WEBCAM_APP_FILEWATCHER_ERROR)
                .Append(e.GetException().Message);

        private void OnWatcherWebcamAppFileRenamed(object sender, RenamedEventArgs e) => this.OnWatcherWebcamAppFileCreated(sender, e);

        /// <summary>
        /// Queued like the cloud handler, but HaImmaginiTrasferite takes AddImage's result. In
        /// stand-alone mode the photo is added selected and the parent's DialogResult is set, so
        /// the first file the webcam app saves closes the parent.
        /// </summary>
        private void OnWatcherWebcamAppFileCreated(object sender, FileSystemEventArgs e) =>
        this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.CameraDevice.HaImmaginiTrasferite = this.AddImage(e.FullPath, true, this.IsStandAloneMode);
                        if (this.IsStandAloneMode)
                        {
                            this.m_ParentWnd.DialogResult = this.m_bParentDlgResultIfStandAloneMode;
                        }
                    }),
                    System.Windows.Threading.DispatcherPriority.Background);

        /// <summary>
        /// Runs before any button can be used: finds the host window, caches the assembly name for
        /// captions, and starts the cloud watcher; the webcam watcher waits for the webcam button.
        /// </summary>
        private void DEVICE_FOTO_SEL_Loaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.m_ParentWnd = this.GetParentWindow();

            this.m_AssemblyAppName = System.Windows.Application.ResourceAssembly.GetName();
            this.SetupFileWatcher();
        }

        /// <summary>
        /// Adds the chosen files at the end of the list, with dlgResult becoming the AND of the
        /// AddImage results; cancelling the dialog changes nothing. Example: three files, the
        /// second throws while decoding, so dlgResult is false, parent-controlled mode shows the
        /// buffer, HaImmaginiTrasferite is true because three were chosen, and stand-alone mode
        /// closes with DialogResult false. A failure reported without an exception leaves the flag
        /// true.
        /// </summary>
        private void BTN_BROWSE_FOLDER_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            var dlgResult = true;
            var fileSel =
                WindowsUtility.OpenFileDialog(
                    this.m_ParentWnd, Properties.Resources.APPSTR_SEL_FOTO,
                    Properties.Resources.USRMSGTXT_FILTRI_FILE_BMPJPBPNGGIF, 1, out dlgResult, true, true, true, true);
            if (!dlgResult)
            {
                return;
            }

            foreach (var fileName in fileSel)
            {
                dlgResult &= this.AddImage(fileName, false, this.IsStandAloneMode);
            }

            if (!dlgResult && !this.IsStandAloneMode && this.m_sbResMsg.Length > 0)
            {
                _ = MessageBox.Show(this.m_sbResMsg.ToString(), this.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.m_sbResMsg.Clear();
            }

            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            this.CameraDevice.HaImmaginiTrasferite = fileSel.Length > 0;
            this.TGLBTN_SELDESEL_ALL.IsChecked = true;
            if (this.IsStandAloneMode && (fileSel.Length > 0))
            {
                this.m_ParentWnd.DialogResult = this.m_bParentDlgResultIfStandAloneMode;
            }
        }

        /// <summary>
        /// With the external app enabled, the webcam folder watcher is rebuilt before launch so
        /// photos the app saves are imported as they appear. If launch throws one of the four
        /// caught types, the buffer is shown and the settings popup reopens with focus on the
        /// command box. Otherwise a modal WebCamWindow runs, and its photos are added with
        /// thumbnails and descriptions, selected only in stand-alone mode.
        /// </summary>
        private void BTN_WEBCAM_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if (this.WebCamSettings.IsEnabledImportFromWebcamApp)
            {
                this.SetupWebcamAppFileWatcher();

                Action<Exception> onExc = exc => {
                    this.m_sbResMsg.AppendFormat(Properties.Resources.USRMSGTXT_WEBCAM_APP_CMD_ERROR, this.WebCamSettings.WebcamAppLaunchCommand, exc.Message);
                    _ = MessageBox.Show(this.m_sbResMsg.ToString(), this.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                    this.POPUP_WEBCAM_SETTINGS.IsOpen = true;
                    FocusManager.SetFocusedElement(this.POPUP_WEBCAM_SETTINGS, this.TBOX_WEBCAM_APP_CMD);
                };
                try
                {
                    this.m_WebCamAppProcess?.Dispose();
                    this.m_WebCamAppProcess = System.Diagnostics.Process.Start(this.WebCamSettings.WebcamAppLaunchCommand, this.WebCamSettings.WebcamAppLaunchCommandArgs);
                }
                catch (ObjectDisposedException disposedExc)
                {
                    onExc(disposedExc);
                }
                catch (InvalidOperationException invalExc)
                {
                    onExc(invalExc);
                }
                catch (System.IO.FileNotFoundException exc)
                {
                    onExc(exc);
                }
                catch (System.ComponentModel.Win32Exception win32Exc)
                {
                    onExc(win32Exc);
                }
            }
            else
            {
                var webcamWnd = new WebCamWindow();
                webcamWnd.Owner = this.m_ParentWnd;

                webcamWnd.Commessa = new UESSE.Touch.Data.Commessa(false);
                webcamWnd.ShowDialog();
                foreach (UESSE.Touch.Data.Fotografia f in webcamWnd.Commessa.Fotografie)
                {
                    f.IsItemSelezionato = this.IsStandAloneMode;
                    f.ItemDescr = f.Descrizione;
                    f.ImageThumbnail = ImageManager.GetResizedBitmap(f.ImageSource, 96);
                    this.CameraDevice.ImmaginiTrasferite.Add(f);
                }

                // Set to true even if no photo was taken; only the stand-alone close checks
                // HaFotografie.
                this.CameraDevice.HaImmaginiTrasferite = true;
                this.TGLBTN_SELDESEL_ALL.IsChecked = true;
                if (this.IsStandAloneMode && webcamWnd.Commessa.HaFotografie)
                {
                    this.m_ParentWnd.DialogResult = this.m_bParentDlgResultIfStandAloneMode;
                }
            }
        }

        /// <summary>
        /// Raised by the TWAIN button; the acquisition is left to the subscriber.
        /// </summary>
        public event EventHandler AcquireFromTwainDeviceEvent;

        protected virtual void RaiseAcquireFromTwainDeviceEvent()
        {
            if (this.AcquireFromTwainDeviceEvent != null)
            {
                this.AcquireFromTwainDeviceEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// With no TWAIN device, only a message is set on CameraDevice. Otherwise the cloud watcher
        /// is stopped and dropped before the event is raised, and it stays off until
        /// SetupFileWatcher runs again on Loaded or on cloud apply.
        /// </summary>
        private void BTN_SEL_TWAIN_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (!this.IsTwainDeviceAvailable)
            {
                this.CameraDevice.Message = UESSE.Media.Imaging.Properties.Resources.APPSTR_NONE_WIADEVICE;
                return;
            }

            if (this.m_FSwatcher != null)
            {
                this.m_FSwatcher.EnableRaisingEvents = false;
                this.m_FSwatcher = null;
            }

            this.RaiseAcquireFromTwainDeviceEvent();
        }

        /// <summary>
        /// The chosen device's load reports back through LoadFotoCompleted.
        /// </summary>
        private void BTN_SEL_DEVICE_Click(object sender, RoutedEventArgs e) => this.WIA_HANDLER.SelectWIADevice();

        /// <summary>
        /// ContextIdle runs after higher-priority binding and layout work, so the selection is
        /// cleared once the grid has taken in the new source.
        /// </summary>
        private void XCEED_DATAGRID_FOTO_DEVICE_ItemsSourceChangeCompleted(object sender, EventArgs e) =>
        this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        this.XCEED_DATAGRID_FOTO_DEVICE.SelectedItems.Clear();
                    }),
                    System.Windows.Threading.DispatcherPriority.ContextIdle);

        private void XCEED_DATAGRID_FOTO_DEVICE_SelectionChanged(object sender, Xceed.Wpf.DataGrid.DataGridSelectionChangedEventArgs e)
        {
        }

        private void XCEED_DATAGRID_FOTO_DEVICE_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// On success, selects all only when there are fewer than 31 items, and the toggle mirrors
        /// that: 30 items are all selected with the toggle checked, 31 are left unselected with it
        /// unchecked. A failed load changes nothing.
        /// </summary>
        private void LoadFotoCompleted(bool bOk)
        {
            if (bOk)
            {
                this.CameraDevice.HaImmaginiTrasferite = true;
                var selectAll = this.CameraDevice.ImmaginiTrasferite.Count < 31;
                if (selectAll)
                {
                    this.XCEED_DATAGRID_FOTO_DEVICE.SelectAll();
                }

                this.TGLBTN_SELDESEL_ALL.IsChecked = selectAll;
            }
        }

        /// <summary>
        /// Only asks for cancellation; the BackgroundWorker stops when its work checks
        /// CancellationPending.
        /// </summary>
        private void BTN_BREAK_TRANSFER_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (this.WIA_HANDLER.LoadBgndWrkr.IsBusy)
            {
                this.WIA_HANDLER.LoadBgndWrkr.CancelAsync();
            }
        }

        private void TGLBTN_SELDESEL_ALL_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // IsChecked is a nullable bool, so only an explicit false clears the selection; true
            // or null selects all.
            if (this.TGLBTN_SELDESEL_ALL.IsChecked == false)
            {
                this.XCEED_DATAGRID_FOTO_DEVICE.SelectedItems.Clear();
            }
            else
            {
                this.XCEED_DATAGRID_FOTO_DEVICE.SelectAll();
            }
        }

        /// <summary>
        /// Tracks the popup so the button toggles it; the Closed handler resets it, so after Escape
        /// the next click opens the popup again.
        /// </summary>
        public bool m_bPopUpCloudSettingsIsOpen;

        private void BTN_CLOUD_SETTINGS_Click(object sender, RoutedEventArgs e)
        {
            this.m_bPopUpCloudSettingsIsOpen = !this.m_bPopUpCloudSettingsIsOpen;
            this.POPUP_CLOUD_SETTINGS.IsOpen = this.m_bPopUpCloudSettingsIsOpen;
            FocusManager.SetFocusedElement(this.POPUP_CLOUD_SETTINGS, this.CHK_ONOFF_IMPORTA_CLOUD);
        }

        private void POPUP_CLOUD_SETTINGS_Opened(object sender, EventArgs e) => FocusManager.SetFocusedElement(this.POPUP_CLOUD_SETTINGS, this.CHK_ONOFF_IMPORTA_CLOUD);

        /// <summary>
        /// Unsaved edits are dropped by reloading from disk; DataContext is cleared and then set so
        /// the bindings move to the new object. The cloud watcher is not rebuilt here.
        /// </summary>
        private void POPUP_CLOUD_SETTINGS_Closed(object sender, EventArgs e)
        {
            if (!this.CloudSettings.StateSaved)
            {
                this.POPUP_CLOUD_SETTINGS.DataContext = null;
                this.CloudSettings = UESSE.Touch.Data.CloudSettings.LoadState(UESSE.Touch.Data.Utility.FileNamesUtility.GetCloudSettingsDataFileName(this.m_sbResMsg), this.m_sbResMsg);
                this.POPUP_CLOUD_SETTINGS.DataContext = this.CloudSettings;
            }

            this.m_bPopUpCloudSettingsIsOpen = false;
        }

        /// <summary>
        /// The index is always stored; the pattern changes only when the item's Tag is a non-empty
        /// string, so an empty Tag keeps the previous filter.
        /// </summary>
        private void CB_WATCHER_FILTER_BY_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.CB_WATCHER_FILTER_BY.SelectedItem is UESSE.Data.ItemBase itemBaseSel)
            {
                this.CloudSettings.FileWatcherFilterSelectedIndex = this.CB_WATCHER_FILTER_BY.SelectedIndex;
                var szFilter = itemBaseSel.Tag as string;
                if (szFilter.Length > 0)
                {
                    this.CloudSettings.FileWatcherFilter = szFilter;
                }
            }
        }

        /// <summary>
        /// A cancelled dialog keeps the old folder; in both cases the popup is set open again
        /// afterwards.
        /// </summary>
        private void BTN_BROWSE_CLOUD_FOLDER_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            var ofd = new System.Windows.Forms.FolderBrowserDialog();
            ofd.Description = Properties.Resources.APPSTR_SEL_FOLDER;

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.CloudSettings.CloudFolder = ofd.SelectedPath;
            }

            this.POPUP_CLOUD_SETTINGS.IsOpen = true;
        }

        /// <summary>
        /// Resets the in-memory settings only; nothing is saved until apply.
        /// </summary>
        private void BTN_SETTINGS_PREDEF_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.CloudSettings.Init();
        }

        private void BTN_APPLICA_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.ApplicaCloudSettings();
        }

        /// <summary>
        /// Escape closes without saving, so the Closed handler reloads from disk; Return applies
        /// and closes.
        /// </summary>
        private void POPUP_CLOUD_SETTINGS_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                this.POPUP_CLOUD_SETTINGS.IsOpen = false;
            }

            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                this.ApplicaCloudSettings();
            }
        }

        public bool m_bPopUpWebCamSettingsIsOpen;

        public Xceed.Wpf.DataGrid.DataGridControl XCeedDGFotoDevice => this.XCEED_DATAGRID_FOTO_DEVICE;

        /// <summary>
        /// Goes through WIA_HANDLER each time, so it needs the constructor to have run.
        /// </summary>
        public UESSE.Media.Imaging.WIADevice CameraDevice => this.WIA_HANDLER.CameraDevice;

        /// <summary>
        /// Setting false switches to ControlledByParentWnd through the other property, and that
        /// setter does the same the other way, so the two always differ; the recursion stops
        /// because setting true does not recurse.
        /// </summary>
        public bool IsStandAloneMode
        {
            get => this.m_UIMode == UIMode.StandAlone;
            set
            {
                if (value)
                {
                    this.m_UIMode = UIMode.StandAlone;
                }
                else
                {
                    this.IsControlledByParentWndMode = true;
                }
            }
        }

        public bool IsControlledByParentWndMode
        {
            get => this.m_UIMode == UIMode.ControlledByParentWnd;
            set
            {
                if (value)
                {
                    this.m_UIMode = UIMode.ControlledByParentWnd;
                }
                else
                {
                    this.IsStandAloneMode = true;
                }
            }
        }

        private void BTN_WEBCAM_SETTINGS_Click(object sender, RoutedEventArgs e)
        {
            this.m_bPopUpWebCamSettingsIsOpen = !this.m_bPopUpWebCamSettingsIsOpen;
            this.POPUP_WEBCAM_SETTINGS.IsOpen = this.m_bPopUpWebCamSettingsIsOpen;
            FocusManager.SetFocusedElement(this.POPUP_WEBCAM_SETTINGS, this.CHK_ONOFF_WEBCAM_APP);
        }

        private void POPUP_WEBCAM_SETTINGS_Opened(object sender, EventArgs e) => FocusManager.SetFocusedElement(this.POPUP_WEBCAM_SETTINGS, this.CHK_ONOFF_WEBCAM_APP);

        /// <summary>
        /// Same discard-on-close rule as the cloud popup, applied to WebCamSettings.
        /// </summary>
        private void POPUP_WEBCAM_SETTINGS_Closed(object sender, EventArgs e)
        {
            if (!this.WebCamSettings.StateSaved)
            {
                this.POPUP_WEBCAM_SETTINGS.DataContext = null;
                this.WebCamSettings = UESSE.Touch.Data.WebCamSettings.LoadState(UESSE.Touch.Data.Utility.FileNamesUtility.GetWebCamSettingsDataFileName(this.m_sbResMsg), this.m_sbResMsg);
                this.POPUP_WEBCAM_SETTINGS.DataContext = this.WebCamSettings;
            }

            this.m_bPopUpWebCamSettingsIsOpen = false;
        }

        /// <summary>
        /// Same rule as the cloud filter combo: the index is always stored, the pattern only from a
        /// non-empty Tag.
        /// </summary>
        private void CB_CAMERA_WATCHER_FILTER_BY_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.CB_CAMERA_WATCHER_FILTER_BY.SelectedItem is UESSE.Data.ItemBase itemBaseSel)
            {
                this.WebCamSettings.FileWatcherFilterSelectedIndex = this.CB_CAMERA_WATCHER_FILTER_BY.SelectedIndex;
                var szFilter = itemBaseSel.Tag as string;
                if (szFilter.Length > 0)
                {
                    this.WebCamSettings.FileWatcherFilter = szFilter;
                }
            }
        }

        private void BTN_BROWSE_WEBCAM_FOLDER_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            var ofd = new System.Windows.Forms.FolderBrowserDialog();
            ofd.Description = Properties.Resources.APPSTR_SEL_FOLDER;

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.WebCamSettings.WebcamAppFolder = ofd.SelectedPath;
            }

            this.POPUP_WEBCAM_SETTINGS.IsOpen = true;
        }

        /// <summary>
        /// Count is checked before fileSel[0] is read; only the first chosen file becomes the
        /// launch command.
        /// </summary>
        private void BTN_BROWSE_WEBCAM_APP_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            bool dlgResult;
            var fileSel =
                WindowsUtility.OpenFileDialog(
                    this.m_ParentWnd, Properties.Resources.APPSTR_SEL_WEBCAM_APP
                    , Properties.Resources.USRMSGTXT_FILTRI_FILE_EXE, 1, out dlgResult, true, true, true, true);

            if (!dlgResult || (fileSel.Count() == 0))
            {
                return;
            }

            this.WebCamSettings.WebcamAppLaunchCommand = fileSel[0];
            this.POPUP_WEBCAM_SETTINGS.IsOpen = true;
        }

        private void BTN_WEBCAM_SETTINGS_PREDEF_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.WebCamSettings.Init();
        }

        private void BTN_WEBCAM_SETTINGS_APPLICA_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.ApplicaWebCamSettings();
        }

        private void POPUP_WEBCAM_SETTINGS_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                this.POPUP_WEBCAM_SETTINGS.IsOpen = false;
            }

            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                this.ApplicaWebCamSettings();
            }
        }

        /// <summary>
        /// Plain properties with no change notification; the popups get a replaced object by having
        /// their DataContext reset, not through bindings.
        /// </summary>
        private UESSE.Touch.Data.WebCamSettings m_WebCamSettings;

        public UESSE.Touch.Data.WebCamSettings WebCamSettings
        {
            get =>this.m_WebCamSettings; set => this.m_WebCamSettings = value;
        }

        private UESSE.Touch.Data.CloudSettings m_CloudSettings;

        public UESSE.Touch.Data.CloudSettings CloudSettings
        {
            get =>this.m_CloudSettings; set => this.m_CloudSettings = value;
        }

        private UESSE.Touch.Data.ImportFotoSettings m_ImportFotoSettings;

        public UESSE.Touch.Data.ImportFotoSettings ImportFotoSettings
        {
            get =>this.m_ImportFotoSettings; set => this.m_ImportFotoSettings = value;
        }

        /// <summary>
        /// Ignored while a WIA load is running or before Loaded. In stand-alone mode the grid
        /// selection is copied into IsItemSelezionato, which only sets flags to true and never
        /// clears unselected ones, and the import settings are saved before the parent closes with
        /// true.
        /// </summary>
        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            if ((this.WIA_HANDLER != null) && (this.WIA_HANDLER.LoadBgndWrkr != null) && (!this.WIA_HANDLER.LoadBgndWrkr.IsBusy) && (this.m_ParentWnd != null))
            {
                if (this.IsStandAloneMode)
                {
                    foreach (UESSE.Media.Imaging.ImageData fData in this.XCEED_DATAGRID_FOTO_DEVICE.SelectedItems)
                    {
                        fData.IsItemSelezionato = true;
                    }

                    if (this.ImportFotoSettings != null)
                    {
                        this.ImportFotoSettings.SaveState(this.m_sbResMsg);
                    }
                }

                this.m_ParentWnd.DialogResult = true;
            }
        }

        private void BTN_ANNULLA_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Assumes Loaded has run, since m_ParentWnd is not checked.
            this.m_ParentWnd.DialogResult = false;
        }

        /// <summary>
        /// Like BTN_OK but without the busy check or the selection copy.
        /// </summary>
        private void BTN_CHIUDI_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (this.IsStandAloneMode && (this.ImportFotoSettings != null))
            {
                this.ImportFotoSettings.SaveState(this.m_sbResMsg);
            }

            if (this.m_ParentWnd != null)
            {
                this.m_ParentWnd.DialogResult = true;
            }
        }

        /// <summary>
        /// Stops both watchers and empties the list; the external webcam app is left running. WPF
        /// can raise Unloaded and Loaded again when the control moves in the tree, and Loaded
        /// restarts only the cloud watcher and reloads no images.
        /// </summary>
        private void DEVICE_FOTO_SEL_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.m_FSwatcher != null)
            {
                this.m_FSwatcher.EnableRaisingEvents = false;
                this.m_FSwatcher = null;
            }

            if (this.m_WebcamAppFSwatcher != null)
            {
                this.m_WebcamAppFSwatcher.EnableRaisingEvents = false;
                this.m_WebcamAppFSwatcher = null;
            }

            this.CameraDevice.ImmaginiTrasferite.Clear();
        }
    }
}
