/*
 * Runs a WPF window that moves photos from a camera device or file system into a selected pratica
 * (lavorazione when not hosted) and saves them. The Xceed grid lists the commesse returned by
 * ApplicaFiltri, and selecting one loads its photos. Importa adds the selected acquired photos to
 * that commessa, and SaveFoto saves them under a lock. Two flags record unsaved imports and edits,
 * and every path that leaves the current commessa checks them and offers to save first. Messages
 * from the data layer collect in the shared ResultMessage builder, which is shown in a message box
 * and then emptied.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.IO;
using System.Runtime;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using UESSE.Data;
using UESSE.Media.Imaging;
using UESSE.Touch.Data;
using UESSE.Touch.Resources;
using UESSE.Touch.Windows.Controls;
using UESSE.Windows;
using UESSE.Windows.Data.Converters;
using WandCommonView.Properties;
using Camera_NET;
using DirectShowLib;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Views;
using WinForms = System.Windows.Forms;

namespace WandCommonView
{
    /// <summary>
    /// Interaction logic for FotoManagerWindow.xaml
    /// </summary>
    public partial class FotoManagerWindow : BaseWindow
    {
        /// <summary>
        /// Scaling factor for SLIDER_4SCALING, applied on Loaded only when greater than zero.
        /// </summary>
        private double m_dScalingValue = 0.0;

        /// <summary>
        /// Filter popup created only when hosted and placed in STKPNL_DLG_TOP; it reloads the grid
        /// through ApplicaFiltriCallback.
        /// </summary>
        private PopUpFiltriPratiche m_usrCtrlPopUpFiltri = null;
        private PopUpFiltriPratiche.ApplicaFiltriCallback ApplicaFiltriCallback = null;

        /// <summary>
        /// Ensures the delete-failure warning is appended at most once per
        /// RemoveImportedFotoAcquisiteItemsAndFiles call; that method resets it at its start.
        /// </summary>
        private bool m_bWarningDelAppended = false;

        private AssemblyName m_AssemblyAppName = null;
        private HandleData m_DataHandler = null;
        private Commesse m_COMMESSE = null;
        private Commessa m_CommessaSel = null;
        /// <summary>
        /// Set by rotation and by drop, and cleared after a successful save or a change of
        /// commessa. With the next flag, it drives the unsaved-changes prompts.
        /// </summary>
        private bool m_bCommessaSelHasModifiedItems = false;
        /// <summary>
        /// Set when acquired photos are added to CommessaSel, and cleared by undo, by a successful
        /// save, or by a change of commessa.
        /// </summary>
        private bool m_bCommessaSelHasImportedItems = false;
        private Fotografia m_FotoAcquisitaSel = null;
        /// <summary>
        /// RowCount is the number of rows the query would return, and RowLoaded is the number
        /// actually listed after the cap; DescrizioneCount compares them.
        /// </summary>
        private int m_iRowCount = 0;
        private int m_iRowLoaded = 0;
        /// <summary>
        /// Stays false until the grid's first ItemsSourceChangeCompleted, so selection events
        /// raised while the grid is being filled are ignored.
        /// </summary>
        private bool m_bXCeedDGLoaded = false;
        
        #region Ctor and initialization

            /// <summary>
            /// The parameterless form sets IsHosted before Init, because Init branches on it. It
            /// passes no handler, so Init creates one itself.
            /// </summary>
            public FotoManagerWindow()
            {
                IsHosted = true;
                Init(null, 0);
            }

            /// <summary>
            /// This form does not set IsHosted, so Init sees whatever value BaseWindow gives it.
            /// </summary>
            public FotoManagerWindow(HandleData DataHandler, double dScalingValue)
            {
                Init(DataHandler, dScalingValue);
            }

            /// <summary>
            /// The order matters: the skin and data handler must be ready before
            /// InitializeComponent builds the XAML controls. The hosted-only popup is added after,
            /// because it needs STKPNL_DLG_TOP to exist.
            /// </summary>
            private void Init(HandleData DataHandler, double dScalingValue)
            {
                LoadSkinInAppResources(Assembly.GetExecutingAssembly().ManifestModule.Name);
                m_AssemblyAppName = System.Windows.Application.ResourceAssembly.GetName();
                m_bWarningDelAppended = false;

                // Set before InitializeComponent, which creates the Xceed DataGrid controls.
                Xceed.Wpf.DataGrid.Licenser.LicenseKey = "YOUR-XCEED-LICENSE-KEY";
                if (DataHandler != null)
                {
                    HandleData = DataHandler;
                }
                else
                {
                    HandleData = new HandleData("Oltre3D", "10.0");
                    // Any error text goes into ResultMessage and is shown at the end of Init.
                    HandleData.DbHandler.CreateAdoNetObjects(false, ResultMessage);
                }

                HandleData.InitWandEntities();

                m_dScalingValue = dScalingValue;

                InitializeComponent();

                // XAML bindings such as DescrizioneCount, CommessaSel and the flags resolve
                // against the window itself.
                DataContext = this;
                if (IsHosted)
                {
                    BLL.Instance.LoadCurrentDatabaseInfo();

                    ApplicaFiltriCallback = ApplicaFiltri;
                    // m_DataHandler is the same object just assigned through the HandleData
                    // property.
                    m_usrCtrlPopUpFiltri = new PopUpFiltriPratiche(m_DataHandler, ApplicaFiltriCallback);
                    if (STKPNL_DLG_TOP != null)
                    {
                        STKPNL_DLG_TOP.Children.Add(m_usrCtrlPopUpFiltri);
                        m_usrCtrlPopUpFiltri.Name = "USRCTRL_FILTRI_PRATICHE";
                        m_usrCtrlPopUpFiltri.VerticalAlignment = VerticalAlignment.Center;
                        m_usrCtrlPopUpFiltri.Height = 30;

                        // The popup's Visibility follows the IsChecked state of
                        // TGLBTN_AVANTI_INDIETRO through the BoolToVisibility converter.
                        Binding bind = new Binding { ElementName = "TGLBTN_AVANTI_INDIETRO", Path = new PropertyPath("IsChecked"), Converter = new BoolToVisibility(), ConverterParameter = "true" };
                        m_usrCtrlPopUpFiltri.SetBinding(VisibilityProperty, bind);
                    }

                    this.WindowStyle = WindowStyle.SingleBorderWindow;
                }

                // Shows once any message gathered while creating the data objects, then empties
                // the builder so later calls start clean.
                if (ResultMessage.Length > 0)
                {
                    System.Windows.MessageBox.Show(ResultMessage.ToString(), ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    ResultMessage.Length = 0;
                }
            }

        #endregion Ctor

        #region public Properties & methods

            /// <summary>
            /// Returns an empty string when the resource assembly name could not be read.
            /// </summary>
            public string ApplicationName
            {
                get
                {
                    string sRes = string.Empty;
                    if (m_AssemblyAppName != null)
                    {
                        sRes = m_AssemblyAppName.Name;
                    }
                    return sRes;
                }
            }

            public HandleData HandleData
            {
                get { return m_DataHandler; }
                set { m_DataHandler = value; }
            }

            public Commesse Commesse
            {
                get { return m_COMMESSE; }
                set
                {
                    m_COMMESSE = value;
                    OnPropertyChanged("Commesse");
                }
            }

            /// <summary>
            /// True only for a selected commessa with a non-empty PraCod. The setter ignores its
            /// value and only raises a change notification so bindings re-read the getter.
            /// </summary>
            public bool HasCommessaSel
            {
                get { return (CommessaSel != null && CommessaSel.PraCod.Length > 0); }
                set
                {
                    OnPropertyChanged("HasCommessaSel");
                }
            }

            /// <summary>
            /// Assigning null is ignored, so the selection can only be cleared by writing
            /// m_CommessaSel directly, as the grid selection handler does.
            /// </summary>
            public Commessa CommessaSel
            {
                get { return m_CommessaSel; }
                set
                {
                    if (value != null)
                    {
                        m_CommessaSel = value;
                        OnPropertyChanged("CommessaSel");
                        OnPropertyChanged("HasCommessaSel");
                    }
                }
            }

            /// <summary>
            /// Computed from the list box. Assigning any value only raises PropertyChanged so that
            /// bindings re-evaluate.
            /// </summary>
            public bool ExistsSelectedFotoAcquisite
            {
                get { return (LB_FOTO_ACQUISITE != null && LB_FOTO_ACQUISITE.SelectedItems != null && LB_FOTO_ACQUISITE.SelectedItems.Count > 0); }
                set
                {
                    OnPropertyChanged("ExistsSelectedFotoAcquisite");
                }
            }

            public bool CommessaSelHasModifiedItems
            {
                get { return m_bCommessaSelHasModifiedItems; }
                set
                {
                    if (m_bCommessaSelHasModifiedItems != value)
                    {
                        m_bCommessaSelHasModifiedItems = value;
                        OnPropertyChanged("CommessaSelHasModifiedItems");
                    }
                }
            }

        public bool CommessaSelHasImportedItems
        {
            get { return m_bCommessaSelHasImportedItems; }
            set
            {
                if (m_bCommessaSelHasImportedItems != value)
                {
                    m_bCommessaSelHasImportedItems = value;
                    OnPropertyChanged("CommessaSelHasImportedItems");
                }
            }
        }

        public Fotografia FotoAcquisitaSel
            {
                get { return m_FotoAcquisitaSel; }
                set
                {
                    m_FotoAcquisitaSel = value;
                    OnPropertyChanged("FotoAcquisitaSel");
                }
            }

            /// <summary>
            /// Raises only DescrizioneCount, because the text is the only binding derived from it.
            /// </summary>
            public int RowCount
            {
                get { return m_iRowCount; }
                set
                {
                    if (m_iRowCount != value)
                    {
                        m_iRowCount = value;
                        OnPropertyChanged("DescrizioneCount");
                    }
                }
            }

            public int RowLoaded
            {
                get { return m_iRowLoaded; }
                set
                {
                    if (m_iRowLoaded != value)
                    {
                        m_iRowLoaded = value;
                        OnPropertyChanged("RowLoaded");
                        OnPropertyChanged("DescrizioneCount");
                    }
                }
            }
            /// <summary>
            /// Builds the status text. With RowLoaded 1, RowCount 3 and hosted, it gives "(Elencata
            /// 1 pratica delle 3 previste. Cambiare…)". With RowLoaded 0 and RowCount 5, only the "
            /// delle 5 previste…" part appears, without parentheses.
            /// </summary>
            public string DescrizioneCount
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (RowLoaded > 0)
                    {
                        // Picks the Italian singular or plural ending: "Elencata" for one row,
                        // "Elencate" otherwise.
                        sb.Append("(Elencat").Append(RowLoaded == 1 ? "a " : "e ").Append(RowLoaded.ToString()).Append(" ");
                        if (RowLoaded == 1)
                        {
                            sb.Append(TargetImportDescr);
                        }
                        else if (IsHosted)
                        {
                            sb.Append("pratiche");
                        }
                        else
                        {
                            sb.Append("lavorazioni");
                        }
                    }

                    // The hint appears only when the cap cut the result set, or when nothing
                    // loaded although rows were expected.
                    if (RowLoaded != RowCount && RowCount > 0)
                    {
                        sb.Append(" delle ").Append(RowCount.ToString()).Append(" previste. Cambiare i filtri applicati per restringere la ricerca.");
                    }

                    if (RowLoaded > 0)
                    {
                        sb.Append(")");
                    }

                    return sb.ToString();
                }
                }

                public string TargetImportDescr
            {
                    get
                    {
                    if (IsHosted == false)
                        {
                        return "lavorazione";
                        }
                        return "pratica";
                    }
                }

            /// <summary>
            /// Forwards to the device selection user control, so it depends on that control
            /// existing after InitializeComponent.
            /// </summary>
            public ImportFotoSettings ImportFotoSettings
            { 
                get { return USRCTRL_DEVFOTOSEL.ImportFotoSettings; } 
            }

            /// <summary>
            /// Stores the string in the INI-backed connection object and in the handler's own
            /// connection setup.
            /// </summary>
            public void SetOltreDbConnString(string strOltreDbConnString)
            {
                m_DataHandler.DbHandler.SqlConnectionStringFromIni.ConnectionString = strOltreDbConnString;
                m_DataHandler.DbHandler.SetOltreDbConnString(strOltreDbConnString, DbLogIn.SqlServer);
            }

            /// <summary>
            /// Returns false without trying when no connection string is set. On a failed open, the
            /// gathered message is shown and cleared.
            /// </summary>
            public bool OpenOltreDbConn()
            {
                bool bRes = false;
                if (m_DataHandler.DbHandler.GetOltreDbConnectionString().Length > 0)
                {
                    bRes = m_DataHandler.DbHandler.TryOpenOltreDbConn("", ResultMessage);
                    if (bRes == false)
                    {
                        System.Windows.MessageBox.Show(ResultMessage.ToString(), ApplicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        ResultMessage.Length = 0;
                    }
                }

                return bRes;
            }

            /// <summary>
            /// Each load runs only if the previous one succeeded. Anything appended to
            /// ResultMessage is shown once, as Information when all succeeded and as Warning otherwise.
            /// </summary>
            public bool PreLoadData()
            {
                bool bRes = m_DataHandler.LoadStatiPratica(ResultMessage);
                if (bRes)
                {
                    bRes = m_DataHandler.LoadReparti(ResultMessage, false);
                }

                if (bRes)
                {
                    bRes = m_DataHandler.LoadOpzioniFoto(ResultMessage);
                }

                if (ResultMessage.Length > 0)
                {
                    System.Windows.MessageBox.Show(ResultMessage.ToString(), ApplicationName, System.Windows.MessageBoxButton.OK,
                        bRes ? MessageBoxImage.Information : MessageBoxImage.Warning);
                    ResultMessage.Length = 0;
                }

                return bRes;
            }

            public void CloseOltreDbConn()
            {
                m_DataHandler.DbHandler.CloseOltreDbConn(true);
            }

        #endregion  public Properties

        #region Private section

        /// <summary>
        /// Used both as the filter popup's callback and for the first load. Before replacing the
        /// grid content, it offers to save pending changes to the current commessa.
        /// </summary>
        private bool ApplicaFiltri(bool bApplicaFiltri)
        {
            if (CommessaSel != null && CommessaSel.Fotografie != null)
            {
                if (CommessaSelHasModifiedItems || CommessaSelHasImportedItems)
                {
                    if (System.Windows.MessageBox.Show(Properties.Resources.USRMSGTXT_WARNING_NOT_SAVED_FOTO.Replace(Properties.Resources.APPSTR_PLACEHOLDER_PARAM1, CommessaSel.ToString()),
                            ApplicationName, System.Windows.MessageBoxButton.YesNo,
                            System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        SaveFoto();
                    }
                }
                // Emptied whether or not the user chose to save, so that stale photos do not
                // remain attached to the old commessa object.
                CommessaSel.Fotografie.Clear();
            }

            int iRowCount = 0;
            int iMaxRowLoaded = 0;
            // Loads pratiche when hosted and lavorazioni otherwise, capped at
            // MaxRowLoadedResultSetInternalFixed.
            bool bRes = m_DataHandler.Load(IsHosted ? LoadTypes.Pratiche : LoadTypes.Lavorazioni, 0, 0, Commesse, false, bApplicaFiltri, 
                HandleData.MaxRowLoadedResultSetInternalFixed, out iRowCount, out iMaxRowLoaded, ResultMessage, false);

            // RowLoaded is set before RowCount; each setter refreshes DescrizioneCount.
            RowLoaded = iMaxRowLoaded;
            RowCount = iRowCount;
            return bRes;
        }

        /// <summary>
        /// Adds each selected acquired photo not already in CommessaSel.Fotografie and gives it the
        /// collection's next default description. The imported flag is raised only if at least one
        /// photo was added.
        /// </summary>
        private void Importa()
        {
            if (CommessaSel == null)
            {
                return;
            }

            foreach (Fotografia FOTO in LB_FOTO_ACQUISITE.SelectedItems)
            {
                if (FOTO != null && !CommessaSel.Fotografie.Contains(FOTO))
                {
                    CommessaSel.Fotografie.Add(FOTO);
                    FOTO.Descrizione = CommessaSel.Fotografie.GetNextDefaultFotoDescr();
                    CommessaSelHasImportedItems = true;
                }
            }
        }

        /// <summary>
        /// Locks the pratica before saving, and the result is three-valued: false means it is
        /// locked by someone else (the lock holder's details are appended), and null means the lock
        /// attempt failed. Only true proceeds to the save. The summary box is always shown, as
        /// Information only after a successful save.
        /// </summary>
        private void SaveFoto()
        {
            bool bRes = false;

            CommessaSel.ResetInfoLocks();
            bool? bLocked = BLL.Instance.LockPratica(CommessaSel, null);
            if (bLocked == false)
            {
                ResultMessage.Append(Properties.Resources.USRMSGTXT_STOP_DATI_LOCKED).AppendLine().Append(CommessaSel.LockInfos.GetLockInfoText());
            }
            else if (bLocked == null)
            {
                ResultMessage.Append(Properties.Resources.USRMSGTXT_LOCK_FAILED);
            }

            if (bLocked == true)
            {
                bRes = m_DataHandler.SaveFoto(CommessaSel, ResultMessage);

                // Unlocks right after the save, whether it succeeded or not.
                BLL.Instance.Unlock(CommessaSel);
                if (bRes == false)
                {
                    // Guarantees a failure text when the data layer reported none.
                    if (ResultMessage.Length == 0)
                    {
                        ResultMessage.Append(Properties.Resources.USRMSGTXT_MEM_FAILED);
                    }
                }
                else
                {
                    ResultMessage.Append(Properties.Resources.USRMSGTXT_MEM_OK);
                    // When deletion of originals is checked, saved acquired photos are removed
                    // along with their files and device items. Otherwise they are only unflagged
                    // and deselected, so they stay available.
                    if (CHK_DEL_FOTO_ORIG.IsChecked == true)
                    {
                        RemoveImportedFotoAcquisiteItemsAndFiles();
                    }
                    else
                    {
                        ResetFotoAcquisiteSavedState();
                        LB_FOTO_ACQUISITE.SelectedItems.Clear();
                    }
                    // Both flags are cleared only on success, so a failed save still triggers the
                    // unsaved-changes prompts.
                    CommessaSelHasModifiedItems = CommessaSelHasImportedItems = false;
                }
            }

            System.Windows.MessageBox.Show(ResultMessage.ToString(), ApplicationName, System.Windows.MessageBoxButton.OK,
                bRes ? MessageBoxImage.Information : MessageBoxImage.Warning);
            ResultMessage.Clear();
        }

        /// <summary>
        /// Removes only photos flagged IsNew, walking backwards so RemoveAt does not shift indices
        /// still to be visited. Photos already stored are left in place.
        /// </summary>
        private void UndoImporta()
        {
            if (CommessaSel == null)
            {
                return;
            }

            try
            {
                for (int i = CommessaSel.Fotografie.Count - 1; i >= 0; i--)
                {
                    if (CommessaSel.Fotografie[i].IsNew)
                    {
                        CommessaSel.Fotografie.RemoveAt(i);
                    }
                }

                CommessaSelHasImportedItems = false;
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        /// <summary>
        /// Clears IsSaved on every acquired photo, so that a later removal pass does not treat them
        /// as saved.
        /// </summary>
        private void ResetFotoAcquisiteSavedState()
        {
            foreach (Fotografia FOTO in HandleData.FotoAcquisite)
            {
                if (FOTO.IsSaved)
                {
                    FOTO.IsSaved = false;
                }
            }
        }

        /// <summary>
        /// Deletes from the camera and from the acquired list every photo flagged IsSaved. WIA
        /// items are deleted in a single call with their IDs, and only when the device is ready.
        /// Files are deleted only for photos loaded from the file system.
        /// </summary>
        private void RemoveImportedFotoAcquisiteItemsAndFiles()
        {
            m_bWarningDelAppended = false;

            try
            {
                if (USRCTRL_DEVFOTOSEL.CameraDevice != null && USRCTRL_DEVFOTOSEL.CameraDevice.IsWIADeviceReady)
                {
                    // Photos with an empty WIAItemID have no device item, so they are excluded
                    // from the batch.
                    string[] strItemIDs = HandleData.FotoAcquisite.Where(FOTO => FOTO.IsSaved && FOTO.WIAItemID.Length > 0).Select(FOTO => FOTO.WIAItemID).ToArray();
                    if (strItemIDs.Length > 0)
                    {
                        USRCTRL_DEVFOTOSEL.CameraDevice.DeleteItems(strItemIDs);
                    }
                }

                // Iterates backwards because items are removed by index during the loop.
                for (int i = HandleData.FotoAcquisite.Count - 1; i >= 0; i--)
                {
                    if (HandleData.FotoAcquisite[i].IsSaved)
                    {
                        if (HandleData.FotoAcquisite[i].IsLoadedFromFileSystem)
                        {
                            TryCatchDeleteFile(HandleData.FotoAcquisite[i].FullItemName);
                        }

                        HandleData.FotoAcquisite.RemoveAt(i);
                    }
                }
                ResultMessage.AppendLine().Append(Properties.Resources.USRMSGTXT_DEL_OK);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        /// <summary>
        /// Catches the exceptions File.Delete throws for a bad, unsupported, denied or locked path.
        /// A failure adds one warning to ResultMessage instead of stopping the removal loop.
        /// </summary>
        private void TryCatchDeleteFile(string strPathName)
        {
            bool bDeleteFailed = false;
            try
            {
                File.Delete(strPathName);
            }
            catch (ArgumentNullException)
            {
                bDeleteFailed = true;
            }
            catch (NotSupportedException)
            {
                bDeleteFailed = true;
            }
            catch (UnauthorizedAccessException)
            {
                bDeleteFailed = true;
            }
            catch (IOException)
            {
                bDeleteFailed = true;
            }

            if (bDeleteFailed && m_bWarningDelAppended == false)
            {
                m_bWarningDelAppended = true;
                ResultMessage.AppendLine().Append(Properties.Resources.USRMSGTXT_WARNING_DEL_IMPORTED);
            }
        }

        /// <summary>
        /// Queued at ContextIdle so the clear runs after the grid has finished applying its new
        /// items source and any initial selection.
        /// </summary>
        private void ClearSelectedItemsAsync()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                XCEED_DG_PRATICHE.SelectedItems.Clear();
            }), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Saves the import settings state and offers to save pending photo changes, then closes
        /// with DialogResult true whatever the answer.
        /// </summary>
        private void CloseDialog()
        {
            if (ImportFotoSettings != null)
            {
                ImportFotoSettings.SaveState(ResultMessage);
            }

            if (CommessaSel != null)
            {
                if (CommessaSelHasModifiedItems || CommessaSelHasImportedItems)
                {
                    if (System.Windows.MessageBox.Show(Properties.Resources.USRMSGTXT_CONF_CLOSE, ApplicationName, System.Windows.MessageBoxButton.YesNo,
                        System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        SaveFoto();
                    }
                }
            }

            DialogResult = true;
        }

        #endregion Private section

        #region Events

        private void FOTOMANAGER_WINDOW_Initialized(object sender, EventArgs e)
        {
            this.ResizeToScreenWidthAsync(12.0);
        }

        private void FOTOMANAGER_WINDOW_Loaded(object sender, RoutedEventArgs e)
        {
            // The slider is set here rather than in Init because the control's value is applied
            // once the window has loaded.
            if (m_dScalingValue > 0.0) { SLIDER_4SCALING.Value = m_dScalingValue; }
        }

        private void FOTOMANAGER_WINDOW_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape first closes the cloud settings popup if it is open; only a second Escape
            // closes the window.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                if (!USRCTRL_DEVFOTOSEL.m_bPopUpCloudSettingsIsOpen)
                {
                    CloseDialog();
                }
                else
                {
                    USRCTRL_DEVFOTOSEL.m_bPopUpCloudSettingsIsOpen = false;
                    USRCTRL_DEVFOTOSEL.POPUP_CLOUD_SETTINGS.IsOpen = false;
                }
            }
        }

        private void FOTOMANAGER_WINDOW_Closing(object sender, CancelEventArgs e)
        {
        }

        private void FOTOMANAGER_WINDOW_Closed(object sender, EventArgs e)
        {
            // When not hosted, removes the skin dictionary from the application's merged
            // resources.
            if (IsHosted == false)
            {
                if (ResourseDizSkin != null)
                {
                    System.Windows.Application.Current.Resources.MergedDictionaries.RemoveAt(System.Windows.Application.Current.Resources.MergedDictionaries.IndexOf(ResourseDizSkin));
                }
            }

            // Brings the owner window back to the front after this window closes.
            if (Owner != null)
            {
                Owner.Activate();
            }
        }
        
        private void XCEED_DG_PRATICHE_ItemsSourceChangeCompleted(object sender, EventArgs e)
        {
            ClearSelectedItemsAsync();
            // From now on, selection changes count as user choices rather than side effects of
            // filling the grid.
            m_bXCeedDGLoaded = true;
        }

        /// <summary>
        /// Runs through the dispatcher and ignores changes until the grid is loaded and filled.
        /// Clearing the selection drops the current commessa without any prompt. Otherwise it
        /// offers to save the old commessa, resets both flags, and selects the new one. It then
        /// loads the new commessa's photos asynchronously when it has a PraCod.
        /// </summary>
        private async void XCEED_DG_PRATICHE_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            await Dispatcher.InvokeAsync(async () =>
            {
                if (!XCEED_DG_PRATICHE.IsLoaded || m_bXCeedDGLoaded == false)
                {
                    return;
                }

                if (XCEED_DG_PRATICHE.SelectedItem == null)
                {
                    if (m_CommessaSel != null)
                    {
                        // Assigned directly because the CommessaSel setter ignores null; no change
                        // notification is raised here.
                        m_CommessaSel = null;
                    }
                    return;
                }

                if (CommessaSel != null)
                {
                    if (CommessaSelHasModifiedItems || CommessaSelHasImportedItems)
                    {
                        if (System.Windows.MessageBox.Show(Properties.Resources.USRMSGTXT_WARNING_NOT_SAVED_FOTO.Replace(Properties.Resources.APPSTR_PLACEHOLDER_PARAM1, CommessaSel.ToString()),
                                ApplicationName, System.Windows.MessageBoxButton.YesNo,
                                System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            SaveFoto();
                        }
                    }
                }

                CommessaSelHasImportedItems = CommessaSelHasModifiedItems = false;
                CommessaSel = (XCEED_DG_PRATICHE.SelectedItem as Commessa);
                if (CommessaSel != null && CommessaSel.PraCod.Length > 0)
                {
                    await BLL.Instance.LoadFotoAsync(CommessaSel, ResultMessage, false);
                }

                ExistsSelectedFotoAcquisite = false;

                // Requests a blocking full collection that also compacts the large object heap
                // once. This reclaims the large photo bitmaps left over from the previous
                // commessa.
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true);
            });
        }

        /// <summary>
        /// Rotates the selected pratica photo by 90 degrees, applying the transform to both the
        /// thumbnail and the full image. The full image is built from Foto first if it has not yet
        /// been created. Each source is frozen into a CachedBitmap loaded at once before being
        /// wrapped in a TransformedBitmap.
        /// </summary>
        private void BTN_RUOTA_Click(object sender, RoutedEventArgs e)
        {
            Fotografia currImage = LB_FOTO_PRATICA.SelectedItem as Fotografia;
            if (currImage != null)
            {
                if (currImage.ImageThumbnail != null)
                {
                    CachedBitmap cb = new CachedBitmap(currImage.ImageThumbnail, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    currImage.ImageThumbnail = new TransformedBitmap(cb, new RotateTransform(90));
                    if (currImage.ImageSource == null && currImage.Foto != null)
                    {
                        currImage.ImageSource = ImageManager.CreateBitmapSource(currImage.Foto);
                    }

                    cb = new CachedBitmap(currImage.ImageSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    currImage.ImageSource = new TransformedBitmap(cb, new RotateTransform(90));
                    // Marks the photo and the commessa as modified so the change is saved or
                    // prompted for.
                    currImage.IsModified = true;
                    CommessaSelHasModifiedItems = true;
                }
            }
        }

        private void BTN_IMPORTA_Click(object sender, RoutedEventArgs e)
        {
            Importa();
        }

        private void BTN_ANNULLA_IMPORTA_Click(object sender, RoutedEventArgs e)
        {
            UndoImporta();
            // After undo, the modified flag is dropped when no photos remain, since nothing is
            // left to save.
            if (CommessaSelHasModifiedItems && CommessaSel.HaFotografie == false)
            {
                CommessaSelHasModifiedItems = false;
            }
        }

        private void BTN_OK_IMPORTA_Click(object sender, RoutedEventArgs e)
        {
            SaveFoto();
        }

        /// <summary>
        /// Checked switches to the device step. Unchecked moves the images transferred from the
        /// camera into the acquired list, keeping the device grid's selection. It also clears the
        /// transfer list, so switching again does not add duplicates.
        /// </summary>
        private void TGLBTN_AVANTI_INDIETRO_Click(object sender, RoutedEventArgs e)
        {
            if (TGLBTN_AVANTI_INDIETRO.IsChecked == true)
            {
                TGLBTN_ATTIVA_ZOOM_FOTO_SEL.IsChecked = false;
                USRCTRL_DEVFOTOSEL.TGLBTN_SELDESEL_ALL.IsChecked = (USRCTRL_DEVFOTOSEL.XCEED_DATAGRID_FOTO_DEVICE.SelectedItems.Count > 0);
            }
            else
            {
                // The acquired list is replaced only when new images were transferred; otherwise
                // the previous acquisitions stay.
                if (USRCTRL_DEVFOTOSEL.CameraDevice.ImmaginiTrasferite.Count > 0)
                {
                    HandleData.FotoAcquisite.Clear();
                }

                foreach (ImageData img in USRCTRL_DEVFOTOSEL.CameraDevice.ImmaginiTrasferite)
                {
                    if (img != null)
                    {
                        Fotografia foto = new Fotografia(img);
                        if (foto != null)
                        {
                            HandleData.FotoAcquisite.Add(foto);
                            if (USRCTRL_DEVFOTOSEL.XCEED_DATAGRID_FOTO_DEVICE.SelectedItems.Contains(img))
                            {
                                LB_FOTO_ACQUISITE.SelectedItems.Add(foto);
                            }
                        }
                    }
                }

                USRCTRL_DEVFOTOSEL.CameraDevice.ImmaginiTrasferite.Clear();
                // Reads the selection state into the toggle, then raises the notification so bound
                // controls refresh.
                TGLBTN_SELDESEL_ALL.IsChecked = ExistsSelectedFotoAcquisite;
                ExistsSelectedFotoAcquisite = true;

                // The commesse are loaded once, the first time this step is reached.
                if (m_COMMESSE == null)
                {
                    Commesse = new Commesse();
                    ApplicaFiltri(IsHosted);
                }
            }
        }

        /// <summary>
        /// A drop onto the pratica list counts as an import. It clears the acquired selection so
        /// the same photos are not imported again.
        /// </summary>
        private void LB_FOTO_PRATICA_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            LB_FOTO_ACQUISITE.SelectedItems.Clear();
            CommessaSelHasImportedItems = true;
        }

        private void LB_FOTO_ACQUISITE_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!LB_FOTO_ACQUISITE.IsLoaded)
            {
                return;
            }

            // Any deselection closes the zoom popup and only refreshes the select-all state.
            if (e.RemovedItems.Count > 0)
            {
                POPUP_FOTO.IsOpen = false;
                TGLBTN_SELDESEL_ALL.IsChecked = ExistsSelectedFotoAcquisite;
                ExistsSelectedFotoAcquisite = true;
                return;
            }

            // With exactly one photo added, that photo becomes FotoAcquisitaSel. The popup is
            // closed and reopened so it shows the new photo, and only when zoom is enabled.
            if (e.AddedItems.Count == 1)
            {
                if (POPUP_FOTO.IsOpen)
                {
                    POPUP_FOTO.IsOpen = false;
                }

                FotoAcquisitaSel = (Fotografia)e.AddedItems[0];
                POPUP_FOTO.IsOpen = (TGLBTN_ATTIVA_ZOOM_FOTO_SEL.IsChecked == true);
            }

            TGLBTN_SELDESEL_ALL.IsChecked = ExistsSelectedFotoAcquisite;
            ExistsSelectedFotoAcquisite = true;
        }

        private void LB_FOTO_ACQUISITE_LostFocus(object sender, RoutedEventArgs e)
        {
            POPUP_FOTO.IsOpen = false;
        }

        private void BTN_CHIUDI_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            CloseDialog();
        }

        /// <summary>
        /// Unchecking clears the selection and checking selects every acquired photo; the
        /// SelectionChanged handler then syncs the toggle state.
        /// </summary>
        private void TGLBTN_SELDESEL_ALL_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (TGLBTN_SELDESEL_ALL.IsChecked == false)
            {
                LB_FOTO_ACQUISITE.SelectedItems.Clear();
            }
            else
            {
                LB_FOTO_ACQUISITE.SelectAll();
            }
        }

        #endregion Events
    }
}
