/*
 * Checks the generated resources class by reflection. Every public static string property must
 * return a non-empty value, and one placeholder must appear inside the webcam snapshot
 * description. The camera-click sound must start with a RIFF/WAVE header, and both window-position
 * settings must default to -1.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace WandCommonView.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryStringTheResourcesClassReadsIsThereAndCameraClickIsAWav()
        {
            var properties = typeof(Properties.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).ToList();
            Assert.True(properties.Count > 70);
            foreach (PropertyInfo property in properties)
            {
                Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name);
            }
            Assert.Contains(Properties.Resources.APPSTR_PLACEHOLDER_PARAM1, Properties.Resources.APPSTR_WEBCAM_SNAPSHOT_DESCR);

            using (Stream wav = Properties.Resources.CAMERA_CLICK)
            {
                var header = new byte[12];
                // A RIFF file begins with "RIFF", then a four-byte chunk size, then the form type,
                // so only bytes 0–3 and 8–11 are compared.
                Assert.Equal(12, wav.Read(header, 0, 12));
                Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(header, 0, 4));
                Assert.Equal("WAVE", System.Text.Encoding.ASCII.GetString(header, 8, 4));
            }
        }

        [Fact]
        public void BothWindowPositionSettingsDefaultToMinusOne()
        {
            var settings = new Properties.Settings();
            Assert.Equal(-1d, settings.PraticaHisWndTop);
            Assert.Equal(-1d, settings.PraticaHisWndLeft);
        }
    }
}
