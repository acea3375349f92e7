/*
 * Wraps XmlDocument with a constructor that loads the file at once and helpers that select by
 * XPath. A missing or malformed file therefore throws from the constructor.
 */
using System.Xml;
namespace TelsaLin.Utils
{
    /// <summary>
    /// XML文档
    /// </summary>
    public class XmlFile : XmlDocument
    {
        private string _xmlFileName;
        /// <summary>
        /// xml文件名
        /// </summary>
        public string XmlFileName
        {
            set { _xmlFileName = value; }
            get { return _xmlFileName; }
        }

        public XmlFile(string sXmlFile)
        {
            XmlFileName = sXmlFile;
            this.Load(sXmlFile);
        }

        /// <summary>
        /// 找出指定节点
        /// </summary>
        /// <returns>XmlNode</returns>
        public XmlNode FindNode(string xPath)
        {
            return this.SelectSingleNode(xPath);
        }

        /// <summary>
        /// 取得节点列表
        /// </summary>
        public XmlNodeList GetNodeList(string xPath)
        {
            // Throws NullReferenceException when the XPath matches no node, unlike FindNode, which
            // returns null.
            return this.SelectSingleNode(xPath).ChildNodes;
        }

        /// <summary>
        /// 取得指定节点的值。
        /// </summary>
        public string GetNodeText(string xPath)
        {
            // Returns the joined text of the node and all its descendants; no match throws, as in
            // GetNodeList.
            return this.SelectSingleNode(xPath).InnerText;
        }

    }
}
