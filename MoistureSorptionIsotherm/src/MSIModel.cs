/*
 * Holds the fitted sorption models: an abstract base with the fields every fit shares, and three
 * subclasses that add their own coefficients and report a fixed EquationType, which MSIModelFile
 * uses to place each model in its list.
 */
using System;
using System.Xml.Serialization;

namespace MoistureSorptionIsotherm
{
    [Serializable]
    public abstract class MSIModel
    {
        public string Name;
        public DateTime Created;
        public double SSE;
        public double RSquared;
        public MSIDirection Direction;
        public MSIBasis Basis;
        public double Temperature;
        public string Comment;

        /// <summary>
        /// Derived from the concrete class and ignored by XmlSerializer, so it is never written and
        /// needs no setter on reading.
        /// </summary>
        [XmlIgnore]
        public abstract MSIEquationType EquationType { get; }
    }

    [Serializable]
    public class DLPModel : MSIModel
    {
        public double B0;
        public double B1;
        public double B2;
        public double B3;
        
        [XmlIgnore]
        public override MSIEquationType EquationType
        {
            get { return MSIEquationType.DLP; }
        }
    }

    [Serializable]
    public class GABModel : MSIModel
    {
        public double C1;
        public double K;
        public double Mo;

        [XmlIgnore]
        public override MSIEquationType EquationType
        {
            get { return MSIEquationType.GAB; }
        }
    }

    [Serializable]
    public class BETModel : MSIModel
    {
        public double C;
        public double Mo;

        [XmlIgnore]
        public override MSIEquationType EquationType
        {
            get { return MSIEquationType.BET; }
        }
    }
}
