/*
 * Base for the plugin's commands, adding a helper that copies the context's selected objects of
 * one type into a new list.
 */
using System.Collections.Generic;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;
namespace TT.CDO.Command
{
	public abstract class AbstractSimpleCommand : SimpleCommandHandler
	{
		protected List<T> GetObjectsFromContext<T>(Context ctx) where T : class
		{
			List<T> objs = new List<T>(ctx.GetSelectedObjects<T>());
			return objs;
		}
	}
}
