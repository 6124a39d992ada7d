namespace TT.Protocol
{
    /// <summary>
    /// The protocol versions from which a field is on the wire.
    /// </summary>
    public static class ProtoVersions
    {
        /// <summary>Client v7 and higher passes handling as framework.</summary>
        public const int IS_FRAMEWORK = 7;

        /// <summary>From v18 fracture patches come as triangle meshes with normals.</summary>
        public const int IS_TRIANGLE_NORMALS_DATA = 18;
    }
}
