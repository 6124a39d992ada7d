using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace TT.Util {
	/// <summary>
	/// Opens a help file from a temporary copy, one copy per source path, and deletes all copies
	/// when the application exits.
	/// </summary>
	public class CHMHelper {
		private static Dictionary<string,string> pathMap = new Dictionary<string,string>();
		private static bool exitHooked = false;
	
		public static void LaunchHelp( string chmFile ) {
			// for some reason the help engine locks the .chm file in the directory of the assembly
			// when another attempt is made to display a different help .chm file - which prevents
			// reinstallation... so we copy the help .chm to a %TEMP%-subdirectory and display it from there
			// first lookup if we already made a copy for the chmFile passed
			string tempPath = (pathMap.ContainsKey( chmFile ))? pathMap[chmFile] : null;
			if( tempPath == null ) {
				try {
					// A GUID name keeps the copies unique, so a file still locked by an earlier
					// help session is never overwritten.
					tempPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".chm";
					File.Copy( chmFile, tempPath );
					// A failed copy is not cached, so the copy is tried again on the next call.
					pathMap.Add( chmFile, tempPath );
				} catch( Exception ) {
					tempPath = null;
				}
			}

			// The handler is attached only once, however many help files get opened.
			if( !exitHooked ) {
				Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
				exitHooked = true;
			}
			
			// if tempPath is still null, we failed to do the copy and revert to the file in the assembly directory
			Process.Start( tempPath != null ? tempPath : chmFile );
		}

		static void Application_ApplicationExit(object sender, EventArgs e) {
			foreach( string path in pathMap.Values ) {
				try {
					// A file can still be locked by an open help viewer; delete failures are
					// ignored so that the remaining copies are still tried.
					File.Delete( path );
				} catch( Exception ) {}
			}
		}
	}
}
