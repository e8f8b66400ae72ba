using System;
using System.IO;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;
using GalteLio.InstrumentManagement;
using GalteLio.Persistence;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A setup with a renamed instrument is saved and loaded again, then added and initialized in
    /// the program's order.
    /// </summary>
    public class ExperimentSetupTests
    {
        [Fact]
        public void RenamedInstrumentKeepsItsNameThroughSaveAndLoad()
        {
            string folder = Path.Combine(Path.GetTempPath(), "setup_" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                var instrument = new NamedInstrument();
                instrument.Initialize();
                instrument.SetUserDefinedName("Left hemisphere");
                var control = new InstrumentControl();
                control.AddInstrument(Tuple.Create((IBranelorExtensionMetadata)BranelorExtensionMetadataAttribute.GetFrom(typeof(NamedInstrument)), (IMultichannelSuiteInstrument)instrument), false, null);
                string file = Path.Combine(folder, "setup.msa");
                var persistence = new ExperimentSetupPersistance("Tests", "1.0");
                Assert.True(persistence.SaveToXmlFile(file, "renamed", control, new ExperimentDiagramSettings()).IsOK());

                ExperimentSetupLoadResult loaded = persistence.LoadFromXmlFile(file, folder, folder);

                Assert.False(loaded.LoadFailed || loaded.HasFailedInstruments());
                var reloaded = (NamedInstrument)Assert.Single(loaded.LoadedInstruments).Item2;
                Assert.True(new InstrumentControl().AddInstrument(loaded.LoadedInstruments[0], true, null).IsOK());
                reloaded.Initialize();
                Assert.Equal("Left hemisphere", reloaded.UserDefinedInstrumentName);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Like the explorers, it makes the view its name goes to only in Initialize.
        /// </summary>
        [BranelorExtensionMetadata(UniqueName = "NamedTestInstrument", DisplayName = "Named Test Instrument", Guid = "6B0E2C51-3F4A-4D8E-9A27-1C5D7E9F0B13", DeviceCategory = "DataProcessing")]
        private class NamedInstrument : InstrumentBase
        {
            private string[] view;

            public void Initialize()
            {
                view = new[] { UserDefinedInstrumentName };
            }

            protected override void HandleUserDefinedInstrumentNameChanged()
            {
                view[0] = UserDefinedInstrumentName;
            }
        }
    }
}
