using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;


namespace Xcam.Utils
{
    static class XmlHelper
    {
        // Parses a XML node for the single node case. Deletes the node if set to delete.
        // If the node does not exist, creates it if the nocreate flag is not true.
        public static void ParseSingleNode<T>(XmlNode curNode, ref T container, string attrName = "name") where T : IParsable, new() {

            bool isDelete = IsAttrTrue(curNode, "delete");

            if(container != null) {
                // The node exists. If the delete tag is set, delete the node.
                // Otherwise, reparse the node.
                if(isDelete) {
                    LogDeletingNode(curNode.Name);
                    // Clearing the ref argument drops the caller's object; attrName is unused
                    // here.
                    container = default(T);
                }
                else {
                    container.ParseXml(curNode);
                }
            }
            else {

                // If the delete tag is set and the node does not exist,
                // issue a warning.
                if(isDelete) {
                    string str = string.Format("Could not delete node {0} as it does not exist.", curNode.Name);
                    Logger.Default.Log(Logger.Level.Error, str);
                }
                else if(IsAttrTrue(curNode, "nocreate")) {
                    string msg = string.Format("Did not create node {0} as the nocreate input flag was set.", curNode.Name);
                    Logger.Default.Log(Logger.Level.Notice, msg);
                }
                else {
                    // A new object is created only when no container exists, so repeated tags
                    // reparse into the same instance and accumulate settings.
                    container = new T();
                    container.ParseXml(curNode);
                }
            }
        }

        /// <summary>
        /// Method used when trying to parse single nodes and a containing class does not exist.
        /// </summary>
        public static void ParseSingleNode<T>(XmlNode curNode, ref T container, T obj, string attrName = "name") where T : IParsable {
            bool isDelete = IsAttrTrue(curNode, "delete");
            if(container != null) {
                // The node exists. If the delete tag is set, delete the node.
                // Otherwise, reparse the node.
                if(isDelete) {
                    LogDeletingNode(curNode.Name);
                    container = default(T);
                }
                else {
                    container.ParseXml(curNode);
                }
            }
            else {
                // If the delete tag is set and the node does not exist,
                // issue a warning.
                if(isDelete) {
                    string str = string.Format("Could not delete node {0} as it does not exist.", curNode.Name);
                    Logger.Default.Log(Logger.Level.Error, str);
                }
                else if(IsAttrTrue(curNode, "nocreate")) {
                    string msg = string.Format("Did not create node {0} as the nocreate input flag was set.", curNode.Name);
                    // Logged at Level.None here, whereas the other overload uses Notice.
                    Logger.Default.Log(Logger.Level.None, msg);
                }
                else {
                    // The supplied object itself is stored, not a copy, so the caller must not
                    // reuse it afterwards.
                    container = obj;
                    container.ParseXml(curNode);
                }
            }
        }

        // Parses a XML node with a name.
        // A node is a container node if it has no text values, and only child nodes.
        // Many of the containers are implemented as static tables so that other classes
        // can easily access the values.  However, since these values can be overwritten
        // during parsing we must not send in references to the values or we will end up
        // with invalid pointers.
        public static void ParseContainerNode<T, U>(XmlNode node,IDictionary<string, T> map, string attrName = "name") 
        where T : IParsable where U : T, new() {
            bool isDelete = IsAttrTrue(node, "delete");
            string key = GetAttr<string>(node, attrName);

            if(map.ContainsKey(key)) {
                T obj = map[key];

                if(isDelete) {
                    LogDeletingNode(key);
                    map.Remove(key);
                }
                else {
                    // Reparses through the map entry in place, so the stored object keeps its
                    // identity and later tags can merge into it.
                    map[key].ParseXml(node);
                }
            }
            else {
                if(isDelete) {
                    string str = string.Format("Could not delete node {0} as it does not exist.", key);
                    Logger.Default.Log(Logger.Level.Error, str);
                }
                else if(IsAttrTrue(node, "nocreate")) {
                    string str = string.Format("Did not create node {0} as the nocreate input flag was set.", key);
                    Logger.Default.Log(Logger.Level.Notice, str);
                }
                else {
                    U obj = new U();
                    obj.ParseXml(node);
                    map.Add(key, obj);
                }
            }
        }

