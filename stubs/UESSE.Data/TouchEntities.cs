// Stand-in for the maker's UESSE.Touch.Data entities: pratiche, photos, document images,
// spare-part order lines and their search filter.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using UESSE.Data;
using UESSE.Media.Imaging;

namespace UESSE.Touch.Data
{
    public class TouchItemBase : ItemBase
    {
    }

    public class Reparto : TouchItemBase
    {
        public int RepCod { get; set; }
    }

    public class Veicolo : ItemBase
    {
        private string m_sTarga = string.Empty;

        public string Targa
        {
            get { return m_sTarga; }
            set { m_sTarga = value ?? string.Empty; OnPropertyChanged("Targa"); }
        }
    }

    /// <summary>Who holds the locks found by the last lock attempt.</summary>
    public class LockInfos : Collection<string>
    {
        public string GetLockInfoText()
        {
            return string.Join(Environment.NewLine, this);
        }
    }

    public class Commessa : ItemBase
    {
        private string m_sPraCod = string.Empty;
        private DataView m_History;

        public Commessa(bool bIsNew)
        {
            IsNew = bIsNew;
        }

        [Browsable(false)]
        public bool IsNew { get; private set; }

        public string PraCod
        {
            get { return m_sPraCod; }
            set { m_sPraCod = value ?? string.Empty; OnPropertyChanged("PraCod"); }
        }

        public string Cliente { get; set; } = string.Empty;
        public string StatoPratica { get; set; } = string.Empty;
        public DateTime? DataEntrata { get; set; }
        public DateTime? DataPrevistaConsegna { get; set; }
        public string Lavorazione { get; set; } = string.Empty;

        [Browsable(false)]
        public Veicolo Veicolo { get; } = new Veicolo();

        public string Targa { get { return Veicolo.Targa; } }
        public string DescrizioneVeicolo { get { return Veicolo.ItemDescr; } }

        [Browsable(false)]
        public Fotografie Fotografie { get; } = new Fotografie();

        [Browsable(false)]
        public bool HaFotografie
        {
            get { return Fotografie.Count > 0; }
            set { OnPropertyChanged("HaFotografie"); }
        }

        [Browsable(false)]
        public LockInfos LockInfos { get; } = new LockInfos();

        public void ResetInfoLocks()
        {
            LockInfos.Clear();
        }

        [Browsable(false)]
        public VociOrdiniRicambi VociOrdiniRicambi { get; } = new VociOrdiniRicambi();

        /// <summary>The pratica's events, one row each with a DataEvento column.</summary>
        [Browsable(false)]
        public DataView History
        {
            get { return m_History; }
            set { m_History = value; OnPropertyChanged("History"); }
        }

        public override string ToString()
        {
            return Veicolo.Targa.Length > 0 ? PraCod + " - " + Veicolo.Targa : PraCod;
        }
    }

    public class Commesse : ObservableCollection<Commessa>
    {
    }

    public class Fotografia : ImageData
    {
        private string m_sDescrizione = string.Empty;

        public Fotografia()
        {
        }

        /// <summary>A new photo of a pratica from an acquired image.</summary>
        public Fotografia(ImageData image)
        {
            ImageSource = image.ImageSource;
            ImageThumbnail = image.ImageThumbnail;
            ItemDescr = image.ItemDescr;
            Descrizione = image.ItemDescr;
            WIAItemID = image.WIAItemID;
            IsLoadedFromFileSystem = image.IsLoadedFromFileSystem;
            FullItemName = image.FullItemName;
            IsItemSelezionato = image.IsItemSelezionato;
            NomeOriginale = image.FullItemName.Length > 0 ? Path.GetFileName(image.FullItemName) : image.ItemDescr;
            DateTimeTaken = image.IsLoadedFromFileSystem && File.Exists(image.FullItemName) ? File.GetLastWriteTime(image.FullItemName) : DateTime.Now;
            IsNew = true;
            IsItemDeletable = true;
        }

        public long FotoCod { get; set; }
        public string PraCod { get; set; } = string.Empty;
        public DateTime DateTimeTaken { get; set; }
        public string NomeOriginale { get; set; } = string.Empty;

        public string Descrizione
        {
            get { return m_sDescrizione; }
            set { m_sDescrizione = value ?? string.Empty; OnPropertyChanged("Descrizione"); }
        }

        public bool IsNew { get; set; }
        public bool IsModified { get; set; }
        public bool IsSaved { get; set; }
        public bool IsItemDeletable { get; set; }

        /// <summary>The stored (encoded) photo.</summary>
        public byte[] Foto { get; set; }

        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }

        /// <summary>The photos larger than iMaxSizeOk bytes, by code.</summary>
        public static string GetFotoCodsToResizeCmd(int iMaxSizeOk, bool bDbHasFILESTREAMColumns)
        {
            return "SELECT FotoCod, PraCod FROM Fotografie WHERE length(" + FotoColumn(bDbHasFILESTREAMColumns) + ") > " + iMaxSizeOk.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ORDER BY FotoCod";
        }

