using System;
using System.IO;
using System.Xml.Linq;

namespace Xcam.Containers
{
    /// <summary>
    /// Output database of a regional run, held in memory as the XML the DBOutputter wrote.
    /// </summary>
    public class XmlDatabase
    {
        /// <summary>
        /// The whole output is read when the database is built, so the reader may be closed
        /// afterwards.
        /// </summary>
        public XmlDatabase(StreamReader reader)
        {
            Root = XElement.Load(reader);
        }

        /// <summary>
        /// Root element of the output: the scenario element.
        /// </summary>
        public XElement Root { get; private set; }
    }
}
