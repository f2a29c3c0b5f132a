using System;
using System.IO;
using System.Text;
using UESSE.Touch.Data;
using Xunit;

namespace WandCommonView.Tests
{
    public class DataLayerTests : IDisposable
    {
        private readonly string m_sDbFile = Path.Combine(Path.GetTempPath(), "wand-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(m_sDbFile);
        }

        /// <summary>The host's calls as FotoManagerWindow makes them, on a new database file.</summary>
        [Fact]
        public void HostConnectionCallsCreateTheSchemaAndPreloadTheLists()
        {
            var sb = new StringBuilder();
            var handleData = new HandleData("Oltre3D", "10.0");
            handleData.DbHandler.CreateAdoNetObjects(false, sb);
            handleData.InitWandEntities();
            string sConn = "Data Source=" + m_sDbFile;
            handleData.DbHandler.SqlConnectionStringFromIni.ConnectionString = sConn;
            handleData.DbHandler.SetOltreDbConnString(sConn, DbLogIn.SqlServer);
            Assert.True(handleData.DbHandler.TryOpenOltreDbConn("", sb), sb.ToString());
            Assert.True(handleData.LoadStatiPratica(sb) && handleData.LoadReparti(sb, false) && handleData.LoadOpzioniFoto(sb), sb.ToString());
            handleData.DbHandler.CloseOltreDbConn(true);
            Assert.True(File.Exists(m_sDbFile));
        }
    }
}
