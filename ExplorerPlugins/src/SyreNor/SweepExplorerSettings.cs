/*
 * Holds the sweep explorer's settings and converts them to and from XML through YAXLib, with only
 * some paths written out and older files still loading.
 */
using Branelor.DataInterface;
using CaldaNor;
using GalteLio.Persistence;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Instruments.Accessories;
using AlvaLio.SweepExplorerDisplay;
using YAXLib;
using BranelorSDK.Utilities;


namespace ExplorerPlugins.SyreNor
{
	using CaldaNor;

	using System;

	public class SweepExplorerSettings : InstrumentSettings
	{
		public string PathToConfigFiles { get; set; }

		public string PathToDataFiles { get; set; }

		/// <summary>
		/// Not serialized, so after FromXmlString these paths keep their default until code assigns
		/// them.
		/// </summary>
		[YAXDontSerialize]
		public string PathToCampdenAbetFiles { get; set; }

		[YAXDontSerialize]
		public string PathToCampdenVideoFiles { get; set; }

		[YAXDontSerialize]
		public string PathToUserConfig { get; set; }

		[YAXDontSerialize]
		public string PathToAnnotationFile { get; set; }

		/// <summary>
		/// XML without this element loads without error and gives false.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool OpenFileWithFileDialog { get; set; }

		public SweepExplorerDisplaySettings SweepExplorerDisplaySettings { get; set; }

		/// <summary>
		/// A missing element raises no error, so files lacking the average display settings still
		/// load.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public SweepExplorerDisplaySettings SweepExplorerAverageDisplaySettings { get; set; }

		public int SelectedArrayIndex { get; set; }

		public SweepExplorerSettings()
		{

			// Version 1 is written with the XML for this settings format.
			Version = 1;

			SweepExplorerDisplaySettings = new SweepExplorerDisplaySettings();
			SweepExplorerAverageDisplaySettings = new SweepExplorerDisplaySettings();
		}

		public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SweepExplorerSettings settings)
		{
			// Warnings and errors are both thrown here rather than collected.
			return YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
		}

		public override string GetXmlString()
		{
			return YaxSerialization.ToXmlString(this);
		}
	}
}
