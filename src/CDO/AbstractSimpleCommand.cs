/*
 * Gives command handlers a shared helper that pulls the objects selected in a Petrel context and
 * keeps only those of a requested type.
 */
using System.Collections.Generic;

using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.Commands;
    using Slb.Ocean.Petrel.Configuration;
    using Slb.Ocean.Petrel.Contexts;
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel.DomainObject.Seismic;
    using Slb.Ocean.Petrel.DomainObject.StructuralModeling;
    using Slb.Ocean.Petrel.Modeling;
    using Slb.Ocean.Petrel.Ui.Spi;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Petrel.Utils;

namespace TT.CDO
{
    public abstract class AbstractSimpleCommand : SimpleCommandHandler
    {
        /// <summary>
        /// Copies the selection, then keeps each object that is a T, in selection order; an empty
        /// or non-matching selection gives an empty list.
        /// </summary>
        protected List<T> GetObjectsFromContext<T>(Context ctx) where T : class
        {
            List<object> objects = new List<object>(ContextExtension.GetSelectedObjects(ctx));
            List<T> result = new List<T>();
            foreach (object o in objects)
            {
                if (o is T)
                    result.Add((T)o);
            }
            return result;
        }
    }
}
