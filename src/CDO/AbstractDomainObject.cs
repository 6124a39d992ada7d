/*
 * Provides the shared base for custom Petrel domain objects kept in a structured archive data
 * source. Each object registers itself under a Droid when constructed, keeps a name, a color and a
 * last-update stamp, and marks the data source dirty whenever one of its properties is set. Info
 * adapters for name, color, image, deletion and last update are created on first access and expose
 * the object to the Petrel UI; the name and last-update adapters write back through the object's
 * own properties. AbstractFolderObject adds an ordered child list. It subscribes to each child's
 * Deleted event so that a deleted child drops out of its folder, and it raises EnumerableChanged
 * on every add and remove. Deletion runs top-down: a folder deletes its children first, then
 * raises its own Deleted, leaves the data source and disposes.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.Data;
using Slb.Ocean.Petrel.Data.Persistence;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Core;

namespace TT.CDO {

    #region AbstractDomainObject
    /// <summary>
    /// Holds the archived identity and display state that every custom object shares; subclasses
    /// supply TypeName and GetImage.
    /// </summary>
    [Archivable(Version = 1, FromRelease = "2015.1")]
    public abstract class AbstractDomainObject : IIdentifiable, INameInfoSource, IColorInfoSource, IImageInfoSource, IDeletable, IDisposable, ILastUpdateInfoSource {
        /// <summary>
        /// The archive injects this on load and the constructors set it otherwise. Every setter
        /// uses it to flag unsaved changes, and Dispose clears it, so setters cannot be used after
        /// disposal.
        /// </summary>
        [ArchivableContextInject]
        protected StructuredArchiveDataSource sarDs;

        [Archived]
        protected string name;

        [Archived]
        protected System.Drawing.Color color;

        /// <summary>
        /// The first constructor stores local time here, while AbstractLastUpdateInfo stores UTC.
        /// CompareTo therefore converts both sides with ToUniversalTime before ordering them.
        /// </summary>
        [Archived]
        public DateTime lastUpdate;
        [Archived]
        public string lastUser;

        #region internal class fields

        /// <summary>
        /// Each adapter is created by its matching property on first access and reused after that.
        /// </summary>
        protected NameInfo nameInfo;
        protected ColorInfo colorInfo;
        protected ImageInfo imageInfo;
        protected DeletableInfo deletableInfo;
        protected LastUpdateInfo lastUpdateInfo;
        #endregion

        /// <summary>
        /// AbstractNameInfo reports this as the object's type label.
        /// </summary>
        public abstract string TypeName { get; }

        /// <summary>
        /// Draws the object's icon in the given color. AbstractImageInfo calls it once in black for
        /// the type image and again whenever the object's color changes.
        /// </summary>
        public abstract System.Drawing.Bitmap GetImage(System.Drawing.Color imageColor);

        /// <summary>
        /// The archived identifier. The constructors assign it and register the object in the data
        /// source under it.
        /// </summary>
        [Archived]
        public Droid Droid { get; private set; }

        /// <summary>
        /// Raised by Delete while the object is still registered; folders subscribe so that they
        /// can drop the child.
        /// </summary>
        public event System.EventHandler Deleted;
        /// <summary>
        /// Raised by OnChanged after the last-update stamp has been written.
        /// </summary>
        public event System.EventHandler Changed;

        protected bool disposed = false;


        /// <summary>
        /// Creates a brand-new object: it stamps the current local time and OS user, generates a
        /// fresh Droid and registers the object under that Droid. ds must not be null.
        /// </summary>
        public AbstractDomainObject(StructuredArchiveDataSource ds, string name, System.Drawing.Color color) {
            this.name = name;
            this.color = color;
            this.lastUpdate = System.DateTime.Now;
            this.lastUser = System.Environment.UserName;

            this.sarDs = ds;

            this.Droid = this.sarDs.GenerateDroid();
            this.sarDs.AddItem(this.Droid, this);
        }
        /// <summary>
        /// Rebuilds an object from existing state, as the copy constructors do; the given stamp and
        /// user are kept rather than refreshed.
        /// </summary>
        public AbstractDomainObject(StructuredArchiveDataSource ds, string name, System.Drawing.Color color,
            Droid droid, DateTime lastUpdate, string lastUser) {
            this.Droid = droid;
            this.name = name;
            this.color = color;
            this.lastUpdate = lastUpdate;
            this.lastUser = lastUser;

            this.sarDs = ds;

            // A null droid, as passed by a copy that does not keep identity, gets a fresh id.
            // Either way the object is registered under the final value.
            this.Droid = droid != null ? droid : this.sarDs.GenerateDroid();
            this.sarDs.AddItem(this.Droid, this);
        }

        /// <summary>
        /// Each setter marks the data source dirty so the change is saved with the project. None of
        /// them raises Changed; that is left to OnChanged.
        /// </summary>
        public DateTime LastUpdate {
            get { return this.lastUpdate; }
            set { this.lastUpdate = value; this.sarDs.IsDirty = true; }
        }
        public string LastUser {
            get { return this.lastUser; }
            set { this.lastUser = value; this.sarDs.IsDirty = true; }
        }
        public string Name {
            get { return this.name; }
            set {
                this.name = value;
                this.sarDs.IsDirty = true;
            }
        }

        public System.Drawing.Color Color {
            get { return this.color; }
            set {
                this.color = value;
                this.sarDs.IsDirty = true;
            }
        }
        public NameInfo NameInfo {
            get { 
                if (this.nameInfo == null)
                    this.nameInfo = new AbstractNameInfo(this);
                return this.nameInfo;
            }
        }

        public ColorInfo ColorInfo {
            get {
                if (this.colorInfo == null)
                    this.colorInfo = new AbstractColorInfo(this);
                return this.colorInfo; 
            }
        }

        public ImageInfo ImageInfo {
            get {
                if (this.imageInfo == null)
                    this.imageInfo = new AbstractImageInfo(this);
                return this.imageInfo; 
            }
        }
        /// <summary>
        /// Uses the default DeletableInfo with no object-specific state.
        /// </summary>
        public DeletableInfo DeletableInfo {
            get {
                if (this.deletableInfo == null)
                    this.deletableInfo = new DeletableInfo();
                return this.deletableInfo;
            }
        }

        public LastUpdateInfo LastUpdateInfo {
            get {
                if (this.lastUpdateInfo == null)
                    this.lastUpdateInfo = new AbstractLastUpdateInfo(this);
                return this.lastUpdateInfo;
            }

        }
        #region Effectual Members

        /// <summary>
        /// Notifies subscribers first, so a parent folder removes this object while it is still
        /// registered and sarDs is intact. It then unregisters the Droid and disposes, and
        /// disposing drops the Deleted subscribers.
        /// </summary>
        public virtual void Delete() {
            if (this.Deleted != null) this.Deleted(this, new EventArgs());
            this.sarDs.RemoveItem(this.Droid);
            this.Dispose();
        }

        #endregion
        #region IDisposable Members

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases references only when called through Dispose() and only once. The flag is set in
        /// every case, so an override that checks it before calling base skips its own cleanup on
        /// repeat calls.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!this.disposed && disposing) {
                this.sarDs = null;
                this.Deleted = null;
            }
            this.disposed = true;
        }
        #endregion
        #region ILastUpdateInfoSource Members

        /// <summary>
        /// Writes the current time and user through the last-update adapter. The adapter stores the
        /// time as UTC and raises Petrel's change notice only if the stamp actually differs.
        /// Changed is raised afterwards.
        /// </summary>
        public virtual void OnChanged() {
            AbstractLastUpdateInfo ai = this.LastUpdateInfo as AbstractLastUpdateInfo;
            ai.Set(DateTime.Now, System.Environment.UserName);

            if (this.Changed != null) this.Changed(this, new EventArgs());
        }
        #endregion
        #region IComparable Members

        /// <summary>
        /// Objects of different runtime types are NotEqual. ByIdentity compares Droids. ByVersion
        /// orders by the UTC last-update time: an object stamped 10:00 UTC is LessAndNotEqual to
        /// one stamped 10:05 UTC and Equal to another stamped 10:00. Any other comparison gives
        /// NotSupported.
        /// </summary>
        public virtual ComparisonResult CompareTo(object other, CompareContext context) {

            if (other.GetType() == this.GetType()) {
                AbstractDomainObject otherObj = other as AbstractDomainObject;
                if (context.Comparison == WellKnownComparisons.ByIdentity) {
                    return this.Droid.Equals(otherObj.Droid) ? 
                        ComparisonResult.Equal : ComparisonResult.NotEqual;
                }
                else if (context.Comparison == WellKnownComparisons.ByVersion) {
                    if (this.LastUpdate.ToUniversalTime() < otherObj.LastUpdate.ToUniversalTime()) return ComparisonResult.LessAndNotEqual;
                    else if (this.LastUpdate.ToUniversalTime() > otherObj.LastUpdate.ToUniversalTime()) return ComparisonResult.GreaterAndNotEqual;
                    else return ComparisonResult.Equal;

                }
                else {
                    // Not supported
                    return ComparisonResult.NotSupported;
                }
            }
            else return ComparisonResult.NotEqual;
        }
        #endregion
    }
    #endregion
    #region AbstractFolder
    /// <summary>
    /// Folder base that supports containment
    /// </summary>
    [Archivable(Version = 1, FromRelease = "2015.1")]
    public abstract class AbstractFolderObject : AbstractDomainObject, IObservableElementList, IMovableElement {
        public abstract override string TypeName { get; }

        public abstract override System.Drawing.Bitmap GetImage(System.Drawing.Color imageColor);

        public event EventHandler<ElementEnumerableChangeEventArgs> EnumerableChanged;

        /// <summary>
        /// The archived children in display order. The indexer, IndexOfElement and InsertElement
        /// all use positions in this list.
        /// </summary>
        [Archived]
        protected List<IIdentifiable> items = new List<IIdentifiable>();

        public AbstractFolderObject(StructuredArchiveDataSource ds, string name, System.Drawing.Color color) : base(ds, name, color) { }
        /// <summary>
        /// Copies only the base state; the child list of the copy starts empty.
        /// </summary>
        public AbstractFolderObject(StructuredArchiveDataSource ds, AbstractFolderObject copy, bool keepDroid)
            : base(ds, copy.Name, copy.Color, keepDroid ? copy.Droid : null, copy.LastUpdate, copy.LastUser) { }

        /// <summary>
        /// Unsubscribes from each child before deleting it. Otherwise the child's Deleted event
        /// would call back into Remove and change the list while this loop is enumerating it. The
        /// folder deletes itself last.
        /// </summary>
        public override void Delete() {
            foreach (IIdentifiable item in this.items) {
                IDeletable deletable = item as IDeletable;
                if (deletable != null) {
                    deletable.Deleted -= new EventHandler(this.deletable_Deleted);
                    deletable.Delete();
                }
            }
            base.Delete();
        }
        /// <summary>
        /// Empties and drops the child list before base cleanup. The children themselves are not
        /// deleted here.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!this.disposed && disposing) {
                this.items.Clear();
                this.items = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Folders refuse moves and positional inserts unless a subclass overrides these members.
        /// </summary>
        public virtual bool CanMove(MovingContext context) {
            return false;
        }

        public virtual void OnMoving(MovingContext context) { }

        public virtual bool CanInsertElement(object element, InsertElementContext context) {
            return false;
        }

        /// <summary>
        /// Returns -1 for null, for objects that are not IIdentifiable, and for items not in the
        /// list.
        /// </summary>
        public int IndexOfElement(object element) {
            if (element == null) return -1;
            IIdentifiable item = element as IIdentifiable;
            if (item == null) return -1;
            return this.items.IndexOf(item);
        }

        /// <summary>
        /// Checks the element type, rejects duplicates unless the context is a move, and accepts
        /// indexes from 0 to Count, where Count appends. Every failure, including the
        /// ArgumentExceptions thrown here, is caught and written to the Petrel output window
        /// instead of reaching the caller.
        /// </summary>
        public void InsertElement(object element, InsertElementContext context) {
            try {
                if (element == null || context == null) return;
                IIdentifiable item = element as IIdentifiable;
                if (item == null) throw new ArgumentException("Custom Collection can only handle Custom Object.");
                if (!context.IsMoving && this.items.Contains(item)) throw new ArgumentException("Collection already contains element.");
                if (context.Index < 0 || context.Index > this.items.Count) throw new ArgumentOutOfRangeException("index");

                this.Insert(context.Index, item);
            } catch (Exception ex) {
                PetrelLogger.InfoOutputWindow(ex.ToString());
            }
        }

        public object this[int index] {
            get {
                if (index < 0 || index >= this.items.Count) throw new ArgumentOutOfRangeException();
                return this.items[index];
            }
        }


        /// <summary>
        /// A null element, a null context or a non-IIdentifiable element is ignored without error.
        /// Moves go through Insert at the end and plain adds go through Add; both append the item
        /// and raise ElementAdded.
        /// </summary>
        public void AddElement(object element, AddElementContext context) {
            if (element == null || context == null) return;
            IIdentifiable item = element as IIdentifiable;
            if (item == null) return;
            if (context.IsMoving)
                this.Insert(this.items.Count, item);
            else
                this.Add(item);
        }

        public virtual bool CanAddElement(object element, AddElementContext context) {
            return true;
        }

        /// <summary>
        /// True only for an IIdentifiable already in the list.
        /// </summary>
        public bool CanRemoveElement(object element, RemoveElementContext context) {
            IIdentifiable item = element as IIdentifiable;
            if (item == null) return false;

            return this.items.Contains(item);
        }
        /// <summary>
        /// Detaches the child without deleting it.
        /// </summary>
        public void RemoveElement(object element, RemoveElementContext context) {
            IIdentifiable item = element as IIdentifiable;
            if (item == null) throw new ArgumentException("Element is not of type IIdentifiable.");
            this.Remove(item, false);
        }
        /// <summary>
        /// Throws if the item is absent. The Deleted handler is detached before the optional child
        /// Delete, so the child's own Deleted event cannot call Remove a second time for the same
        /// item. The method then marks the data source dirty and raises ElementRemoved.
        /// </summary>
        public void Remove(IIdentifiable item, bool invokeChildDelete) {
            if (!this.items.Contains(item))
                throw new ArgumentException("Collection does not contain element.");

            this.items.Remove(item);
            IDeletable deletable = item as IDeletable;
            if (deletable != null) {
                deletable.Deleted -= new EventHandler(this.deletable_Deleted);
                if (invokeChildDelete)
                    deletable.Delete();
            }
            this.sarDs.IsDirty = true;
            if (this.EnumerableChanged != null)
                this.EnumerableChanged(this, ElementEnumerableChangeEventArgs.FromElement(item, ElementEnumerableChangeAction.ElementRemoved));
        }
        public System.Collections.IEnumerator GetEnumerator() {
            return this.items.GetEnumerator();
        }
        /// <summary>
        /// Inserts at Index and subscribes to the child's Deleted event so that deleting the child
        /// removes it here. Duplicates are not rejected. Any failure, such as an index outside
        /// 0..Count, is logged through Diag and reported as false.
        /// </summary>
        public bool Insert(int Index, IIdentifiable item) {
            try {
                this.items.Insert(Index, item);
                IDeletable deletable = item as IDeletable;
                if (deletable != null)
                    deletable.Deleted += new EventHandler(this.deletable_Deleted);
                this.sarDs.IsDirty = true;
                if (this.EnumerableChanged != null)
                    this.EnumerableChanged(this, ElementEnumerableChangeEventArgs.FromElement(item, ElementEnumerableChangeAction.ElementAdded));
                return true;
            } catch (Exception ex) {
                TT.Util.Diag.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Appends in the same way as Insert, with the same subscription, notice and
        /// false-on-failure result.
        /// </summary>
        public bool Add(IIdentifiable item) {
            try {
                this.items.Add(item);
                IDeletable deletable = item as IDeletable;
                if (deletable != null)
                    deletable.Deleted += new EventHandler(this.deletable_Deleted);
                this.sarDs.IsDirty = true;
                if (this.EnumerableChanged != null)
                    this.EnumerableChanged(this, ElementEnumerableChangeEventArgs.FromElement(item, ElementEnumerableChangeAction.ElementAdded));
                return true;
            } catch (Exception ex) {
                TT.Util.Diag.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Searches the list in order and returns the first child with an equal Droid, or null if
        /// there is none.
        /// </summary>
        public IIdentifiable ItemForDroid(Droid droid) {
            foreach (IIdentifiable item in this.items)
                if (item.Droid.Equals(droid)) return item;
            return null;
        }
        /// <summary>
        /// Reached when a child raises Deleted; it removes the child without deleting it again.
        /// </summary>
        private void deletable_Deleted(object sender, EventArgs e) {
            IIdentifiable item = sender as IIdentifiable;
            if (item != null) this.Remove(item, false);
        }

        /// <summary>
        /// The child list comes back from the archive without event subscriptions. Each child's
        /// Deleted event is wired here so that later deletions still update the folder.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context) {
            foreach (IIdentifiable item in this.items) {
                IDeletable deletable = item as IDeletable;
                if (deletable != null) deletable.Deleted += new EventHandler(this.deletable_Deleted);
            }
        }
    }
    #endregion
    #region module specific name, color, image
    /// <summary>
    /// Caches the colored image and redraws it only when the object's current color differs from
    /// the color it was last drawn with.
    /// </summary>
    public class AbstractImageInfo : ImageInfo {
        private AbstractDomainObject obj;
        private System.Drawing.Bitmap image;
        private System.Drawing.Bitmap typeImage;
        private System.Drawing.Color color;

        public AbstractImageInfo(AbstractDomainObject obj) {
            this.obj = obj;
            // The type image is drawn once in black when the adapter is created and is never
            // refreshed.
            this.typeImage = this.obj.GetImage(System.Drawing.Color.Black);
        }

        public override System.Drawing.Bitmap GetDisplayImage(ImageInfoContext context) {
            if (this.image != null && this.obj.Color.Equals(this.color))
                return this.image;

            this.color = this.obj.Color;
            this.image = this.obj.GetImage(this.color);
            return this.image;
        }

        public override System.Drawing.Bitmap TypeImage {
            get { return this.typeImage; }
        }
    }
    public class AbstractLastUpdateInfo : LastUpdateInfo {
        private AbstractDomainObject obj;

        public AbstractLastUpdateInfo(AbstractDomainObject obj) {
            this.obj = obj;
        }

        public override DateTimeOffset DateTimeOffset {
            get {
                // The offset comes from the stored DateTime's Kind: local for stamps from the
                // first constructor, zero for stamps written by Update.
                return new DateTimeOffset(this.obj.LastUpdate);
            }
        }

        public override string UserName {
            get {
                return this.obj.LastUser;
            }
        }

        /// <summary>
        /// Compares before writing, so the change notice fires only on a real difference. The time
        /// is stored as UTC through the object's properties, which mark the data source dirty. For
        /// example, setting the same user and instant again writes the values but raises nothing.
        /// </summary>
        protected override void Update(DateTimeOffset time, string userName) {
            bool isChanged = ((DateTimeOffset)this.obj.LastUpdate != time || this.obj.LastUser != userName);
            this.obj.LastUpdate = time.UtcDateTime;
            this.obj.LastUser = userName;

            if (isChanged) base.OnChanged(this.obj);
        }
        /// <summary>
        /// Public entry used by OnChanged, because Update is protected.
        /// </summary>
        public void Set(DateTimeOffset time, string userName) {
            this.Update(time, userName);
        }
    }
    public class AbstractNameInfo : NameInfo {
        private AbstractDomainObject obj;

        public AbstractNameInfo(AbstractDomainObject obj) {
            this.obj = obj;
        }

        public override bool CanChangeName {
            get { return true; }
        }
        public override string Name {
            get {
                return this.obj.Name;
            }
            // Writes through the object's Name, which marks the data source dirty. It then
            // refreshes the stamp through OnChanged and raises Petrel's name-changed notice.
            set {
                this.obj.Name = value;
                this.obj.OnChanged();
                this.OnNameChanged(this.obj);
            }
        }

        /// <summary>
        /// There is no separate display form; the display name is the stored name.
        /// </summary>
        public override string DisplayName {
            get {
                return this.obj.Name;
            }
        }

        public override string TypeName {
            get {
                return this.obj.TypeName;
            }
        }
    }
    #endregion
}
