/*
 * Reads one 3D horizon record from the client, finds or creates the objects it needs, then
 * replaces their samples with the values sent. The objects are the survey, the interpretation
 * folder, the horizon, its 3D interpretation on that survey and, if a name was sent, a property.
 * Handle drives the whole sequence: the private lookup helpers supply domain objects, and
 * HandleHorizInterp3D or HandleHorizProperty3D write the samples. The ack string is shared state:
 * each stage runs only while it is still "OK", and the first error text is what is sent. Fields
 * must be read in wire order, and the value count and float array are read only after an "OK" ack.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;

using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Geometry;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.UI;

using TT.Protocol;
using TT.Util;

using S = Slb.Ocean.Petrel.DomainObject.Seismic;


namespace TT.Plugins.Import.Command
{
	public class Hzaz3dCommand : Command
	{
		/// <summary>
		/// Tolerance for the spacing and corner comparisons in IsValidCollection; a spacing of
		/// 25.0004 matches 25.0, but 25.002 does not.
		/// </summary>
		private const float FLT_TOL = 0.001f;
		/// <summary>
		/// When the incoming hzaz guid equals this value, Handle finds the 3D interpretation
		/// through the host horizon guid instead of through its own guid.
		/// </summary>
		private const string HIRES_FMWK_MODEL_GUID = "533327d150058-69cd96fe-567b6052";
		/// <summary>
		/// Property definitions keyed by property name; consulted only when
		/// GetCreateHorizonProperty3D must create a property that does not exist yet.
		/// </summary>
		Dictionary<string, HadfCommand> hadfMap;
		private string listGuid;
		private Color color;
		/// <summary>
		/// Compared with "DEPTH" and "TIME" only when a property definition has Type 1, to pick its
		/// template.
		/// </summary>
		private string clientDomain;
		/// <summary>
		/// Protocol version 18 or later adds the hadf guid and name fields to the record.
		/// </summary>
		private int clientProtoVer;

		public Hzaz3dCommand(short importMode, Color color, string listGuid, Dictionary<string, HadfCommand> hadfMap,
			string clientDomain, int clientProtoVer ) : base( importMode )
		{
			this.listGuid = listGuid;
			this.color = color;
			this.hadfMap = hadfMap;
			this.clientDomain = clientDomain;
			this.clientProtoVer = clientProtoVer;
		}

		public override void Handle( DataReader reader, DataWriter writer, UCProgress progress )
		{
			string ack = "OK";
			// Converts the incoming corner XY pairs before they are compared with survey lattice
			// corners.
			TTXYConverter xyConv = new TTXYConverter( 1 );

			// Hzaz guid:
			Diag.Msg( 1, "REC: Hzaz guid\n" );
			String hzazGuid = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", hzazGuid );

			// Hzaz name:
			Diag.Msg( 1, "REC: Hzaz name\n" );
			String hzazName = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", hzazName );

			// Hrzn guid:
			Diag.Msg( 1, "REC: Hrzn guid\n" );
			String hrznGuid = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", hrznGuid );

			// Hrzn name:
			Diag.Msg( 1, "REC: Hrzn name\n" );
			String hrznName = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", hrznName );

			String hadfGuid = "";
			String hadfName = "";
			// Below version 18 these two fields are not on the wire, so hadfName stays empty and
			// only horizon Z values are imported.
			if( clientProtoVer >= 18 ) // handle older releases 
			{
				// Hadf guid:
				Diag.Msg( 1, "REC: Hadf guid\n" );
				hadfGuid = reader.ReadString();
				Diag.Msg( 1, "REC: got {0}\n", hadfGuid );

				// Hadf name:
				Diag.Msg( 1, "REC: Hadf name\n" );
				hadfName = reader.ReadString();
				Diag.Msg( 1, "REC: got {0}\n", hadfName );
			}
			// "TWT" becomes "TWT (T7)"; the suffixed name is what the property lookup and the
			// hadfMap key use afterwards.
			if( hadfName == "TWT" || hadfName == "Z" ) hadfName += " (T7)";

			// Data mask:
			Diag.Msg( 1, "REC: Data mask\n" );
			// Bit value 2 picks the depth domain when a new horizon must be created: mask 3 gives
			// depth, mask 1 gives time.
			short dataMask = reader.ReadShort();
			Diag.Msg( 1, "REC: got {0}\n", dataMask );

			// Srvy guid:
			Diag.Msg( 1, "REC: Srvy guid\n" );
			String srvyGuid = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", srvyGuid );

			// Srvy name:
			Diag.Msg( 1, "REC: Srvy name\n" );
			String srvyName = reader.ReadString();
			Diag.Msg( 1, "REC: got {0}\n", srvyName );

			// 8 corner pt doubles:
			Diag.Msg( 1, "REC: 8 corner point doubles\n" );
			// Values come as X,Y pairs; the loop below builds four points from the first eight.
			double[] corners = reader.ReadDoubleArray();
			Diag.Msg( 1, "REC got {0} doubles\n", corners.Length );

			Point2[] cnrPts = new Point2[4];
			// Point i takes corners[2i] and corners[2i+1], e.g. point 2 uses indexes 4 and 5.
			for( int i = 0; i < 4; i++ ) cnrPts[i] = xyConv.Convert( new Point2( corners[i * 2], corners[i * 2 + 1] ) );

			// row spacing
			Diag.Msg( 1, "REC: row spacing\n" );
			float rowSpacing = reader.ReadFloat();
			Diag.Msg( 1, "REC got {0}\n", rowSpacing );
			Diag.Msg( 1, "REC: col spacing\n" );
			float colSpacing = reader.ReadFloat();
			Diag.Msg( 1, "REC got {0}\n", colSpacing );

			// An empty survey guid skips the mapped lookup and goes straight to geometry matching.
			SeismicCollection obj = (srvyGuid != "") ?
				(SeismicCollection) DroidMapper.Instance.GetFirstDomainObject( srvyGuid, typeof( SeismicCollection ) ) : null;
			if( null == obj )
			{
				// can't find it by guid, try by match
				List<SeismicCollection> surveyList = DomUtils.GetAllSeismicCollections();
				// The first survey whose lattice spacing and corners agree within FLT_TOL is
				// taken.
				foreach( SeismicCollection posCollection in surveyList )
				{
					if( IsValidCollection( posCollection, cnrPts, rowSpacing, colSpacing ) )
					{
						obj = posCollection;
						break; // found it
					}
				}
				if( null == obj ) ack = "ERR-W: Associated survey object does not exist";
			}

			InterpretationCollection collection = null;
			if( ack == "OK" ) // survey OK
			{
				// A non-empty guid names a mapped folder; otherwise the folder is found by name
				// under the seismic project, and without a seismic project it stays null and fails
				// below.
				if( listGuid != "" )
				{
					// find named collection
					collection = (InterpretationCollection)
						DroidMapper.Instance.GetFirstDomainObject( listGuid, typeof( InterpretationCollection ) );
				}
				else
				{
					// client search folder, find collection
					if( SeismicRoot.Get( PetrelProject.PrimaryProject ).HasSeismicProject )
					{
						SeismicProject seismicProject = SeismicRoot.Get( PetrelProject.PrimaryProject ).SeismicProject;
						collection = DomUtils.FindInterpretationCollectionByName( seismicProject, DomUtils.ALL_HRZN_INTERP_LIST )
					;
					}
				}
				if( collection == null ) ack = "ERR-W: Cannot find specified list";
			}

			HorizonInterpretation3D h3d = null;
			HorizonInterpretation hrzn = null;
			if( ack == "OK" ) // collection OK
			{
				// The 3D interpretation comes from the host horizon's interpretations on this
				// survey. If its name differs from hzazName, both references are cleared so a
				// fresh horizon and 3D interpretation are created below.
				if( hzazGuid == HIRES_FMWK_MODEL_GUID )
				{
					hrzn = (S.HorizonInterpretation)DroidMapper.Instance.GetFirstDomainObject( hrznGuid, typeof( S.HorizonInterpretation ) );
					if( hrzn != null )
					{
						h3d = GetHorizonInterpretation3D( hrzn, obj );
						if( null != h3d && h3d.Name != hzazName )
						{
							hrzn = null;
							h3d = null;
						}
					}
					else
					{
						ack = "ERR-W: Cannot find host horizon for logical";
					}
				}
				else
				{
					// If no 3D interpretation is mapped to this guid, FindHorizonForHzaz looks for
					// a horizon with this horizon guid that has no 3D interpretation on the survey
					// yet. A null result leads to creating a new horizon.
					h3d = (HorizonInterpretation3D)DroidMapper.Instance.GetFirstDomainObject( hzazGuid, typeof( HorizonInterpretation3D ) );
					if( null != h3d )
					{
						hrzn = h3d.HorizonInterpretation;
					}
					else
					{
						hrzn = FindHorizonForHzaz( hrznGuid, obj );
					}
				}
			}

			// create new hzaz, if not specified:
			if( ack == "OK" )
			{
				if( null == h3d )
				{
					using( ITransaction trans = DataManager.NewTransaction() )
					{
						try
						{
							if( hrzn == null )
							{
								Diag.Msg( 0, "Creating new horizon {0}...\n", hrznName );
								hrzn = DomUtils.CreateHorizonInterpretation( trans, collection, hrznName, hrznGuid, color,
									(dataMask & 2) != 0 ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME );
							}
							// Thrown inside the try so the message becomes the ack.
							if( null == hrzn ) throw new ServerException( "Failed to create horizon interpretation" );

							trans.Lock( hrzn );
							h3d = hrzn.CreateHorizonInterpretation3D( obj );
							// Registers the new 3D interpretation under the hzaz guid so later
							// records with the same guid find it.
							DroidMapper.Instance.AddDroid( hzazGuid, h3d );
						}
						catch( Exception ex )
						{
							Diag.Msg( 0, "{0}\n{1}\n", ex.Message, ex.StackTrace );
							ack = "ERR-W: " + ex.Message;
						}
						finally
						{
							// Commit runs in finally, so it also runs after a failure inside the
							// try.
							trans.Commit();
						}
					}
				}
				else if( importMode == 2 )
				{
					// This non-"OK" text is sent to the client, and no sample data is read for
					// this record.
					ack = "Skipping existing horizon " + hrznName + " data for survey " + srvyName;
				}
			}

			// hadf
			S.HorizonProperty3D h3dp = null;
			// A property is resolved only when a property name was sent.
			if( ack == "OK" && !hadfName.Equals( "" ) ) h3dp = GetCreateHorizonProperty3D( h3d, hadfName, ref ack );

			if( ack != "OK" ) Diag.Msg( 0, "{0}\n", ack );

			// With no writer no ack is sent, but an "OK" record still has its sample data read
			// below.
			if( writer != null )
			{
				Diag.Msg( 1, "SEND: ack {0}\n", ack );
				writer.Write( ack );
				writer.Flush();
			}

			if( ack == "OK" )
			{
				try
				{
					// Three progress steps: one after the floats arrive and two inside the sample
					// handler.
					progress.PushLevel( null, 3 );
					Diag.Msg( 1, "REC: num values\n" );
					// Values come four per sample, so the log divides by 4: 400 values is 100
					// samples. A count of zero reads no float array and sends "OK" again.
					int numValues = reader.ReadInt();
					Diag.Msg( 1, "REC got {0}\n", numValues );
					if( numValues > 0 )
					{
						if( null == h3dp ) Diag.Msg( 0, "Importing {0} values for horizon {1} and survey {2}...\n", numValues / 4, hrznName, srvyName );
						else Diag.Msg( 0, "Importing {0} values for property {1} on horizon {2} and survey {3}...\n", numValues / 4, h3dp.Name, hrznName, srvyName );
						Diag.Msg( 1, "REC: floats\n" );
						float[] floats = reader.ReadFloatArray();
						Diag.Msg( 1, "REC got {0} floats\n", floats.Length );
						progress.Increment( 1 );

						// parent UI may have aborted
						if( progress.IsAborted ) throw new UserAbortException();

						// With no property name the values become horizon Z samples; otherwise
						// they become samples of the resolved property.
						ack = (hadfName.Equals( "" )) ?
							HandleHorizInterp3D( h3d, obj, floats, hzazName, progress ) :
							HandleHorizProperty3D( h3d, obj, h3dp, floats, hzazName, progress );
					}
				}
				catch( Exception ex )
				{
					// A user abort is rethrown to the caller without a second ack; any other error
					// becomes the second ack.
					if( !Command.InstanceOf( ex, typeof( UserAbortException ) ) )
					{
						Diag.Msg( 0, "{0}\n{1}\n", ex.Message, ex.StackTrace );
						ack = "ERR-W: " + ex.Message;
					}
					else
					{
						throw ex;
					}
				}
				finally
				{
					// Balances PushLevel even when the abort is rethrown.
					progress.PopLevel();
				}

				if( ack != "OK" ) Diag.Msg( 0, "{0}\n", ack );

				// Second ack, reporting the result of writing the samples.
				if( writer != null )
				{
					Diag.Msg( 1, "SEND: ack {0}\n", ack );
					writer.Write( ack );
					writer.Flush();
				}
			}
		}

		/// <summary>
		/// Returns the 3D interpretation's property whose name matches exactly, or creates one from
		/// the hadfMap definition. Type 3, or Type 1 with a DEPTH client, uses the depth template.
		/// Type 2, or Type 1 with a TIME client, uses the time template. Any other type uses the
		/// unit-domain template, which is created if none exists. Errors are reported through ack,
		/// and the property returned may then be null.
		/// </summary>
		private S.HorizonProperty3D GetCreateHorizonProperty3D( S.HorizonInterpretation3D hor3d, string hadfName, ref string ack )
		{
			S.HorizonProperty3D prop = null;
			foreach( S.HorizonProperty3D p in hor3d.HorizonProperty3Ds )
			{
				if( p.Name == hadfName )
				{
					prop = p;
					break;
				}
			}
			if( null == prop )
			{
				if( hadfMap.ContainsKey( hadfName ) )
				{
					HadfCommand hadf = hadfMap[hadfName];
					Slb.Ocean.Petrel.DomainObject.Template template = null;
					if( hadf.Type == 3 || ( hadf.Type == 1 && clientDomain == "DEPTH" ) )
						template = Domain.ELEVATION_DEPTH.Template;
					else if( hadf.Type == 2 || ( hadf.Type == 1 && clientDomain == "TIME" ) )
						template = Domain.ELEVATION_TIME.Template;
					else template = TTUnits.GetTemplateForUDomain( hadfMap[hadfName].UDomain, false );

					using( ITransaction trans = DataManager.NewTransaction() )
					{
						try
						{
							if( template == null )
							{
								template = TTUnits.CreateTTTemplateForUDomain( trans, hadf.UDomain, false );
								Diag.Msg( 0, "Created new template {0}\n", template.Name );
							}
							trans.Lock( hor3d );
							prop = hor3d.CreateProperty( template );
							// Naming the property makes the next record with this name find it in
							// the loop above instead of creating another.
							prop.Name = hadfName;
						}
						catch( Exception ex )
						{
							Diag.Msg( 0, "{0}\n{1}\n", ex.Message, ex.StackTrace );
							ack = "ERR-W: " + ex.Message;
						}
						finally
						{
							trans.Commit();
						}
					}
				}
				else
				{
					// A property name without a definition in hadfMap cannot be created, so null
					// is returned with this error.
					ack = "ERR-W: missing HADF definition for attribute name";
				}
			}
			return prop;
		}

		/// <summary>
		/// Writes property samples from floats taken in groups of four: row id, column id and value
		/// at offset 2; offset 3 is not read here.
		/// </summary>
		private String HandleHorizProperty3D( S.HorizonInterpretation3D hor3d, S.SeismicCollection srvy, S.HorizonProperty3D prop,
			float[] floats, String hzazName, UCProgress progress )
		{
			String ack = "OK";

			// create list of 3D points
			TTSeismicCube cubeDims = new TTSeismicCube( srvy, null );
			// Last valid row id: first id 100, 50 rows and step 2 give 100 + 49 * 2 = 198.
			int maxRow = cubeDims.FirstRowId + ( cubeDims.NumRows - 1 ) * cubeDims.RowIdStep;
			int maxCol = cubeDims.FirstColId + ( cubeDims.NumCols - 1 ) * cubeDims.ColIdStep;

			// Transform DEPTH / TIME into petrel's internal units:
			TTZConverter zconv = null;
			IUnitConverter propConv = null;
			// Depth and time templates use the Z converter; any other template uses a unit
			// converter, and when neither is set the value is stored unchanged.
			if( prop.Template.Equals( Domain.ELEVATION_DEPTH.Template ) )
				zconv = new TTZConverter( Domain.ELEVATION_DEPTH, 1 );
			else if( prop.Template.Equals( Domain.ELEVATION_TIME.Template ) )
				zconv = new TTZConverter( Domain.ELEVATION_TIME, 1 );
			else
				propConv = TTUnits.GetConverter( prop.Template.UnitMeasurement, 1 );

			List<HorizonProperty3DSample> list = new List<HorizonProperty3DSample>();
			for( int i = 0; i < floats.Length; i += 4 )
			{
				int row = (int)floats[i];
				int col = (int)floats[i + 1];
				// Samples outside the survey's row and column id range are dropped without error.
				if( row >= cubeDims.FirstRowId && row <= maxRow && col >= cubeDims.FirstColId && col <= maxCol )
				{
					// Ids become zero-based indexes: row 104 with first id 100 and step 2 gives 2;
					// integer division also maps 105 to 2.
					int rowStride = (row - cubeDims.FirstRowId) / cubeDims.RowIdStep;
					int colStride = (col - cubeDims.FirstColId) / cubeDims.ColIdStep;
					double Z = floats[i + 2];
					if( zconv != null ) Z = zconv.Convert( Z );
					else if( propConv != null ) Z = propConv.Convert( Z );

					list.Add( new HorizonProperty3DSample( rowStride, colStride, Z ) );
				}
			}
			progress.Increment( 1 );

			// parent UI may have aborted
			if( progress.IsAborted ) throw new UserAbortException();

			using( ITransaction trans = DataManager.NewTransaction() )
			{
				try
				{
					trans.Lock( prop );
					Diag.Msg( 1, "Removing {0} existing samples\n", prop.SampleCount );
					// All existing samples are replaced, not merged.
					prop.RemoveSamples();
					Diag.Msg( 1, "Adding {0} replacement samples\n", list.Count );
					prop.Samples = list;
				}
				catch( Exception ex )
				{
					Diag.Msg( 0, "{0}\n{1}\n", ex.Message, ex.StackTrace );
					ack = "ERR-W: " + ex.Message;
				}
				finally
				{
					trans.Commit();
				}
			}
			progress.Increment( 1 );

			// parent UI may have aborted
			if( progress.IsAborted ) throw new UserAbortException();
			return ack;
		}

		/// <summary>
		/// Writes horizon Z samples from the same four-float groups and renames the 3D
		/// interpretation to hzazName.
		/// </summary>
		private String HandleHorizInterp3D( S.HorizonInterpretation3D hor3d, S.SeismicCollection srvy, float[] floats,
			String hzazName, UCProgress progress )
		{
			String ack = "OK";

			// create list of 3D points
			int zOff = (hor3d.HorizonInterpretation.Domain == Domain.ELEVATION_DEPTH) ? 2 : 3;
			TTSeismicCube cubeDims = new TTSeismicCube( srvy, null );
			int maxRow = cubeDims.FirstRowId + ( cubeDims.NumRows - 1 ) * cubeDims.RowIdStep;
			int maxCol = cubeDims.FirstColId + ( cubeDims.NumCols - 1 ) * cubeDims.ColIdStep;

			// Transform DEPTH or TIME into petrel's internal DEPTH/TIME units:
			TTZConverter zconv = new TTZConverter( hor3d.HorizonInterpretation.Domain, 1 );

			List<HorizonInterpretation3DSample> list = new List<HorizonInterpretation3DSample>();
			for( int i = 0; i < floats.Length; i += 4 )
			{
				int row = (int) floats[i];
				int col = (int) floats[i + 1];
				// Samples outside the survey's row and column id range are dropped, as in the
				// property path.
				if( row >= cubeDims.FirstRowId && row <= maxRow && col >= cubeDims.FirstColId && col <= maxCol )
				{
					int rowStride = (row - cubeDims.FirstRowId) / cubeDims.RowIdStep;
					int colStride = (col - cubeDims.FirstColId) / cubeDims.ColIdStep;
					double Z = zconv.Convert( floats[i + zOff] );
					list.Add( new HorizonInterpretation3DSample( rowStride, colStride, Z ) );
				}
			}
			progress.Increment( 1 );

			// parent UI may have aborted
			if( progress.IsAborted ) throw new UserAbortException();

			using( ITransaction trans = DataManager.NewTransaction() )
			{
				try
				{
					trans.Lock( hor3d );
					hor3d.Name = hzazName;
					Diag.Msg( 1, "Removing {0} existing samples\n", hor3d.SampleCount );
					// All existing samples are replaced, not merged.
					hor3d.RemoveSamples();
					Diag.Msg( 1, "Adding {0} replacement samples\n", list.Count );
					hor3d.Samples = list;
				}
				catch( Exception ex )
				{
					Diag.Msg( 0, "{0}\n{1}\n", ex.Message, ex.StackTrace );
					ack = "ERR-W: " + ex.Message;
				}
				finally
				{
					trans.Commit();
				}
			}
			progress.Increment( 1 );

			// parent UI may have aborted
			if( progress.IsAborted ) throw new UserAbortException();
			return ack;
		}

		/// <summary>
		/// Returns the first horizon mapped to this guid that has no 3D interpretation on the given
		/// survey yet, so one can be created on it; returns null if there is none.
		/// </summary>
		private S.HorizonInterpretation FindHorizonForHzaz( string hrzn_guid, S.SeismicCollection srvy )
		{
			// NOTE: This is bassed on the assumption that this code only deals with 3D seismic surveys!
			List<object> allHorizons = DroidMapper.Instance.GetDomainObjects( hrzn_guid, typeof( S.HorizonInterpretation ) );
			S.HorizonInterpretation foundHorizon = null;
			foreach( IDomainObject obj in allHorizons )
			{
				S.HorizonInterpretation hrzn = (S.HorizonInterpretation) obj;
				if( hrzn.GetHorizonInterpretation3D( srvy ) == HorizonInterpretation3D.NullObject )
				{
					foundHorizon = hrzn;
					break;
				}
			}
			return foundHorizon;
		}

		/// <summary>
		/// True when both lattice spacings and all four corners match within FLT_TOL; client point
		/// order 0,1,2,3 is paired with lattice corners 0,3,1,2.
		/// </summary>
		private bool IsValidCollection( S.SeismicCollection coll, Point2[] cnrPts, float rowSpacing, float colSpacing )
		{
			LatticeInfo lattice = coll.SpatialLattice.OriginalLattice;
			if( Math.Abs( lattice.Single.SpacingI - rowSpacing ) > FLT_TOL ) return false;
			if( Math.Abs( lattice.Single.SpacingJ - colSpacing ) > FLT_TOL ) return false;
			if( !DomUtils.ComparePoints( lattice.Corners.World( 0 ), cnrPts[0], FLT_TOL ) ) return false;
			if( !DomUtils.ComparePoints( lattice.Corners.World( 3 ), cnrPts[1], FLT_TOL ) ) return false;
			if( !DomUtils.ComparePoints( lattice.Corners.World( 1 ), cnrPts[2], FLT_TOL ) ) return false;
			if( !DomUtils.ComparePoints( lattice.Corners.World( 2 ), cnrPts[3], FLT_TOL ) ) return false;
			return true;
		}

		/// <summary>
		/// Finds the horizon's 3D interpretation whose survey is this same survey object, or
		/// returns null.
		/// </summary>
		private S.HorizonInterpretation3D GetHorizonInterpretation3D( S.HorizonInterpretation hrzn, S.SeismicCollection srvy )
		{
			S.HorizonInterpretation3D foundHrzn = null;
			foreach( S.HorizonInterpretation3D hrzn3d in hrzn.HorizonInterpretation3Ds )
			{
				if( hrzn3d.SeismicCollection == srvy )
				{
					foundHrzn = hrzn3d;
					break;
				}
			}
			return foundHrzn;
		}
	}
}
