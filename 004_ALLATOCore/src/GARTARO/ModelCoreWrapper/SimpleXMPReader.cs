using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GARTARO.ModelCoreWrapper
{
	/// <summary>
	/// Reads properties of an XMP packet: simple values (as attributes of rdf:Description or as
	/// elements), lists (rdf:Seq, rdf:Bag, rdf:Alt) and struct fields.
	/// </summary>
	public class SimpleXMPReader
	{
		private static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";

		private readonly List<XElement> m_descriptions;

		/// <summary>
		/// Throws System.Xml.XmlException when argXmp is not XML.
		/// </summary>
		public SimpleXMPReader(string argXmp)
		{
			var document = XDocument.Parse(argXmp ?? string.Empty);
			m_descriptions = document.Descendants(Rdf + "Description").ToList();
		}

		public bool TryGetSimpleProperty(string argNamespace, string argName, out string argValue)
		{
			XName name = XName.Get(argName, argNamespace);
			foreach (var description in m_descriptions)
			{
				var attribute = description.Attribute(name);
				if (attribute != null)
				{
					argValue = attribute.Value;
					return true;
				}
				var element = description.Element(name);
				if (element != null && !element.HasElements)
				{
					argValue = element.Value;
					return true;
				}
			}
			argValue = null;
			return false;
		}

		public bool TryGetListProperty(string argNamespace, string argName, out IEnumerable<string> argValues)
		{
			XName name = XName.Get(argName, argNamespace);
			var list = m_descriptions.Select(d => d.Element(name)).FirstOrDefault(e => e != null)?.Elements()
				.FirstOrDefault(e => e.Name == Rdf + "Seq" || e.Name == Rdf + "Bag" || e.Name == Rdf + "Alt");
			argValues = list?.Elements(Rdf + "li").Select(li => li.Value).ToArray();
			return argValues != null;
		}

		/// <summary>
		/// A struct field is in the struct's namespace, written as an element or as an attribute of the
		/// struct (rdf:parseType="Resource") or of its rdf:Description.
		/// </summary>
		public bool TryGetStructField(string argNamespace, string argStructName, string argFieldName, out string argValue)
		{
			XName name = XName.Get(argStructName, argNamespace);
			XName field = XName.Get(argFieldName, argNamespace);
			var structElement = m_descriptions.Select(d => d.Element(name)).FirstOrDefault(e => e != null);
			var holders = structElement == null
				? Enumerable.Empty<XElement>()
				: new[] { structElement }.Concat(structElement.Elements(Rdf + "Description"));
			foreach (var holder in holders)
			{
				var value = (string)holder.Attribute(field) ?? (string)holder.Element(field);
				if (value != null)
				{
					argValue = value;
					return true;
				}
			}
			argValue = null;
			return false;
		}
	}
}
