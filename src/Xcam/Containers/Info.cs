using System;
using System.Collections.Generic;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// A store of named values for an object (region, sector, market, technology). A key that is
    /// not set here is looked up in the parent's Info, and so on up the chain. A missing key reads
    /// as 0, false or ""; with mustExist the miss is also logged, as the marketplace does.
    /// </summary>
    public class Info
    {
        private readonly Info _parent;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Info(Info parent, string ownerName)
        {
            _parent = parent;
            OwnerName = ownerName;
        }

        public string OwnerName { get; private set; }

        public bool HasValue(string key)
        {
            return Find(key, out _);
        }

        public double GetDouble(string key, bool mustExist = true)
        {
            return Find(key, mustExist, out object value) ? Convert.ToDouble(value) : 0;
        }

        public string GetString(string key, bool mustExist = true)
        {
            return Find(key, mustExist, out object value) ? value as string : "";
        }

        public bool GetBool(string key, bool mustExist = true)
        {
            return Find(key, mustExist, out object value) && (bool)value;
        }

        public void SetDouble(string key, double value) { _values[key] = value; }

        public void SetString(string key, string value) { _values[key] = value; }

        public void SetBool(string key, bool value) { _values[key] = value; }

        public void SetInteger(string key, int value) { _values[key] = (double)value; }

        private bool Find(string key, bool mustExist, out object value)
        {
            if (!Find(key, out value) && mustExist)
            {
                Logger.Default.Log(Logger.Level.Notice, string.Format("Info of {0}: {1} is not set", OwnerName, key));
            }
            return value != null;
        }

        private bool Find(string key, out object value)
        {
            for (Info info = this; info != null; info = info._parent)
            {
                if (info._values.TryGetValue(key, out value)) return true;
            }
            value = null;
            return false;
        }
    }
}
