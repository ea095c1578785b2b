// Stand-in for Carpa.Web.Ajax.JavaScriptSerializer: JSON to and from HashObject / HashObjectList,
// handing on to System.Web.Script.Serialization.
using System.Collections;
using System.Collections.Generic;
using Carpa.Web.Script;

namespace Carpa.Web.Ajax
{
    public class JavaScriptSerializer
    {
        readonly System.Web.Script.Serialization.JavaScriptSerializer inner =
            new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public static JavaScriptSerializer CreateInstance() { return new JavaScriptSerializer(); }

        public string Serialize(object obj) { return inner.Serialize(obj); }

        public T Deserialize<T>(string json)
        {
            object value = ToHash(inner.DeserializeObject(json));
            if (value is T) return (T)value;
            return inner.Deserialize<T>(json);
        }

        static object ToHash(object value)
        {
            IDictionary<string, object> dict = value as IDictionary<string, object>;
            if (dict != null)
            {
                HashObject hash = new HashObject();
                foreach (KeyValuePair<string, object> kv in dict) hash[kv.Key] = ToHash(kv.Value);
                return hash;
            }
            object[] array = value as object[];
            if (array == null) return value;
            bool allObjects = true;
            foreach (object o in array) allObjects &= o is IDictionary<string, object>;
            if (!allObjects)
            {
                ArrayList list = new ArrayList();
                foreach (object o in array) list.Add(ToHash(o));
                return list.ToArray();
            }
            HashObjectList result = new HashObjectList();
            foreach (object o in array) result.Add((IHashObject)ToHash(o));
            return result;
        }
    }
}
