namespace bambino.common.cell
{
	/// <summary>
	/// The cell and Wi-Fi data sent in a request's header. A field that is null or empty is
	/// unknown.
	/// </summary>
	public class CellData
	{
		public string m_lac;
		public string m_cellId;
		public string m_mcc;
		public string m_mnc;
		public string m_homeMcc;
		public string m_homeMnc;
		public string m_ucid;
		public string m_cellSignalStrength;
		public string m_wifiMAC;
		public string m_wifiSSID;
		public string m_wifiSignalStrength;
		public bool m_isValid;

		public virtual bool isValid(string value)
		{
			return value != null && value.Length > 0;
		}
	}
}
