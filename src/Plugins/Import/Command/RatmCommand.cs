/*
 * Makes sure that a grid has a property folder for an attribute model. It reads the grid guid and
 * name and replies with a status. Only if the grid is mapped does it read the model guid and name,
 * create a property collection under the grid when none is mapped, and reply a second time. A
 * missing grid therefore gets one reply and leaves the model fields unread.
 */
using System;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    /// <summary>
    /// RatmCommand
    /// </summary>

    public class RatmCommand : Command
    {
        public RatmCommand(short importMode)
            : base(importMode)
        {
        }
        #region Command Members
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {

            string ret = "OK";
            Diag.Msg(1, "REC: Grid guid\n");
            string gridGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", gridGuid);

            Diag.Msg(1, "REC: Grid name\n");
            string gridName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", gridName);

            // A missing grid is reported with an error status, and the model fields that follow
            // are not read.
            Grid grid = (Grid)DroidMapper.Instance.GetFirstDomainObject(gridGuid, typeof(Grid));
            if (grid == null) ret = "ERR-W: Unable to find grid " + gridName;
            // Send OK/ERRW 

            if (writer != null)
            {
                Diag.Msg(1, "SEND: {0}\n", ret);

                writer.Write(ret);
                writer.Flush();
            }


            // At this point a non-null grid always means ret is still "OK".
            if (grid != null)
            {
                Diag.Msg(1, "REC: Attribute model guid\n");
                string pmGuid = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", pmGuid);

                Diag.Msg(1, "REC: Attribute model name\n");
                string pmName = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", pmName);

                // The folder is created only when the model guid has no mapping; an existing
                // folder is reused without changes.
                PropertyCollection pm = (PropertyCollection)DroidMapper.Instance.GetFirstDomainObject(pmGuid, typeof(PropertyCollection));

                if (pm == null)
                {
                    using (ITransaction tx = DataManager.NewTransaction())
                    {
                        try
                        {
                            Diag.Msg(0, "Creating property folder {0} for grid {1}\n", pmName, grid.Name);
                            // The grid's property collection is locked before a child collection
                            // is created in it.
                            tx.Lock(grid.PropertyCollection);

                            pm = grid.PropertyCollection.CreatePropertyCollection(pmName);

                            // Mapping the new folder to the model guid means a later request with
                            // the same guid reuses it.
                            DroidMapper.Instance.SetDroid(pmGuid, pm);
                        }
                        catch (Exception e)
                        {
                            Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                            ret = "ERR-W: " + e.Message;
                        }
                        finally
                        {
                            // The commit sits in finally, so it runs even after a failed creation.
                            tx.Commit();
                        }
                    }
                }

                // Return OK
                if (writer != null)
                {

                    // Second reply, which is an error message if creating the folder failed.
                    Diag.Msg(1, "SEND: {0}\n", ret);
                    writer.Write(ret);
                    writer.Flush();
                }
            }



        }
        #endregion

    }

}
