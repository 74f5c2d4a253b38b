namespace bambino.common.gps
{
	public interface IGPSReader
	{
		/// <summary>
		/// Pauses reading GPS while true, for the time a request runs.
		/// </summary>
		void suspend(bool suspend);
	}
}
