// The host's part, and no more: opens one of the library's dialogs on a SQLite database file
// and prints what it returns. Windows only.
using System;
using System.Linq;
using System.Windows;
using UESSE.Touch.Data;

namespace WandCommonView.Example
{
    public static class Program
    {
        private const string USAGE = "usage: WandCommonView.Example DBFILE (devicefoto | fotomanager | opzionifoto | ordinericambi PRACOD | history PRACOD | webcam)";

        /// <summary>
        /// WPF can only create its windows on an STA thread. Without this attribute, constructing
        /// the Application or any dialog below throws InvalidOperationException.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Both DBFILE and a dialog name are required. A missing PRACOD is not checked; it
            // becomes an empty string below. Exit codes are 2 for bad usage, 1 for an exception
            // and 0 once a dialog has run.
            if (args.Length < 2)
            {
                Console.WriteLine(USAGE);
                return 2;
            }
            // The file path is turned into a SQLite connection string, so "shop.db" gives "Data
            // Source=shop.db".
            string sConn = "Data Source=" + args[0];
            string sPraCod = args.Length > 2 ? args[2] : string.Empty;
            // Constructing the Application sets Application.Current for the library's windows to
            // use. Run is never called, because each ShowDialog pumps its own message loop. Only
            // one Application may be created per AppDomain.
            new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            try
            {
                // Dialog names match exactly, case included. Any other name prints the usage and
                // returns 2.
                switch (args[1])
                {
                    case "devicefoto":
                        var deviceFoto = new DeviceFotoSelectionWnd { IsAcquireFromTwainButtonVisible = true, IsTwainDeviceAvailable = true };
                        Console.WriteLine("DialogResult: " + deviceFoto.ShowDialog());
                        // Only the transferred images marked as selected are printed, and only
                        // after the modal dialog has closed.
                        foreach (var image in deviceFoto.ImmaginiTrasferite.Where(i => i.IsItemSelezionato))
                        {
                            Console.WriteLine("foto: " + image.ItemDescr);
                        }
                        Console.WriteLine("AcquireFromTwainDevice: " + deviceFoto.AcquireFromTwainDevice);
                        Console.WriteLine(deviceFoto.GetResMsg());
                        break;
                    case "fotomanager":
                        var fotoManager = new FotoManagerWindow();
                        // The order matters. The connection string is set before the connection is
                        // opened, and data is preloaded only after a successful open.
                        // CloseOltreDbConn runs whether or not the open succeeded.
                        fotoManager.SetOltreDbConnString(sConn);
                        if (fotoManager.OpenOltreDbConn())
                        {
                            fotoManager.PreLoadData();
                            Console.WriteLine("DialogResult: " + fotoManager.ShowDialog());
                        }
                        fotoManager.CloseOltreDbConn();
                        break;
                    case "opzionifoto":
                        var handleData = new HandleData("Oltre3D", "10.0");
                        // The connection object is created unopened. The DbHandler shown opens it
                        // from the string set on the next line when Execute is first called.
                        handleData.DbHandler.CreateAdoNetObjects(false, new System.Text.StringBuilder());
                        handleData.DbHandler.SetOltreDbConnString(sConn, DbLogIn.EntityFramework);
                        var opzioni = new OpzioniFotoWindow(handleData, 1.0);
                        opzioni.SetOltreDbConnString(sConn);
                        Console.WriteLine("DialogResult: " + opzioni.ShowDialog());
                        break;
                    case "ordinericambi":
                        var ordine = new OrdineRicambiWindow(sPraCod);
                        ordine.SetOltreDbConnString(sConn);
                        if (ordine.OpenOltreDbConn())
                        {
                            ordine.PreLoadData();
                            Console.WriteLine("DialogResult: " + ordine.ShowDialog());
                            Console.WriteLine(ordine.GetResMsg());
                        }
                        ordine.CloseOltreDbConn();
                        break;
                    case "history":
                        Console.WriteLine("DialogResult: " + new PraticaHistoryWindow(sConn, sPraCod).ShowDialog());
                        break;
                    case "webcam":
                        var webcam = new WebCamWindow { Commessa = new Commessa(false) { PraCod = sPraCod } };
                        webcam.ShowDialog();
                        Console.WriteLine("foto scattate: " + webcam.Commessa.Fotografie.Count);
                        break;
                    default:
                        Console.WriteLine(USAGE);
                        return 2;
                }
            }
            catch (Exception ex)
            {
                // GetBaseException follows InnerException down to the innermost exception. An
                // error wrapped by a window's constructor or by XAML loading therefore prints its
                // root message.
                Console.WriteLine(ex.GetBaseException().Message);
                return 1;
            }
            return 0;
        }
    }
}
