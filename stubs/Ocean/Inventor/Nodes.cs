// A plain stand-in for the host's 3D scene graph (OIV.Inventor.Nodes): nodes are containers of
// their fields and children; nothing is drawn.
using System;
using System.Collections.Generic;
using OIV.Inventor.Devices;
using OIV.Inventor.Fields;

namespace OIV.Inventor.Nodes
{
    public class SoNode
    {
        public object UserData { get; set; }
    }

    public class SoGroup : SoNode
    {
        private readonly List<SoNode> children = new List<SoNode>();
        public void AddChild(SoNode child) { children.Add(child); }
        public void RemoveAllChildren() { children.Clear(); }
        public int GetNumChildren() { return children.Count; }
        public SoNode GetChild(int index) { return children[index]; }
    }

    /// <summary>
    /// Identical to SoGroup here, unlike Open Inventor, where a separator saves the traversal state
    /// before its children and restores it after, so their materials and transforms do not reach
    /// its siblings.
    /// </summary>
    public class SoSeparator : SoGroup { }

    public class SoMaterial : SoNode
    {
        public readonly SoSField<SbVec3f> ambientColor = new SoSField<SbVec3f>();
        public readonly SoSField<SbVec3f> diffuseColor = new SoSField<SbVec3f>();
        public readonly SoSField<SbVec3f> specularColor = new SoSField<SbVec3f>();
        public readonly SoSField<float> shininess = new SoSField<float>();
    }

    public class SoBaseColor : SoNode
    {
        public readonly SoMField<SbColor> rgb = new SoMField<SbColor>();
    }

    public class SoShapeHints : SoNode
    {
        public enum VertexOrderings { CLOCKWISE, COUNTERCLOCKWISE }
        public enum ShapeTypes { UNKNOWN_SHAPE_TYPE, SOLID }
        public readonly SoSField<VertexOrderings> vertexOrdering = new SoSField<VertexOrderings>();
        public readonly SoSField<float> creaseAngle = new SoSField<float>();
        public readonly SoSField<ShapeTypes> shapeType = new SoSField<ShapeTypes>();
        public readonly SoSField<bool> useVBO = new SoSField<bool>();
    }

    public class SoDrawStyle : SoNode
    {
        public readonly SoSField<float> lineWidth = new SoSField<float>();
        public readonly SoSField<ushort> linePattern = new SoSField<ushort>();
        public readonly SoSField<float> pointSize = new SoSField<float>();
    }

    public class SoComplexity : SoNode
    {
        public readonly SoSField<float> value = new SoSField<float>();
    }

    public class SoVertexProperty : SoNode
    {
        public enum Bindings { OVERALL, PER_PART, PER_FACE, PER_VERTEX }
        public readonly SoMField<SbVec3f> vertex = new SoMField<SbVec3f>();
        public readonly SoMField<SbVec3f> normal = new SoMField<SbVec3f>();
        public readonly SoMFVec2f texCoord = new SoMFVec2f();
        public readonly SoMField<uint> orderedRGBA = new SoMField<uint>();
        public readonly SoSField<Bindings> materialBinding = new SoSField<Bindings>();
    }

    public abstract class SoVertexShape : SoNode
    {
        public readonly SoSField<SoNode> vertexProperty = new SoSField<SoNode>();
    }

    public class SoIndexedTriangleSet : SoVertexShape
    {
        public readonly SoMField<int> coordIndex = new SoMField<int>();
    }

    public class SoLineSet : SoVertexShape
    {
        public readonly SoMField<int> numVertices = new SoMField<int>();
    }

    public class SoFaceSet : SoVertexShape
    {
        public readonly SoMField<int> numVertices = new SoMField<int>();
    }

    public class SoPointSet : SoVertexShape
    {
        public readonly SoSField<int> numPoints = new SoSField<int>();
    }

    public class SoTexture2 : SoNode
    {
        public readonly SoSFImage image = new SoSFImage();
    }

    public class SoTranslation : SoNode
    {
        public readonly SoSField<SbVec3f> translation = new SoSField<SbVec3f>();
    }

    public class SoRotation : SoNode
    {
        public readonly SoSField<SbRotation> rotation = new SoSField<SbRotation>();
    }

    public class SoScale : SoNode
    {
        public readonly SoSField<SbVec3f> scaleFactor = new SoSField<SbVec3f>();
    }

    public class SoCylinder : SoNode
    {
        public readonly SoSField<float> radius = new SoSField<float>();
        public readonly SoSField<float> height = new SoSField<float>();
    }

    public class SoAlgebraicCylinder : SoNode
    {
        public readonly SoSField<float> radius = new SoSField<float>();
        public readonly SoSField<float> height = new SoSField<float>();
    }

