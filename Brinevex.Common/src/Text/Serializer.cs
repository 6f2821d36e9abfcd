/*
 * Thin wrapper over XmlSerializer for writing objects to files or strings and reading them back.
 * Each method builds a serializer for the object's runtime type or for T. extraTypes is added only
 * when the array is non-empty, so null and empty arrays behave the same.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Brinevex.Common.Text
{
    public class Serializer
	{
        public static void ToFile(string filename, object toSerialize)
        {
            ToFile(filename, toSerialize, null);
        }

        public static void ToFile(string filename, object toSerialize, Type[] extraTypes)
        {
            XmlSerializer x = null;

            if (extraTypes != null && extraTypes.Length > 0)
            {
                x = new XmlSerializer(toSerialize.GetType(), extraTypes);
            }
            else
            {
                x = new XmlSerializer(toSerialize.GetType());
            }

            // The file is overwritten, not appended, and StreamWriter writes UTF-8 by default.
            using (TextWriter writer = new StreamWriter(filename, false))
            {
                x.Serialize(writer, toSerialize);
                writer.Close();
            }
        }

        public static string ToXml(object toSerialize)
        {
            return Serializer.ToXml(toSerialize, null);
        }

		public static string ToXml(object toSerialize, Type[] extraTypes)
		{
			XmlSerializer x = null;

			if (extraTypes != null && extraTypes.Length > 0)
			{
				x = new XmlSerializer(toSerialize.GetType(), extraTypes);
			}
			else
			{
				x = new XmlSerializer(toSerialize.GetType());
			}

			using (StringWriter writter = new StringWriter())
            {
                // A StringWriter reports UTF-16 as its encoding, so the XML declaration in the
                // returned string says utf-16.
                x.Serialize(writter, toSerialize);
                return writter.ToString();
            }
        }

        public static T FromFile<T>(string filename)
		{
            // The empty array leads the overload below to the single-argument XmlSerializer
            // constructor.
            return FromFile<T>(filename, new Type[0]);
        }

        public static T FromFile<T>(string filename, Type[] extraTypes)
		{
			XmlSerializer x = null;

			if (extraTypes != null && extraTypes.Length > 0)
			{
				x = new XmlSerializer(typeof(T), extraTypes);
			}
			else
			{
				x = new XmlSerializer(typeof(T));
			}

            using (TextReader reader = new StreamReader(filename))
            {
                // Malformed XML, or a root element that does not match T, makes Deserialize throw
                // InvalidOperationException.
                var result = x.Deserialize(reader);
                reader.Close();
                return (T)result;
            }
        }

        public static T FromXml<T>(string content)
		{
            return Serializer.FromXml<T>(content, new Type[0]);
        }

        public static T FromXml<T>(string content, Type[] extraTypes)
		{
			XmlSerializer x = null;

			if (extraTypes != null && extraTypes.Length > 0)
			{
				x = new XmlSerializer(typeof(T), extraTypes);
			}
			else
			{
				x = new XmlSerializer(typeof(T));
			}

			using (StringReader reader = new StringReader(content))
            {
                var result = x.Deserialize(reader);
                reader.Close();
                return (T)result;
            }
        }
    }
}
