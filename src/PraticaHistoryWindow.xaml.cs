using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Configuration;
using System.Reflection;
using UESSE.Common;
using UESSE.Data;
using UESSE.Windows;
using UESSE.Touch.Data;
using UESSE.Touch.Windows;
using UESSE.Common.Sys;
using System.ComponentModel;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Settings;

namespace WandCommonView
{
  /// <summary>
  /// Interaction logic for PraticaHistoryWindow.xaml
  /// </summary>
  public partial class PraticaHistoryWindow : BaseWindow
  {
    private AssemblyName m_AssemblyAppName = null;

    public string ApplicationName { get { string sTemp = string.Empty; if (m_AssemblyAppName != null) { sTemp = m_AssemblyAppName.Name; } return sTemp; } }

    private HandleData m_DataHandler;
    public HandleData DataHandler { get { return m_DataHandler; } set { m_DataHandler = value; } }

    #region Properties
    public bool HasErrors { get; set; }

    // Property per gestire il calcolo del tempo trascorso tra due eventi
    // in base alla selezione fatta sul datagrid WPF

    string m_sTempoTrascorsoTraDueEventi;
    public bool IsValidTempoTrascorso { get { return !TempoTrascorsoTraDueEventi.IsEmpty(); } }
    public string TempoTrascorsoTraDueEventi 
    { 
      get { return m_sTempoTrascorsoTraDueEventi; }
      set 
      { 
        m_sTempoTrascorsoTraDueEventi = value;
        // IsValidTempoTrascorso is derived from this value, so both notifications are raised.
        OnPropertyChanged("TempoTrascorsoTraDueEventi");
        OnPropertyChanged("IsValidTempoTrascorso"); 
      } 
    }

    Commessa m_COMMESSA;
    public Commessa Commessa
    {
      get { return m_COMMESSA; }
      set { m_COMMESSA = value; OnPropertyChanged("Commessa"); }
    }

    public string LastFullPathExportedFile
    { 
      get { return m_sLastFullPathExportedFile; }
      set 
      { 
        m_sLastFullPathExportedFile = value; 
        MNU_APRI_FILE.IsEnabled = LastExportedFileExists;
      }
    }
    public   bool LastExportedFileExists
    {
      // The field starts as string.Empty, so Length is safe before any export.
      get { return LastFullPathExportedFile.Length > 0 && File.Exists(LastFullPathExportedFile); }
    }
    #endregion Properties

    private readonly string PATH_XCEED_USER_SETTINGS = Path.Combine(KnownFolders.GetPath(KnownFolder.LocalAppData), @"UESSE\PraticaHistoryXceedSettings.xml");
    // Percorsi dove salvare i file esportati in CSV o in formato Excel
    // li salvo dentro a : MyDocuments della pratica
    private readonly string PATH_EXPORT_CSV = Path.Combine(KnownFolders.GetPath(KnownFolder.MyDocuments), @"EventiPratica{0}{1}.csv");
    /// <summary>
    /// {0} is an underscore and the plate, or empty when there is no plate. {1} is the numeric
    /// suffix for names already in use.
    /// </summary>
    private readonly string PATH_EXPORT_XLS = Path.Combine(KnownFolders.GetPath(KnownFolder.MyDocuments), @"EventiPratica{0}{1}.xls");
    private string m_sLastFullPathExportedFile = string.Empty;

