using System;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using UESSE.Windows;
using System.Runtime;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using UESSE.Touch.Data;
using UESSE.Windows.Controls.ExtendedControls;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using UESSE.Media.Imaging;

namespace WandCommonView
{
    /// <summary>
    /// Interaction logic for OpzioniFotoWindow.xaml
    /// </summary>
    public partial class OpzioniFotoWindow : BaseWindow
    {
        #region vars
        private const int SQL_COMMAND_TIME_OUT_FOTO = 300;
        private const int IMAGE_MAXSIZE_OK = 300000;
        private const int IMAGE_RESIZE_GAIN = 50000;
        public const int RAM_SIZE_TO_CHECK_FOR_SAVINGIMAGE = 64;
        private enum ElabOptions
        {
            IsDoingNothing,
            IsResizingFoto,
            IsResizingImmagini
        }

        private bool m_bSomeErrors;
        private bool m_bAlmenoUnaImmagineProcessata;

        private BackgroundWorker m_ResizeFotoBgndWrk;
        private BackgroundWorker m_ResizeDocImgBgndWrk;

        private double m_dScalingValue;

        private AssemblyName m_AssemblyAppName;

        private HandleData m_DataHandler;

        private LayoutOptions m_CurrentLayout;
        ElabOptions m_CurrentElab;

        private bool m_bLogIsBackedUp;
        private int m_iNumImmaginiDaSalvare;

        private Fotografie m_FotoCodsToConvert = new Fotografie();
        private ObservableCollection<Immagine> m_DocImgCodsToConvert = new ObservableCollection<Immagine>();

        private int m_iProgressPerc;
        #endregion

        #region Public Properties

        public string ApplicationName 
        { 
            get 
            { 
                string strAppName = string.Empty;
                if (m_AssemblyAppName != null)
                {
                    strAppName = m_AssemblyAppName.Name;
                }
                return strAppName;
            } 
        }

        public BLL BLLInstance { get { return BLL.Instance; } }

        public HandleData DataHandler 
        { 
            get 
            { 
                return m_DataHandler; 
            } 
            set 
            { 
                m_DataHandler = value; 
            } 
        }
        
        public LayoutOptions CurrentLayout
        {
            get
            {
                return m_CurrentLayout;
            }
            set
            {
                m_CurrentLayout = value;
                OnPropertyChanged("CurrentLayout");
            }
        }

        public bool HasErrors { get; set; }

        #region Properties CurrentElab
        private bool IsResizingFoto
        {
            get { return m_CurrentElab == ElabOptions.IsResizingFoto; }
            set 
            { 
                if (value)
                {
                    m_CurrentElab = ElabOptions.IsResizingFoto;
                }
                else
                {
                    m_CurrentElab = ElabOptions.IsDoingNothing;
                }
            }
        }

        private bool IsResizingImmagini
        {
            get { return m_CurrentElab == ElabOptions.IsResizingImmagini; }
            set 
            { 
                if (value)
                {
                    m_CurrentElab = ElabOptions.IsResizingImmagini;
                }
                else
                {
                    m_CurrentElab = ElabOptions.IsDoingNothing;
                }
            }
        }

        private bool IsDoingNothing
        {
            get { return m_CurrentElab == ElabOptions.IsDoingNothing; }
            set 
            {
                if (value)
                {
                    m_CurrentElab = ElabOptions.IsDoingNothing;
                }
            }
        }
        #endregion

        public bool LogIsBackedUp 
        { 
            get { return m_bLogIsBackedUp; } 
            set { m_bLogIsBackedUp = value; } 
        }

        public int NumImmaginiDaSalvare
        {
            get { return m_iNumImmaginiDaSalvare; }
            set { m_iNumImmaginiDaSalvare = value; }
        }

        public int ProgressPerc
        {
            get
            {
                return m_iProgressPerc;
            }
            set
            {
                if (m_iProgressPerc != value)
                {
                    m_iProgressPerc = value;
                    OnPropertyChanged("ProgressPerc");
                    OnPropertyChanged("ProgressPercToDouble");
                    OnPropertyChanged("ProgressPercText");
                }
            }
        }

        public double ProgressPercToDouble 
        { 
            get 
            {
                return m_iProgressPerc;
            } 
        }

