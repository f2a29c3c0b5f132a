// Stand-in for the maker's database access (UESSE.Touch.Data.DbHandler): the maker's server
// cannot be had, so the tables live in a SQLite file; the schema below is created when a
// connection opens on an empty file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace UESSE.Touch.Data
{
    public enum DbLogIn
    {
        SqlServer,
        EntityFramework,
        LAUNCHER_USER_CONN_STRING,
        Touch_mode
    }

    public class DbHandler
    {
        public const string SCHEMA = @"
CREATE TABLE Pratiche(PraCod TEXT PRIMARY KEY, Targa TEXT NOT NULL DEFAULT '', DescrVeicolo TEXT NOT NULL DEFAULT '',
  Cliente TEXT NOT NULL DEFAULT '', StatoPratica TEXT NOT NULL DEFAULT '', DataEntrata TEXT, DataPrevistaConsegna TEXT);
CREATE TABLE Reparti(RepCod INTEGER PRIMARY KEY, Descrizione TEXT NOT NULL);
CREATE TABLE Lavorazioni(LavCod INTEGER PRIMARY KEY, PraCod TEXT NOT NULL REFERENCES Pratiche(PraCod), RepCod INTEGER REFERENCES Reparti(RepCod),
  Descrizione TEXT NOT NULL DEFAULT '', StatoLavorazione TEXT NOT NULL DEFAULT '', StatoLavorazioneVeicolo TEXT NOT NULL DEFAULT '');
CREATE TABLE Stati(Tipo TEXT NOT NULL CHECK (Tipo IN ('Pratica', 'Lavorazione', 'LavorazioneVeicolo')), Descrizione TEXT NOT NULL, PRIMARY KEY(Tipo, Descrizione));
CREATE TABLE Fotografie(FotoCod INTEGER PRIMARY KEY, PraCod TEXT NOT NULL REFERENCES Pratiche(PraCod), Descrizione TEXT NOT NULL DEFAULT '',
  NomeOriginale TEXT NOT NULL DEFAULT '', DataScatto TEXT, Larghezza INTEGER NOT NULL DEFAULT 0, Altezza INTEGER NOT NULL DEFAULT 0, Foto BLOB);
CREATE TABLE DocImmagini(DocImgCod INTEGER PRIMARY KEY, PraCod TEXT NOT NULL REFERENCES Pratiche(PraCod), DocImmagine BLOB);
CREATE TABLE Opzioni(Nome TEXT PRIMARY KEY, Valore TEXT NOT NULL);
CREATE TABLE EventiPratica(EvtCod INTEGER PRIMARY KEY, PraCod TEXT NOT NULL REFERENCES Pratiche(PraCod), DataEvento TEXT NOT NULL,
  Evento TEXT NOT NULL, Operatore TEXT NOT NULL DEFAULT '');
CREATE TABLE OrdiniRicambi(NumeroOrdine INTEGER PRIMARY KEY, PraCod TEXT NOT NULL REFERENCES Pratiche(PraCod), DataOrdine TEXT,
  Fornitore TEXT NOT NULL DEFAULT '', Stato TEXT NOT NULL DEFAULT 'Aperto', Totale REAL NOT NULL DEFAULT 0);
CREATE TABLE VociOrdiniRicambi(VoceCod INTEGER PRIMARY KEY, NumeroOrdine INTEGER NOT NULL REFERENCES OrdiniRicambi(NumeroOrdine),
  CodiceCostruttore TEXT NOT NULL DEFAULT '', Descrizione TEXT NOT NULL DEFAULT '', Quantita REAL NOT NULL DEFAULT 1, Prezzo REAL NOT NULL DEFAULT 0,
  ScontoPerc REAL NOT NULL DEFAULT 0, DataPrevistaConsegna TEXT, DataEffettivaConsegna TEXT, Ricevuto INTEGER NOT NULL DEFAULT 0, Annullato INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Locks(PraCod TEXT PRIMARY KEY, Postazione TEXT NOT NULL, DataLock TEXT NOT NULL);";

        private SqliteConnection m_Connection;
        private readonly object m_ExecuteLock = new object();
        private string m_sConnString = string.Empty;

        public SqliteConnectionStringBuilder SqlConnectionStringFromIni { get; } = new SqliteConnectionStringBuilder();

        public DbLogIn LogIn { get; private set; }

        public SqliteConnection Connection { get { return m_Connection; } }

        public void CreateAdoNetObjects(bool bOpen, StringBuilder sbMsg)
        {
            m_Connection = new SqliteConnection();
            if (bOpen)
            {
                TryOpenOltreDbConn(string.Empty, sbMsg);
            }
        }

        public void SetOltreDbConnString(string sConnString, DbLogIn logIn)
        {
            m_sConnString = sConnString ?? string.Empty;
            LogIn = logIn;
        }

        public string GetOltreDbConnectionString()
        {
            return m_sConnString;
        }

        public string GetOltreDbName()
        {
            return new SqliteConnectionStringBuilder(m_sConnString).DataSource;
        }

        /// <summary>Opens the connection (sConnString, when given, replaces the one set) unless it is open.</summary>
        public bool TryOpenOltreDbConn(string sConnString, StringBuilder sbMsg)
        {
            if (m_Connection != null && m_Connection.State == System.Data.ConnectionState.Open)
            {
                return true;
            }
            try
            {
                if (!string.IsNullOrEmpty(sConnString))
                {
                    m_sConnString = sConnString;
                }
                if (m_sConnString.Length == 0)
                {
                    sbMsg.AppendLine("Nessuna stringa di connessione al database");
                    return false;
                }
                m_Connection = new SqliteConnection(m_sConnString);
                m_Connection.Open();
                using (var cmd = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master", m_Connection))
                {
                    if ((long)cmd.ExecuteScalar() == 0)
                    {
                        new SqliteCommand(SCHEMA, m_Connection).ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is SqliteException || ex is ArgumentException || ex is InvalidOperationException)
            {
                sbMsg.AppendLine(ex.Message);
                m_Connection = null;
                return false;
            }
        }

        /// <summary>Opens the connection anew, closing it first when it is open.</summary>
        public bool OpenOltreDbConn(string sConnString, StringBuilder sbMsg)
        {
            CloseOltreDbConn(true);
            return TryOpenOltreDbConn(sConnString, sbMsg);
        }

        public void CloseOltreDbConn(bool bDispose)
        {
            if (m_Connection != null)
            {
                m_Connection.Close();
                if (bDispose)
                {
                    m_Connection.Dispose();
                    m_Connection = null;
                }
            }
        }

        /// <summary>
        /// True while another connection holds the database file: a lock that keeps writers out
        /// (or, with bExclusive, readers too) cannot be taken.
        /// </summary>
        public bool ExistsOtherOpenConns(string sDbName, StringBuilder sbMsg, bool bAppendMessage, bool bExclusive)
        {
            var builder = new SqliteConnectionStringBuilder(m_sConnString) { DataSource = sDbName, DefaultTimeout = 1 };
            try
            {
                using (var probe = new SqliteConnection(builder.ConnectionString))
                {
                    probe.Open();
                    new SqliteCommand(bExclusive ? "BEGIN EXCLUSIVE; ROLLBACK;" : "BEGIN IMMEDIATE; ROLLBACK;", probe).ExecuteNonQuery();
                }
                return false;
            }
            catch (SqliteException ex) when (ex.SqliteErrorCode == 5 || ex.SqliteErrorCode == 6)
            {
                if (bAppendMessage)
                {
                    sbMsg.AppendLine("Il database " + sDbName + " è in uso da un'altra connessione. Riprovare?");
                }
                return true;
            }
        }

        /// <summary>The open connection, opened from the connection string when it is not; null, told in sbMsg, when it cannot be.</summary>
        public SqliteConnection GetOpenConnection(StringBuilder sbMsg)
        {
            return TryOpenOltreDbConn(string.Empty, sbMsg) ? m_Connection : null;
        }

        /// <summary>Closes each order of these lines whose lines are all received (cancelled lines aside).</summary>
        public bool CloseOrdiniAllRicambiRicevuti(VociOrdiniRicambi voci, StringBuilder sbMsg)
        {
            return Execute(sbMsg, tran =>
            {
                foreach (long lNumeroOrdine in voci.Select(v => v.NumeroOrdineRicambi).Distinct())
                {
                    Command(tran, "UPDATE OrdiniRicambi SET Stato = 'Chiuso' WHERE NumeroOrdine = @n AND NOT EXISTS " +
                                  "(SELECT 1 FROM VociOrdiniRicambi WHERE NumeroOrdine = @n AND Ricevuto = 0 AND Annullato = 0)",
                            "@n", lNumeroOrdine).ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Runs work on the open connection in one transaction; a failure is told in sbMsg.
        /// One transaction at a time: a call from another thread waits for the running one.
        /// </summary>
        public bool Execute(StringBuilder sbMsg, Action<SqliteTransaction> work)
        {
            lock (m_ExecuteLock)
            {
                SqliteConnection conn = GetOpenConnection(sbMsg);
                if (conn == null)
                {
                    return false;
                }
                try
                {
                    using (var tran = conn.BeginTransaction())
                    {
                        work(tran);
                        tran.Commit();
                    }
                    return true;
                }
                catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException || ex is FormatException)
                {
                    sbMsg.AppendLine(ex.Message);
                    return false;
                }
            }
        }

        /// <summary>A command in tran with its parameters given as name, value pairs.</summary>
        public static SqliteCommand Command(SqliteTransaction tran, string sSql, params object[] parameters)
        {
            var cmd = new SqliteCommand(sSql, tran.Connection, tran);
            for (int i = 0; i < parameters.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>Runs cmd, handing on each row it reads.</summary>
        public static void ReadEach(SqliteCommand cmd, Action<SqliteDataReader> readRow)
        {
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    readRow(reader);
                }
            }
        }
    }
}
