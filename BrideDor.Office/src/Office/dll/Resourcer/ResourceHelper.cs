using System;
using System.IO;
using System.Reflection;

namespace BrideDor.Office.dll.Resourcer {
	/// <summary>
	/// Resource Access Helper Class
	/// </summary>
	internal static class ResourceHelper {
		/// <summary>
		/// Initialize static class ResourceHelper
		/// </summary>
		static ResourceHelper() {
		}		   

		private static Assembly assembly = typeof(ResourceHelper).GetTypeInfo().Assembly;

		/// <summary>
		/// Gets resource Stream from resource name.
		/// </summary>
		/// <param name="ResourceName">Name of the resource.</param>
		/// <returns>Resource stream.</returns>
		public static Stream AsStream(string ResourceName) {
			return assembly.GetManifestResourceStream(ResourceName);
		}
		/// <summary>
		/// Get a StreamReader for a resource name.
		/// </summary>
		/// <param name="ResourceName">Name of the resource.</param>
		/// <returns>StreamReader for the resource </returns>
		public static StreamReader AsStreamReader(string ResourceName) {
			Stream Reader = assembly.GetManifestResourceStream(ResourceName);
			if(Reader == null) {
				return null;
			}
			return new StreamReader(Reader);
		}

		/// <summary>
		/// Gets string from resource name.
		/// </summary>
		/// <param name="ResourceName">Name of the resource.</param>
		/// <returns>Resource string.</returns>
		public static string AsString(string ResourceName) {
			StreamReader Reader = null;
			Stream TheStream = null;

			try {
				TheStream = assembly.GetManifestResourceStream(ResourceName);

				if(TheStream == null) {
					throw new Exception("Could not find a resource named '" + ResourceName + "'.");
				}

				Reader = new StreamReader(TheStream);
				return Reader.ReadToEnd();
			}
			finally {
				if(Reader != null) {
					Reader.Dispose();
				}

				if(TheStream != null) {
					TheStream.Dispose();
				}
			}
		}
	}
}
