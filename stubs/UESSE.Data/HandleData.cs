// Stand-in for the maker's data layer (UESSE.Touch.Data.HandleData): loads and saves the
// pratiche, photos, document images, options, history and spare-part orders in the SQLite file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using Microsoft.Data.Sqlite;
using UESSE.Media.Imaging;

namespace UESSE.Touch.Data
{
    public enum LoadTypes
    {
        Pratiche,
        Lavorazioni
    }

    public class HandleData
    {
        public const string DATE_FORMAT = "yyyy-MM-dd";
        public const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public HandleData(string sProgramma, string sVersione)
        {
            Programma = sProgramma;
            Versione = sVersione;
            DbHandler = new DbHandler();
            BLL.Instance.HandleData = this;
        }

        public string Programma { get; private set; }
        public string Versione { get; private set; }
        public DbHandler DbHandler { get; private set; }
        public FiltriLavorazioni FiltriLavorazioni { get; set; } = new FiltriLavorazioni();
        public int MaxRowLoadedResultSetInternalFixed { get { return 500; } }

        public Fotografie FotoAcquisite { get; private set; }
        public ObservableCollection<TouchItemBase> StatiPratica { get; private set; }
        public ObservableCollection<TouchItemBase> StatiLavorazione { get; private set; }
        public ObservableCollection<TouchItemBase> StatiLavorazioneVeicolo { get; private set; }
        public ObservableCollection<Reparto> Reparti { get; private set; }

        public void InitWandEntities()
        {
            FotoAcquisite = new Fotografie();
            StatiPratica = new ObservableCollection<TouchItemBase>();
            StatiLavorazione = new ObservableCollection<TouchItemBase>();
            StatiLavorazioneVeicolo = new ObservableCollection<TouchItemBase>();
            Reparti = new ObservableCollection<Reparto>();
        }

        /// <summary>The state lists of pratiche, lavorazioni and vehicle lavorazioni.</summary>
        public bool LoadStatiPratica(StringBuilder sbMsg)
        {
            StatiPratica.Clear();
            StatiLavorazione.Clear();
            StatiLavorazioneVeicolo.Clear();
            return DbHandler.Execute(sbMsg, tran =>
            {
                DbHandler.ReadEach(DbHandler.Command(tran, "SELECT Tipo, Descrizione FROM Stati ORDER BY Descrizione"), reader =>
                {
                    var stato = new TouchItemBase { ItemDescr = reader.GetString(1) };
                    string sTipo = reader.GetString(0);
                    (sTipo == "Pratica" ? StatiPratica : sTipo == "Lavorazione" ? StatiLavorazione : StatiLavorazioneVeicolo).Add(stato);
                });
            });
        }

        public bool LoadReparti(StringBuilder sbMsg, bool bIncludeEmpty)
        {
            Reparti.Clear();
            if (bIncludeEmpty)
            {
                Reparti.Add(new Reparto());
            }
            return DbHandler.Execute(sbMsg, tran =>
            {
                DbHandler.ReadEach(DbHandler.Command(tran, "SELECT RepCod, Descrizione FROM Reparti ORDER BY Descrizione"), reader =>
                {
                    Reparti.Add(new Reparto { RepCod = reader.GetInt32(0), ItemDescr = reader.GetString(1) });
                });
            });
        }

        /// <summary>The photo options, into BLL.Instance; an option never saved keeps its default.</summary>
        public bool LoadOpzioniFoto(StringBuilder sbMsg)
        {
            var values = new Dictionary<string, string>();
            bool bOk = DbHandler.Execute(sbMsg, tran =>
            {
                DbHandler.ReadEach(DbHandler.Command(tran, "SELECT Nome, Valore FROM Opzioni"), reader =>
                {
                    values[reader.GetString(0)] = reader.GetString(1);
                });
            });
            if (bOk)
            {
                BLL.Instance.SetOpzioni(values);
            }
            return bOk;
        }