    /// <summary>
    /// Costruttore utilizzato dal terminale visualizzatore centralizzato, che non ha DataHandler
    /// e quindi dovrà gestire la connection string al database autonomamente
    /// </summary>
    /// <param name="sOltreDbConnString"></param>    
    public PraticaHistoryWindow(string sOltreDbConnString, string sPraCod)
    {
      // Must be set before Init, which reads IsHosted to decide the window border and chrome.
      IsHosted = true;

      // Il richiamo ad Init deve avvenire da una variabile temporanea e non dal DataContext, prima di aver creato la UI
      Commessa COMMESSA = new Commessa(false);
      COMMESSA.PraCod = sPraCod;
      Init(sOltreDbConnString, null, COMMESSA);
    }
    /// <summary>
    /// Costruttore utilizzato quando presente un nuovo DataHandler che detiene la connection string
    /// e la compagnia pump da cui caricare lo schema XML per l'interfaccia stessa.
    /// </summary>
    /// <param name="DataHandler">oggetto gestore dati</param>
    public PraticaHistoryWindow(HandleData DataHandler, Commessa COMMESSA)
    {
      // Il richiamo ad Init deve avvenire da una variabile temporanea e non dal DataContext, prima di aver creato la UI
      Init("", DataHandler, COMMESSA);
    }
    /// <summary>
    /// Metodo comune chiamato sia dal costruttore attraverso il DataHandler ricevuto
    /// sia attraverso la connectionString, creando un DataHandler di errore a una pump fasulla ("10.0")
    /// </summary>
    /// <param name="sOltreDbConnString">la connectionString per accedere alla base dati</param>
    /// <param name="DataHandler">il gestore della connectionString, di business e dei dati</param>
    private bool Init(string sOltreDbConnString, HandleData DataHandler, Commessa COMMESSA)
    {
      // A license failure only records the message and returns false; the rest of the setup still
      // runs.
      bool bResult = true;
      // Setto la license key di xceed DataGrid
      try { Xceed.Wpf.DataGrid.Licenser.LicenseKey = @"XXXXX-XXXXX-XXXXX-XXXX"; }
      catch (System.ComponentModel.LicenseException leEx) { ResultMessage.Append(leEx.Message); bResult = false; }

      // Load Skin Resource
      LoadSkinInAppResources(Assembly.GetExecutingAssembly().ManifestModule.Name);
      // Get Out Parameter sulla chiamata al Main della Classe che detiene il DataHandler
      m_AssemblyAppName = Application.ResourceAssembly.GetName();

      // Creazione DataHandler
      if (DataHandler != null)
      {
        m_DataHandler = DataHandler;
      }
      else
      {
        // Without a DataHandler a new one is built here. It must be assigned to m_DataHandler
        // before SetOltreDbConnString, which reaches it through the DataHandler property.
        m_DataHandler = new HandleData("Oltre3D", "10.0");
        m_DataHandler.DbHandler.CreateAdoNetObjects(false, base.ResultMessage);
        SetOltreDbConnString(sOltreDbConnString);
      }


      Properties.Settings.Default.SettingsLoaded += OnDefaultSettingsLoaded;
      SystemConfigurationUtility.UserSettingsExists();

      // Named elements such as MNU_APRI_FILE exist only after this call, so the
      // LastFullPathExportedFile setter must not run earlier.
      InitializeComponent();
      
      // Via binding l'interfaccia visualizzerà i campi della commessa/testata pratica
      this.Commessa = COMMESSA;
      // Caricamento dei dati della pratica
      LoadData();

      // Commessa must be assigned before LoadData, which passes it to the DataHandler. The
      // DataContext is set only once the history is loaded.
      this.DataContext = this.Commessa;

      // Gestione dell'eventuale hosting a livello applicativo, la finestra avrà i bordi e perderà le ombreggiature
      if (IsHosted)
      {
        base.AllowsTransparency = false;
        base.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
      }

      // Gestione dell'apertura della finestra dei messaggi in presenza di errori e messaggi
      if (HasMessages)
      {
        // Messages are shown once and then cleared, and HasErrors picks a warning icon instead of
        // an information one.
        MessageBox.Show(Messages, ApplicationName, MessageBoxButton.OK, HasErrors ? MessageBoxImage.Warning : MessageBoxImage.Asterisk);
        ResultMessage.Clear();
      }
      return bResult;
    }
    private void SetOltreDbConnString(string strOltreDbConnString)
    {
      // Having the connectionstring from oltre database direcly from the app.config
      DataHandler.DbHandler.SqlConnectionStringFromIni.ConnectionString = strOltreDbConnString;
      DataHandler.DbHandler.SetOltreDbConnString(strOltreDbConnString, DbLogIn.Touch_mode);
    }
    private bool LoadData()
    {
      // The header history is loaded only if the job history loaded, and either failure sets
      // HasErrors.
      HasErrors = !DataHandler.LoadPraticaHistory(Commessa, ResultMessage);

      if (!HasErrors && !DataHandler.LoadHeaderHistoryData(Commessa, ResultMessage))
      {
        HasErrors = true;
      }
      return !HasErrors;
    }
    private void LoadUserSettings()
    {
      StringBuilder loError = new StringBuilder();
      // Errors while reading the grid layout are only logged and never shown to the user.
      this.XCEED_DG_HISTORY.LoadUserSettingsFromXml(PATH_XCEED_USER_SETTINGS, loError);
      if (loError.Length > 0)
      {
        ExceptionsLogManager.WriteLog(loError.ToString());
      }
    }

