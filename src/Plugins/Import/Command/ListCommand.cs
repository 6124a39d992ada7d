/*
 * Reads a folder definition (guid, name, type and colour) and finds or creates the matching folder
 * object for this command's category, then sends one ack. The category picks both the domain type
 * searched under the guid and the creation method. A new folder is coloured and registered under
 * the guid. An existing one is renamed and recoloured only in import mode 0 and left as is in
 * other modes.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;

using TT.Protocol;
using TT.Util;

using S = Slb.Ocean.Petrel.DomainObject.Seismic;


namespace TT.Plugins.Import.Command
{
	public class ListCommand : Command
	{
		private string category;

		public ListCommand( short importMode, string category ) : base( importMode )
		{
			this.category = category;
		}

		public override void Handle( DataReader reader, DataWriter writer, UCProgress progress )
		{
			String ack = "OK";

			// List Guid:
			Diag.Msg( 1, "REC: List guid\n" );
			String listGuid = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", listGuid );

			// List Name:
			Diag.Msg( 1, "REC: List name\n" );
			String listName = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", listName );

			// List Type (not used right now, always "ANY"):
			Diag.Msg( 1, "REC: List type\n" );
			// Read only to keep the wire order; the value is not used.
			short listType = reader.ReadShort();
			Diag.Msg( 1, "REC: got {0}\n", listType );

			// List Colour:
			Diag.Msg( 1, "REC: List colour\n" );
			Color color = reader.ReadColor();
			Diag.Msg( 1, "REC: got {0}\n", color.ToString() );

			// find parent collection if exists, create otherwise
			System.Type cType;
			// Categories without a case here, including CAT_SHAPE, are looked up as a plain
			// Collection.
			switch( category )
			{
				case CAT_INTERP: cType = typeof( InterpretationCollection ); break;
				case CAT_WELL: cType = typeof( BoreholeCollection ); break;
				case CAT_MODEL: case CAT_FED: cType = typeof( Slb.Ocean.Petrel.DomainObject.ModelCollection ); break;
				case CAT_SEISMIC: cType = typeof( S.SurveyCollection ); break;
				default: cType = typeof( Collection ); break;
			}
			Object coll = DroidMapper.Instance.GetFirstDomainObject( listGuid, cType );
			Diag.Msg( 1, "Got collection {0} for guid {1}\n", coll, listGuid );

			using( ITransaction trans = DataManager.NewTransaction() )
			{
				try
				{
					if( coll == null )
					{
						Diag.Msg( 0, "Creating new {0} {1}\n", GetListTypeName( category ), listName );
						switch( category )
						{
							case CAT_INTERP: coll = DomUtils.CreateInterpretationCollection( trans, listName ); break;
							case CAT_SHAPE: coll = DomUtils.CreateCollection( trans, listName ); break;
							case CAT_WELL: coll = DomUtils.CreateBoreholeCollection( trans, listName ); break;
							case CAT_MODEL: case CAT_FED: coll = DomUtils.CreateModelCollection( trans, listName ); break;
							case CAT_SEISMIC: coll = DomUtils.CreateSurveyCollection( trans, listName ); break;
							// An unknown category throws inside the try, so the message is sent as
							// the ack.
							default: throw new ServerException( "Invalid category type" );
						}
						DomUtils.SetDomainObjectColor( coll, color );
						// Registering the new folder under its guid lets the next record with this
						// guid update or skip it instead of creating a duplicate.
						DroidMapper.Instance.AddDroid( listGuid, (IIdentifiable)coll );
					}
					else if( importMode == 0 )
					{
						Diag.Msg( 0, "Updating {0} {1}\n", GetListTypeName( category ), listName );
						trans.Lock( coll );
						DomUtils.SetDomainObjectName( coll, listName );
						DomUtils.SetDomainObjectColor( coll, color );
					}
					else
					{
						Diag.Msg( 0, "Skipping existing {0} {1}\n", GetListTypeName( category ), listName );
					}
				}
				catch( Exception ex )
				{
					Diag.Msg( 0, "{0}\n{1}\n", ex.Message, ex.StackTrace );
					ack = "ERR-W: " + ex.Message;
				}
				finally
				{
					// Commit runs in finally, so it also runs after a failure.
					trans.Commit();
				}
			}

			// SEND:
			if( ack != "OK" ) Diag.Msg( 0, "{0}\n", ack );

			if( writer != null )
			{
				Diag.Msg( 1, "SEND: ack {0}\n", ack );
				writer.Write( ack );
				writer.Flush();
			}
		}

		/// <summary>
		/// Only builds log text; categories without a case, such as model or shape, are logged as
		/// "folder".
		/// </summary>
		private string GetListTypeName( string category )
		{
			string name = "folder";
			switch( category )
			{
				case CAT_INTERP: name = "interpretation folder"; break;
				case CAT_WELL: name = "well folder"; break;
				case CAT_SEISMIC: name = "survey folder"; break;
			}
			return name;
		}
	}
}
