/*
 * Shows a live webcam preview in a WPF window and saves snapshots as photos of the current
 * Commessa. The constructor lists the DirectShow capture devices and loads the saved
 * WebCamSettings before the XAML is built, and the window binds to itself. Picking a camera calls
 * SetCamera, which opens the device, rebuilds the resolution list and can reopen the camera at the
 * saved resolution. The snapshot button turns the captured frame into a BitmapSource and adds a
 * new Fotografia to Commessa.Fotografie, so Commessa must be set before any snapshot. The close
 * button saves the settings, and Window_Closed shuts the camera.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Media;


using UESSE.Media.Imaging;
using System.ComponentModel;

using Camera_NET;
using DirectShowLib;

using UESSE.Data;
using UESSE.Touch.Data;

namespace WandCommonView
{
	/// <summary>
	/// Interaction logic for WebCamWindow.xaml
	/// </summary>
	public partial class WebCamWindow : Window, INotifyPropertyChanged
	{
    #region Public Events
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region Protected Methods		
    /// <summary>
    /// Raises PropertyChanged only when there are subscribers.
    /// </summary>
    protected void OnPropertyChanged(string strPropName)
    {
      if (PropertyChanged != null)
      { PropertyChanged(this, new PropertyChangedEventArgs(strPropName));
	    }
    }
		#endregion

		#region Private Fields

		StringBuilder m_sbResMsg = new StringBuilder();
		CameraChoice m_CameraChoice = new CameraChoice();
		List<ItemBase> m_CameraDevicesNames = new List<ItemBase>();
		List<ItemBase> m_CameraResolutionsNames = new List<ItemBase>();
		
		ObservableCollection<ImageData> m_FotografieScattate = new ObservableCollection<ImageData>();
		
		SoundPlayer m_CAMERA_CLICK_PLAYER = null;
		
		CameraControl m_WebCamControl = null;

		WebCamSettings m_WebCamSettings = null;
		ResolutionList m_CameraResolutions = null;
		BitmapSource m_LastFotoTaken = null;

    Commessa m_COMMESSA = null;

		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		static extern bool DeleteObject(IntPtr hObject);
		#endregion

    #region Public Properties
    public CameraControl WebCamControl
		{
			get { return m_WebCamControl; }
			set
			{
				m_WebCamControl = value;
				OnPropertyChanged("WebCamControl");
			}
		}

		public List<DsDevice> CameraDevices
		{
			get { return m_CameraChoice.Devices; }
		}

		public List<ItemBase> CameraDevicesNames
		{
			get { return m_CameraDevicesNames; }
			// The setter ignores its value: the list is filled in place, and any assignment just
			// tells bindings to read it again.
			set
			{ OnPropertyChanged("CameraDevicesNames"); }
		}

		public WebCamSettings WebCamSettings
		{
			get { return m_WebCamSettings; }

			set { m_WebCamSettings = value; }
		}

		/// <summary>
		/// This and CameraResolutionSelectedIndex read and write straight through to
		/// WebCamSettings, so both need the settings to be loaded.
		/// </summary>
		public int CameraDeviceSelectedIndex
		{
			get { return WebCamSettings.CameraDeviceSelectedIndex; }

			set { WebCamSettings.CameraDeviceSelectedIndex = value; }
		}
		
		public int CameraResolutionSelectedIndex
		{
			get { return WebCamSettings.CameraResolutionSelectedIndex; }

			set { WebCamSettings.CameraResolutionSelectedIndex = value; }
		}

		public List<ItemBase> CameraResolutionsNames
		{
			get { return m_CameraResolutionsNames; }
			// Assigning any value, including null, raises change notices for the names list and
			// for both selected indexes, so the combo boxes refresh together.
			set
			{
				OnPropertyChanged("CameraResolutionsNames");
				OnPropertyChanged("CameraDeviceSelectedIndex");
        OnPropertyChanged("CameraResolutionSelectedIndex");
      }
		}

		public BitmapSource LastFotoTaken
		{
			get { return m_LastFotoTaken; }
			set
			{ m_LastFotoTaken = value;
				OnPropertyChanged("LastFotoTaken");
			}
		}

		public ObservableCollection<ImageData> FotografieScattate
		{
			get { return m_FotografieScattate; }
		}

    public Commessa Commessa
    {
			get { return m_COMMESSA; }
			set { m_COMMESSA = value; }
		}
		#endregion

		#region Ctor
		public WebCamWindow()
		{ m_CameraChoice.UpdateDeviceList ();
			BuildCameraDevicesNames();
			
			// LoadState puts any problem text into m_sbResMsg, which is shown once and then
			// cleared so later messages start empty.
			WebCamSettings = WebCamSettings.LoadState(UESSE.Touch.Data.Utility.FileNamesUtility.GetWebCamSettingsDataFileName(m_sbResMsg), m_sbResMsg);
			if (m_sbResMsg.Length > 0)
			{ MessageBox.Show(m_sbResMsg.ToString());
				m_sbResMsg.Clear();
			}

			InitializeComponent();

			m_CAMERA_CLICK_PLAYER = new SoundPlayer(WandCommonView.Properties.Resources.CAMERA_CLICK);
			
			// The XAML bindings resolve against this window's own properties.
			this.DataContext = this;
		}

		/// <summary>
		/// Adds one name per device in the same order, so a camera combo index is also an index
		/// into CameraDevices.
		/// </summary>
		void BuildCameraDevicesNames()
		{ UESSE.Data.ItemBase itemBase;
			foreach (DsDevice camDevice in this.CameraDevices)
			{ itemBase = new UESSE.Data.ItemBase();
				itemBase.ItemDescr = camDevice.Name;
				m_CameraDevicesNames.Add(itemBase);
			}
		}

		#endregion

		#region WebCam
		/// <summary>
		/// A null resolution opens the camera at its default and rebuilds the resolution list; a
		/// non-null one only reopens the camera at that size and leaves the list as it is.
		/// </summary>
		void SetCamera(System.Runtime.InteropServices.ComTypes.IMoniker camera_moniker, Resolution resolution)
		{ try
			{ if (this.WFH_CAMERA_CONTROL.Child is CameraControl)
				{ this.WebCamControl = this.WFH_CAMERA_CONTROL.Child as CameraControl;
					this.WebCamControl.SetCamera(camera_moniker, resolution);

					if (this.WebCamControl.CameraCreated && this.WebCamControl.Moniker != null && resolution == null)
					{ m_CameraResolutions = Camera.GetResolutionList(this.WebCamControl.Moniker);
						if (m_CameraResolutions != null)
						{ UESSE.Data.ItemBase itemBase;
							m_CameraResolutionsNames.Clear();
							// i is the position in the list, and nIndexFound keeps the first entry
							// equal to the running resolution.
							int i = -1;
							int nIndexFound = -1;

							foreach (Resolution res in m_CameraResolutions)
							{ i++;
								if (res.CompareTo(m_WebCamControl.Resolution) == 0 && nIndexFound == -1)
								{ nIndexFound = i;
                }

								itemBase = new UESSE.Data.ItemBase();
								itemBase.ItemDescr = res.Width.ToString() + "x" + res.Height.ToString();
								m_CameraResolutionsNames.Add(itemBase);
							}

							// Example: the list holds 640x480 and 1280x720, the camera opens at
							// 1280x720 (nIndexFound = 1) and the saved index is 0, so SetCamera
							// runs again with 640x480; that call passes a resolution, so it does
							// not recurse further.
							if (CameraResolutionSelectedIndex >= 0 && CameraResolutionSelectedIndex < m_CameraResolutions.Count && CameraResolutionSelectedIndex != nIndexFound)
							{ SetCamera(camera_moniker, m_CameraResolutions[CameraResolutionSelectedIndex]);
							}

							// Setting the property raises the notices that refresh the resolution
							// combo and both selected indexes.
							CameraResolutionsNames = null;
						}
					}
				}
			}
			catch (ArgumentException argEx)
			{ MessageBox.Show(argEx.Message, Properties.Resources.APPSTR_WEBCAMCTRL_ERROR_TITLE);
			}
			catch (Exception ex)
			{ MessageBox.Show(ex.Message, Properties.Resources.APPSTR_WEBCAMCTRL_ERROR_TITLE);
      }

			// This runs even after a caught error, and turns the mixer on only when a camera was
			// really created.
			if (this.WebCamControl == null || !this.WebCamControl.CameraCreated)
      { return;
      }
			this.WebCamControl.MixerEnabled = true;
		}

		void UpdateCameraBitmap()
		{ if (!this.WebCamControl.MixerEnabled)
      { return;
      }
		}
		#endregion

		#region Event Handlers
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void CB_SEL_CAMERA_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{  if (CB_SEL_CAMERA.SelectedIndex < 0)
        {	 this.WebCamControl.CloseCamera();
        }
        else
				{ SetCamera(this.CameraDevices[CB_SEL_CAMERA.SelectedIndex].Mon, null);
        }
			}
			catch (Exception exc)
			{ MessageBox.Show(exc.Message);
			}
		}

		private void BTN_SCATTA_FOTO_Click(object sender, RoutedEventArgs e)
		{ if (this.WebCamControl == null || !this.WebCamControl.CameraCreated)
      { return;
      }

			// The snapshot can be null, and in that case nothing is recorded.
			System.Drawing.Bitmap bmp = this.WebCamControl.SnapshotOutputImage();

			if (bmp != null)
			{ if (WebCamSettings.EffettiSonoriON)
				{ m_CAMERA_CLICK_PLAYER.Play();
        }

				// The GDI bitmap and the Bitmap are released once the BitmapSource holds the pixels.
				IntPtr hBitmap = bmp.GetHbitmap();
				// The BitmapSource keeps the snapshot's own width and height.
				LastFotoTaken = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(bmp.Width, bmp.Height));
				DeleteObject(hBitmap);
				bmp.Dispose();

				Fotografia fotoScattata = new Fotografia();
        if (fotoScattata != null)
        { fotoScattata.PraCod = Commessa.PraCod;
					fotoScattata.DateTimeTaken = System.DateTime.Now;
					// The resource text has its placeholder replaced by the current tick count,
					// giving each snapshot a different original name.
					fotoScattata.NomeOriginale = Properties.Resources.APPSTR_WEBCAM_SNAPSHOT_DESCR.Replace(Properties.Resources.APPSTR_PLACEHOLDER_PARAM1, System.DateTime.Now.Ticks.ToString());
					fotoScattata.ImageSource = LastFotoTaken;
					fotoScattata.IsNew = true;
					fotoScattata.IsItemDeletable = true;
					Commessa.Fotografie.Add(fotoScattata);
					fotoScattata.Descrizione = Commessa.Fotografie.GetNextDefaultFotoDescr();
						// Marks the Commessa as having photos once at least one snapshot has been
						// added.
						Commessa.HaFotografie = true;
				}
			}
		}
		
		private void BTN_SOUNDS_ONOFF_Click(object sender, RoutedEventArgs e)
		{ WebCamSettings.EffettiSonoriON = !WebCamSettings.EffettiSonoriON;
		}
		
		/// <summary>
		/// Any save error is shown, and the window closes either way.
		/// </summary>
		private void BTN_CLOSE_Click(object sender, RoutedEventArgs e)
		{ if (WebCamSettings != null)
			{ WebCamSettings.SaveState(m_sbResMsg);
			}
			if (m_sbResMsg.Length > 0)
			{ MessageBox.Show(m_sbResMsg.ToString());
			}
			this.Close();
		}

		/// <summary>
		/// Closes the camera on every close path, not only the close button.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{ if (this.WebCamControl != null && this.WebCamControl.CameraCreated)
			{ this.WebCamControl.CloseCamera();
			}
		}

		/// <summary>
		/// Skips a negative selection and a resolution equal to the running one, so picking the
		/// current size does not reopen the camera; otherwise SetCamera reopens it at the new size
		/// and keeps the list as it is.
		/// </summary>
		private void CB_CAMERA_RESOLUTIONS_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{	if (!this.WebCamControl.CameraCreated)
        { return;
        }

				if (CB_CAMERA_RESOLUTIONS.SelectedIndex < 0)
        { return;
        }

				if (m_CameraResolutions[CB_CAMERA_RESOLUTIONS.SelectedIndex].CompareTo(this.WebCamControl.Resolution) == 0)
        { return;
        }

				SetCamera(this.WebCamControl.Moniker, m_CameraResolutions[CB_CAMERA_RESOLUTIONS.SelectedIndex]);
			}
			catch (Exception exc)
			{ MessageBox.Show(exc.Message);
			}
		}
		#endregion
	}
}