    private void SaveUserSettings()
    {
      // The window position is bound two-way to these settings, so saving here keeps Top and Left
      // for the next opening.
      Properties.Settings.Default.Save();
      Properties.Settings.Default.Reload();

      StringBuilder loError = new StringBuilder();
      this.XCEED_DG_HISTORY.SaveUserSettingsToXml(PATH_XCEED_USER_SETTINGS, UserSettings.FullSettings, loError);

      if (loError.Length > 0)
      {
        ExceptionsLogManager.WriteLog(loError.ToString());
      }

    }

    #region Event Handlers
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // A failed load sets a false DialogResult, and the grid settings are still loaded
      // afterwards.
      if (HasErrors)
      {
        DialogResult = false;
      }
      LoadUserSettings();
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      SaveUserSettings();
      // The static settings would otherwise keep every closed window alive through this handler.
      Properties.Settings.Default.SettingsLoaded -= OnDefaultSettingsLoaded;

      if (!IsHosted)
      {
        // Se la skin è una risorsa dell'applicazione, la rimuove per liberare risorse
        if (ResourseDizSkin != null)
        {
          // Removes the skin dictionary merged by LoadSkinInAppResources, and only when the window
          // is not hosted.
          Application.Current.Resources.MergedDictionaries.RemoveAt(Application.Current.Resources.MergedDictionaries.IndexOf(ResourseDizSkin));
        }
      }

      // Reset Focus sulla window chiamante
      if (Owner != null)
      {
        Owner.Activate();
      }
    }

    private void OnDefaultSettingsLoaded(object sender, SettingsLoadedEventArgs e)
    {
    }
    #endregion Event Handlers
    private void PRAHSTRY_WND_ContentRendered(object sender, EventArgs e)
    {
      // Top and Left both at -1 mean no saved position, so the window is centred; any other pair
      // keeps the bound position.
      if (Properties.Settings.Default.PraticaHisWndTop == -1 && Properties.Settings.Default.PraticaHisWndLeft == -1)
      {        
        // Centratura iniziale della finestra
        this.CenterOnScreenAsync();
      }



    }

