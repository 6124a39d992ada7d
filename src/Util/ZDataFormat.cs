namespace TT.Util
{
	/// <summary>
	/// The Z data the peer gets, as ExportData's data formats: time, or depth.
	/// </summary>
	public enum ZDataFormat
	{
		DATA_FORMAT_TIME = 0,
		DATA_FORMAT_DEPTH = 1
	}
}
