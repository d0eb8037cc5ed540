/*
 * Reads resources embedded in this assembly by manifest name, as a raw stream, as a reader or as
 * whole text. For a missing name the stream and reader forms return null and leave disposal to the
 * caller, while the text form throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrideDor.dll.Resourcer
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    static class ResourceHelper
    {
        static Assembly assembly = typeof(ResourceHelper).GetTypeInfo().Assembly;

        public static Stream AsStream( string resourcePath )
		{
			return assembly.GetManifestResourceStream( resourcePath );
		}

		public static StreamReader AsStreamReader( string resourcePath )
		{
			var stream = assembly.GetManifestResourceStream( resourcePath );

			if ( stream == null )
				return null;

			return new StreamReader( stream );
		}

		public static string AsString( string resourcePath )
		{
			StreamReader reader = null;
			Stream stream = null;

			try
			{
				stream = assembly.GetManifestResourceStream( resourcePath );

				if ( stream == null )
					throw new Exception( $"Could not find a resource named '{resourcePath}'." );

				reader = new StreamReader( stream );
				return reader.ReadToEnd();
			}

			finally
			{
				// Disposing the reader also closes the stream; the second dispose covers the case
				// where no reader was made.
				reader?.Dispose();
				stream?.Dispose();
			}
		}
	}
}
