/*
 * Wraps either a pillar-grid Property or a FaultPropertyVersion behind one type, so callers can
 * read the name, parent collection and template without checking which kind they hold. It also
 * pairs a seismic cube wrapper with its volume settings. FGProperty picks the kind again by exact
 * runtime type on each property read. Its equality and hash both defer to the wrapped object, so
 * two wrappers around the same instance compare and hash alike. CubeSettings is filled once by
 * either constructor and cannot be changed afterwards.
 */
using System;
using System.Windows.Forms;
using Slb.Ocean.Petrel;
using System.Drawing.Drawing2D;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using Slb.Ocean.Petrel.DomainObject.Basics;
using Slb.Ocean.Petrel.DomainObject.Simulation;
using Slb.Ocean.Core;

namespace TT.Plugins.Export.Util
{
    public class FGProperty
    {
        private Object property;

        public FGProperty(Object property)
        {
            // Exact type equality is used, so a subclass of either accepted type is rejected as
            // well. A null argument throws a NullReferenceException from GetType before this
            // message is reached.
            if (property.GetType() != typeof(Slb.Ocean.Petrel.DomainObject.PillarGrid.Property) &&
                property.GetType() != typeof(Slb.Ocean.Petrel.DomainObject.PillarGrid.FaultPropertyVersion))
                throw new Exception("Invalid property type passed");
            this.property = property;
        }

        #region Object overrides

        public override bool Equals(object obj)
        {
            // The exact type check means an instance of a class derived from FGProperty never
            // compares equal.
            if (obj == null)
                return false;
            else if (obj.GetType() != typeof(FGProperty))
                return false;
            else
            {
                
                FGProperty fgProp = obj as FGProperty;
                // Both fields are typed Object, so == compares references. Two wrappers are equal
                // only when they wrap the very same instance, which keeps this consistent with
                // GetHashCode.
                return (fgProp.property == property);
            }
        }

        /// <summary>
        /// Hash uses the underlying object, so two equal wrappers hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return property.GetHashCode();
        }
        #endregion

        public String Name
        {
            get
            {
                // Anything that is not exactly a Property must be a FaultPropertyVersion, because
                // the constructor admits only these two types.
                if (property.GetType() == typeof(Slb.Ocean.Petrel.DomainObject.PillarGrid.Property))
                    return ((Slb.Ocean.Petrel.DomainObject.PillarGrid.Property)property).Name;
                else
                    return ((Slb.Ocean.Petrel.DomainObject.PillarGrid.FaultPropertyVersion)property).Name;
            }
        }

        public Object Collection
        {
            get
            {
                // Returned as Object because the two kinds belong to different parent types,
                // PropertyCollection and FaultPropertyVersionCollection. Callers must cast the
                // result.
                if (property.GetType() == typeof(Slb.Ocean.Petrel.DomainObject.PillarGrid.Property))
                    return ((Slb.Ocean.Petrel.DomainObject.PillarGrid.Property)property).PropertyCollection;
                else
                    return ((Slb.Ocean.Petrel.DomainObject.PillarGrid.FaultPropertyVersion)property).FaultPropertyVersionCollection;
            }
        }

        public Object Property
        {
            get { return property; }
        }

        public Slb.Ocean.Petrel.DomainObject.Template Template
        {
            get
            {
                if (property.GetType() == typeof(Slb.Ocean.Petrel.DomainObject.PillarGrid.Property))
                    return ((Slb.Ocean.Petrel.DomainObject.PillarGrid.Property)property).Template;
                else
                    return ((Slb.Ocean.Petrel.DomainObject.PillarGrid.FaultPropertyVersion)property).Template;
            }
        }
    }

    public class CubeSettings
    {
        public CubeSettings(TT.Util.TTSeismicCube cube, VolSettings settings)
        {
            this.Cube = cube;
            this.VolSettings = settings;
        }

        /// <summary>
        /// Builds both the cube wrapper and its volume settings from the same seismic cube, so the
        /// pair always describes one volume.
        /// </summary>
        public CubeSettings(Slb.Ocean.Petrel.DomainObject.Seismic.SeismicCube seismic3d)
        {
            this.Cube = new TT.Util.TTSeismicCube(seismic3d);
            this.VolSettings = new VolSettings(seismic3d);
        }

        public TT.Util.TTSeismicCube Cube
        {
            get;
            private set;
        }

        public VolSettings VolSettings
        {
            get;
            private set;
        }
    }

}
