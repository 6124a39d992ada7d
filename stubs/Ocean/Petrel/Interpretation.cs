// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.Seismic): interpretation
// folders with horizon and fault interpretations.
using System.Collections.Generic;

namespace Slb.Ocean.Petrel.DomainObject.Seismic
{
    public class InterpretationCollection : ProjectObject
    {
        internal InterpretationCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<InterpretationCollection> InterpretationCollections { get { return Children<InterpretationCollection>(); } }
        public InterpretationCollection ParentCollection { get { return ParentObject as InterpretationCollection; } }
        public IEnumerable<HorizonInterpretation> HorizonInterpretations { get { return Children<HorizonInterpretation>(); } }
        public IEnumerable<FaultInterpretation> FaultInterpretations { get { return Children<FaultInterpretation>(); } }
        public InterpretationCollection CreateInterpretationCollection(string name) { return new InterpretationCollection(name, this); }
        public HorizonInterpretation CreateHorizonInterpretation(string name, Domain domain) { return new HorizonInterpretation(name, this, domain); }
        public FaultInterpretation CreateFaultInterpretation(string name, Domain domain) { return new FaultInterpretation(name, this, domain); }
    }

    public class HorizonInterpretation : ProjectObject
    {
        internal HorizonInterpretation(string name, ProjectObject parent, Domain domain) : base(name, parent) { Domain = domain; }
        public Domain Domain { get; private set; }
        public IEnumerable<HorizonInterpretation3D> HorizonInterpretation3Ds { get { return Children<HorizonInterpretation3D>(); } }
    }

    public class HorizonInterpretation3D : ProjectObject
    {
        internal HorizonInterpretation3D(string name, HorizonInterpretation parent, SeismicCollection survey) : base(name, parent) { SeismicCollection = survey; }
        public SeismicCollection SeismicCollection { get; private set; }
        public HorizonInterpretation HorizonInterpretation { get { return (HorizonInterpretation)ParentObject; } }
    }

    public class FaultInterpretation : ProjectObject
    {
        internal FaultInterpretation(string name, ProjectObject parent, Domain domain) : base(name, parent) { Domain = domain; }
        public Domain Domain { get; private set; }
    }
}
