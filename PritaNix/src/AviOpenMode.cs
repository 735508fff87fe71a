/*
 * Declares file open modes as bit flags; CreateWrite combines Create and Write.
 */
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
		CreateWrite = Create | Write
	}
    

	
	#endregion
}
