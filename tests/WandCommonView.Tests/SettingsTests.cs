/*
 * Tests settings persistence and the filter model against a temp XML file that is unique to each
 * test instance and deleted in Dispose. Cloud settings round-trip through SaveState and LoadState
 * while StateSaved tracks unsaved edits. An unreadable file falls back to defaults and leaves a
 * message in the StringBuilder. The filter's presets and its day-only date comparison are also
 * checked.
 */
using System;
using System.IO;
using System.Text;
using UESSE.Touch.Data;
using UESSE.Touch.Data.Utility;
using Xunit;

namespace WandCommonView.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own file name and no
        /// test sees another's saved state.
        /// </summary>
        private readonly string m_sFile = Path.Combine(Path.GetTempPath(), "wand-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(m_sFile);
        }

        /// <summary>The cloud popup's rule: Applica saves; closing unsaved edits reloads the saved state.</summary>
        [Fact]
        public void SavedSettingsComeBackAndUnsavedEditsAreNotKept()
        {
            var sb = new StringBuilder();
            // The file does not exist yet, so this load yields defaults that already count as
            // saved.
            CloudSettings settings = CloudSettings.LoadState(m_sFile, sb);
            Assert.True(settings.StateSaved);
            Assert.False(settings.IsEnabledImportFromCloud);
            settings.IsEnabledImportFromCloud = true;
            settings.CloudFolder = "/tmp/cloud";
            Assert.False(settings.StateSaved);
            Assert.True(settings.SaveState(sb));

            settings.CloudFolder = "/tmp/other";
            Assert.False(settings.StateSaved);
            // Reloading reads the file, so it reflects the last SaveState and not the later edit
            // to CloudFolder.
            CloudSettings reloaded = CloudSettings.LoadState(m_sFile, sb);
            Assert.Equal("/tmp/cloud", reloaded.CloudFolder);
            Assert.True(reloaded.IsEnabledImportFromCloud);

            reloaded.Init();
            Assert.False(reloaded.IsEnabledImportFromCloud);
            Assert.Equal("*.jpg", reloaded.FileWatcherFilter);
            Assert.Equal(0, sb.Length);
        }

        [Fact]
        public void AnUnreadableFileGivesTheDefaultsAndAMessage()
        {
            File.WriteAllText(m_sFile, "<not xml");
            var sb = new StringBuilder();
            WebCamSettings settings = WebCamSettings.LoadState(m_sFile, sb);
            Assert.NotEqual(0, sb.Length);
            Assert.True(settings.EffettiSonoriON);
        }

        /// <summary>The filter popup's date rules compare dates alone; a preset sets its range.</summary>
        [Fact]
        public void FilterDatesCompareByDayAndPresetsSetTheirRange()
        {
            // 23:00 on 1 December and midnight on the same day compare equal because the time of
            // day is ignored.
            Assert.Equal(0, new DateTime(2026, 12, 1, 23, 0, 0).CompareShortDateTo(new DateTime(2026, 12, 1)));
            Assert.True(new DateTime(2026, 12, 2).CompareShortDateTo(new DateTime(2026, 12, 1, 23, 0, 0)) > 0);

            var filtri = new FiltriLavorazioni();
            filtri.IsDataConsegnaEntro1Settimana = true;
            Assert.Equal(DateTime.Today.AddDays(7), filtri.ADataPrevistaConsegna);
            Assert.False(filtri.IsDataConsegnaEntro2Settimane);
            filtri.IsDataEntrataOggi = true;
            Assert.Equal(DateTime.Today, filtri.DaDataEntrata);
            filtri.Targa = "AB1";
            Assert.Contains("Targa: AB1", filtri.DescrizioneFiltri);
        }
    }
}
