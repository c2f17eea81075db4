// Stand-in for the licensing library that src/Program.cs loads at run time, written from
// Program's calls alone. It holds no vendor key, so it can verify no license: it always refuses.
using System;
using System.IO;
using System.Xml;

namespace DeployLX.Licensing.v4 {
	public class LicenseValidationRequestInfo {
		public LicenseFile LicenseFile { get; set; }
		public bool OnlyCheckManualLicenseFile { get; set; }
		public bool ShowFinalErrorReport { get; set; }
	}

	public class LicenseFile {
		// Reads the license file as XML: a null stream or one that is not well-formed throws.
		public void Load(Stream stream) {
			new XmlDocument().Load(stream);
		}
	}

	public class NoLicenseException : Exception {
		public NoLicenseException(string message) : base(message) {}
	}

	public static class SecureLicenseManager {
		public static object Validate(object instance, Type type, LicenseValidationRequestInfo info) {
			throw new NoLicenseException("No key to verify a license with: every request is refused.");
		}
	}
}