        public string ProgressPercText
        {
            get
            {
                StringBuilder sbPerc = new StringBuilder();
                if (ProgressPerc > 0)
                    sbPerc.Append(GetCurrentElabText()).Append(ProgressPerc.ToString()).Append(" %");
                return sbPerc.ToString();
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// .CTOR only for preview
        /// </summary>
        public OpzioniFotoWindow()
        {
            IsHosted = true;
            Init(null, 0);
        }

        /// <summary>
        /// .CTOR when hosted
        /// </summary>
        public OpzioniFotoWindow(HandleData DataHandler, double dScalingValue)
        {
            Init(DataHandler, dScalingValue);
        }

        private void Init(HandleData DataHandler, double dScalingValue)
        {
            LoadSkinInAppResources(Assembly.GetExecutingAssembly().ManifestModule.Name);

            // get application name as specified in Project proprieties
            m_AssemblyAppName = Application.ResourceAssembly.GetName();

            if (DataHandler != null)
            {
                m_DataHandler = DataHandler;
            }
            else
            {
                m_DataHandler = new HandleData("Oltre3D", "10.0");
                m_DataHandler.DbHandler.CreateAdoNetObjects(false, ResultMessage);
            }
            m_DataHandler.InitWandEntities();

            m_dScalingValue = dScalingValue;
            InitializeComponent();

            // leggo le impostazioni correnti
            HasErrors = !m_DataHandler.LoadOpzioniFoto(ResultMessage);

            if (!HasErrors)
            {
                LogIsBackedUp = BLL.Instance.OpzStatoSavAutom.IsStatoSavAutomEnabled == true;
            }
            
            DataContext = this;

            // if hosted, show just the border without min/max buttons
            if (IsHosted)
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
            }

            if (HasMessages)
            {
                MessageBox.Show(Messages, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                ResultMessage.Clear();
            }
        }
        #endregion

        private string GetCurrentElabText()
        {
            string strText = string.Empty;
            if (IsResizingFoto)
            {
                strText = Properties.Resources.APPSTR_ELAB_FOTO;
            }
            else if (IsResizingImmagini)
            {
                strText = Properties.Resources.APPSTR_ELAB_IMMAGINI;
            }
            return strText;
        }

        public void SetOltreDbConnString(string strOltreDbConnString)
        {
            m_DataHandler.DbHandler.SqlConnectionStringFromIni.ConnectionString = strOltreDbConnString;
            m_DataHandler.DbHandler.SetOltreDbConnString(strOltreDbConnString, DbLogIn.EntityFramework);
        }

        #region Resize Fotografie
        private bool CanResizeSavedFotoDocImg()
        {
            bool bResizeFotoDocImg = false;
            if (CHKBOX_ANCHE_FOTO_SALVATE.IsChecked == true
                || CHKBOX_ANCHE_DOCIMG_SALVATI.IsChecked == true)
            {
                bResizeFotoDocImg = CheckConnections();
            }

            return bResizeFotoDocImg;
        }

        private bool CheckConnections()
        {
            bool bCanResize = false;
            do
            {
                ResultMessage.Clear();
                bCanResize = !m_DataHandler.DbHandler.ExistsOtherOpenConns(m_DataHandler.DbHandler.GetOltreDbName(), ResultMessage, true, true);

                if (!bCanResize)
                {
                    if (MessageBox.Show(Messages, ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        break;
                    }
                }
            } while (bCanResize != true);
            ResultMessage.Clear();

            return bCanResize;
        }

        private void DoResizeFoto()
        {
            if (m_DataHandler.DbHandler.OpenOltreDbConn("", ResultMessage))
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (m_DataHandler.LoadFotografie(m_FotoCodsToConvert,
                                                 Fotografia.GetFotoCodsToResizeCmd(IMAGE_MAXSIZE_OK, BLL.Instance.CurrentDbInfo.DbHasFILESTREAMColumns),
                                                 ResultMessage,
                                                 SQL_COMMAND_TIME_OUT_FOTO))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;

                    if (m_FotoCodsToConvert.Count > 0)
                    {
                        NumImmaginiDaSalvare = m_FotoCodsToConvert.Count;
                        CurrentLayout = LayoutOptions.ProgressBar_Collapsed;
                        WindowsExtensionMethods.CenterOnScreenAsync(this, 0d, true);

                        m_bSomeErrors = false;
                        m_bAlmenoUnaImmagineProcessata = false;

                        SetupResizeFotoBgndWrk();
                        IsResizingFoto = true;
                        m_ResizeFotoBgndWrk.RunWorkerAsync();
                    }
                    else
                    {
                        ResultMessage.AppendLine(Properties.Resources.USRMSGTXT_NONE_FOTO_TO_RESIZE);
                    }
                }
                Mouse.OverrideCursor = Cursors.Arrow;
                // Without a worker, ResizeCompleted does not run to close the connection.
                if (!IsResizingFoto)
                {
                    m_DataHandler.DbHandler.CloseOltreDbConn(false);
                }
            }
        }

        private void SetupResizeFotoBgndWrk()
        {
            m_ResizeFotoBgndWrk = new BackgroundWorker();
            m_ResizeFotoBgndWrk.WorkerReportsProgress = true;
            m_ResizeFotoBgndWrk.WorkerSupportsCancellation = true;

            m_ResizeFotoBgndWrk.DoWork += new DoWorkEventHandler(ResizeSavedFotosAsync);
            m_ResizeFotoBgndWrk.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ResizeCompleted);
            m_ResizeFotoBgndWrk.ProgressChanged += new ProgressChangedEventHandler(ResizeProgressChanged);
        }