        /// <summary>The stored photo of the code bound to @FotoCod.</summary>
        public string GetFotoDataLoadCmd(bool bDbHasFILESTREAMColumns)
        {
            return "SELECT " + FotoColumn(bDbHasFILESTREAMColumns) + " FROM Fotografie WHERE FotoCod = @FotoCod";
        }

        private static string FotoColumn(bool bDbHasFILESTREAMColumns)
        {
            return bDbHasFILESTREAMColumns ? "FotoStream" : "Foto";
        }

        public void DisposeImageData(bool bAlsoThumbnail)
        {
            ImageSource = null;
            if (bAlsoThumbnail)
            {
                ImageThumbnail = null;
            }
        }
    }

    public class Fotografie : ObservableCollection<Fotografia>
    {
        public string GetNextDefaultFotoDescr()
        {
            return "Foto " + Count.ToString();
        }
    }

    /// <summary>An image attached to a pratica's documents.</summary>
    public class Immagine : ItemBase
    {
        public long DocImgCod { get; set; }
        public byte[] DocImmagine { get; set; }
        public BitmapSource ImageSource { get; set; }

        public static string GetDocImgCodsToResizeCmd(int iMaxSizeOk)
        {
            return "SELECT DocImgCod FROM DocImmagini WHERE length(DocImmagine) > " + iMaxSizeOk.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ORDER BY DocImgCod";
        }

        /// <summary>The stored image of the code bound to @DocImgCod.</summary>
        public string GetDocImgDataLoadCmd()
        {
            return "SELECT DocImmagine FROM DocImmagini WHERE DocImgCod = @DocImgCod";
        }
    }

    public class VoceOrdineRicambi : ItemBase
    {
        private bool m_bIsRicevuto;
        private bool m_bIsAnnullato;

        public long VoceCod { get; set; }
        public string PraCod { get; set; } = string.Empty;

        public bool IsRicevuto
        {
            get { return m_bIsRicevuto; }
            set
            {
                if (m_bIsRicevuto != value)
                {
                    m_bIsRicevuto = value;
                    IsModified = true;
                    OnPropertyChanged("IsRicevuto");
                }
            }
        }

        public bool IsAnnullato
        {
            get { return m_bIsAnnullato; }
            set
            {
                if (m_bIsAnnullato != value)
                {
                    m_bIsAnnullato = value;
                    IsModified = true;
                    OnPropertyChanged("IsAnnullato");
                }
            }
        }

        public string CodiceCostruttore { get; set; } = string.Empty;
        public string Descrizione { get; set; } = string.Empty;
        public double Quantita { get; set; }
        public decimal Prezzo { get; set; }
        public double ScontoPerc { get; set; }

        public decimal PrezzoScontato
        {
            get { return Math.Round(Prezzo * (decimal)(1 - ScontoPerc / 100), 2); }
        }

        public long NumeroOrdineRicambi { get; set; }
        public DateTime? DataOrdineRicambi { get; set; }
        public DateTime? DataPrevistaConsegnaRicambio { get; set; }
        public DateTime? DataEffettivaConsegnaRicambio { get; set; }
        public string StatoOrdineRicambiAsString { get; set; } = string.Empty;
        public string FornitoreOrdineRicambi { get; set; } = string.Empty;

        public bool IsNew { get; set; }
        public bool IsModified { get; set; }
    }

    public class VociOrdiniRicambi : ObservableCollection<VoceOrdineRicambi>
    {
        public bool HasVociNewOrModified()
        {
            return this.Any(v => v.IsNew || v.IsModified);
        }
    }

    /// <summary>Filters a view of order lines by the text of the two search boxes as they change.</summary>
    public class VoceOrdineRicambiFilter
    {
        public delegate void FiltroApplicatoCallBack();

        private readonly ICollectionView m_View;
        private readonly TextBox m_TboxCodCostr;
        private readonly TextBox m_TboxDescr;
        private readonly FiltroApplicatoCallBack m_CallBack;

        public VoceOrdineRicambiFilter(ICollectionView view, TextBox tboxCodCostr, TextBox tboxDescr, FiltroApplicatoCallBack callBack)
        {
            m_View = view;
            m_TboxCodCostr = tboxCodCostr;
            m_TboxDescr = tboxDescr;
            m_CallBack = callBack;
            m_TboxCodCostr.TextChanged += (s, e) => Applica();
            m_TboxDescr.TextChanged += (s, e) => Applica();
        }

        private void Applica()
        {
            m_View.Filter = item => Contiene(((VoceOrdineRicambi)item).CodiceCostruttore, m_TboxCodCostr.Text)
                                    && Contiene(((VoceOrdineRicambi)item).Descrizione, m_TboxDescr.Text);
            m_CallBack?.Invoke();
        }

        private static bool Contiene(string sValue, string sSearched)
        {
            return sValue.IndexOf(sSearched.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
