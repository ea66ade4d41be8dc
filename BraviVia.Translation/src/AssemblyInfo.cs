using BraviVia.Translation;

// The string table schema version that XmlSchemaVersion.GetSchemaVersion reads.
[assembly: XmlSchemaVersion("1.0")]
