/*
 * Exports a mixed list of structural-model final faults and horizons. Each item is classed as a
 * fault if its type is FinalFault, and otherwise treated as a Horizon. It gets a model list (sent
 * once per model and kind), then a fault plane or horizon record, surface points and surface
 * triangles. Progress uses an outer level of one step per item and an inner level of two steps per
 * item, one after the points and one after the triangles, with an abort check after each step. A
 * per-item ServerException is logged and skipped unless AbortOnError is set. Any other exception
 * pops progress with the exception and is rethrown.
 */
using System.Collections;
using System.Collections.Generic;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;
using TT.Plugins.Export.Command;
using TT.Plugins.Export.Util;
using Slb.Ocean.Petrel.UI;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Exporter
{
    public class SGModelExporter : Exporter
    {
        /// <summary>
        /// hrznNames and faultNames are keyed by item and modelNames by structural model.
        /// </summary>
        public SGModelExporter( ExportData data, List<IIdentifiable> items, Dictionary<object, string> hrznNames,
            Dictionary<object, string> faultNames, Dictionary<object, string> modelNames ) : base( data )
        {
            // Initialise members

            this.items = items;
            this.hrznNames = hrznNames;
            this.faultNames = faultNames;
            this.modelNames = modelNames;
        }

        public override void Export( DataReader reader, DataWriter writer, ServerProgress progress )
        {
            // Exit if no faults

            if ( items.Count <= 0 ) return;

            // Display

            Diag.Msg( 0, "Exporting {0} framework faults/horizons...\n", items.Count );

            try
            {
                // Initialise processed lists

                fplnListsProcessed = new ArrayList();
                // Faults and horizons keep separate lists of processed models, so one model can be
                // listed once for each kind.
                hrznListsProcessed = new ArrayList();

                // Set progress (1 per file)

                progress.PushLevel( null, items.Count, true );

                // Set the category

                CatCommand cat_command = new CatCommand( "Model" );
                cat_command.Invoke( reader, writer, progress );

                // Write to files

                foreach ( IIdentifiable item in items )
                {
                    // Get model and fault name

                    bool is_fault = typeof( FinalFault ).IsAssignableFrom( item.GetType() );
                    // The model is read only after the type test decides the cast. This line runs
                    // outside the per-item try, so a failure here reaches the outer catch rather
                    // than being skipped.
                    StructuralModel model = is_fault ? ( (FinalFault) item ).StructuralModel : ( (Horizon) item ).StructuralModel;
                    string name = GetObjectName( is_fault ? faultNames : hrznNames, item );
                    string modelName = GetObjectName( modelNames, model );
                    // Example: a model that holds two faults and one horizon gets two list
                    // commands, one from the fault list and one from the horizon list, each with
                    // its own type code.
                    ArrayList listsProcessed = is_fault ? fplnListsProcessed : hrznListsProcessed;

                    // Display

                    Diag.Msg( 0, "Exporting framework {0} {1} for model {2}...\n",
                        is_fault ? "fault" : "horizon", name, model.Name );

                    // The finally below pops the two-step inner level whether the item succeeds,
                    // fails with a ServerException or is aborted, so the outer level stays
                    // balanced.
                    try
                    {
                        // Set progress (1 per object written)

                        progress.PushLevel( null, 2, true );

                        // Get the domain for the framework model

                        Domain domain = null;
                        // Unlike the fault exporter, the domain is read directly from the item's
                        // model.
                        IDomainInfoSource domainInfoSource = model;
                        if ( domainInfoSource != null ) domain = domainInfoSource.DomainInfo.CurrentDomain;
                        if ( domain == null ) throw new ServerException( "Unable to get domain for model" );

                        // Write the model if not already processed

                        if ( !listsProcessed.Contains( model ) )
                        {
                            // The type code is chosen by kind and matches the processed list in
                            // use, so each model and kind pair gets exactly one list with one
                            // code.
                            short type = is_fault ? (short) 18 : (short) 13;
                            ListCommand list_command = new ListCommand( model, modelName, type );
                            list_command.Invoke( reader, writer, progress );
                            listsProcessed.Add( model );
                        }

                        // Write the fault/horizon

                        if ( is_fault )
                        {
                            // Fault

                            FinalFault fault = item as FinalFault;
                            FplnCommand fpln_command = new FplnCommand( fault, name, modelName );
                            // Only the fault branch sends a fault plane record. The horizon branch
                            // sends a horizon record instead, and both then share the points and
                            // triangles steps.
                            fpln_command.Invoke( reader, writer, progress );

                            // Write the surface points

                            SPtsCommand spts_command = new SPtsCommand( fault, name, data.DCModel, domain, data.DataFormat );
                            spts_command.Invoke( reader, writer, progress );

                            // Increment progress

                            progress.Increment( 1, true );

                            // Check increment

                            if ( progress.IsAborted ) throw new UserAbortException();

                            // Write the surface triangles

                            STriCommand stri_command = new STriCommand( fault, name, data.DCModel, domain, data.DataFormat );
                            // Triangles are sent only after the first progress step and abort
                            // check, so an abort between points and triangles leaves the item
                            // without triangles.
                            stri_command.Invoke( reader, writer, progress );
                        }

                        else
                        {
                            // Horizon

                            Horizon hrzn = item as Horizon;
                            HrznCommand hrzn_command = new HrznCommand( hrzn, name, modelName );
                            // The horizon record takes the model name, like the fault plane record
                            // does.
                            hrzn_command.Invoke( reader, writer, progress );

                            // Write the surface points

                            SPtsCommand spts_command = new SPtsCommand( hrzn, name, data.DCModel, domain, data.DataFormat );
                            spts_command.Invoke( reader, writer, progress );

                            // Increment progress

                            progress.Increment( 1, true );

                            // Check increment

                            if ( progress.IsAborted ) throw new UserAbortException();

                            // Write the surface triangles

                            STriCommand stri_command = new STriCommand( hrzn, name, data.DCModel, domain, data.DataFormat );
                            // UserAbortException is not a ServerException, so it is not caught per
                            // item and ends the whole export through the outer catch.
                            stri_command.Invoke( reader, writer, progress );
                        }

                        // Increment progress

                        progress.Increment( 1, true );

                        // Check increment

                        if ( progress.IsAborted ) throw new UserAbortException();
                    }

                    catch ( ServerException sex )
                    {
                        // Display

                        Diag.Msg( 0, sex.Message + ( sex.Message.EndsWith( "\n" ) ? "" : "\n" ) );

                        // Check for termination enabled

                        if ( data.AbortOnError ) throw;
                    }

                    finally
                    {
                        // Clean up progess

                        progress.PopLevel( true );
                    }

                    // Increment progress

                    progress.Increment( 1, true );
                }

                // Clear progess

                progress.PopLevel( true );
            }

            catch ( System.Exception ex )
            {
                // Clean up progress on failure

                progress.PopLevel( ex );
                // Aborts, rethrown ServerExceptions and cast failures all pass through here after
                // the outer progress level is popped.
                throw;
            }
        }

        private List<IIdentifiable> items;
        private Dictionary<object, string> hrznNames;
        private Dictionary<object, string> faultNames;
        private Dictionary<object, string> modelNames;
        /// <summary>
        /// Models already listed with the fault type code in the current Export call.
        /// </summary>
        private ArrayList fplnListsProcessed;
        /// <summary>
        /// Models already listed with the horizon type code in the current Export call.
        /// </summary>
        private ArrayList hrznListsProcessed;
    }
}
