namespace PritaNix
{
	/// <summary>
	/// Video codecs for AviWriter, each as the FOURCC code that names it (its four characters read
	/// as a little-endian uint).
	/// </summary>
	public class AviCompression
	{
		public const uint Indeo5 = 0x30355649;			// "IV50"
		public const uint DivX = 0x58564944;			// "DIVX"
		public const uint XviD = 0x44495658;			// "XVID"
		public const uint MicrosoftMPEG4 = 0x3234504D;	// "MP42"
	}
}
