// Stand-in for the Carpa framework's Carpa.Web.Script data objects (HashObject, HashObjectList),
// which are not to be had: only the members this product calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Carpa.Web.Script
{
    public interface IHashObject : IDictionary<string, object>
    {
        new object this[string key] { get; set; }
        new void Add(string key, object value);
        new ICollection<string> Keys { get; }
        new bool ContainsKey(string key);
        new bool Remove(string key);
        T GetValue<T>(string key);
        T GetValue<T>(string key, T defaultValue);
        IHashObject Clone();
    }

    public interface IHashObjectList : IList<IHashObject>
    {
    }

    /// <summary>Keys keep their insertion order; a missing key reads as null; Add overwrites.</summary>
    public class HashObject : Dictionary<string, object>, IHashObject
    {
        public HashObject() { }

        public HashObject(string[] keys, params object[] values)
        {
            for (int i = 0; i < keys.Length; i++)
                base[keys[i]] = values != null && i < values.Length ? values[i] : null;
        }

        public new object this[string key]
        {
            get { object v; return key != null && TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        public new void Add(string key, object value) { base[key] = value; }

        public new ICollection<string> Keys { get { return base.Keys; } }

        public T GetValue<T>(string key) { return GetValue(key, default(T)); }

        public T GetValue<T>(string key, T defaultValue)
        {
            object v;
            if (key == null || !TryGetValue(key, out v) || v == null || v is DBNull) return defaultValue;
            return ConvertTo(v, defaultValue);
        }

        public IHashObject Clone()
        {
            HashObject copy = new HashObject();
            foreach (KeyValuePair<string, object> kv in this) copy[kv.Key] = kv.Value;
            return copy;
        }

        internal static T ConvertTo<T>(object v, T defaultValue)
        {
            if (v is T) return (T)v;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target == typeof(string)) return (T)(object)Convert.ToString(v, CultureInfo.InvariantCulture);
                string s = v as string;
                if (s != null)
                {
                    s = s.Trim();
                    if (s == "") return defaultValue;
                    if (target.IsEnum)
                        return (T)(char.IsDigit(s[0]) || s[0] == '-' ? Enum.ToObject(target, long.Parse(s)) : Enum.Parse(target, s, true));
                    if (target == typeof(bool))
                        return (T)(object)(s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("on", StringComparison.OrdinalIgnoreCase));
                    if (target == typeof(DateTime)) return (T)(object)DateTime.Parse(s, CultureInfo.InvariantCulture);
                    if (target == typeof(Guid)) return (T)(object)Guid.Parse(s);
                    if (target.IsPrimitive && target != typeof(double) && target != typeof(float) && target != typeof(char))
                        return (T)Convert.ChangeType(decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture), target, CultureInfo.InvariantCulture);
                }
                if (target.IsEnum) return (T)Enum.ToObject(target, Convert.ToInt64(v, CultureInfo.InvariantCulture));
                return (T)Convert.ChangeType(v, target, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }

    public class HashObjectList : List<IHashObject>, IHashObjectList
    {
        public HashObjectList() { }
        public HashObjectList(IEnumerable<IHashObject> items) : base(items) { }
    }
}