        public bool SaveChangesByEF()
        {
            return DbHandler.Execute(new StringBuilder(), tran =>
            {
                foreach (KeyValuePair<string, string> opzione in BLL.Instance.GetOpzioni())
                {
                    DbHandler.Command(tran, "INSERT OR REPLACE INTO Opzioni(Nome, Valore) VALUES (@n, @v)", "@n", opzione.Key, "@v", opzione.Value).ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Pratiche, or lavorazioni, into commesse (cleared first unless bAppend): at most iMaxRows
        /// after the first iSkipRows, only of reparto iRepCod when it is positive, with the saved
        /// FiltriLavorazioni applied when bApplicaFiltri. iRowCount is the number that match,
        /// iRowLoaded the number loaded. With bLoadFoto the photos of each are loaded too.
        /// </summary>
        public bool Load(LoadTypes loadType, int iSkipRows, int iRepCod, Commesse commesse, bool bAppend, bool bApplicaFiltri, int iMaxRows,
                         out int iRowCount, out int iRowLoaded, StringBuilder sbMsg, bool bLoadFoto)
        {
            var praticaConds = new List<string>();
            var lavConds = new List<string>();
            var parameters = new List<object> { "@skip", iSkipRows, "@max", iMaxRows };
            if (iRepCod > 0)
            {
                lavConds.Add("l.RepCod = @rep");
                parameters.AddRange(new object[] { "@rep", iRepCod });
            }
            if (bApplicaFiltri)
            {
                FiltriLavorazioni f = FiltriLavorazioni;
                AddCondition(praticaConds, parameters, f.VeicoloDescr.Length > 0, "p.DescrVeicolo LIKE @veic", "@veic", "%" + f.VeicoloDescr + "%");
                AddCondition(praticaConds, parameters, f.Targa.Length > 0, "p.Targa LIKE @targa", "@targa", "%" + f.Targa + "%");
                AddCondition(praticaConds, parameters, f.ClienteNominativo.Length > 0, "p.Cliente LIKE @cli", "@cli", "%" + f.ClienteNominativo + "%");
                AddCondition(praticaConds, parameters, f.StatiPraticaSelectedString.Length > 0, "p.StatoPratica = @statoPra", "@statoPra", f.StatiPraticaSelectedString);
                AddCondition(praticaConds, parameters, f.IsFiltroDataEntrataOn, "date(p.DataEntrata) BETWEEN @daEnt AND @aEnt", "@daEnt", f.DaDataEntrata.ToString(DATE_FORMAT));
                AddCondition(praticaConds, parameters, f.IsFiltroDataEntrataOn, null, "@aEnt", f.ADataEntrata.ToString(DATE_FORMAT));
                AddCondition(praticaConds, parameters, f.IsFiltroDataPrevistaConsegnaOn, "date(p.DataPrevistaConsegna) BETWEEN @daCons AND @aCons", "@daCons", f.DaDataPrevistaConsegna.ToString(DATE_FORMAT));
                AddCondition(praticaConds, parameters, f.IsFiltroDataPrevistaConsegnaOn, null, "@aCons", f.ADataPrevistaConsegna.ToString(DATE_FORMAT));
                AddCondition(lavConds, parameters, f.StatiLavorazioneSelectedString.Length > 0, "l.StatoLavorazione = @statoLav", "@statoLav", f.StatiLavorazioneSelectedString);
                AddCondition(lavConds, parameters, f.StatiLavorazioneVeicSelectedString.Length > 0, "l.StatoLavorazioneVeicolo = @statoLavVei", "@statoLavVei", f.StatiLavorazioneVeicSelectedString);
                AddCondition(lavConds, parameters, f.RepartiSelectedCod > 0, "l.RepCod = @repSel", "@repSel", f.RepartiSelectedCod);
            }

            string sSql;
            if (loadType == LoadTypes.Pratiche)
            {
                if (lavConds.Count > 0)
                {
                    praticaConds.Add("EXISTS (SELECT 1 FROM Lavorazioni l WHERE l.PraCod = p.PraCod AND " + string.Join(" AND ", lavConds) + ")");
                }
                sSql = "SELECT p.*, '' AS Lavorazione FROM Pratiche p";
            }
            else
            {
                praticaConds.AddRange(lavConds);
                sSql = "SELECT p.*, l.Descrizione AS Lavorazione FROM Lavorazioni l JOIN Pratiche p ON p.PraCod = l.PraCod";
            }
            if (praticaConds.Count > 0)
            {
                sSql += " WHERE " + string.Join(" AND ", praticaConds);
            }

            if (!bAppend)
            {
                commesse.Clear();
            }
            int iCount = 0, iLoaded = 0;
            bool bOk = DbHandler.Execute(sbMsg, tran =>
            {
                iCount = Convert.ToInt32(DbHandler.Command(tran, "SELECT COUNT(*) FROM (" + sSql + ")", parameters.ToArray()).ExecuteScalar());
                DbHandler.ReadEach(DbHandler.Command(tran, sSql + " ORDER BY p.DataEntrata DESC, p.PraCod LIMIT @max OFFSET @skip", parameters.ToArray()), reader =>
                {
                    var commessa = new Commessa(false);
                    ReadCommessa(reader, commessa);
                    commessa.Lavorazione = reader.GetString(reader.GetOrdinal("Lavorazione"));
                    if (bLoadFoto)
                    {
                        BLL.Instance.ReadFotografie(tran, commessa.PraCod, false, commessa.Fotografie.Add);
                    }
                    commesse.Add(commessa);
                    iLoaded++;
                });
            });
            iRowCount = iCount;
            iRowLoaded = iLoaded;
            return bOk;
        }

        private static void AddCondition(List<string> conds, List<object> parameters, bool bOn, string sCond, string sName, object value)
        {
            if (bOn)
            {
                if (sCond != null)
                {
                    conds.Add(sCond);
                }
                parameters.Add(sName);
                parameters.Add(value);
            }
        }

        private static void ReadCommessa(SqliteDataReader reader, Commessa commessa)
        {
            commessa.PraCod = reader.GetString(reader.GetOrdinal("PraCod"));
            commessa.Veicolo.Targa = reader.GetString(reader.GetOrdinal("Targa"));
            commessa.Veicolo.ItemDescr = reader.GetString(reader.GetOrdinal("DescrVeicolo"));
            commessa.Cliente = reader.GetString(reader.GetOrdinal("Cliente"));
            commessa.StatoPratica = reader.GetString(reader.GetOrdinal("StatoPratica"));
            commessa.DataEntrata = ReadDate(reader, "DataEntrata");
            commessa.DataPrevistaConsegna = ReadDate(reader, "DataPrevistaConsegna");
        }

        public static DateTime? ReadDate(SqliteDataReader reader, string sColumn)
        {
            int i = reader.GetOrdinal(sColumn);
            return reader.IsDBNull(i) ? (DateTime?)null : DateTime.Parse(reader.GetString(i), CultureInfo.InvariantCulture);
        }

        private static object DateValue(DateTime? dt)
        {
            return dt.HasValue ? dt.Value.ToString(DATE_FORMAT) : null;
        }

        /// <summary>
        /// Stores the pratica's new photos, and the modified (rotated) ones again, as JPEG under the
        /// photo options; then marks them saved and no longer new or modified.
        /// </summary>
        public bool SaveFoto(Commessa commessa, StringBuilder sbMsg)
        {
            var saved = new List<Fotografia>();
            bool bOk = DbHandler.Execute(sbMsg, tran =>
            {
                foreach (Fotografia foto in commessa.Fotografie)
                {
                    if (!foto.IsNew && !foto.IsModified)
                    {
                        continue;
                    }
                    BitmapSource image = foto.ImageSource ?? ImageManager.CreateBitmapSource(foto.Foto);
                    if (BLL.Instance.OpzFotoResolution.IsChangeResolutionTo1080)
                    {
                        image = ImageManager.GetResizedBitmap(image, WandModel.Opzione.FOTO_RESOLUTION_1080);
                    }
                    foto.Foto = ImageManager.EncodeJpeg(image, BLL.Instance.OpzQualityLevelFoto.GetQualityLevelFoto());
                    foto.PixelWidth = image.PixelWidth;
                    foto.PixelHeight = image.PixelHeight;
                    foto.PraCod = commessa.PraCod;
                    if (foto.IsNew)
                    {
                        foto.FotoCod = (long)DbHandler.Command(tran,
                            "INSERT INTO Fotografie(PraCod, Descrizione, NomeOriginale, DataScatto, Larghezza, Altezza, Foto) VALUES (@p, @d, @n, @dt, @w, @h, @f); SELECT last_insert_rowid();",
                            "@p", foto.PraCod, "@d", foto.Descrizione, "@n", foto.NomeOriginale, "@dt", foto.DateTimeTaken.ToString(DATETIME_FORMAT),
                            "@w", foto.PixelWidth, "@h", foto.PixelHeight, "@f", foto.Foto).ExecuteScalar();
                    }
                    else
                    {
                        DbHandler.Command(tran, "UPDATE Fotografie SET Descrizione = @d, Larghezza = @w, Altezza = @h, Foto = @f WHERE FotoCod = @c",
                            "@d", foto.Descrizione, "@w", foto.PixelWidth, "@h", foto.PixelHeight, "@f", foto.Foto, "@c", foto.FotoCod).ExecuteNonQuery();
                    }
                    saved.Add(foto);
                }
            });
            if (bOk)
            {
                foreach (Fotografia foto in saved)
                {
                    foto.IsSaved = true;
                    foto.IsNew = false;
                    foto.IsModified = false;
                }
            }
            return bOk;
        }

        /// <summary>The photos that cmd selects (by code, then pratica), into fotografie.</summary>
        public bool LoadFotografie(Fotografie fotografie, string sCmd, StringBuilder sbMsg, int iTimeout)
        {
            fotografie.Clear();
            return ReadRows(sCmd, iTimeout, sbMsg, reader =>
                fotografie.Add(new Fotografia { FotoCod = reader.GetInt64(0), PraCod = reader.FieldCount > 1 ? reader.GetString(1) : string.Empty }));
        }

        /// <summary>The stored photo that cmd reads for foto's code, decoded (with its thumbnail when bCreateThumbnail).</summary>
        public bool LoadFotografia(Fotografia foto, string sCmd, StringBuilder sbMsg, bool bCreateThumbnail)
        {
            byte[] bytes = ReadBlob(sCmd, "@FotoCod", foto.FotoCod, sbMsg);
            if (bytes == null)
            {
                return false;
            }
            foto.Foto = bytes;
            BitmapSource image = ImageManager.CreateBitmapSource(bytes);
            foto.ImageSource = image;
            foto.PixelWidth = image.PixelWidth;
            foto.PixelHeight = image.PixelHeight;
            if (bCreateThumbnail)
            {
                foto.ImageThumbnail = ImageManager.GetResizedBitmap(image, 128);
            }
            return true;
        }

        public bool UpdateFoto(Fotografia foto, StringBuilder sbMsg)
        {
            BitmapFrame frame = BitmapFrame.Create(new MemoryStream(foto.Foto), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            return DbHandler.Execute(sbMsg, tran => DbHandler.Command(tran, "UPDATE Fotografie SET Foto = @f, Larghezza = @w, Altezza = @h WHERE FotoCod = @c",
                "@f", foto.Foto, "@w", frame.PixelWidth, "@h", frame.PixelHeight, "@c", foto.FotoCod).ExecuteNonQuery());
        }

        /// <summary>The document images that cmd selects, by code, into immagini.</summary>
        public bool LoadDocsImmagine(ObservableCollection<Immagine> immagini, string sCmd, StringBuilder sbMsg, int iTimeout)
        {
            immagini.Clear();
            return ReadRows(sCmd, iTimeout, sbMsg, reader => immagini.Add(new Immagine { DocImgCod = reader.GetInt64(0) }));
        }

        /// <summary>Runs a caller's command with the given timeout, handing on each row it reads.</summary>
        private bool ReadRows(string sCmd, int iTimeout, StringBuilder sbMsg, Action<SqliteDataReader> readRow)
        {
            return DbHandler.Execute(sbMsg, tran =>
            {
                var cmd = DbHandler.Command(tran, sCmd);
                cmd.CommandTimeout = iTimeout;
                DbHandler.ReadEach(cmd, readRow);
            });
        }

        /// <summary>The stored image that cmd reads for immagine's code, decoded over its bytes.</summary>
        public bool LoadDocImmagine(Immagine immagine, string sCmd, StringBuilder sbMsg, bool bFreezeImage)
        {
            byte[] bytes = ReadBlob(sCmd, "@DocImgCod", immagine.DocImgCod, sbMsg);
            if (bytes == null)
            {
                return false;
            }
            immagine.DocImmagine = bytes;
            immagine.ImageSource = ImageManager.CreateBitmapSource(bytes, bFreezeImage);
            return true;
        }

        public bool UpdateDocImmagine(Immagine immagine, StringBuilder sbMsg)
        {
            return DbHandler.Execute(sbMsg, tran => DbHandler.Command(tran, "UPDATE DocImmagini SET DocImmagine = @i WHERE DocImgCod = @c",
                "@i", immagine.DocImmagine, "@c", immagine.DocImgCod).ExecuteNonQuery());
        }

        private byte[] ReadBlob(string sCmd, string sParam, long lCod, StringBuilder sbMsg)
        {
            byte[] bytes = null;
            bool bOk = DbHandler.Execute(sbMsg, tran => bytes = DbHandler.Command(tran, sCmd, sParam, lCod).ExecuteScalar() as byte[]);
            if (bOk && bytes == null)
            {
                sbMsg.AppendLine("Immagine " + lCod.ToString() + " non trovata");
            }
            return bOk ? bytes : null;
        }

        /// <summary>The pratica's events, oldest first, as rows with DataEvento, Evento and Operatore.</summary>
        public bool LoadPraticaHistory(Commessa commessa, StringBuilder sbMsg)
        {
            var table = new DataTable("EventiPratica");
            table.Columns.Add("DataEvento", typeof(DateTime));
            table.Columns.Add("Evento", typeof(string));
            table.Columns.Add("Operatore", typeof(string));
            bool bOk = DbHandler.Execute(sbMsg, tran =>
            {
                DbHandler.ReadEach(DbHandler.Command(tran, "SELECT DataEvento, Evento, Operatore FROM EventiPratica WHERE PraCod = @p ORDER BY DataEvento", "@p", commessa.PraCod), reader =>
                {
                    table.Rows.Add(ReadDate(reader, "DataEvento"), reader.GetString(1), reader.GetString(2));
                });
            });
            commessa.History = table.DefaultView;
            return bOk;
        }

        /// <summary>The pratica's header (vehicle, customer, state, dates); false when there is no such pratica.</summary>
        public bool LoadHeaderHistoryData(Commessa commessa, StringBuilder sbMsg)
        {
            bool bFound = false;
            bool bOk = DbHandler.Execute(sbMsg, tran =>
            {
                using (var reader = DbHandler.Command(tran, "SELECT * FROM Pratiche WHERE PraCod = @p", "@p", commessa.PraCod).ExecuteReader())
                {
                    if (bFound = reader.Read())
                    {
                        ReadCommessa(reader, commessa);
                    }
                }
            });
            if (bOk && !bFound)
            {
                sbMsg.AppendLine("Pratica " + commessa.PraCod + " non trovata");
            }
            return bOk && bFound;
        }

        /// <summary>The spare-part order lines of the pratica, with their orders' data.</summary>
        public bool LoadVociOrdiniRicambi(Commessa commessa, StringBuilder sbMsg)
        {
            commessa.VociOrdiniRicambi.Clear();
            return DbHandler.Execute(sbMsg, tran =>
            {
                DbHandler.ReadEach(DbHandler.Command(tran, "SELECT v.*, o.PraCod, o.DataOrdine, o.Fornitore, o.Stato FROM VociOrdiniRicambi v " +
                                                           "JOIN OrdiniRicambi o ON o.NumeroOrdine = v.NumeroOrdine WHERE o.PraCod = @p ORDER BY v.VoceCod",
                                                           "@p", commessa.PraCod), reader =>
                {
                    var voce = new VoceOrdineRicambi
                    {
                        VoceCod = reader.GetInt64(reader.GetOrdinal("VoceCod")),
                        PraCod = reader.GetString(reader.GetOrdinal("PraCod")),
                        NumeroOrdineRicambi = reader.GetInt64(reader.GetOrdinal("NumeroOrdine")),
                        CodiceCostruttore = reader.GetString(reader.GetOrdinal("CodiceCostruttore")),
                        Descrizione = reader.GetString(reader.GetOrdinal("Descrizione")),
                        Quantita = reader.GetDouble(reader.GetOrdinal("Quantita")),
                        Prezzo = reader.GetDecimal(reader.GetOrdinal("Prezzo")),
                        ScontoPerc = reader.GetDouble(reader.GetOrdinal("ScontoPerc")),
                        DataOrdineRicambi = ReadDate(reader, "DataOrdine"),
                        DataPrevistaConsegnaRicambio = ReadDate(reader, "DataPrevistaConsegna"),
                        DataEffettivaConsegnaRicambio = ReadDate(reader, "DataEffettivaConsegna"),
                        StatoOrdineRicambiAsString = reader.GetString(reader.GetOrdinal("Stato")),
                        FornitoreOrdineRicambi = reader.GetString(reader.GetOrdinal("Fornitore")),
                        IsRicevuto = reader.GetBoolean(reader.GetOrdinal("Ricevuto")),
                        IsAnnullato = reader.GetBoolean(reader.GetOrdinal("Annullato"))
                    };
                    voce.IsModified = false;
                    commessa.VociOrdiniRicambi.Add(voce);
                });
            });
        }

        /// <summary>Inserts the new lines and updates the modified ones; then they are neither.</summary>
        public bool UpdateVociOrdiniRicambi(VociOrdiniRicambi voci, StringBuilder sbMsg)
        {
            bool bOk = DbHandler.Execute(sbMsg, tran =>
            {
                foreach (VoceOrdineRicambi v in voci)
                {
                    var values = new object[] { "@n", v.NumeroOrdineRicambi, "@cc", v.CodiceCostruttore, "@d", v.Descrizione, "@q", v.Quantita, "@p", v.Prezzo,
                                                "@s", v.ScontoPerc, "@dp", DateValue(v.DataPrevistaConsegnaRicambio), "@de", DateValue(v.DataEffettivaConsegnaRicambio),
                                                "@r", v.IsRicevuto, "@a", v.IsAnnullato, "@c", v.VoceCod };
                    if (v.IsNew)
                    {
                        v.VoceCod = (long)DbHandler.Command(tran, "INSERT INTO VociOrdiniRicambi(NumeroOrdine, CodiceCostruttore, Descrizione, Quantita, Prezzo, ScontoPerc, " +
                            "DataPrevistaConsegna, DataEffettivaConsegna, Ricevuto, Annullato) VALUES (@n, @cc, @d, @q, @p, @s, @dp, @de, @r, @a); SELECT last_insert_rowid();", values).ExecuteScalar();
                    }
                    else if (v.IsModified)
                    {
                        DbHandler.Command(tran, "UPDATE VociOrdiniRicambi SET NumeroOrdine = @n, CodiceCostruttore = @cc, Descrizione = @d, Quantita = @q, Prezzo = @p, ScontoPerc = @s, " +
                            "DataPrevistaConsegna = @dp, DataEffettivaConsegna = @de, Ricevuto = @r, Annullato = @a WHERE VoceCod = @c", values).ExecuteNonQuery();
                    }
                }
            });
            if (bOk)
            {
                foreach (VoceOrdineRicambi v in voci)
                {
                    v.IsNew = v.IsModified = false;
                }
            }
            return bOk;
        }

        /// <summary>Brings the totals of the orders of the line's pratica up to date with their (not cancelled) lines.</summary>
        public bool UpdateFittizioOrdini(VoceOrdineRicambi voce, StringBuilder sbMsg)
        {
            return DbHandler.Execute(sbMsg, tran => DbHandler.Command(tran, "UPDATE OrdiniRicambi SET Totale = (SELECT COALESCE(SUM(v.Quantita * v.Prezzo * (1 - v.ScontoPerc / 100)), 0) " +
                "FROM VociOrdiniRicambi v WHERE v.NumeroOrdine = OrdiniRicambi.NumeroOrdine AND v.Annullato = 0) WHERE PraCod = @p", "@p", voce.PraCod).ExecuteNonQuery());
        }
    }
}
