// A plain stand-in for the host's API (Slb.Ocean.Geometry): the value types the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;

using Slb.Ocean.Basics;

namespace Slb.Ocean.Geometry
{
    [Serializable]
    public struct Point2
    {
        public double X, Y;
        public Point2(double x, double y) { X = x; Y = y; }
        public static readonly Point2 Null = new Point2(double.NaN, double.NaN);
        public static bool operator ==(Point2 a, Point2 b) { return Same(a.X, b.X) && Same(a.Y, b.Y); }
        public static bool operator !=(Point2 a, Point2 b) { return !(a == b); }
        internal static bool Same(double a, double b) { return a == b || (double.IsNaN(a) && double.IsNaN(b)); }
        public override bool Equals(object o) { return o is Point2 && this == (Point2)o; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }

    [Serializable]
    public struct Point3
    {
        public double X, Y, Z;
        public Point3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3(Point3 p) : this(p.X, p.Y, p.Z) { }
        public static readonly Point3 Null = new Point3(double.NaN, double.NaN, double.NaN);
        public static bool operator ==(Point3 a, Point3 b) { return Point2.Same(a.X, b.X) && Point2.Same(a.Y, b.Y) && Point2.Same(a.Z, b.Z); }
        public static bool operator !=(Point3 a, Point3 b) { return !(a == b); }
        public static Point3 operator +(Point3 p, Vector3 v) { return new Point3(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Vector3 operator -(Point3 a, Point3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public override bool Equals(object o) { return o is Point3 && this == (Point3)o; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }
        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }

    [Serializable]
    public class Vector3
    {
        public double X, Y, Z;
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double Magnitude { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public double Norm { get { return Magnitude; } }
        public Vector3 ToNormalized() { double m = Magnitude; return m == 0 ? new Vector3(0, 0, 0) : new Vector3(X / m, Y / m, Z / m); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        public static Vector3 operator *(Vector3 v, double f) { return new Vector3(v.X * f, v.Y * f, v.Z * f); }
        public static Vector3 operator *(double f, Vector3 v) { return v * f; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }

    public struct Direction3
    {
        public double X, Y, Z;
        public Direction3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Direction3(Direction3 d) : this(d.X, d.Y, d.Z) { }
    }




    public struct IndexedTriangle
    {
        public int Vertex1, Vertex2, Vertex3;
        public IndexedTriangle(int v1, int v2, int v3) { Vertex1 = v1; Vertex2 = v2; Vertex3 = v3; }
    }

    public class Polyline2 : IEnumerable<Point2>
    {
        private readonly List<Point2> points;
        public Polyline2(IEnumerable<Point2> points) { this.points = new List<Point2>(points); }
        public IEnumerator<Point2> GetEnumerator() { return points.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IPolyline3 : IEnumerable<Point3>
    {
        bool IsClosed { get; }
    }

    public class Polyline3 : IPolyline3
    {
        private readonly List<Point3> points;
        public Polyline3(IEnumerable<Point3> points) : this(points, false) { }
        public Polyline3(IEnumerable<Point3> points, bool closed) { this.points = new List<Point3>(points); IsClosed = closed; }
        public bool IsClosed { get; private set; }
        public int Count { get { return points.Count; } }
        public IEnumerator<Point3> GetEnumerator() { return points.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IIndexedTriangleMesh
    {
        IndexedTriangle[] Triangles { get; }
        Point3[] Vertices { get; }
        Direction3[] Normals { get; }
    }

    public class IndexedTriangleMesh : IIndexedTriangleMesh
    {
        public IndexedTriangleMesh(IndexedTriangle[] triangles, Point3[] vertices, Direction3[] normals)
        {
            Triangles = triangles; Vertices = vertices; Normals = normals;
        }
        public IndexedTriangle[] Triangles { get; private set; }
        public Point3[] Vertices { get; private set; }
        public Direction3[] Normals { get; private set; }
        public int VertexCount { get { return Vertices.Length; } }
    }

    public class Box3
    {
        public Box3(double x1, double y1, double z1, double x2, double y2, double z2) { Min = new Point3(x1, y1, z1); Max = new Point3(x2, y2, z2); }
        public Point3 Min { get; private set; }
        public Point3 Max { get; private set; }
        public Point3 Center { get { return new Point3((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2); } }
    }

    /// <summary>An angle in radians.</summary>
    public struct Angle
    {
        public Angle(double radians) { Radians = radians; }
        public double Radians { get; private set; }
    }
}
