/*
 * Checks that the survey named by the record is mapped and sends that result as an ack. On success
 * it reads the line's guid, name and type, keeps the type in LineType and sends a second "OK". A
 * missing survey ends the record after the first ack, without reading the line fields.
 */
using System;

using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Petrel = Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Protocol;
using TT.Util;


namespace TT.Plugins.Import.Command
{
	public class LineCommand : Command
	{
		/// <summary>
		/// Holds the type from the last record whose survey was found.
		/// </summary>
		public short LineType { get; private set; }

		public LineCommand( short importMode ) : base( importMode ) { }

		public override void Handle( DataReader reader, DataWriter writer, UCProgress progress )
		{
			String ack = "OK";

			// Survey Guid:
			Diag.Msg( 1, "REC: Survey guid\n" );
			String srvyGuid = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", srvyGuid );

			// Survey Name:
			Diag.Msg( 1, "REC: Survey name\n" );
			String srvyName = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", srvyName );

			SeismicCollection survey = (SeismicCollection)DroidMapper.Instance.GetFirstDomainObject(
				srvyGuid, typeof( SeismicCollection ) );
			if( survey == null ) ack = "ERR-W: Survey " + srvyName + " does not exist in Petrel";

			if( ack != "OK" ) Diag.Msg( 0, "{0}\n", ack );

			if( writer != null )
			{
				Diag.Msg( 1, "SEND: ack {0}\n", ack );
				writer.Write( ack );
				writer.Flush();
			}

			if( ack == "OK" )
			{
				// Line Guid:
				Diag.Msg( 1, "REC: Line guid\n" );
				String lineGuid = reader.ReadString();
				Diag.Msg( 1, "REC: got {0}\n", lineGuid );

				// Line Name:
				Diag.Msg( 1, "REC: Line name\n" );
				String lineName = reader.ReadString();
				Diag.Msg( 1, "REC: got {0}\n", lineName );

				// Line Type (streamer or cable #):
				Diag.Msg( 1, "REC: Line type\n" );
				LineType = reader.ReadShort();
				Diag.Msg( 1, "REC: got {0}\n", LineType );

				// Ack success
				if( writer != null )
				{
					Diag.Msg( 1, "SEND: OK\n" );
					// This second ack is "OK" whenever it is sent, because the line fields are not
					// checked.
					writer.Write( "OK" );
					writer.Flush();
				}
			}
		}
	}
}