    public class SoCone : SoNode
    {
        public readonly SoSField<float> bottomRadius = new SoSField<float>();
        public readonly SoSField<float> height = new SoSField<float>();
    }

    public class SoCube : SoNode
    {
        public readonly SoSField<float> width = new SoSField<float>();
        public readonly SoSField<float> height = new SoSField<float>();
        public readonly SoSField<float> depth = new SoSField<float>();
    }

    public class SoSphere : SoNode
    {
        public readonly SoSField<float> radius = new SoSField<float>();
    }

    public class SoInstanceParameter : SoNode
    {
        public enum PredefinedParameters { TRANSLATION, SCALE, ROTATION, COLOR }
        public readonly SoSField<uint> components = new SoSField<uint>();
        public readonly SoSField<SbDataType.DataTypes> type = new SoSField<SbDataType.DataTypes>();
        public readonly SoSField<SoBufferObject> value = new SoSField<SoBufferObject>();
        public readonly SoSField<string> name = new SoSField<string>();
        public static string GetPredefinedParameterName(PredefinedParameters p) { return p.ToString(); }
    }

    public class SoMultipleInstance : SoGroup
    {
        /// <summary>
        /// Only stored here; Open Inventor draws the group's children once for each instance and
        /// applies the per-instance parameters, while this stub draws nothing.
        /// </summary>
        public readonly SoSField<uint> numInstances = new SoSField<uint>();
        public readonly SoMField<SoInstanceParameter> parameters = new SoMField<SoInstanceParameter>();
    }

    /// <summary>The nodes from the scene's root to the node picked.</summary>
    public class SoPath
    {
        private readonly SoNode[] nodes;
        public SoPath(params SoNode[] nodes) { this.nodes = nodes; }
        public int Length { get { return nodes.Length; } }
        public SoNode GetNode(int index) { return nodes[index]; }
        public SoNode GetTail() { return nodes[nodes.Length - 1]; }
    }

    public class SoPickedPoint
    {
        private readonly SoPath path;
        private readonly Details.SoDetail detail;
        private readonly SbVec3f point;

        public SoPickedPoint(SoPath path, Details.SoDetail detail, SbVec3f point)
        {
            this.path = path; this.detail = detail; this.point = point;
        }

        public SoPath GetPath() { return path; }
        public Details.SoDetail GetDetail() { return detail; }
        public SbVec3f GetPoint() { return point; }
    }
}

namespace OIV.Inventor.Details
{
    public class SoDetail { }

    public class SoPointDetail : SoDetail
    {
        private readonly int index;
        public SoPointDetail(int coordinateIndex) { index = coordinateIndex; }
        public int GetCoordinateIndex() { return index; }
    }

    public class SoFaceDetail : SoDetail
    {
        private readonly SoPointDetail[] points;
        public SoFaceDetail(params int[] coordinateIndices) { points = Array.ConvertAll(coordinateIndices, i => new SoPointDetail(i)); }
        public SoPointDetail GetPoint(int i) { return points[i]; }
    }

    public class SoLineDetail : SoDetail
    {
        private readonly int line;
        public SoLineDetail(int lineIndex) { line = lineIndex; }
        public int GetLineIndex() { return line; }
    }

    public class SoCubeDetail : SoDetail
    {
        private readonly int part;
        public SoCubeDetail(int part) { this.part = part; }
        public int GetPart() { return part; }
    }
}

namespace OIV.Inventor.Devices
{
    using OIV.Inventor.Generic;

    public class SoBufferObject
    {
        public enum AccessModes { SET }
        protected float[] data = new float[0];
        public void SetSize(ulong bytes) { data = new float[bytes / sizeof(float)]; }
        public object Map(AccessModes mode) { return new SbNativeArray<float>(data); }
        public void Unmap() { }
        public float[] Data { get { return data; } }
    }

    public class SoGLBufferObject : SoBufferObject
    {
        public enum Usages { DYNAMIC_DRAW }
        /// <summary>
        /// The usage is ignored and the data lives in a managed array; in Open Inventor a GL buffer
        /// object keeps its data in an OpenGL buffer and needs a current GL context to allocate or
        /// map it.
        /// </summary>
        public SoGLBufferObject(Usages usage) { }
    }

    public class SoGLContext
    {
        public SoGLContext(bool shared) { }
        /// <summary>
        /// Bind and Unbind do nothing here, whereas in Open Inventor they make this OpenGL context
        /// current on the calling thread and then release it.
        /// </summary>
        public void Bind() { }
        public void Unbind() { }
    }
}

namespace OIV.Inventor.Generic
{
    public class SbNativeArray<T>
    {
        private readonly T[] values;
        public SbNativeArray(T[] values) { this.values = values; }
        public T this[int index] { get { return values[index]; } set { values[index] = value; } }
    }
}
