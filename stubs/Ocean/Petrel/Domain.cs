// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject): domains and templates, and
// the base that the stand-in's project objects share.
using System;
using System.Collections.Generic;
using Slb.Ocean.Core;
using Slb.Ocean.Units;

namespace Slb.Ocean.Petrel.DomainObject
{
    public class Template
    {
        public Template(string name, IUnitMeasurement m) { Name = name; UnitMeasurement = m; }
        public string Name { get; set; }
        public IUnitMeasurement UnitMeasurement { get; private set; }
        public static readonly Template NullObject = new Template("", UnitCatalog.Dimensionless);
        public override string ToString() { return Name; }
    }

    public class DictionaryTemplate : Template
    {
        public DictionaryTemplate(string name) : base(name, UnitCatalog.Dimensionless) { }
    }

    public class Domain
    {
        private Domain(string name, Template template) { Name = name; Template = template; }
        public string Name { get; private set; }
        public Template Template { get; private set; }
        public IUnitMeasurement UnitMeasurement { get { return Template.UnitMeasurement; } }
        public override string ToString() { return Name; }

        public static readonly Domain ELEVATION_DEPTH = new Domain("ELEVATION_DEPTH", WellKnownTemplateGroups.Instance.SpatialGroup.ElevationDepth);
        public static readonly Domain ELEVATION_TIME = new Domain("ELEVATION_TIME", WellKnownTemplateGroups.Instance.SpatialGroup.ElevationTime);
        public static readonly Domain TWT = new Domain("TWT", new Template("Two-way time", UnitCatalog.Time));
        public static readonly Domain MD = new Domain("MD", new Template("Measured depth", UnitCatalog.Length));
        public static readonly Domain TVD = new Domain("TVD", new Template("True vertical depth", UnitCatalog.Length));
        public static readonly Domain X = new Domain("X", new Template("X", UnitCatalog.Length));
        public static readonly Domain Y = new Domain("Y", new Template("Y", UnitCatalog.Length));
        public static readonly Domain UNKNOWN = new Domain("UNKNOWN", Template.NullObject);
    }

    /// <summary>The project's standard templates, in their groups.</summary>
    public class WellKnownTemplateGroups
    {
        internal static readonly WellKnownTemplateGroups Instance = new WellKnownTemplateGroups();

        public class Spatial
        {
            public readonly Template ElevationDepth = new Template("Elevation depth", UnitCatalog.Length);
            public readonly Template ElevationTime = new Template("Elevation time", UnitCatalog.Time);
            public readonly Template ThicknessDepth = new Template("Thickness depth", UnitCatalog.Length);
        }

        public class SeismicColor
        {
            public readonly Template SeismicDefault = new Template("Seismic (default)", UnitCatalog.Dimensionless);
        }

        public class Miscellaneous
        {
            public readonly Template General = new Template("General", UnitCatalog.Dimensionless);
        }

        public class Geomechanic
        {
            public readonly Template Strain = new Template("Strain", UnitCatalog.Dimensionless);
            public readonly Template StressPrincipal = new Template("Principal stress", UnitCatalog.Dimensionless);
        }

        public class Geometrical
        {
            public readonly Template DipAngle = new Template("Dip angle", UnitCatalog.Angle);
            public readonly Template DipAzimuth = new Template("Dip azimuth", UnitCatalog.Angle);
        }

        public class Facies
        {
            public readonly DictionaryTemplate Strings = new DictionaryTemplate("Strings");
            public readonly DictionaryTemplate GeneralDiscrete = new DictionaryTemplate("General discrete");
        }

        public readonly Spatial SpatialGroup = new Spatial();
        public readonly SeismicColor SeismicColorGroup = new SeismicColor();
        public readonly Miscellaneous MiscellaneousGroup = new Miscellaneous();
        public readonly Geomechanic GeomechanicGroup = new Geomechanic();
        public readonly Geometrical GeometricalGroup = new Geometrical();
        public readonly Facies FaciesGroup = new Facies();
    }

    /// <summary>
    /// The stand-in's project objects: a name, an identity the project resolves, a parent and
    /// children. Delete takes the object and what it holds out of the project.
    /// </summary>
    public abstract class ProjectObject : Slb.Ocean.Data.Hosting.IDomainObject, Slb.Ocean.Petrel.Basics.IDeletable
    {
        private readonly List<ProjectObject> children = new List<ProjectObject>();

        protected ProjectObject(string name, ProjectObject parent) : this(name, parent, null)
        {
        }

        /// <summary>A fixed id gives the object the same identity in every session of the project.</summary>
        protected ProjectObject(string name, ProjectObject parent, string fixedId)
        {
            Name = name;
            Droid = PetrelProject.NewDroid(this, fixedId);
            ParentObject = parent;
            if (parent != null)
            {
                parent.children.Add(this);
                parent.RaiseChanged();
            }
        }

        public event EventHandler Deleted;
        public Slb.Ocean.Petrel.UI.DeletableInfo DeletableInfo { get { return new Slb.Ocean.Petrel.UI.DeletableInfo(); } }

        /// <summary>Raised when a child is added to the object or removed from it.</summary>
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectChangeEventArgs> Changed;

        private void RaiseChanged()
        {
            if (Changed != null)
                Changed(this, new Slb.Ocean.Data.Hosting.DomainObjectChangeEventArgs());
        }

        public string Name { get; set; }
        internal System.Drawing.Color Color { get; set; }
        public Droid Droid { get; private set; }
        public bool IsDeleted { get; private set; }
        internal ProjectObject ParentObject { get; private set; }
        internal IEnumerable<ProjectObject> ChildObjects { get { return children.ToArray(); } }

        /// <summary>What the host's project tree shows under the object: its children, then its extensions.</summary>
        public virtual IEnumerable<object> TreeChildren { get { return children.ToArray(); } }

        protected IEnumerable<T> Children<T>() where T : ProjectObject
        {
            foreach (ProjectObject c in children)
                if (c is T)
                    yield return (T)c;
        }

        public virtual void Delete()
        {
            foreach (ProjectObject c in children.ToArray())
                c.Delete();
            if (ParentObject != null)
            {
                ParentObject.children.Remove(this);
                ParentObject.RaiseChanged();
            }
            PetrelProject.Forget(this);
            IsDeleted = true;
            if (Deleted != null)
                Deleted(this, EventArgs.Empty);
        }

        public override string ToString() { return Name; }
    }
}

namespace Slb.Ocean.Data.Hosting
{
    public interface IDomainObject : Slb.Ocean.Core.IIdentifiable
    {
    }

    public class DomainObjectChangeEventArgs : System.EventArgs
    {
    }

    /// <summary>The stand-in reports changes to an object's children through its Changed event.</summary>
    public class DomainObjectCollectionChangeEventArgs<T> : System.EventArgs
    {
    }
}
