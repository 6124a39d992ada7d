using System;
using Slb.Ocean.Basics;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Geometry;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Protocol;

namespace TT.Util
{
  /// <summary>
  /// Seismic cube TTSeismicCube definition.
  /// </summary>
  public class TTSeismicCube
  {

    #region Public constants

    /// <summary>
    /// Placeholder name meaning there is no seismic volume
    /// </summary>
    public const string PLACEHOLDER_NAME = "No Seismic";

    /// <summary>
    /// Minim value for 8 bit BGL volume
    /// </summary>
    private const float BGL_8I_MIN = -128.0f;

    /// <summary>
    /// Maxim value for 8 bit BGL volume
    /// </summary>
    private const float BGL_8I_MAX = 127;

    /// <summary>
    /// Minim value for 16 bit BGL volume
    /// </summary>
    private const float BGL_16I_MIN = -32768;

    /// <summary>
    /// Maxim value for 16 bit BGL volume
    /// </summary>
    private const float BGL_16I_MAX = 32767;

    /// <summary>
    /// Minim value for 32 bit BGL volume
    /// </summary>
    private const float BGL_32I_MIN = -2.147483648e9f;

    /// <summary>
    /// Maxim value for 32 bit BGL volume
    /// </summary>
    private const float BGL_32I_MAX = 2.147483648e9f;

    /// <summary>
    /// Minim value for 32 bit float BGL volume
    /// </summary>
    private const float BGL_32F_MIN = -1.0e38f;

    /// <summary>
    /// Maxim value for 32 bit float BGL volume
    /// </summary>
    private const float BGL_32F_MAX = 1.0e38f;
    #endregion

    #region Private fields
    /// <summary>
    /// Cube origin
    /// </summary>
    private Point2 origin;

    /// <summary>
    /// Number of rows in cube
    /// </summary>
    private int numRows;

    /// <summary>
    /// ID of first row in cube
    /// </summary>
    private int firstRowId;

    /// <summary>
    /// ID step for rows in cube
    /// </summary>
    private int rowIdStep;

    /// <summary>
    /// Row spacing of cube (metres)
    /// </summary>
    private float rowSpacing;

    /// <summary>
    /// Bearing from cube origin to row end (clockwise from north)
    /// </summary>
    private float rowBearing;

    /// <summary>
    /// Number of columns in cube
    /// </summary>
    private int numCols;

    /// <summary>
    /// ID of first column in cube
    /// </summary>
    private int firstColId;

    /// <summary>
    /// ID step for columns in cube
    /// </summary>
    private int colIdStep;

    /// <summary>
    /// Column spacing of cube (metres)
    /// </summary>
    private float colSpacing;

    /// <summary>
    /// Bearing from cube origin to column end (clockwise from north)
    /// </summary>
    private float colBearing;

    /// <summary>
    /// Number of Z samples
    /// </summary>
    private int numZ;

    /// <summary>
    /// Depth of first sample
    /// </summary>
    private double firstZ;

    /// <summary>
    /// Z step for cube
    /// </summary>
    private double zStep;

    /// <summary>
    /// Z domain for cube
    /// </summary>
    private Domain zDomain;

    #endregion

