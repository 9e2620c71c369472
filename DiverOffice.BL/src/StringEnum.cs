/*
 * Returns the text attached to an enum member by StringValueAttribute, caching found attributes
 * per enum value in a static hashtable so reflection runs once per value.
 */
using System;
using System.Collections;
using System.Reflection;

namespace DiverOffice.BL
{
    public class StringEnum
    {
        private static readonly Hashtable _stringValues = new Hashtable();

        public static string GetStringValue(Enum value)
        {
            string output = null;
            Type type = value.GetType();
            // Cache hits skip reflection; members without the attribute are never cached and are
            // looked up again on each call.
            if (_stringValues.ContainsKey(value))
            {
                output = (_stringValues[value] as StringValueAttribute).Value;
            }
            else
            {
                FieldInfo fieldInfo = type.GetField(value.ToString());
                // No field matches when the value's name is not a single declared member, such as
                // an undefined number, and null is returned.
                if (fieldInfo == null)
                {
                    return null;
                }
                var attributes = fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
                // Only the first attribute is used; when none is found, output stays null.
                if (attributes.Length != 0)
                {
                    _stringValues.Add(value, attributes[0]);
                    output = attributes[0].Value;
                }
            }
            return output;
        }
    }

    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