        private void ResizeSavedFotosAsync(object sender, DoWorkEventArgs e)
        {
            int iProgressPercentage = 0;

            foreach (Fotografia photo in m_FotoCodsToConvert)
            {
                if (m_ResizeFotoBgndWrk.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                StringBuilder sbTemp = new StringBuilder();
                bool bErrorWriting = false;
                bool bErrorAccess = false;
                try
                {
                    using (new MemoryFailPoint(RAM_SIZE_TO_CHECK_FOR_SAVINGIMAGE))
                    {
                        if (!m_DataHandler.LoadFotografia(photo, photo.GetFotoDataLoadCmd(BLL.Instance.CurrentDbInfo.DbHasFILESTREAMColumns), sbTemp, true))
                        {
                            bErrorAccess = true;
                        }
                        else
                        {
                            byte[] newFoto = ImageManager.GetResizedImageBytes(photo.Foto,
                                                                               photo.PixelWidth,
                                                                               photo.PixelHeight,
                                                                               BLL.Instance.OpzFotoResolution.GetFotoResolution(false),
                                                                               BLL.Instance.OpzQualityLevelFoto.GetQualityLevelFoto(),
                                                                               !BLL.Instance.OpzFotoResolution.IsKeepOriginalFotoResolution);

                            if (photo.Foto.Length - newFoto.Length >= IMAGE_RESIZE_GAIN)
                            {
                                photo.Foto = newFoto;

                                bErrorWriting = !m_DataHandler.UpdateFoto(photo, sbTemp);
                                if (!bErrorWriting)
                                {
                                    m_bAlmenoUnaImmagineProcessata = true;
                                }
                            }
                            newFoto = null;
                        }

                        photo.Foto = new byte[0];
                        photo.Foto = null;
                        photo.DisposeImageData(true);
                        #if DEBUG
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        #endif
                    }

                    if (!m_bSomeErrors && (bErrorAccess || bErrorWriting))
                    {
                        m_bSomeErrors = true;
                        ResultMessage.AppendLine(Properties.Resources.USRMSGTXT_SOME_ERRORS
                                                           .Replace(Properties.Resources.APPSTR_PLACEHOLDER_PARAM1, bErrorAccess ? Properties.Resources.APPSTR_OP_READ : Properties.Resources.APPSTR_OP_WRITE)
                                                           .Replace(Properties.Resources.APPSTR_PLACEHOLDER_PARAM2, Properties.Resources.APPSTR_ENTITY_FOTO))
                                     .Append(sbTemp.ToString());
                    }

                    m_ResizeFotoBgndWrk.ReportProgress(++iProgressPercentage);
                }
                catch (System.IO.FileFormatException fmtEx)
                {
                    ResultMessage.AppendLine(Properties.Resources.USRMSGTXT_NOT_SUPPORTED_EXCEPTION_ON_IMAGE)
                                 .AppendLine(Properties.Resources.USRMSGTXT_DETTAGLIO).Append(fmtEx.Message);
                    m_bSomeErrors = true;
                    m_ResizeFotoBgndWrk.ReportProgress(++iProgressPercentage);
                }
                catch (ImageManagerException imEx)
                {
                    ResultMessage.AppendLine(Properties.Resources.USRMSGTXT_NOT_SUPPORTED_EXCEPTION_ON_IMAGE)
                                 .AppendLine(Properties.Resources.USRMSGTXT_DETTAGLIO).Append(imEx.UserMessage);
                    m_bSomeErrors = true;
                    m_ResizeFotoBgndWrk.ReportProgress(++iProgressPercentage);
                }
                catch (System.InsufficientMemoryException)
                {
                    ResultMessage.Append(Properties.Resources.USRMSGTXT_INSUFFICIENTMEMORY_EXCEPTION);
                    if (m_ResizeFotoBgndWrk.IsBusy)
                    {
                        m_ResizeFotoBgndWrk.CancelAsync();
                    }

                    break;
                }
                catch (ArgumentOutOfRangeException)
                {
                    m_bSomeErrors = true;
                    break;
                }
                catch (IndexOutOfRangeException)
                {
                    m_bSomeErrors = true;
                    break;
                }
            }
        }
        #endregion

        #region Resize Appunti
        private void DoResizeDocImg()
        {
            if (m_DataHandler.DbHandler.OpenOltreDbConn("", ResultMessage))
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (m_DataHandler.LoadDocsImmagine(m_DocImgCodsToConvert,
                                                   Immagine.GetDocImgCodsToResizeCmd(IMAGE_MAXSIZE_OK),
                                                   ResultMessage,
                                                   SQL_COMMAND_TIME_OUT_FOTO))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;

                    if (m_DocImgCodsToConvert.Count > 0)
                    {
                        NumImmaginiDaSalvare = m_DocImgCodsToConvert.Count;
                        CurrentLayout = LayoutOptions.ProgressBar_Collapsed;
                        WindowsExtensionMethods.CenterOnScreenAsync(this, 0d, true);

                        m_bSomeErrors = false;
                        m_bAlmenoUnaImmagineProcessata = false;

                        SetupResizeDocImgBgndWrk();
                        IsResizingImmagini = true;
                        m_ResizeDocImgBgndWrk.RunWorkerAsync();
                    }
                    else
                    {
                        ResultMessage.AppendLine(Properties.Resources.USRMSGTXT_NONE_DOCIMG_TO_RESIZE);
                    }
                }
                Mouse.OverrideCursor = Cursors.Arrow;
                if (!IsResizingImmagini)
                {
                    m_DataHandler.DbHandler.CloseOltreDbConn(false);
                }
            }
        }