    /// <summary>
    /// Create TTSeismicCube from data coming from Tech-Thru System
    /// </summary>
    /// <param name="reader">Protocol reader</param>
    public TTSeismicCube(DataReader reader)
    {
      var xycvt = new TTXYConverter(1);

      // The fields are read in a fixed wire order: origin, row block, column block, then Z. Write
      // sends them in the same order, so the two must be changed together.
      Diag.Msg(1, "REC: origin x\n");
      var originX = reader.ReadDouble();
      Diag.Msg(1, "REC: got {0}\n", originX);

      Diag.Msg(1, "REC: origin y\n");
      var originY = reader.ReadDouble();
      Diag.Msg(1, "REC: got {0}\n", originY);

      // TTXYConverter is built with argument 1 here and with 0 in Write; the 1/0 pair is also used
      // for TTZConverter in the two directions.
      origin = xycvt.Convert(new Point2(originX, originY));
      
      Diag.Msg(1, "REC: num rows\n");
      numRows = reader.ReadInt();
      Diag.Msg(1, "REC: got {0}\n", numRows);
      Diag.Msg(1, "REC: first row id\n");
      firstRowId = reader.ReadInt();
      Diag.Msg(1, "REC: got {0}\n", firstRowId);
      Diag.Msg(1, "REC: row id step\n");
      rowIdStep = reader.ReadInt();
      Diag.Msg(1, "REC: got {0}\n", rowIdStep);
      Diag.Msg(1, "REC: row spacing\n");
      float readNum = 0;
      // A spacing is similar to an origin (width not height, as it is a width)
      float xdist = reader.ReadFloat();
      // Spacings are converted with only the X or Y part of the converter, since they are lengths
      // rather than positions. A null converter leaves the value unchanged.
      readNum = (xycvt.XConverter == null) ? xdist : (float)(xycvt.XConverter.Convert(xdist));
      rowSpacing = readNum;
      Diag.Msg(1, "REC: got {0}\n", rowSpacing);
      Diag.Msg(1, "REC: row bearing\n");
      rowBearing = reader.ReadFloat();
      Diag.Msg(1, "REC: got {0}\n", rowBearing);

      Diag.Msg(1, "REC: num cols\n");
      numCols = reader.ReadInt();
      Diag.Msg(1, "REC: got {0}\n", numCols);
      Diag.Msg(1, "REC: first col id\n");
      firstColId = reader.ReadInt();
      Diag.Msg(1, "REC: got {0}\n", firstColId);
      Diag.Msg(1, "REC: col id step\n");
      colIdStep = reader.ReadInt();
      Diag.Msg(1, "REC: got {0}\n", colIdStep);
      Diag.Msg(1, "REC: col spacing\n");
      readNum = 0;
      // A spacing is similar to an origin
      float ydist = reader.ReadFloat();
      readNum = (xycvt.YConverter == null) ? ydist : (float)(xycvt.YConverter.Convert(ydist));
      colSpacing = readNum;
      Diag.Msg(1, "REC: got {0}\n", colSpacing);
      Diag.Msg(1, "REC: col bearing\n");
      colBearing = reader.ReadFloat();
      Diag.Msg(1, "REC: got {0}\n", colBearing);

      Diag.Msg(1, "REC: num Z\n");
      numZ = reader.ReadInt();
      Diag.Msg(1, "REC: got {0}\n", numZ);
      // Z domain, first Z and Z step are only present on the wire when numZ is above zero. With
      // zero samples those fields keep their defaults and zDomain stays null.
      if (numZ > 0)
        {
        Diag.Msg(1, "REC: Z domain\n");
        zDomain = TTUnits.GetDomainForTTZDomain(reader.ReadShort());
        Diag.Msg(1, "REC: got {0}\n", zDomain);
        Diag.Msg(1, "REC: first Z\n");
        firstZ = reader.ReadFloat();
        Diag.Msg(1, "REC: got {0}\n", firstZ);
        Diag.Msg(1, "REC: Z step\n");
        zStep = reader.ReadFloat();
        Diag.Msg(1, "REC: got {0}\n", zStep);
        // Convert to configured time unit
        TTZConverter zcvt = new TTZConverter(zDomain, 1);
        // The cast back to float keeps the stored precision the same as the float values sent on
        // the wire.
        firstZ = (float)(zcvt.Convert(firstZ));
        zStep = (float)(zcvt.Convert(zStep));
      }
    }

    #region Constructors

    /// <summary>
    /// Sample spacing is negative, so subsample series of brick is inverted with last
    /// sample first!!!
    /// </summary>
    /// <param name="petCube">Petrel cube</param>
    public TTSeismicCube(SeismicCube petCube) : this(petCube.SpatialLattice.OriginalLattice, petCube.SpatialLattice.OriginalCRS, petCube) { }

    /// <summary>
    /// Sample spacing is negative, so subsample series of brick is inverted with last
    /// sample first!!!
    /// </summary>
    /// <param name="coll">Petrel cube collection</param>
    /// <param name="petCube">Petrel cube</param>
    /// <summary>
    /// The survey's lattice, without Z.
    /// </summary>
    /// <param name="coll">Petrel cube collection</param>
    public TTSeismicCube(SeismicCollection coll) : this(coll, null) { }

    public TTSeismicCube(SeismicCollection coll, SeismicCube petCube) : this(coll.SpatialLattice.OriginalLattice, (petCube == null) ? coll.SpatialLattice.OriginalCRS : petCube.SpatialLattice.OriginalCRS, petCube) { }

    /// <summary>
    /// Sub-cube relative to cube class.
    /// Sample spacing is negative, so subsample series of brick is inverted with last
    /// sample first.
    /// </summary>
    /// <param name="petCube">Petrel cube</param>
    /// <param name="firstRowId">Minimum row id of subcube in Petrel query</param>
    /// <param name="lastRowId">Maximum row id of subcube in Petrel query</param>
    /// <param name="firstColId">Minimum column id of subcube in Petrel query</param>
    /// <param name="lastColId">Maximum column id of subcube in Petrel query</param>
    /// <param name="firstZ">Minimum Z of subcube in Petrel query</param>
    /// <param name="lastZ">Maximum Z of subcube in Petrel query</param>        
    public TTSeismicCube(SeismicCube petCube, int firstRowId, int lastRowId, int firstColId, int lastColId,
      double firstZ, double lastZ) : this(petCube.SpatialLattice.OriginalLattice, petCube.SpatialLattice.OriginalCRS, petCube, firstRowId, lastRowId, firstColId, lastColId, firstZ, lastZ) { }