        // Unfortunately we can not avoid the explicit method for both type of containers
        // as it appears we can't use overloading and delegates at the same time due to not
        // being able to explicitly specify which type to use.
        public static void ParseContainerNode<T, U>(XmlNode curNode,IList<T> list, string attrName = "name") 
        where T : IParsable, INamed where U : T, new() {

            string nodeName = GetAttr<string>(curNode, attrName);
            int foundIndex = -1;

            int counter = 0;
            foreach(T item in list) {
                if(item.Name == nodeName) {
                    foundIndex = counter;
                    break;
                }
                counter++;
            }

            bool isDelete = IsAttrTrue(curNode, "delete");
            if(foundIndex >= 0) {
                if(isDelete) {
                    LogDeletingNode(nodeName);
                    // Only the first item with the name is removed; later duplicates stay in the
                    // list.
                    list.RemoveAt(foundIndex);
                }
                else {
                    list[foundIndex].ParseXml(curNode);
                }
            }
            else {
                if(isDelete) {
                    string str = string.Format("Could not delete node {0} as it does not exist.", nodeName);
                    Logger.Default.Log(Logger.Level.Error, str);
                }
                else if(IsAttrTrue(curNode, "nocreate")) {
                    string str = string.Format("Did not create node {0} as the nocreate input flag was set.", nodeName);
                    Logger.Default.Log(Logger.Level.None, str);
                }
                else {
                    U obj = new U();
                    obj.ParseXml(curNode);
                    list.Add(obj);
                }
            }
        }

        /// <summary>
        /// Items that do not implement INamed can never match, so they are never reparsed or
        /// deleted, and each such node adds a new entry.
        /// </summary>
        public static void ParseContainerNode<T>(XmlNode curNode,IList<T> list,T obj, string attrName = "name") where T : IParsable {
            string nodeName = GetAttr<string>(curNode, attrName);
            int foundIndex = -1;

            int counter = 0;
            for(int i = 0; i < list.Count; i++) {
                T item = list[i];
                if(item is INamed && ((INamed)item).Name == nodeName) {
                    foundIndex = counter;
                    break;
                }
                counter++;
            }

            bool isDelete = IsAttrTrue(curNode, "delete");
            if(foundIndex >= 0) {
                if(isDelete) {
                    LogDeletingNode(curNode.OuterXml);
                    list.RemoveAt(foundIndex);
                }
                else {
                    list[foundIndex].ParseXml(curNode);
                }
            }
            else {
                if(isDelete) {
                    string str = string.Format("Could not delete node {0} as it does not exist.", nodeName);
                    Logger.Default.Log(Logger.Level.Error, str);
                }
                else if(IsAttrTrue(curNode, "nocreate")) {
                    string str = string.Format("Did not create node {0} as the nocreate input flag was set.", nodeName);
                    Logger.Default.Log(Logger.Level.Notice, str);
                }
                else {
                    // The caller's object is parsed and added as is, so passing the same instance
                    // twice would put it in the list twice.
                    obj.ParseXml(curNode);
                    list.Add(obj);
                }
            }
        }
        public static void InsertValueIntoList<T>(XmlNode node, Common.PeriodVector<T> list) {
            // The node must have a year attribute.
            int year = GetAttr<int>(node, "year");
            // A missing year comes back as 0; this is only logged, and the value is still stored
            // at whatever period YearToPeriod gives for 0.
            if(year == 0) {
                string str = string.Format("Year value not set for vector input tag >>{0}", node.Name);
                Logger.Default.Log(Logger.Level.Error, str);
            }

            // Assigning here changes only the local parameter; the caller never sees the new
            // vector, so the value is lost when null is passed.
            if(list == null)
                list = new Common.PeriodVector<T>();

            int period = Modeltime.Instance.YearToPeriod(year);
            T val = GetValue<T>(node);
            list[period] = val;

            // fillout copies the value into every later period up to MaxPeriod, overwriting values
            // set by earlier tags; a later tag can override it for its own years.
            if(IsAttrTrue(node, "fillout")) {
                for(int i = period + 1; i < Modeltime.Instance.MaxPeriod; i++) {
                    list[i] = val;
                }
            }
        }

        /// <summary>
        /// Parses as a double and stores it through MyValue's assignment from double.
        /// </summary>
        public static void InsertValueIntoList(XmlNode node, Common.PeriodVector<Common.MyValue> list) {
            // The node must have a year attribute.
            int year = GetAttr<int>(node, "year");
            if(year == 0) {
                string str = string.Format("Year value not set for vector input tag >>{0}", node.Name);
                Logger.Default.Log(Logger.Level.Error, str);
            }

            if(list == null)
                list = new Common.PeriodVector<Common.MyValue>();

            int period = Modeltime.Instance.YearToPeriod(year);
            double val = GetValue<double>(node);
            list[period] = val;

            if(IsAttrTrue(node, "fillout")) {
                for(int i = period + 1; i < Modeltime.Instance.MaxPeriod; i++) {
                    list[i] = val;
                }
            }
        }
        /*! Check to see if the node contains a true attribute.
     */
        public static bool IsAttrTrue(XmlNode node, string attrBool) {
            // Accepts integers, where any non-zero counts as true, or "true"/"false" in any case;
            // anything else, or no attribute at all, counts as false.
            XmlAttribute attr = node.Attributes[attrBool];
            if(attr == null)
                return false;

            // Can be either a integer or a value.
            int res;
            if(Int32.TryParse(attr.InnerText, out res))
                return res != 0;

            bool res2;
            if(Boolean.TryParse(attr.InnerText, out res2))
                return res2;

            return false;
        }

