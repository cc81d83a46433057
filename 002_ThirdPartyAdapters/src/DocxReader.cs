/*
 * Walks a Word document's element tree depth-first and reports tables, rows, cells and each text
 * character to overridable callbacks, which a subclass replaces to collect or react to content.
 * Open or OpenXml must succeed before Read. Along the way the walk leaves the main part to follow
 * header and footer references from section properties, and footnote, endnote and comment
 * references into their own parts. The visited sets make each such target walked at most once per
 * Read. m_part holds the part currently being walked so relationship ids resolve against it; every
 * detour saves it and restores it afterwards. A callback that returns false stops the whole walk.
 */
using System;
using System.Collections.Generic;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Packaging;

namespace MeldeRa
{
    public class DocxReader
    {
        /// <summary>
        /// Null until an open succeeds and again after Close; Read returns false while it is null.
        /// </summary>
        protected WordprocessingDocument m_doc;
        /// <summary>
        /// Owns the package; m_doc is only a reference taken from it in Init.
        /// </summary>
        internal DocxFile _file;

        /// <summary>
        /// Decides whether SaveAndClose writes changes back before closing.
        /// </summary>
        protected bool m_isEditable;
        /// <summary>
        /// Empty string means no error; the constructor and Init set it to "", so HasError can read
        /// its length without a null check.
        /// </summary>
        protected string m_error;

        /// <summary>
        /// Used as a set keyed by part URI string; the stored values are always null.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, Object> m_visitedParts;
        /// <summary>
        /// Part whose relationships VisitPart uses to resolve header and footer ids: the main part
        /// during Read, swapped while a detour runs, null outside Read.
        /// </summary>
        protected OpenXmlPart m_part;
        /// <summary>
        /// Comment ids are strings, while footnote and endnote ids below are longs, matching the
        /// types of the reference Id values they are compared with.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, Object> m_visitedCmts;
        protected System.Collections.Generic.Dictionary<long, Object> m_visitedFootnotes;
        protected System.Collections.Generic.Dictionary<long, Object> m_visitedEndnotes;

        public DocxReader()
        {
            m_doc = null;
            _file = new DocxFile();

            m_visitedParts = new System.Collections.Generic.Dictionary<string, Object>();
            m_visitedCmts = new System.Collections.Generic.Dictionary<string, Object>();
            m_visitedFootnotes = new System.Collections.Generic.Dictionary<long, Object>();
            m_visitedEndnotes = new System.Collections.Generic.Dictionary<long, Object>();

            m_error = "";
        }

        /// <summary>
        /// On failure only the file's error is copied; Init is skipped, so m_doc and m_isEditable
        /// keep their earlier values.
        /// </summary>
        public bool Open(string sFileName, bool isEditable)
        {
            if (!_file.Open(sFileName, isEditable))
            {
                m_error = _file.Error;
                return false;
            }

            Init(isEditable);
            return true;
        }

        /// <summary>
        /// Same as Open, but the document comes from an XML string instead of a file path.
        /// </summary>
        public bool OpenXml(string xml, bool isEditable)
        {
            if (!_file.OpenXml(xml, isEditable))
            {
                m_error = _file.Error;
                return false;
            }

            Init(isEditable);
            return true;
        }

        /// <summary>
        /// Clears the error left by any earlier failure, since this runs only after a successful
        /// open.
        /// </summary>
        private void Init(bool isEditable)
        {
            m_doc = _file.Doc;
            m_error = "";
            m_isEditable = isEditable;
        }