    /// <summary>
    /// Sub-cube relative to survey method.
    /// Sample spacing is negative, so subsample series of brick is inverted with last
    /// sample first.
    /// </summary>
    /// <param name="coll">Petrel cube collection</param>
    /// <param name="firstRowId">Minimum row id of subcube in Petrel query</param>
    /// <param name="lastRowId">Maximum row id of subcube in Petrel query</param>
    /// <param name="firstColId">Minimum column id of subcube in Petrel query</param>
    /// <param name="lastColId">Maximum column id of subcube in Petrel query</param>
    public TTSeismicCube(SeismicCollection coll, int firstRowId, int lastRowId, int firstColId, int lastColId) : this(coll.SpatialLattice.OriginalLattice, coll.SpatialLattice.OriginalCRS, null, firstRowId, lastRowId, firstColId, lastColId, double.NaN, double.NaN) { }

    /// <summary>
    /// Sub-cube relative to survey method.
    /// Sample spacing is negative, so subsample series of brick is inverted with last
    /// sample first.
    /// </summary>
    /// <param name="coll">Petrel cube collection</param>
    /// <param name="petCube">Petrel cube</param>
    /// <param name="firstRowId">Minimum row id of subcube in Petrel query</param>
    /// <param name="lastRowId">Maximum row id of subcube in Petrel query</param>
    /// <param name="firstColId">Minimum column id of subcube in Petrel query</param>
    /// <param name="lastColId">Maximum column id of subcube in Petrel query</param>
    public TTSeismicCube(SeismicCollection coll, SeismicCube petCube, int firstRowId, int lastRowId, int firstColId, int lastColId) : this(coll.SpatialLattice.OriginalLattice, (petCube == null) ? coll.SpatialLattice.OriginalCRS : petCube.SpatialLattice.OriginalCRS, petCube, firstRowId, lastRowId, firstColId, lastColId, double.NaN, double.NaN) { }

    /// <summary>
    /// Convert coordinate system
    /// </summary>
    /// <param name="toProjSys">The coordinate conversion</param>
    /// <param name="inPt">The point to convert</param>
    /// <returns>Converted coordinates</returns>
    private Point2 CoordSysConvert(ICoordinateOperation toProjSys, Point2 inPt)
    {
      // The point is lifted to 3D with Z = 0 only because the operation converts Point3 values in
      // place; Z is dropped on return.
      var pt = new Point3(inPt.X, inPt.Y, 0.0);
      if (toProjSys != null)
        toProjSys.Convert(ref pt);
      return new Point2(pt.X, pt.Y);
    }

