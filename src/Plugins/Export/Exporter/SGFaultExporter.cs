/*
 * Exports a list of initial faults by sending a fixed sequence of commands: one "Model" category
 * command, then for each fault a framework list (only the first time that framework is seen), a
 * fault plane record, its surface points and its surface triangles. Fault and framework names are
 * looked up in the supplied dictionaries, keyed by the fault and by its framework object. A
 * ServerException for one fault is logged and that fault is skipped, unless AbortOnError is set.
 * Any exception that escapes pops the progress level with the exception and is rethrown.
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
    public class SGFaultExporter : Exporter
    {
        /// <summary>
        /// The name dictionaries are keyed by object: faultNames by fault and fmwkNames by fault
        /// framework.
        /// </summary>
        public SGFaultExporter( ExportData data, List<InitialFault> faults,
            Dictionary<object, string> faultNames, Dictionary<object, string> fmwkNames ) : base( data )
        {
            // Initialise members

            this.faults = faults;
            this.faultNames = faultNames;
            this.fmwkNames = fmwkNames;
        }

        /// <summary>
        /// Returns at once with nothing written when the fault list is empty.
        /// </summary>
        public override void Export( DataReader reader, DataWriter writer, ServerProgress progress )
        {
            // Exit if no faults

            if ( faults.Count <= 0 ) return;

            // Display

            Diag.Msg( 0, "Exporting {0} framework initial faults...\n", faults.Count );

            // The processed-framework list is rebuilt on each call, so a framework is listed once
            // per Export call, not once per exporter.
            try
            {
                // Initialise processed lists

                listsProcessed = new ArrayList();

                // Set progress (1 per file)

                progress.PushLevel( null, faults.Count, true );

                // Set the category

                CatCommand cat_command = new CatCommand( "Model" );
                // The category is sent before any list or fault command, so all later records
                // follow it.
                cat_command.Invoke( reader, writer, progress );

                // Write to files

                foreach ( InitialFault fault in faults )
                {
                    // Get its name and that of its framework model

                    string name = GetObjectName( faultNames, fault );
                    // Faults that share a framework resolve to the same framework name, which is
                    // also passed to the fault plane command below.
                    string fmwkName = GetObjectName( fmwkNames, fault.FaultFramework );

                    // Display

                    Diag.Msg( 0, "Exporting {0} for framework {1}...\n", fault.Name, fault.FaultFramework.StructuralFramework.Name );

                    try
                    {
                        // Get the domain for the framework model

                        Domain domain = null;
                        // The domain comes from the framework's structural model, and the points
                        // and triangles commands need it; a null domain is raised as a
                        // ServerException so the per-fault catch handles it like any other server
                        // error.
                        IDomainInfoSource domainInfoSource = fault.FaultFramework.StructuralFramework;
                        if ( domainInfoSource != null ) domain = domainInfoSource.DomainInfo.CurrentDomain;
                        if ( domain == null ) throw new ServerException( "Unable to get domain for framework model" );

                        // Write the framework if not already processed

                        if ( !listsProcessed.Contains( fault.FaultFramework ) )
                        {
                            ListCommand list_command = new ListCommand( fault.FaultFramework, fmwkName );
                            list_command.Invoke( reader, writer, progress );
                            listsProcessed.Add( fault.FaultFramework );
                        }

                        // Write the fault

                        FplnCommand fpln_command = new FplnCommand( fault, name, fmwkName );
                        // Sent after the framework list so the fault can refer to fmwkName.
                        fpln_command.Invoke( reader, writer, progress );

                        // Write the surface points

                        SPtsCommand spts_command = new SPtsCommand( fault, name, data.DCModel, domain, data.DataFormat );
                        spts_command.Invoke( reader, writer, progress );

                        // Write the surface triangles

                        STriCommand stri_command = new STriCommand( fault, name, data.DCModel, domain, data.DataFormat );
                        stri_command.Invoke( reader, writer, progress );
                    }
                    catch ( ServerException sex )
                    {
                        // Display

                        Diag.Msg( 0, sex.Message + ( sex.Message.EndsWith( "\n" ) ? "" : "\n" ) );

                        // Check for termination enabled

                        if ( data.AbortOnError ) throw;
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
                // Failures from a rethrown per-fault ServerException also reach this catch, so the
                // progress level pushed above is popped before the exception propagates.
                throw;
            }
        }

        private List<InitialFault> faults;
        private Dictionary<object, string> faultNames;
        private Dictionary<object, string> fmwkNames;
        /// <summary>
        /// Frameworks already listed during the current Export call.
        /// </summary>
        private ArrayList listsProcessed;
    }
}
