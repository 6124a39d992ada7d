// A plain stand-in for the host's API (Slb.Ocean.Petrel.UI): the info objects through which the
// host reads and changes an object's name, colour, image, domain, template and colour table, and
// the element interfaces of the project tree. Each info raises its change event to the host.
using System;
using Slb.Ocean.Petrel.Basics;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.ColorTables;

namespace Slb.Ocean.Petrel.UI
{
    public class InfoChangedEventArgs : EventArgs
    {
        public InfoChangedEventArgs(object source) { Source = source; }
        public object Source { get; private set; }
    }

    public abstract class InfoBase
    {
        public event EventHandler<InfoChangedEventArgs> InfoChanged;
        protected void Raise(object source) { if (InfoChanged != null) InfoChanged(this, new InfoChangedEventArgs(source)); }
    }

    public abstract class NameInfo : InfoBase
    {
        public abstract bool CanChangeName { get; }
        public abstract string Name { get; set; }
        public abstract string DisplayName { get; }
        public abstract string TypeName { get; }
        protected void OnNameChanged(object source) { Raise(source); }
    }

    public abstract class ColorInfo : InfoBase
    {
        public abstract bool CanChangeColor { get; }
        public abstract Color Color { get; set; }
        protected void OnColorChanged(object source) { Raise(source); }
    }

    public class ImageInfoContext
    {
    }

    public abstract class ImageInfo : InfoBase
    {
        public abstract Bitmap GetDisplayImage(ImageInfoContext context);
        public abstract Bitmap TypeImage { get; }
    }

    public class DeletableInfo : InfoBase
    {
    }

    public abstract class LastUpdateInfo : InfoBase
    {
        public abstract DateTimeOffset DateTimeOffset { get; }
        public abstract string UserName { get; }
        protected abstract void Update(DateTimeOffset time, string userName);
        protected void OnChanged(object source) { Raise(source); }
    }

    public abstract class DomainInfo : InfoBase
    {
        public abstract Domain CurrentDomain { get; set; }
        public abstract bool CanChangeCurrentDomain { get; }
        public abstract IEnumerable<Domain> SupportedDomains { get; }
        protected void OnCurrentDomainChanged(object source) { Raise(source); }
    }

    public abstract class TemplateInfo : InfoBase
    {
        public abstract Template Template { get; }
    }

    public class DefaultTemplateInfo : TemplateInfo
    {
        private readonly Template template;
        public DefaultTemplateInfo(Template template) { this.template = template; }
        public override Template Template { get { return template; } }
    }

    public abstract class DictionaryTemplateInfo : InfoBase
    {
        public abstract DictionaryTemplate DictionaryTemplate { get; }
    }

    public class DefaultDictionaryTemplateInfo : DictionaryTemplateInfo
    {
        private readonly DictionaryTemplate template;
        public DefaultDictionaryTemplateInfo(DictionaryTemplate template) { this.template = template; }
        public override DictionaryTemplate DictionaryTemplate { get { return template; } }
    }

    public enum ColorTableSupport { SupportsContinuous, SharedAndPrivateColorTable }

    public enum DictionaryColorTableSupport { SupportsDictionary, OnlySharedColorTable }

    public abstract class ColorTableInfo : InfoBase
    {
        public abstract ColorTableSupport ColorTableSupport { get; }
        public abstract ColorTable CurrentSharedColorTable { get; set; }
        public abstract bool CanChangeCurrentSharedColorTable { get; }
        public abstract bool CanHavePrivateColorTable { get; }
        protected void OnCurrentSharedColorTableChanged(object source) { Raise(source); }
    }

    public abstract class DictionaryColorTableInfo : InfoBase
    {
        public abstract DictionaryColorTableSupport ColorTableSupport { get; }
        public abstract DictionaryColorTable CurrentSharedDictionaryColorTable { get; set; }
        public abstract bool CanChangeCurrentSharedDictionaryColorTable { get; }
        public abstract bool CanHavePrivateDictionaryColorTable { get; }
        protected void OnCurrentSharedDictionaryColorTableChanged(object source) { Raise(source); }
    }