    /// <summary>
    /// Sample spacing is negative, so subsample series of brick is inverted with last
    /// sample first!!!
    /// </summary>
    /// <param name="lattice">Petrel cube geometry</param>
    /// <param name="origCrs">Coordinate system of the cube</param>
    /// <param name="petCube">Petrel cube</param>
    private TTSeismicCube(LatticeInfo lattice, ICoordinateReferenceSystem origCrs, SeismicCube petCube)
    {
      // Allow for the coordinate system's conversions
      ICoordinateOperation conv = null;
      ICoordinateReferenceSystem projSys =
        PetrelProject.PrimaryProject.GetCoordinateReferenceSystem();
      ICoordinateService crSvc =
        CoreSystem.GetService<ICoordinateService>();
      // A conversion operation is only made when the cube and project systems differ. Otherwise
      // conv stays null and CoordSysConvert passes points through unchanged.
      if (crSvc != null && origCrs != projSys)
      {
        // If the operation cannot be created, conv may stay null and points are used unconverted;
        // the status is only logged.
        ReturnStatus retStatus = crSvc.CreateOperation(origCrs, projSys, PrePostUnitConversions.Both, out conv);
        Diag.Msg(1, "Cube system: {0}, project sys {1}, converting {2}, return status {3}\n",
          (origCrs != null) ? origCrs.Name : "<null>", (projSys != null) ? projSys.Name : "<null>",
          (conv != null) ? "YES" : "NO", retStatus);
      }

      Point2[] annotArr = lattice.Arrays.GetAnnotationArray();
      int originC = GetOriginCorner(annotArr);
      origin = CoordSysConvert(conv, lattice.Corners.World(originC));
      int rowCorner0, rowCorner1, colCorner0, colCorner1;
      GetLineCorners(annotArr, out rowCorner0, out rowCorner1, true);
      GetLineCorners(annotArr, out colCorner0, out colCorner1, false);
      // Find rows and columns
      numRows = (int) ((annotArr[rowCorner1].X - annotArr[rowCorner0].X) / (int) lattice.Single.SpacingAnnotation.X) + 1;
      numCols = (int) ((annotArr[colCorner1].Y - annotArr[colCorner0].Y) / (int) lattice.Single.SpacingAnnotation.Y) + 1;
      // Calculate row parameters
      firstRowId = (int) annotArr[rowCorner0].X;
      rowIdStep = (int) lattice.Single.SpacingAnnotation.X;
      rowSpacing = (float) lattice.Single.SpacingI;
      // The row bearing is measured along the column-line corners (colCorner0 to colCorner1), and
      // the column bearing further down uses the row-line corners; CreatePetrelCube pairs them
      // back the same crossed way, so swapping one side alone rotates the cube.
      rowBearing = (float) GetBearingFromCoords(CoordSysConvert(conv, lattice.Corners.World(colCorner0)), CoordSysConvert(conv, lattice.Corners.World(colCorner1)));
      // Calculate column parameters
      firstColId = (int) annotArr[colCorner0].Y;
      colIdStep = (int) lattice.Single.SpacingAnnotation.Y;
      colSpacing = (float) lattice.Single.SpacingJ;
      colBearing = (float) GetBearingFromCoords(CoordSysConvert(conv, lattice.Corners.World(rowCorner0)), CoordSysConvert(conv, lattice.Corners.World(rowCorner1)));

      // Initialise Z parameters from cube
      if (petCube != null)
        {
        numZ = petCube.NumSamplesIJK.K;
        zDomain = petCube.Domain;
        firstZ = petCube.PositionAtIndex(new IndexDouble3(0.0, 0.0, 0.0)).Z;
        // Petrel's K spacing is negated here, so zStep has the opposite sign to
        // SampleSpacingIJK.Z. Every reader of zStep (LastZ, GetSubCubeIndexRange, Write) depends
        // on this sign.
        zStep = -petCube.SampleSpacingIJK.Z;
      }
    }

    /// <summary>
    /// Sub-cube TTSeismicCube class
    /// Sample spacing is negative, so subsample series of brick is inverted with last
    /// sample first!!!
    /// </summary>
    /// <param name="lattice">Petrel cube geometry</param>
    /// <param name="origCrs">Coordinate system of the cube</param>
    /// <param name="petCube">Petrel cube</param>
    /// <param name="firstRowId">Minimum row id of subcube in Petrel query</param>
    /// <param name="lastRowId">Maximum row id of subcube in Petrel query</param>
    /// <param name="firstColId">Minimum column id of subcube in Petrel query</param>
    /// <param name="lastColId">Maximum column id of subcube in Petrel query</param>
    /// <param name="firstZ">Minimum Z of subcube in Petrel query</param>
    /// <param name="lastZ">Maximum Z of subcube in Petrel query</param>        
    private TTSeismicCube(LatticeInfo lattice, ICoordinateReferenceSystem origCrs, SeismicCube petCube, int firstRowId, int lastRowId, int firstColId, int lastColId,
      double firstZ, double lastZ)
    {
      this.firstRowId = firstRowId;
      this.firstColId = firstColId;
      // Allow for the coordinate system's conversions
      ICoordinateOperation conv = null;
      ICoordinateReferenceSystem projSys =
        PetrelProject.PrimaryProject.GetCoordinateReferenceSystem();
      ICoordinateService crSvc =
        CoreSystem.GetService<ICoordinateService>();
      if (crSvc != null && origCrs != projSys)
      {
        ReturnStatus retStatus = crSvc.CreateOperation(origCrs, projSys, PrePostUnitConversions.Both, out conv);
        Diag.Msg(1, "Object system: {0}, project sys {1}, converting {2}, return status {3}\n",
          (origCrs != null) ? origCrs.Name : "<null>", (projSys != null) ? projSys.Name : "<null>",
          (conv != null) ? "YES" : "NO", retStatus);
      }

      double[] x = new double[1];
      double[] y = new double[1];
      // The origin is the annotation point of the requested first row and column, not a corner of
      // the lattice.
      x[0] = firstRowId;
      y[0] = firstColId;
      // CONVERT ORIGIN TO PROJECT SYSTEM
      lattice.Operations.AnnotToWorld(x, y);    
      origin = CoordSysConvert(conv, new Point2(x[0], y[0]));
      // Find rows and columns
      numRows = (lastRowId - firstRowId) / (int) lattice.Single.SpacingAnnotation.X + 1;
      numCols = (lastColId - firstColId) / (int) lattice.Single.SpacingAnnotation.Y + 1;
      Point2[] annotArr = lattice.Arrays.GetAnnotationArray();
      int rowCorner0, rowCorner1, colCorner0, colCorner1;
      GetLineCorners(annotArr, out rowCorner0, out rowCorner1, true);
      GetLineCorners(annotArr, out colCorner0, out colCorner1, false);
      // Calculate row parameters
      rowIdStep = (int) lattice.Single.SpacingAnnotation.X;
      rowSpacing = (float) lattice.Single.SpacingI;
      rowBearing = (float) GetBearingFromCoords(CoordSysConvert(conv, lattice.Corners.World(colCorner0)), CoordSysConvert(conv, lattice.Corners.World(colCorner1)));
      // Calculate column parameters
      colIdStep = (int) lattice.Single.SpacingAnnotation.Y;
      colSpacing = (float) lattice.Single.SpacingJ;
      colBearing = (float) GetBearingFromCoords(CoordSysConvert(conv, lattice.Corners.World(rowCorner0)), CoordSysConvert(conv, lattice.Corners.World(rowCorner1)));
      // Initialise Z parameters from cube
      if (petCube != null)
        {
        // Set before numZ is derived, because the explicit-range branch divides by it.
        zStep = -petCube.SampleSpacingIJK.Z;
        // NaN for either bound means no Z range was given, so the whole trace of the cube is used.
        if (double.IsNaN(firstZ) || double.IsNaN(lastZ))
          {
          this.firstZ = petCube.PositionAtIndex(new IndexDouble3(0.0, 0.0, 0.0)).Z;
          numZ = petCube.NumSamplesIJK.K;
        }
        else
        {
          this.firstZ = firstZ;
          // Abs makes the count independent of the order of firstZ and lastZ or the sign of zStep;
          // adding 0.5 rounds to the nearest sample. Example: firstZ 1000, lastZ 1100, zStep -4
          // gives |100 / -4| = 25, then 25 + 1 = 26 samples.
          numZ = (int) (Math.Abs((lastZ - firstZ) / zStep) + 0.5) + 1; // Convert to positive
        }
        zDomain = petCube.Domain;
      }
    }
    #endregion


