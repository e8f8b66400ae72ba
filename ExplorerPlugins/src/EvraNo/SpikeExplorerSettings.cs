/*
 * Holds the spike explorer's saved settings, which wrap the display control's settings, and turns
 * them into XML and back with YAXLib. A new instance starts at version 1; FromXmlString rebuilds
 * one from a settings node string.
 */
namespace ExplorerPlugins.EvraNo
{
	using CaldaNor;
	using AlvaLio.SpikeExplorerDisplay;
	using ValreMex;
	using BranelorSDK.Utilities;
	using YAXLib;


	public class SpikeExplorerSettings : ExplorerSettingsWithEvents
	{
		/// <summary>Settings for the display control.</summary>
		public SpikeExplorerDisplaySettings SpikeExplorerDisplaySettings { get; set; }

		public SpikeExplorerSettings ()
		{
			this.Version = 1;
			// Created here so the property is not null on a freshly built instance.
			this.SpikeExplorerDisplaySettings = new SpikeExplorerDisplaySettings();
		} //SpikeExplorerSettings


		public static ResultTuple FromXmlString (string xmlSettingsNodeString, out SpikeExplorerSettings settings)
		{
			// YAXLib warnings, not just errors, are raised as exceptions under this policy.
			return YaxSerialization.FromXmlString (xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
		} //FromXmlString


		public override string GetXmlString ()
		{
			return YaxSerialization.ToXmlString (this);
		} //GetXmlString

	}//class SpikeExplorerSettings
}
