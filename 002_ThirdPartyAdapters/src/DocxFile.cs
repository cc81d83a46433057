/*
 * Loads a Word package into a private MemoryStream, either copied from a file, rebuilt from a Flat
 * OPC XML string, or created blank. All edits stay in memory. Both open paths run DocxPreProcessor
 * through Opened. Callers queue the parts whose DOM they changed with AddPartToSave, and WriteTo
 * saves those roots, the document and the package into the stream before copying the whole stream
 * to disk. Each open method calls Close first, which drops the old stream and any queued parts.
 * The two static methods convert between the flat XML form and a package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace MeldeRa
{
    /// <summary>
    /// One open .docx: the package is held in memory, the parts whose DOM was changed are
    /// saved to it, and Save writes it back to the file it came from.
    /// </summary>
    public class DocxFile
    {
        /// <summary>
        /// Namespace of the Flat OPC package, part, xmlData and binaryData elements and their
        /// attributes.
        /// </summary>
        private static readonly XNamespace s_pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
        /// <summary>
        /// Namespace of Relationship elements inside the flat form's relationship parts.
        /// </summary>
        private static readonly XNamespace s_rels = "http://schemas.openxmlformats.org/package/2006/relationships";

        /// <summary>
        /// Backing store the WordprocessingDocument is opened on; WriteTo copies its bytes as they
        /// stand after SaveParts.
        /// </summary>
        private MemoryStream m_stream;
        private WordprocessingDocument m_doc;
        /// <summary>
        /// Parts whose RootElement must be serialized back before writing; kept free of duplicates
        /// and emptied by SaveParts and Close.
        /// </summary>
        private List<OpenXmlPart> m_partsToSave = new List<OpenXmlPart>();
        /// <summary>
        /// When false, Save reports success without writing anything.
        /// </summary>
        private bool m_isEditable;
        private string m_fileName = "";
        private string m_error = "";

        public WordprocessingDocument Doc
        {
            get { return m_doc; }
        }

        public string Error
        {
            get { return m_error; }
        }

        public string FileName
        {
            get { return m_fileName; }
        }

        /// <summary>
        /// Copies the file into memory, so the file is not held open and is only changed by
        /// WriteTo. FileShare.ReadWrite lets a file that another process has open still be read.
        /// Any exception sets Error and returns false.
        /// </summary>
        public bool Open(string path, bool isEditable)
        {
            try
            {
                Close();
                m_stream = new MemoryStream();
                using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.CopyTo(m_stream);
                }
                // Opened for editing on the in-memory copy only.
                m_doc = WordprocessingDocument.Open(m_stream, true);
                m_fileName = path;
                return Opened(isEditable);
            }
            catch (Exception ex)
            {
                return Failed(ex);
            }
        }

        /// <summary>
        /// Builds a fresh package from the flat XML; the file name stays empty, so the result is
        /// meant to be written with WriteTo.
        /// </summary>
        public bool OpenXml(string xml, bool isEditable)
        {
            try
            {
                Close();
                XDocument xdoc = XDocument.Parse(xml);
                m_stream = new MemoryStream();
                Package package = Package.Open(m_stream, FileMode.Create, FileAccess.ReadWrite);
                FlatToOpc(xdoc, package);
                m_doc = WordprocessingDocument.Open(package);
                m_fileName = "";
                return Opened(isEditable);
            }
            catch (Exception ex)
            {
                return Failed(ex);
            }
        }

        /// <summary>
        /// Blank document with its settings part, not editable, so Save does nothing until WriteTo
        /// is given a path.
        /// </summary>
        public void New()
        {
            Close();
            m_stream = new MemoryStream();
            m_doc = WordprocessingDocument.Create(m_stream, WordprocessingDocumentType.Document);
            MainDocumentPart mainPart = m_doc.AddMainDocumentPart();
            mainPart.Document = DocxFormProc.CreateNewDocument();
            mainPart.AddNewPart<DocumentSettingsPart>().Settings = DocxFormProc.CreateDocSettings();
            m_fileName = "";
            m_isEditable = false;
            m_error = "";
        }

        public void AddPartToSave(OpenXmlPart part)
        {
            if (!m_partsToSave.Contains(part))
                m_partsToSave.Add(part);
        }

        /// <summary>
        /// Writes back to the opened path only for documents opened as editable.
        /// </summary>
        public bool Save()
        {
            return !m_isEditable || WriteTo(m_fileName);
        }

        /// <summary>
        /// SaveParts runs first so the stream holds the current XML. FileMode.Create truncates an
        /// existing file. On failure Error is set and false is returned.
        /// </summary>
        public bool WriteTo(string path)
        {
            try
            {
                SaveParts();
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    m_stream.WriteTo(fs);
                }
                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Any queued but unsaved edits are discarded along with the stream.
        /// </summary>
        public void Close()
        {
            if (m_doc != null)
                m_doc.Close();
            m_doc = null;
            m_stream = null;
            m_partsToSave.Clear();
        }

        /// <summary>
        /// Always returns true. If the preprocessor reports a change, the main part is queued, so
        /// those changes are written even when the caller edits nothing else.
        /// </summary>
        private bool Opened(bool isEditable)
        {
            m_isEditable = isEditable;
            m_error = "";
            if (new DocxPreProcessor().ProcessFile(this))
                AddPartToSave(m_doc.MainDocumentPart);
            return true;
        }

        private bool Failed(Exception ex)
        {
            m_error = ex.Message;
            m_doc = null;
            m_stream = null;
            return false;
        }

        /// <summary>
        /// The order matters: part roots are serialized into their parts first, then the document
        /// and package are flushed, so the bytes reach m_stream before WriteTo copies it.
        /// </summary>
        private void SaveParts()
        {
            foreach (OpenXmlPart part in m_partsToSave)
            {
                if (part.RootElement != null)
                    part.RootElement.Save();
            }
            m_partsToSave.Clear();
            // the readers and processors also edit other parts' trees in place
            m_doc.Save();
            m_doc.Package.Flush();
        }

        /// <summary>
        /// Works in two passes. All content parts are created first, because a relationship is
        /// attached through GetPart on its source part, which must already exist.
        /// </summary>
        public static void FlatToOpc(XDocument xdoc, Package package)
        {
            List<XElement> relParts = new List<XElement>();
            foreach (XElement xPart in xdoc.Root.Elements(s_pkg + "part"))
            {
                string contentType = (string)xPart.Attribute(s_pkg + "contentType");
                // Relationship parts are not created directly; the package writes them itself from
                // the CreateRelationship calls in the second pass.
                if (contentType.EndsWith("relationships+xml"))
                {
                    relParts.Add(xPart);
                    continue;
                }
                Uri uri = new Uri((string)xPart.Attribute(s_pkg + "name"), UriKind.Relative);
                PackagePart part = package.CreatePart(uri, contentType, CompressionOption.Normal);
                using (Stream stream = part.GetStream(FileMode.Create))
                {
                    XElement xmlData = xPart.Element(s_pkg + "xmlData");
                    if (xmlData != null)
                    {
                        using (XmlWriter writer = XmlWriter.Create(stream))
                        {
                            // Only the first child element of xmlData is written as the part's
                            // XML.
                            xmlData.Elements().First().WriteTo(writer);
                        }
                    }
                    else
                    {
                        // Parts without xmlData are expected to carry base64 content in
                        // binaryData.
                        byte[] data = Convert.FromBase64String((string)xPart.Element(s_pkg + "binaryData"));
                        stream.Write(data, 0, data.Length);
                    }
                }
            }

            foreach (XElement xPart in relParts)
            {
                // "/word/_rels/document.xml.rels" holds the relationships of "/word/document.xml", "/_rels/.rels" the package's
                string relName = ((string)xPart.Attribute(s_pkg + "name")).Replace("_rels/", "");
                // For example, "/word/_rels/document.xml.rels" becomes "/word/document.xml.rels"
                // and then "/word/document.xml", while "/_rels/.rels" becomes "/.rels" and then
                // "/", which selects the package itself.
                string sourceName = relName.Substring(0, relName.Length - ".rels".Length);
                foreach (XElement rel in xPart.Descendants(s_rels + "Relationship"))
                {
                    TargetMode mode = (string)rel.Attribute("TargetMode") == "External" ? TargetMode.External : TargetMode.Internal;
                    // External targets may be absolute URLs; internal targets must be relative
                    // part names.
                    Uri target = new Uri((string)rel.Attribute("Target"), mode == TargetMode.External ? UriKind.RelativeOrAbsolute : UriKind.Relative);
                    string type = (string)rel.Attribute("Type");
                    string id = (string)rel.Attribute("Id");
                    if (sourceName == "/")
                        package.CreateRelationship(target, mode, type, id);
                    else
                        package.GetPart(new Uri(sourceName, UriKind.Relative)).CreateRelationship(target, mode, type, id);
                }
            }
            package.Flush();
        }

        /// <summary>
        /// Reverse of FlatToOpc. Parts whose content type ends in "xml" are embedded as XML
        /// elements, and all others as base64 marked with "store" compression.
        /// </summary>
        public static XDocument OpcToFlatOpc(Package package)
        {
            XElement root = new XElement(s_pkg + "package", new XAttribute(XNamespace.Xmlns + "pkg", s_pkg.NamespaceName));
            foreach (PackagePart part in package.GetParts())
            {
                XElement xPart = new XElement(s_pkg + "part",
                    new XAttribute(s_pkg + "name", part.Uri.OriginalString),
                    new XAttribute(s_pkg + "contentType", part.ContentType));
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    if (part.ContentType.EndsWith("xml"))
                    {
                        xPart.Add(new XElement(s_pkg + "xmlData", XElement.Load(stream)));
                    }
                    else
                    {
                        MemoryStream ms = new MemoryStream();
                        stream.CopyTo(ms);
                        xPart.Add(new XAttribute(s_pkg + "compression", "store"),
                            new XElement(s_pkg + "binaryData", Convert.ToBase64String(ms.ToArray())));
                    }
                }
                root.Add(xPart);
            }
            // The mso-application processing instruction marks the flat file as a Word document
            // for Office.
            return new XDocument(new XDeclaration("1.0", "UTF-8", "yes"),
                new XProcessingInstruction("mso-application", "progid=\"Word.Document\""), root);
        }
    }
}