    /// <summary>
    /// Get corner points to range line of survey.
    /// </summary>
    /// <param name="annotCorners">Annotation coordinates of survey corners</param>
    /// <param name="firstCorner">First corner of requested range line</param>
    /// <param name="lastCorner">Last corner of requested range line</param>
    /// <param name="row">True for row line, false for column line</param>
    private static void GetLineCorners(Point2[] annotCorners, out int firstCorner, out int lastCorner, bool row)
    {
      // Corners 0 and 1 bound a row line in X and corners 1 and 2 bound a column line in Y. This
      // assumes the annotation array lists corners in that winding.
      int firstIdx = row ? 0 : 1;
      int lastIdx = row ? 1 : 2;
      var firstObj = (int) (row ? annotCorners[firstIdx].X : annotCorners[firstIdx].Y);
      var lastObj = (int) (row ? annotCorners[lastIdx].X : annotCorners[lastIdx].Y);
      // Values can go either way
      // The selection is based on the coordinate order
      if (firstObj <= lastObj)
      {
        firstCorner = firstIdx;
        lastCorner = lastIdx;
      } else
      {
        firstCorner = lastIdx;
        lastCorner = firstIdx;
      }
    }

    /// <summary>
    /// Get rectangle corner which has the origin
    /// </summary>
    /// <param name="annotCorners">Corners of cube</param>
    /// <returns>Corner index of origin corner</returns>
    private static int GetOriginCorner(Point2[] annotCorners)
    {
      var minCorner = 0;
      for (var corner = 0; corner < 4; corner++)
        if (annotCorners[corner].X < annotCorners[minCorner].X && annotCorners[corner].Y < annotCorners[minCorner].Y)
          minCorner = corner;
      return minCorner;
    }

    /// <summary>
    /// Calculate bearing between corners to north
    /// </summary>
    /// <param name="startPt">Start corner</param>
    /// <param name="endPt">End corner</param>
    /// <returns>Bearing from start to end corner (clockwise from north)</returns>
    private static double GetBearingFromCoords(Point2 startPt, Point2 endPt)
    {
      double bearing;
      double xDiff = endPt.X - startPt.X;
      double yDiff = endPt.Y - startPt.Y;

      // Converts the displacement into a bearing in radians, clockwise from north, in the range 0
      // to 2π. Example: due east gives π/2, due south gives π, and due west takes the yDiff == 0
      // branch and gives 3π/2.
      if (xDiff > 0)
      {
        if (yDiff > 0)
          bearing = Math.Atan(xDiff / yDiff);
        else
          bearing = Math.PI / 2 - Math.Atan(yDiff / xDiff);
      }
      else
      {
        if (yDiff > 0)
        {
          // Due north, or zero displacement, falls here and gives 0.
          if (xDiff == 0.0)
            bearing = 0.0;
          else
            bearing = 3 * Math.PI / 2 - Math.Atan(yDiff / xDiff);
        }
        else
        {
          if (yDiff == 0.0)
            bearing = 3 * Math.PI / 2;
          else
            bearing = Math.PI + Math.Atan(xDiff / yDiff);
        }
      }
      return bearing;
    }

