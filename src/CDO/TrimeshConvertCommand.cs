/*
 * Converts each selected trimesh domain object into a Petrel triangle mesh that copies its name,
 * domain, color, and triangle, point and normal data. All meshes are created in one transaction.
 * The extension root and target collection are locked up front, and each new mesh is locked before
 * its geometry is set. The transaction is committed in the finally block, so work done before a
 * failure is kept.
 */
using Slb.Ocean.Core;
using Slb.Ocean.Data;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.StratColumn;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.Workflows;
using Slb.Ocean.Units;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TT.Util;
using Slb.Ocean.Petrel.PluginSettings;
using System.Threading;

namespace TT.CDO
{
    public class TrimeshConvertCommand : AbstractSimpleCommand
    {
        public static String ID = "TT.CDO.TrimeshConvertCommand";

        public override void Execute(Context context)
        {
            List<TrimeshDomainObject> trimeshes = GetObjectsFromContext<TrimeshDomainObject>(context);
            using (ITransaction transaction = DataManager.NewTransaction())
            {
                try
                {
                    // Every new mesh goes into the first selected trimesh's parent collection,
                    // even when other selected trimeshes belong to other collections.
                    Collection collection = trimeshes[0].GetParentCollection();
                    DomainObjectExtensionRoot root = DomainObjectExtensionRoot.GetInstance();

                    transaction.Lock(root);
                    transaction.Lock(collection);

                    foreach (TrimeshDomainObject trimesh in trimeshes)
                    {
                        TriangleMesh mesh = root.CreateTriangleMesh(trimesh.Name, trimesh.Domain, collection,"Creation", String.Empty);
                        mesh.SetDomainObjectColor(trimesh.Color);

                        // The whole trimesh becomes a single indexed triangle mesh.
                        IIndexedTriangleMesh[] imeshes = {  new IndexedTriangleMesh(trimesh.Triangles,
                                                                                    trimesh.Points,
                                                                                    trimesh.Normals)    };
                        transaction.Lock(mesh);
                        mesh.IndexedTriangleMeshes = imeshes;
                    }
                }
                catch (Exception exc)
                {
                    PetrelLogger.InfoOutputWindow(exc.Message);
                    PetrelLogger.InfoOutputWindow(exc.StackTrace);
                }
                finally
                {
                    // Committing here also keeps partial results. If the third of five trimeshes
                    // throws while its geometry is built, the first two meshes remain, and so does
                    // the third, which was created without geometry.
                    transaction.Commit();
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
