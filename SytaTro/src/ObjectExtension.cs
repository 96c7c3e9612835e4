using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Web;

namespace SytaTro
{
    /// <summary>
    /// Helpers that copy objects, either through a serialization round trip or by copying
    /// properties by reflection.
    /// </summary>
    public static class ObjectExtension
    {
        /// <summary>
        /// Invoque la sérialisation avec DataContractSerializer pour faire un copie d'objet
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objSource"></param>
        /// <returns></returns>
        public static T DeepCopy<T>(this object objSource)
        {
            // A null source returns default(T), which is null for reference types.
            if (objSource == null)
                return default(T);

            using (MemoryStream stream = new MemoryStream())
            {
                // The serializer is built for the runtime type, not T, so derived types
                // round-trip. The cast below throws if that type cannot be assigned to T.
                DataContractSerializer serializer = new DataContractSerializer(objSource.GetType());
                serializer.WriteObject(stream, objSource);
                // Rewind after writing, otherwise ReadObject starts at the end of the stream.
                stream.Position = 0;

                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Copie les champs d'un objet
        /// </summary>
        /// <param name="objSource"></param>
        /// <param name="escapeFields"></param>
        /// <param name="clones">the clones already made, by source object</param>
        /// <returns></returns>
        public static object CloneObject(this object objSource, List<string> escapeFields = null, ConditionalWeakTable<object, object> clones = null)
        {
            // Each object is cloned once, so a back-reference (a child holding its parent) points
            // to the parent's clone instead of recursing without end.
            clones = clones ?? new ConditionalWeakTable<object, object>();
            if (clones.TryGetValue(objSource, out object done))
                return done;
            // ceci permet de copier les attributs d'un objet vers un nouvelle instance
            Type t = objSource.GetType();
            // The type needs a parameterless constructor, otherwise Activator throws.
            object objDest = Activator.CreateInstance(t);
            clones.Add(objSource, objDest);
            var props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (var property in props)
            {
                // An indexer (a list's or a dictionary's Item) takes arguments: the items are
                // copied below instead.
                if (property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    // les types simples
                    if (property.PropertyType.IsValueType || property.PropertyType.IsEnum || property.PropertyType.Equals(typeof(string)))
                    {
                        object val = property.GetValue(objSource, null);
                        // Only string properties named in escapeFields are encoded. A null one
                        // becomes an empty string.
                        if (escapeFields != null && escapeFields.Contains(property.Name) && property.PropertyType.Equals(typeof(string)))
                            val = HttpUtility.HtmlEncode(val?.ToString() ?? ""); // on encode la sortie
                        property.SetValue(objDest, val, null);
                    }
                    else // les type complexes
                    {
                        object objPropertyValue = property.GetValue(objSource, null);
                        if (objPropertyValue == null)
                        {
                            property.SetValue(objDest, null, null);
                        }
                        else
                        {
                            // Nested objects are cloned with the same escape list, so a field name
                            // applies at every depth.
                            property.SetValue(objDest, objPropertyValue.CloneObject(escapeFields, clones), null);
                        }
                    }
                }
            }
            if (objSource is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                    ((IDictionary)objDest).Add(entry.Key, CloneItem(entry.Value, escapeFields, clones));
            }
            else if (objSource is IList list)
            {
                foreach (object item in list)
                    ((IList)objDest).Add(CloneItem(item, escapeFields, clones));
            }
            return objDest;
        }

        /// <summary>
        /// An item of a list or dictionary: simple values are kept, objects cloned.
        /// </summary>
        private static object CloneItem(object item, List<string> escapeFields, ConditionalWeakTable<object, object> clones)
        {
            return item == null || item is string || item.GetType().IsValueType ? item : item.CloneObject(escapeFields, clones);
        }
    }
}