    /// <summary>
    /// Get clipping range for type
    /// </summary>
    /// <param name="type">Type - either sbyte, short or int</param>
    /// <returns>Clipping range</returns>
    private static Range1<double> GetClippingRange(Type type)
    {
      Range1<double> range;
      // Any type other than sbyte, short or int, including float, gets the ±1e38 range.
      if (type == typeof(sbyte))
        range = new Range1<double>(BGL_8I_MIN, BGL_8I_MAX);
      else if (type == typeof(short))
        range = new Range1<double>(BGL_16I_MIN, BGL_16I_MAX);
      else if (type == typeof(int))
        range = new Range1<double>(BGL_32I_MIN, BGL_32I_MAX);
      else
        range = new Range1<double>(BGL_32F_MIN, BGL_32F_MAX);
      return range;
    }

    /// <summary>
    /// Get index range of this sub-cube within a full cube.
    /// </summary>
    /// <param name="fullCube">Petrel cube holding this sub-cube</param>
    /// <returns>Index range of sub-cube</returns>
    public IndexRange3 GetSubCubeIndexRange(SeismicCube fullCube)
    {
      var fullTTCube = new TTSeismicCube(fullCube);
      IndexDouble3 firstIdx = fullCube.IndexAtAnnotation(new IndexDouble3(FirstRowId, FirstColId, FirstZ));
      IndexDouble3 lastIdx = fullCube.IndexAtAnnotation(new IndexDouble3(LastRowId, LastColId, LastZ));
      // Because zStep is negated Petrel spacing, dividing by -ZStep gives a positive sample count
      // down from the full cube's first Z. Example: full FirstZ 0, ZStep -4, sub FirstZ -40 gives
      // (0 - -40) / 4 + 0.5, which truncates to K = 10.
      int firstK = (int) ((fullTTCube.FirstZ - FirstZ) / -fullTTCube.ZStep + 0.5);
      int lastK = (int) ((fullTTCube.FirstZ - LastZ) / -fullTTCube.ZStep + 0.5);
      Diag.Msg(1, "Got IJ range: {0},{1} -> {2},{3}\n", firstIdx.I, firstIdx.J, lastIdx.I, lastIdx.J);
      Diag.Msg(1, "Got K range: {0} -> {1}\n", firstK, lastK);
      // Adding 0.5 before the int cast rounds non-negative fractional indices to the nearest whole
      // index.
      return new IndexRange3(new Index3((int) (firstIdx.I + 0.5), (int) (firstIdx.J + 0.5), firstK),
        new Index3((int) (lastIdx.I + 0.5), (int) (lastIdx.J + 0.5), lastK));
    }

    /// <summary>
    /// Create Petrel cube.
    /// </summary>
    /// <param name="coll">Survey</param>
    /// <param name="storageType">Saved storage type</param>
    /// <param name="name">Name of seismic cube</param>
    /// <returns>Made cube</returns>
    public SeismicCube CreatePetrelCube(SeismicCollection coll, Type storageType, string name)
    {
      // Uses this cube's own Z settings. The overload lets a caller give a different Z axis on the
      // same lateral grid.
      return CreatePetrelCube(coll, storageType, name, zDomain, numZ, zStep, firstZ);
    }

