// Stand-in for the maker's WIA camera/scanner access: the device is a folder that the user picks,
// standing for the device's memory; transferring reads its images.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using UESSE.Data;

namespace UESSE.Media.Imaging
{
    public class WIADevice : ItemBase
    {
        private bool m_bHaImmaginiTrasferite;
        private string m_sMessage = string.Empty;

        public ObservableCollection<ImageData> ImmaginiTrasferite { get; } = new ObservableCollection<ImageData>();

        public bool HaImmaginiTrasferite
        {
            get { return m_bHaImmaginiTrasferite; }
            set { m_bHaImmaginiTrasferite = value; OnPropertyChanged("HaImmaginiTrasferite"); }
        }

        public string Message
        {
            get { return m_sMessage; }
            set { m_sMessage = value; OnPropertyChanged("Message"); }
        }

        /// <summary>The folder standing for the device's memory; empty while no device is selected.</summary>
        public string DeviceFolder { get; set; } = string.Empty;

        public bool IsWIADeviceReady
        {
            get { return DeviceFolder.Length > 0 && Directory.Exists(DeviceFolder); }
        }

        /// <summary>Deletes the given items from the device's memory.</summary>
        public void DeleteItems(string[] itemIDs)
        {
            foreach (string sItemID in itemIDs)
            {
                UESSE.Common.Sys.FileSystemUtility.TryDeleteFile(Path.Combine(DeviceFolder, sItemID));
            }
        }

        public void Reset()
        {
            ImmaginiTrasferite.Clear();
            HaImmaginiTrasferite = false;
            Message = string.Empty;
            DeviceFolder = string.Empty;
        }
    }

    public class WIADeviceHandler
    {
        public delegate void LoadCompletedCallback(bool bOk);

        private static readonly string[] IMAGE_PATTERNS = { "*.jpg", "*.jpeg", "*.png", "*.bmp", "*.tif", "*.tiff", "*.gif" };
        private readonly LoadCompletedCallback m_LoadCompleted;

        public WIADeviceHandler(LoadCompletedCallback loadCompleted)
        {
            m_LoadCompleted = loadCompleted;
            LoadBgndWrkr = new BackgroundWorker { WorkerSupportsCancellation = true };
            LoadBgndWrkr.DoWork += LoadImages;
            LoadBgndWrkr.RunWorkerCompleted += LoadImagesCompleted;
        }

        public WIADevice CameraDevice { get; } = new WIADevice();

        public BackgroundWorker LoadBgndWrkr { get; private set; }

        /// <summary>Asks which device (folder) to use, then transfers its images in the background.</summary>
        public void SelectWIADevice()
        {
            if (LoadBgndWrkr.IsBusy)
            {
                return;
            }
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                CameraDevice.Message = Properties.Resources.APPSTR_NONE_WIADEVICE;
                return;
            }
            CameraDevice.DeviceFolder = dlg.SelectedPath;
            CameraDevice.Message = dlg.SelectedPath;
            CameraDevice.ImmaginiTrasferite.Clear();
            LoadBgndWrkr.RunWorkerAsync(dlg.SelectedPath);
        }

        private void LoadImages(object sender, DoWorkEventArgs e)
        {
            var images = new List<ImageData>();
            e.Result = images;
            string sFolder = (string)e.Argument;
            foreach (string sFile in IMAGE_PATTERNS.SelectMany(p => Directory.GetFiles(sFolder, p)).Distinct().OrderBy(f => f))
            {
                if (LoadBgndWrkr.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                bool bOk;
                foreach (ImageData image in ImageManager.CreateImageData(sFile, out bOk, WandModel.Opzione.FOTO_RESOLUTION_1080, 128, false))
                {
                    image.WIAItemID = Path.GetFileName(sFile);
                    image.IsLoadedFromFileSystem = false;
                    images.Add(image);
                }
            }
        }

        private void LoadImagesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                CameraDevice.Message = e.Error is ImageManagerException ? ((ImageManagerException)e.Error).UserMessage : e.Error.Message;
            }
            else if (!e.Cancelled)
            {
                foreach (ImageData image in (List<ImageData>)e.Result)
                {
                    CameraDevice.ImmaginiTrasferite.Add(image);
                }
            }
            m_LoadCompleted?.Invoke(e.Error == null && !e.Cancelled);
        }
    }
}
