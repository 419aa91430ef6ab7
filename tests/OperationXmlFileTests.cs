/*
 * Exercises CXmlOperater's XML helpers on fresh files, each in its own temporary folder. Items and
 * attributed arrays are written at one to four levels below a root element. They are read back
 * either by file path or from an already loaded XmlNode, and checked directly through XmlDocument
 * and XPath. Every test starts from NewBaseFile, so the checks on RootNode/NodeNum and
 * RootNode/Node0 rest on the skeleton that CreateNewXmlFile writes. Node reloads the file on every
 * call, so each check sees what the last write saved to disk.
 */
using System;
using System.IO;
using System.Xml;
using DrariRia;
using Xunit;

namespace HM.Tests
{
    // DrariRia.CXmlOperater; paths in the Windows form (see HMCXmlOperaterTests).
    public class OperationXmlFileTests
    {
        /// <summary>
        /// Gives each test its own file in a new folder, so no test sees another's writes; later
        /// checks expect it to already hold RootNode/NodeNum and RootNode/Node0/NodeData.
        /// </summary>
        private static string NewBaseFile()
        {
            string file = Path.Combine(TempFolder.Create(), "base.xml");
            CXmlOperater.CreateNewXmlFile(file);
            return file;
        }

        /// <summary>
        /// Loads the file afresh and evaluates the XPath from the document, returning null when
        /// nothing matches; this looks at the saved file without going through CXmlOperater's
        /// readers.
        /// </summary>
        private static XmlNode Node(string file, string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.SelectSingleNode(path);
        }

        [Fact]
        public void Items_AreWrittenAndReadAtOneTwoThreeAndFourLevels()
        {
            string file = NewBaseFile();
            // A new file has no Num value under NodeNum, and the reader is expected to answer an
            // empty string rather than throw.
            Assert.Equal("", CXmlOperater.ReadItemFromXml(file, "RootNode", "NodeNum", "Num"));

            // The overloads take one to four element names after the root name, then the value;
            // intermediate elements such as Motion and Axis1 are expected to be created on the way
            // down.
            CXmlOperater.WriteItemToXml(file, "RootNode", "Station", "A1");
            CXmlOperater.WriteItemToXml(file, "RootNode", "NodeNum", "Num", "3");
            CXmlOperater.WriteItemToXml(file, "RootNode", "Motion", "Speed", "120");
            CXmlOperater.WriteItemToXml(file, "RootNode", "Motion", "Axis1", "Speed", "50");
            CXmlOperater.WriteItemToXml(file, "RootNode", "Motion", "Axis1", "Home", "Offset", "0.5");

            Assert.Equal("A1", CXmlOperater.ReadItemFromXml(file, "RootNode", "Station"));
            Assert.Equal("3", CXmlOperater.ReadItemFromXml(file, "RootNode", "NodeNum", "Num"));
            Assert.Equal("120", CXmlOperater.ReadItemFromXml(file, "RootNode", "Motion", "Speed"));
            Assert.Equal("50", CXmlOperater.ReadItemFromXml(file, "RootNode", "Motion", "Axis1", "Speed"));
            // The XmlNode overloads start from the given node, so the names leave out RootNode and
            // Motion; an absent child such as Missing reads as an empty string.
            XmlNode motion = Node(file, "RootNode/Motion");
            Assert.Equal("0.5", CXmlOperater.ReadItemFromXml(motion, "Axis1", "Home", "Offset"));
            Assert.Equal("50", CXmlOperater.ReadItemFromXml(motion, "Axis1", "Speed"));
            Assert.Equal("120", CXmlOperater.ReadItemFromXml(motion, "Speed"));
            Assert.Equal("", CXmlOperater.ReadItemFromXml(motion, "Missing"));

            // Writing an empty value is expected to remove the element rather than leave it empty,
            // as the null XPath results show; the removed item, and any item of a file that does
            // not exist, then read as an empty string.
            CXmlOperater.WriteItemToXml(file, "RootNode", "Station", "");
            CXmlOperater.WriteItemToXml(file, "RootNode", "Motion", "Speed", "");
            Assert.Null(Node(file, "RootNode/Station"));
            Assert.Null(Node(file, "RootNode/Motion/Speed"));
            Assert.Equal("", CXmlOperater.ReadItemFromXml(file, "RootNode", "Station"));
            Assert.Equal("", CXmlOperater.ReadItemFromXml(Path.Combine(TempFolder.Create(), "missing.xml"), "RootNode", "Station"));
        }