    public interface INameInfoSource { NameInfo NameInfo { get; } }
    public interface IColorInfoSource { ColorInfo ColorInfo { get; } }
    public interface IImageInfoSource { ImageInfo ImageInfo { get; } }
    public interface ILastUpdateInfoSource { LastUpdateInfo LastUpdateInfo { get; } }
    public interface IDomainInfoSource { DomainInfo DomainInfo { get; } }
    public interface IDomainSource { Domain Domain { get; } }
    public interface ITemplateInfoSource { TemplateInfo TemplateInfo { get; } }
    public interface IDictionaryTemplateInfoSource { DictionaryTemplateInfo DictionaryTemplateInfo { get; } }
    public interface IColorTableInfoSource { ColorTableInfo ColorTableInfo { get; } }
    public interface IDictionaryColorTableInfoSource { DictionaryColorTableInfo DictionaryColorTableInfo { get; } }

    public interface IColorInfoFactory { ColorInfo GetColorInfo(object domainObject); }
    public interface IImageInfoFactory { ImageInfo GetImageInfo(object domainObject); }

    [Flags]
    public enum ElementBehaviors { None = 0, Move = 1, Rename = 2, Remove = 4 }

    public class ElementContext
    {
        public ElementContext(ToggleWindow window) { Window = window; }
        public ToggleWindow Window { get; private set; }
    }

    public interface IElementBehavior
    {
        event EventHandler ElementBehaviorChanged;
        ElementBehaviors GetBehavior(object domainObj, ElementContext context);
        void OnShow(object domainObj, ElementContext context);
        void OnHide(object domainObj, ElementContext context);
    }

    public class MovingContext
    {
        public MovingContext(object oldParent, object newParent) { OldParent = oldParent; NewParent = newParent; }
        public object OldParent { get; private set; }
        public object NewParent { get; private set; }
    }

    public interface IMovableElement
    {
        bool CanMove(MovingContext context);
        void OnMoving(MovingContext context);
    }

    public class AddElementContext
    {
        public bool IsMoving { get; set; }
    }

    public class InsertElementContext
    {
        public InsertElementContext(int index) { Index = index; }
        public int Index { get; private set; }
        public bool IsMoving { get; set; }
    }

    public class RemoveElementContext
    {
    }


    public interface IObservableElementCollection : IEnumerable
    {
        event EventHandler<ElementEnumerableChangeEventArgs> EnumerableChanged;
        bool CanAddElement(object element, AddElementContext context);
        void AddElement(object element, AddElementContext context);
        bool CanRemoveElement(object element, RemoveElementContext context);
        void RemoveElement(object element, RemoveElementContext context);
    }

    public interface IObservableElementList : IObservableElementCollection
    {
        bool CanInsertElement(object element, InsertElementContext context);
        void InsertElement(object element, InsertElementContext context);
        int IndexOfElement(object element);
    }
}

namespace Slb.Ocean.Petrel.Basics
{
    public enum ElementEnumerableChangeAction { ElementAdded, ElementRemoved, Add = ElementAdded, Delete = ElementRemoved }

    public class ElementEnumerableChangeEventArgs : System.EventArgs
    {
        private ElementEnumerableChangeEventArgs(object element, ElementEnumerableChangeAction action) { Element = element; Action = action; }
        public object Element { get; private set; }
        public ElementEnumerableChangeAction Action { get; private set; }
        public static ElementEnumerableChangeEventArgs FromElement(object element, ElementEnumerableChangeAction action)
        {
            return new ElementEnumerableChangeEventArgs(element, action);
        }
    }

    public interface IDeletable
    {
        event System.EventHandler Deleted;
        Slb.Ocean.Petrel.UI.DeletableInfo DeletableInfo { get; }
        void Delete();
    }
}
