// Stand-in for the maker's business layer (UESSE.Touch.Data.BLL): database info, pratica locks,
// photo loading and the photo options, over the SQLite data layer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using UESSE.Data;
using UESSE.Media.Imaging;

namespace UESSE.Touch.Data
{
    public class DbInfo
    {
        public string DbName { get; set; } = string.Empty;
        public bool DbHasFILESTREAMColumns { get; set; }
    }

    public class OpzStatoSavAutom : ItemBase
    {
        private bool? m_bIsStatoSavAutomEnabled = false;
        public bool? IsStatoSavAutomEnabled { get { return m_bIsStatoSavAutomEnabled; } set { m_bIsStatoSavAutomEnabled = value; OnPropertyChanged("IsStatoSavAutomEnabled"); } }
    }

    public class OpzFotoResolution : ItemBase
    {
        private bool m_bIsChangeResolutionTo1080 = true;

        public bool IsChangeResolutionTo1080
        {
            get { return m_bIsChangeResolutionTo1080; }
            set { m_bIsChangeResolutionTo1080 = value; OnPropertyChanged("IsChangeResolutionTo1080"); OnPropertyChanged("IsKeepOriginalFotoResolution"); }
        }

        public bool IsKeepOriginalFotoResolution
        {
            get { return !IsChangeResolutionTo1080; }
            set { IsChangeResolutionTo1080 = !value; }
        }

        /// <summary>The long side photos are brought to: 1080, or 0 (as taken) unless b1080WhenOriginal.</summary>
        public int GetFotoResolution(bool b1080WhenOriginal)
        {
            return IsChangeResolutionTo1080 || b1080WhenOriginal ? WandModel.Opzione.FOTO_RESOLUTION_1080 : 0;
        }
    }

    /// <summary>A JPEG quality level (1-100), set from any text holding the number, such as "Jpeg(qualita = 80%)".</summary>
    public class OpzQualityLevel : ItemBase
    {
        private int m_iQualityLevel = 80;

        protected string Text
        {
            get { return m_iQualityLevel.ToString(CultureInfo.InvariantCulture); }
            set
            {
                Match match = Regex.Match(value ?? string.Empty, @"\d+");
                if (match.Success)
                {
                    m_iQualityLevel = Math.Max(1, Math.Min(100, int.Parse(match.Value, CultureInfo.InvariantCulture)));
                }
            }
        }

        protected int Level { get { return m_iQualityLevel; } }
    }

    public class OpzQualityLevelFoto : OpzQualityLevel
    {
        public string QualityLevelFoto { get { return Text; } set { Text = value; OnPropertyChanged("QualityLevelFoto"); } }
        public int GetQualityLevelFoto() { return Level; }
    }

    public class OpzQualityLevelDocImg : OpzQualityLevel
    {
        public string QualityLevelDocImg { get { return Text; } set { Text = value; OnPropertyChanged("QualityLevelDocImg"); } }
        public int GetQualityLevelDocImg() { return Level; }
    }

    public sealed class BLL
    {
        public static BLL Instance { get; } = new BLL();

        private BLL()
        {
        }

        /// <summary>The data layer of the last HandleData created.</summary>
        public HandleData HandleData { get; set; }

        public DbInfo CurrentDbInfo { get; private set; } = new DbInfo();
        public OpzStatoSavAutom OpzStatoSavAutom { get; } = new OpzStatoSavAutom();
        public OpzFotoResolution OpzFotoResolution { get; } = new OpzFotoResolution();
        public OpzQualityLevelFoto OpzQualityLevelFoto { get; } = new OpzQualityLevelFoto();
        public OpzQualityLevelDocImg OpzQualityLevelDocImg { get; } = new OpzQualityLevelDocImg();

        /// <summary>The station that takes locks: this machine and user.</summary>
        public static string Postazione
        {
            get { return Environment.MachineName + "\\" + Environment.UserName; }
        }

        /// <summary>Reads the database's name and layout; false while no connection string is set.</summary>
        public bool LoadCurrentDatabaseInfo()
        {
            if (HandleData == null || HandleData.DbHandler.GetOltreDbConnectionString().Length == 0)
            {
                return false;
            }
            var info = new DbInfo { DbName = HandleData.DbHandler.GetOltreDbName() };
            bool bOk = HandleData.DbHandler.Execute(new StringBuilder(), tran =>
                info.DbHasFILESTREAMColumns = Convert.ToInt64(DbHandler.Command(tran, "SELECT COUNT(*) FROM pragma_table_info('Fotografie') WHERE name = 'FotoStream'").ExecuteScalar()) > 0);
            CurrentDbInfo = info;
            return bOk;
        }