        [Fact]
        public void ReadItemAtThreeLevels_CreatesAMissingFileAndItsFolder()
        {
            string folder = TempFolder.Create();

            // Unlike the two-level read above, a three-level read of a missing file is expected to
            // create the conf folder and the file, store the default 0 at the requested item and
            // return it. The path is given with backslashes, while the direct check builds it with
            // Path.Combine.
            Assert.Equal("0", CXmlOperater.ReadItemFromXml(folder + "\\conf\\light.xml", "Root", "Light", "Ch1", "Level"));
            Assert.Equal("0", Node(Path.Combine(folder, "conf", "light.xml"), "Root/Light/Ch1/Level").InnerText);

            // Writing to a missing file in another folder also creates it; the null check on
            // Root/Ch1 shows that Ch1 sits under Light, not directly under the root.
            CXmlOperater.WriteItemToXml(folder + "\\conf2\\light.xml", "Root", "Light", "Ch1", "Level", "200");
            Assert.Equal("200", CXmlOperater.ReadItemFromXml(folder + "\\conf2\\light.xml", "Root", "Light", "Ch1", "Level"));
            Assert.Null(Node(Path.Combine(folder, "conf2", "light.xml"), "Root/Ch1"));
            // A channel that was never written reads as empty once the file exists; the default 0
            // appeared only when the whole file was missing.
            Assert.Equal("", CXmlOperater.ReadItemFromXml(folder + "\\conf2\\light.xml", "Root", "Light", "Ch2", "Level"));
        }

        [Fact]
        public void Arrays_AreWrittenAndReadWithTheirAttributesAndChildTexts()
        {
            string file = NewBaseFile();
            string[] names = { "id", "kind" };

            // Each call writes one element with an attribute for each entry of names, set to the
            // value at the same index, plus one child per entry of the third array holding the
            // text at the same index of the fourth. The three calls place that element one, two
            // and three levels below RootNode.
            CXmlOperater.WriteArrayToXml(file, "RootNode", "Camera", names, new[] { "1", "area" }, new[] { "Exposure", "Gain" }, new[] { "3500", "2" });
            CXmlOperater.WriteArrayToXml(file, "RootNode", "Motion", "Axis", names, new[] { "2", "servo" }, new[] { "Speed" }, new[] { "80" });
            CXmlOperater.WriteArrayToXml(file, "RootNode", "Motion", "Group", "Axis", names, new[] { "3", "step" }, new[] { "Speed", "Acc" }, new[] { "10", "5" });

            // Attribute values come back in the order of names and child texts in document order,
            // e.g. Camera gives id 1, kind area and texts 3500, 2.
            CXmlOperater.ReadArrayFromXml(file, "RootNode", "Camera", names, out string[] values, out string[] texts);
            Assert.Equal(new[] { "1", "area" }, values);
            Assert.Equal(new[] { "3500", "2" }, texts);
            CXmlOperater.ReadArrayFromXml(file, "RootNode", "Motion", "Axis", names, out values, out texts);
            Assert.Equal(new[] { "2", "servo" }, values);
            Assert.Equal(new[] { "80" }, texts);
            CXmlOperater.ReadArrayFromXml(file, "RootNode", "Motion", "Group", "Axis", names, out values, out texts);
            Assert.Equal(new[] { "3", "step" }, values);
            Assert.Equal(new[] { "10", "5" }, texts);
            // The node overload starts at RootNode, so Motion/Axis is addressed without the root
            // name.
            CXmlOperater.ReadArrayFromXml(Node(file, "RootNode"), "Motion", "Axis", names, out values, out texts);
            Assert.Equal(new[] { "2", "servo" }, values);

            // Writing Group/Axis again with new attribute values and no children is expected to
            // replace the attributes read back below; the texts are not checked after this.
            CXmlOperater.WriteArrayToXml(file, "RootNode", "Motion", "Group", "Axis", names, new[] { "4", "servo" }, new string[0], new string[0]);
            CXmlOperater.ReadArrayFromXml(file, "RootNode", "Motion", "Group", "Axis", names, out values, out texts);
            Assert.Equal(new[] { "4", "servo" }, values);
        }

