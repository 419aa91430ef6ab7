/*
 * Reads and writes values in XML configuration files, finding each one by a chain of element names
 * that runs from the document element down, with overloads for one to four levels. Each write and
 * delete loads the whole file into a fresh XmlDocument, edits it in memory and saves it back, so
 * no state is kept between calls. The three-level WriteItemToXml and ReadItemFromXml first create
 * the directory and, through the five-argument CreateNewXmlFile, a default file; the other
 * file-based methods need the file to exist already. Overloads taking an XmlNode work on a tree
 * the caller already holds and never touch the disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml.Linq;

namespace DrariRia
{
    /// <summary>
    /// Each name passed in is used as an XPath expression relative to the node above it.
    /// SelectSingleNode returns the first match, so when siblings share a name only the first one
    /// is read, changed or removed.
    /// </summary>
    public class CXmlOperater
    {
        /// <summary>
        /// 创建一个含参数有测试conf的基础conf文件
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        public static void CreateNewXmlFile(string xmlFileName)
        {

            // Builds a fixed skeleton: RootNode holds NodeNum with an empty Num, plus Node0 with
            // empty NodeName and NodeData. Passing an empty string as the standalone value leaves
            // that attribute out of the declaration.
            XmlDocument xmldoc = new XmlDocument();
            XmlNode node = xmldoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xmldoc.AppendChild(node);
            XmlNode root = xmldoc.CreateElement("RootNode");
            xmldoc.AppendChild(root);
            XmlNode noderoot = xmldoc.CreateNode(XmlNodeType.Element, "NodeNum", null);
            CreateNode(xmldoc, noderoot, "Num", "");
            root.AppendChild(noderoot);

            XmlNode node0 = xmldoc.CreateNode(XmlNodeType.Element, "Node0", null);
            CreateNode(xmldoc, node0, "NodeName", "");
            CreateNode(xmldoc, node0, "NodeData", "");
            root.AppendChild(node0);




            // Save overwrites any file already at the path. A failure is printed to the console
            // and then rethrown, so callers still receive the exception.
            try
            {
                xmldoc.Save(xmlFileName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }

        }

        /// <summary>
        ///创建一个含参数基础conf文件
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        public static void CreateNewXmlFile(string xmlFileName, string rootName, string subrootName, string subsubrootName, string ElementName)
        {

            // Produces the chain rootName > subrootName > subsubrootName > ElementName, with "0"
            // as the element's text. This is the default file that the three-level WriteItemToXml
            // and ReadItemFromXml save when the path is missing, so a first read from a new file
            // returns "0".
            XmlDocument xmldoc = new XmlDocument();
            XmlNode node = xmldoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xmldoc.AppendChild(node);
            XmlNode root = xmldoc.CreateElement(rootName);
            xmldoc.AppendChild(root);
            XmlNode nodesubroot = xmldoc.CreateNode(XmlNodeType.Element, subrootName, null);
            root.AppendChild(nodesubroot);

            XmlNode nodesubsubroot = xmldoc.CreateNode(XmlNodeType.Element, subsubrootName, null);
            CreateNode(xmldoc, nodesubsubroot, ElementName, "0");
            nodesubroot.AppendChild(nodesubsubroot);

            try
            {
                xmldoc.Save(xmlFileName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }



        //创建节点
        private static void CreateNode(XmlDocument xmlDoc, XmlNode parentNode, string name, string value)
        {
            // Creates an element with no namespace, sets its text and appends it as the last child
            // of parentNode. An empty value leaves the element without text.
            XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, name, null);
            node.InnerText = value;
            parentNode.AppendChild(node);
        }

        /// <summary>
        /// 写入一级元素
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">Root节点</param>
        /// <param name="ElementName">元素名</param>
        /// <param name="Value">值</param>
        public static void WriteItemToXml(string xmlFileName, string rootName, string ElementName, string Value)
        {



            // rootName is matched from the document node, so it must equal the document element's
            // name. Otherwise rootNode is null and the next line throws NullReferenceException.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点
            XmlElement rootItem = (XmlElement)rootNode.SelectSingleNode(ElementName);//准备读取的元素
            // There are four cases. An existing element with a value gets its text replaced, and
            // an existing element with an empty value is removed. A missing element with a value
            // is appended, and a missing element with an empty value changes nothing, although the
            // file is still rewritten below.
            if (rootItem != null && Value != "")
                rootItem.InnerText = Value;
            else if (rootItem != null && Value == "")
                rootNode.RemoveChild(rootNode.SelectSingleNode(ElementName));
            else if (rootItem == null && Value != "")
            {
                XmlElement newItem = xmlDoc.CreateElement(ElementName);
                newItem.InnerText = Value;
                rootNode.AppendChild(newItem);
            }
            xmlDoc.Save(xmlFileName);

        }

        /// <summary>
        /// 写入二级元素
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">Root节点</param>
        /// <param name="subrootName">Subroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <param name="Value">值</param>
        public static void WriteItemToXml(string xmlFileName, string rootName, string subrootName, string ElementName, string Value)
        {



            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            // The root must exist, but a missing subroot is created further down instead of
            // failing.
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点


            XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);
            if (subrootNode != null)
            {
                XmlElement rootItem = (XmlElement)subrootNode.SelectSingleNode(ElementName);//准备读取的元素
                // Follows the same four-way rule as the one-level overload: replace, remove on an
                // empty value, append when missing, or leave untouched when missing and empty.
                if (rootItem != null && Value != "")
                    rootItem.InnerText = Value;
                else if (rootItem != null && Value == "")
                    subrootNode.RemoveChild(subrootNode.SelectSingleNode(ElementName));
                else if (rootItem == null && Value != "")
                {
                    XmlElement newItem = xmlDoc.CreateElement(ElementName);
                    newItem.InnerText = Value;
                    subrootNode.AppendChild(newItem);
                }

                xmlDoc.Save(xmlFileName);
            }

            /*不存在subrootName节点*/
            else
            {
                //创建节点
                subrootNode = xmlDoc.CreateElement(subrootName);

                // With an empty value the new subroot is still added, just left empty. For
                // example, Value "" on a file without subrootName saves an empty subrootName
                // element.
                if (Value != "")
                {
                    XmlElement newItem = xmlDoc.CreateElement(ElementName);
                    newItem.InnerText = Value;
                    subrootNode.AppendChild(newItem);
                }
                // The new subroot goes after all existing children of the root.
                rootNode.AppendChild(subrootNode);
                xmlDoc.Save(xmlFileName);
            }

        }

        public static void WriteItemToXml(string xmlFileName, string rootName, string subrootName, string subsubrootName, string ElementName, string Value)
        {



            XmlDocument xmlDoc = new XmlDocument();
            // The pattern is a regex-escaped backslash, so the path is split on each single
            // backslash and every part except the last is rejoined. For example, C:\conf\a.xml
            // gives C:\conf. A path with no backslash yields one part, so the loop never runs and
            // nothing is created; forward slashes are not treated as separators.
            string[] pathParts = Regex.Split(xmlFileName, "\\\\", RegexOptions.IgnoreCase);
            string directory = "";
            for (int i = 0; i < pathParts.Length - 1; i++)
            {
                if (i == pathParts.Length - 2)//最后
                    directory += pathParts[i];
                else directory += (pathParts[i] + "\\");
            }
            // Directory.CreateDirectory also creates any missing parent folders along the way.
            if (directory != "" && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // A missing file is replaced by the default skeleton, which already holds ElementName
            // set to "0". The load below then finds the full path, and its last branch overwrites
            // "0" with Value.
            if (!File.Exists(xmlFileName))
            {
                CreateNewXmlFile(xmlFileName, rootName, subrootName, subsubrootName, ElementName);
            }

            xmlDoc.Load(xmlFileName);
            // If the file exists with a different document element, rootNode is null and the next
            // line throws NullReferenceException.
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点
            XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);
            //判断空 

            if (subrootNode == null)
            {
                // For a missing subroot, the chain subroot > subsubroot is built in memory and
                // appended as the root's last child. ElementName is added only when Value is
                // non-empty.
                subrootNode = xmlDoc.CreateElement(subrootName);
                XmlNode subsubrootNode = xmlDoc.CreateElement(subsubrootName);
                if (Value != "")
                {
                    XmlElement newItem = xmlDoc.CreateElement(ElementName);
                    newItem.InnerText = Value;
                    subsubrootNode.AppendChild(newItem);
                }
                subrootNode.AppendChild(subsubrootNode);
                rootNode.AppendChild(subrootNode);
                xmlDoc.Save(xmlFileName);
            }
            else
            {
                // The subroot exists, so the code looks for the third level beneath it.
                XmlNode subsubrootNode = subrootNode.SelectSingleNode(subsubrootName);
                if (subsubrootNode == null)
                {
                    // For a missing third level, it is created and filled the same way.
                    // ElementName is again added only for a non-empty Value.
                    subsubrootNode = xmlDoc.CreateElement(subsubrootName);

                    if (Value != "")
                    {
                        XmlElement newItem = xmlDoc.CreateElement(ElementName);
                        newItem.InnerText = Value;
                        subsubrootNode.AppendChild(newItem);
                    }
                    subrootNode.AppendChild(subsubrootNode);
                    // subrootNode is already in the tree, and AppendChild on an attached node
                    // removes it and adds it again as the last child. This moves the subroot after
                    // its siblings before saving.
                    rootNode.AppendChild(subrootNode);
                    xmlDoc.Save(xmlFileName);
                }
                else
                {
                    // When the full path exists, the element is reused or created and its text set
                    // to Value even if Value is empty. An empty value here clears the text rather
                    // than removing the element as the one- and two-level writers do.
                    XmlNode rootItem = subsubrootNode.SelectSingleNode(ElementName);//准备读取的元素
                    if (rootItem == null)
                        rootItem = xmlDoc.CreateElement(ElementName);
                    rootItem.InnerText = Value;
                    // Each AppendChild attaches a new element or, for a node already present,
                    // moves it to the last position under its parent.
                    subsubrootNode.AppendChild(rootItem);
                    subrootNode.AppendChild(subsubrootNode);
                    rootNode.AppendChild(subrootNode);
                    xmlDoc.Save(xmlFileName);
                }
            }

        }



        /// <summary>
        /// 写入四级元素
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">Root节点</param>
        /// <param name="subrootName">Subroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <param name="Value">值</param>
        public static void WriteItemToXml(string xmlFileName, string rootName, string subrootName, string subsubrootName, string subsubsubrootName, string ElementName, string Value)
        {
            // This overload creates neither the directory nor the file, so Load throws if
            // xmlFileName does not exist. The root must also match the document element.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点



            // The first missing level decides which branch runs, and every level below it is
            // created. In the branches that create levels, ElementName is added only for a
            // non-empty Value.
            XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);
            //判断空 

            if (subrootNode == null)
            {
                // The whole chain subroot > subsubroot > subsubsubroot is new, so it is assembled
                // first and attached to the root in one step.
                subrootNode = xmlDoc.CreateElement(subrootName);
                XmlNode subsubrootNode = xmlDoc.CreateElement(subsubrootName);
                XmlNode subsubsubrootNode = xmlDoc.CreateElement(subsubsubrootName);

                if (Value != "")
                {
                    XmlElement newItem = xmlDoc.CreateElement(ElementName);
                    newItem.InnerText = Value;
                    subsubsubrootNode.AppendChild(newItem);
                }
                subsubrootNode.AppendChild(subsubsubrootNode);

                subrootNode.AppendChild(subsubrootNode);
                rootNode.AppendChild(subrootNode);
                xmlDoc.Save(xmlFileName);
            }
            else
            {
                XmlNode subsubrootNode = subrootNode.SelectSingleNode(subsubrootName);
                if (subsubrootNode == null)
                {
                    // The subroot exists but the third level does not; the new third and fourth
                    // levels are attached beneath the existing subroot.
                    subsubrootNode = xmlDoc.CreateElement(subsubrootName);
                    XmlNode subsubsubrootNode = xmlDoc.CreateElement(subsubsubrootName);
                    if (Value != "")
                    {
                        //操作XML
                        XmlElement newItem = xmlDoc.CreateElement(ElementName);
                        newItem.InnerText = Value;
                        subsubsubrootNode.AppendChild(newItem);
                    }
                    subsubrootNode.AppendChild(subsubsubrootNode);
                    subrootNode.AppendChild(subsubrootNode);
                    rootNode.AppendChild(subrootNode);
                    xmlDoc.Save(xmlFileName);
                }
                else
                {
                    XmlNode subsubsubrootNode = subsubrootNode.SelectSingleNode(subsubsubrootName);

                    if (subsubsubrootNode == null)
                    {
                        // Only the fourth level is missing, so it goes under the existing third
                        // level. The calls that append the ancestors again move each of them to
                        // the end of its parent.
                        subsubsubrootNode = xmlDoc.CreateElement(subsubsubrootName);

                        if (Value != "")
                        {
                            //操作XML
                            XmlElement newItem = xmlDoc.CreateElement(ElementName);
                            newItem.InnerText = Value;
                            subsubsubrootNode.AppendChild(newItem);
                        }
                        subsubrootNode.AppendChild(subsubsubrootNode);
                        subrootNode.AppendChild(subsubrootNode);
                        rootNode.AppendChild(subrootNode);
                        xmlDoc.Save(xmlFileName);
                    }
                    else
                    {
                        // When the full path exists, the element is reused or created and its text
                        // set, including to an empty string.
                        XmlNode rootItem = subsubsubrootNode.SelectSingleNode(ElementName);//准备读取的元素
                        if (rootItem == null)
                            rootItem = xmlDoc.CreateElement(ElementName);



                        //操作XML

                        rootItem.InnerText = Value;
                        subsubsubrootNode.AppendChild(rootItem);
                        subsubrootNode.AppendChild(subsubsubrootNode);
                        subrootNode.AppendChild(subsubrootNode);
                        rootNode.AppendChild(subrootNode);
                        xmlDoc.Save(xmlFileName);
                    }


                }
            }
        }





        /// <summary>
        /// 添加一级3个子元素数组
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">Root节点</param>
        /// <param name="ChildElementName">子元素名</param>
        /// <param name="ChildAttributeName">子元素属性名字符串数组</param>
        /// <param name="ChildAttributeValue">子元素属性值字符串数组</param>
        /// <param name="GrandchildAttributeName">子元素的子元素名字符串数组</param>
        /// <param name="GrandchildInnerText">子元素的子元素属性名字符串数组</param>
        public static void WriteArrayToXml(string xmlFileName, string rootName, string ChildElementName, string[] ChildAttributeName, string[] ChildAttributeValue, string[] GrandchildAttributeName, string[] GrandchildInnerText)
        {

            // The file must exist and rootName must match its document element.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);
            // Reuses the first existing ChildElementName under the root, or creates a detached one
            // that is attached at the end below.
            XmlElement child = (XmlElement)rootNode.SelectSingleNode(ChildElementName);
            if (child == null)//不存在就添加一个子元素
            {
                child = xmlDoc.CreateElement(ChildElementName);
            }
            // Attributes are set only when both arrays have the same non-zero length. For example,
            // names {a, b} with values {1} set nothing. An attribute that already exists with the
            // same name is overwritten, and a null array makes .Length throw.
            if (ChildAttributeName.Length != 0 && ChildAttributeName.Length == ChildAttributeValue.Length)
            {
                for (int i = 0; i < ChildAttributeName.Length; i++)
                {
                    child.SetAttribute(ChildAttributeName[i], ChildAttributeValue[i]);
                }
            }

            // Grandchildren are always created as new elements, pairing name i with text i, so
            // calling again with the same names adds a second set instead of updating the first.
            // The same equal, non-zero length check applies.
            if (GrandchildAttributeName.Length != 0 && GrandchildAttributeName.Length == GrandchildInnerText.Length)
            {
                for (int i = 0; i < GrandchildAttributeName.Length; i++)
                {
                    XmlElement grandchild = xmlDoc.CreateElement(GrandchildAttributeName[i]);
                    grandchild.InnerText = GrandchildInnerText[i];
                    child.AppendChild(grandchild);
                }

            }
            //child
            rootNode.AppendChild(child);
            // The AppendChild just above attaches a new child, or moves an existing one to the
            // root's last position, before the whole document is written back.
            xmlDoc.Save(xmlFileName);
        }
        /// <summary>
        /// 添加二级3个子元素数组
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">Root节点</param>
        /// <param name="subrootName">Subroot节点</param>
        /// <param name="ChildElementName">子元素名</param>
        /// <param name="ChildAttributeName">子元素属性名字符串数组</param>
        /// <param name="ChildAttributeValue">子元素属性值字符串数组</param>
        /// <param name="GrandchildAttributeName">子元素的子元素名字符串数组</param>
        /// <param name="GrandchildInnerText">子元素的子元素属性名字符串数组</param>
        public static void WriteArrayToXml(string xmlFileName, string rootName, string subrootName, string ChildElementName, string[] ChildAttributeName, string[] ChildAttributeValue, string[] GrandchildAttributeName, string[] GrandchildInnerText)
        {

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);
            //subrootNode
            XmlNode subrootNode;
            // A missing subroot or child is created and attached at once, so existing nodes keep
            // their position, and a found one is reused as the first match. The root itself must
            // exist.
            if (rootNode.SelectSingleNode(subrootName) == null)
            {
                subrootNode = xmlDoc.CreateElement(subrootName);
                rootNode.AppendChild(subrootNode);
            }
            else
                subrootNode = rootNode.SelectSingleNode(subrootName);
            XmlElement child;
            if (subrootNode.SelectSingleNode(ChildElementName) == null)
            {
                child = xmlDoc.CreateElement(ChildElementName);
                subrootNode.AppendChild(child);
            }
            else
                child = (XmlElement)subrootNode.SelectSingleNode(ChildElementName);

            // Attribute and grandchild handling match the one-level overload: equal non-zero
            // lengths are required, attributes are overwritten, and grandchildren are always
            // appended anew.
            if (ChildAttributeName.Length != 0 && ChildAttributeName.Length == ChildAttributeValue.Length)
            {
                for (int i = 0; i < ChildAttributeName.Length; i++)
                {
                    child.SetAttribute(ChildAttributeName[i], ChildAttributeValue[i]);
                }
            }

            if (GrandchildAttributeName.Length != 0 && GrandchildAttributeName.Length == GrandchildInnerText.Length)
            {
                for (int i = 0; i < GrandchildAttributeName.Length; i++)
                {
                    XmlElement grandchild = xmlDoc.CreateElement(GrandchildAttributeName[i]);
                    grandchild.InnerText = GrandchildInnerText[i];
                    child.AppendChild(grandchild);
                }

            }

            xmlDoc.Save(xmlFileName);
        }
        /// <summary>
        ///  添加三级3个子元素数组
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">Root节点</param>
        /// <param name="subrootName">Subroot节点</param>
        /// <param name="subsubrootName">Subsubroot节点</param>
        /// <param name="ChildElementName">子元素名</param>
        /// <param name="ChildAttributeName">子元素属性名字符串数组</param>
        /// <param name="ChildAttributeValue">子元素属性值字符串数组</param>
        /// <param name="GrandchildAttributeName">子元素的子元素名字符串数组</param>
        /// <param name="GrandchildInnerText">子元素的子元素属性名字符串数组</param>
        public static void WriteArrayToXml(string xmlFileName, string rootName, string subrootName, string subsubrootName, string ChildElementName, string[] ChildAttributeName, string[] ChildAttributeValue, string[] GrandchildAttributeName, string[] GrandchildInnerText)
        {

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);

            //root
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);

            //在指定节点添加
            XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);
            // subrootNode is never created here and must exist. The ?? operator falls back to a
            // new, detached subsubroot, and on the next statement to a new child, when
            // SelectSingleNode returns null.
            XmlElement subsubrootElement = (XmlElement)subrootNode.SelectSingleNode(subsubrootName) ?? xmlDoc.CreateElement(subsubrootName);
            //child

            XmlElement child = (XmlElement)subsubrootElement.SelectSingleNode(ChildElementName) ?? xmlDoc.CreateElement(ChildElementName);

            // Same pairing and length rules as the other array writers.
            if (ChildAttributeName.Length != 0 && ChildAttributeName.Length == ChildAttributeValue.Length)
            {
                for (int i = 0; i < ChildAttributeName.Length; i++)
                {
                    child.SetAttribute(ChildAttributeName[i], ChildAttributeValue[i]);
                }
            }

            if (GrandchildAttributeName.Length != 0 && GrandchildAttributeName.Length == GrandchildInnerText.Length)
            {
                for (int i = 0; i < GrandchildAttributeName.Length; i++)
                {
                    XmlElement grandchild = xmlDoc.CreateElement(GrandchildAttributeName[i]);
                    grandchild.InnerText = GrandchildInnerText[i];
                    child.AppendChild(grandchild);
                }

            }

            // Appending both nodes attaches anything new. An existing subsubroot or child is moved
            // to the end of its parent instead, so repeated calls reorder siblings.
            subsubrootElement.AppendChild(child);
            subrootNode.AppendChild(subsubrootElement);

            xmlDoc.Save(xmlFileName);
        }

        /// <summary>
        /// 删除一级子元素
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点</param>
        /// <param name="ChildElementName">子元素名</param>
        public static void DelXmlChild(string xmlFileName, string rootName, string ChildElementName)
        {
            // Every failure is swallowed, and in that case the file is not saved. This covers a
            // missing file, a missing root and a missing child, since RemoveChild then throws.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFileName);
                XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);
                XmlElement child = (XmlElement)rootNode.SelectSingleNode(ChildElementName);
                rootNode.RemoveChild(child);
                xmlDoc.Save(xmlFileName);
            }
            catch { }
        }

        /// <summary>
        /// 删除二级子元素
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点</param>
        /// <param name="subrootName">subroot节点</param>
        /// <param name="ChildElementName">子元素名</param>
        public static void DelXmlChild(string xmlFileName, string rootName, string subrootName, string ChildElementName)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFileName);
                XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);
                XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);
                XmlElement child = (XmlElement)subrootNode.SelectSingleNode(ChildElementName);
                subrootNode.RemoveChild(child);
                // subrootNode is already under the root, so appending it again moves it to the
                // root's last position before saving.
                rootNode.AppendChild(subrootNode);
                xmlDoc.Save(xmlFileName);
            }
            catch { }
        }

        /// <summary>
        /// 删除三级子元素
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点</param>
        /// <param name="subrootName">subroot节点</param>
        /// <param name="subsubrootName">subsubroot节点</param>
        /// <param name="ChildElementName">子元素名</param>
        public static void DelXmlChild(string xmlFileName, string rootName, string subrootName, string subsubrootName, string ChildElementName)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFileName);
                XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);
                XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);
                XmlNode subsubrootNode = subrootNode.SelectSingleNode(subsubrootName);
                XmlElement child = (XmlElement)subsubrootNode.SelectSingleNode(ChildElementName);
                subsubrootNode.RemoveChild(child);
                // Appending the already attached subsubroot and subroot again moves each one to
                // the end of its parent.
                subrootNode.AppendChild(subsubrootNode);
                rootNode.AppendChild(subrootNode);
                xmlDoc.Save(xmlFileName);
            }
            catch { }
        }


        /// <summary>
        /// 读取一级节点数据
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点</param>
        /// <param name="ElementName">元素名</param>
        /// <returns>读取数据值</returns>
        public static string ReadItemFromXml(string xmlFileName, string rootName, string ElementName)
        {
            // Any exception becomes an empty string: a missing file, malformed XML, a root name
            // that does not match, or a match that is not an element. So "" cannot tell a missing
            // element apart from one with empty text.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFileName);
                XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点
                XmlElement rootItem = (XmlElement)rootNode.SelectSingleNode(ElementName);//准备读取的元素
                if (rootItem != null)
                    return rootItem.InnerText;
                else return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 读取二级节点数据
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点</param>
        /// <param name="subrootName">subroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <returns>读取数据值</returns>
        public static string ReadItemFromXml(string xmlFileName, string rootName, string subrootName, string ElementName)
        {
            // There is no try here, so Load throws for a missing or malformed file. After loading,
            // each missing level returns "" through the null checks.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);

            if (xmlDoc.SelectSingleNode(rootName) == null)
            {
                return "";
            }
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点
            if (rootNode.SelectSingleNode(subrootName) == null)
            {
                return "";
            }
            XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);
            if (subrootNode.SelectSingleNode(ElementName) == null)
            {
                return "";
            }

            XmlElement rootItem = (XmlElement)subrootNode.SelectSingleNode(ElementName);//准备读取的元素
            if (rootItem != null)
                return rootItem.InnerText;

            else return "";
        }

        /// <summary>
        /// 读取三级节点数据
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点</param>
        /// <param name="subrootName">subroot节点</param>
        /// <param name="subsubrootName">subsubroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <returns>读取数据值</returns>
        public static string ReadItemFromXml(string xmlFileName, string rootName, string subrootName, string subsubrootName, string ElementName)
        {
            //判断conf文件是否存在，不存在创建-------
            XmlDocument xmlDoc = new XmlDocument();
            // Reading can write to disk: the directory is created and, if the file is missing, the
            // default skeleton is saved. For example, reading R, S, T, E from a missing cfg\x.xml
            // creates cfg, writes R > S > T > E with text "0", and returns "0" rather than "".
            string[] pathParts = Regex.Split(xmlFileName, "\\\\", RegexOptions.IgnoreCase);
            string directory = "";
            for (int i = 0; i < pathParts.Length - 1; i++)
            {
                if (i == pathParts.Length - 2)//最后
                    directory += pathParts[i];
                else directory += (pathParts[i] + "\\");
            }
            if (directory != "" && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            if (!File.Exists(xmlFileName))
            {
                CreateNewXmlFile(xmlFileName, rootName, subrootName, subsubrootName, ElementName);
            }
            //-------------
            xmlDoc.Load(xmlFileName);
            // rootName must match the document element or the next line throws. A missing subroot,
            // third level or element gives "".
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点
            XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);

            //子节点下寻找
            if (subrootNode != null)
            {
                XmlNode subsubrootNode = subrootNode.SelectSingleNode(subsubrootName);
                XmlElement rootItem = subsubrootNode == null ? null : (XmlElement)subsubrootNode.SelectSingleNode(ElementName);//准备读取的元素
                if (rootItem != null)
                    return rootItem.InnerText;

                else return "";
            }
            //读取失败
            else return "";
        }

        /// <summary>
        /// 读取二级节点数据
        /// </summary>
        /// <param name="root">root节点</param>
        /// <param name="ElementName">元素名</param>
        /// <returns>读取数据值</returns>
        public static string ReadItemFromXml(XmlNode root, string ElementName)
        {

            // Works on a node the caller already holds, so nothing is loaded or saved. ElementName
            // may be absent, which gives "".
            XmlElement rootItem = (XmlElement)root.SelectSingleNode(ElementName);//准备读取的元素
            if (rootItem != null)
                return rootItem.InnerText;

            else return "";
        }

        /// <summary>
        /// 读取三级节点数据
        /// </summary>
        /// <param name="root">root节点</param>
        /// <param name="subrootName">subroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <returns>读取数据值</returns>
        public static string ReadItemFromXml(XmlNode root, string subrootName, string ElementName)
        {
            // subrootName must exist under root, or subroot is null and the next line throws. Only
            // the final element may be missing, giving "".
            XmlNode subroot = root.SelectSingleNode(subrootName);
            XmlElement rootItem = (XmlElement)subroot.SelectSingleNode(ElementName);//准备读取的元素
            if (rootItem != null)
                return rootItem.InnerText;

            else return "";
        }

        /// <summary>
        /// 读取四级节点数据
        /// </summary>
        /// <param name="root">root节点</param>
        /// <param name="subrootName">Subroot节点</param>
        /// <param name="subsubrootName">Subsubroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <returns>读取数据值</returns>
        public static string ReadItemFromXml(XmlNode root, string subrootName, string subsubrootName, string ElementName)
        {
            // Both intermediate levels must exist; only ElementName may be absent.
            XmlNode subroot = root.SelectSingleNode(subrootName);
            XmlNode subsubroot = subroot.SelectSingleNode(subsubrootName);
            XmlElement rootItem = (XmlElement)subsubroot.SelectSingleNode(ElementName);//准备读取的元素
            if (rootItem != null)
                return rootItem.InnerText;

            else return "";
        }

        /// <summary>
        /// 读取数据数组
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点名</param>
        /// <param name="ChildElementName">子元素名</param>
        /// <param name="ChildAttributeName">子元素属性名</param>
        /// <param name="ChildAttributeValue">子元素属性值</param>
        /// <returns>XmlNode</returns>
        public static XmlNode ReadArrayFromXml(string xmlFileName, string rootName, string ChildElementName, string ChildAttributeName, string ChildAttributeValue)
        {


            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            // ChildElementName must exist under the root. Its element children are scanned in
            // document order, because "*" selects elements and skips text and comments.
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);
            XmlElement child = (XmlElement)rootNode.SelectSingleNode(ChildElementName);
            foreach (XmlElement xe in child.SelectNodes("*"))
            {
                // GetAttribute returns "" for an absent attribute, so passing "" as
                // ChildAttributeValue matches the first child that lacks the attribute.
                if (xe.GetAttribute(ChildAttributeName) == ChildAttributeValue)
                {

                    // The returned element belongs to the in-memory document loaded here, so this
                    // method does not save changes made to it.
                    return xe;
                }
            }
            // When nothing matches, the exception message names the file, the first child inside
            // ChildElementName (nothing when it has none), and the attribute pair that was
            // searched for.
            throw new Exception(string.Format("读取{0}文件异常，在{1}中无{2}={3}", xmlFileName, child.FirstChild?.Name, ChildAttributeName, ChildAttributeValue));
        }


        /// <summary>
        /// 读取数据数组
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点名</param>
        /// <param name="ChildAttributeName">子元素属性名</param>
        /// <param name="ChildAttributeValue">子元素属性值</param>
        public static void ReadArrayFromXml(string xmlFileName, string rootName, string[] ChildAttributeName, out string[] ChildAttributeValue)
        {
            // The output has one slot per requested name, in the same order. The attributes are
            // read from the document element itself, and a missing attribute yields "".
            string[] mreadAttri = new string[ChildAttributeName.Length];
            //读取Item
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);
            XmlElement child = (XmlElement)rootNode;
            for (int i = 0; i < ChildAttributeName.Length; i++)
            {

                mreadAttri[i] = child.GetAttribute(ChildAttributeName[i]);

            }
            ChildAttributeValue = mreadAttri;
        }

        /// <summary>
        /// 读取二级元素
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点名</param>
        /// <param name="ChildElementName">子元素名</param>
        /// <param name="ChildAttributeName">子元素属性名</param>
        /// <param name="ChildAttributeValue">子元素属性值</param>
        /// <param name="GrandchildInnerText">子元素的子元素属性值</param>
        public static void ReadArrayFromXml(string xmlFileName, string rootName, string ChildElementName, string[] ChildAttributeName, out string[] ChildAttributeValue, out string[] GrandchildInnerText)
        {
            // Attribute values come back index-aligned with ChildAttributeName. Each missing
            // attribute gives "", and ChildElementName must exist.
            string[] mreadAttri = new string[ChildAttributeName.Length];
            List<string> mreadInnerText = new List<string>();
            //读取Item
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);
            XmlElement child = (XmlElement)rootNode.SelectSingleNode(ChildElementName);
            for (int i = 0; i < ChildAttributeName.Length; i++)
            {
                mreadAttri[i] = child.GetAttribute(ChildAttributeName[i]);

            }
            // ChildNodes holds text, comment and other nodes as well as elements, and each one's
            // InnerText is added in document order. For example, a child holding x followed by an
            // element a with text 1 yields {"x", "1"}, and deeper content is flattened into one
            // string per direct child.
            XmlNodeList grandchild = child.ChildNodes;//获取所有子节点
            foreach (XmlNode xn in grandchild)
                mreadInnerText.Add(xn.InnerText);

            // Copies the collected texts into an array of the same length and order.
            string[] mreadText = new string[mreadInnerText.Count()];
            for (int i = 0; i < mreadInnerText.Count(); i++)
                mreadText[i] = mreadInnerText[i];



            ChildAttributeValue = mreadAttri;
            GrandchildInnerText = mreadText;
        }


        /// <summary>
        /// 读取三级元素
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点名</param>
        /// <param name="subrootName">Subroot节点名</param>
        /// <param name="ChildElementName">子元素名</param>
        /// <param name="ChildAttributeName">子元素属性名</param>
        /// <param name="ChildAttributeValue">子元素属性值</param>
        /// <param name="GrandchildInnerText">子元素的子元素属性值</param>
        public static void ReadArrayFromXml(string xmlFileName, string rootName, string subrootName, string ChildElementName, string[] ChildAttributeName, out string[] ChildAttributeValue, out string[] GrandchildInnerText)
        {
            // Works like the two-level read with one more level. subrootName and ChildElementName
            // must both exist, or the following call throws NullReferenceException.
            string[] mreadAttri = new string[ChildAttributeName.Length];
            List<string> mreadInnerText = new List<string>();
            //读取Item
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);

            XmlNode subroot = rootNode.SelectSingleNode(subrootName);
            XmlElement child = (XmlElement)subroot.SelectSingleNode(ChildElementName);
            for (int i = 0; i < ChildAttributeName.Length; i++)
            {
                mreadAttri[i] = child.GetAttribute(ChildAttributeName[i]);
            }
            XmlNodeList grandchild = child.ChildNodes;//获取所有子节点
            foreach (XmlNode xn in grandchild)
                mreadInnerText.Add(xn.InnerText);

            string[] mreadText = new string[mreadInnerText.Count()];
            for (int i = 0; i < mreadInnerText.Count(); i++)
                mreadText[i] = mreadInnerText[i];



            ChildAttributeValue = mreadAttri;
            GrandchildInnerText = mreadText;
        }
        /// <summary>
        /// 读取四级元素
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点名</param>
        /// <param name="subrootName">Subroot节点名</param>
        /// <param name="subsubrootName">Subsubroot节点名</param>
        /// <param name="ChildElementName">子元素名</param>
        /// <param name="ChildAttributeName">子元素属性名</param>
        /// <param name="ChildAttributeValue">子元素属性值</param>
        /// <param name="GrandchildInnerText">子元素的子元素属性值</param>
        public static void ReadArrayFromXml(string xmlFileName, string rootName, string subrootName, string subsubrootName, string ChildElementName, string[] ChildAttributeName, out string[] ChildAttributeValue, out string[] GrandchildInnerText)
        {
            // Works like the three-level read with a further level. Every level down to
            // ChildElementName must exist for the lookups to succeed.
            string[] mreadAttri = new string[ChildAttributeName.Length];
            List<string> mreadInnerText = new List<string>();
            //读取Item
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);

            XmlNode subroot = rootNode.SelectSingleNode(subrootName);
            XmlNode subsubroot = subroot.SelectSingleNode(subsubrootName);
            XmlElement child = (XmlElement)subsubroot.SelectSingleNode(ChildElementName);
            for (int i = 0; i < ChildAttributeName.Length; i++)
            {
                mreadAttri[i] = child.GetAttribute(ChildAttributeName[i]);
            }
            XmlNodeList grandchild = child.ChildNodes;//获取所有子节点
            foreach (XmlNode xn in grandchild)
                mreadInnerText.Add(xn.InnerText);

            string[] mreadText = new string[mreadInnerText.Count()];
            for (int i = 0; i < mreadInnerText.Count(); i++)
                mreadText[i] = mreadInnerText[i];



            ChildAttributeValue = mreadAttri;
            GrandchildInnerText = mreadText;
        }

        /// <summary>
        ///手动传入root节点读取子元素
        /// </summary>
        /// <param name="subroot">root节点</param>
        /// <param name="rootName">root节点名</param>
        /// <param name="ChildElementName">子元素名</param>
        /// <param name="ChildAttributeName">子元素属性名</param>
        /// <param name="ChildAttributeValue">子元素属性值</param>
        /// <param name="GrandchildInnerText">子元素的子元素属性值</param>
        public static void ReadArrayFromXml(XmlNode subroot, string rootName, string ChildElementName, string[] ChildAttributeName, out string[] ChildAttributeValue, out string[] GrandchildInnerText)
        {
            // In this node-based variant, rootName is looked up beneath the given node instead of
            // in a file. The rest runs like the file-based two-level read, and nothing is loaded
            // or saved.
            string[] mreadAttri = new string[ChildAttributeName.Length];
            List<string> mreadInnerText = new List<string>();
            //读取Item

            XmlNode rootNode = subroot.SelectSingleNode(rootName);
            XmlElement child = (XmlElement)rootNode.SelectSingleNode(ChildElementName);
            for (int i = 0; i < ChildAttributeName.Length; i++)
            {
                mreadAttri[i] = child.GetAttribute(ChildAttributeName[i]);

            }
            XmlNodeList grandchild = child.ChildNodes;//获取所有子节点
            foreach (XmlNode xn in grandchild)
                mreadInnerText.Add(xn.InnerText);

            string[] mreadText = new string[mreadInnerText.Count()];
            for (int i = 0; i < mreadInnerText.Count(); i++)
                mreadText[i] = mreadInnerText[i];



            ChildAttributeValue = mreadAttri;
            GrandchildInnerText = mreadText;
        }

        /// <summary>
        /// 读取一级属性
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点</param>
        /// <param name="ElementName">元素名</param>
        /// <param name="Attribute">属性</param>
        /// <returns>读取数据值</returns>
        public static string ReadAttributFromXml(string xmlFileName, string rootName, string ElementName, string Attribute)
        {
            // The indexer Attributes[Attribute] gives null for a missing attribute, and .Value
            // then throws. The catch turns that, and any load or lookup failure, into "".
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFileName);
                XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点
                XmlElement rootItem = (XmlElement)rootNode.SelectSingleNode(ElementName);//准备读取的元素
                if (rootItem != null)
                    return rootItem.Attributes[Attribute].Value;
                else return "";
            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// 读取二级属性
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点</param>
        /// <param name="subrootName">subroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <param name="Attribute">属性</param>
        /// <returns>读取数据值</returns>
        public static string ReadAttributFromXml(string xmlFileName, string rootName, string subrootName, string ElementName, string Attribute)
        {
            // There is no try here, so a missing file throws from Load. Missing levels return "",
            // and GetAttribute gives "" for an absent attribute, so "" also covers an attribute
            // that exists with an empty value.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            if (xmlDoc.SelectSingleNode(rootName) == null)
            {
                return "";
            }
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点
            if (rootNode.SelectSingleNode(subrootName) == null)
            {
                return "";
            }
            XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);
            if (subrootNode.SelectSingleNode(ElementName) == null)
            {
                return "";
            }

            XmlElement rootItem = (XmlElement)subrootNode.SelectSingleNode(ElementName);//准备读取的元素
            if (rootItem != null)
                return rootItem.GetAttribute(Attribute);

            else return "";
        }

        /// <summary>
        /// 读取三级属性
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="rootName">root节点</param>
        /// <param name="subrootName">subroot节点</param>
        /// <param name="subsubrootName">subsubroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <param name="Attribute">属性</param>
        /// <returns>读取数据值</returns>
        public static string ReadAttributFromXml(string xmlFileName, string rootName, string subrootName, string subsubrootName, string ElementName, string Attribute)
        {




            // Unlike the three-level ReadItemFromXml, this creates neither the directory nor the
            // file. rootNode must exist, while a missing subroot, third level, element or
            // attribute all give "".
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode rootNode = xmlDoc.SelectSingleNode(rootName);//root节点
            XmlNode subrootNode = rootNode.SelectSingleNode(subrootName);

            //子节点下寻找
            if (subrootNode != null)
            {
                XmlNode subsubrootNode = subrootNode.SelectSingleNode(subsubrootName);
                XmlElement rootItem = subsubrootNode == null ? null : (XmlElement)subsubrootNode.SelectSingleNode(ElementName);//准备读取的元素
                if (rootItem != null)
                    return rootItem.GetAttribute(Attribute);

                else return "";
            }
            //读取失败
            else return "";
        }

        /// <summary>
        /// 读取root的二级属性
        /// </summary>
        /// <param name="root">root节点</param>
        /// <param name="ElementName">元素名</param>
        /// <param name="Attribute">属性</param>
        /// <returns>读取数据值</returns>
        public static string ReadAttributFromXml(XmlNode root, string ElementName, string Attribute)
        {

            // A missing element gives "", and GetAttribute also gives "" for an absent attribute.
            XmlElement rootItem = (XmlElement)root.SelectSingleNode(ElementName);//准备读取的元素
            if (rootItem != null)
                return rootItem.GetAttribute(Attribute);

            else return "";
        }
        /// <summary>
        /// 读取root的三级属性
        /// </summary>
        /// <param name="root">root节点</param>
        /// <param name="subrootName">subroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <param name="Attribute">属性</param>
        /// <returns>读取数据值</returns>
        public static string ReadAttributFromXml(XmlNode root, string subrootName, string ElementName, string Attribute)
        {
            // subrootName must exist under root; otherwise the next line throws.
            XmlNode subroot = root.SelectSingleNode(subrootName);
            XmlElement rootItem = (XmlElement)subroot.SelectSingleNode(ElementName);//准备读取的元素
            if (rootItem != null)
                return rootItem.GetAttribute(Attribute);

            else return "";
        }


        /// <summary>
        /// 读取root的四级属性
        /// </summary>
        /// <param name="root">root节点</param>
        /// <param name="subrootName">Subroot节点</param>
        /// <param name="subsubrootName">Subsubroot节点</param>
        /// <param name="ElementName">元素名</param>
        /// <param name="Attribute">属性</param>
        /// <returns>读取数据值</returns>
        public static string ReadAttributFromXml(XmlNode root, string subrootName, string subsubrootName, string ElementName, string Attribute)
        {
            // Both subrootName and subsubrootName must exist; only the final element and attribute
            // may be missing.
            XmlNode subroot = root.SelectSingleNode(subrootName);
            XmlNode subsubroot = subroot.SelectSingleNode(subsubrootName);
            XmlElement rootItem = (XmlElement)subsubroot.SelectSingleNode(ElementName);//准备读取的元素
            if (rootItem != null)
                return rootItem.GetAttribute(Attribute);

            else return "";
        }
        /// <summary>
        /// 自通用函数写入
        /// </summary>
        /// <param name="xmlFileName">xml文件名目录</param>
        /// <param name="mrootName">注释及子元素名</param>
        /// <param name="MElementName">元素名</param>
        /// <param name="Value">值</param>
        public static void ZTWriteItemToXml(string xmlFileName, string mrootName, string MElementName, string Value)
        {
            // Loads with XmlDocument, then parses its OuterXml into an XDocument and edits and
            // saves that copy instead of xmlDoc.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XDocument document = XDocument.Parse(xmlDoc.OuterXml);
            // Appends to the document element a comment holding mrootName, followed by an
            // MElementName element that wraps an element named mrootName. The two adjacent strings
            // merge into one text node: mrootName "A", MElementName "B" and Value "1" append
            // <!--A--><B><A>B1</A></B>. Nothing is looked up first, so every call adds another
            // pair.
            document.Root.Add(new XComment(mrootName), new XElement(MElementName, new XElement(mrootName, MElementName, Value)));
            document.Save(xmlFileName);
        }

    }
}
