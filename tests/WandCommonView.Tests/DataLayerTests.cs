/*
 * Runs the data layer against a real SQLite file, in the order the windows call it. For each test,
 * the constructor makes the host's setup calls on HandleData and points it at a new temp file. The
 * test then opens the connection, seeds rows through Sql and drives HandleData, DbHandler or the
 * BLL.Instance singleton, which works on the connection HandleData opened. Dispose closes that
 * connection, empties the SQLite pool and deletes the file. BLL.Instance is static, so the state a
 * test leaves in it carries over to the tests that run after.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using UESSE.Touch.Data;
using Xunit;

namespace WandCommonView.Tests
{
    /// <summary>The data layer as the windows call it, on a new SQLite file each test.</summary>
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// The Guid in the name (N format: 32 hex digits, no hyphens) gives every test its own
        /// file, because xUnit builds a new instance of the class for each test.
        /// </summary>
        private readonly string m_sDbFile = Path.Combine(Path.GetTempPath(), "wand-" + Guid.NewGuid().ToString("N") + ".db");
        /// <summary>
        /// Collects the data layer's messages; the asserts pass it as their failure text, so a
        /// failing call shows why it failed.
        /// </summary>
        private readonly StringBuilder m_sbMsg = new StringBuilder();
        private readonly HandleData m_HandleData;

        public DataLayerTests()
        {
            // The host's calls, as FotoManagerWindow and OrdineRicambiWindow make them.
            m_HandleData = new HandleData("Oltre3D", "10.0");
            m_HandleData.DbHandler.CreateAdoNetObjects(false, m_sbMsg);
            m_HandleData.InitWandEntities();
            string sConn = "Data Source=" + m_sDbFile;
            m_HandleData.DbHandler.SqlConnectionStringFromIni.ConnectionString = sConn;
            m_HandleData.DbHandler.SetOltreDbConnString(sConn, DbLogIn.SqlServer);
        }

        public void Dispose()
        {
            // Order matters: the connection is closed first, then ClearAllPools drops
            // Microsoft.Data.Sqlite's pooled connections, which would otherwise keep the file open
            // and make File.Delete fail on Windows.
            m_HandleData.DbHandler.CloseOltreDbConn(true);
            SqliteConnection.ClearAllPools();
            File.Delete(m_sDbFile);
        }

        private void Sql(string sSql)
        {
            // Runs sSql, which may hold several statements separated by semicolons, inside the
            // transaction Execute hands over, and fails the test with the collected messages when
            // Execute returns false.
            Assert.True(m_HandleData.DbHandler.Execute(m_sbMsg, tran => DbHandler.Command(tran, sSql).ExecuteNonQuery()), m_sbMsg.ToString());
        }

        [Fact]
        public void HostConnectionCallsCreateTheSchemaAndPreloadTheFilterLists()
        {
            // No table is created before this open, so the Stati and Reparti inserts below can
            // only succeed because opening the file builds the schema.
            Assert.True(m_HandleData.DbHandler.TryOpenOltreDbConn("", m_sbMsg), m_sbMsg.ToString());
            // Each Stati kind (Pratica, Lavorazione, LavorazioneVeicolo) ends up in its own list,
            // so each Single() below proves that its row landed in exactly one list.
            Sql("INSERT INTO Stati VALUES ('Pratica', 'Aperta'), ('Lavorazione', 'In corso'), ('LavorazioneVeicolo', 'In officina'); INSERT INTO Reparti VALUES (1, 'Carrozzeria')");
            Assert.True(m_HandleData.LoadStatiPratica(m_sbMsg) && m_HandleData.LoadReparti(m_sbMsg, false) && m_HandleData.LoadOpzioniFoto(m_sbMsg), m_sbMsg.ToString());
            Assert.Equal("Aperta", m_HandleData.StatiPratica.Single().ItemDescr);
            Assert.Equal("In corso", m_HandleData.StatiLavorazione.Single().ItemDescr);
            Assert.Equal("In officina", m_HandleData.StatiLavorazioneVeicolo.Single().ItemDescr);
            Assert.Equal(1, m_HandleData.Reparti.Single().RepCod);
        }

        [Fact]
        public void AConnectionStringThatCannotOpenIsToldAndReturnsFalse()
        {
            // The temp file's path is used as a folder here, so x.db's folder does not exist and
            // SQLite cannot create the database; the open must fail and leave a message.
            m_HandleData.DbHandler.SetOltreDbConnString("Data Source=" + Path.Combine(m_sDbFile, "missing", "x.db"), DbLogIn.SqlServer);
            Assert.False(m_HandleData.DbHandler.TryOpenOltreDbConn("", m_sbMsg));
            Assert.NotEqual(0, m_sbMsg.Length);
            // With the open failed, a load returns false rather than throwing.
            Assert.False(m_HandleData.LoadStatiPratica(new StringBuilder()));

            var sbNone = new StringBuilder();
            // An empty connection string is refused in the same way. Its message goes into the new
            // sbNone, so it cannot be left over from the failure above.
            m_HandleData.DbHandler.SetOltreDbConnString("", DbLogIn.SqlServer);
            Assert.False(m_HandleData.LoadOpzioniFoto(sbNone));
            Assert.NotEqual(0, sbNone.Length);
        }

        [Fact]
        public void LoadAppliesTheSavedFiltersAndTellsTheTotalCountThenTheRowsLoaded()
        {
            m_HandleData.DbHandler.TryOpenOltreDbConn("", m_sbMsg);
            // P1 and P2 match all three filters set below: P3 is dropped for its Chiusa state and
            // P4 for cliente Bianchi. P2 also has a lavorazione in reparto 2, but its reparto 1
            // row keeps it in.
            Sql("INSERT INTO Reparti VALUES (1, 'Carrozzeria'), (2, 'Meccanica');" +
                "INSERT INTO Pratiche(PraCod, Targa, Cliente, StatoPratica, DataEntrata) VALUES ('P1', 'AB123CD', 'Rossi', 'Aperta', '2026-12-01')," +
                " ('P2', 'EF456GH', 'Rossi', 'Aperta', '2026-12-02'), ('P3', 'IL789MN', 'Rossi', 'Chiusa', '2026-12-03'), ('P4', 'OP000QR', 'Bianchi', 'Aperta', '2026-12-04');" +
                "INSERT INTO Lavorazioni(PraCod, RepCod, StatoLavorazione) VALUES ('P1', 1, 'In corso'), ('P2', 1, 'In corso'), ('P2', 2, 'Finita'), ('P4', 1, 'In corso')");
            FiltriLavorazioni filtri = m_HandleData.FiltriLavorazioni;
            // "ross" matches "Rossi", so the cliente filter matches part of the name, whatever the
            // case.
            filtri.ClienteNominativo = "ross";
            filtri.StatiPraticaSelectedString = "Aperta";
            filtri.RepartiSelectedCod = 1;
            var commesse = new Commesse();
            int iRowCount, iRowLoaded;

            // The seventh argument, 1, caps the rows loaded: iRowCount gives all 2 matches, while
            // iRowLoaded and commesse hold one. That one is P2, so P2 comes ahead of P1 in the
            // load order.
            Assert.True(m_HandleData.Load(LoadTypes.Pratiche, 0, 0, commesse, false, true, 1, out iRowCount, out iRowLoaded, m_sbMsg, false), m_sbMsg.ToString());
            Assert.Equal(2, iRowCount);
            Assert.Equal(1, iRowLoaded);
            Assert.Equal("P2", commesse.Single().PraCod);

            // All four Lavorazioni rows come back even though the cliente, stato and reparto
            // filters are still set; this call passes false where the Pratiche loads pass true.
            Assert.True(m_HandleData.Load(LoadTypes.Lavorazioni, 0, 0, commesse, false, false, 100, out iRowCount, out iRowLoaded, m_sbMsg, false));
            Assert.Equal(4, iRowLoaded);

            // The same filters plus a range within the first day, 00:00 to 23:00. P1 entered on
            // that day and P2 on the next, so only P1 remains.
            filtri.IsFiltroDataEntrataOn = true;
            filtri.DaDataEntrata = new DateTime(2026, 12, 1);
            filtri.ADataEntrata = new DateTime(2026, 12, 1, 23, 0, 0);
            Assert.True(m_HandleData.Load(LoadTypes.Pratiche, 0, 0, commesse, false, true, 100, out iRowCount, out iRowLoaded, m_sbMsg, false));
            // Single() also proves that Load replaces what commesse held rather than adding to the
            // earlier rows; the Targa is copied from the Pratiche row into Veicolo.
            Assert.Equal("P1", commesse.Single().PraCod);
            Assert.Equal("AB123CD", commesse.Single().Veicolo.Targa);
        }

        [Fact]
        public void APraticaLockedByAnotherStationIsRefusedWithItsHolderAndFreedByItsUnlock()
        {
            m_HandleData.DbHandler.TryOpenOltreDbConn("", m_sbMsg);
            var commessa = new Commessa(false) { PraCod = "P1" };
            // The lock held by ALTRA-POSTAZIONE makes the request with null return false, and
            // fills commessa.LockInfos so the holder can be named.
            Assert.True(BLL.Instance.LockPratica(commessa, "ALTRA-POSTAZIONE"));
            Assert.False(BLL.Instance.LockPratica(commessa, null));
            Assert.Contains("ALTRA-POSTAZIONE", commessa.LockInfos.GetLockInfoText());

            // Deleting the Locks rows frees the pratica in the database; after that the Commessa's
            // lock info is reset.
            Sql("DELETE FROM Locks");
            commessa.ResetInfoLocks();
            Assert.True(BLL.Instance.LockPratica(commessa, null));
            // A second lock with the same null holder also succeeds, so a lock the caller already
            // holds does not block it.
            Assert.True(BLL.Instance.LockPratica(commessa, null));
            Assert.True(BLL.Instance.Unlock(commessa));
            // After Unlock, the other station gets the lock and LockInfos stays empty.
            Assert.True(BLL.Instance.LockPratica(commessa, "ALTRA-POSTAZIONE"));
            Assert.Empty(commessa.LockInfos);

            // With the connection closed and a path that cannot open, LockPratica gives null
            // rather than false, so failing to reach the database is told apart from a refusal.
            m_HandleData.DbHandler.SetOltreDbConnString("Data Source=" + Path.Combine(m_sDbFile, "missing", "x.db"), DbLogIn.SqlServer);
            m_HandleData.DbHandler.CloseOltreDbConn(true);
            Assert.Null(BLL.Instance.LockPratica(commessa, null));
        }

        [Fact]
        public void MarkedOrderLinesAreSavedTheirOrderClosedWhenAllAreReceivedAndTheTotalsUpdated()
        {
            m_HandleData.DbHandler.TryOpenOltreDbConn("", m_sbMsg);
            // Order 10 holds A1 (2 at 10, 50% off) and A2 (1 at 100); order 11 holds B1 (1 at 5).
            // The checks below show that the lines load as A1, A2, B1, which is the order the
            // indexes rely on.
            Sql("INSERT INTO Pratiche(PraCod) VALUES ('P1'); INSERT INTO OrdiniRicambi(NumeroOrdine, PraCod, Fornitore) VALUES (10, 'P1', 'Ricambi Srl'), (11, 'P1', 'Altro');" +
                "INSERT INTO VociOrdiniRicambi(NumeroOrdine, CodiceCostruttore, Quantita, Prezzo, ScontoPerc) VALUES (10, 'A1', 2, 10, 50), (10, 'A2', 1, 100, 0), (11, 'B1', 1, 5, 0)");
            var commessa = new Commessa(false) { PraCod = "P1" };
            Assert.True(m_HandleData.LoadVociOrdiniRicambi(commessa, m_sbMsg), m_sbMsg.ToString());
            Assert.Equal(3, commessa.VociOrdiniRicambi.Count);
            // Freshly loaded lines count as unchanged; setting the flags below makes
            // HasVociNewOrModified true.
            Assert.False(commessa.VociOrdiniRicambi.HasVociNewOrModified());

            commessa.VociOrdiniRicambi[0].IsRicevuto = true;
            commessa.VociOrdiniRicambi[1].IsAnnullato = true;
            Assert.True(commessa.VociOrdiniRicambi.HasVociNewOrModified());
            Assert.True(m_HandleData.UpdateVociOrdiniRicambi(commessa.VociOrdiniRicambi, m_sbMsg));
            Assert.True(m_HandleData.DbHandler.CloseOrdiniAllRicambiRicevuti(commessa.VociOrdiniRicambi, m_sbMsg));
            Assert.True(m_HandleData.UpdateFittizioOrdini(commessa.VociOrdiniRicambi[0], m_sbMsg));

            Assert.True(m_HandleData.LoadVociOrdiniRicambi(commessa, m_sbMsg));
            Assert.True(commessa.VociOrdiniRicambi[0].IsRicevuto && commessa.VociOrdiniRicambi[1].IsAnnullato);
            // Order 10 is closed with one line received and the other annulled, so an annulled
            // line does not keep its order open; order 11's untouched line leaves it Aperto.
            Assert.Equal(new[] { "Chiuso", "Chiuso", "Aperto" }, commessa.VociOrdiniRicambi.Select(v => v.StatoOrdineRicambiAsString));
            // 10 less 50% gives 5.
            Assert.Equal(5m, commessa.VociOrdiniRicambi[0].PrezzoScontato);
            double dTotale = 0;
            // Totale 10 is A1's 2 × 5; A2's 100 is left out because the line is annulled,
            // otherwise the total would be 110.
            Assert.True(m_HandleData.DbHandler.Execute(m_sbMsg, tran => dTotale = (double)DbHandler.Command(tran, "SELECT Totale FROM OrdiniRicambi WHERE NumeroOrdine = 10").ExecuteScalar()));
            Assert.Equal(10d, dTotale);
        }

        [Fact]
        public void HistoryRowsCarryTheirEventDatesAndAMissingPraticaIsAnError()
        {
            m_HandleData.DbHandler.TryOpenOltreDbConn("", m_sbMsg);
            // The events are inserted latest first, so the Entrata, Uscita order checked below
            // comes from the load and not from the insert order.
            Sql("INSERT INTO Pratiche(PraCod, Targa) VALUES ('P1', 'AB123CD');" +
                "INSERT INTO EventiPratica(PraCod, DataEvento, Evento) VALUES ('P1', '2026-12-01 11:30:15', 'Uscita'), ('P1', '2026-12-01 10:00:00', 'Entrata')");
            var commessa = new Commessa(false) { PraCod = "P1" };
            Assert.True(m_HandleData.LoadPraticaHistory(commessa, m_sbMsg) && m_HandleData.LoadHeaderHistoryData(commessa, m_sbMsg));
            Assert.Equal("AB123CD", commessa.Veicolo.Targa);
            Assert.Equal(new[] { "Entrata", "Uscita" }, commessa.History.Cast<System.Data.DataRowView>().Select(r => (string)r["Evento"]));
            // DataEvento comes back as a DateTime; 11:30:15 less 10:00:00 is 1:30:15, shown as
            // "01:30:15", while a zero span gives an empty string.
            TimeSpan elapsed = (DateTime)commessa.History[1]["DataEvento"] - (DateTime)commessa.History[0]["DataEvento"];
            Assert.Equal("01:30:15", UESSE.Common.Sys.StringExtensions.ToBlankWhenZeroString(elapsed));
            Assert.Equal(string.Empty, UESSE.Common.Sys.StringExtensions.ToBlankWhenZeroString(TimeSpan.Zero));

            // A PraCod with no Pratiche row makes the header load return false.
            Assert.False(m_HandleData.LoadHeaderHistoryData(new Commessa(false) { PraCod = "NONE" }, m_sbMsg));
        }

        [Fact]
        public void PhotoOptionsAreSavedAndLoadedAndTheDefaultQualityTextGivesItsNumber()
        {
            m_HandleData.DbHandler.TryOpenOltreDbConn("", m_sbMsg);
            // GetQualityLevelFoto turns the default text from the resources into 80.
            BLL.Instance.OpzQualityLevelFoto.QualityLevelFoto = Properties.Resources.APPSTR_DEFAULT_QLEVEL_FOTO;
            Assert.Equal(80, BLL.Instance.OpzQualityLevelFoto.GetQualityLevelFoto());
            // 65 with keep-original is what gets saved. The 90 and 1080 set after the save stay
            // only in memory, and LoadOpzioniFoto must replace them with the saved values.
            BLL.Instance.OpzQualityLevelFoto.QualityLevelFoto = "65";
            BLL.Instance.OpzFotoResolution.IsKeepOriginalFotoResolution = true;
            Assert.True(m_HandleData.SaveChangesByEF());

            BLL.Instance.OpzQualityLevelFoto.QualityLevelFoto = "90";
            BLL.Instance.OpzFotoResolution.IsChangeResolutionTo1080 = true;
            Assert.True(m_HandleData.LoadOpzioniFoto(m_sbMsg));
            Assert.Equal(65, BLL.Instance.OpzQualityLevelFoto.GetQualityLevelFoto());
            // With keep-original loaded, GetFotoResolution(false) gives 0, not the 1080 chosen
            // before the load.
            Assert.Equal(0, BLL.Instance.OpzFotoResolution.GetFotoResolution(false));
            // BLL.Instance outlives this test, so the 1080 option is chosen again instead of
            // leaving keep-original for the tests that follow.
            BLL.Instance.OpzFotoResolution.IsChangeResolutionTo1080 = true;
        }

        [Fact]
        public void AnotherConnectionHoldingTheFileIsFoundBeforeResizing()
        {
            m_HandleData.DbHandler.TryOpenOltreDbConn("", m_sbMsg);
            string sDbName = m_HandleData.DbHandler.GetOltreDbName();
            // With only this test's connection open, no other connection is found.
            Assert.False(m_HandleData.DbHandler.ExistsOtherOpenConns(sDbName, m_sbMsg, true, true));
            using (var other = new SqliteConnection("Data Source=" + m_sDbFile))
            {
                other.Open();
                using (var tran = other.BeginTransaction())
                {
                    // The insert makes the other connection hold SQLite's write lock on the file
                    // until its transaction ends, and the check runs while that lock is held.
                    // Disposing the transaction rolls the insert back.
                    DbHandler.Command(tran, "INSERT INTO Opzioni VALUES ('x', 'y')").ExecuteNonQuery();
                    Assert.True(m_HandleData.DbHandler.ExistsOtherOpenConns(sDbName, m_sbMsg, true, true));
                }
            }
            Assert.NotEqual(0, m_sbMsg.Length);
        }

        [Fact]
        public void AQueryOnAWorkerWaitsForTheTransactionThatIsRunning()
        {
            m_HandleData.DbHandler.TryOpenOltreDbConn("", m_sbMsg);
            Task<bool> worker = null;
            Assert.True(m_HandleData.DbHandler.Execute(m_sbMsg, tran =>
            {
                // The worker's Execute starts while this transaction is running. Wait(300)
                // returning false shows it is still blocked 300 ms later, and worker.Result being
                // true shows it ran once this Execute returned.
                worker = Task.Run(() => m_HandleData.DbHandler.Execute(new StringBuilder(), t => DbHandler.Command(t, "SELECT FotoCod FROM Fotografie").ExecuteScalar()));
                // Only a timed wait is possible here: waiting for the result inside this lambda
                // would never end, because the worker cannot go on until this transaction
                // finishes.
                Assert.False(worker.Wait(300));
            }), m_sbMsg.ToString());
            Assert.True(worker.Result);
        }
    }
}