        [Fact]
        public void Attributes_AreReadAndAChildIsFoundByItsAttributeValue()
        {
            string file = NewBaseFile();
            string[] names = { "id" };
            // Writes with empty child lists only set one id attribute, on elements one, two and
            // three levels deep, and on two differently named children, Light and Light2, of
            // Lights.
            CXmlOperater.WriteArrayToXml(file, "RootNode", "Camera", names, new[] { "1" }, new string[0], new string[0]);
            CXmlOperater.WriteArrayToXml(file, "RootNode", "Motion", "Axis", names, new[] { "2" }, new string[0], new string[0]);
            CXmlOperater.WriteArrayToXml(file, "RootNode", "Motion", "Group", "Axis", names, new[] { "3" }, new string[0], new string[0]);
            CXmlOperater.WriteArrayToXml(file, "RootNode", "Lights", "Light", names, new[] { "L1" }, new string[0], new string[0]);
            CXmlOperater.WriteArrayToXml(file, "RootNode", "Lights", "Light2", names, new[] { "L2" }, new string[0], new string[0]);

            Assert.Equal("1", CXmlOperater.ReadAttributFromXml(file, "RootNode", "Camera", "id"));
            Assert.Equal("2", CXmlOperater.ReadAttributFromXml(file, "RootNode", "Motion", "Axis", "id"));
            Assert.Equal("3", CXmlOperater.ReadAttributFromXml(file, "RootNode", "Motion", "Group", "Axis", "id"));
            // A missing element and a missing attribute both read as an empty string, not an
            // exception.
            Assert.Equal("", CXmlOperater.ReadAttributFromXml(file, "RootNode", "Motion", "Missing", "id"));
            Assert.Equal("", CXmlOperater.ReadAttributFromXml(file, "RootNode", "Motion", "Axis", "kind"));
            XmlNode root = Node(file, "RootNode");
            Assert.Equal("1", CXmlOperater.ReadAttributFromXml(root, "Camera", "id"));
            Assert.Equal("2", CXmlOperater.ReadAttributFromXml(root, "Motion", "Axis", "id"));
            Assert.Equal("3", CXmlOperater.ReadAttributFromXml(root, "Motion", "Group", "Axis", "id"));

            // This overload searches the children of RootNode/Lights for one whose id equals L2
            // and returns that node. When none matches it throws; Assert.Throws requires exactly
            // System.Exception, not a derived type, and the message is checked for the text shown.
            XmlNode light = CXmlOperater.ReadArrayFromXml(file, "RootNode", "Lights", "id", "L2");
            Assert.Equal("Light2", light.Name);
            Exception missing = Assert.Throws<Exception>(() => CXmlOperater.ReadArrayFromXml(file, "RootNode", "Lights", "id", "L9"));
            Assert.Contains("在Light中无id=L9", missing.Message);

            // This overload takes the whole path as one slash-separated string and returns only
            // the attribute values.
            CXmlOperater.ReadArrayFromXml(file, "RootNode/Camera", names, out string[] values);
            Assert.Equal(new[] { "1" }, values);
        }

        [Fact]
        public void DelXmlChild_RemovesAChildAtOneTwoAndThreeLevels()
        {
            string file = NewBaseFile();
            CXmlOperater.WriteItemToXml(file, "RootNode", "Motion", "Axis1", "Speed", "50");
            CXmlOperater.WriteItemToXml(file, "RootNode", "Motion", "Axis1", "Acc", "5");

            // The trailing names give the path of the element to remove; removing Speed leaves its
            // sibling Acc under Axis1.
            CXmlOperater.DelXmlChild(file, "RootNode", "Motion", "Axis1", "Speed");
            Assert.Null(Node(file, "RootNode/Motion/Axis1/Speed"));
            Assert.NotNull(Node(file, "RootNode/Motion/Axis1/Acc"));
            // Node0/NodeName comes from the new-file skeleton; removing it leaves its sibling
            // NodeData, which is checked after the next step.
            CXmlOperater.DelXmlChild(file, "RootNode", "Node0", "NodeName");
            Assert.Null(Node(file, "RootNode/Node0/NodeName"));
            // Removing Motion takes its whole subtree, Axis1 with Acc, in one call.
            CXmlOperater.DelXmlChild(file, "RootNode", "Motion");
            Assert.Null(Node(file, "RootNode/Motion"));
            Assert.NotNull(Node(file, "RootNode/Node0/NodeData"));

            // An absent name is expected to be ignored without throwing and without touching other
            // elements such as NodeNum.
            CXmlOperater.DelXmlChild(file, "RootNode", "Missing");
            Assert.NotNull(Node(file, "RootNode/NodeNum"));
        }

        [Fact]
        public void ZTWriteItemToXml_AddsACommentAndTheItemAndKeepsTheFile()
        {
            string file = NewBaseFile();
            CXmlOperater.WriteItemToXml(file, "RootNode", "Motion", "Speed", "80");

            // With arguments Speed, Axis and 120 the test expects a comment holding Speed under
            // RootNode and an element Axis/Speed whose text is Axis followed by 120, i.e. Axis120,
            // while Motion/Speed written earlier keeps 80.
            CXmlOperater.ZTWriteItemToXml(file, "Speed", "Axis", "120");

            XmlNode root = Node(file, "RootNode");
            Assert.Equal("Speed", root.SelectSingleNode("comment()").Value);
            Assert.Equal("Axis120", root.SelectSingleNode("Axis/Speed").InnerText);
            Assert.Equal("80", root.SelectSingleNode("Motion/Speed").InnerText);
        }
    }
}