        // Returns the value of the named attribute in the XML node. If the value
        // of the parameter could not be found, then 0 is returned.
        public static T GetAttr<T>(XmlNode node, string attrName) {
            // A missing attribute returns default(T): 0 for numbers and null for strings.
            if(node.Attributes[attrName] == null)
                return default(T);

            // must not be null so attr must already exist
            var str = node.Attributes[attrName].InnerText;

            // protecting against bad double string
            double value;
            // Text that is not a number becomes 0 for doubles, but for other numeric types such as
            // int, ChangeType throws on bad text.
            if(typeof(T) == typeof(double) && !double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                str = "0";

            return (T)Convert.ChangeType(str, typeof(T), CultureInfo.InvariantCulture);
        }

        // Returns the value of the XML node. If the value cannot be found
        // returns 0.
        public static T GetValue<T>(XmlNode node) {
            string str = node.InnerText;

            // Lets booleans be written as integers, so "2" parses as true; ChangeType then accepts
            // "True" and "False".
            if(typeof(T) == typeof(bool)) {
                int res;
                if(int.TryParse(str, out res))
                    str = (res != 0).ToString();
            }
            else {
                // protecting against bad double string
                double value;
                if(typeof(T) == typeof(double) && !double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    str = "0";
            }
            return (T)Convert.ChangeType(str, typeof(T), CultureInfo.InvariantCulture);
        }

        // Helper function to create an XML element with an attribute.
        internal static void WriteElementWithAttribute(XmlWriter writer, string elementName,
            string attrName, string attrValue, string elementStr=null )
        {
            StartWriteElementWithAttribute( writer, elementName, attrName, attrValue, elementStr );
            writer.WriteEndElement();
        }

        // This is used for situations where there are multiple element values.
        // Has to end with EndElement()!
        internal static void StartWriteElementWithAttribute(XmlWriter writer, string elementName
            , string attrName, string attrValue, string elementStr = null) 
        {
            // An empty or null attribute value is left out entirely rather than written as an
            // empty attribute.
            writer.WriteStartElement(elementName);
            if(!String.IsNullOrEmpty(attrValue))
                writer.WriteAttributeString(attrName, attrValue);
            if(!String.IsNullOrEmpty(elementStr))
                writer.WriteString(elementStr);
        }

        /// <summary>
        /// Write an XML element with multiple attributes.
        /// </summary>
        internal static void WriteElementWithAttributes(XmlWriter writer, string elementName
            , Dictionary<string,string> attrs, string elementStr  = null)
        {
            StartWriteElementWithAttributes( writer, elementName, attrs, elementStr );
            writer.WriteEndElement();
        }

        /// <summary>
        /// This is used for situations where there are multiple element values.
        /// Has to end with EndElement()!
        /// </summary>
        internal static void StartWriteElementWithAttributes( XmlWriter writer, String elementName, Dictionary<string,string> attrs, String elementStr = null) {
            writer.WriteStartElement( elementName );
            // Every attribute is written even if its value is empty, unlike the single-attribute
            // form.
            foreach(var attr in attrs)
                writer.WriteAttributeString(attr.Key, attr.Value);
                
            if(!String.IsNullOrEmpty(elementStr))
                    writer.WriteString(elementStr); 
        }

        internal static void WriteElementCheckDefault<T>(XmlWriter writer, string elementName, T value
            , T defaultValue, string attrName = null , string attrValue = null )
        {
            // Skips writing when the value equals its default, so defaults never appear in the
            // output; value must not be null.
            if( !value.Equals(defaultValue) ) {
                if( attrName != null ) {
                    WriteElementWithAttribute(writer, elementName, attrName, attrValue, value.ToString() );
                }else {
                    WriteElementString(writer, elementName, value.ToString() );
                }
            }
        }

        /// <summary>
        /// Equals on doubles treats NaN as equal to NaN, so a NaN default suppresses NaN values.
        /// </summary>
        internal static void WriteElementCheckDefault( XmlWriter writer, string elementName, double value
            , double defaultValue, string attrName = null, string attrValue = null )
        {
            if( !value.Equals( defaultValue ) ) {
                if( attrName != null ) {
                    WriteElementWithAttribute( writer, elementName, attrName, attrValue, value.ToString() );
                }
                else {
                    writer.WriteElementString(elementName,value.ToString() );
                }
            }
        }

        // Helper function to write single elements
        internal static void WriteElementString(XmlWriter writer, string elementName, string value)
        {
            // Null or empty values give an empty element instead of being omitted.
            if(!string.IsNullOrEmpty(value))
                writer.WriteElementString(elementName, value);
            else {
                writer.WriteStartElement(elementName);
                writer.WriteEndElement();
            }
        }

        /*!
     * \brief Write a named element with a value, converting to a string with value.ToString().
     * \details This function will write an element with the literal name and its
     *          contents will be the string of the given value.
     * \param writer The XmlWriter to which to write data.
     * \param elementName The string name to use for the tag.
     * \param value The value contained between the tags.
    */
        internal static void WriteElement(XmlWriter writer, string elementName, double value) {
            XmlHelper.WriteElementString(writer, elementName, value.ToString());
        }


        /// <summary>
        /// Chooses fewer decimals for larger magnitudes, keeping about six significant digits
        /// (1234.5678 gives "0.##", i.e. 1234.57); exact zero returns null, meaning the default
        /// format.
        /// </summary>
        internal static string GetFormat(double value) {
            value = Math.Abs(value);

            if (value >= 1000000) {
                return "e5";
            }
            else if (value >= 100000) {
                return "f0";
            }
            else if (value >= 10000) {
                    return "0.#";
                }
                else if (value >= 1000) {
                    return "0.##";
                }
                else if (value >= 100) {
                    return "0.###";
                }
                else if (value >= 10) {
                    return "0.####";
                }
                else if (value >= 1) {
                    return "0.#####";
                }
                else if (value >= .1) {
                    return "0.######";
                }
                else if (value >= .01) {
                    return "0.#######";
                }
                else if (value >= .001) {
                    return "0.########";
                }
                else if (value >= .0001) {
                    return "0.#########";
                }
                else if (value > 0.0) {
                    return "0.#####e0";
                }
                else  {
                    return null;
                }
        }

        /// <summary>
        /// Keeps more digits than GetFormat at every size; zero also returns null here.
        /// </summary>
        private static string GetFormat2(double value)
        {
            string s = null;
            value = Math.Abs(value);

            if (value >= 1000) {
                s = "0.######";
            }
            else if (value >= 100) {
                s = "0.#######";
            }
            else if (value >= 10) {
                s= "0.########";
            }
            else if (value >= .0001) {
                s = "0.#########";
            }
            else if (value != 0.0) {
                s = "0.#####e-000";
            }
            return s;
        }

        private static void LogDeletingNode(string name) {
            Logger.Default.Log(Logger.Level.Debug, "Deleting node: " + name);
        }

        // Write elements each in a separate tag.
        internal static void WriteVector<T>(XmlWriter writer, string elementName, Common.PeriodVector<T> vector) {
            // Quit if vector contains no data
            if(vector == null)
                return;

            Modeltime modeltime = Modeltime.Instance;
            for(int per = 0; per < vector.Length; per++) {
                int year = modeltime.PeriodToYear(per);

                // j counts how many following periods hold the same value, so a run is written as
                // one tag with fillout.
                int j = 0;
                for(int i = per + 1; i < vector.Length; i++) {
                    if(!vector[per].Equals(vector[i])) {
                        break;
                    }
                    j++;
                }
                string value = vector[per].ToString();
                // Booleans are written as 1 or 0 so IsAttrTrue and GetValue can read them back.
                if(value == "True")
                    value = "1";
                else if(value == "False")
                    value = "0";

                if(j > 0) {
                    Dictionary<string, string> attrs = new Dictionary<string, string>();
                    attrs.Add("year", year.ToString());
                    attrs.Add("fillout", "1");
                    WriteElementWithAttributes(writer, elementName, attrs, value);
                    // Skips the periods covered by the run; with values 5,5,5,7 this writes 5 with
                    // fillout for period 0 and then 7 for period 3.
                    per += j;
                }
                else {
                    WriteElementWithAttribute(writer, elementName, "year", year.ToString(), value);
                }
            }
        }

        internal static void ProcessUnknownNode(object obj, string nodeName) {
            if (nodeName == "#comment") return;
            	string err = string.Format("Unknown node: {0}.{1}", obj, nodeName);
                System.Console.WriteLine(err);
                // Printed to the console and also thrown, so an unknown tag stops parsing.
                throw new ApplicationException(err);
        }
    }
}
