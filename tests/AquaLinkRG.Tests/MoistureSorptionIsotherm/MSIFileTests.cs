/*
 * Tests the moisture sorption isotherm file layer: reading the AXD and MXD formats into model
 * files, writing model files as XML and binary and reading them back, and MSIModelFile's add,
 * remove and enumeration rules. Each test instance works in its own temporary directory, created
 * in the constructor and deleted with its contents in Dispose. The AXD and MXD texts share one
 * coefficient string with two holes, so each test sets B0 and K and can tell the directions apart.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Schema;
using MoistureSorptionIsotherm;
using Xunit;

namespace AquaLinkRG.Tests
{
    public class MSIFileTests : IDisposable
    {
        /// <summary>
        /// Composite format whose {0} fills b0 and {1} fills gabk; all other coefficients are
        /// fixed, so every parsed BET model has c 7 and mo 0.04.
        /// </summary>
        private const string Coefs = "b0=\"{0}\" b1=\"0.2\" b2=\"0.3\" b3=\"0.4\" psse=\"0.01\" pr2=\"0.99\" gabc1=\"5\" gabk=\"{1}\" " +
                                     "gabmo=\"0.05\" gsse=\"0.02\" gr2=\"0.98\" betc=\"7\" betmo=\"0.04\" bsse=\"0.03\" br2=\"0.97\"";

        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "msi-" + Guid.NewGuid().ToString("N"));

        public MSIFileTests()
        {
            Directory.CreateDirectory(_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(_Dir, true);
        }

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(_Dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Wraps one coefficient element in an MXD document with basis False and two data rows at
        /// 29.6 and 30.2, from which the MXD test expects a temperature of 30.
        /// </summary>
        private string Mxd(string coefElement)
        {
            return "<MoistSorpTestIsotherm xmlns=\"http://tempuri.org/XMLSchema.xsd\"><Test created=\"2011-03-04T08:00:00\">" +
                   coefElement + "<Measurement basis=\"False\" />" +
                   "<Data>index,aw,mc,a,b,c,d,e,temp\n1,0.2,3,0,0,0,0,0,29.6\n2,0.5,6,0,0,0,0,0,30.2\n</Data></Test></MoistSorpTestIsotherm>";
        }

        [Fact]
        public void ParseAXDFile_GivesSixModelsAndIgnoresSchemaErrors()
        {
            // deCoef before adCoef breaks the schema's sequence; the AXD handler ignores that.
            string path = WriteFile("Apple.axd",
                "<MoistureSorption xmlns=\"http://tempuri.org/XMLSchema.xsd\" created=\"2010-05-01T10:00:00\"><Test><Coefs>" +
                "<deCoef " + string.Format(Coefs, "1.5", "0.7") + " /><adCoef " + string.Format(Coefs, "2.5", "0.8") + " />" +
                "</Coefs><Measurement basis=\"True\" />" +
                "<Data>n,aw,mc,a,b,c,temp\n1,0.2,3,0,0,0,24.6\n2,0.5,6,0,0,0,25.2\n\t\t</Data></Test></MoistureSorption>");

            MSIModelFile file = MSIFile.ParseAXDFile(path);

            // Two directions times three model kinds gives six.
            Assert.Equal(6, file.Count);
            Assert.All(new MSIModelCollection(file), m =>
            {
                // The model name is the file name without its extension.
                Assert.Equal("Apple", m.Name);
                // basis="True" comes back as Dry, where the MXD's False gives Wet.
                Assert.Equal(MSIBasis.Dry, m.Basis);
                // Data rows at 24.6 and 25.2 give a temperature of 25.
                Assert.Equal(25, m.Temperature);
                // The created date comes from the root element's created attribute.
                Assert.Equal(new DateTime(2010, 5, 1, 10, 0, 0), m.Created);
            });
            DLPModel de = file.DLPEquations.Single(m => m.Direction == MSIDirection.Desorption);
            DLPModel ad = file.DLPEquations.Single(m => m.Direction == MSIDirection.Adsorption);
            Assert.Equal(1.5, de.B0);
            Assert.Equal(2.5, ad.B0);
            // adCoef was given gabk 0.8 and deCoef 0.7, so K shows each direction got its own
            // element despite the reversed order.
            Assert.Equal(0.8, file.GABEquations.Single(m => m.Direction == MSIDirection.Adsorption).K);
            Assert.Equal(0.04, file.BETEquations[0].Mo);
        }

        [Fact]
        public void ParseMXDFile_GivesThreeModels()
        {
            string path = WriteFile("Flour.mxd", Mxd("<Coef " + string.Format(Coefs, "1.5", "0.7") + " />"));

            MSIModelFile file = MSIFile.ParseMXDFile(path);

            // One Coef element gives one model of each kind.
            Assert.Equal(3, file.Count);
            Assert.Equal(1.5, file.DLPEquations[0].B0);
            Assert.Equal(0.7, file.GABEquations[0].K);
            Assert.Equal(7, file.BETEquations[0].C);
            Assert.All(new MSIModelCollection(file), m =>
            {
                Assert.Equal("Flour", m.Name);
                Assert.Equal(MSIBasis.Wet, m.Basis);
                Assert.Equal(30, m.Temperature);
                Assert.Equal(new DateTime(2011, 3, 4, 8, 0, 0), m.Created);
            });
        }

        [Fact]
        public void ParseMXDFile_SchemaBreakingFileThrows()
        {
            // Coefs is not a valid element here, and unlike the AXD parser the MXD parser lets the
            // schema error out as an exception; ThrowsAny also accepts derived types.
            string path = WriteFile("Bad.mxd", Mxd("<Coefs " + string.Format(Coefs, "1.5", "0.7") + " />"));

            Assert.ThrowsAny<XmlSchemaException>(() => MSIFile.ParseMXDFile(path));
        }

        /// <summary>
        /// Three models of different kinds, each with a distinctive non-default value that
        /// AssertSameModels checks after a round trip.
        /// </summary>
        private static MSIModelFile NewModelFile()
        {
            MSIModelFile file = new MSIModelFile();
            file.Add(new DLPModel { Name = "a", B0 = 1.25, Direction = MSIDirection.Adsorption, Created = new DateTime(2012, 1, 2) });
            file.Add(new GABModel { Name = "b", K = 0.75, Basis = MSIBasis.Dry });
            file.Add(new BETModel { Name = "c", C = 3.5, Temperature = 25 });
            return file;
        }

        private static void AssertSameModels(MSIModelFile file)
        {
            Assert.Equal(3, file.Count);
            Assert.Equal(1.25, file.DLPEquations[0].B0);
            Assert.Equal(MSIDirection.Adsorption, file.DLPEquations[0].Direction);
            Assert.Equal(new DateTime(2012, 1, 2), file.DLPEquations[0].Created);
            Assert.Equal(0.75, file.GABEquations[0].K);
            Assert.Equal(MSIBasis.Dry, file.GABEquations[0].Basis);
            Assert.Equal(3.5, file.BETEquations[0].C);
            Assert.Equal(25, file.BETEquations[0].Temperature);
        }

        [Fact]
        public void XMLMDLFile_RoundTrips()
        {
            string path = Path.Combine(_Dir, "models.xml");
            // The true argument is the overwrite flag; the later test passes false over an
            // existing file.
            MSIFile.CreateXMLMDLFile(NewModelFile(), path, true);

            AssertSameModels(MSIFile.ParseXMLMDLFile(path));
        }

        [Fact]
        public void BinaryMDLFile_RoundTrips()
        {
            string path = Path.Combine(_Dir, "models.mdl");
            MSIFile.CreateBinaryMDLFile(NewModelFile(), path, true);

            AssertSameModels(MSIFile.ParseBinaryMDLFile(path));
        }

        [Fact]
        public void ModelFiles_WrittenOverLongerFileWithoutOverwrite_ReadBackWhole()
        {
            string xml = Path.Combine(_Dir, "models.xml"), binary = Path.Combine(_Dir, "models.mdl");
            // Both files start 5000 characters long, longer than the new content, so any leftover
            // tail would show in the read-back or the length.
            File.WriteAllText(xml, new string('x', 5000));
            File.WriteAllText(binary, new string(' ', 5000));

            MSIFile.CreateXMLMDLFile(NewModelFile(), xml, false);
            MSIFile.CreateBinaryMDLFile(NewModelFile(), binary, false);

            AssertSameModels(MSIFile.ParseXMLMDLFile(xml));
            // The binary file ends below the old length, so the old tail is gone.
            Assert.True(new FileInfo(binary).Length < 5000);
            AssertSameModels(MSIFile.ParseBinaryMDLFile(binary));
        }

        [Fact]
        public void ParseBinaryMDLFile_RefusesAFileOfAnotherType()
        {
            string path = Path.Combine(_Dir, "other.mdl");
            // A well-formed BinaryFormatter stream whose root object is not a model file.
            using (FileStream stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, new System.Collections.ArrayList { "not a model" });

            Assert.Throws<SerializationException>(() => MSIFile.ParseBinaryMDLFile(path));
        }

        [Fact]
        public void ModelFile_AddRemoveAndCollectionEnumeration()
        {
            MSIModelFile file = new MSIModelFile();
            MSIModel bet = new BETModel();
            MSIModel gab = new GABModel();
            MSIModel dlp = new DLPModel();
            // The object cast picks the Add overload taking object, which still files the model by
            // its kind.
            file.Add((object) bet);
            file.AddRange(new[] { gab, dlp });

            Assert.Equal(3, file.Count);
            // Enumeration gives DLP, then GAB, then BET models, not the order they were added in.
            Assert.Equal(new[] { dlp, gab, bet }, new MSIModelCollection(file).ToArray());

            Assert.True(file.Remove(gab));
            // Removing a model no longer present returns false rather than throwing.
            Assert.False(file.Remove(gab));
            Assert.Equal(new[] { dlp, bet }, new MSIModelCollection(file).ToArray());
        }
    }
}
