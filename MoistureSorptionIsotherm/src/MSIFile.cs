/*
 * Reads and writes sets of fitted sorption models. MSIModelFile objects go to and from disk as XML
 * through XmlSerializer or as binary through BinaryFormatter, and two schema-validated XML formats
 * are read into new model sets. For those formats the reader loads the document and hands each
 * coefficient element to GetCoefs, which builds one DLP, one GAB and one BET model. Every model is
 * then stamped with the same created time, name, basis and temperature, the last being the mean of
 * one comma-separated column of the Data text. The class is static and keeps no changing state, so
 * calls may come in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MoistureSorptionIsotherm
{
    public static class MSIFile
    {
        private const string SchemaNamespace = "http://tempuri.org/XMLSchema.xsd";

        /// <summary>
        /// FileMode.Open throws when the file is absent; XmlSerializer fills the set through
        /// MSIModelFile's get-only list properties.
        /// </summary>
        public static MSIModelFile ParseXMLMDLFile(string filename)
        {
            MSIModelFile file;

            using (FileStream stream = new FileStream(filename, FileMode.Open))
            {
                file = (MSIModelFile) (new XmlSerializer(typeof(MSIModelFile)).Deserialize(stream));
            }

            return file;
        }

        /// <summary>
        /// Element names come from the XmlArrayItem attributes on MSIModelFile, which lets
        /// ParseXMLMDLFile read the result back.
        /// </summary>
        public static void CreateXMLMDLFile(MSIModelFile modelFile, string filename, bool overwrite)
        {
            // The flag only decides whether an existing file is removed first; the open below
            // replaces any content in both cases.
            if (overwrite)
            {
                // Delete existing file.
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                }
            }

            // Create a new file, or empty an existing one, and write XML to it.
            using (FileStream stream = new FileStream(filename, FileMode.Create))
            {
                (new XmlSerializer(typeof(MSIModelFile))).Serialize(stream, modelFile);
            }
        }

        /// <summary>
        /// Reads what CreateBinaryMDLFile writes; the attached ModelBinder picks each type the
        /// formatter builds, and a refused type ends the read with a SerializationException.
        /// </summary>
        public static MSIModelFile ParseBinaryMDLFile(string filename)
        {
            MSIModelFile file;

            // Open the file and deserialize it into memory.
            using (FileStream stream = new FileStream(filename, FileMode.Open))
            {
                file = (MSIModelFile) (new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new ModelBinder() }).Deserialize(stream);

                stream.Close();
            }

            return file;
        }

        public static void CreateBinaryMDLFile(MSIModelFile modelFile, string filename, bool overwrite)
        {
            if (overwrite)
            {
                // Delete existing file.
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                }
            }

            // Create a new file, or empty an existing one, and write binary data to it.
            using (FileStream stream = System.IO.File.Open(filename, FileMode.Create))
            {
                (new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter()).Serialize(stream, modelFile);

                stream.Close();
            }
        }

        /// <summary>
        /// Lets a binary model file make the model types alone, whatever version wrote them; any
        /// other type in the file is refused before it is made.
        /// </summary>
        private sealed class ModelBinder : SerializationBinder
        {
            /// <summary>
            /// Checked in order, and the first name match wins.
            /// </summary>
            private static readonly Type[] ModelTypes = { typeof(MSIModelFile), typeof(DLPModel), typeof(GABModel), typeof(BETModel),
                                                          typeof(List<DLPModel>), typeof(List<GABModel>), typeof(List<BETModel>),
                                                          typeof(MSIDirection), typeof(MSIBasis) };

            /// <summary>
            /// assemblyName is not consulted, and only the text before the first comma of each name
            /// is compared. For a plain type that is the namespace-qualified name, such as
            /// MoistureSorptionIsotherm.DLPModel; for List&lt;DLPModel&gt; the full name carries
            /// its argument's assembly details after a comma, so both sides are cut to
            /// System.Collections.Generic.List`1[[MoistureSorptionIsotherm.DLPModel.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type type in ModelTypes)
                    if (type.FullName.Split(',')[0] == typeName.Split(',')[0])
                        return type;

                throw new SerializationException("A model file holds no type " + typeName + ".");
            }
        }

        /// <summary>
        /// Attached only in ParseAXDFile; once a handler is set, the reader passes schema errors
        /// and warnings here instead of throwing, and the empty body lets loading go on.
        /// </summary>
        private static void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
        }

        /// <summary>
        /// Builds six models: GetCoefs runs on the desorption and then the adsorption coefficients,
        /// and all six share the root's created time, the file name, the basis and the rounded mean
        /// temperature. A missing element or attribute, or text that fails to parse, ends the read
        /// with an exception.
        /// </summary>
        public static MSIModelFile ParseAXDFile(string filename)
        {
            XmlReaderSettings xmlSettings = new XmlReaderSettings
                                                {
                                                    CloseInput = true,
                                                    IgnoreComments = true,
                                                    IgnoreWhitespace = true,
                                                    ValidationType = ValidationType.Schema,
                                                    ProhibitDtd = false,
                                                    XmlResolver = null
                                                };

            xmlSettings.ValidationEventHandler += ValidationEventHandler;

            // The schema must be in the settings before the reader below is created, since that
            // reader validates with the schemas it is given.
            xmlSettings.Schemas.Add(SchemaNamespace, XmlReader.Create(new StringReader(Properties.Resources.axdSchema)));

            XmlDocument axdFile = new XmlDocument();

            using (XmlReader reader = XmlReader.Create(filename, xmlSettings))
                axdFile.Load(reader);

            // Get the test element.
            XmlElement testElement = axdFile.DocumentElement["Test"];

            // Get the adsorption coeficients.
            XmlElement coefsElement = testElement["Coefs"];

            DLPModel deDlpModel;
            GABModel deGabModel;
            BETModel deBetModel;

            GetCoefs(coefsElement["deCoef"], out deDlpModel, out deGabModel, out deBetModel);

            deDlpModel.Direction = deGabModel.Direction = deBetModel.Direction = MSIDirection.Desorption;

            DLPModel adDlpModel;
            GABModel adGabModel;
            BETModel adBetModel;

            GetCoefs(coefsElement["adCoef"], out adDlpModel, out adGabModel, out adBetModel);

            adDlpModel.Direction = adGabModel.Direction = adBetModel.Direction = MSIDirection.Adsorption;

            // Here created sits on the root element, not on Test as in MXD files; DateTime.Parse
            // uses the current culture and throws on text it cannot read.
            System.DateTime created = System.DateTime.Parse(axdFile.DocumentElement.Attributes["created"].Value);

            deDlpModel.Created = deGabModel.Created = deBetModel.Created = created;
            adDlpModel.Created = adGabModel.Created = adBetModel.Created = created;

            // For a file sample.axd every model is named sample.
            string name = System.IO.Path.GetFileNameWithoutExtension(filename);

            deDlpModel.Name = deGabModel.Name = deBetModel.Name = name;
            adDlpModel.Name = adGabModel.Name = adBetModel.Name = name;

            // bool.Parse accepts true or false in any letter case and throws on other text, so
            // only Dry or Wet is ever set.
            MSIBasis basis = bool.Parse(testElement["Measurement"].Attributes["basis"].Value) ? MSIBasis.Dry : MSIBasis.Wet;

            deDlpModel.Basis = deGabModel.Basis = deBetModel.Basis = basis;
            adDlpModel.Basis = adGabModel.Basis = adBetModel.Basis = basis;

            // Math.Round with no mode sends halves to the even neighbour: a mean of 20.5 becomes
            // 20 and 21.5 becomes 22.
            double temperature = System.Math.Round(GetAXDAverageTemp(testElement["Data"].InnerText));

            deDlpModel.Temperature = deGabModel.Temperature = deBetModel.Temperature = temperature;
            adDlpModel.Temperature = adGabModel.Temperature = adBetModel.Temperature = temperature;

            // Each model is filed into its equation type's list, so every list holds the
            // desorption model before the adsorption one.
            MSIModelFile file = new MSIModelFile();

            file.Add(deDlpModel);
            file.Add(deGabModel);
            file.Add(deBetModel);
            file.Add(adDlpModel);
            file.Add(adGabModel);
            file.Add(adBetModel);

            return file;
        }
        
        /// <summary>
        /// Same flow as ParseAXDFile for a single Coef element; Direction is not set, so the three
        /// models keep the default Working.
        /// </summary>
        public static MSIModelFile ParseMXDFile(string filename)
        {
            XmlReaderSettings xmlSettings = new XmlReaderSettings
                                                {
                                                    CloseInput = true,
                                                    IgnoreComments = true,
                                                    IgnoreWhitespace = true,
                                                    ValidationType = ValidationType.Schema,
                                                    ProhibitDtd = false,
                                                    XmlResolver = null
                                                };

            // No validation handler is attached here, so a schema error throws while the document
            // loads.
            xmlSettings.Schemas.Add(SchemaNamespace, XmlReader.Create(new StringReader(Properties.Resources.mxdSchema)));

            XmlDocument mxdFile = new XmlDocument();

            using (XmlReader reader = XmlReader.Create(filename, xmlSettings))
                mxdFile.Load(reader);

            // Get the test element.
            XmlElement testElement = mxdFile.DocumentElement["Test"];

            // Get the coeficients.
            XmlElement coefsElement = testElement["Coef"];

            DLPModel dlpModel;
            GABModel gabModel;
            BETModel betModel;

            GetCoefs(coefsElement, out dlpModel, out gabModel, out betModel);

            System.DateTime created = System.DateTime.Parse(testElement.Attributes["created"].Value);

            dlpModel.Created = gabModel.Created = betModel.Created = created;

            string name = System.IO.Path.GetFileNameWithoutExtension(filename);

            dlpModel.Name = gabModel.Name = betModel.Name = name;

            MSIBasis basis = bool.Parse(testElement["Measurement"].Attributes["basis"].Value) ? MSIBasis.Dry : MSIBasis.Wet;

            dlpModel.Basis = gabModel.Basis = betModel.Basis = basis;

            // MXD rows keep temperature at column index 8, AXD rows at index 6.
            double temperature = System.Math.Round(GetMXDAverageTemp(testElement["Data"].InnerText));

            dlpModel.Temperature = gabModel.Temperature = betModel.Temperature = temperature;

            MSIModelFile file = new MSIModelFile();

            file.Add(dlpModel);
            file.Add(gabModel);
            file.Add(betModel);

            return file;
        }

        private static double GetAXDAverageTemp(string data)
        {
            return GetAverageTemp(6, data);
        }

        private static double GetMXDAverageTemp(string data)
        {
            return GetAverageTemp(8, data);
        }

        /// <summary>
        /// Averages one comma-separated column of data, parsing each field with the current
        /// culture. For the rows 1,2,3,4,5,6,20.0 and 1,2,3,4,5,6,21.0 at index 6 the sum is 41.0
        /// over 2 rows, giving 20.5.
        /// </summary>
        private static double GetAverageTemp(int temperatureIndex, string data)
        {
            StringReader reader = new StringReader(data);
            string line;

            double sum = 0;
            int count = 0;

            // The first line is dropped without being parsed.
            reader.ReadLine();

            while ((line = reader.ReadLine()) != null)
            {
                // A line made of exactly two tabs is skipped.
                if (line != "\t\t")
                {
                    // A row with too few fields throws on the index and is passed over; a field
                    // that is not a number adds nothing.
                    try
                    {
                        double temp;

                        if (double.TryParse(line.Split(',')[temperatureIndex], out temp))
                        {
                            sum += temp;
                            count++;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            // With no usable row the result is 0 instead of the NaN that 0/0 would give.
            return count > 0 ? sum/count : 0;
        }

        /// <summary>
        /// Fills only the coefficients, SSE and RSquared from attributes of one element; name,
        /// dates, basis, temperature and direction are left for the caller. A missing attribute
        /// makes the lookup null and throws, as does a value double.Parse cannot read under the
        /// current culture.
        /// </summary>
        private static void GetCoefs(XmlNode coefElement, out DLPModel dlpEq, out GABModel gabEq, out BETModel betEq)
        {
            dlpEq = new DLPModel
                        {
                            B0 = double.Parse(coefElement.Attributes["b0"].Value),
                            B1 = double.Parse(coefElement.Attributes["b1"].Value),
                            B2 = double.Parse(coefElement.Attributes["b2"].Value),
                            B3 = double.Parse(coefElement.Attributes["b3"].Value),
                            SSE = double.Parse(coefElement.Attributes["psse"].Value),
                            RSquared = double.Parse(coefElement.Attributes["pr2"].Value)
                        };

            gabEq = new GABModel
                        {
                            C1 = double.Parse(coefElement.Attributes["gabc1"].Value),
                            K = double.Parse(coefElement.Attributes["gabk"].Value),
                            Mo = double.Parse(coefElement.Attributes["gabmo"].Value),
                            SSE = double.Parse(coefElement.Attributes["gsse"].Value),
                            RSquared = double.Parse(coefElement.Attributes["gr2"].Value)
                        };

            betEq = new BETModel
                        {
                            C = double.Parse(coefElement.Attributes["betc"].Value),
                            Mo = double.Parse(coefElement.Attributes["betmo"].Value),
                            SSE = double.Parse(coefElement.Attributes["bsse"].Value),
                            RSquared = double.Parse(coefElement.Attributes["br2"].Value)
                        };
        }
    }
}
