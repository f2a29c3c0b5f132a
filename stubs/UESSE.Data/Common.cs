// Stand-in for the maker's UESSE.Common, UESSE.Common.Sys and UESSE.Common.PInvoke helpers.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace UESSE.Common
{
    public enum KnownFolder
    {
        LocalAppData,
        MyDocuments
    }

    public static class KnownFolders
    {
        public static string GetPath(KnownFolder folder)
        {
            return Environment.GetFolderPath(folder == KnownFolder.LocalAppData ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.MyDocuments);
        }
    }

    public static class ExceptionsLogManager
    {
        public static string LogFileName
        {
            get { return Path.Combine(KnownFolders.GetPath(KnownFolder.LocalAppData), "UESSE", "Exceptions.log"); }
        }

        public static void WriteLog(string sText)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
            File.AppendAllText(LogFileName, DateTime.Now.ToString("s") + " " + sText + Environment.NewLine);
        }
    }
}

namespace UESSE.Common.Sys
{
    public static class StringExtensions
    {
        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static string PathAddBackslash(this string sPath)
        {
            return sPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? sPath : sPath + Path.DirectorySeparatorChar;
        }

        /// <summary>The files of the folder (and its subfolders when bRecursive) matching any pattern.</summary>
        public static string[] GetFilesFrom(this string sFolder, string[] patterns, bool bRecursive, out bool bError, StringBuilder sbMsg)
        {
            bError = false;
            var files = new List<string>();
            try
            {
                foreach (string sPattern in patterns)
                {
                    files.AddRange(Directory.GetFiles(sFolder, sPattern, bRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                bError = true;
                sbMsg.AppendLine(ex.Message);
            }
            return files.ToArray();
        }

        public static string ToBlankWhenZeroString(this TimeSpan t)
        {
            if (t == TimeSpan.Zero)
            {
                return string.Empty;
            }
            TimeSpan abs = t.Duration();
            return string.Format("{0}{1:00}:{2:00}:{3:00}", t < TimeSpan.Zero ? "-" : "", (int)abs.TotalHours, abs.Minutes, abs.Seconds);
        }
    }

    public static class FileSystemUtility
    {
        public static bool TryDeleteFile(string sFileName)
        {
            try
            {
                File.Delete(sFileName);
                return !File.Exists(sFileName);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }
    }

    public static class SystemConfigurationUtility
    {
        /// <summary>True when the user.config of this application is already on disk.</summary>
        public static bool UserSettingsExists()
        {
            try
            {
                return File.Exists(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
            }
            catch (ConfigurationErrorsException)
            {
                return false;
            }
        }
    }
}

namespace UESSE.Common.PInvoke
{
    public static class PInvokeUser32
    {
        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(HandleRef hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
