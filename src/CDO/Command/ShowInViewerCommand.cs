/*
 * Command that fits the active 3D window's camera to the visible contents of one selected run,
 * folder or scenario. GetVisibleObjects collects the display-method folders and vector fields
 * under that parent and keeps those visible in the window. CanExecute enables the command only
 * when that list is not empty. Execute unions their XYZ ranges into one box and passes it to the
 * camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;

using OIV.Inventor;

using TT.Util;

namespace TT.CDO.Command
{
	public class ShowInViewerCommand : AbstractSimpleCommand
	{
		public static string ID = "TT.CDO.ShowInViewerCommand";

		public override void Execute(Context context)
		{
			try
			{
				List<IIdentifiable> objs = GetObjectsFromContext<IIdentifiable>(context);
				Window3D win = context.GetActiveWindow() as Window3D;
				objs = GetVisibleObjects(win, objs[0]);
				// Starts inverted, with min at double.MaxValue and max at double.MinValue, as the
				// seed for unioning the ranges below.
				XYZRange union = new XYZRange(double.MaxValue, double.MinValue, double.MaxValue, double.MinValue, double.MaxValue, double.MinValue);

				foreach (IIdentifiable obj in objs)
				{
					// Anything that is not a vector field is read as a display-method folder, the
					// only other type GetVisibleObjects keeps.
					XYZRange range = obj is EdVectorFieldDomainObject ? (obj as EdVectorFieldDomainObject).Range : (obj as AbstractDMFolderObject).range;
					union = union.Union(range);
				}

				// Z is multiplied by the window's ZScale before the world-to-window conversion,
				// while X and Y are passed unchanged.
				SbVec3f minPnt = win.WorldToWindow(union.X.Min, union.Y.Min, union.Z.Min * win.ZScale);
				SbVec3f maxPnt = win.WorldToWindow(union.X.Max, union.Y.Max, union.Z.Max * win.ZScale);

				SbBox3f viewBox = new SbBox3f(minPnt, maxPnt);
				// The 5000 by 5000 viewport region is a fixed value here, not read from the
				// window.
				win.Camera3D.ViewAll(viewBox, new SbViewportRegion((short)5000, (short)5000));
			}
			catch (Exception ex)
			{
				PetrelLogger.InfoOutputWindow(ex.Message);
				PetrelLogger.InfoOutputWindow(ex.StackTrace);
			}
		}

		public override bool CanExecute(Context context)
		{
			List<IIdentifiable> objs = GetObjectsFromContext<IIdentifiable>(context);
			if (objs.Count == 1)
			{
				Window3D win = context.GetActiveWindow() as Window3D;
				if(win != null)
					return GetVisibleObjects(win, objs[0]).Count > 0;
			}
			return false;
		}

		/// <summary>
		/// Any other parent type leaves the candidate list empty, so the result is empty and
		/// CanExecute returns false.
		/// </summary>
		List<IIdentifiable> GetVisibleObjects(Window3D win, IIdentifiable parentObj)
		{
			List<IIdentifiable> visibleObjs = new List<IIdentifiable>();

			List<IIdentifiable> objs = new List<IIdentifiable>();
			if (parentObj is EdRunDomainObject)
			{
				(parentObj as EdRunDomainObject).GetEdObjects(objs,
						(IIdentifiable check) =>
						{
							// IsAssignableFrom on the runtime type admits AbstractDMFolderObject
							// and every subclass of it.
							return typeof(AbstractDMFolderObject).IsAssignableFrom(check.GetType()) || check is EdVectorFieldDomainObject;
						});
			}
			else if (parentObj is EdFolderDomainObject)
			{
				(parentObj as EdFolderDomainObject).GetEdObjects(objs,
						(IIdentifiable check) =>
						{
							return typeof(AbstractDMFolderObject).IsAssignableFrom(check.GetType()) || check is EdVectorFieldDomainObject;
						});
			}
			else if (parentObj is EdScenarioDomainObject)
			{
				(parentObj as EdScenarioDomainObject).GetEdObjects(objs,
						(IIdentifiable check) =>
						{
							return typeof(AbstractDMFolderObject).IsAssignableFrom(check.GetType()) || check is EdVectorFieldDomainObject;
						});
			}

			foreach (IIdentifiable obj in objs)
			{
				if (win.IsVisible(obj))
					visibleObjs.Add(obj);
			}

			return visibleObjs;
		}
	}
}
