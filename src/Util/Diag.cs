using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace TT.Util {
    /// <summary>
	/// A static debugging support class: defines one or more output
	/// listeners ("widgets") and writes output to one (or all?) of them.
	/// </summary>
	public class Diag {
		private static TextWriter formWriter = null;
		private static TextWriter fileWriter = null;
		private static TextBox widget;
		private static int formLevel = 0;
		private static int fileLevel = 1;

		/// <summary>
		/// Levels: L_0 and LEVEL_PROCESS are always written; MSG_CE_DEBUG traces what is sent and
		/// received.
		/// </summary>
		public const int L_0 = 0;
		public const int LEVEL_PROCESS = 0;
		public const int MSG_CE_DEBUG = 1;

		/// <summary>
		/// Message kinds: Receive traces at MSG_CE_DEBUG, Warn and Error are written at L_0.
		/// </summary>
		public enum MsgType { Receive, Warn, Error }

		public static void Msg( MsgType type, string format, params object[] items ) {
			Msg( type == MsgType.Receive ? MSG_CE_DEBUG : L_0, format, items );
		}

        /// <summary>
		/// direct debug output to specified file
		/// </summary>
		/// <param name="file"></param>
		public static void SetFile( string file ) {
			if( fileWriter != null ) fileWriter.Close();
			// StreamWriter overwrites an existing file.
			if( file != null ) fileWriter = new StreamWriter( file );
			else fileWriter = null;
		}
        
		/// <summary>
		/// Direct debug output to the specified TextBox (thread-safe-widget)
		/// for now, we only support one textbox
		/// </summary>
		/// <param name="textbox"></param>
		public static void SetWidget( TextBox textbox ) {
			widget = textbox;
			// The TextBox is also kept separately for its Visible and InvokeRequired checks.
			formWriter = textbox != null ? new TextBoxStreamWriter( textbox ) : null;
		}

		private class TextBoxStreamWriter : TextWriter {
			private string buffer;
			private TextBox output = null;

			public TextBoxStreamWriter( TextBox output ) {
				this.output = output;
				buffer = "";
			}

			public override void  Write(char value)
			{
				base.Write( value );
				buffer += value.ToString();
				// just write out one line at a time
				if( value == '\n' ) {
					// Buffers text until a newline, so that each AppendText call adds a whole
					// line.
					output.AppendText( buffer );
					buffer = "";
				}
			}

			public override void  Flush()
			{
				base.Flush();
				// The buffer is not cleared here, so a later newline writes the same text again.
				output.AppendText( buffer );
			}

			public override System.Text.Encoding Encoding {
				get { return Encoding.UTF8; }
			}
		}

		/// <summary>
		/// Only the form level can be changed; the file level stays at 1.
		/// </summary>
		public static int Level { get { return formLevel; } set { formLevel = value; } }


		public static void Exception( Exception e ) {
			delExceptionDelegate he = new delExceptionDelegate( Exception );
			string outStr = "An unexpected exception occurred: " + e.Message + "\n";
			outStr += e.StackTrace + "\n";
			outStr += "\nPlease save & exit Petrel, and report this exception to Syledor Geoscience Limited\n";
			if( widget != null && widget.Visible ) {
				if( widget.InvokeRequired ) {
					// Calls from other threads are marshalled to the UI thread, and that call also
					// writes to the file. Returning here keeps the text from being written to the
					// file twice.
					widget.Invoke( he, new object[]{ e } ); 
					return; 
				} else {
					Msg( formWriter, 0, formLevel, outStr );
				}
			}
			if( fileWriter != null ) {
				Msg( fileWriter, 0, fileLevel, outStr );
				fileWriter.Flush();	
			}
		}
        
		private delegate void delExceptionDelegate( Exception e );

		public static void Msg( int alevel, string text ) {
			if( widget != null && widget.Visible ) {
				if( widget.InvokeRequired ) { 
					// Same marshalling as in Exception; the file write happens inside the
					// marshalled call.
					widget.Invoke( new delMessageDelegate2( Msg ), new object[]{ alevel, text } ); 
					return; 
				} else {
					Msg( formWriter, alevel, formLevel, text );
				}
			}
			if( fileWriter != null ) {
				Msg( fileWriter, alevel, fileLevel, text );
				fileWriter.Flush();
			}
		}

		private delegate void delMessageDelegate2( int alevel, string format );

		public static void Msg( int alevel, string format, params object[] items ) {
			if( widget != null && widget.Visible ) {
				if( widget.InvokeRequired ) { 
					widget.Invoke( new delMessageDelegate3( Msg ), new object[]{ alevel, format, items } ); 
					return; 
				} else {
					Msg( formWriter, alevel, formLevel, format, items );
				}
			}
			if( fileWriter != null ) {
				Msg( fileWriter, alevel, fileLevel, format, items );
				fileWriter.Flush();
			}

		}

		private delegate void delMessageDelegate3( int alevel, string format, params object[] items );

		private static void Msg( TextWriter writer, int alevel, int level, string text ) {
			text = text.Replace( "\n", "\r\n" );
			// Level 0 is always written with no prefix. Positive levels are written up to the
			// current level, and negative levels only on an exact match. For example, at level 1,
			// levels 0 and 1 are written but 2 is not.
			if( alevel == 0 ) writer.Write( text );
			else if( ( alevel >= 0 && alevel <= level) || ( alevel < 0 && alevel == level ) ) writer.Write( "<{0}> {1}", alevel, text );
		}

		private static void Msg( TextWriter writer, int alevel, int level, string format, params object[] items ) {
			format = format.Replace( "\n", "\r\n" );

			// Null arguments are shown as "<null>" instead of blank; note that this changes the
			// caller's array.
			for( int i=0; i<items.Length; i++ ) if( items[i] == null ) items[i] = "<null>";
			if( alevel == 0 ) writer.Write( format, items );
			else if( ( alevel >= 0 && alevel <= level) || ( alevel < 0 && alevel == level ) ) {
				writer.Write( "<{0}> ", alevel );
				writer.Write( format, items );
			}
		}
	}

}
