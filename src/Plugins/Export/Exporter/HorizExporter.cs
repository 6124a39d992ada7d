/*
 * Streams 2D and 3D horizon interpretations and their chosen attributes under the interpretation
 * category. Export first defines each chosen attribute with a HADF command, taking its template
 * from AttributeTemplate. It then walks the interpretations, sending each parent horizon's list
 * and HRZN once, followed by its samples. Samples go per survey for 3D, or per 2D line (found by
 * Lines) for 2D, each followed by one send per chosen property. Two lists shared across the loop
 * track the collections and horizons already handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Exporter
{
    /// <summary>
    /// Sends the checked 2D and 3D horizons under the "Interpretation" category: a HADF for each
    /// chosen attribute, then per horizon its list and HRZN, its samples per survey (HZAZ3D) or
    /// per 2D line (HZAZ2D) in time, depth or both, and the chosen attributes the same way.
    /// </summary>
    public class HorizExporter : Exporter
    {
        private List<IDomainObject> interps;
        private Dictionary<object, string> names;
        private Dictionary<object, string> collNames;
        private string timeAttribute;
        private string depthAttribute;
        /// <summary>
        /// The attribute names picked for export. Properties are matched to them by name only.
        /// </summary>
        private List<string> attributes;

        public HorizExporter(ExportData data, List<IDomainObject> interps, Dictionary<object, string> names, Dictionary<object, string> collNames,
            string timeAttribute, string depthAttribute, List<string> attributes)
            : base(data)
        {
            this.interps = interps;
            this.names = names;
            this.collNames = collNames;
            this.timeAttribute = timeAttribute;
            this.depthAttribute = depthAttribute;
            this.attributes = attributes;
        }

        /// <summary>A horizon whose command fails is logged and the next goes on, unless errors abort.</summary>
        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress)
        {
            try
            {
                // One progress step per checked interpretation, not per horizon or per line.
                progress.PushLevel(null, interps.Count, true);
                new CatCommand("Interpretation").Invoke(reader, writer, progress);
                foreach (string attribute in attributes)
                {
                    // A null template means that no checked interpretation has a property with
                    // this name. In that case the HADF is skipped, and the per-horizon filters
                    // below also match nothing for it.
                    Template template = AttributeTemplate(attribute);
                    if (template != null)
                        new HadfCommand(attribute, template).Invoke(reader, writer, progress);
                }
                // This list is passed to every List call, shared by all horizons.
                List<InterpretationCollection> listed = new List<InterpretationCollection>();
                // Several interpretations of one horizon, such as one 3D and two 2D, map to the
                // same HorizonInterpretation. This list makes that horizon's list and HRZN go out
                // once, while its samples are still sent three times.
                List<HorizonInterpretation> sent = new List<HorizonInterpretation>();
                foreach (IDomainObject interp in interps)
                    Send(progress, delegate
                    {
                        HorizonInterpretation3D hor3d = interp as HorizonInterpretation3D;
                        HorizonInterpretation2D hor2d = interp as HorizonInterpretation2D;
                        // Both 3D and 2D interpretations resolve to their parent horizon, which
                        // supplies the shared name and collection.
                        HorizonInterpretation horizon = hor3d != null ? hor3d.HorizonInterpretation : hor2d.HorizonInterpretation;
                        string name = GetObjectName(names, horizon);
                        if (!sent.Contains(horizon))
                        {
                            string listName = List(horizon.InterpretationCollection, collNames, CDAType.HRZN, listed, reader, writer, progress);
                            new HrznCommand(horizon, name, listName).Invoke(reader, writer, progress);
                            // The horizon is added only after HRZN has gone through, so a failed
                            // HRZN is tried again with its next interpretation.
                            sent.Add(horizon);
                        }
                        if (hor3d != null)
                        {
                            // The first send carries the plain samples with the time and depth
                            // attributes. After it, each property whose name is among the chosen
                            // attributes is sent as its own Hzaz3d.
                            new Hzaz3dCommand(hor3d, name, data.DCModel, data.DataFormat, timeAttribute, depthAttribute).Invoke(reader, writer, progress);
                            foreach (HorizonProperty3D prop in hor3d.HorizonProperty3Ds.Where(p => attributes.Contains(p.Name)))
                                new Hzaz3dCommand(hor3d, name, data.DCModel, data.DataFormat, prop).Invoke(reader, writer, progress);
                        }
                        else
                            foreach (SeismicLine2D line in Lines(hor2d.SeismicCollection))
                            {
                                // The samples are read into a list once per line and reused by the
                                // base send and every property send for that line.
                                List<HorizonInterpretation2DSample> samples = hor2d[line.LineGeometry].ToList();
                                // A line without samples for this horizon gets no command at all.
                                if (samples.Count == 0)
                                    continue;
                                new Hzaz2dCommand(hor2d, line, samples, name, data.DCModel, data.DataFormat, timeAttribute, depthAttribute).Invoke(reader, writer, progress);
                                foreach (HorizonProperty2D prop in hor2d.HorizonProperty2Ds.Where(p => attributes.Contains(p.Name)))
                                    new Hzaz2dCommand(hor2d, line, samples, name, data.DCModel, data.DataFormat, prop).Invoke(reader, writer, progress);
                            }
                    });
                progress.PopLevel(true);
            }
            catch (Exception e)
            {
                progress.PopLevel(e);
                throw;
            }
        }

        /// <summary>The template of the first checked horizon's attribute of that name.</summary>
        private Template AttributeTemplate(string attribute)
        {
            // The checked interpretations are scanned in order. The first one that has a property
            // of this name decides the template.
            foreach (IDomainObject interp in interps)
            {
                // The cast assumes that anything other than a 3D interpretation is 2D, matching
                // the split in Export.
                IEnumerable<Template> templates = interp is HorizonInterpretation3D
                    ? ((HorizonInterpretation3D)interp).HorizonProperty3Ds.Where(p => p.Name == attribute).Select(p => p.Template)
                    : ((HorizonInterpretation2D)interp).HorizonProperty2Ds.Where(p => p.Name == attribute).Select(p => p.Template);
                if (templates.Any())
                    return templates.First();
            }
            return null;
        }

        /// <summary>The 2D lines of a survey, in its line folders at every depth.</summary>
        private static IEnumerable<SeismicLine2D> Lines(SeismicCollection survey)
        {
            // The stack constructor pushes the top-level folders in order, so the last one pops
            // first. Each popped folder pushes its subfolders before yielding its own lines. With
            // top folders A then B, B's lines come out first, then B's subfolders, then A. Being
            // an iterator, the walk runs lazily as Export enumerates it.
            Stack<SeismicLine2DCollection> folders = new Stack<SeismicLine2DCollection>(survey.SeismicLine2DCollections);
            while (folders.Count > 0)
            {
                SeismicLine2DCollection folder = folders.Pop();
                foreach (SeismicLine2DCollection sub in folder.SeismicLine2DCollections)
                    folders.Push(sub);
                foreach (SeismicLine2D line in folder)
                    yield return line;
            }
        }
    }
}
