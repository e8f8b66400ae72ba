namespace AlvaLio.SweepExplorerDisplay
{
	using System;
	public class SweepNavigateEventArgs : EventArgs
	{
		public enum EnDisplay
		{
			Sweeps,
			Averages,
			SweepsAndAverages,
		}

		public enum EnDirection
		{
			DoNotMove,
			Forward,
			Backward,
		}

		/// <summary>
		/// NumberOfSweeps is the overlay count, how many sweeps to fetch around the current
		/// position.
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
