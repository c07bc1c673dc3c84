using System;
using System.Runtime.InteropServices;

namespace ZalroFen.Shared
{
	#region IZalroFenMessengerParent
	/// <summary>
	/// IZalroFenMessengerParent provides an interface for the ZalroFen
	/// Messenger server class to access information from its parent application.
	/// </summary>
	[Guid("4e75dc08-680b-4c5f-af14-fb19044d056d"), ComVisible(true)]
	public interface IZalroFenMessengerParent
	{
		/// <summary>
		/// The name the messenger listens on; StartListen parses it as a port number.
		/// </summary>
		string PipeName { get; }
		/// <summary>
		/// The scene Guid as a string.
		/// </summary>
		string SceneID { get; }
	}

	#endregion
}