    /// <summary>
    /// Create Petrel cube.
    /// </summary>
    /// <param name="coll">Survey</param>
    /// <param name="storageType">Saved storage type</param>
    /// <param name="name">Name of seismic cube</param>
    /// <param name="locZDomain">Z domain</param>
    /// <param name="locNumZ">Number of z</param>
    /// <param name="locZStep">Z step</param>
    /// <param name="locFirstZ">First z</param>
    /// <returns>Made cube</returns>
    public SeismicCube CreatePetrelCube(SeismicCollection coll, Type storageType, string name, Domain locZDomain, int locNumZ, double locZStep, double locFirstZ)
    {
      SeismicCube cube = null;
      // Row steps run along colBearing and column steps along rowBearing, matching the crossed
      // corners used when the bearings were derived. Bearings are radians clockwise from north, so
      // Sin gives the X (east) part and Cos the Y (north) part.
      var rowDir = new Vector3(rowSpacing * Math.Sin(colBearing), rowSpacing * Math.Cos(colBearing), 0.0);
      var colDir = new Vector3(colSpacing * Math.Sin(rowBearing), colSpacing * Math.Cos(rowBearing), 0.0);

      using (ITransaction tr = DataManager.NewTransaction())
        {
        // The survey is locked before the create check so that the check and the creation run
        // against the same survey state.
        tr.Lock(coll);
        try
          {
          // SPECIFY SEISMIC CUBE GEOMETRY
          if (!coll.CanCreateSeismicCube(new Index3(numRows, numCols, locNumZ), new Point3(origin.X, origin.Y, locFirstZ), rowDir, colDir, new Vector3(0.0, 0.0, locZStep), new Index2(firstRowId, firstColId), new Index2(rowIdStep, colIdStep)))
            throw new ServerException("Cannot create cube for BGL volume' " + name + "' in survey '" + coll.Name + "' - check geometry");
          
          cube = coll.CreateSeismicCube(new Index3(numRows, numCols, locNumZ), new Point3(origin.X, origin.Y, locFirstZ),
              rowDir, colDir, new Vector3(0.0, 0.0, locZStep), new Index2(firstRowId, firstColId),
              new Index2(rowIdStep, colIdStep), storageType, locZDomain, 
              PetrelProject.WellKnownTemplates.SeismicColorGroup.SeismicDefault, GetClippingRange(storageType));
          
          cube.Name = name;
          }
        finally
          {
          tr.Commit();
          }
        }
      return cube;
    }

    /// <summary>
    /// Write this TTSeismicCube class to a protocol writer
    /// </summary>
    /// <param name="writer">Protocol writer</param>
    /// <param name="checkDomain">Expected Z domain for comparison against Z domain of cube</param>
    public void Write(DataWriter writer, Domain checkDomain)
    {
      var cvt = new TTXYConverter(0);
      var writeOrg = cvt.Convert(origin);
      Diag.Msg(1, "SEND: Origin X {0}\n", writeOrg.X);
      writer.Write(writeOrg.X);
      Diag.Msg(1, "SEND: Origin Y {0}\n", writeOrg.Y);
      writer.Write(writeOrg.Y);

      Diag.Msg(1, "SEND: Num rows {0}\n", numRows);
      writer.Write(numRows);
      Diag.Msg(1, "SEND: First row id {0}\n", firstRowId);
      writer.Write(firstRowId);
      Diag.Msg(1, "SEND: Row id step {0}\n", rowIdStep);
      writer.Write(rowIdStep);
      var writeNum = (cvt.XConverter == null) ? rowSpacing : (float) (cvt.XConverter.Convert(rowSpacing));
      Diag.Msg(1, "SEND: Row spacing {0}\n", writeNum);
      writer.Write(writeNum);
      Diag.Msg(1, "SEND: Row bearing {0}\n", rowBearing);
      writer.Write(rowBearing);

      Diag.Msg(1, "SEND: Num cols {0}\n", numCols);
      writer.Write(numCols);
      Diag.Msg(1, "SEND: First col id {0}\n", firstColId);
      writer.Write(firstColId);
      Diag.Msg(1, "SEND: Col id step {0}\n", colIdStep);
      writer.Write(colIdStep);
      writeNum = (cvt.YConverter == null) ? (float)colSpacing : (float) (cvt.YConverter.Convert(colSpacing));
      Diag.Msg(1, "SEND: Col spacing {0}\n", writeNum);
      writer.Write(writeNum);
      Diag.Msg(1, "SEND: Col bearing {0}\n", colBearing);
      writer.Write(colBearing);

      // When a check domain is given and differs from the cube's domain, a zero Z count is sent
      // and the Z block is left out, which matches the read side skipping Z when numZ is 0.
      int wrNumZ = (checkDomain != null && checkDomain != zDomain) ? 0 : numZ;
      Diag.Msg(1, "SEND: Num z {0}\n", wrNumZ);
      writer.Write(wrNumZ);
      if (wrNumZ > 0)
      {
        TTZConverter zcvt = new TTZConverter(zDomain, 0);
        Diag.Msg(1, "Z domain is {0}\n", zDomain);
        short ttZDomain = TTUnits.GetTTZDomainForDomain(zDomain);
        Diag.Msg(1, "SEND: Z domain {0}\n", ttZDomain);
        writer.Write(ttZDomain);
        writeNum = (float)(zcvt.Convert(firstZ));
        Diag.Msg(1, "SEND: First z {0}\n", writeNum);
        writer.Write(writeNum);
        writeNum = (float)(zcvt.Convert(zStep));
        Diag.Msg(1, "SEND: Z step {0}\n", writeNum);
        writer.Write(writeNum);
      }
    }

