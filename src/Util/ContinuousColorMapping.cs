using System;
using Slb.Ocean.Units;
using Slb.Ocean.Basics;
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using TT.Protocol;

namespace TT.Util {


	[Serializable]
	public class ContinuousColorMapping {
		public float C1 { get; set; }
		public float C2 { get; set; }
		public System.Drawing.Color[] Colors { get; set; }
		public ushort ScaleMode { get; set; }
		
        public const short CMAP_SCALE_LINEAR = 0;
        public const short CMAP_SCALE_AUTO = 1; // a.k.a. [attrib minmax will be used]
        public const short CMAP_SCALE_LOG = 2;


		/// <summary>
		/// default constructor, needed for deserialization
		/// </summary>
		public ContinuousColorMapping() {
		}


		////////////////////////////////////////////////////////////////
		// this is the main constructor of interest
		public ContinuousColorMapping( short scaleMode, int[] argbs, SRange1<float> cmapRange ) {
			// The scale mode is stored as a ushort, so a negative value wraps around and then
			// matches none of the CMAP_SCALE constants.
			ScaleMode = (ushort)scaleMode;
			this.C1 = cmapRange.Min;
			this.C2 = cmapRange.Max;
			Colors = new System.Drawing.Color[argbs.Length];
			for( int i=0; i<argbs.Length; i++ )
				Colors[i] = System.Drawing.Color.FromArgb( argbs[i] );
		}

		/// <summary>
		/// interpret a TT color mapping response message - convert from (RRGGBBAA) to (AARRGGBB)
		/// </summary>
		public static ContinuousColorMapping ReadColorMapping( DataReader reader, SRange1<float> attribMinMax, IUnitConverter conv, bool flipZPol ) {
			ContinuousColorMapping ccmap = new ContinuousColorMapping();

			// topline reports whether data is log() - NOT THE COLORS !!!
			Diag.Msg( 1, "REC: color table scale mode\n" );
			// The read order of scale mode, colour bytes, min and max must match the order in
			// which the sender writes the message.
			ccmap.ScaleMode = (ushort)reader.ReadShort();
			Diag.Msg( 1, "REC: got {0}\n", ccmap.ScaleMode );

			// now read colors and hope that the scale mode sent was correct
			Diag.Msg( 1, "REC: color table colors\n" );
			byte[] ccolors = reader.ReadByteArray();
			Diag.Msg( 1, "REC: got {0} colors\n", ccolors.Length/4 );

			Diag.Msg( 1, "REC: color table min value\n" );
			float ccMin = reader.ReadFloat();
			// In log mode the value arrives as an exponent; for example 2 becomes 100.
			if( ccmap.ScaleMode == ContinuousColorMapping.CMAP_SCALE_LOG ) ccMin = (float)Math.Pow( 10, ccMin );
			// Flipping the polarity negates the value and skips the unit conversion entirely.
			if( flipZPol ) ccMin = -ccMin;
			else if( conv != null ) ccMin = conv.Convert( ccMin );
			ccmap.C1 = ccMin;
			Diag.Msg( 1, "REC: got {0}\n", ccmap.C1 );
			
			Diag.Msg( 1, "REC: color table max value\n" );
			float ccMax = reader.ReadFloat();
			if( ccmap.ScaleMode == ContinuousColorMapping.CMAP_SCALE_LOG ) ccMax = (float)Math.Pow( 10, ccMax );
			if( flipZPol ) ccMax = -ccMax; 
			else if( conv != null ) ccMax = conv.Convert( ccMax );
			ccmap.C2 = ccMax;
			Diag.Msg( 1, "REC: got {0}\n", ccmap.C2 );

			// re-construct ints
			// colors are: RRGGBBAA -> AARRGGBB
			int[] colors = new int[ccolors.Length/4];
			// Four bytes make one colour; for example the bytes FF,00,00,80 give 0x80FF0000. Any
			// leftover bytes beyond a multiple of 4 are ignored.
			for( int x=0; x<ccolors.Length; x+=4 ) colors[x/4] = (int)( ((uint)ccolors[x+3]<<24) | (((uint)ccolors[x]<<16) | ((uint)ccolors[x+1]<<8) | (uint)ccolors[x+2]) );

			// flip attribMinMax/cmapMinMax if necessary
			bool isFlipped = ccmap.ScaleMode == CMAP_SCALE_AUTO ? attribMinMax.Min > attribMinMax.Max : ccmap.C1 > ccmap.C2;

			// set colors
			ccmap.Colors = new System.Drawing.Color[colors.Length];
			for( int i=0; i<colors.Length; i++ ) {
				int j = isFlipped ? (colors.Length-1)-i : i;			
                ccmap.Colors[j] = System.Drawing.Color.FromArgb( colors[i] );
			}

			return ccmap;
		}


