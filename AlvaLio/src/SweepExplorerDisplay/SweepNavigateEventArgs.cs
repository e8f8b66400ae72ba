/*
 * Describes one navigation request: which display, which direction, and how many sweeps to
 * overlay.
 */
namespace AlvaLio.SweepExplorerDisplay
{
	using System;
	public class SweepNavigateEventArgs : EventArgs
	{
		/// <summary>
		/// Aliases share the values of the first three members, so SweepOnly equals Sweeps and Both
		/// equals SweepsAndAverages.
		/// </summary>
		public enum EnDisplay
		{
			Sweeps,
			Averages,
			SweepsAndAverages,
			// The sweep explorer (ExplorerPlugins) names the same displays so.
			SweepOnly = Sweeps,
			Averager = Averages,
			AverageOnly = Averages,
			Both = SweepsAndAverages,
		}

		public enum EnDirection
		{
			DoNotMove,
			Forward,
			Backward,
		}

		/// <summary>
		/// The view model passes its overlay count as numberOfSweeps.
		/// </summary>
		public SweepNavigateEventArgs(EnDisplay display, EnDirection direction, int numberOfSweeps)
		{
			Display = display;
			Direction = direction;
			NumberOfSweeps = numberOfSweeps;
		}

		public EnDisplay Display { get; }
		public EnDirection Direction { get; }
		public int NumberOfSweeps { get; }
	}
}