    private void MNU_ESPORTA_CSV_Click(object sender, RoutedEventArgs e)
    {
      // Check se file di destinazione già presente creare un file con suffisso (_x.csv) con x ascendente
      string sTargaFiller = Commessa.Veicolo.Targa.IsEmpty() ? "" : "_";
      // With plate XY the name is EventiPratica_XY.csv, then EventiPratica_XY_1.csv, _2 and so on.
      // With an empty plate it is EventiPratica.csv, then EventiPratica1.csv.
      String sFileToSave = string.Format(this.PATH_EXPORT_CSV, sTargaFiller + Commessa.Veicolo.Targa, string.Empty);
      int iSuffix = 0;
      while (File.Exists(sFileToSave))
      {
        iSuffix++;
        sFileToSave = string.Format(this.PATH_EXPORT_CSV, sTargaFiller + Commessa.Veicolo.Targa + sTargaFiller, iSuffix);
      }

      // Solo le colonne visibili
      this.XCEED_DG_HISTORY.ExportToCsv(sFileToSave);
      MessageBox.Show(WandCommonView.Properties.Resources.USRMSGTXT_FATTO, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
      // Set after the export so that File.Exists in the setter sees the new file and enables
      // MNU_APRI_FILE.
      LastFullPathExportedFile = sFileToSave;
      // Reopens the export menu so the file or folder can be opened at once.
      BTN_ESPORTA.ContextMenu.IsOpen = true;
    }

    private void MNU_ESPORTA_XLS_Click(object sender, RoutedEventArgs e)
    {
      // Check se file di destinazione già presente creare un file con suffisso (_x.xls) con x ascendente
      string sTargaFiller = Commessa.Veicolo.Targa.IsEmpty() ? "" : "_";
      // Same naming as the CSV export, with the .xls extension.
      String sFileToSave = string.Format(this.PATH_EXPORT_XLS, sTargaFiller + Commessa.Veicolo.Targa, string.Empty);
      int iSuffix = 0;
      while (File.Exists(sFileToSave))
      {
        iSuffix++;
        sFileToSave = string.Format(this.PATH_EXPORT_XLS, sTargaFiller + Commessa.Veicolo.Targa + sTargaFiller, iSuffix);
      }

      // Solo le colonne visibili
      this.XCEED_DG_HISTORY.ExportToExcel(sFileToSave);
      MessageBox.Show(WandCommonView.Properties.Resources.USRMSGTXT_FATTO, ApplicationName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
      LastFullPathExportedFile = sFileToSave;
      BTN_ESPORTA.ContextMenu.IsOpen = true;
    }

    private void MNU_APRI_FOLDER_Click(object sender, RoutedEventArgs e)
    {
      Process.Start("explorer.exe", KnownFolders.GetPath(KnownFolder.MyDocuments));
    }

    private void MNU_APRI_FILE_Click(object sender, RoutedEventArgs e)
    {
      // The file is checked again because it may have been moved or deleted after the export.
      if (BTN_ESPORTA.DataContext != null && LastExportedFileExists)
      {
        // Passing a file path to explorer.exe opens the file with its associated application.
        Process.Start("explorer.exe", Path.GetFullPath(LastFullPathExportedFile));
      }
    }

    // Nel momento in cui cambio selezione dell'indice della griglia vado a calcolare il tempo trascorso tra le righe
    // selezionate risalendo ore minuti e secondi. Dato che ho Solo e Sempre 2 righe selezionate uso la selectedItems
    int iSelectedCount = 0;
    // Gestione per limitare a sole 2 righe la selezione
    private void XCEED_DG_HISTORY_SelectionChanging(object sender, DataGridSelectionChangingEventArgs e)
    {
      if (e.SelectionInfos != null)
      {
        int iCountBefore = iSelectedCount;
        foreach (var SelectionInfo in e.SelectionInfos)
        {
          // The count lives across events and changes only by these deltas, starting from zero.
          iSelectedCount += SelectionInfo.AddedItems.Count;
          iSelectedCount -= SelectionInfo.RemovedItems.Count;

          // se la selezione aumenta oltre 2 items la annullo
          if (iSelectedCount > 2)
          {
            // Example: with 1 row selected, adding three gives 4; the change is cancelled and
            // the count goes back to the 1 row that stays selected.
            iSelectedCount = iCountBefore;
            e.Cancel = true;
            break;
          }
        }
      }
    }
    private void XCEED_DG_HISTORY_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
    {
      DataGridControl dg = sender as DataGridControl;
      // Without a selection the handler returns and leaves the last elapsed time on screen.
      if (dg?.SelectedItem == null) { return; }

      // Gestione per limitare a sole 2 righe la selezione
      if (iSelectedCount != 2) { TempoTrascorsoTraDueEventi = string.Empty; return; }

      // gettone una property in cui salvare come stringa il tempo trascorso tra due eventi datagrid
      string sAlfa = (dg.SelectedItems[0] as System.Data.DataRowView)["DataEvento"]?.ToString();
      string sBeta = (dg.SelectedItems[1] as System.Data.DataRowView)["DataEvento"]?.ToString();

      // These values are overwritten by TryParse. If either parse fails,
      // TempoTrascorsoTraDueEventi keeps its previous value.
      DateTime dtAlfa = DateTime.Now;
      DateTime dtBeta = DateTime.Now;
      if (DateTime.TryParse(sAlfa, out dtAlfa) && DateTime.TryParse(sBeta, out dtBeta))
      {
        // The sign follows the order of SelectedItems, so it is negative when the row at index 1
        // is earlier. Example: 10:00:00 and 11:30:15 give 01:30:15.
        TimeSpan t = dtBeta - dtAlfa;
        TempoTrascorsoTraDueEventi = t.ToBlankWhenZeroString();

      }

    }


  }
}
