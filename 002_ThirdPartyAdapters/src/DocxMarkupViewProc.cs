/*
 * Holds a Word document in a MemoryStream, loaded either from a flat XML string turned into a
 * package or from a file's bytes. The current-position marker walks from field to field, and each
 * field can be replaced with builder content. The result is written back to a file or returned as
 * flat XML. Note text gathered by a DocxTextBuilder is appended to footnotes and endnotes that
 * already exist with the same id. New note ids come from a set of existing ids that is built
 * lazily and cleared on every open, so it is rebuilt from whichever document is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Packaging;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
    public class DocxMarkupViewProc : DocxBaseFormProc, INotesBroker
    {
        /// <summary>
        /// Backing store for the package in both open paths; SaveAs copies it to disk only when it
        /// is non-null.
        /// </summary>
        private MemoryStream m_stream;
        /// <summary>
        /// A null set means the footnote ids have not been scanned yet; the first CreateNewFootnote
        /// call fills it from the footnotes root.
        /// </summary>
        private HashSet<int> _footnoteIds;
        /// <summary>
        /// Highest footnote id seen or handed out so far; the next new id starts one above it.
        /// </summary>
        private int _lastFootnoteId;
        private HashSet<int> _endnoteIds;
        private int _lastEndnoteId;

        public DocxMarkupViewProc()
        {
            m_stream = null;
            m_doc = null;
            _footnoteIds = null;
            _endnoteIds = null;
            _lastFootnoteId = 0;
            _lastEndnoteId = 0;
        }

        /// <summary>
        /// Returns true only when m_doc ends up non-null; on any exception the message is stored in
        /// m_error and m_doc is cleared.
        /// </summary>
        public bool OpenXml(string xml)
        {
            try
            {
                StringReader sr = new StringReader(xml);
                XDocument xdoc = XDocument.Load(sr);
                m_stream = new MemoryStream();
                // The package is created empty over the new memory stream, FlatToOpc fills it from
                // the flat XML, and it is flushed before the Word document is opened on it.
                Package package = Package.Open(m_stream, FileMode.Create);
                DocxFile.FlatToOpc(xdoc, package);
                package.Flush();
                m_doc = WordprocessingDocument.Open(package);
                // The current-position marker starts on the main part, is reset, and has its
                // position registered with the marker repository before any field search.
                m_curPos = m_mkrRepository.CreateMarker(m_doc.MainDocumentPart);
                m_curPos.Reset();
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                m_bAtField = false;
                _footnoteIds = null;
                _endnoteIds = null;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                m_doc = null;
            }
            return m_doc != null;
        }

        //Open file only, no text operations
        public bool OpenFile(string fileName)
        {
            byte[] bytesInFile = null;
            try
            {
                // FileShare.ReadWrite lets the file be read even while another process holds it
                // open for writing; the whole file is read in one Read call.
                using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    long length = fs.Length;
                    bytesInFile = new byte[length];
                    fs.Read(bytesInFile, 0, (int)length);
                }
                m_stream = new MemoryStream();
                m_stream.Write(bytesInFile, 0, bytesInFile.Length);
                // The document is opened editable on the in-memory copy, so edits never touch the
                // source file until SaveAs writes them out.
                m_doc = WordprocessingDocument.Open(m_stream, true);
                m_curPos = m_mkrRepository.CreateMarker(m_doc.MainDocumentPart);
                m_curPos.Reset();
                // The delete start and end markers are both placed at the end of the document, and
                // then the repository is sorted.
                m_delStartMkr = m_mkrRepository.CreateMarker(m_doc.MainDocumentPart);
                m_delEndMkr = m_mkrRepository.CreateMarker(m_doc.MainDocumentPart);
                m_delStartMkr.SetPosToEnd();
                m_delEndMkr.SetPosToEnd();
                m_mkrRepository.Sort();
                m_bAtField = false;
                _footnoteIds = null;
                _endnoteIds = null;
                m_error = "";
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
            // Validate runs only after a successful open, because the failure path returns before
            // reaching it.
            Validate();
            return true;
        }

        #region INotesBroker Members
        /// <summary>
        /// A builder note whose id has no matching footnote or endnote in the document is skipped,
        /// and its paragraphs are not added anywhere. Each notes root is saved only when both the
        /// part and its root element exist.
        /// </summary>
        public void CompleteTextBuilderMerges(DocxTextBuilder txtBldr)
        {
            IEnumerable<DocxTextBuilder.NoteContent> lstFootNotes = txtBldr.GetFootnoteList();
            Footnote footNote;
            if (lstFootNotes != null)
            {
                foreach (DocxTextBuilder.NoteContent item in lstFootNotes)
                {
                    footNote = FindFootnote(item.Id);
                    if (footNote != null)
                    {
                        foreach (Paragraph p in item.ParaList)
                        {
                            footNote.AppendChild<Paragraph>(p);
                        }
                    }
                }
            }
            if (m_doc.MainDocumentPart.FootnotesPart != null && m_doc.MainDocumentPart.FootnotesPart.Footnotes != null)
            {
                m_doc.MainDocumentPart.FootnotesPart.Footnotes.Save();
            }
            
            //Endnotes
            lstFootNotes = txtBldr.GetEndnoteList();
            Endnote endNote;
            if (lstFootNotes != null)
            {
                foreach (DocxTextBuilder.NoteContent item in lstFootNotes)
                {
                    endNote = FindEndnote(item.Id);
                    if (endNote != null)
                    {
                        foreach (Paragraph p in item.ParaList)
                        {
                            endNote.AppendChild<Paragraph>(p);
                        }
                    }
                }
            }
            if (m_doc.MainDocumentPart.EndnotesPart != null && m_doc.MainDocumentPart.EndnotesPart.Endnotes != null)
            {
                m_doc.MainDocumentPart.EndnotesPart.Endnotes.Save();
            }        
        }
        #endregion
        
        /// <summary>
        /// Saving the main part and flushing the package brings the memory stream up to date before
        /// it is copied. FileMode.Create overwrites an existing file, and any exception goes to the
        /// caller because the method has no catch and always returns true.
        /// </summary>
        public bool SaveAs(string fileName)
        {
            m_doc.MainDocumentPart.Document.Save();
            m_doc.Package.Flush();
            if (m_stream != null)
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                    m_stream.WriteTo(fs);
            }
            return true;
        }


        public void Close()
        {
            m_doc.Close();
        }

        public DocxTextBuilder CreateTextBuilder()
        {
            return new DocxTextBuilder(this);
        }

        /// <summary>
        /// Returns a new stream holding the whole package as flat XML, or null with m_error set on
        /// failure. The stream's position is left after the written data, so a reader must rewind
        /// it first.
        /// </summary>
        public MemoryStream GetStream()
        {
            MemoryStream stream = new MemoryStream();
            try
            {
                m_doc.MainDocumentPart.Document.Save();
                m_doc.Package.Flush();
                XDocument xdoc = DocxFile.OpcToFlatOpc(m_doc.Package);
                xdoc.Save(stream);
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return null;
            }
            return stream;
        }

        /// <summary>
        /// The previous m_bAtField value is passed to the search, and the found position is written
        /// back to the repository so other markers stay in order.
        /// </summary>
        public bool GetNextField()
        {
            Validate();
            if (m_doc == null)
            {
                return false;
            }
            
            m_bAtField = FindNextFieldEx(ref m_curPos, m_bAtField, null);
            m_mkrRepository.UpdateMarkerPos(m_curPos);
            Validate();
            return m_bAtField;
        }

        /// <summary>
        /// Always returns true; the field text and whether the field sits in a table come from the
        /// current position.
        /// </summary>
        public bool GetFieldInfo(out string fldTxt, out bool inTbl)
        {
            inTbl = InTable();
            GetFieldText(out fldTxt);
            return true;
        }

        /// <summary>
        /// The field is deleted first, and the builder content is then inserted through the Insert
        /// overload that takes a builder.
        /// </summary>
        public bool FoldField(DocxTextBuilder txtBldr)
        {
            DeleteField();
            Insert(txtBldr);
            return true;
        }

        public void RemoveHrt()
        {
            DeleteEop();
        }

        public bool Insert(string text)
        {
            return Insert(text, false, null);
        }

        /// <summary>
        /// For example, existing ids 0, 1 and 5 give _lastFootnoteId 5, so the first call assigns 6
        /// and the next assigns 7. The new footnote is empty and is only appended to the root, so
        /// the caller fills it. On failure the out value stays null, m_error is set and false is
        /// returned.
        /// </summary>
        public bool CreateNewFootnote(out FootnoteEndnoteType newNote)
        {
            newNote = null;
            try
            {
                FootnotesPart fnp = m_doc.MainDocumentPart.FootnotesPart;
                if (fnp == null)
                {
                    fnp = m_doc.MainDocumentPart.AddNewPart<FootnotesPart>();
                }

                Footnotes footnotes = fnp.Footnotes;
                if (footnotes == null)
                {
                    fnp.Footnotes = footnotes = new Footnotes();
                }

                if (_footnoteIds == null)
                {
                    _lastFootnoteId = 0;
                    _footnoteIds = new HashSet<int>();
                    foreach (Footnote fn in footnotes)
                    {
                        // The id is converted to long and then narrowed to int for the set; a
                        // footnote without an id lands in the catch and makes the call return
                        // false.
                        int val = (int)(long)fn.Id;
                        _footnoteIds.Add(val);
                        if (val > _lastFootnoteId)
                        {
                            _lastFootnoteId = val;
                        }
                    }
                }
                int newId = _lastFootnoteId + 1;
                // Stepping past taken ids keeps the new id unique even if the set holds values
                // above the counter.
                while (_footnoteIds.Contains(newId))
                {
                    newId++;
                }
                _footnoteIds.Add(newId);
                _lastFootnoteId = newId;

                Footnote testNote = new Footnote();
                testNote.Id = newId;
                footnotes.AppendChild<Footnote>(testNote);
                newNote = testNote;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirrors CreateNewFootnote on the endnotes part, with its own id set and counter, so
        /// footnote and endnote ids are numbered separately.
        /// </summary>
        public bool CreateNewEndnote(out FootnoteEndnoteType newNote)
        {
            newNote = null;
            try
            {
                EndnotesPart enp = m_doc.MainDocumentPart.EndnotesPart;
                if (enp == null)
                {
                    enp = m_doc.MainDocumentPart.AddNewPart<EndnotesPart>();
                }

                Endnotes endnotes = enp.Endnotes;
                if (endnotes == null)
                {
                    enp.Endnotes = endnotes = new Endnotes();
                }

                if (_endnoteIds == null)
                {
                    _lastEndnoteId = 0;
                    _endnoteIds = new HashSet<int>();
                    foreach (Endnote en in endnotes)
                    {
                        int val = (int)(long)en.Id;
                        _endnoteIds.Add(val);
                        if (val > _lastEndnoteId)
                        {
                            _lastEndnoteId = val;
                        }
                    }
                }
                int newId = _lastEndnoteId + 1;
                while (_endnoteIds.Contains(newId))
                {
                    newId++;
                }
                _endnoteIds.Add(newId);
                _lastEndnoteId = newId;

                Endnote testNote = new Endnote();
                testNote.Id = newId;
                endnotes.AppendChild<Endnote>(testNote);
                newNote = testNote;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
            return true;
        }

    }
}
