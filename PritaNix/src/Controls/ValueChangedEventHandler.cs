/*
 * Declares a callback that receives only the sender object, with no event data.
 */
using System;

namespace PritaNix.Controls
{
	public delegate void ValueChangedEventHandler(System.Object Sender);



}
