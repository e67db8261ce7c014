/*
 * Validates an XmlDocument against an XSD given as text and records the first problem found, so
 * callers check the bool result and then read ValidationError for the reason.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace JalvaTor.Framework.util.xml
{
    /// <summary>
    /// Проверка xml документа по схеме xsd
    /// </summary>
    public class XmlSchemaValidator
    {
        /// <summary>
        /// Первая ошибка последней проверки
        /// </summary>
        public Exception ValidationError { get; private set; }

        public bool ValidXmlDoc(XmlDocument doc, string targetNamespace, string xsdText)
        {
            // Reset so an error from an earlier call does not carry over.
            ValidationError = null;
            try
            {
                var schemas = new XmlSchemaSet();
                // An empty namespace is passed as null, so the schema's own targetNamespace is
                // used.
                schemas.Add(string.IsNullOrEmpty(targetNamespace) ? null : targetNamespace,
                    XmlReader.Create(new StringReader(xsdText)));
                // Replaces any schemas already attached to the document.
                doc.Schemas = schemas;
                doc.Validate((sender, e) =>
                {
                    // Warnings reach this handler too; only the first event is kept.
                    if (ValidationError == null) ValidationError = e.Exception;
                });
            }
            catch (Exception ex)
            {
                // Bad XSD text or other failures also end here, so the method returns false
                // instead of throwing.
                ValidationError = ex;
            }
            return ValidationError == null;
        }
    }
}
