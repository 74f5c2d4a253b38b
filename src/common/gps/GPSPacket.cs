namespace bambino.common.gps
{
	/// <summary>
	/// A GPS fix. m_source 0 is the device's own receiver; -1 in m_velocity, m_heading, m_HDOP
	/// and m_posAccuracy means unknown.
	/// </summary>
	public class GPSPacket
	{
		public int m_source;
		public int m_lat;
		public int m_lon;
		public int m_velocity = -1;
		public int m_heading = -1;
		public int m_HDOP = -1;
		public int m_posAccuracy = -1;
	}
}
