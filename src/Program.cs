/*
 * Loads the licensing library from a path given as the first argument, or else from the working
 * directory, or else from the application's base directory. It then validates a license file
 * embedded in this executable and reports the result as an exit code: 0 when validation completes,
 * 2 when the innermost exception's type is named NoLicenseException, and 1 otherwise. Every call
 * into the library goes through reflection on the single loaded assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace DeployLX.Licensing.v4.LicenseAuthorization {
	class Program {
		private static readonly string DlxName = "DeployLX.Licensing.v4.dll";

		private static Assembly _dlx;

		[STAThread]
		static int Main(string[] args) {
			try{
				string dlxPath = null;

				// An argument of "GAC" is not used as a path; it gets the same directory lookups
				// as no argument.
				if (args.Length > 0 && args[0] != "GAC") {
					dlxPath = args[0];
				} else if (File.Exists(DlxName)) {
					dlxPath = Path.GetFullPath(DlxName);
				} else {
					dlxPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DlxName);
				}

				try {
					_dlx = Assembly.LoadFrom(dlxPath);
					// The handler is registered only after _dlx is loaded, so it never returns
					// null for the library's name.
					AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
				}catch{
					return 1;
				}

				DoValidate();
				return 0;
			}catch(Exception e){
				Exception inner = e;
				// Reflection wraps thrown exceptions in TargetInvocationException, so unwrapping
				// reaches the library's own exception; its type is matched by name because that
				// type is not referenced at compile time.
				while (inner is TargetInvocationException && inner.InnerException != null) {
					inner = inner.InnerException;
				}
				if (inner.GetType().Name == "NoLicenseException") {
					return 2;
				}else{
					return 1;
				}
			}
		}

		static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
			// Any requested name with this prefix resolves to the already loaded assembly; other
			// names return null, so the handler does not resolve them.
			if (args.Name.StartsWith("DeployLX.Licensing.v4")) return _dlx;
			return null;
		}

		public static void DoValidate() {
			Type vInfoType = _dlx.GetType("DeployLX.Licensing.v4.LicenseValidationRequestInfo");
			object vInfo = Activator.CreateInstance(vInfoType);

			Assembly a = Assembly.GetExecutingAssembly();

			// Load reads the resource stream here, and the stream is disposed when this block
			// ends.
			using (Stream s = a.GetManifestResourceStream(typeof(Program), "runtime.lic")) {
				Type t = _dlx.GetType("DeployLX.Licensing.v4.LicenseFile");
				object o = Activator.CreateInstance(t);
				t.InvokeMember("Load", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, o, new object[]{s});
				vInfoType.InvokeMember("LicenseFile", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, vInfo, new object[]{o});
			}
			vInfoType.InvokeMember("OnlyCheckManualLicenseFile", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, vInfo, new object[]{true});


			//Prevent any Error UI from appearing
			vInfoType.InvokeMember("ShowFinalErrorReport", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, vInfo, new object[]{false});
			
			Type manager = _dlx.GetType("DeployLX.Licensing.v4.SecureLicenseManager");
			// Validate is given null, this program's type and the request info.
			object ret = manager.InvokeMember("Validate", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, new object[] { null, typeof(Program), vInfo});
			ret.GetType().InvokeMember("Flush", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, ret, null);
		}
	}
}
