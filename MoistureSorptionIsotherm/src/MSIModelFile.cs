/*
 * Keeps fitted models in three typed lists, one per equation type, made on first use. Add and
 * Remove on the base type route by EquationType to the typed overloads, and the range methods call
 * Add once per item. MSIModelCollection wraps an existing set by sharing its lists, so a change
 * made through either is seen by both, and it enumerates all models as one sequence.
 */
using System;
using System.Collections.Generic;

namespace MoistureSorptionIsotherm
{
    [Serializable]
    public class MSIModelFile
    {
        /// <summary>
        /// Null until the matching property is first read or MSIModelCollection assigns it.
        /// </summary>
        protected List<DLPModel> _DLPEquations;
        protected List<GABModel> _GABEquations;
        protected List<BETModel> _BETEquations;

        [System.Xml.Serialization.XmlArray]
        [System.Xml.Serialization.XmlArrayItem("DLPEquation")]
        public List<DLPModel> DLPEquations
        {
            // Creating the list on first read also lets XmlSerializer fill this get-only property.
            get { return _DLPEquations ?? (_DLPEquations = new List<DLPModel>()); }
        }

        [System.Xml.Serialization.XmlArray]
        [System.Xml.Serialization.XmlArrayItem("GABEquation")]
        public List<GABModel> GABEquations
        {
            get { return _GABEquations ?? (_GABEquations = new List<GABModel>()); }
        }

        [System.Xml.Serialization.XmlArray]
        [System.Xml.Serialization.XmlArrayItem("BETEquation")]
        public List<BETModel> BETEquations
        {
            get { return _BETEquations ?? (_BETEquations = new List<BETModel>()); }
        }
        
        /// <summary>
        /// Reads the fields directly so counting never creates a list; with 2 DLP models, no GAB
        /// list yet and 1 BET model it returns 3.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;

                if (_DLPEquations != null)
                {
                    count += _DLPEquations.Count;
                }

                if (_GABEquations != null)
                {
                    count += _GABEquations.Count;
                }

                if (_BETEquations != null)
                {
                    count += _BETEquations.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// An object of another type throws InvalidCastException; null passes the cast and fails
        /// when its EquationType is read.
        /// </summary>
        public void Add(object equation)
        {
            Add((MSIModel) equation);
        }
        
        /// <summary>
        /// Duplicates are kept: adding the same model twice stores it twice.
        /// </summary>
        public void Add(DLPModel dlpModel)
        {
            DLPEquations.Add(dlpModel);
        }
        
        public void Add(GABModel gabModel)
        {
            GABEquations.Add(gabModel);
        }
        
        public void Add(BETModel betModel)
        {
            BETEquations.Add(betModel);
        }

        /// <summary>
        /// Each case casts to the class whose EquationType gives that value; the default case is
        /// hit only by a value outside the three cases.
        /// </summary>
        public void Add(MSIModel model)
        {
            switch (model.EquationType)
            {
                case MSIEquationType.DLP:
                    Add((DLPModel) model);
                    break;
                case MSIEquationType.GAB:
                    Add((GABModel) model);
                    break;
                case MSIEquationType.BET:
                    Add((BETModel) model);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        public void AddRange(IEnumerable<DLPModel> equations)
        {
            foreach (DLPModel model in equations)
            {
                Add(model);
            }
        }
        
        public void AddRange(IEnumerable<GABModel> equations)
        {
            foreach (GABModel model in equations)
            {
                Add(model);
            }
        }
        
        public void AddRange(IEnumerable<BETModel> equations)
        {
            foreach (BETModel model in equations)
            {
                Add(model);
            }
        }
        
        public void AddRange(IEnumerable<MSIModel> equations)
        {
            foreach (MSIModel model in equations)
            {
                Add(model);
            }
        }
        
        /// <summary>
        /// The shown model classes do not override Equals, so only the same instance is removed,
        /// not an equal-looking copy; returns false when it is absent.
        /// </summary>
        public bool Remove(DLPModel dlpModel)
        {
            return DLPEquations.Remove(dlpModel);
        }
        
        public bool Remove(GABModel gabModel)
        {
            return GABEquations.Remove(gabModel);
        }
        
        public bool Remove(BETModel betModel)
        {
            return BETEquations.Remove(betModel);
        }

        public bool Remove(MSIModel model)
        {
            bool result;

            switch (model.EquationType)
            {
                case MSIEquationType.DLP:
                    result = Remove((DLPModel) model);
                    break;
                case MSIEquationType.GAB:
                    result = Remove((GABModel) model);
                    break;
                case MSIEquationType.BET:
                    result = Remove((BETModel) model);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }
    }

    public class MSIModelCollection : MSIModelFile, IEnumerable<MSIModel>
    {
        /// <summary>
        /// Reading the three properties makes modelFile create any missing list, so both objects
        /// work on the same list instances from then on.
        /// </summary>
        public MSIModelCollection(MSIModelFile modelFile)
        {
            _DLPEquations = modelFile.DLPEquations;
            _GABEquations = modelFile.GABEquations;
            _BETEquations = modelFile.BETEquations;
        }

        /// <summary>
        /// Yields DLP, then GAB, then BET models, each in list order; changing a list mid-loop
        /// makes its enumerator throw on the next step.
        /// </summary>
        public IEnumerator<MSIModel> GetEnumerator()
        {
            // Iterate the DLP equations.
            foreach (DLPModel model in DLPEquations)
            {
                yield return model;
            }

            // Then iterate the GAB equations.
            foreach (GABModel model in GABEquations)
            {
                yield return model;
            }

            // Then iterate the BET equations.
            foreach (BETModel model in BETEquations)
            {
                yield return model;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public enum FileType
    {
        AXD,
        MXD,
        MSI
    }

    /// <summary>
    /// Working is the default value, which ParseMXDFile's models keep since only ParseAXDFile sets
    /// Direction.
    /// </summary>
    public enum MSIDirection
    {
        Working,
        Adsorption,
        Desorption
    }

    /// <summary>
    /// Unknown is the default; the parsers set only Dry or Wet.
    /// </summary>
    public enum MSIBasis
    {
        Unknown,
        Dry,
        Wet
    }

    public enum MSIEquationType
    {
        GAB,
        BET,
        DLP
    }
}
