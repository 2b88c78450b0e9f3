using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Gradient.TEO.Utilities
{
	/// <summary>
	/// XML serialization of objects through XmlSerializer
	/// </summary>
	public static class XmlSerialization
	{
		/// <summary>
		/// Deserializes an object of type T from XML
		/// </summary>
		/// <param name="xml">XML of the object</param>
		public static T DeserializeObject<T>(string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		/// <summary>
		/// Serializes an object of type T to XML that declares the UTF-8 encoding
		/// </summary>
		/// <param name="obj">object to serialize</param>
		/// <param name="indent">whether to indent the elements</param>
		public static string SerializeObjectToXml<T>(T obj, bool indent)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = indent, Encoding = new UTF8Encoding(false) }))
				{
					new XmlSerializer(typeof(T)).Serialize(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}
	}
}
