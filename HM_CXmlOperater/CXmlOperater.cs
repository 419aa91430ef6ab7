/*
 * Stores and fetches string values in XML files laid out as a root element, a subroot, a
 * sub-subroot and a named leaf element. Both the write and read methods first take the folder part
 * of the path, create that folder and a skeleton file if either is missing, then load the document
 * and walk down by name with SelectSingleNode. A write adds a missing subroot, sub-subroot or leaf
 * and saves the whole file again. A read that finds no leaf stores the text "NULL" there through
 * the write method and returns an empty string.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace HM_CXmlOperater
{

    public class CXmlOperater
    {

        /// <summary>
        /// Writes a fixed skeleton: RootNode holding NodeNum with an empty Num, and Node0 with
        /// empty NodeName and NodeData. A failed save is printed to the console and then rethrown
        /// to the caller.
        /// </summary>
        public static void CreateNewXmlFile(string xmlFileName)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlNode node = xmldoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xmldoc.AppendChild(node);
            XmlNode root = xmldoc.CreateElement("RootNode");
            xmldoc.AppendChild(root);
            XmlNode nodeNum = xmldoc.CreateNode(XmlNodeType.Element, "NodeNum", null);
            CreateNode(xmldoc, nodeNum, "Num", "");
            root.AppendChild(nodeNum);
            XmlNode node0 = xmldoc.CreateNode(XmlNodeType.Element, "Node0", null);
            CreateNode(xmldoc, node0, "NodeName", "");
            CreateNode(xmldoc, node0, "NodeData", "");
            root.AppendChild(node0);

            try
            {
                xmldoc.Save(xmlFileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds a single chain rootName/subrootName/subsubrootName/ElementName with the leaf text
        /// "0". Save replaces any file already at that path.
        /// </summary>
        public static void CreateNewXmlFile(string xmlFileName,
            string rootName, string subrootName, string subsubrootName, string ElementName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode newNode = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xmlDoc.AppendChild(newNode);
            XmlNode root = xmlDoc.CreateElement(rootName);
            xmlDoc.AppendChild(root);
            XmlNode subrootNode = xmlDoc.CreateNode(XmlNodeType.Element, subrootName, null);
            root.AppendChild(subrootNode);
            XmlNode subsubrootNode = xmlDoc.CreateNode(XmlNodeType.Element, subsubrootName, null);
            CreateNode(xmlDoc, subsubrootNode, ElementName, "0");

            subrootNode.AppendChild(subsubrootNode);

            try
            {
                xmlDoc.Save(xmlFileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates an element with the given text and appends it as the last child of parentNode.
        /// </summary>
        private static void CreateNode(XmlDocument xmlDoc, XmlNode parentNode, string name, string value)
        {
            XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, name, null);
            node.InnerText = value;
            parentNode.AppendChild(node);
        }


        public static void WriteItemToXml(string xmlFileName,
            string rootName, string subrootName, string subsubrootName, string ElementName, string Value)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Splits on backslashes and rejoins every piece but the last, with no trailing
            // separator. Example: "C:\cfg\a.xml" splits into "C:", "cfg" and "a.xml"; i=0 gives
            // "C:\", i=1 appends "cfg", so folderName is "C:\cfg". A bare "a.xml" leaves
            // folderName empty and no directory is created.
            string[] split = Regex.Split(xmlFileName, @"\\", RegexOptions.IgnoreCase);
            string folderName = "";
            for (int i = 0; i < split.Length - 1; i++)
            {
                if (i == split.Length - 2)
                    folderName += split[i];
                else
                    folderName = folderName + split[i] + @"\";
            }
            if (folderName != "" && !Directory.Exists(folderName))
                Directory.CreateDirectory(folderName);
            // The skeleton uses the same names as this call, so the lookups below find the root,
            // and the new leaf starts as "0" before being overwritten.
            if (!File.Exists(xmlFileName))
            {
                CreateNewXmlFile(xmlFileName, rootName, subrootName, subsubrootName, ElementName);
            }

            xmlDoc.Load(xmlFileName);

            // The names are used as XPath steps, so each lookup returns the first child element
            // with that name.
            XmlNode root = xmlDoc.SelectSingleNode(rootName);
            XmlNode sroot = root.SelectSingleNode(subrootName);

            if (sroot == null)
            {
                sroot = xmlDoc.CreateElement(subrootName);
                XmlNode ssroot = xmlDoc.CreateElement(subsubrootName);
                // With an empty Value a new branch gets only the sub-subroot and no leaf.
                if (Value != "")
                {
                    XmlElement ele = xmlDoc.CreateElement(ElementName);
                    ele.InnerText = Value;
                    ssroot.AppendChild(ele);
                }
                sroot.AppendChild(ssroot);
                root.AppendChild(sroot);

                xmlDoc.Save(xmlFileName);
            }
            else
            {
                XmlNode ssroot = sroot.SelectSingleNode(subsubrootName);
                if (ssroot == null)
                {
                    ssroot = xmlDoc.CreateElement(subsubrootName);

                    if (Value != "")
                    {
                        XmlElement ele = xmlDoc.CreateElement(ElementName);
                        ele.InnerText = Value;
                        ssroot.AppendChild(ele);
                    }
                    sroot.AppendChild(ssroot);
                    // AppendChild on a node already in the tree moves it, so the existing subroot
                    // ends up as the last child of root.
                    root.AppendChild(sroot);

                    xmlDoc.Save(xmlFileName);
                }
                else
                {
                    // An existing leaf has its text replaced, so an empty Value clears it. The
                    // appends below move the leaf, sub-subroot and subroot to the last place among
                    // their siblings.
                    XmlNode element = ssroot.SelectSingleNode(ElementName);
                    if (element == null)
                        element = xmlDoc.CreateElement(ElementName);
                    element.InnerText = Value;
                    ssroot.AppendChild(element);
                    sroot.AppendChild(ssroot);
                    root.AppendChild(sroot);

                    xmlDoc.Save(xmlFileName);
                }
            }
        }

        public static string ReadItemFromXml(string xmlFileName,
            string rootName, string subrootName, string subsubrootName, string ElementName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            string[] split = Regex.Split(xmlFileName, @"\\", RegexOptions.IgnoreCase);
            string folderName = "";
            for (int i = 0; i < split.Length - 1; i++)
            {
                if (i == split.Length - 2)
                    folderName += split[i];
                else
                    folderName = folderName + split[i] + @"\";
            }
            if (folderName != "" && !Directory.Exists(folderName))
                Directory.CreateDirectory(folderName);
            // Reading a file that does not exist yet creates it, so that first read returns "0".
            if (!File.Exists(xmlFileName))
            {
                CreateNewXmlFile(xmlFileName, rootName, subrootName, subsubrootName, ElementName);
            }

            xmlDoc.Load(xmlFileName);
            XmlNode root = xmlDoc.SelectSingleNode(rootName);
            XmlNode sroot = root.SelectSingleNode(subrootName);
            if (sroot != null)
            {
                XmlNode ssroot = sroot.SelectSingleNode(subsubrootName);
                XmlElement el = ssroot == null ? null : (XmlElement)ssroot.SelectSingleNode(ElementName);
                if (el != null)
                {
                    return el.InnerText;
                }
                else
                {
                    // A missing leaf or sub-subroot is stored as "NULL". Later reads then return
                    // the text "NULL" instead of an empty string.
                    WriteItemToXml(xmlFileName, rootName, subrootName, subsubrootName, ElementName, "NULL");
                    return "";
                }
            }
            else
            {
                WriteItemToXml(xmlFileName, rootName, subrootName, subsubrootName, ElementName, "NULL");
                return "";
            }
        }
    }

}
