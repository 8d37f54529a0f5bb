using System;
using System.Xml;

namespace Xcam.Utils
{
    /// <summary>
    /// ObjectMetaInfo is an IParsable class that objects who have meta data to be
    /// displayed should create.
    /// </summary>
    internal class ObjectMetaInfo: IParsable, INamed
    {
        public string Name { get { return _name; } }

        private string _name;
        private double _value;
        
        public static string XmlNameStatic { get { return "object-meta-info"; } }

        /// <summary>
		/// Parse the meta info xml and sets up member objects.
		/// </summary>
		/// <param name="aNode">The XML being parsed.</param>
		public virtual void ParseXml( XmlNode aNode )
		{
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode curr in aNode.ChildNodes) {
                if (curr.Name == "value") {
                    // Value stays 0 when no value node exists. A repeated value node replaces the
                    // earlier one.
                    _value = XmlHelper.GetValue<double>(curr);
                }
                else {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        public double Value { get { return _value; } }
    }
}
