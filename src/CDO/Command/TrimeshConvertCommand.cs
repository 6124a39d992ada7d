/*
 * Command that converts each selected TrimeshDomainObject into a TriangleMesh, copying its name,
 * domain, color, triangles, points and normals. All the work runs in one transaction. The target
 * collection and the extension root are locked before any mesh is created, and the transaction is
 * committed in finally, even after an error.
 */
using System;
using System.Collections.Generic;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Util;

using Triangle = Slb.Ocean.Geometry.IndexedTriangle;
using Point3 = Slb.Ocean.Geometry.Point3;

namespace TT.CDO.Command
{
	public class TrimeshConvertCommand : AbstractSimpleCommand
	{
		public static string ID = "TT.CDO.TrimeshConvertCommand";

		public override void Execute(Context context)
		{
			List<TrimeshDomainObject> trimeshes = GetObjectsFromContext<TrimeshDomainObject>(context);
			using (ITransaction trans = DataManager.NewTransaction())
			{
				try
				{
					Collection col = null;
					// The first trimesh's parent picks the target for all of them. Trimeshes under
					// a run go to a shared collection named T7 Converted Trimeshes, which is
					// created if missing. Otherwise the first trimesh's own parent collection is
					// used.
					if(trimeshes[0].Parent is EdRunDomainObject)
					{
						col = DomUtils.FindCollectionByName("T7 Converted Trimeshes");
						if(col == (Collection)null)
							col = DomUtils.CreateCollection(trans, "T7 Converted Trimeshes");
						else
							trans.Lock(col);
					}
					else
					{
						col = trimeshes[0].Parent as Collection;
						trans.Lock(col);
					}

					DomainObjectExtensionRoot ext = DomainObjectExtensionRoot.GetInstance();
					trans.Lock(ext);

					foreach (TrimeshDomainObject trimesh in trimeshes)
					{
						TriangleMesh obj = ext.CreateTriangleMesh(trimesh.Name, trimesh.Domain, col, "Creation", string.Empty);
						DomUtils.SetDomainObjectColor(obj, trimesh.Color);

						Slb.Ocean.Geometry.IIndexedTriangleMesh[] meshes = new Slb.Ocean.Geometry.IIndexedTriangleMesh[1];
						meshes[0] = new Slb.Ocean.Geometry.IndexedTriangleMesh(trimesh.Triangles, trimesh.Points, trimesh.Normals);

						// Each new mesh is locked before its geometry is assigned as a one-element
						// mesh array.
						trans.Lock(obj);
						obj.IndexedTriangleMeshes = meshes;
					}
						
				}
				catch (Exception ex)
				{
					PetrelLogger.InfoOutputWindow(ex.Message);
					PetrelLogger.InfoOutputWindow(ex.StackTrace);
				}
				finally
				{
					trans.Commit();
				}
			}
		}

		public override bool CanExecute(Context context)
		{
			List<TrimeshDomainObject> trimeshes = GetObjectsFromContext<TrimeshDomainObject>(context);
			return trimeshes.Count > 0;
		}
	}
}