        /// <summary>
        /// The visited sets are cleared first so that a second Read walks every header, note and
        /// comment again.
        /// </summary>
        public virtual bool Read()
        {
            if (m_doc == null)
             {
                return false;
            }

            m_error = "";
            m_visitedParts.Clear();
            m_visitedCmts.Clear();
            m_visitedFootnotes.Clear();
            m_visitedEndnotes.Clear();
            // Must be set before the walk, because VisitPart resolves ids through
            // m_part.GetPartById.
            m_part = m_doc.MainDocumentPart;

            OpenXmlElement next = null;
            VisitTree(m_doc.MainDocumentPart.Document, ref next);

            m_part = null;

            // A callback stopping the walk does not by itself make Read return false; only a
            // message in m_error does.
            if (m_error.Length > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing if no document is open; afterwards Read returns false until the next open.
        /// </summary>
        public void Close()
        {
            if (m_doc != null)
            {
                _file.Close();
                m_doc = null;
            }
        }

        /// <summary>
        /// Saving happens only for documents opened as editable; in both cases the document is then
        /// closed.
        /// </summary>
        public void SaveAndClose()
        {
            if (m_doc != null)
            {
                if (m_isEditable)
                {
                    _file.Save();
                }

                Close();
            }
        }

        /// <summary>
        /// Delegates straight to the file object without checking m_doc, copying its error on
        /// failure.
        /// </summary>
        public bool WriteTo(string fileName)
        {
            if (_file.WriteTo(fileName))
            {
                return true;
            }
            else
            {
                m_error = _file.Error;
                return false;
            }
        }

        public string Error
        {
            get
            {
                return m_error;
            }
        }

        public bool HasError
        {
            get
            {
                return (m_error.Length > 0);
            }
        }

        /// <summary>
        /// Each hook returns true by default; a subclass returns false from any of them to abort
        /// the rest of the walk.
        /// </summary>
        protected virtual bool OnChar(char ch)
        {
            return true;
        }
        protected virtual bool OnBeginTable()
        {
            return true;
        }
        protected virtual bool OnEndTable()
        {
            return true;
        }
        protected virtual bool OnBeginRow()
        {
            return true;
        }
        protected virtual bool OnEndRow()
        {
            return true;
        }
        protected virtual bool OnBeginCell()
        {
            return true;
        }
        protected virtual bool OnEndCell()
        {
            return true;
        }

        /// <summary>
        /// Order per element: begin callback or per-character OnChar, then any detour into sections
        /// or notes, then the children, then the end callback. For a table with one row, one cell
        /// and the text "ab", the calls are OnBeginTable, OnBeginRow, OnBeginCell, OnChar('a'),
        /// OnChar('b'), OnEndCell, OnEndRow, OnEndTable.
        /// </summary>
        protected virtual bool VisitTree(DocumentFormat.OpenXml.OpenXmlElement root, ref OpenXmlElement afterRoot)
        {
            if (root is Table)
            {
                if (!OnBeginTable())
                {
                    return false;
                }
            }
            else if (root is TableRow)
            {
                if (!OnBeginRow())
                {
                    return false;
                }
            }
            else if (root is Text)
            {
                Text t = (Text)root;
                String s = t.Text;

                int n = s.Length;

                for (int i = 0; i < n; i++)
                {
                    if (!OnChar(s[i]))
                    {
                        return false;
                    }
                }
            }
            else if (root is TableCell)
            {
                if (!OnBeginCell())
                {
                    return false;
                }
            }

            // At the body the scan starts from the first child, so the headers and footers of the
            // first section are visited before any body content.
            if (root is Body)
            {
                OpenXmlElement child = root.FirstChild;
                if (child != null)
                {
                    if (!VisitSectProps(child))
                    {
                        return false;
                    }
                }
            }
            else if (root is SectionProperties)
            {
                OpenXmlElement p1 = root.Parent;
                if (p1 is ParagraphProperties)
                {
                    p1 = p1.Parent;
                    if (p1 is Paragraph)
                    {
                        p1 = p1.NextSibling();

                        if (!VisitSectProps(p1))
                        {
                            return false;
                        }
                    }
                }
            }
            else if (root is FootnoteReference)
            {
                if (!VisitFootnote((FootnoteReference)root))
                {
                    return false;
                }
            }
            else if (root is EndnoteReference)
            {
                if (!VisitEndnote((EndnoteReference)root))
                {
                    return false;
                }
            }
            else if (root is CommentReference)
            {
                if (!VisitComment((CommentReference)root))
                {
                    return false;
                }
            }

            OpenXmlElement child2 = root.FirstChild;
            while (child2 != null)
            {
                // The sibling is read before recursing and handed over by ref, so the loop
                // continues from whatever value comes back.
                OpenXmlElement next = child2.NextSibling();
                if (!VisitTree(child2, ref next))
                {
                    return false;
                }

                child2 = next;
            }


            // End events match on the local names "tbl" and "tr" rather than on types, while the
            // begin events above use types; cells use the type in both places.
            if (root.LocalName == "tbl")
            {
                if (!OnEndTable())
                {
                    return false;
                }
            }
            else if (root.LocalName == "tr")
            {
                if (!OnEndRow())
                {
                    return false;
                }
            }
            else if (root is TableCell)
            {
                if (!OnEndCell())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scans siblings from start until it finds either a paragraph whose first child is
        /// ParagraphProperties holding SectionProperties, or bare SectionProperties such as the
        /// body's last ones. It then visits the part of every header and footer reference in the
        /// first match only. A null start or no match returns true.
        /// </summary>
        protected bool VisitSectProps(OpenXmlElement start)
        {
            SectionProperties sp = null;
            OpenXmlElement run = start;
            while (run != null && sp == null)
            {
                if (run is Paragraph)
                {
                    OpenXmlElement apProp = run.FirstChild;
                    if (apProp is ParagraphProperties)
                    {
                        apProp = apProp.FirstChild;
                        while (apProp != null)
                        {
                            if (apProp is SectionProperties)
                            {
                                sp = (SectionProperties)apProp;
                                break;
                            }

                            apProp = apProp.NextSibling();
                        }
                    }
                }
                else if (run is SectionProperties)
                {
                    sp = (SectionProperties)run;
                    break;
                }

                run = run.NextSibling();
            }

            if (sp != null)
            {
                run = sp.FirstChild;

                while (run != null)
                {
                    // Both header and footer references derive from this type, so one test covers
                    // both.
                    if (run is HeaderFooterReferenceType)
                    {
                        HeaderFooterReferenceType h = (HeaderFooterReferenceType)run;

                        if (!VisitPart(h.Id.Value))
                        {
                            return false;
                        }
                    }

                    run = run.NextSibling();
                }
            }

            return true;
        }

        /// <summary>
        /// Linear search of the comments part for the first comment whose id matches. The id is
        /// recorded only after a match, so unknown ids leave no trace. A missing part, a missing
        /// root or no match returns true.
        /// </summary>
        protected bool VisitComment(CommentReference r)
        {
            WordprocessingCommentsPart cmtPart = m_doc.MainDocumentPart.WordprocessingCommentsPart;
            if (cmtPart != null)
            {
                Comments cmts = cmtPart.RootElement as Comments;
                if (cmts != null)
                {
                    OpenXmlElement run = cmts.FirstChild;
                    while (run != null)
                    {
                        OpenXmlElement next = run.NextSibling();

                        if (run is Comment)
                        {
                            Comment c = (Comment)run;
                            if (r.Id.Value == c.Id.Value)
                            {
                                if (m_visitedCmts.ContainsKey(r.Id.Value))
                                {
                                    return true;
                                }
                                m_visitedCmts.Add(r.Id.Value, null);

                                // Header or footer ids met inside the comment must resolve against
                                // the comments part, hence the swap and restore.
                                OpenXmlPart p = m_part;
                                m_part = (OpenXmlPart)cmtPart;

                                bool ret = VisitTree(c, ref next);
                                m_part = p;
                                return ret;
                            }
                        }
                        run = next;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Takes the shared base type, so the caller's FootnoteReference is accepted directly; ids
        /// are compared as longs. The lookup and visiting follow the same steps as VisitComment.
        /// </summary>
        protected bool VisitFootnote(FootnoteEndnoteReferenceType r)
        {
            FootnotesPart noteTxt = m_doc.MainDocumentPart.FootnotesPart;
            if (noteTxt != null)
            {
                Footnotes notes = noteTxt.RootElement as Footnotes;
                if (notes != null)
                {
                    OpenXmlElement run = notes.FirstChild;
                    while (run != null)
                    {
                        OpenXmlElement next = run.NextSibling();

                        if (run is Footnote)
                        {
                            Footnote fn = (Footnote)run;

                            if (r.Id.Value == fn.Id.Value)
                            {
                                if (m_visitedFootnotes.ContainsKey(r.Id.Value))
                                {
                                    return true;
                                }
                                m_visitedFootnotes.Add(r.Id.Value, null);

                                OpenXmlPart p = m_part;
                                m_part = (OpenXmlPart)noteTxt;

                                bool ret = VisitTree(fn, ref next);
                                m_part = p;
                                return ret;
                            }
                        }
                        run = next;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Mirrors VisitFootnote but searches the endnotes part and its own visited set.
        /// </summary>
        protected bool VisitEndnote(FootnoteEndnoteReferenceType r)
        {
            EndnotesPart noteTxt = m_doc.MainDocumentPart.EndnotesPart;
            if (noteTxt != null)
            {
                Endnotes notes = noteTxt.RootElement as Endnotes;
                if (notes != null)
                {
                    OpenXmlElement run = notes.FirstChild;
                    while (run != null)
                    {
                        OpenXmlElement next = run.NextSibling();

                        if (run is Endnote)
                        {
                            Endnote fn = (Endnote)run;

                            if (r.Id.Value == fn.Id.Value)
                            {
                                if (m_visitedEndnotes.ContainsKey(r.Id.Value))
                                {
                                    return true;
                                }
                                m_visitedEndnotes.Add(r.Id.Value, null);

                                OpenXmlPart p = m_part;
                                m_part = (OpenXmlPart)noteTxt;

                                bool ret = VisitTree(fn, ref next);
                                m_part = p;
                                return ret;
                            }
                        }
                        run = next;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Relationship ids are local to a part, so the lookup goes through m_part. The part is
        /// marked before walking it, so a header shared by several sections is walked once and a
        /// part that leads back to itself cannot recurse forever.
        /// </summary>
        protected bool VisitPart(string partId)
        {
            OpenXmlPart headerFooterPart = m_part.GetPartById(partId);
            if (headerFooterPart != null)
            {
                if (!IsPartVisited(headerFooterPart))
                {
                    SetPartVisited(headerFooterPart);
                    OpenXmlPart p = m_part;
                    m_part = headerFooterPart;

                    OpenXmlElement next = null;
                    bool ret = VisitTree(headerFooterPart.RootElement, ref next);
                    m_part = p;
                    return ret;
                }
                else
                {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// The URI string identifies a part across different sections and references.
        /// </summary>
        protected bool IsPartVisited(OpenXmlPart part)
        {
            return m_visitedParts.ContainsKey(part.Uri.ToString());
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so callers must check IsPartVisited first, as
        /// VisitPart does.
        /// </summary>
        protected void SetPartVisited(OpenXmlPart part)
        {
            m_visitedParts.Add(part.Uri.ToString(), null);
        }
    }
}
