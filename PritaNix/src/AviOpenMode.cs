using System.Windows.Forms;


namespace PritaNix
{
	#region Wrapper Enums and Structures

	// Open file mode
	internal enum AviOpenMode
	{
		Read = 0x0000,
		Write = 0x0001,
		Create = 0x1000,
		/// <summary>
		/// The same bits as Create and Write combined: 0x1000 | 0x0001.
		/// </summary>
		CreateWrite = 0x1001
	}
    

	
	#endregion
}