        private void SetupResizeDocImgBgndWrk()
        {
            m_ResizeDocImgBgndWrk = new BackgroundWorker();
            m_ResizeDocImgBgndWrk.WorkerReportsProgress = true;
            m_ResizeDocImgBgndWrk.WorkerSupportsCancellation = true;

            m_ResizeDocImgBgndWrk.DoWork += new DoWorkEventHandler(ResizeSavedDocImgAsync);
            m_ResizeDocImgBgndWrk.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ResizeCompleted);
            m_ResizeDocImgBgndWrk.ProgressChanged += new ProgressChangedEventHandler(ResizeProgressChanged);
        }

        private void ResizeSavedDocImgAsync(object sender, DoWorkEventArgs e)
        {
            int iProgressPercentage = 0;

            foreach (Immagine photo in m_DocImgCodsToConvert)
            {
                if (m_ResizeDocImgBgndWrk.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                StringBuilder sbTemp = new StringBuilder();
                bool bErrorWriting = false;
                bool bErrorAccess = false;
                try
                {
                    using (new MemoryFailPoint(RAM_SIZE_TO_CHECK_FOR_SAVINGIMAGE))
                    {
                        if (!m_DataHandler.LoadDocImmagine(photo, photo.GetDocImgDataLoadCmd(), sbTemp, false))
                        {
                            bErrorAccess = true;
                        }
                        else
                        {
                            ImageManager.ImageFormat eFmt = ImageManager.GetImageFormat(photo.DocImmagine);
                            if (eFmt != ImageManager.ImageFormat.Gif && eFmt != ImageManager.ImageFormat.Bmp)
                            {
                                byte[] newFoto = ImageManager.GetResizedImageBytes(photo.DocImmagine,
                                                                                   photo.ImageSource.PixelWidth,
                                                                                   photo.ImageSource.PixelHeight,
                                                                                   0,
                                                                                   BLL.Instance.OpzQualityLevelDocImg.GetQualityLevelDocImg(),
                                                                                   false);

                                if (newFoto.Length < photo.DocImmagine.Length)
                                {

                                    photo.DocImmagine = newFoto;

                                    bErrorWriting = !m_DataHandler.UpdateDocImmagine(photo, sbTemp);
                                    if (!bErrorWriting)
                                    {
                                        m_bAlmenoUnaImmagineProcessata = true;
                                    }
                                }
                                newFoto = null;
                            }
                        }
                        photo.DocImmagine = null; // get out from memory
                        if (photo.ImageSource != null)
                        {
                            ((BitmapImage)photo.ImageSource).StreamSource.Close();
                            ((BitmapImage)photo.ImageSource).StreamSource.Dispose();
                            photo.ImageSource = null;
                        }
                        #if DEBUG
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        #endif
                    }

                    if (!m_bSomeErrors && (bErrorAccess || bErrorWriting))
                    {
                        m_bSomeErrors = true;
                        ResultMessage.AppendLine(Properties.Resources.USRMSGTXT_SOME_ERRORS
                                                           .Replace(Properties.Resources.APPSTR_PLACEHOLDER_PARAM1, bErrorAccess ? Properties.Resources.APPSTR_OP_READ : Properties.Resources.APPSTR_OP_WRITE)
                                                           .Replace(Properties.Resources.APPSTR_PLACEHOLDER_PARAM2, Properties.Resources.APPSTR_ENTITY_IMMAGINE))
                                     .Append(sbTemp.ToString());
                    }

                    m_ResizeDocImgBgndWrk.ReportProgress(++iProgressPercentage);
                }
                catch (System.IO.FileFormatException fmtEx)
                {
                    ResultMessage.AppendLine(Properties.Resources.USRMSGTXT_NOT_SUPPORTED_EXCEPTION_ON_IMAGE)
                                 .AppendLine(Properties.Resources.USRMSGTXT_DETTAGLIO).Append(fmtEx.Message);
                    m_bSomeErrors = true;
                    m_ResizeDocImgBgndWrk.ReportProgress(++iProgressPercentage);
                }
                catch (ImageManagerException imEx)
                {
                    ResultMessage.AppendLine(Properties.Resources.USRMSGTXT_NOT_SUPPORTED_EXCEPTION_ON_IMAGE)
                                 .AppendLine(Properties.Resources.USRMSGTXT_DETTAGLIO).Append(imEx.UserMessage);
                    m_bSomeErrors = true;
                    m_ResizeDocImgBgndWrk.ReportProgress(++iProgressPercentage);
                }
                catch (System.NotSupportedException notSuppEx)
                {
                    ResultMessage.AppendLine(Properties.Resources.USRMSGTXT_NOT_SUPPORTED_EXCEPTION_ON_IMAGE)
                                 .AppendLine(Properties.Resources.USRMSGTXT_DETTAGLIO).Append(notSuppEx.Message);
                    m_bSomeErrors = true;
                    m_ResizeDocImgBgndWrk.ReportProgress(++iProgressPercentage);
                }
                catch (System.InsufficientMemoryException)
                {
                    ResultMessage.Append(Properties.Resources.USRMSGTXT_INSUFFICIENTMEMORY_EXCEPTION);
                    if (m_ResizeDocImgBgndWrk.IsBusy)
                    {
                        m_ResizeDocImgBgndWrk.CancelAsync();
                    }

                    break;
                }
                catch (ArgumentOutOfRangeException)
                {
                    m_bSomeErrors = true;
                    break;
                }
                catch (IndexOutOfRangeException)
                {
                    m_bSomeErrors = true;
                    break;
                }
            }
        }
        #endregion

        private void ResizeProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int iCurrPercent = e.ProgressPercentage * 100 / NumImmaginiDaSalvare;
            if (ProgressPerc != iCurrPercent)
            {
                ProgressPerc = iCurrPercent;
            }
        }

        private void ResizeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_DataHandler.DbHandler.CloseOltreDbConn(false);
            bool bWorkerError = e.Error != null;

            if (e.Error != null)
            {
                ResultMessage.AppendLine(e.Error.Message);
            }

            if (m_bAlmenoUnaImmagineProcessata)
            {
                if (e.Cancelled || bWorkerError || m_bSomeErrors)
                {
                    if (IsResizingFoto)
                    {
                        ResultMessage.Insert(0, Properties.Resources.USRMSGTXT_OK_FOTO_PARZIALE + Environment.NewLine);
                    }
                    else if (IsResizingImmagini) 
                    {
                        ResultMessage.Insert(0, Properties.Resources.USRMSGTXT_OK_DOCIMG_PARZIALE + Environment.NewLine);
                    }
                }
                else 
                {
                    if (IsResizingFoto)
                    {
                        ResultMessage.Insert(0, Properties.Resources.USRMSGTXT_OK_FOTO + Environment.NewLine);
                    }
                    else if (IsResizingImmagini)
                    {
                        ResultMessage.Insert(0, Properties.Resources.USRMSGTXT_OK_DOCIMG + Environment.NewLine);
                    }
                }
            }
            else
            {
                if (!e.Cancelled) 
                {
                    if (IsResizingFoto)
                    {
                        ResultMessage.Insert(0, Properties.Resources.USRMSGTXT_NONE_FOTO_PROCESSED + Environment.NewLine);
                    }
                    else if (IsResizingImmagini)
                    {
                        ResultMessage.Insert(0, Properties.Resources.USRMSGTXT_NONE_DOCIMG_PROCESSED + Environment.NewLine);
                    }
                }
            }
            
            if (e.Cancelled)
            {
                ResultMessage.Append(Properties.Resources.USRMSGTXT_RESIZEIMAGES_USER_BREAK);
            }

            if (!e.Cancelled && IsResizingFoto)
            {
                if (CHKBOX_ANCHE_DOCIMG_SALVATI.IsChecked == true) 
                {
                    DoResizeDocImg();
                    if (IsResizingImmagini)
                    {
                        return;
                    }
                }
            }
            
            if (HasMessages)
            {
                MessageBox.Show(Messages, ApplicationName, MessageBoxButton.OK, m_bSomeErrors ? MessageBoxImage.Warning : MessageBoxImage.Information);
            }

            DialogResult = true;
        }

        #region Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (HasErrors)
            {
                DialogResult = false;
            }

            if (m_dScalingValue > 0)
            {
                SLIDER_4SCALING.Value = m_dScalingValue;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!IsHosted && ResourseDizSkin != null)
            {
                Application.Current.Resources.MergedDictionaries.RemoveAt(Application.Current.Resources.MergedDictionaries.IndexOf(ResourseDizSkin));
            }

            if (Owner != null)
            {
                Owner.Activate();
            }
        }

        #region Button
        private void BTN_DEFAULT_FOTO_SETTINGS_Click(object sender, RoutedEventArgs e)
        {
            BLL.Instance.OpzQualityLevelFoto.QualityLevelFoto = Properties.Resources.APPSTR_DEFAULT_QLEVEL_FOTO;
            BLL.Instance.OpzFotoResolution.IsChangeResolutionTo1080 = true;
        }

        private void BTN_DEFAULT_DOCIMG_SETTINGS_Click(object sender, RoutedEventArgs e)
        {
            BLL.Instance.OpzQualityLevelDocImg.QualityLevelDocImg = Properties.Resources.APPSTR_DEFAULT_QLEVEL_DOCIMG;
        }

        private void BTN_BREAK_SAVING_IMAGES_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (m_ResizeFotoBgndWrk != null && m_ResizeFotoBgndWrk.IsBusy)
            {
                m_ResizeFotoBgndWrk.CancelAsync();
            }
            if (m_ResizeDocImgBgndWrk != null && m_ResizeDocImgBgndWrk.IsBusy)
            {
                m_ResizeDocImgBgndWrk.CancelAsync();
            }
        }

        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            DataHandler.SaveChangesByEF();

            if (CanResizeSavedFotoDocImg())
            {
                if (CHKBOX_ANCHE_FOTO_SALVATE.IsChecked == true)
                {
                    DoResizeFoto();
                }
                if (IsDoingNothing)
                {
                    if (CHKBOX_ANCHE_DOCIMG_SALVATI.IsChecked == true)
                    {
                        DoResizeDocImg();
                    }
                }
                // While a resize runs, its worker writes the messages and ResizeCompleted shows them.
                if (IsDoingNothing && HasMessages)
                {
                    MessageBox.Show(Messages, ApplicationName, MessageBoxButton.OK, m_bSomeErrors ? MessageBoxImage.Warning : MessageBoxImage.Information);
                    ResultMessage.Clear();
                }
            }
            else
            {
                DialogResult = true; // store info and close the window
            }
        }
        #endregion
        #endregion
    }
}