    /// <summary>
    /// Check if this cube has same properties as argument cube.
    /// </summary>
    /// <param name="ttCube">TT seismic cube</param>
    /// <returns>True if all properties match</returns>
    public bool Equals(TTSeismicCube ttCube)
    {
      // All fields are compared exactly, including the floats and the converted origin, so a value
      // that has been through a unit conversion and back may not compare equal.
      if (ttCube.Origin != origin)
        return false;
      if (ttCube.NumRows != numRows)
        return false;
      if (ttCube.FirstRowId != firstRowId)
        return false;
      if (ttCube.RowIdStep != rowIdStep)
        return false;
      if (ttCube.RowSpacing != rowSpacing)
        return false;
      if (ttCube.RowBearing != rowBearing)
        return false;
      if (ttCube.NumCols != numCols)
        return false;
      if (ttCube.FirstColId != firstColId)
        return false;
      if (ttCube.ColIdStep != colIdStep)
        return false;
      if (ttCube.ColSpacing != colSpacing)
        return false;
      if (ttCube.ColBearing != colBearing)
        return false;
      if (ttCube.NumZ != numZ)
        return false;
      if (ttCube.FirstZ != firstZ)
        return false;
      if (ttCube.ZStep != zStep)
        return false;
      if (ttCube.zDomain != zDomain)
        return false;
      return true;
    }


    /// <summary>
    /// Cube origin x-y coordinate
    /// </summary>
    public Point2 Origin
    {
      get { return origin; }
    }

    /// <summary>
    /// Number of rows in cube
    /// </summary>
    public int NumRows
    {
      get { return numRows; }
    }

    /// <summary>
    /// ID of first row in cube
    /// </summary>
    public int FirstRowId
    {
      get { return firstRowId; }
    }

    /// <summary>
    /// ID of last row in cube
    /// </summary>
    public int LastRowId
    {
      // Example: firstRowId 100, numRows 51, step 2 gives 100 + 50 * 2 = 200.
      get { return firstRowId + (numRows - 1) * rowIdStep; }
    }

    /// <summary>
    /// Row range in cube
    /// </summary>
    public SRange1<int> RowRange
    {
      get { return new SRange1<int>(FirstRowId, LastRowId); }
    }

    /// <summary>
    /// ID step for rows in cube
    /// </summary>
    public int RowIdStep
    {
      get { return rowIdStep; }
    }

    /// <summary>
    /// Row spacing of cube (metres)
    /// </summary>
    public float RowSpacing
    {
      get { return rowSpacing; }
    }

    /// <summary>
    /// Bearing from cube origin to row end (clockwise from north)
    /// </summary>
    public float RowBearing
    {
      get { return rowBearing; }
    }

    /// <summary>
    /// Number of columns in cube
    /// </summary>
    public int NumCols
    {
      get { return numCols; }
    }

    /// <summary>
    /// ID of first column in cube
    /// </summary>
    public int FirstColId
    {
      get { return firstColId; }
    }

    /// <summary>
    /// ID of last column in cube
    /// </summary>
    public int LastColId
    {
      get { return firstColId + (numCols - 1) * colIdStep; }
    }

    /// <summary>
    /// Column range in cube
    /// </summary>
    public SRange1<int> ColRange
    {
      get { return new SRange1<int>(FirstColId, LastColId); }
    }

    /// <summary>
    /// ID step for columns in cube
    /// </summary>
    public int ColIdStep
    {
      get { return colIdStep; }
    }

    /// <summary>
    /// Column spacing of cube (metres)
    /// </summary>
    public float ColSpacing
    {
      get { return colSpacing; }
    }

    /// <summary>
    /// Bearing from cube origin to column end (clockwise from north)
    /// </summary>
    public float ColBearing
    {
      get { return colBearing; }
    }

    /// <summary>
    /// Number of Z samples
    /// </summary>
    public int NumZ
    {
      get { return numZ; }
    }

    /// <summary>
    /// Depth of first sample
    /// </summary>
    public double FirstZ
    {
      get { return firstZ; }
    }

    /// <summary>
    /// Depth of last sample
    /// </summary>
    public double LastZ
    {
      // With zStep negative, LastZ is below FirstZ. Example: FirstZ 0, 26 samples, step -4 gives
      // -100.
      get { return firstZ + (numZ - 1) * zStep; }
    }

    /// <summary>
    /// Z range in cube
    /// </summary>
    public SRange1<double> ZRange
    {
      get { return new SRange1<double>(FirstZ, LastZ); }
    }

    /// <summary>
    /// Z step for cube
    /// </summary>
    public double ZStep
    {
      get { return zStep; }
    }

    /// <summary>
    /// Z domain for cube
    /// </summary>
    public Domain ZDomain
    {
      get { return zDomain; }
    }
  }
}
