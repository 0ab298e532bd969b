/*
 * Carries an integer disconnect reason as event data, through a COM-visible class that exposes
 * members only via its implemented interface.
 */
namespace meldetec {

using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), Guid("0C7262C2-71D8-46eb-8615-AC899404283F"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
public class tcpDisconnectedEventArgs : EventArgs, ITcpDisconnectedEventArgs
{
	private int FReason;
	
	public tcpDisconnectedEventArgs(int aReason)
	{
		FReason = aReason;
	}
	
	/// <summary>
	/// Read-only; the value set at construction cannot change afterwards.
	/// </summary>
	public int Reason
	{
		get { return FReason; }
	}
	
}
}
