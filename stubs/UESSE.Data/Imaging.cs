// Stand-in for the maker's UESSE.Media.Imaging: image items and the WPF imaging helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UESSE.Data;

namespace UESSE.Media.Imaging
{
    public class ImageData : ItemBase
    {
        // Kept as object so that the data classes load where WPF is missing (the Mono tests).
        private object m_ImageSource;
        private object m_ImageThumbnail;
        private bool m_bIsItemSelezionato;

        public BitmapSource ImageSource
        {
            get { return (BitmapSource)m_ImageSource; }
            set { m_ImageSource = value; OnPropertyChanged("ImageSource"); }
        }

        public BitmapSource ImageThumbnail
        {
            get { return (BitmapSource)m_ImageThumbnail; }
            set { m_ImageThumbnail = value; OnPropertyChanged("ImageThumbnail"); }
        }

        public bool IsItemSelezionato
        {
            get { return m_bIsItemSelezionato; }
            set { m_bIsItemSelezionato = value; OnPropertyChanged("IsItemSelezionato"); }
        }

        /// <summary>The item's name on the device it was transferred from; empty for other images.</summary>
        public string WIAItemID { get; set; } = string.Empty;

        public bool IsLoadedFromFileSystem { get; set; }

        public string FullItemName { get; set; } = string.Empty;
    }

    public class ImageManagerException : Exception
    {
        public ImageManagerException(string sUserMessage, Exception inner) : base(sUserMessage, inner)
        {
            UserMessage = sUserMessage;
        }

        public string UserMessage { get; private set; }
    }

    public static class ImageManager
    {
        public enum ImageFormat
        {
            Unknown,
            Bmp,
            Gif,
            Jpeg,
            Png,
            Tiff
        }

        /// <summary>
        /// Decodes a file into one ImageData a frame (only the first unless bAllFrames), each scaled
        /// to iMaxLongSide and with a thumbnail whose long side is iThumbSize.
        /// </summary>
        public static List<ImageData> CreateImageData(string sFileName, out bool bResult, int iMaxLongSide, int iThumbSize, bool bAllFrames)
        {
            var images = new List<ImageData>();
            try
            {
                BitmapDecoder decoder = BitmapDecoder.Create(new MemoryStream(File.ReadAllBytes(sFileName)), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                foreach (BitmapFrame frame in decoder.Frames)
                {
                    var image = new ImageData();
                    image.ImageSource = GetResizedBitmap(frame, iMaxLongSide);
                    image.ImageThumbnail = GetResizedBitmap(frame, iThumbSize);
                    image.ItemDescr = Path.GetFileName(sFileName);
                    image.FullItemName = sFileName;
                    image.IsLoadedFromFileSystem = true;
                    images.Add(image);
                    if (!bAllFrames)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is FileFormatException)
            {
                throw new ImageManagerException(sFileName + ": " + ex.Message, ex);
            }
            bResult = images.Count > 0;
            return images;
        }

        /// <summary>The image scaled so that its long side is at most iMaxLongSide, frozen.</summary>
        public static BitmapSource GetResizedBitmap(BitmapSource source, int iMaxLongSide)
        {
            BitmapSource result = source;
            int iLongSide = Math.Max(source.PixelWidth, source.PixelHeight);
            if (iMaxLongSide > 0 && iLongSide > iMaxLongSide)
            {
                double dScale = (double)iMaxLongSide / iLongSide;
                result = new TransformedBitmap(source, new ScaleTransform(dScale, dScale));
            }
            if (result.CanFreeze)
            {
                result.Freeze();
            }
            return result;
        }

        public static bool ToClipboard(BitmapSource image, StringBuilder sbMsg)
        {
            try
            {
                Clipboard.SetImage(image);
                return true;
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException || ex is System.Runtime.InteropServices.ExternalException)
            {
                sbMsg.AppendLine(ex.Message);
                return false;
            }
        }

        /// <summary>The encoded image decoded over its bytes; frozen unless bFreeze is false.</summary>
        public static BitmapSource CreateBitmapSource(byte[] bytes, bool bFreeze = true)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            if (bFreeze)
            {
                image.Freeze();
            }
            return image;
        }

        public static byte[] EncodeJpeg(BitmapSource image, int iQuality)
        {
            var encoder = new JpegBitmapEncoder { QualityLevel = Math.Max(1, Math.Min(100, iQuality)) };
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The image re-encoded as JPEG at iQuality; when bResize its long side is brought down to
        /// iMaxLongSide. iWidth and iHeight are the image's size as it was stored.
        /// </summary>
        public static byte[] GetResizedImageBytes(byte[] bytes, int iWidth, int iHeight, int iMaxLongSide, int iQuality, bool bResize)
        {
            BitmapSource image = CreateBitmapSource(bytes);
            if (bResize && iMaxLongSide > 0 && Math.Max(iWidth, iHeight) > iMaxLongSide)
            {
                image = GetResizedBitmap(image, iMaxLongSide);
            }
            return EncodeJpeg(image, iQuality);
        }

        public static ImageFormat GetImageFormat(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 4)
            {
                return ImageFormat.Unknown;
            }
            if (bytes[0] == 'B' && bytes[1] == 'M')
            {
                return ImageFormat.Bmp;
            }
            if (bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F')
            {
                return ImageFormat.Gif;
            }
            if (bytes[0] == 0xFF && bytes[1] == 0xD8)
            {
                return ImageFormat.Jpeg;
            }
            if (bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                return ImageFormat.Png;
            }
            if ((bytes[0] == 'I' && bytes[1] == 'I' && bytes[2] == 42) || (bytes[0] == 'M' && bytes[1] == 'M' && bytes[3] == 42))
            {
                return ImageFormat.Tiff;
            }
            return ImageFormat.Unknown;
        }
    }
}
