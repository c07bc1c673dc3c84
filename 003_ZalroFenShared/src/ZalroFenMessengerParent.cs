using System;
using System.Runtime.InteropServices;


namespace ZalroFen.Shared
{
	#region ZalroFenMessengerParent
	/// <summary>
	/// ZalroFenMessengerParent is an empty implementation of the
	/// IZalroFenMessengerParent interface, suitable for development use.
	/// The ZalroFen application itself will provide a concrete implementation
	/// of this interface.
	/// </summary>
	[ComVisible(true)]
	public class ZalroFenMessengerParent : IZalroFenMessengerParent
	{
		#region IZalroFenMessengerParent Members

		/// <summary>
		/// Serves as a default PipeName for development use (i.e. if the ZalroFen
		/// application is not parenting us, we provide a default server PipeName)
		/// </summary>
		public virtual string PipeName
		{
			// The empty string is not a valid port, so StartListen with this name throws from
			// Int32.Parse.
			get { return ""; }
		}

		/// <summary>
		/// Serves as a default SceneID for development use (i.e. where there is
		/// no actual ZalroFen and ZalroFenParent instance, this empty Guid will
		/// be used).
		/// </summary>
		public virtual string SceneID
		{
			get
			{
				Guid g = Guid.Empty;
				// The "B" format gives the Guid in braces, for example
				// {00000000-0000-0000-0000-000000000000}.
				return g.ToString("B");
			}
		}
		
		#endregion

	}

	#endregion

}