		////////////////////////////////////////////////////////////////
		// converts TT color mapping to Petrel colortable
		public void UpdateColortable( object domObj, SRange1<float> attribRange, bool force ) {
			// Nothing is done when the object has no colour table access. A table shared with
			// other objects is left alone unless force is set.
			ColorTableAccess dtOptions = ColorTableRoot.Get( Slb.Ocean.Petrel.PetrelProject.PrimaryProject ).GetColorTableAccess( domObj );
			if( dtOptions != null && ( dtOptions.ColorTableScope != ColorTableScope.CommonToOtherObjects || force) ) {
				using( Slb.Ocean.Core.ITransaction trans = Slb.Ocean.Core.DataManager.NewTransaction() ) {
					try {
						// make sure we only have two color control points - Petrel installs this one by default
						// we don't use it, we have our own
						trans.Lock( dtOptions );
						if( dtOptions.ColorTableScope != ColorTableScope.CommonToOtherObjects )
							dtOptions.ColorTableScope = ColorTableScope.CommonToOtherObjects;
						if( dtOptions.LimitStrategy != ColorTableLimitStrategy.Outside )
							dtOptions.LimitStrategy = ColorTableLimitStrategy.Outside;
						// Only the two end control points are kept; the in-between points are
						// rebuilt below.
						while( dtOptions.ColorControlPointCount > 2 )
							dtOptions.DeleteColorControlPoint( 1 );

						const int NControlPoints = 256; // number of control points in Petrel color table
						Range1<double> valueRange;
						if( ScaleMode == CMAP_SCALE_AUTO && !attribRange.IsNull ) {
							valueRange = new Range1<double>( attribRange.Min > attribRange.Max ? attribRange.Max : attribRange.Min,  // range has to be "increasing"
								attribRange.Min > attribRange.Max ? attribRange.Min : attribRange.Max );
						} else {
							valueRange = new Range1<double>( C1 > C2 ? C2 : C1, C1 > C2 ? C1 : C2 );
						}

						// Widens a linear range by 1/256 of its span at each end; for example
						// 0..256 becomes -1..257. Log ranges are not widened.
						double epsilon = ScaleMode != CMAP_SCALE_LOG ? (valueRange.Max - valueRange.Min)/ NControlPoints : 0; // force value range a bit up/down to avoid silly anomalies
						double pMin = (valueRange.Min - epsilon);
						double pMax = (valueRange.Max + epsilon);
						dtOptions.ValueRange = new Range1<double>( pMin, pMax );
						dtOptions.IsLogarithmic = (ScaleMode == CMAP_SCALE_LOG);

						// add min/max control points (so that color mapping works out-of-range
						ContinuousColorControlPoint ccp = new ContinuousColorControlPoint( dtOptions.ValueRange.Min, Colors[0] );
						ccp.IntervalAbove.Interpolation = ColorInterpolation.Step;
						dtOptions.SetColorControlPoint( 0, ccp );
						// Indexes colours 0..255, so Colors must hold at least 256 entries or an
						// IndexOutOfRangeException is thrown.
						ccp = new ContinuousColorControlPoint( dtOptions.ValueRange.Max, Colors[255] );
						ccp.IntervalAbove.Interpolation = ColorInterpolation.Step;
						dtOptions.SetColorControlPoint( 1, ccp );

						// For ranges that are zero or negative, Log10 gives NaN or -Infinity; this
						// value is only used when the table is logarithmic.
						Range1<double> logValueRange = new Range1<double>( Math.Log10( valueRange.Min ), Math.Log10( valueRange.Max ) );
						double logRange = logValueRange.Max - logValueRange.Min;

						for( int i=1; i<255; i++ ) { // add plotted colors in-between
							double pos;
							if( dtOptions.IsLogarithmic ) {
								// human readable = exp10(logValueRange.Min + logRange * (i/255.0));
								double idx = ((1.0/(NControlPoints-1))*i);
								double pos2 = logValueRange.Min + logRange * idx;
								pos = Math.Pow( 10, pos2 );
							} else {
								// linear
								pos = valueRange.Min + (valueRange.Max - valueRange.Min)/(NControlPoints-3)*(i-1);
							}

							// Each point switches from colour i-1 to colour i, which makes the
							// table step-wise rather than blended.
							DiscontinuousColorControlPoint dcp = new DiscontinuousColorControlPoint( pos, Colors[i-1], Colors[i] );
							dcp.IntervalAbove.Interpolation = ColorInterpolation.Step;
							dtOptions.AddOrReplaceColorControlPoint( dcp );
						}
                    } catch( Exception e ) {
						Diag.Exception( e );
					} finally {
						// Commits even after an exception, so any changes made before the failure
						// are kept.
						trans.Commit();
					}
				}
			}
			
		}
	}

}
