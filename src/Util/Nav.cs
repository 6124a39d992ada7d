/*
 * Saves and restores Point3, Direction3 and IndexedTriangle arrays in Petrel archives by
 * flattening each element into three numbers, reads a seismic object's bulk value format, gain and
 * offset from its statistics, and lists named short codes. Each surrogate pairs Serialize, which
 * writes a flat array under a fixed key only while saving, with CreateInstance, which reads that
 * key back and rebuilds the elements from consecutive triples. BulkConverter gathers all its state
 * in the constructor, and its properties and ConvertToUI only read it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Basics;

namespace TT.Util {
	/// <summary>
	/// Serializable surrogate for Point3[] - allows having Point3 arrays in Archivable classes
	/// </summary>
	public class Point3ArraySurrogate : Slb.Ocean.Petrel.Data.Persistence.ArchivableSurrogate<Point3[]> {
		/// <summary>
		/// While saving, each point becomes three consecutive doubles X, Y, Z, so n points fill 3n
		/// slots. The array is returned unchanged either way, because the loaded object comes from
		/// CreateInstance.
		/// </summary>
		protected override Point3[] Serialize( Slb.Ocean.Petrel.Data.Persistence.IStructuredArchive ar, Point3[] points ) {
			if( ar.IsSaving ) {
				double[] data = new double[points.Length*3];
				int i = 0;
				foreach( Point3 p in points ) {
					data[i++] = p.X;
					data[i++] = p.Y;
					data[i++] = p.Z;
				}
				// This key must equal the one read in CreateInstance, since loading finds the data
				// only by this name.
				ar.SaveReference( "Point3ArraySurrogate", data );
			}
			return points;
		}

		protected override Point3[] CreateInstance( Slb.Ocean.Petrel.Data.Persistence.IStructuredArchive ar ) {
			double[] data = ar.LoadReference<double[]>( "Point3ArraySurrogate" );
			// Integer division drops values that do not complete a triple: for example, 7 doubles
			// yield 2 points and the last value is ignored.
			Point3[] points = new Point3[data.Length/3];
			int i = 0;
			for( int j=0; j<points.Length; j++ ) {
				// C# evaluates arguments left to right, so the three data[i++] reads take X, Y and
				// Z in the order they were saved.
				points[j] = new Point3( data[i++], data[i++], data[i++] );
			}
			return points;
		}
	}

	/// <summary>
	/// Serializable surrogate for Direction3[] - allows having Direction3 arrays in Archivable classes
	/// </summary>
	public class Direction3Surrogate : Slb.Ocean.Petrel.Data.Persistence.ArchivableSurrogate<Direction3[]> {
		/// <summary>
		/// Uses the same X, Y, Z triple layout as the point surrogate, under its own key.
		/// </summary>
		protected override Direction3[] Serialize( Slb.Ocean.Petrel.Data.Persistence.IStructuredArchive ar, Direction3[] dirs ) {
			if( ar.IsSaving ) {
				double[] data = new double[dirs.Length*3];
				int i = 0;
				foreach( Direction3 p in dirs ) {
					data[i++] = p.X;
					data[i++] = p.Y;
					data[i++] = p.Z;
				}
				ar.SaveReference( "Direction3ArraySurrogate", data );
			}
			return dirs;
		}

		protected override Direction3[] CreateInstance( Slb.Ocean.Petrel.Data.Persistence.IStructuredArchive ar ) {
			double[] data = ar.LoadReference<double[]>( "Direction3ArraySurrogate" );
			// Any values left over after the last full triple are ignored here as well.
			Direction3[] dirs = new Direction3[data.Length/3];
			int i = 0;
			for( int j=0; j<dirs.Length; j++ ) {
				dirs[j] = new Direction3( data[i++], data[i++], data[i++] );
			}
			return dirs;
		}
	}

	/// <summary>
	/// Serializable surrogate for IndexedTriangle - allows having IndexedTriangle arrays in Archivable classes
	/// </summary>
	public class IndexedTriangleSurrogate : Slb.Ocean.Petrel.Data.Persistence.ArchivableSurrogate<IndexedTriangle[]> {
		/// <summary>
		/// Vertex indices are stored as Int32 triples in vertex order 1, 2, 3, which CreateInstance
		/// passes back to the constructor in the same order.
		/// </summary>
		protected override IndexedTriangle[] Serialize( Slb.Ocean.Petrel.Data.Persistence.IStructuredArchive ar, IndexedTriangle[] tris ) {
			if( ar.IsSaving ) {
				Int32[] data = new Int32[tris.Length*3];
                int i = 0;
				foreach( IndexedTriangle t in tris ) {
					data[i++] = t.Vertex1;
					data[i++] = t.Vertex2;
					data[i++] = t.Vertex3;
				}
				ar.SaveReference( "IndexedTriangleSurrogate", data );
			}
			return tris;
		}

		protected override IndexedTriangle[] CreateInstance( Slb.Ocean.Petrel.Data.Persistence.IStructuredArchive ar ) {
			// int[] and Int32[] are the same type, so this load matches the array written in
			// Serialize.
			Int32[] data = ar.LoadReference<int[]>( "IndexedTriangleSurrogate" );
			IndexedTriangle[] tris = new IndexedTriangle[data.Length/3];
			int i = 0;
			for( int j=0; j<tris.Length; j++ ) {
				tris[j] = new IndexedTriangle( data[i++], data[i++], data[i++] );
			}
			return tris;
		}
	}

	/// <summary>
	/// Holds the bulk value format, gain and offset of a seismic cube or 2D line collection, plus a
	/// converter from its template's units to display units.
	/// </summary>
	public class BulkConverter {
		Type volumeFormat;
		Type bulkFormat;
		float offset;
		float gain;
		Slb.Ocean.Units.IUnitConverter uiConv;


		/// <summary>
		/// cubeOrLine must be a SeismicCube or a SeismicLine2DCollection, because any other object
		/// fails at the second cast.
		/// </summary>
		public BulkConverter( object cubeOrLine ) {
			// These defaults, offset 0 and gain 1, leave values unscaled when statistics carry no
			// gain or offset attributes.
			offset = 0;
			gain = 1;
			
			Slb.Ocean.Petrel.DomainObject.Template cubeOrLineTemplate;
			if( cubeOrLine.GetType() == typeof(SeismicCube) )
				cubeOrLineTemplate = ((SeismicCube)cubeOrLine).Template;
			else
				cubeOrLineTemplate = ((SeismicLine2DCollection)cubeOrLine).Template;

			uiConv = TTUnits.GetConverterToUI( cubeOrLineTemplate );

			Slb.Ocean.Petrel.DomainObject.Statistics stats = Slb.Ocean.Petrel.DomainObject.StatisticsService.GetStatistics( cubeOrLine );

			// Only these four exact attribute names are read, and any other keys are skipped. If a
			// format attribute is absent, its Type field stays null.
			foreach( KeyValuePair<string,string> kvp in stats.Attributes ) {
				switch( kvp.Key ) {
					case "Volume value format":
						volumeFormat = getFormatTypeFromString( kvp.Value );
						break;
					case "Bulk value format":
						bulkFormat = getFormatTypeFromString( kvp.Value );
						break;
					case "Bulk value gain":
						// When the text does not parse, TryParse writes 0 into gain, so the
						// default of 1 survives only if the attribute is absent.
						float.TryParse( kvp.Value, out gain );
						break;
					case "Bulk value offset":
						float.TryParse( kvp.Value, out offset );
						break;
				}
			}
			Diag.Msg( 1, "BulkConverter: volume={0}, volumeFormat={1}, bulkFormat={2}, bulkGain={3}, bulkOffset={4}, unitConv={5}\n",
				cubeOrLine.GetType() == typeof(SeismicCube) ? ((SeismicCube)cubeOrLine).Name : ((SeismicLine2DCollection)cubeOrLine).Name,
					volumeFormat, bulkFormat, gain, offset,uiConv );

		}


		/// <summary>
		/// Maps the two recognised format names to float and short, and maps every other name,
		/// including null, to SByte.
		/// </summary>
		Type getFormatTypeFromString( string formatName ) {
			Type type = typeof(SByte);
			switch( formatName ) {
				case "Floating point 32 bit": type = typeof(float); break;
				case "Integer 16 bit": type = typeof(short); break;
			}
			return type;
		}

		public float Offset { get { return offset; } }
		public float Gain { get { return gain; } }
		public Type VolumeFormat { get { return volumeFormat; } }
		public Type BulkFormat { get { return bulkFormat; } }


		// to be able to convert samples returned by TraceCache.GetLineSample() etc
		public double ConvertToUI( double sample ) {
			// When no unit converter was obtained, the sample is returned as it is.
			return uiConv != null ? uiConv.Convert( sample ) : sample;
		}
	}


	/// <summary>
	/// Named short codes from -1 (NONE) up to 88, with each name given a distinct value.
	/// </summary>
	public class CDAType {
		public const short NONE = -1;
		public const short UNDO = 0;
		public const short REDO = 1;
		public const short EXIT = 2;
		public const short CURS = 3;
		public const short UNIT = 4;
		public const short PEXT = 5;
		public const short LITH = 6;
		public const short SRVY = 7;
		public const short LINE = 8;
		public const short LNAV = 9;
		public const short GNAV = 10;
		public const short SEIS = 11;
		public const short TMSL = 12;
		public const short HRZN = 13;
		public const short HZAZ = 14;
		public const short HRZV = 15;
		public const short TXMP = 16;
		public const short HZAT = 17;
		public const short FPLN = 18;
		public const short CORR = 19;
		public const short ABFG = 20;
		public const short LFSG = 21;
		public const short TFSG = 22;
		public const short FFSG = 23;
		public const short HFSG = 24;
		public const short AFSG = 25;
		public const short FTRC = 26;
		public const short GEOS = 27;
		public const short HSRF = 28;
		public const short FSRF = 29;
		public const short POLY = 30;
		public const short WELL = 31;
		public const short PPRF = 32;
		public const short WTRJ = 33;
		public const short ADEF = 34;
		public const short WATT = 35;
		public const short WHPK = 36;
		public const short PHPK = 37;
		public const short WFPK = 38;
		public const short SREG = 39;
		public const short HPTS = 40;
		public const short FPTS = 41;
		public const short MPOL = 42;
		public const short HPAT = 43;
		public const short TRIM = 44;
		public const short LIST = 45;
		public const short LREF = 46;
		public const short EDSC = 47;
		public const short GDEF = 48;
		public const short EDPR = 49;
		public const short EDMR = 50;
		public const short EDSF = 51;
		public const short EDPS = 52;
		public const short EDVF = 53;
		public const short EDTF = 54;
		public const short EDDW = 55;
		public const short EDPW = 56;
		public const short SIAC = 57;
		public const short RESM = 58;
		public const short RNMF = 59;
		public const short RUNF = 60;
		public const short RATM = 61;
		public const short RCPG = 62;
		public const short RFSF = 63;
		public const short RFHW = 64;
		public const short RFFW = 65;
		public const short RUTS = 66;
		public const short RSTM = 67;
		public const short RFZS = 68;
		public const short RTRC = 69;
		public const short RTMM = 70;
		public const short FNWK = 71;
		public const short FNSF = 72;
		public const short ACTN = 73;
		public const short HPAR = 74;
		public const short VOLM = 75;
		public const short DCSC = 76;
		public const short TDCV = 77;
		public const short FDMP = 78;
		public const short HADF = 79;
		public const short SHAP = 80;
		public const short FDCP = 81;
		public const short RHXT = 82;
		public const short WPAT = 83;
		public const short WVAT = 84;
		public const short WTAT = 85;
		public const short STSC = 86;
		public const short BHST = 87;
		public const short FPAR = 88;
	}

}