        /// <summary>
        /// True when the pratica is now locked for this station (sPostazione, or this machine and
        /// user); false, with commessa.LockInfos telling who holds it, when another station does;
        /// null when the lock cannot be taken.
        /// </summary>
        public bool? LockPratica(Commessa commessa, string sPostazione)
        {
            string sMe = sPostazione ?? Postazione;
            string sHolder = null, sSince = null;
            var sbMsg = new StringBuilder();
            bool bOk = HandleData.DbHandler.Execute(sbMsg, tran =>
            {
                DbHandler.Command(tran, "INSERT OR IGNORE INTO Locks(PraCod, Postazione, DataLock) VALUES (@p, @s, @d)",
                    "@p", commessa.PraCod, "@s", sMe, "@d", DateTime.Now.ToString(HandleData.DATETIME_FORMAT)).ExecuteNonQuery();
                using (var reader = DbHandler.Command(tran, "SELECT Postazione, DataLock FROM Locks WHERE PraCod = @p", "@p", commessa.PraCod).ExecuteReader())
                {
                    reader.Read();
                    sHolder = reader.GetString(0);
                    sSince = reader.GetString(1);
                }
            });
            if (!bOk)
            {
                return null;
            }
            if (sHolder != sMe)
            {
                commessa.LockInfos.Add(sHolder + " (" + sSince + ")");
                return false;
            }
            return true;
        }

        public bool Unlock(Commessa commessa)
        {
            return HandleData.DbHandler.Execute(new StringBuilder(), tran =>
                DbHandler.Command(tran, "DELETE FROM Locks WHERE PraCod = @p AND Postazione = @s", "@p", commessa.PraCod, "@s", Postazione).ExecuteNonQuery());
        }

        /// <summary>The pratica's stored photos, with their thumbnails (and full images when bLoadImageSource), into commessa.Fotografie.</summary>
        public async Task<bool> LoadFotoAsync(Commessa commessa, StringBuilder sbMsg, bool bLoadImageSource)
        {
            commessa.Fotografie.Clear();
            var fotografie = new List<Fotografia>();
            bool bOk = await Task.Run(() => HandleData.DbHandler.Execute(sbMsg, tran => ReadFotografie(tran, commessa.PraCod, bLoadImageSource, fotografie.Add)));
            foreach (Fotografia foto in fotografie)
            {
                commessa.Fotografie.Add(foto);
            }
            commessa.HaFotografie = commessa.Fotografie.Count > 0;
            return bOk;
        }

        internal void ReadFotografie(SqliteTransaction tran, string sPraCod, bool bLoadImageSource, Action<Fotografia> add)
        {
            DbHandler.ReadEach(DbHandler.Command(tran, "SELECT FotoCod, Descrizione, NomeOriginale, DataScatto, Larghezza, Altezza, Foto FROM Fotografie WHERE PraCod = @p ORDER BY FotoCod",
                                                 "@p", sPraCod), reader =>
            {
                var foto = new Fotografia
                {
                    FotoCod = reader.GetInt64(0),
                    PraCod = sPraCod,
                    Descrizione = reader.GetString(1),
                    NomeOriginale = reader.GetString(2),
                    DateTimeTaken = HandleData.ReadDate(reader, "DataScatto") ?? DateTime.MinValue,
                    PixelWidth = reader.GetInt32(4),
                    PixelHeight = reader.GetInt32(5),
                    Foto = (byte[])reader.GetValue(6),
                    IsItemDeletable = true
                };
                foto.ItemDescr = foto.Descrizione;
                var image = ImageManager.CreateBitmapSource(foto.Foto);
                foto.ImageThumbnail = ImageManager.GetResizedBitmap(image, 128);
                if (bLoadImageSource)
                {
                    foto.ImageSource = image;
                }
                add(foto);
            });
        }

        internal void SetOpzioni(Dictionary<string, string> values)
        {
            string sValue;
            if (values.TryGetValue("StatoSavAutom", out sValue)) { OpzStatoSavAutom.IsStatoSavAutomEnabled = sValue == "1"; }
            if (values.TryGetValue("FotoResolution1080", out sValue)) { OpzFotoResolution.IsChangeResolutionTo1080 = sValue == "1"; }
            if (values.TryGetValue("QualityLevelFoto", out sValue)) { OpzQualityLevelFoto.QualityLevelFoto = sValue; }
            if (values.TryGetValue("QualityLevelDocImg", out sValue)) { OpzQualityLevelDocImg.QualityLevelDocImg = sValue; }
        }

        internal Dictionary<string, string> GetOpzioni()
        {
            return new Dictionary<string, string>
            {
                { "StatoSavAutom", OpzStatoSavAutom.IsStatoSavAutomEnabled == true ? "1" : "0" },
                { "FotoResolution1080", OpzFotoResolution.IsChangeResolutionTo1080 ? "1" : "0" },
                { "QualityLevelFoto", OpzQualityLevelFoto.QualityLevelFoto },
                { "QualityLevelDocImg", OpzQualityLevelDocImg.QualityLevelDocImg }
            };
        }
    }
}
