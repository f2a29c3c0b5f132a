// Stand-in for the maker's UESSE.Touch.Data settings: each kept in its own XML file under the
// user's local application data.
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using UESSE.Common;

namespace UESSE.Touch.Data
{
    /// <summary>Load, save and change tracking shared by the settings classes.</summary>
    public abstract class TouchSettings<T> : INotifyPropertyChanged where T : TouchSettings<T>, new()
    {
        private string m_sFileName = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>True after a load or a save, false after any change.</summary>
        [XmlIgnore]
        public bool StateSaved { get; private set; }

        /// <summary>The settings in sFileName; the defaults when there is no such file or it cannot be read.</summary>
        public static T LoadState(string sFileName, StringBuilder sbMsg)
        {
            T settings = new T();
            try
            {
                if (File.Exists(sFileName))
                {
                    using (var stream = File.OpenRead(sFileName))
                    {
                        settings = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
            {
                sbMsg.AppendLine(sFileName + ": " + (ex.InnerException ?? ex).Message);
                settings = new T();
            }
            settings.m_sFileName = sFileName;
            settings.StateSaved = true;
            return settings;
        }

        public bool SaveState(StringBuilder sbMsg)
        {
            try
            {
                using (var stream = File.Create(m_sFileName))
                {
                    new XmlSerializer(typeof(T)).Serialize(stream, this);
                }
                StateSaved = true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                sbMsg.AppendLine(m_sFileName + ": " + ex.Message);
            }
            return StateSaved;
        }

        /// <summary>Back to the defaults; saved only by SaveState.</summary>
        public abstract void Init();

        protected void Set<TValue>(ref TValue field, TValue value, [CallerMemberName] string sName = null)
        {
            field = value;
            StateSaved = false;
            OnPropertyChanged(sName);
        }

        protected void OnPropertyChanged(string sName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(sName));
        }
    }

    public class ImportFotoSettings : TouchSettings<ImportFotoSettings>
    {
        private bool m_bIsEnabledDeleteFotoOrig;

        public ImportFotoSettings() { Init(); }

        public bool IsEnabledDeleteFotoOrig { get { return m_bIsEnabledDeleteFotoOrig; } set { Set(ref m_bIsEnabledDeleteFotoOrig, value); } }

        public override void Init()
        {
            IsEnabledDeleteFotoOrig = false;
        }
    }

    public class CloudSettings : TouchSettings<CloudSettings>
    {
        private bool m_bIsEnabledImportFromCloud;
        private bool m_bIsEnabledAutoLoad;
        private string m_sCloudFolder;
        private string m_sFileWatcherFilter;
        private int m_iFileWatcherFilterSelectedIndex;

        public CloudSettings() { Init(); }

        public bool IsEnabledImportFromCloud { get { return m_bIsEnabledImportFromCloud; } set { Set(ref m_bIsEnabledImportFromCloud, value); } }
        public bool IsEnabledAutoLoadImagesFromCloudFolder { get { return m_bIsEnabledAutoLoad; } set { Set(ref m_bIsEnabledAutoLoad, value); } }
        public string CloudFolder { get { return m_sCloudFolder; } set { Set(ref m_sCloudFolder, value ?? string.Empty); } }
        public string FileWatcherFilter { get { return m_sFileWatcherFilter; } set { Set(ref m_sFileWatcherFilter, value); } }
        public int FileWatcherFilterSelectedIndex { get { return m_iFileWatcherFilterSelectedIndex; } set { Set(ref m_iFileWatcherFilterSelectedIndex, value); } }

        public override void Init()
        {
            IsEnabledImportFromCloud = false;
            IsEnabledAutoLoadImagesFromCloudFolder = false;
            CloudFolder = string.Empty;
            FileWatcherFilter = "*.jpg";
            FileWatcherFilterSelectedIndex = 0;
        }
    }

    public class WebCamSettings : TouchSettings<WebCamSettings>
    {
        private int m_iCameraDeviceSelectedIndex;
        private int m_iCameraResolutionSelectedIndex;
        private bool m_bEffettiSonoriON;
        private bool m_bIsEnabledImportFromWebcamApp;
        private string m_sWebcamAppFolder;
        private string m_sWebcamAppLaunchCommand;
        private string m_sWebcamAppLaunchCommandArgs;
        private string m_sFileWatcherFilter;
        private int m_iFileWatcherFilterSelectedIndex;

        public WebCamSettings() { Init(); }

        public int CameraDeviceSelectedIndex { get { return m_iCameraDeviceSelectedIndex; } set { Set(ref m_iCameraDeviceSelectedIndex, value); } }
        public int CameraResolutionSelectedIndex { get { return m_iCameraResolutionSelectedIndex; } set { Set(ref m_iCameraResolutionSelectedIndex, value); } }
        public bool EffettiSonoriON { get { return m_bEffettiSonoriON; } set { Set(ref m_bEffettiSonoriON, value); } }
        public bool IsEnabledImportFromWebcamApp { get { return m_bIsEnabledImportFromWebcamApp; } set { Set(ref m_bIsEnabledImportFromWebcamApp, value); } }
        public string WebcamAppFolder { get { return m_sWebcamAppFolder; } set { Set(ref m_sWebcamAppFolder, value ?? string.Empty); } }
        public string WebcamAppLaunchCommand { get { return m_sWebcamAppLaunchCommand; } set { Set(ref m_sWebcamAppLaunchCommand, value ?? string.Empty); } }
        public string WebcamAppLaunchCommandArgs { get { return m_sWebcamAppLaunchCommandArgs; } set { Set(ref m_sWebcamAppLaunchCommandArgs, value ?? string.Empty); } }
        public string FileWatcherFilter { get { return m_sFileWatcherFilter; } set { Set(ref m_sFileWatcherFilter, value); } }
        public int FileWatcherFilterSelectedIndex { get { return m_iFileWatcherFilterSelectedIndex; } set { Set(ref m_iFileWatcherFilterSelectedIndex, value); } }

        public override void Init()
        {
            CameraDeviceSelectedIndex = 0;
            CameraResolutionSelectedIndex = 0;
            EffettiSonoriON = true;
            IsEnabledImportFromWebcamApp = false;
            WebcamAppFolder = string.Empty;
            WebcamAppLaunchCommand = string.Empty;
            WebcamAppLaunchCommandArgs = string.Empty;
            FileWatcherFilter = "*.jpg";
            FileWatcherFilterSelectedIndex = 0;
        }
    }

    /// <summary>The filters of the pratiche/lavorazioni list, as the filter popup edits them.</summary>
    public class FiltriLavorazioni : TouchSettings<FiltriLavorazioni>
    {
        private string m_sVeicoloDescr, m_sTarga, m_sClienteNominativo;
        private string m_sStatiPratica, m_sStatiLavorazione, m_sStatiLavorazioneVeic, m_sReparti;
        private int m_iRepartiSelectedCod;
        private bool m_bIsFiltroDataEntrataOn, m_bIsFiltroDataPrevistaConsegnaOn;
        private DateTime m_dtDaDataEntrata, m_dtADataEntrata, m_dtDaDataPrevistaConsegna, m_dtADataPrevistaConsegna;
        private PresetDataEntrata m_PresetDataEntrata;
        private PresetDataConsegna m_PresetDataConsegna;

        public enum PresetDataEntrata { Scegli, Oggi, Ultimi2Giorni, QuestaSettimana, MeseCorrente, UltimoMese }
        public enum PresetDataConsegna { Scegli, Oggi, Entro2Giorni, Entro1Settimana, Entro2Settimane }

        public FiltriLavorazioni() { Init(); }

        public string VeicoloDescr { get { return m_sVeicoloDescr; } set { Set(ref m_sVeicoloDescr, value ?? string.Empty); } }
        public string Targa { get { return m_sTarga; } set { Set(ref m_sTarga, value ?? string.Empty); } }
        public string ClienteNominativo { get { return m_sClienteNominativo; } set { Set(ref m_sClienteNominativo, value ?? string.Empty); } }
        public string StatiPraticaSelectedString { get { return m_sStatiPratica; } set { Set(ref m_sStatiPratica, value ?? string.Empty); } }
        public string StatiLavorazioneSelectedString { get { return m_sStatiLavorazione; } set { Set(ref m_sStatiLavorazione, value ?? string.Empty); } }
        public string StatiLavorazioneVeicSelectedString { get { return m_sStatiLavorazioneVeic; } set { Set(ref m_sStatiLavorazioneVeic, value ?? string.Empty); } }
        public string RepartiSelectedString { get { return m_sReparti; } set { Set(ref m_sReparti, value ?? string.Empty); } }
        public int RepartiSelectedCod { get { return m_iRepartiSelectedCod; } set { Set(ref m_iRepartiSelectedCod, value); } }

        public bool IsFiltroDataEntrataOn { get { return m_bIsFiltroDataEntrataOn; } set { Set(ref m_bIsFiltroDataEntrataOn, value); } }
        public DateTime DaDataEntrata { get { return m_dtDaDataEntrata; } set { Set(ref m_dtDaDataEntrata, value); } }
        public DateTime ADataEntrata { get { return m_dtADataEntrata; } set { Set(ref m_dtADataEntrata, value); } }
        public bool IsFiltroDataPrevistaConsegnaOn { get { return m_bIsFiltroDataPrevistaConsegnaOn; } set { Set(ref m_bIsFiltroDataPrevistaConsegnaOn, value); } }
        public DateTime DaDataPrevistaConsegna { get { return m_dtDaDataPrevistaConsegna; } set { Set(ref m_dtDaDataPrevistaConsegna, value); } }
        public DateTime ADataPrevistaConsegna { get { return m_dtADataPrevistaConsegna; } set { Set(ref m_dtADataPrevistaConsegna, value); } }

        /// <summary>Choosing a preset sets the entry date range it names.</summary>
        public PresetDataEntrata DataEntrataPreset
        {
            get { return m_PresetDataEntrata; }
            set
            {
                Set(ref m_PresetDataEntrata, value);
                foreach (string sName in Enum.GetNames(typeof(PresetDataEntrata)))
                {
                    OnPropertyChanged("IsDataEntrata" + sName);
                }
                DateTime oggi = DateTime.Today;
                switch (value)
                {
                    case PresetDataEntrata.Oggi: DaDataEntrata = oggi; ADataEntrata = oggi; break;
                    case PresetDataEntrata.Ultimi2Giorni: DaDataEntrata = oggi.AddDays(-1); ADataEntrata = oggi; break;
                    case PresetDataEntrata.QuestaSettimana: DaDataEntrata = oggi.AddDays(-(((int)oggi.DayOfWeek + 6) % 7)); ADataEntrata = oggi; break;
                    case PresetDataEntrata.MeseCorrente: DaDataEntrata = new DateTime(oggi.Year, oggi.Month, 1); ADataEntrata = oggi; break;
                    case PresetDataEntrata.UltimoMese: DaDataEntrata = oggi.AddMonths(-1); ADataEntrata = oggi; break;
                }
            }
        }

        /// <summary>Choosing a preset sets the delivery date range it names.</summary>
        public PresetDataConsegna DataPrevistaConsegnaPreset
        {
            get { return m_PresetDataConsegna; }
            set
            {
                Set(ref m_PresetDataConsegna, value);
                foreach (string sName in Enum.GetNames(typeof(PresetDataConsegna)))
                {
                    OnPropertyChanged("IsDataConsegna" + sName);
                }
                DateTime oggi = DateTime.Today;
                int[] entroGiorni = { 0, 0, 2, 7, 14 };
                if (value != PresetDataConsegna.Scegli)
                {
                    DaDataPrevistaConsegna = oggi;
                    ADataPrevistaConsegna = oggi.AddDays(entroGiorni[(int)value]);
                }
            }
        }

        // The preset radio buttons: each is checked while its preset is chosen, and chooses it.
        [XmlIgnore] public bool IsDataEntrataScegli { get { return DataEntrataPreset == PresetDataEntrata.Scegli; } set { if (value) { DataEntrataPreset = PresetDataEntrata.Scegli; } } }
        [XmlIgnore] public bool IsDataEntrataOggi { get { return DataEntrataPreset == PresetDataEntrata.Oggi; } set { if (value) { DataEntrataPreset = PresetDataEntrata.Oggi; } } }
        [XmlIgnore] public bool IsDataEntrataUltimi2Giorni { get { return DataEntrataPreset == PresetDataEntrata.Ultimi2Giorni; } set { if (value) { DataEntrataPreset = PresetDataEntrata.Ultimi2Giorni; } } }
        [XmlIgnore] public bool IsDataEntrataQuestaSettimana { get { return DataEntrataPreset == PresetDataEntrata.QuestaSettimana; } set { if (value) { DataEntrataPreset = PresetDataEntrata.QuestaSettimana; } } }
        [XmlIgnore] public bool IsDataEntrataMeseCorrente { get { return DataEntrataPreset == PresetDataEntrata.MeseCorrente; } set { if (value) { DataEntrataPreset = PresetDataEntrata.MeseCorrente; } } }
        [XmlIgnore] public bool IsDataEntrataUltimoMese { get { return DataEntrataPreset == PresetDataEntrata.UltimoMese; } set { if (value) { DataEntrataPreset = PresetDataEntrata.UltimoMese; } } }
        [XmlIgnore] public bool IsDataConsegnaScegli { get { return DataPrevistaConsegnaPreset == PresetDataConsegna.Scegli; } set { if (value) { DataPrevistaConsegnaPreset = PresetDataConsegna.Scegli; } } }
        [XmlIgnore] public bool IsDataConsegnaOggi { get { return DataPrevistaConsegnaPreset == PresetDataConsegna.Oggi; } set { if (value) { DataPrevistaConsegnaPreset = PresetDataConsegna.Oggi; } } }
        [XmlIgnore] public bool IsDataConsegnaEntro2Giorni { get { return DataPrevistaConsegnaPreset == PresetDataConsegna.Entro2Giorni; } set { if (value) { DataPrevistaConsegnaPreset = PresetDataConsegna.Entro2Giorni; } } }
        [XmlIgnore] public bool IsDataConsegnaEntro1Settimana { get { return DataPrevistaConsegnaPreset == PresetDataConsegna.Entro1Settimana; } set { if (value) { DataPrevistaConsegnaPreset = PresetDataConsegna.Entro1Settimana; } } }
        [XmlIgnore] public bool IsDataConsegnaEntro2Settimane { get { return DataPrevistaConsegnaPreset == PresetDataConsegna.Entro2Settimane; } set { if (value) { DataPrevistaConsegnaPreset = PresetDataConsegna.Entro2Settimane; } } }

        /// <summary>One line telling the filters in force, for the popup's summary.</summary>
        [XmlIgnore]
        public string DescrizioneFiltri
        {
            get
            {
                var sb = new StringBuilder();
                Append(sb, "Veicolo", VeicoloDescr);
                Append(sb, "Targa", Targa);
                Append(sb, "Cliente", ClienteNominativo);
                Append(sb, "Stato pratica", StatiPraticaSelectedString);
                Append(sb, "Stato lavorazione", StatiLavorazioneSelectedString);
                Append(sb, "Stato lav. veicolo", StatiLavorazioneVeicSelectedString);
                Append(sb, "Reparto", RepartiSelectedString);
                if (IsFiltroDataEntrataOn)
                {
                    Append(sb, "Entrata", DaDataEntrata.ToShortDateString() + "-" + ADataEntrata.ToShortDateString());
                }
                if (IsFiltroDataPrevistaConsegnaOn)
                {
                    Append(sb, "Consegna", DaDataPrevistaConsegna.ToShortDateString() + "-" + ADataPrevistaConsegna.ToShortDateString());
                }
                return sb.ToString();
            }
        }

        private static void Append(StringBuilder sb, string sName, string sValue)
        {
            if (sValue.Length > 0)
            {
                sb.Append(sb.Length > 0 ? "; " : "").Append(sName).Append(": ").Append(sValue);
            }
        }

        public override void Init()
        {
            VeicoloDescr = Targa = ClienteNominativo = string.Empty;
            StatiPraticaSelectedString = StatiLavorazioneSelectedString = StatiLavorazioneVeicSelectedString = RepartiSelectedString = string.Empty;
            RepartiSelectedCod = 0;
            IsFiltroDataEntrataOn = IsFiltroDataPrevistaConsegnaOn = false;
            DataEntrataPreset = PresetDataEntrata.UltimoMese;
            DataPrevistaConsegnaPreset = PresetDataConsegna.Entro2Settimane;
            OnPropertyChanged("DescrizioneFiltri");
        }
    }
}

namespace UESSE.Touch.Data.Utility
{
    public static class DateTimeExtensions
    {
        /// <summary>Compares the dates alone, times aside.</summary>
        public static int CompareShortDateTo(this DateTime dt, DateTime other)
        {
            return dt.Date.CompareTo(other.Date);
        }
    }

    public static class FileNamesUtility
    {
        public static string GetWebCamSettingsDataFileName(StringBuilder sbMsg) { return GetFileName("WebCamSettings.xml", sbMsg); }
        public static string GetCloudSettingsDataFileName(StringBuilder sbMsg) { return GetFileName("CloudSettings.xml", sbMsg); }
        public static string GetImportFotoSettingsDataFileName(StringBuilder sbMsg) { return GetFileName("ImportFotoSettings.xml", sbMsg); }
        public static string GetFiltriLavorazioniDataFileName(StringBuilder sbMsg) { return GetFileName("FiltriLavorazioni.xml", sbMsg); }

        /// <summary>The file's path in the UESSE folder of the local application data, created when missing.</summary>
        private static string GetFileName(string sName, StringBuilder sbMsg)
        {
            string sFolder = Path.Combine(KnownFolders.GetPath(KnownFolder.LocalAppData), "UESSE");
            try
            {
                Directory.CreateDirectory(sFolder);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                sbMsg.AppendLine(ex.Message);
            }
            return Path.Combine(sFolder, sName);
        }
    }
}
