using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Norberio.Common.File
{
	/// <summary>
	/// Checks an XML file against a schema and keeps the messages of what failed.
	/// </summary>
	public class XmlSchemaValidator
	{
		private readonly StringBuilder _errors = new StringBuilder();

		public string ValidationErrors { get { return _errors.ToString(); } }

		public bool ValidateXml(string fname, XmlSchema schema)
		{
			_errors.Clear();
			var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
			settings.Schemas.Add(schema);
			settings.ValidationEventHandler += (s, e) => _errors.AppendLine(e.Message);
			using (var reader = XmlReader.Create(fname, settings))
			{
				while (reader.Read()) { }
			}
			return _errors.Length == 0;
		}
	}
}
