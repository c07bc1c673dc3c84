using System.Configuration.Install;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// Needed for COM registration
	/// </summary>
	[System.ComponentModel.RunInstaller(true)]
	public class ExtensionInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Kept only so the designer pattern can dispose it; it holds no components.
		/// </summary>
		private System.ComponentModel.Container components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		public ExtensionInstaller() : base()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		// Override the 'Install' method.
		public override void Install(IDictionary stateSaver)
		{
			// Call the base
			base.Install(stateSaver);

			// Register the assembly for COM
			try
			{
				// SetCodeBase records the assembly's path in the registry, so COM clients can load
				// it from where it was installed instead of the global assembly cache.
				RegistrationServices regSvcs = new RegistrationServices();
				// Registration failures are swallowed, so the install succeeds even when the
				// add-in is not registered for COM.
				bool result = regSvcs.RegisterAssembly(Assembly.GetExecutingAssembly(), AssemblyRegistrationFlags.SetCodeBase);
			}
			catch
			{
			}
		}

		// Override the 'Uninstall' method.
		public override void Uninstall(IDictionary savedState)
		{
			// Call the base
			base.Uninstall(savedState);
			
			// Unregister the assembly from COM
			try
			{
				RegistrationServices regSvcs = new RegistrationServices();
				// Unregistration errors are likewise ignored, so uninstall never fails here.
				bool result = regSvcs.UnregisterAssembly(Assembly.GetExecutingAssembly());
			}
			catch
			{
			}
		}
	}
}
