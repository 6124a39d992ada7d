namespace TT.Util
{
	/// <summary>
	/// The surface types whose trimeshes are keyed by host guid plus ":" plus the type, as STRI
	/// stores them (CDAType codes).
	/// </summary>
	public enum GuidPrefixType : short
	{
		Time = CDAType.EDPR,
		Depth = CDAType.EDSF,
		RDT = CDAType.EDPS,
		Residual = CDAType.EDDW
	}
}
