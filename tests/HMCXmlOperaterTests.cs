/*
 * Exercises the static CXmlOperater helpers on files in fresh temporary folders: creating the base
 * layouts, writing and reading items at a root, section, key and item path, and what a read of a
 * missing item gives and leaves behind in the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using HM_CXmlOperater;
using Xunit;

namespace HM.Tests
{
    // The settings paths are in the Windows form the library splits on (folder\file);
    // the test command runs Mono with MONO_IOMAP=all, which maps them onto folders.
    public class HMCXmlOperaterTests
    {
        [Fact]
        public void CreateNewXmlFile_WritesTheBaseLayouts()
        {
            string folder = TempFolder.Create();
            string basic = Path.Combine(folder, "basic.xml");
            string items = Path.Combine(folder, "items.xml");

            CXmlOperater.CreateNewXmlFile(basic);
            // The four-name overload nests Root, Sub, SubSub and Item and gives the item the text
            // 0; the one-name form writes the RootNode layout, with a node count and a first node.
            CXmlOperater.CreateNewXmlFile(items, "Root", "Sub", "SubSub", "Item");

            XmlDocument doc = new XmlDocument();
            doc.Load(basic);
            Assert.NotNull(doc.SelectSingleNode("RootNode/NodeNum/Num"));
            Assert.NotNull(doc.SelectSingleNode("RootNode/Node0/NodeName"));
            Assert.NotNull(doc.SelectSingleNode("RootNode/Node0/NodeData"));
            doc.Load(items);
            Assert.Equal("0", doc.SelectSingleNode("Root/Sub/SubSub/Item").InnerText);
        }

        [Fact]
        public void WriteThenReadItem_CreatesFolderAndFileAndGivesTheValueBack()
        {
            string folder = TempFolder.Create();
            // Neither the conf folder nor the file exists yet; the first write creates both.
            string file = folder + "\\conf\\camera.xml";

            CXmlOperater.WriteItemToXml(file, "Root", "Camera", "Cam1", "Exposure", "3500");
            // Writing the same item again replaces its value instead of adding a second node, so
            // the read below gives 4000.
            CXmlOperater.WriteItemToXml(file, "Root", "Camera", "Cam1", "Exposure", "4000");
            CXmlOperater.WriteItemToXml(file, "Root", "Camera", "Cam2", "Gain", "2");

            Assert.True(File.Exists(Path.Combine(folder, "conf", "camera.xml")));
            Assert.Equal("4000", CXmlOperater.ReadItemFromXml(file, "Root", "Camera", "Cam1", "Exposure"));
            Assert.Equal("2", CXmlOperater.ReadItemFromXml(file, "Root", "Camera", "Cam2", "Gain"));

            string dashed = folder + "\\conf-2\\camera.xml";
            // A dash in the folder name still gives a folder of its own, conf-2, next to conf.
            CXmlOperater.WriteItemToXml(dashed, "Root", "Camera", "Cam1", "Exposure", "3000");
            Assert.Equal("3000", CXmlOperater.ReadItemFromXml(dashed, "Root", "Camera", "Cam1", "Exposure"));
            Assert.Equal(new[] { "conf", "conf-2" }, Directory.GetDirectories(folder).Select(Path.GetFileName).OrderBy(name => name));

            // A bare file name is in the current folder.
            string bare = "hmtests" + Guid.NewGuid().ToString("N") + ".xml";
            CXmlOperater.WriteItemToXml(bare, "Root", "Camera", "Cam1", "Exposure", "3500");
            Assert.Equal("3500", CXmlOperater.ReadItemFromXml(bare, "Root", "Camera", "Cam1", "Exposure"));
            File.Delete(bare);
        }

        [Fact]
        public void ReadMissingItem_ReturnsEmptyAndWritesNull()
        {
            string file = TempFolder.Create() + "\\conf\\camera.xml";
            CXmlOperater.WriteItemToXml(file, "Root", "Camera", "Cam1", "Exposure", "3500");

            // A missing item reads as an empty string the first time, and that read also writes
            // the item with the value NULL, so the second read returns "NULL"; a missing section
            // behaves the same way.
            Assert.Equal("", CXmlOperater.ReadItemFromXml(file, "Root", "Camera", "Cam1", "Gain"));
            Assert.Equal("NULL", CXmlOperater.ReadItemFromXml(file, "Root", "Camera", "Cam1", "Gain"));
            Assert.Equal("", CXmlOperater.ReadItemFromXml(file, "Root", "Light", "Cam1", "Level"));
            Assert.Equal("NULL", CXmlOperater.ReadItemFromXml(file, "Root", "Light", "Cam1", "Level"));
        }
    }
}
