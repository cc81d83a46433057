/*
 * Reads and edits a WordprocessingML document held as an Open XML element tree, through position
 * markers whose top level names a node, the absolute text offset where that node starts and an
 * offset within it. Forward and backward readers step between characters, paragraph marks and
 * table rows (the "code" nodes). The field search scans text for '«' and descends into headers,
 * footers, comments, footnotes and endnotes by pushing levels onto the marker. Edits split runs
 * and paragraphs to insert text, breaks, tabs and paragraphs, and delete ranges while keeping
 * bookmark-like range markers and section properties. Every split, insertion and deletion is
 * reported to the marker repository, and public methods record caught exceptions in m_error.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.Word;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocxDoc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument;
using WordDocType = DocumentFormat.OpenXml.WordprocessingDocumentType;
using XmlReader = System.Xml.XmlReader;
namespace MeldeRa
{
    public partial class DocxBaseFormProc : MarshalByRefObject
    {
        /// <summary>
        /// Predicate used by the tree searches below: as match it picks the node that ends a
        /// search, and as skip it picks nodes whose whole subtree is passed over.
        /// </summary>
        public delegate bool ElementTypeMatch(OpenXmlElement x);

        /// <summary>
        /// Kind of item a read returns. GetTextCode maps '«' to BeginHdFieldCode, '»' to
        /// EndHdFieldCode and any other character to TextCharCode. Paragraph and row nodes give
        /// ParagraphMarkCode and EndRowCode, and EndOfFileCode means no further item exists.
        /// </summary>
        public enum DocxCode
        {
            TextCharCode,
            BeginHdFieldCode,
            EndHdFieldCode,
            BeginTableCode,
            EndTableCode,
            BeginRowCode,
            EndRowCode,
            ParagraphMarkCode,
            EndOfFileCode,
            UnknownCode
        }

        public enum DestDepthOption
        {
            CurDestOnly,
            AllDest
        }

        /// <summary>
        /// Result kinds of FindNextFieldItem. FindNextField returns on Field every time, on
        /// EscapedChevron only when escaped chevrons are sought, and on Boundary only when
        /// boundaries are sought; any other kind makes it loop.
        /// </summary>
        internal enum FieldItemType
        {
            None,
            Field,
            EscapedChevron,
            Comment,
            Endnote,
            Footnote,
            Boundary,
            End
        }

        /// <summary>
        /// Written to FindFieldInfo.boundaryType by FindNextFieldItem. FieldBoundary is set for a
        /// found chevron. DestStart is set after descending into a header, footer, comment, note or
        /// new section, and DestEnd after popping back out of a level.
        /// </summary>
        public enum BoundaryType
        {
            NoBoundary,
            FieldBoundary,
            DestStart,
            DestEnd
        }

        /// <summary>
        /// Options and results passed by ref through the field search. The input fields steer the
        /// search, while boundaryType and foundEscapedChevron are reset by each FindNextFieldItem
        /// call and then set to report what stopped it.
        /// </summary>
        internal struct FindFieldInfo
        {
            /// <summary>
            /// When set, FindNextField and FindNextFieldInPara first step one character past the
            /// current offset, so the chevron already under the position is not found again.
            /// </summary>
            internal bool skipCurChevron;
            /// <summary>
            /// Makes FindNextField return on Boundary items and lets FindNextFieldItem report level
            /// entries and exits instead of passing through them.
            /// </summary>
            internal bool findBoundaries;
            /// <summary>
            /// Keeps the search inside the current marker level: it never pops to an outer level
            /// and never descends into headers, footers, notes or comments.
            /// </summary>
            internal bool curDestOnly;
            /// <summary>
            /// Optional callback. FindNextFieldItem calls it with a marker copied at the start of
            /// each scanned text span, plus the in-node offset where the scan of that span stopped.
            /// </summary>
            internal System.Action<DocxFormProcMkr, int> ProcessText;
            internal BoundaryType boundaryType;
            internal bool findEscapedChevrons;
            internal bool foundEscapedChevron;
            /// <summary>
            /// Upper limit for the node search. When null, FindNextFieldItemNode uses the bounding
            /// node of the marker's own top level.
            /// </summary>
            internal OpenXmlElement boundingNode;
        }

        /// <summary>
        /// Where GetAtEopPositions puts the left delete marker: end of the previous sibling, start
        /// or end of the current paragraph, or no marker at all but a flag for deleting the last
        /// paragraph mark.
        /// </summary>
        private enum DelFrom
        {
            PrevEnd,
            CurStart,
            CurEnd,
            FlagLastEop,
            None
        }

        /// <summary>
        /// Where GetAtEopPositions puts the right delete marker: start of the current paragraph,
        /// start of the next sibling, start of an ancestor's following sibling, or the end of the
        /// level.
        /// </summary>
        private enum DelTo
        {
            CurStart,
            NextStart,
            ParentSibStart,
            End,
            None
        }

        /// <summary>
        /// The open package. FindNextCode, FindPrevCode, ReadNextChar and Insert return early while
        /// it is null.
        /// </summary>
        protected DocxDoc m_doc;
        /// <summary>
        /// Registry of allocated markers. Each structural edit below reports to it, so that
        /// positions held elsewhere can be kept in line with the changed tree.
        /// </summary>
        protected DocxMkrRepository m_mkrRepository;
        /// <summary>
        /// The position used by the public calls that take no marker. It is re-registered through
        /// UpdateMarkerPos after each move, and Validate dereferences it.
        /// </summary>
        protected DocxFormProcMkr m_curPos;
        /// <summary>
        /// Cleared whenever the position moves or the text under it changes (SetPos, Insert,
        /// DeleteField, DeleteInternal). FindNextFieldEx takes such a flag as bAtField and uses it
        /// to skip the chevron at the position.
        /// </summary>
        protected bool m_bAtField;
        protected Queue<string> m_hiddenFieldQueue = new Queue<string>();

        /// <summary>
        /// Bit flags combined for NodeHasType, so FindDepthFirstNextNode can stop at any of several
        /// node kinds. For example, Text | Paragraph = 0x0005.
        /// </summary>
        [Flags]
        protected enum NodeType
        {
            Text        = 0x0001,
            SectProps   = 0x0002,
            Paragraph   = 0x0004
        }

        /// <summary>
        /// Ids of the comments, footnotes and endnotes already entered by ParseComment,
        /// ParseFootnote and ParseEndnote. Only the keys matter. A later reference to the same id
        /// is accepted but not descended into again, so shared content is scanned once.
        /// </summary>
        protected Dictionary<string, object> m_visitedCmts;
        protected Dictionary<long, object> m_visitedFootnotes;
        protected Dictionary<long, object> m_visitedEndnotes;

        /// <summary>
        /// Message of the last caught exception or SetError call. The empty string means no error,
        /// which is how HasError reads it.
        /// </summary>
        protected string m_error = "";

        /// <summary>
        /// While set, DeleteInternal deletes nothing and instead widens the pending range in
        /// m_delStartMkr and m_delEndMkr through AddToContiguousDelete. A start marker at its end
        /// means no range has been collected yet.
        /// </summary>
        protected bool m_inContiguousDelMode;
        protected DocxFormProcMkr m_delStartMkr;
        protected DocxFormProcMkr m_delEndMkr;
        /// <summary>
        /// Set by DeleteEop when the mark to delete is the last paragraph mark of its container.
        /// ProcessLastDelPara later reads and clears it to remove the trailing empty paragraph.
        /// </summary>
        protected bool m_delLastEop;

        /// <summary>
        /// Set once any doubled '«' (an escaped field marker) is seen during field searching;
        /// nothing in this class resets it.
        /// </summary>
        protected bool m_bHasEscapedFieldMkr;

    #region Constructor, Public & Internal Methods
    // ///////////////////////////////////
    public DocxBaseFormProc() {
      // Starts with no document and no current position. m_doc and m_curPos have to be set before
      // the reading and editing methods are called, since most of them dereference both.
      try
      {
        m_doc = null;
        m_mkrRepository = new DocxMkrRepository();
        m_curPos = null;
        m_bAtField = false;
        m_error = "";
        m_visitedCmts = new Dictionary<string, object>();
        m_visitedFootnotes = new Dictionary<long, object>();
        m_visitedEndnotes = new Dictionary<long, object>();
        m_delLastEop = false;
      }
      catch (Exception e)
      {
        m_error = e.Message;
      }
    }

    /// <summary>
    /// Runs the marker and repository self-checks only when validation is enabled, showing a
    /// message box and returning false on the first failure. Most methods call it before and after
    /// their work and ignore the result.
    /// </summary>
    internal bool Validate()
    {
      if (!DocxUtil.IsDocxValidationEnabled())
        return true;

      if (!m_curPos.Validate())
      {
        MessageBox.Show("A validation error has occurred. Please contact technical support.");
        return false;
      }
      if (!m_mkrRepository.Validate())
      {
        MessageBox.Show("A validation error has occurred. Please contact technical support.");
        return false;
      }
      return true;
    }

    /* ValidateBkmks takes the document and creates a hashset of bookmark ids, and fills that
     * hashset with ids recursively by:
     *  1) Check that the id does NOT already exists in the hashset. If it does exist, there
     *  has been a major BUG, display a message to contact technical support, and return false.
     *  If the id does NOT already exist in the hashset, then add it.
     *  2) Recursively call on child nodes.
     */
    internal bool ValidateBkmks()
    {
        if (!DocxUtil.IsDocxValidationEnabled())
            return true;

        HashSet<string> ids = new HashSet<string>();

        return ValidateBkmks(m_doc.MainDocumentPart.Document, ids);
    }

    internal bool ValidateBkmks(OpenXmlElement root, HashSet<string> ids)
    {
        // Only BookmarkStart ids are collected, so a BookmarkEnd sharing an id with its start is
        // not treated as a duplicate.
        if (root is BookmarkStart)
        {
            BookmarkStart bkmkStart = (BookmarkStart)root;
            if (ids.Contains(bkmkStart.Id.Value))
            {
                MessageBox.Show("A bookmark validation error has occurred. Please contact technical support.");
                return false;
            }
            ids.Add(bkmkStart.Id.Value);
        }

        for (OpenXmlElement child = root.FirstChild; child != null; child = child.NextSibling())
        {
            if (!ValidateBkmks(child, ids))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Creates a marker on the main document part through the repository, which keeps track of it
    /// until FreeMarker deletes it. Returns null and records the message if creation throws.
    /// </summary>
    public DocxFormProcMkr AllocMarker()
    {
      try
      {
        Validate();
        DocxFormProcMkr mkr = m_mkrRepository.CreateMarker(m_doc.MainDocumentPart);
        Validate();
        return mkr;
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return null;
      }
    }

    /// <summary>
    /// A null marker is ignored. Otherwise the marker is removed from the repository, so it is no
    /// longer adjusted by later edits.
    /// </summary>
    public void FreeMarker(DocxFormProcMkr mkr)
    {
      try
      {
        if (mkr == null)
          return;

        m_mkrRepository.DeleteMarker(mkr);
      }
      catch (Exception e)
      {
        m_error = e.Message;
      }
    }

    /// <summary>
    /// Copies the current position into mkr and re-registers mkr so the repository tracks its new
    /// place. The current position itself does not change.
    /// </summary>
    public void GetPos(DocxFormProcMkr mkr)
    {
      try
      {
        if (mkr == null)
          return;

        Validate();
        mkr.Duplicate(m_curPos);
        m_mkrRepository.UpdateMarkerPos(mkr);
        Validate();
      }
      catch (Exception e)
      {
        m_error = e.Message;
      }
    }

    /// <summary>
    /// Moves the current position to a copy of mkr. Clearing m_bAtField makes the next field search
    /// start at the new spot without skipping a chevron there.
    /// </summary>
    public void SetPos(DocxFormProcMkr mkr)
    {
      try
      {
        if (mkr == null)
          return;

        Validate();
        m_curPos.Duplicate(mkr);
        m_mkrRepository.UpdateMarkerPos(m_curPos);
        Validate();
        m_bAtField = false;
      }
      catch (Exception e)
      {
        m_error = e.Message;
      }
    }

    /// <summary>
    /// Walks ancestors of the current node looking for a cell, row or table. A position at the
    /// start of a Table node itself counts as before the table, so it answers false.
    /// </summary>
    public bool InTable()
    {
      try
      {
        Validate();
        OpenXmlElement node = m_curPos.TopLevel.Node;
        if (node is Table && m_curPos.TopLevel.AtNodeStart)
          return false;

        while (node != null && !(node is TableCell) && !(node is TableRow) && !(node is Table))
          node = node.Parent;

        Validate();
        return node != null;
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Writes sValue into the named document variable, creating the variable when it does not
    /// exist. Returns false when the lookup yields nothing or throws.
    /// </summary>
    public bool SetDocVar(string sName, string sValue)
    {
      try
      {
        DocumentVariable psVar = GetDocVarElement(sName, true);

        if (psVar == null)
        {
          Validate();
          return false;
        }
        psVar.Val = sValue;

        return true;
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return false;
      }
    }

    /// <summary>
    /// sValue stays empty when the variable is missing or the lookup throws.
    /// </summary>
    public void GetDocVar(string sName, out string sValue)
    {
      sValue = "";
      try
      {
        Validate();

        DocumentVariable psVar = GetDocVarElement(sName, false);
        if (psVar != null)
          sValue = (string)psVar.Val;
        else
          sValue = "";

        Validate();
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return;
      }
    }

    /// <summary>
    /// Removes the named variable element and returns false when none exists. Unlike the other
    /// public members, it does not catch exceptions.
    /// </summary>
    public bool DeleteDocVar(string name)
    {
        DocumentVariable psVar = GetDocVarElement(name, false);
        if (psVar != null)
        {
            psVar.Remove();
            return true;
        }

        return false;
    }

    // Non-DocX internal functions ======================================

    protected DocumentVariable GetDocVarElement(string sName, bool bAdd)
    {
      // Looks through the settings' DocumentVariables for the first variable with a matching name,
      // and appends a new one when bAdd is set. Any exception is recorded and the result is null.
      DocumentVariables psVars = null;
      DocumentVariable psVar = null;
      DocumentVariable vr = null;

      try
      {
        psVars = m_doc.MainDocumentPart.DocumentSettingsPart.Settings.ChildElements.First<DocumentVariables>();

        if (psVars == null)
        {
          psVars = new DocumentVariables();
          m_doc.MainDocumentPart.DocumentSettingsPart.Settings.AppendChild(psVars);
        }

        if (psVars != null)
        {
          foreach (DocumentVariable var in psVars)
          {
            if (var.Name == sName)
            {
              vr = var;
              break;
            }
          }

          if (vr == null && bAdd)
          {
            psVar = new DocumentVariable();
            psVar.Name = sName;
            psVars.AppendChild(psVar);
            vr = psVar;
          }
        }
      }
      catch (Exception e)
      {
        m_error = e.Message;
        vr = null;
      }

      return vr;
    }

    /// <summary>
    /// Inserts the builder's paragraphs at the current position. If the builder also carries
    /// end-of-row text, the position moves to the last text of the row's last cell, that text is
    /// inserted there, and the saved position is restored.
    /// </summary>
    protected void Insert(DocxTextBuilder txtBldr)
    {
        Insert(txtBldr.GetParagraphs());

        if (txtBldr.HasEndOfRowText)
        {
            // Copied before the move so that SetPos can put the current position back once the
            // end-of-row text has been inserted.
            DocxFormProcMkr mkrPos = new DocxFormProcMkr(m_curPos);
            if (!GetEndOfRowInsPos(m_curPos))
                return;

            m_mkrRepository.UpdateMarkerPos(m_curPos);
            Insert(txtBldr.EndOfRowText());
            SetPos(mkrPos);
        }
    }

    /// <summary>
    /// The first incoming paragraph's children, apart from its properties, are spliced into the
    /// current paragraph after the current run. Each later paragraph is cloned as a new paragraph
    /// after it and given the current paragraph's properties. Inserted runs keep their own
    /// formatting and gain each property of the current run they lack.
    /// </summary>
    protected void Insert(IEnumerable<Paragraph> paragraphs)
    {
        Validate();

        // Only a position on a Text node can take paragraphs; any other position leaves the
        // document unchanged.
        if (!m_curPos.TopLevel.IsTextLevel() ||
            !(m_curPos.TopLevel.Node is Text))
        {
            return;
        }

        TextMkrLevel textMark = (TextMkrLevel)m_curPos.TopLevel;

        Text node = (Text)textMark.Node;

        // Splits the run at the in-node offset, so the text after the position moves into a new
        // sibling run and the inserted runs land between the two halves.
        if (textMark.TxtOffset < node.Text.Length)
            SplitAt(m_curPos, node.Parent.Parent);

        // Both property sets are cloned, so overlaying and reusing them cannot alter the run or
        // paragraph the position came from. A missing set is treated as empty.
        RunProperties rprInsProps = GetRunProps(m_curPos);
        rprInsProps = rprInsProps == null ? new RunProperties() : (RunProperties)rprInsProps.CloneNode(true);

        Paragraph para = GetPara(m_curPos);

        ParagraphProperties parProps = para.ParagraphProperties;
        parProps = parProps == null ? new ParagraphProperties() : (ParagraphProperties)parProps.CloneNode(true);

        // Don't carry over section properties.
        parProps.SectionProperties = null;

        OpenXmlElement runInsTo = GetRun(m_curPos);
        int nTextLen = 0;
        int nParas = 0;
        OpenXmlElement lastInserted = null;
        // nTextLen sums the text of every incoming paragraph and is later used to move the marker
        // past all of it.
        foreach (Paragraph paraIns in paragraphs)
        {
            nTextLen += paraIns.InnerText.Length;
            if (nParas == 0)
            {
                foreach (OpenXmlElement child in paraIns)
                {
                    if (child is ParagraphProperties == false)
                    {
                        OpenXmlElement clone = child.CloneNode(true);

                        Run run = clone as Run;
                        if (run != null)
                        {
                            RunProperties clonePropsRun = run.RunProperties;
                            if (clonePropsRun == null)
                            {
                                run.RunProperties = clonePropsRun = new RunProperties();
                            }
                            OverlayProps(rprInsProps, clonePropsRun);
                        }
                        runInsTo.InsertAfterSelf(clone);
                        runInsTo = clone;
                        lastInserted = clone;
                    }
                }
            }
            else
            {
                // Each later paragraph is a deep clone whose properties are replaced by a clone of
                // the current paragraph's properties, with the section properties already cleared.
                Paragraph paraDup = (Paragraph)paraIns.CloneNode(true);
                paraDup.ParagraphProperties = (ParagraphProperties)parProps.CloneNode(true);

                foreach (OpenXmlElement child in paraDup)
                {
                    if (child is Run)
                    {
                        if (((Run)child).RunProperties == null)
                            ((Run)child).RunProperties = new RunProperties();
                        OverlayProps(rprInsProps, ((Run)child).RunProperties);
                    }
                }

                para.InsertAfterSelf(paraDup);
                para = paraDup;
                lastInserted = paraDup;
            }
            nParas++;
        }

        // An empty run with the insertion formatting goes after the last inserted item, so the
        // position can rest right after the inserted text. With several paragraphs, it goes after
        // the last child of the last new paragraph.
        if (lastInserted != null)
        {
            OpenXmlElement lastIns = lastInserted;
            if (nParas > 1 && lastIns is Paragraph)
            {
                // lastIns is a Paragraph only when later paragraphs were added, and its last child
                // then becomes the anchor for the new run.
                lastIns = lastIns.LastChild;
            }

            Run runNew = null;
            if (lastIns != null)
            {
                runNew = new Run();
                runNew.RunProperties = (RunProperties)rprInsProps.CloneNode(true);
                runNew.AppendChild(new Text(""));
                lastIns.InsertAfterSelf(runNew);
            }

            // Reports nTextLen inserted characters to the repository before the current marker is
            // moved.
            m_mkrRepository.InsertionUpdate(m_curPos, nTextLen, false);

            if (runNew != null)
            {
                textMark.Node = runNew.LastChild;
                // NodeTxtOffset + TxtOffset is the absolute position before the insertion, and
                // adding nTextLen gives the position after it. For example, 40 + 3 + 12 = 55
                // becomes node offset 55 with in-node offset 0 in the new empty Text.
                textMark.SetTxtOffset(textMark.NodeTxtOffset + textMark.TxtOffset + nTextLen, 0, false);
            }
            else
            {
                // Without an anchor run, the marker goes to the end of the last code node of the
                // inserted content. The node offset is reduced by that node's length, so node
                // offset plus in-node offset still equals the absolute position after the
                // insertion.
                OpenXmlElement lastText = FindLastCodeNodeEx(lastInserted);
                int lastTextLen = 0;
                if (lastText is Text)
                    lastTextLen = ((Text)lastText).Text.Length;
                textMark.Node = lastText;
                textMark.SetTxtOffset(textMark.NodeTxtOffset + textMark.TxtOffset + nTextLen - lastTextLen,
                    lastTextLen, false);
            }

            m_mkrRepository.UpdateMarkerPos(m_curPos);
        }
        Validate();
    }

    /// <summary>
    /// Moves mkr to the end of the last Text in the last cell of its row, computing the new node
    /// offset from the text passed on the way. Returns false when mkr is not a text level or not
    /// inside a row.
    /// </summary>
    protected bool GetEndOfRowInsPos(DocxFormProcMkr mkr)
    {
      TextMkrLevel textMark;

      if (!mkr.TopLevel.IsTextLevel())
        return false;

      textMark = (TextMkrLevel)mkr.TopLevel;

      Text txtNode = GetEndOfRowTextNode(mkr.TopLevel.Node);
      if (txtNode == null)
        return false;

      // Already on that Text: only the in-node offset moves to its end.
      if ((object)txtNode == (object)mkr.TopLevel.Node)
      {
        textMark.TxtOffset = ((Text)txtNode).Text.Length;
        textMark.AtNodeStart = false;
        return true;
      }

      // nOffset starts with the full length of the current Text, whose start is NodeTxtOffset, and
      // adds each text leaf before the target. For example, a current 5-character text and leaves
      // of 3 and 4 before a 6-character target raise the node offset by 12 and set the in-node
      // offset to 6.
      int nOffset = 0;
      if (textMark.Node is Text)
      {
        Text textRun = (Text)textMark.Node;
        nOffset = textRun.Text.Length;
      }

      OpenXmlElement node = textMark.Node;
      while (FindNextTextLeaf(ref node) && node != txtNode)
        nOffset += ((Text)node).Text.Length;

      textMark.Node = txtNode;
      textMark.SetTxtOffset(textMark.NodeTxtOffset + nOffset, txtNode.Text.Length, false);

      return true;
    }

    /// <summary>
    /// Finds the enclosing row, its last cell, that cell's last paragraph, that paragraph's last
    /// run and that run's last child. An empty paragraph, run or Text is created wherever one is
    /// missing. Returns null when cur is outside a row or the row has no cell.
    /// </summary>
    protected Text GetEndOfRowTextNode(OpenXmlElement cur)
    {
      Text textEOR = null;
      Run runToAppendTo = null;
      OpenXmlElement node = cur;

      while (node != null && !(node is TableRow))
          node = node.Parent;

      if (node == null) {
          return null;
      }

      TableRow row = (TableRow)node;

      node = row.LastChild;
      while (node != null && !(node is TableCell))
          node = node.PreviousSibling();

      if (node == null) {
          return null;
      }

      TableCell cell = (TableCell)node;

      //find the last paragraph
      node = cell.LastChild;
      while (node != null && !(node is Paragraph))
          node = node.PreviousSibling();

      Paragraph para = (Paragraph)node;

      if (node == null)
      {
          textEOR = new Text();
          runToAppendTo = new Run(textEOR);
          para = new Paragraph(runToAppendTo);
          cell.AppendChild(para);
      }

      //check for run
      if (runToAppendTo == null)
      {
          node = para.LastChild;
          while (node != null && !(node is Run))
              node = node.PreviousSibling();

          runToAppendTo = (Run)node;

          if (runToAppendTo == null)
          {
              textEOR = new Text();
              runToAppendTo = new Run(textEOR);
              para.AppendChild(runToAppendTo);
          }
      }

      //find last text node
      if (textEOR == null)
      {
          node = runToAppendTo.LastChild;
          if (node is Text)
              textEOR = (Text)node;

          if (textEOR == null) {
              textEOR = new Text();
              runToAppendTo.AppendChild(textEOR);
          }
      }

      return textEOR;
    }

    private ParagraphProperties GetParaProps(DocxFormProcMkr mkr)
    {
      Paragraph para = GetPara(mkr);
      if (para == null)
        return null;
      return para.ParagraphProperties;
    }

    internal static Paragraph GetPara(DocxFormProcMkr mkr)
    {
        return GetPara(mkr.TopLevel.Node);
    }

    /// <summary>
    /// Nearest Paragraph at or above child; null when child is null or lies outside any paragraph.
    /// </summary>
    internal static Paragraph GetPara(OpenXmlElement child)
    {
        OpenXmlElement node = child;
        while (node != null && !(node is Paragraph))
            node = node.Parent;

        return (Paragraph)node;
    }

    private RunProperties GetRunProps(DocxFormProcMkr mkr)
    {
      Run run = GetRun(mkr);
      if (run == null)
        return null;
      return run.RunProperties;
    }

    private Run GetRun(DocxFormProcMkr mkr)
    {
      OpenXmlElement node = mkr.TopLevel.Node;
      while (node != null && !(node is Run))
        node = node.Parent;

      return (Run)node;
    }

    /// <summary>
    /// Appends to dst deep clones of those src properties whose element name and namespace dst
    /// lacks, so settings already on dst win. For example, src bold and italic with dst italic only
    /// leaves dst with italic and a copied bold.
    /// </summary>
    private void OverlayProps(RunProperties src, RunProperties dst)
    {
        List<OpenXmlElement> lstSrcNotInDest = new List<OpenXmlElement>();

        foreach (OpenXmlElement childSrc in src.Elements())
        {
            if (!HasChildOfType(dst, childSrc.NamespaceUri, childSrc.LocalName))
            {
                lstSrcNotInDest.Add(childSrc.CloneNode(true));
            }
        }

        foreach (OpenXmlElement childSrc in lstSrcNotInDest)
        {
            dst.AppendChild(childSrc);
        }
    }

    private bool HasChildOfType(OpenXmlElement parent, string namespaceUri, string localName)
    {
        foreach (var child in parent.ChildElements)
        {
            if (child.LocalName == localName && child.NamespaceUri == namespaceUri)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Inserts at the current position. m_bAtField is cleared because the text under the position
    /// is about to change.
    /// </summary>
    public bool Insert(string txt, bool insBefEop, string fontName)
    {
        m_bAtField = false;
        return Insert(txt, insBefEop, fontName, m_curPos);
    }

        /// <summary>
        /// Inserts plain text at the marker. CR, LF, or a CR-LF or LF-CR pair each become one break
        /// element, a tab becomes a tab element, and the 0xB6 character followed by CR and LF
        /// splits the paragraph. All other characters are inserted as text between those elements.
        /// Returns false when there is no document, no node, or an exception.
        /// </summary>
        public bool Insert(string txt, bool insBefEop, string fontName, DocxFormProcMkr at)
        {
            int i, p, len;
            char c, cNext;
            TextMkrLevel textAt;

            try
            {
                Validate();

                if (m_doc == null)
                    return false;

                textAt = at.TopLevel as TextMkrLevel;

                if (textAt.Node == null)
                    return false;

                // Descends to the leaf at the marker before inserting. A marker at the end is
                // moved to the last insertion position of the document instead.
                FindLeafPos(at);

                if (at.AtEnd)
                    FindLastInsPos(at);

                // With insBefEop the marker steps back over a paragraph mark. If the previous item
                // is not one, the flag is dropped so the marker is not moved forward again
                // afterwards.
                if (insBefEop && !MoveBeforeEop(at))
                    insBefEop = false;

                textAt = (TextMkrLevel)at.TopLevel;

                // A paragraph or run without a text leaf gets an empty run and/or Text appended,
                // so that there is a Text node to insert into.
                if (textAt.Node is Paragraph)
                {
                    Run run = new Run();
                    run.RunProperties = new RunProperties();

                    textAt.Node.Append(run);
                    textAt.Node = run;
                }

                if (textAt.Node is Run)
                {
                    Text newText = new Text();

                    textAt.Node.Append(newText);
                    textAt.Node = newText;
                }

                if (!(textAt.Node is Text))
                {
                    DocxUtil.CreateInsertPos(at);
                }

                // The font is applied before any text goes in. FormatPos isolates the position in
                // its own run, so the inserted characters take the font and the neighbouring text
                // keeps its old one.
                if (fontName != null && fontName.Length > 0)
                    FormatPos(at, fontName);

                len = txt.Length;

                // p marks the start of the pending plain span. Each special character first
                // flushes txt[p..i) as text, then inserts its element.
                p = 0;
                for (i = 0; i < len; i++)
                {
                    c = txt[i];

                    // Process carriage return or line feed.
                    if (c == '\r' || c == '\n')
                    {
                        if (p < i)
                            InsertText(txt.Substring(p, i - p), at);

                        InsertElement(new DocumentFormat.OpenXml.Wordprocessing.Break(), at);

                        // If CR-LF or LF-CR pair of chars, tread them as one physical char.
                        if (i + 1 < len)
                        {
                            cNext = txt[i + 1];
                            if ((cNext == '\r' || cNext == '\n') && c != cNext)
                            {
                                // For example, "a\r\nb" gives text a, one break and text b, while
                                // "a\r\rb" gives two breaks, because only two different line
                                // characters are paired.
                                i++;
                            }
                        }

                        p = i + 1;
                    }
                    else if (c == '\t')
                    {
                        if (p < i)
                            InsertText(txt.Substring(p, i - p), at);

                        InsertElement(new TabChar(), at);
                        p = i + 1;
                    }
                    else if (c == 0xB6 && i + 2 < len && txt[i + 1] == '\r' && txt[i + 2] == '\n')
                    {
                        if (p < i)
                            InsertText(txt.Substring(p, i - p), at);

                        // The 0xB6, CR, LF triple becomes a single paragraph split, and i skips
                        // the CR and LF.
                        InsertEop(at);
                        i += 2;
                        p = i + 1;
                    }
                }

                // Flushes the trailing span; after the loop i equals len.
                if (p < i)
                    InsertText(txt.Substring(p, i - p), at);

                // Returns the marker to the far side of the paragraph mark it was moved before,
                // and re-registers it.
                if (insBefEop)
                {
                    MovePastEop(at);
                    m_mkrRepository.UpdateMarkerPos(at);
                }

                Validate();
                return true;
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Current-position form of InsertElement; m_curPos is re-registered afterwards.
        /// </summary>
        internal void InsertElement(OpenXmlElement elem)
        {
            InsertElement(elem, m_curPos);
            m_mkrRepository.UpdateMarkerPos(m_curPos);
        }

        /// <summary>
        /// Splits the marker's Text in two inside its run, places elem between the halves, and
        /// moves the marker to the start of the right half. The absolute offset is kept.
        /// </summary>
        internal void InsertElement(OpenXmlElement elem, DocxFormProcMkr at)
        {
            SplitAt(at, at.TopLevel.Node.Parent);
            TextMkrLevel textAt = (TextMkrLevel)at.TopLevel;

            textAt.Node.InsertAfterSelf(elem);
            textAt.Node = elem.NextSibling();
            textAt.SetTxtOffset(textAt.NodeTxtOffset + textAt.TxtOffset, 0, true);
        }

        internal void InsertText(string txt)
        {
            InsertText(txt, m_curPos);
            m_mkrRepository.UpdateMarkerPos(m_curPos);
        }

        /// <summary>
        /// Splices txt into the Text at the in-node offset, reports the insertion, and advances the
        /// in-node offset past the new characters. For example, "abcd" at offset 2 with "XY"
        /// becomes "abXYcd" with offset 4.
        /// </summary>
        internal void InsertText(string txt, DocxFormProcMkr at)
        {
            TextMkrLevel textAt = (TextMkrLevel)at.TopLevel;
            Text sub = (Text)textAt.Node;
            StringBuilder sb = new StringBuilder(sub.Text);
            sb.Insert(textAt.TxtOffset, txt);
            DocxUtil.SetNodeText(sub, sb.ToString());

            m_mkrRepository.InsertionUpdate(at, txt.Length, false);
            textAt.SetTxtOffset(textAt.NodeTxtOffset, textAt.TxtOffset + txt.Length, false);
            m_mkrRepository.UpdateMarkerPos(at);
        }

    internal bool InsertEop()
    {
        return InsertEop(m_curPos);
    }

    /// <summary>
    /// Splits from the marker's Text up to the paragraph's parent, which produces a second
    /// paragraph after the current one holding the text after the position. The marker moves to the
    /// split-off Text at the head of that paragraph, keeping the absolute offset. Returns false
    /// outside a paragraph or a text level.
    /// </summary>
    internal bool InsertEop(DocxFormProcMkr pos)
    {
        if (!pos.TopLevel.IsTextLevel())
            return false;

        TextMkrLevel textAt = (TextMkrLevel)pos.TopLevel;

        Paragraph paraFrom = GetParaNode(pos.TopLevel.Node);
        if (paraFrom != null)
        {
            OpenXmlElement nodeRightSplit;
            SplitAt(pos, paraFrom.Parent, out nodeRightSplit);

            textAt.Node = nodeRightSplit;
            textAt.SetTxtOffset(textAt.NodeTxtOffset + textAt.TxtOffset, 0, true);
            m_mkrRepository.UpdateMarkerPos(pos);
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the offset is 0 and no earlier sibling Text in the run has characters; empty Text
    /// siblings do not count.
    /// </summary>
    internal bool PosStartsRun(TextMkrLevel lvlTxt)
    {
      OpenXmlElement sibling;

      if (lvlTxt.TxtOffset > 0)
        return false;

      for (sibling = lvlTxt.Node.PreviousSibling(); sibling != null; sibling = sibling.PreviousSibling())
        if (sibling is Text && ((Text)sibling).Text.Length > 0)
          return false;

      return true;
    }

    /// <summary>
    /// True when the offset is at or past the end of the Text, or the node is not a Text, and no
    /// later sibling Text in the run has characters.
    /// </summary>
    internal bool PosEndsRun(TextMkrLevel lvlTxt)
    {
      OpenXmlElement node, sibling;
      int nLen;

      node = lvlTxt.Node;
      if (node is Text)
      {
        nLen = ((Text)node).Text.Length;

        if (lvlTxt.TxtOffset < nLen)
          return false;
      }

      for (sibling = node.NextSibling(); sibling != null; sibling = sibling.NextSibling())
        if (sibling is Text && ((Text)sibling).Text.Length > 0)
          return false;
      return true;
    }

    /// <summary>
    /// Isolates the position in a run of its own and sets all four font slots to fontName. This
    /// only acts on a Text at a text level.
    /// </summary>
    protected void FormatPos(DocxFormProcMkr pos, string fontName)
    {
      if (!pos.TopLevel.IsTextLevel())
        return;

      TextMkrLevel textAt = (TextMkrLevel)pos.TopLevel;

      if (!(textAt.Node is Text))
        return;

      Text textNode = (Text)textAt.Node;
      Run runNode = (Run)textAt.Node.Parent;

      // Text precedes the position in the run, so the run is split. The marker moves to the first
      // non-property child of the new right run, which becomes runNode.
      if (!PosStartsRun(textAt))
      {
        SplitAt(pos, textAt.Node.Parent.Parent);

        runNode = (Run)runNode.NextSibling();
        OpenXmlElement child = runNode.FirstChild;
        if (child is RunProperties)
          child = child.NextSibling();
        textAt.Node = child;

        textAt.SetTxtOffset(textAt.NodeTxtOffset + textAt.TxtOffset, 0, true);

        m_mkrRepository.UpdateMarkerPos(pos);
      }

      if (!PosEndsRun(textAt))
      {
        // Text follows the position, so the run is split again at the same spot. The following
        // text moves to a further run and keeps its old font, leaving runNode with the Text the
        // insertion goes into.
        SplitAt(pos, textAt.Node.Parent.Parent);
      }

      RunProperties rp = runNode.RunProperties;
      if (rp == null)
      {
        runNode.RunProperties = rp = new RunProperties();
      }

      RunFonts rf = rp.RunFonts;
      if (rf == null)
      {
        rp.RunFonts = rf = new RunFonts();
      }

      rf.Ascii = fontName;
      rf.HighAnsi = fontName;
      rf.Hint = FontTypeHintValues.Default;
      rf.ComplexScript = fontName;
      rf.EastAsia = fontName;
    }

    /// <summary>
    /// Reads one item backwards on a copy. The marker takes the copy's position only when that item
    /// is a paragraph mark, and is untouched otherwise.
    /// </summary>
    protected bool MoveBeforeEop(DocxFormProcMkr pos)
    {
      char ch;
      DocxFormProcMkr mkr = new DocxFormProcMkr(pos);

      DocxCode c = FindPrevCode(ref mkr, out ch);
      if (c == DocxCode.ParagraphMarkCode)
      {
        pos.Duplicate(mkr);
        return true;
      }
      return false;
    }

    /// <summary>
    /// From a Text inside a run inside a paragraph, moves to the first Text of the next sibling
    /// paragraph. A run is created after the paragraph properties, and an empty Text after the run
    /// properties, when missing. The absolute offset is kept and the in-node offset reset. Returns
    /// false when the next sibling is not a paragraph.
    /// </summary>
    protected bool MovePastEop(DocxFormProcMkr pos)
    {
        OpenXmlElement node;
        Paragraph par;
        TextMkrLevel textAt;

        node = pos.TopLevel.Node;
        if (node is Text && pos.TopLevel is TextMkrLevel)
        {
            textAt = (TextMkrLevel)pos.TopLevel;
            node = node.Parent;
            if (node is Run)
            {
                node = node.Parent;
                if (node is Paragraph)
                {
                    node = node.NextSibling();
                    if (node is Paragraph)
                    {
                        par = (Paragraph)node;

                        OpenXmlElement child = par.FirstChild;
                        ParagraphProperties parProps = null;
                        if (child is ParagraphProperties)
                        {
                            parProps = (ParagraphProperties)child;
                            child = child.NextSibling();
                        }

                        if (!(child is Run))
                        {
                            child = new Run();
                            if (parProps != null)
                                parProps.InsertAfterSelf(child);
                            else
                                par.InsertAt(child, 0);
                        }

                        node = child;
                        child = node.FirstChild;
                        RunProperties runProps = null;
                        if (child is RunProperties)
                        {
                            runProps = (RunProperties)child;
                            child = child.NextSibling();
                        }

                        if (!(child is Text))
                        {
                            child = new Text();
                            if (runProps != null)
                                runProps.InsertAfterSelf(child);
                            else
                                node.InsertAt(child, 0);
                        }

                        node = child;

                        textAt.Node = node;
                        textAt.SetTxtOffset(textAt.TxtOffset + textAt.NodeTxtOffset, 0, true);

                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Steps one item back. Inside a Text with a positive offset it just decrements the offset and
    /// returns that character's code. Otherwise it moves to the previous code node, skipping empty
    /// texts: a Text gives its last character, a Paragraph a paragraph mark, a TableRow a row end.
    /// Reaching the document start resets the marker.
    /// </summary>
    protected DocxCode FindPrevCode(ref DocxFormProcMkr mkr, out char ch)
    {
      ch = '\0';

      if (m_doc == null || mkr == null || mkr.AtStart)
        return DocxCode.EndOfFileCode;

      if (!mkr.TopLevel.IsTextLevel())
        return DocxCode.EndOfFileCode;

      TextMkrLevel textAt = mkr.TopLevel as TextMkrLevel;

      OpenXmlElement node = textAt.Node;
      if (node != null && node is Text)
      {
        Text textRun = (Text)node;
        string sTxtRun = textRun.Text;

        if (textAt.TxtOffset > 0)
        {
          textAt.TxtOffset -= 1;
          // AtNodeStart records whether the offset reached 0, for example going from offset 1 to 0
          // while reading the node's first character.
          textAt.AtNodeStart = (textAt.TxtOffset == 0);
          ch = sTxtRun[textAt.TxtOffset];
          return GetTextCode(ch);
        }
      }

      if (!FindPrevCodeNode(ref node))
      {
        mkr.Reset();
        return DocxCode.EndOfFileCode;
      }

      while (node is Text)
      {
        Text textRun = (Text)node;
        string sTxtRun = textRun.Text;

        if (sTxtRun.Length > 0)
          break;

        if (!FindPrevCodeNode(ref node))
        {
          mkr.Reset();
          return DocxCode.EndOfFileCode;
        }
      }

      textAt.Node = node;
      if (node is Text)
      {
        Text txtNode = (Text)node;
        string sText = txtNode.Text;
        // The node offset moves back by the new node's length and the in-node offset points at its
        // last character. For example, a 4-character node entered from node offset 20 gets node
        // offset 16 and in-node offset 3.
        textAt.SetTxtOffset(textAt.NodeTxtOffset - sText.Length, sText.Length - 1, false);

        if (sText.Length > 0)
          ch = sText[sText.Length - 1];
        return GetTextCode(ch);
      }

      // Non-text code nodes carry no characters. Offset 0 with AtNodeStart false places the marker
      // on the node's end mark.
      textAt.TxtOffset = 0;
      textAt.AtNodeStart = false;

      if (node is Paragraph)
        return DocxCode.ParagraphMarkCode;
      if (node is TableRow)
        return DocxCode.EndRowCode;
      return DocxCode.UnknownCode;
    }

    /// <summary>
    /// Repeats the backward step until it lands on a code node or runs out of nodes.
    /// </summary>
    protected bool FindPrevCodeNode(ref OpenXmlElement node)
    {
      while (FindPrevLeafOrCodeNode(ref node) && !IsCodeNode(node))
      {
      }

      return (node != null);
    }

    /// <summary>
    /// Backward step. It first descends through last children and stops at the first code node met
    /// on the way down. Without children it takes the previous sibling, or an ancestor's previous
    /// sibling skipping range markers such as bookmarks, and descends from there the same way.
    /// </summary>
    private bool FindPrevLeafOrCodeNode(ref OpenXmlElement node)
    {
        if (m_doc == null)
            return false;

        if (node == null)
            return false;

        OpenXmlElement child = node.LastChild;

        if (child != null)
        {
            for (OpenXmlElement grandchild = child; grandchild != null; grandchild = grandchild.LastChild)
            {
                if (IsCodeNode(child))
                {
                    node = child;
                    return true;
                }
                child = grandchild;
            }
            node = child;
            return true;
        }

        child = node.PreviousSibling();
        if (child == null)
        {
            for (OpenXmlElement parent = node.Parent; parent != null; parent = parent.Parent)
            {
                child = parent.PreviousSibling();
                while (child != null && IsCrossStructureNode(child))
                    child = child.PreviousSibling();

                if (child != null)
                {
                    break;
                }
            }
        }

        if (child != null)
        {
            for (OpenXmlElement grandchild = child; grandchild != null; grandchild = grandchild.LastChild)
            {
                if (IsCodeNode(child))
                {
                    node = child;
                    return true;
                }
                child = grandchild;
            }
        }

        node = child;
        return (node != null);
    }

    /* InsertAtTextLevel returns true if it successfully inserts element, otherwise false. */
    protected bool InsertAtTextLevel(DocxFormProcMkr mkr, OpenXmlElement node)
    {
        bool bInserted = false;

        Validate();

        TextMkrLevel txtMark = mkr.TopLevel as TextMkrLevel;

        OpenXmlElement nodeMkr = mkr.TopLevel.Node;
        string sText = "";

        if (nodeMkr is Text)
        {
            Text text = (Text)nodeMkr;
            sText = text.Text;
        }

        OpenXmlElement parent = nodeMkr.Parent;

        OpenXmlElement insBefore = null;
        OpenXmlElement insAfter = null;

        // If position at the end of its current node, insert after
        if(txtMark.TxtOffset == sText.Length)
        {
            if (sText.Length == 0 && txtMark.AtNodeStart)
            {
                insBefore = nodeMkr;
            }
            else
                insAfter = nodeMkr;
        }
        else if (txtMark.TxtOffset == 0)
        {
            //def: inserting at the beginning of the current text leaf
            insBefore = nodeMkr;
        }
        else
        {
            //we are not at the beginning or end of the current text leaf
            //so we need to split the current text node and insert in the middle
            SplitAt(mkr, parent);
            insAfter = nodeMkr;
        }

        /* Insert "comment", "footnote", or reference element before or after. */
        if (parent != null && txtMark != null)
        {
            if (insAfter != null)
            {
                parent.InsertAfter(node, insAfter);
                txtMark.Node = node;
                txtMark.NodeTxtOffset = txtMark.NodeTxtOffset + txtMark.TxtOffset;
                txtMark.TxtOffset = 0;
                txtMark.AtNodeStart = false;
            }
            else if (insBefore != null)
            {
                parent.InsertBefore(node, insBefore);

                OpenXmlElement runChild = null;
                // If the node inserted before is a Run, the marker goes to that run's first Text
                // so it stays on a text node.
                if (insBefore is Run)
                {
                    runChild = insBefore.FirstChild;
                    while (runChild != null && !(runChild is Text))
                        runChild = runChild.NextSibling();
                }
                txtMark.Node = runChild ?? insBefore;
                txtMark.NodeTxtOffset = txtMark.NodeTxtOffset + txtMark.TxtOffset;
                txtMark.TxtOffset = 0;
                txtMark.AtNodeStart = true;
            }
            else
            {
                parent.AppendChild(node);
            }

            Validate();
            bInserted = true;
        }
        return bInserted;
    }

    /// <summary>
    /// Places node as a sibling of the marker's run. Before the run when the position starts it;
    /// otherwise the run is split, node goes between the halves, and the marker moves to the start
    /// of the right half.
    /// </summary>
    protected bool InsertAtRunLevel(DocxFormProcMkr mkr, OpenXmlElement node)
    {
        TextMkrLevel txtMark = mkr.TopLevel as TextMkrLevel;

        OpenXmlElement nodeMark = mkr.TopLevel.Node;
        if(nodeMark is Text)
        {
            Text text = (Text)nodeMark;
            string sText = text.Text;
        }

        if (nodeMark is Text)
        {
            nodeMark = nodeMark.Parent;
        }

        OpenXmlElement parent = nodeMark.Parent;

        if (PosStartsRun(txtMark))
        {
            parent.InsertBefore(node, nodeMark);
        }
        else
        {
            OpenXmlElement rightSplit;
            SplitAt(mkr, parent, out rightSplit);
            txtMark.Node = rightSplit;
            txtMark.SetTxtOffset(txtMark.NodeTxtOffset + txtMark.TxtOffset, 0, false);

            parent.InsertAfter(node, nodeMark);
        }
        return true;
    }

        protected void SplitAt(DocxFormProcMkr mkr, OpenXmlElement root)
        {
            OpenXmlElement nodeRightSplit;
            SplitAt(mkr, root, out nodeRightSplit);
        }

        /// <summary>
        /// Cuts the tree at the marker from its node up to, but not including, root. The Text is
        /// divided at the in-node offset. At each ancestor below root, a shallow clone takes the
        /// right part plus every later sibling and gets copied run or paragraph properties, and the
        /// top clone is inserted after the original under root. rightNew is the clone of the
        /// marker's own node.
        /// </summary>
        protected void SplitAt(DocxFormProcMkr mkr, OpenXmlElement root, out OpenXmlElement rightNew)
        {
            rightNew = null;

            // Assumed that root is ancestor of mkr.node.
            TextMkrLevel textAt = mkr.TopLevel as TextMkrLevel;
            OpenXmlElement node = textAt.Node;

            // Without a node, or with the node already at root, there is nothing to split and
            // rightNew stays null.
            if (node == null || node == root)
                return;

            OpenXmlElement sibling = node.CloneNode(false);
            OpenXmlElement nodeRight = sibling;
            rightNew = nodeRight;

            Text textNode = node as Text;
            Text textNodeRight = nodeRight as Text;
            // For example, "abcdef" at offset 2 keeps "ab" and the clone gets "cdef". The split
            // and the new right Text are reported to the repository.
            if (textNode != null && textNodeRight != null)
            {
                string textTextNodeOrig = textNode.Text;
                DocxUtil.SetNodeText(textNode, textTextNodeOrig.Remove(textAt.TxtOffset, textTextNodeOrig.Length - textAt.TxtOffset));
                DocxUtil.SetNodeText(textNodeRight, textNodeRight.Text.Remove(0, textAt.TxtOffset));

                m_mkrRepository.SplitUpdate(mkr, sibling);
            }

            while(node != null)
            {
                OpenXmlElement parent = node.Parent;
                if (parent == root)
                    break;

                // Properties are not siblings after node, so they stay on the original.
                // DuplicateProperties gives the clone its own copy.
                OpenXmlElement grandparentClone = parent.CloneNode(false);
                grandparentClone.AppendChild(sibling);

                OpenXmlElement succ = node.NextSibling();
                OpenXmlElement oldSucc;
                while (succ != null)
                {
                    oldSucc = succ.NextSibling();
                    succ.Remove();
                    grandparentClone.AppendChild(succ);
                    succ = oldSucc;
                }

                DuplicateProperties(parent, grandparentClone);

                node = parent;
                sibling = grandparentClone;
            }

            root.InsertAfter(sibling, node);
        }

        /// <summary>
        /// Deep-copies run or paragraph properties from src to dst. Other element types are left as
        /// cloned, and nothing is copied when src has none.
        /// </summary>
        internal static void DuplicateProperties(OpenXmlElement src, OpenXmlElement dst)
        {
            if (src is Run)
            {
                Run runSrc = (Run)src;
                Run runDst = (Run)dst;
                if (runSrc.RunProperties != null)
                    runDst.RunProperties = (RunProperties)runSrc.RunProperties.CloneNode(true);
            }
            else if (src is Paragraph)
            {
                Paragraph paraSrc = (Paragraph)src;
                Paragraph paraDst = (Paragraph)dst;
                if (paraSrc.ParagraphProperties != null)
                    paraDst.ParagraphProperties = (ParagraphProperties)paraSrc.ParagraphProperties.CloneNode(true);
            }
        }

    /// <summary>
    /// Reads characters forward from a copy of the current position until character 187 or the end,
    /// and returns them without that character. The current position does not move. FindNextChar
    /// starts one past the current offset, so the character under the position is not included.
    /// </summary>
    public bool GetFieldText(out string txt)
    {
      txt = "";
      try
      {
        Validate();
        if (m_doc == null)
          return false;

        char ch;
        DocxFormProcMkr mkr = new DocxFormProcMkr(m_doc.MainDocumentPart);

        mkr.Duplicate(m_curPos);

        StringBuilder sb = new StringBuilder();

        while (!mkr.AtEnd)
        {
          if (!ReadNextChar(ref mkr, out ch))
            break;

          if (ch == 187)
            break;

          sb.Append(ch);
        }

        txt = sb.ToString();

        Validate();
        return true;
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Scans forward from the current position to character 187 and moves one past it, then deletes
    /// from the position to there. The closing character is therefore removed too. Returns false if
    /// a read fails.
    /// </summary>
    public bool DeleteField()
    {
      try
      {
        Validate();

        m_bAtField = false;

        char c = '\0';
        DocxFormProcMkr mkrStart = new DocxFormProcMkr(m_curPos);
        DocxFormProcMkr mkrEnd = new DocxFormProcMkr(m_curPos);
        while (!mkrEnd.AtEnd && c != 187)
        {
          if (!ReadNextChar(ref mkrEnd, out c))
            return false;

          if (c == 187)
          {
            TextMkrLevel textAt = mkrEnd.TopLevel as TextMkrLevel;
            // The read left the offset on character 187; adding one puts the end marker just after
            // it.
            textAt.TxtOffset = textAt.TxtOffset + 1;
            textAt.AtNodeStart = false;
            break;
          }
        }

        return Delete(ref mkrStart, ref mkrEnd);
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return false;
      }
    }


    /// <summary>
    /// Deletes the range and then moves the current position to endPos, unless endPos is the
    /// current position itself.
    /// </summary>
    public bool Delete(ref DocxFormProcMkr startPos, ref DocxFormProcMkr endPos)
    {
      try
      {
        Validate();

        bool b = DeleteInternal(ref startPos, ref endPos, false);
        if (endPos != null && endPos != m_curPos)
          SetPos(endPos);

        Validate();

        return b;
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Removes content between two markers in one part. When both are on the same Text, the
    /// characters between the offsets are cut. Otherwise the start Text keeps its head, the end
    /// Text keeps its tail, and Delete removes everything between and merges the start paragraph
    /// into the following one. The repository is told, the current position is re-homed if it was
    /// in the range, and an unregistered endPos is shifted back.
    /// </summary>
    internal bool DeleteInternal(ref DocxFormProcMkr startPos, ref DocxFormProcMkr endPos,
      bool keepStartParaProps)
    {
      DocxFormProcMkr mkrStart;
      char c;
      DocxFormProcMkr mkrEnd;
      int nMergeSize, nMarkerAdjust;
      TextMkrLevel textFixMkr;
      bool bHasCurPos;
      int dummy;

      m_bAtField = false;

      if (startPos == null)
        return false;

      // Nothing follows a marker at the end, so there is nothing to delete.
      if (startPos.AtEnd)
        return true;

      // A start-of-document marker is replaced by one on the first code item; an empty document
      // counts as already deleted.
      if (startPos.AtStart)
      {
        mkrStart = new DocxFormProcMkr(m_doc.MainDocumentPart);
        if (FindNextCode(ref mkrStart, out c) == DocxCode.EndOfFileCode)
          return true;
      }
      else
      {
        mkrStart = new DocxFormProcMkr(startPos);
      }

      TableRow rowStart;

      // A start that begins a table row is widened to the whole row node, so Delete removes the
      // row rather than its content.
      if (StartsTableRow(mkrStart, out rowStart))
      {
        mkrStart.TopLevel.Node = rowStart;
        mkrStart.TopLevel.AtNodeStart = true;
      }

      // A null endPos means "delete up to the current position".
      mkrEnd = endPos == null ? m_curPos : endPos;

      if (m_inContiguousDelMode)
      {
        AddToContiguousDelete(mkrStart, mkrEnd);
        return true;
      }

      bHasCurPos = true;
      // A current position at or after the end lies outside the deleted range, so it is left to
      // the repository update alone.
      if (mkrEnd.TopLevel.IsTextLevel() && DocxFormProcMkr.CompareTo(m_curPos, mkrEnd) >= 0)
        bHasCurPos = false;

      if (mkrStart.TopLevel.Part != mkrEnd.TopLevel.Part)
        return false;

      // Captured before anything is removed: the first code node under the end node, used later to
      // re-home the current position.
      OpenXmlElement nodePosFirst = FindFirstCodeNodeEx(mkrEnd.TopLevel.Node);

      nMergeSize = 0;
      nMarkerAdjust = 0;
      OpenXmlElement nCmnPreSib = null;

      if (mkrStart.TopLevel.Node == mkrEnd.TopLevel.Node)
      {
        if (mkrStart.TopLevel.Node is Text)
        {
          TextMkrLevel textStart = (TextMkrLevel)mkrStart.TopLevel;
          TextMkrLevel textEnd = (TextMkrLevel)mkrEnd.TopLevel;

          Text textRun = (Text)textStart.Node;
          string sText = textRun.Text;

          // For example, "hello world" with offsets 2 and 7 becomes "he" + "orld", and 5 is added
          // to nMarkerAdjust.
          DocxUtil.SetNodeText(textRun, sText.Substring(0, textStart.TxtOffset) + sText.Substring(textEnd.TxtOffset, sText.Length - textEnd.TxtOffset));

          nMarkerAdjust += textEnd.TxtOffset - textStart.TxtOffset;
        }
      }
      else
      {
        Text text;
        string sText;
        int len;

        if (mkrStart.TopLevel.IsTextLevel() &&
          mkrStart.TopLevel.Node is Text)
        {
          TextMkrLevel textAt = (TextMkrLevel)mkrStart.TopLevel;

          text = (Text)textAt.Node;
          sText = text.Text;
          len = sText.Length;

          DocxUtil.SetNodeText(text, sText.Substring(0, textAt.TxtOffset));

          // nMarkerAdjust counts the characters removed ahead of endPos: the start node's tail,
          // the end node's head, and, through dummy, the text Delete removes between them.
          nMarkerAdjust += len - textAt.TxtOffset;
        }

        if (mkrEnd.TopLevel.IsTextLevel() &&
          mkrEnd.TopLevel.Node is Text)
        {
          TextMkrLevel textAt = (TextMkrLevel)mkrEnd.TopLevel;

          text = (Text)textAt.Node;
          sText = text.Text;
          len = sText.Length;

          DocxUtil.SetNodeText(text, sText.Substring(textAt.TxtOffset, len - textAt.TxtOffset));

          nMarkerAdjust += textAt.TxtOffset;
        }

        Delete(mkrStart, mkrEnd, out dummy, ref nMergeSize, ref nCmnPreSib, keepStartParaProps);
        nMarkerAdjust += dummy;
      }

      m_mkrRepository.DeletionUpdate(startPos, mkrEnd, nCmnPreSib);

      // The current position was inside the range and the range spanned nodes, so it moves to the
      // surviving node at the start's absolute offset. It prefers the end node's first code node,
      // then the last merged node, then the end of the level, then the end node itself.
      if (bHasCurPos &&
        mkrStart.TopLevel.Node != mkrEnd.TopLevel.Node &&
        mkrStart.TopLevel.IsTextLevel() &&
        m_curPos.TopLevel.IsTextLevel() && !m_curPos.TopLevel.AtEnd)
      {
        TextMkrLevel posAt = (TextMkrLevel)m_curPos.TopLevel;
        TextMkrLevel end = (TextMkrLevel)mkrStart.TopLevel;

        if (nodePosFirst != null &&
          (nodePosFirst.Parent is Run ||
          nodePosFirst.Parent is Paragraph))
        {
          posAt.Node = nodePosFirst;
          posAt.SetTxtOffset(end.NodeTxtOffset + end.TxtOffset, 0, true);
        }
        else
        {
          OpenXmlElement cmnPreSibFirst = null;

          if (nCmnPreSib != null)
          {
            cmnPreSibFirst = FindFirstCodeNodeEx(nCmnPreSib);
          }

          if (cmnPreSibFirst != null &&
            (cmnPreSibFirst.Parent is Run ||
              cmnPreSibFirst.Parent is Paragraph))
          {
            posAt.Node = cmnPreSibFirst;

            if (cmnPreSibFirst is Text)
            {
              int nOffset = ((Text)cmnPreSibFirst).Text.Length;
              // A merged Text is entered at its end, so its length comes off the node offset. For
              // example, absolute 30 and a 6-character node give node offset 24 and in-node offset
              // 6.
              posAt.SetTxtOffset(end.NodeTxtOffset + end.TxtOffset - nOffset, nOffset, false);
            }
            else
            {
              posAt.SetTxtOffset(end.NodeTxtOffset + end.TxtOffset, 0, false);
            }
          }
          else if (mkrEnd.TopLevel.AtEnd)
          {
            posAt.SetPosToEnd();
          }
          else
          {
            posAt.Node = mkrEnd.TopLevel.Node;
            posAt.SetTxtOffset(end.NodeTxtOffset + end.TxtOffset, 0, true);
          }
        }
      }

      if (endPos != null &&
        !m_mkrRepository.HasMarker(endPos) &&
        endPos.TopLevel.IsTextLevel())
      {
        textFixMkr = (TextMkrLevel)endPos.TopLevel;

        // For example, nMarkerAdjust 7 with in-node offset 10 leaves offset 3. With offset 4, the
        // remaining 3 come off the node offset and the in-node offset becomes 0.
        if (textFixMkr.TxtOffset >= nMarkerAdjust)
          textFixMkr.TxtOffset = textFixMkr.TxtOffset - nMarkerAdjust;
        else
        {
          textFixMkr.NodeTxtOffset = textFixMkr.NodeTxtOffset - (nMarkerAdjust - textFixMkr.TxtOffset);
          textFixMkr.TxtOffset = 0;
        }

        Paragraph para = GetPara(nCmnPreSib);
        OpenXmlElement lastTextNodeFix;

        // When paragraphs were merged and endPos sits on the merged paragraph node, it moves to
        // the end of the last text leaf that was merged, and the node offset drops by that leaf's
        // length.
        if (nMergeSize > 0 &&
          !m_mkrRepository.HasMarker(endPos) &&
          endPos.TopLevel.Node == para &&
          FindLastTextLeaf(nCmnPreSib, out lastTextNodeFix))
        {
          textFixMkr = (TextMkrLevel)endPos.TopLevel;

          int nLastTxtLenFix = GetTreeTextLen(lastTextNodeFix);
          textFixMkr.Node = lastTextNodeFix;
          textFixMkr.SetTxtOffset(textFixMkr.NodeTxtOffset - nLastTxtLenFix, nLastTxtLenFix, false);
        }
      }
      m_mkrRepository.UpdateMarkerPos(m_curPos);
      return true;
    }

    /// <summary>
    /// True when nothing but a paragraph mark follows the current position in its paragraph and
    /// GetAtEopPositions finds a way to delete that mark.
    /// </summary>
    public bool AtEop()
    {
      try
      {
        Validate();

        bool b = AtEop(m_curPos);

        Validate();

        return b;
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return false;
      }
    }

    public bool AtEop(DocxFormProcMkr pos)
    {
      try
      {
        DocxFormProcMkr mkrLeft, mkrRight;
        bool bLastEop, deletingStartPara;

        return GetAtEopPositions(pos, out mkrLeft, out mkrRight, out bLastEop, out deletingStartPara);
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return false;
      }
    }


    /// <summary>
    /// Deletes the paragraph mark at the current position. If the position then starts a paragraph
    /// carrying section properties, a level is pushed for the next section properties after it, so
    /// later reads see that section's headers and footers.
    /// </summary>
    public bool DeleteEop()
    {
      try
      {
        Validate();

        DocxFormProcMkr endMkr;

        bool b = DeleteEop(m_curPos, false, out endMkr);

        if (b && m_curPos.TopLevel.AtNodeStart)
        {
          Paragraph parNodeCurPos = m_curPos.TopLevel.Node as Paragraph;
          if (parNodeCurPos != null)
          {
            if (IsSectionBreak(parNodeCurPos))
              ParseForNextSectPropsEx(m_curPos);
          }
        }

        m_mkrRepository.UpdateMarkerPos(m_curPos);

        Validate();

        return b;
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Same deletion, but the surviving paragraph takes the start paragraph's properties while
    /// keeping its own section properties.
    /// </summary>
    public bool DeleteEopAfterInsert()
    {
      try
      {
        Validate();
        DocxFormProcMkr endMkr;
        bool b = DeleteEop(m_curPos, true, out endMkr);
        Validate();
        return b;
      }
      catch (Exception e)
      {
        m_error = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Collects every bookmark start and end inside para and removes them from it. They are
    /// appended to the previous sibling paragraph, or, when that is not a paragraph, put at the
    /// front of the next sibling paragraph, so deleting para does not take them with it.
    /// </summary>
    internal void MoveParaBookmarks(Paragraph para)
    {
      List<OpenXmlElement> lstAdjacentParaSibs = new List<OpenXmlElement>();
      OpenXmlElement node;
      if(FindFirstLeaf(para, out node))
      {
        do
        {
          if (node is BookmarkStart || node is BookmarkEnd)
            lstAdjacentParaSibs.Add(node);
        }
        while(FindDepthFirstNextNode(ref node, para));
      }

      foreach (OpenXmlElement bkmkNode in lstAdjacentParaSibs)
        bkmkNode.Remove();

      OpenXmlElement parPrev;
      if (para.PreviousSibling() is Paragraph)
      {
        parPrev = para.PreviousSibling();
        parPrev.Append(lstAdjacentParaSibs);
        return;
      }

      OpenXmlElement parNext;
      if (para.NextSibling() is Paragraph)
      {
        parNext = para.NextSibling();
        foreach (OpenXmlElement bkmkNode in lstAdjacentParaSibs)
          parNext.PrependChild(bkmkNode);
      }
    }

    /// <summary>
    /// Deletes an end-of-paragraph mark, returning the position of the surviving
    /// paragraph text marker in an out variable.
    /// </summary>
    internal bool DeleteEop(DocxFormProcMkr pos, bool keepStartParaProps, out DocxFormProcMkr endMkr)
    {
      endMkr = null;

      DocxFormProcMkr mkrLeft;
      DocxFormProcMkr mkrRight;
      bool bLastEop;
      bool deletingStartPara;
      if (!GetAtEopPositions(pos, out mkrLeft, out mkrRight, out bLastEop, out deletingStartPara))
        return false;

      // Recorded for ProcessLastDelPara. The last mark itself is not deleted here; DeleteEop only
      // flags it and returns true.
      m_delLastEop = bLastEop;

      if (!bLastEop)
      {
        // Move any bookmarks of the paragraph being removed so as to not delete them.
        Paragraph paraBk = mkrLeft.TopLevel.AtNodeStart && (mkrLeft.TopLevel.Node is Paragraph) ?
          (Paragraph)mkrLeft.TopLevel.Node :
          !mkrRight.TopLevel.AtNodeStart && mkrRight.TopLevel.Node is Paragraph ?
          (Paragraph)mkrRight.TopLevel.Node :
          null;

        if (paraBk != null)
          MoveParaBookmarks(paraBk);

        DeleteInternal(ref mkrLeft, ref mkrRight, keepStartParaProps);

        // The left marker's node may have been removed by the merge; in that case the right marker
        // names the surviving place.
        endMkr = new DocxFormProcMkr(mkrLeft.TopLevel.IsOrphanedNode() ? mkrRight : mkrLeft);
      }
      return true;
    }

    /// <summary>
    /// Handles a flagged last paragraph mark. The body's last paragraph-level entity is removed
    /// only when it is an empty paragraph and the paragraph-level entity before it is also a
    /// paragraph, so the body still ends with a paragraph.
    /// </summary>
    protected void ProcessLastDelPara()
    {
      if (!m_delLastEop)
        return;

      m_delLastEop = false;

      OpenXmlElement node = m_doc.MainDocumentPart.Document.Body.LastChild;
      while (node != null && !IsParaLevelSiblingEntity(node))
        node = node.PreviousSibling();
      if (!(node is Paragraph))
        return;

      if (ContainsEntityContent(node))
        return;

      Paragraph paraLast = (Paragraph)node;
      node = node.PreviousSibling();
      while (node != null && !IsParaLevelSiblingEntity(node))
        node = node.PreviousSibling();
      if (!(node is Paragraph))
        return;

      paraLast.Remove();
    }

    /// <summary>
    /// Removes the marker's node from the tree and reports followingNode to the repository as the
    /// node that came after it.
    /// </summary>
    protected void DeleteNode(DocxFormProcMkr pos, OpenXmlElement followingNode)
    {
        OpenXmlElement delNode = pos.TopLevel.Node;

        delNode.Remove();

        m_mkrRepository.DeleteNodeUpdate(pos, followingNode);
    }

    /// <summary>
    /// Outside contiguous mode, true when the marker's paragraph has no entity content. In
    /// contiguous mode the pending range counts as deleted: the paragraph is non-empty only if text
    /// precedes the position while it lies before the range start, or text follows while it lies at
    /// or past the range end.
    /// </summary>
    protected bool InEmptyPara(DocxFormProcMkr pos)
    {
      if (!pos.TopLevel.IsTextLevel())
        return false;

      Paragraph para = GetParaNode(pos.TopLevel.Node);

      if (m_inContiguousDelMode && !m_delStartMkr.AtEnd)
      {
        TextMkrLevel tmStart = (TextMkrLevel)m_delStartMkr.TopLevel;
        TextMkrLevel tmEnd = (TextMkrLevel)m_delEndMkr.TopLevel;
        TextMkrLevel tmPos = (TextMkrLevel)pos.TopLevel;

        // Absolute offsets are node offset plus in-node offset, for example 30 + 4 = 34.
        int firstHalf = tmStart.NodeTxtOffset + tmStart.TxtOffset;
        int secondHalf = tmEnd.NodeTxtOffset + tmEnd.TxtOffset;
        int curHalf = tmPos.NodeTxtOffset + tmPos.TxtOffset;

        int nBefore = GetTreeTextLenBeforePos(para, pos);
        if (nBefore > 0 &&
          curHalf < firstHalf)
            return false;

        int nAfter = GetTreeTextLenAfterPos(para, pos);
        if (nAfter > 0 &&
          curHalf >= secondHalf)
            return false;

        return true;
      }

      return !ContainsEntityContent(para);
    }

    /// <summary>
    /// Sums the lengths of the Text code nodes from root's first code node up to the marker's node.
    /// A marker Text is then added in full, not only up to its offset.
    /// </summary>
    protected int GetTreeTextLenBeforePos(OpenXmlElement root, DocxFormProcMkr pos)
    {
      OpenXmlElement node;
      int nOffset = 0;
      node = FindFirstCodeNodeEx(root);
      if (node != null)
      {
        do
        {
          if (node == pos.TopLevel.Node)
            break;

          if (node is Text)
            nOffset += ((Text)node).Text.Length;
        }
        while (node != root && FindNextCodeNodeEx(ref node));
      }

      if (node == pos.TopLevel.Node && node is Text)
        nOffset += ((Text)pos.TopLevel.Node).Text.Length;

      return nOffset;
    }

    /// <summary>
    /// Characters left in the marker's Text after its offset, plus every Text code node after it.
    /// The walk stops on climbing back to root, which as a Paragraph is itself a code node.
    /// </summary>
    protected int GetTreeTextLenAfterPos(OpenXmlElement root, DocxFormProcMkr pos)
    {
      OpenXmlElement node;
      int nOffset = 0;
      node = pos.TopLevel.Node;
      if (node != null)
      {
        if (node is Text)
          nOffset += ((Text)node).Text.Length - ((TextMkrLevel)pos.TopLevel).TxtOffset;

        while (node != root && FindNextCodeNodeEx(ref node))
        {
          if (node is Text)
            nOffset += ((Text)node).Text.Length;
        }
      }
      return nOffset;
    }

    /// <summary>
    /// True when content precedes the position in para: a positive text offset, non-text content at
    /// the node itself, or content in an earlier sibling of the node or of any ancestor below para.
    /// A marker on para itself answers from AtNodeStart or from whether para has content.
    /// </summary>
    protected bool ParaContainsEntityContentBeforePos(Paragraph para, DocxFormProcMkr pos)
    {
        OpenXmlElement root = para;
        OpenXmlElement node = pos.TopLevel.Node;

        if (node == root)
        {
            return pos.TopLevel.AtNodeStart || ContainsEntityContent(root);
        }

        TextMkrLevel tMkr = (TextMkrLevel)pos.TopLevel;
        node = tMkr.Node;

        if (node is Text)
        {
            if (tMkr.TxtOffset > 0)
                return true;
        }
        else if(ContainsEntityContent(node))
        {
            return true;
        }

        while(node != null && node != root)
        {
            for (OpenXmlElement sib = node.PreviousSibling(); sib != null; sib = sib.PreviousSibling())
            {
                if (ContainsEntityContent(sib))
                    return true;
            }

            node = node.Parent;
        }

        return false;
    }

    /// <summary>
    /// True when the two nodes' paragraphs share a parent and only range markers or proofing errors
    /// lie between them.
    /// </summary>
    protected bool AreNodesInSiblingParas(OpenXmlElement left, OpenXmlElement right)
    {
        Paragraph parLeft = GetParaNode(left);
        Paragraph parRight = GetParaNode(right);

        if (parLeft == null || parRight == null)
            return false;

        if (parLeft.Parent != parRight.Parent)
            return false;


        OpenXmlElement sib;
        for (sib = parLeft.NextSibling();
            sib != null && (IsCrossStructureNode(sib) || sib is ProofError);
            sib = sib.NextSibling());

        return sib == parRight;
    }

    /// <summary>
    /// On exit, lastMergedNode contains the last node merged into the combined
    /// end point nodes.
    /// </summary>
    protected void Delete(DocxFormProcMkr mkrStart, DocxFormProcMkr mkrEnd,
      out int delSize, ref int mergeSize, ref OpenXmlElement lastMergedNode, bool keepStartParaProps)
    {
      OpenXmlElement root;
      OpenXmlElement node, nextNode;
      SectionProperties firstSectionProperties;
      bool bDone;
      OpenXmlElement firstSib;

      // Removes everything between the start and end nodes, then merges the start paragraph's
      // children into the paragraph after it. Range markers from deleted content are reattached at
      // the end node unless both ends of a range were deleted. The first section properties
      // removed are carried onto the section that now governs the end.
      delSize = 0;
      nextNode = mkrStart.TopLevel.Node;
      node = mkrEnd.TopLevel.Node;

      List<OpenXmlElement> lstCrossElement = new List<OpenXmlElement>();

      bDone = false;
      firstSib = nextNode.NextSibling();

      root = nextNode.Parent;

      firstSectionProperties = null;
      // A start at the beginning of a paragraph, table or row deletes that whole tree first. When
      // the end is not inside it, nextNode is cleared so no merge is attempted.
      if (mkrStart.TopLevel.AtNodeStart &&
        !(nextNode is Text))
      {
        if (nextNode is Paragraph ||
            nextNode is Table ||
            nextNode is TableRow)
        {
          DeleteTreeToEnd(nextNode, node, out bDone, ref delSize, lstCrossElement,
            ref firstSectionProperties);

          if (!bDone) nextNode = null;
        }
      }

      if (!bDone)
      {
        // Deletes each following sibling subtree, climbing one ancestor at a time, until the end
        // node is reached.
        for (; root != null && !bDone; root = root.Parent)
        {
          while (firstSib != null && !bDone)
          {
            OpenXmlElement nextChild = firstSib.NextSibling();
            DeleteTreeToEnd(firstSib, node, out bDone, ref delSize, lstCrossElement,
              ref firstSectionProperties);

            firstSib = nextChild;
          }
          firstSib = root.NextSibling();
        }

        if (nextNode != null)
        {
          Paragraph paraNode = GetParaNode(nextNode);
          Paragraph paraEnd = GetParaNode(node);

          // When sections were deleted and the start paragraph itself ends a section, the start
          // paragraph's section properties are the ones carried forward.
          if (paraNode != null &&
              firstSectionProperties != null &&
              paraNode.ParagraphProperties != null &&
                paraNode.ParagraphProperties.SectionProperties != null)
          {
            firstSectionProperties = paraNode.ParagraphProperties.SectionProperties;
          }

          if (paraNode != null &&
              paraEnd != null &&
              paraNode != paraEnd)
          {
            OpenXmlElement paraFollow = paraNode.NextSibling();
            if (paraFollow is Paragraph)
            {
              // Moves the start paragraph's non-property children to the front of the following
              // paragraph, after its properties, keeping their order. For example, start R1 R2 and
              // follow PPr R3 give follow PPr R1 R2 R3. mergeSize counts their text.
              OpenXmlElement paraNodeChild = paraNode.FirstChild;
              int secondParaInsPt = 0;
              if (paraFollow.FirstChild is ParagraphProperties)
                secondParaInsPt++;

              while (paraNodeChild != null)
              {
                OpenXmlElement nextParaNodeChild = paraNodeChild.NextSibling();
                if (!(paraNodeChild is ParagraphProperties))
                {
                  paraNodeChild.Remove();
                  paraFollow.InsertAt(paraNodeChild, secondParaInsPt++);

                  if (!IsSkipNode(paraNodeChild)) lastMergedNode = paraNodeChild;

                  mergeSize += GetTreeTextLen(paraNodeChild);
                }
                paraNodeChild = nextParaNodeChild;
              }

              // The merged paragraph takes the start paragraph's properties but keeps its own
              // section properties, if it had any.
              if (keepStartParaProps)
              {
                Paragraph para = paraFollow as Paragraph;

                if (para != null)
                {
                  SectionProperties sectProps = null;
                  if(para.ParagraphProperties != null)
                    if (para.ParagraphProperties.SectionProperties != null)
                      sectProps = (SectionProperties)para.ParagraphProperties.SectionProperties.CloneNode(true);

                  para.ParagraphProperties = paraNode.ParagraphProperties == null ? null :
                    (ParagraphProperties)paraNode.ParagraphProperties.CloneNode(true);

                  if (para.ParagraphProperties != null)
                    para.ParagraphProperties.SectionProperties = sectProps;
                }
              }
              paraNode.Remove();
            }
            else
            {
              // No following paragraph: the start paragraph goes only when it is empty and is not
              // the sole paragraph of a table cell.
              bool atEmptyPara;
              if (IsEmptyPara(paraNode) &&
                !HasDependentParent(paraNode, out atEmptyPara))
              {
                paraNode.Remove();
              }
            }

            if (firstSectionProperties == null &&
                paraNode.ParagraphProperties != null &&
                paraNode.ParagraphProperties.SectionProperties != null)
            {
              firstSectionProperties = paraNode.ParagraphProperties.SectionProperties;
            }
            nextNode = null;
          }
        }
      }

      // Pairs range starts with ends of the same family and id. A pair with both ends deleted is
      // dropped entirely, and the unmatched markers are put back at the end node, starts first and
      // then ends.
      if (lstCrossElement.Count > 0)
      {
        for (int i = 0; i < lstCrossElement.Count; i++)
        {
          OpenXmlElement child1 = lstCrossElement[i];
          for (int j = i + 1; j < lstCrossElement.Count; j++)
          {
            OpenXmlElement child2 = lstCrossElement[j];
            if (child2 != null && IsCrossStructureMatch(child1, child2))
            {
              lstCrossElement[i] = null;
              lstCrossElement[j] = null;
              break;
            }
          }
        }

        for (int i = lstCrossElement.Count - 1; i >= 0; i--)
        {
          OpenXmlElement child1 = lstCrossElement[i];
          if (child1 != null && IsCrossStructureStartNode(child1))
          {
            lstCrossElement[i] = null;
            PrependCrossStructureNodeAt(child1, node);
          }
        }

        for (int i = 0; i < lstCrossElement.Count; i++)
        {
          OpenXmlElement child = lstCrossElement[i];
          if (child != null && !IsCrossStructureStartNode(child))
          {
            lstCrossElement[i] = null;
            PrependCrossStructureNodeAt(child, node);
          }
        }
      }

      // Carries the first deleted section properties onto the section properties following the end
      // node's body-level ancestor. Those in a paragraph's properties are replaced, and a
      // body-level one is replaced by a clone at the same place when it has a previous sibling.
      if (firstSectionProperties != null)
      {
        OpenXmlElement lastNode = mkrEnd.TopLevel.Node;
        if (lastNode != null)
        {
          OpenXmlElement parent = lastNode.Parent;
          while (parent != null && !(parent is Body))
          {
            lastNode = parent;
            parent = parent.Parent;
          }

          SectionProperties sectProps;
          if (parent != null && FindSectionProps(lastNode, out sectProps))
          {
            if (sectProps.Parent is ParagraphProperties)
            {
              ParagraphProperties propsPara = (ParagraphProperties)sectProps.Parent;
              propsPara.SectionProperties = (SectionProperties)firstSectionProperties.CloneNode(true);
            }
            else if (sectProps.Parent is Body)
            {
              OpenXmlElement prev = sectProps.PreviousSibling();
              if (prev != null)
              {
                sectProps.Remove();
                prev.InsertAfterSelf(firstSectionProperties.CloneNode(true));
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// True for nodes that cannot stand without their parent: property elements and section
    /// properties (with bIsContentContainer false), table cells, and a paragraph that is the only
    /// paragraph in its cell. Deletion keeps these so the structure stays valid.
    /// </summary>
    protected bool HasDependentParent(OpenXmlElement childNode, out bool bIsContentContainer)
    {
      bIsContentContainer = true;

      if (IsChildPropOfParent(childNode) ||
          IsSectionProp(childNode))
      {
        bIsContentContainer = false;
        return true;
      }

      if (childNode is TableCell)
        return true;

      if (childNode is Paragraph)
      {
        OpenXmlElement parent = childNode.Parent;
        if (parent != null && parent is TableCell)
        {
          OpenXmlElement child;
          for (child = parent.FirstChild; child != null; child = child.NextSibling())
          {
            if (child != childNode && child is Paragraph)
              return false;
          }
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// True when node is root or lies under it.
    /// </summary>
    protected bool TreeContainsNode(OpenXmlElement root, OpenXmlElement node, out int offset)
    {
      offset = 0;
      return GetNodeOffset(root, node, ref offset);
    }

    protected bool GetNodeOffset(OpenXmlElement root, OpenXmlElement node, ref int offset)
    {
      if (root == node)
        return true;

      if (node is Text)
        offset += ((Text)node).Text.Length;

      for (OpenXmlElement child = root.FirstChild; child != null; child = child.NextSibling())
        if (GetNodeOffset(child, node, ref offset))
          return true;

      return false;
    }

    /// <summary>
    /// Deletes root's subtree depth-first until end is met, reporting that through bFoundEnd. Text
    /// lengths go into delSize, the first section properties of a deleted paragraph are cloned into
    /// firstSectProps, and removed range markers are collected in crossNodes.
    /// </summary>
    protected void DeleteTreeToEnd(OpenXmlElement root, OpenXmlElement end,
      out bool bFoundEnd, ref int delSize, List<OpenXmlElement> crossNodes, ref  SectionProperties firstSectProps)
    {
      bool b;

      if (root == end)
      {
        bFoundEnd = true;
        return;
      }

      for (OpenXmlElement child = root.FirstChild, nextChild; child != null; child = nextChild)
      {
        nextChild = child.NextSibling();
        // Children are visited unless they are dependent non-containers, such as property
        // elements, which stay with their parent.
        if (!HasDependentParent(child, out b) || b)
        {
          DeleteTreeToEnd(child, end, out bFoundEnd, ref delSize, crossNodes, ref firstSectProps);
          if (bFoundEnd)
            return;
        }
      }

      // After its children, a row is removed outright, whatever is left in it.
      if (root is TableRow)
      {
        root.Remove();
      }
      else
      {
        OpenXmlElement firstNonCellStructChild;
        // Stops at the first child that stands on its own, or that is a content container still
        // holding content. A node whose remaining children are only properties or empty containers
        // may itself be removed.
        for (firstNonCellStructChild = root.FirstChild;
          firstNonCellStructChild != null &&
          HasDependentParent(firstNonCellStructChild, out b) &&
          (!b || !ContainsEntityContent(firstNonCellStructChild));
          firstNonCellStructChild = firstNonCellStructChild.NextSibling())
        {
        }

        if (firstNonCellStructChild == null)
        {
          if (!HasDependentParent(root, out b))
          {
            if (root is Text)
              delSize += ((Text)root).Text.Length;

            SectionProperties sectionProperties = null;
            if (root is Paragraph)
            {
              Paragraph para = (Paragraph)root;
              if (para.ParagraphProperties != null) {
                  if (para.ParagraphProperties.SectionProperties != null)
                  {
                      sectionProperties = (SectionProperties)para.ParagraphProperties.SectionProperties.CloneNode(true);
                  }
              }
            }

            if (firstSectProps == null && sectionProperties != null)
              firstSectProps = sectionProperties;

            root.Remove();
          }

          if (crossNodes != null && IsCrossStructureNode(root))
            crossNodes.Add(root);
        }
      }

      bFoundEnd = false;
    }

    /// <summary>
    /// Total characters in all Text leaves under root, or in root itself when it is a Text, found
    /// by a depth-first leaf walk bounded by root.
    /// </summary>
    protected int GetTreeTextLen(OpenXmlElement root)
    {
      int nLen = 0;

      OpenXmlElement node;
      if (FindFirstLeaf(root, out node))
      {
        do
        {
          if (node.GetType() == typeof(Text))
          {
            Text nodeRun = node as Text;
            nLen += nodeRun.Text.Length;
          }
        }
        while (node != root && FindDepthFirstNextNode(ref node, root));
      }
      return nLen;
    }

    protected bool GetParaNode(DocxFormProcMkr mkr, out Paragraph para)
    {
      OpenXmlElement node = ((TextMkrLevel)mkr.TopLevel).Node;
      para = GetParaNode(node);
      return para != null;
    }

    protected Paragraph GetParaNode(OpenXmlElement node)
    {
      while (node != null && !(node is Paragraph))
        node = node.Parent;
      return (Paragraph)node;
    }

    /// <summary>
    /// Puts a range marker just before the run holding a Text, or first in a paragraph after its
    /// properties.
    /// </summary>
    protected void PrependCrossStructureNodeAt(OpenXmlElement newElement, OpenXmlElement at)
    {
      if (at is Text)
      {
          OpenXmlElement runParent = at.Parent;

          if(runParent != null)
              runParent.InsertBeforeSelf(newElement);
      }
      else if (at is Paragraph)
      {
        OpenXmlElement atFirst = at.FirstChild;
        if (atFirst is ParagraphProperties)
          atFirst.InsertAfterSelf(newElement);
        else
          at.InsertAt(newElement, 0);
      }
    }

    protected bool IsEmptyPara(Paragraph para)
    {
      return !ContainsEntityContent(para);
    }

    /// <summary>
    /// True when node holds visible content: non-empty Text; within a run, any child other than
    /// properties, a last-rendered page break or empty text; elsewhere, any Paragraph child or any
    /// descendant with content. Property elements never count. For example, a paragraph whose only
    /// run holds an empty Text and a page-break marker has none.
    /// </summary>
    internal static bool ContainsEntityContent(OpenXmlElement node)
    {
      if (IsChildPropOfParent(node))
        return false;
      if (node is Text)
        return ((Text)node).Text.Length > 0;

      OpenXmlElement child;
      if (node is Run)
      {
        child = node.FirstChild;
        for (; child != null; child = child.NextSibling())
          if (child is Text)
          {
            if (((Text)child).Text.Length > 0)
              return true;
          }
          else if (child is RunProperties == false &&
              child is LastRenderedPageBreak == false)
          {
            return true;
          }
        return false;
      }

      child = node.FirstChild;
      for (; child != null; child = child.NextSibling())
      {
        if (child is Paragraph)
          return true;
        if (ContainsEntityContent(child))
          return true;
      }
      return false;
    }

    internal static bool IsChildPropOfParent(OpenXmlElement node)
    {
      return node is ParagraphProperties
        || node is RunProperties
        || node is TableProperties
        || node is TableRowProperties
        || node is TableGrid
        || node is TableCellProperties;
    }

    /// <summary>
    /// True for section properties and for their direct children.
    /// </summary>
    internal static bool IsSectionProp(OpenXmlElement node)
    {
      return (node is SectionProperties) ||
        ((node != null) && (node.Parent is SectionProperties));
    }

    /// <summary>
    /// Forward counterpart of FindPrevCode. It returns the next character inside the current Text,
    /// or else moves to the next code node, skipping empty texts, and leaves the marker just past a
    /// returned character. At the document start it jumps to the first leaf of the document.
    /// </summary>
    protected DocxCode FindNextCode(ref DocxFormProcMkr mkr, out char ch)
    {
      ch = '\0';

      if (m_doc == null || mkr == null || mkr.AtEnd)
        return DocxCode.EndOfFileCode;

      if (!mkr.TopLevel.IsTextLevel())
        return DocxCode.EndOfFileCode;

      TextMkrLevel textAt = mkr.TopLevel as TextMkrLevel;

      int nOffset = 0;
      OpenXmlElement node = textAt.Node;

      if (mkr.AtStart)
      {
        mkr.MovePastStart();
        if (!FindFirstLeaf(m_doc, out node))
          return DocxCode.EndOfFileCode;

        if (node is Text)
        {
          Text txtNode = (Text)node;
          if (txtNode.Text.Length > 0)
          {
            textAt.Node = txtNode;
            // Offset 1 means the first character has been read.
            textAt.SetTxtOffset(0, 1, false);

            ch = txtNode.Text[0];
            return GetTextCode(ch);
          }
        }
      }

      if (node != null && node is Text)
      {
        Text textRun = (Text)node;
        string sTxtRun = textRun.Text;
        nOffset = sTxtRun.Length;

        if (textAt.TxtOffset < sTxtRun.Length)
        {
          textAt.AtNodeStart = false;
          ch = sTxtRun[textAt.TxtOffset++];
          return GetTextCode(ch);
        }
      }

      if (!FindNextCodeNode(ref node))
      {
        mkr.SetPosToEnd();
        return DocxCode.EndOfFileCode;
      }

      while (node is Text)
      {
        Text textRun = (Text)node;
        string sTxtRun = textRun.Text;

        if (sTxtRun.Length > 0)
          break;

        if (!FindNextCodeNode(ref node))
        {
          mkr.SetPosToEnd();
          return DocxCode.EndOfFileCode;
        }
      }

      textAt.Node = node;
      // The absolute offset advances by the length of the Text just left (nOffset, zero for a
      // non-text node). For example, node offset 10 after a 6-character node becomes 16.
      textAt.SetTxtOffset(textAt.NodeTxtOffset + nOffset, 0, true);

      if (node is Text)
      {
        Text textRun = (Text)node;
        string sText = textRun.Text;
        if (sText.Length > 0)
          ch = sText[0];
        textAt.SetTxtOffset(textAt.NodeTxtOffset, 1, false);
        return GetTextCode(ch);
      }
      else
      {
        // A childless node is entered at its start; a node with children is treated as past its
        // content, on its end mark.
        textAt.AtNodeStart = (node != null && node.FirstChild == null);
      }

      if (node is Paragraph)
        return DocxCode.ParagraphMarkCode;
      else if (node is TableRow)
        return DocxCode.EndRowCode;
      else
        return DocxCode.UnknownCode;
    }

    /// <summary>
    /// Reports the item at the position without moving it: the character under the offset, a
    /// paragraph mark when the nearest code ancestor is a paragraph, or else what FindNextCode
    /// returns on a copy.
    /// </summary>
    protected DocxCode GetCurCode(DocxFormProcMkr pos, out char ch)
    {
      ch = '\0';

      if (m_curPos.AtEnd)
        return DocxCode.EndOfFileCode;

      if (!pos.AtStart)
      {
        if (pos.TopLevel.IsTextLevel())
        {
          TextMkrLevel textAt = (TextMkrLevel)pos.TopLevel;

          if (textAt.Node is Text)
          {
            Text textRun = (Text)textAt.Node;
            string sTxtRun = textRun.Text;
            if (textAt.TxtOffset < sTxtRun.Length)
            {
              ch = sTxtRun[textAt.TxtOffset];
              return GetTextCode(ch);
            }
          }
        }

        OpenXmlElement node = pos.TopLevel.Node;
        while (!IsCodeNode(node) && node != null)
          node = node.Parent;

        if (node is Paragraph)
          return DocxCode.ParagraphMarkCode;
      }

      DocxFormProcMkr next = new DocxFormProcMkr(pos);
      return FindNextCode(ref next, out ch);
    }

    protected bool FindNextCodeNode(ref OpenXmlElement node)
    {
      while (FindNextLeafOrCodeNode(ref node) && !IsCodeNode(node))
      {
      }

      return (node != null);
    }

    /// <summary>
    /// Forward step. It takes the next sibling or, while climbing, an ancestor's next sibling, but
    /// a code-node ancestor met while climbing is returned itself, so paragraph and row ends are
    /// seen. The chosen sibling is then descended through first non-property children to a leaf.
    /// </summary>
    protected bool FindNextLeafOrCodeNode(ref OpenXmlElement node)
    {

      if (m_doc == null)
        return false;

      OpenXmlElement child = node.NextSibling();
      if (child == null) {
        for (OpenXmlElement parent = node.Parent; parent != null; parent = parent.Parent) {
          if (IsCodeNode(parent)) {
            node = parent;
            return true;
          }

          child = parent.NextSibling();
          if (child != null)
            break;
        }
      }

      if (child != null) {
        OpenXmlElement firstChild = child.FirstChild;
        while (firstChild != null && IsChildPropOfParent(firstChild))
          firstChild = firstChild.NextSibling();
        if (firstChild != null)
          child = firstChild;
        while (firstChild != null) {

          firstChild = firstChild.FirstChild;

          while (firstChild != null && IsChildPropOfParent(firstChild))
            firstChild = firstChild.NextSibling();
          if (firstChild != null)
            child = firstChild;
        }
      }

      node = child;

      return (node != null);    
    }

    /// <summary>
    /// Looks for the next chevron field anywhere from mkr, descending into other destinations, and
    /// confines node searches to boundingNode when one is given.
    /// </summary>
    protected bool FindNextFieldEx(ref DocxFormProcMkr mkr, bool bAtField, OpenXmlElement boundingNode)
    {
      FindFieldInfo fi = new FindFieldInfo();
      fi.skipCurChevron = bAtField;
      fi.curDestOnly = false;
      fi.findBoundaries = false;
      fi.findEscapedChevrons = false;
      fi.ProcessText = null;
      fi.boundingNode = boundingNode;

      return FindNextField(mkr, ref fi);
    }

    internal bool FindNextField(DocxFormProcMkr mkr, ref FindFieldInfo fi)
    {
      TextMkrLevel textMkr;
      OpenXmlElement node;
      string sText;

      // Skips the chevron under the position so the same field is not found again.
      if (fi.skipCurChevron && mkr.TopLevel.IsTextLevel())
      {
        textMkr = (TextMkrLevel)mkr.TopLevel;
        node = textMkr.Node;
        if (node is Text)
        {
          sText = ((Text)node).Text;
          if (textMkr.TxtOffset < sText.Length)
            textMkr.TxtOffset++;
        }
      }

      FieldItemType fit;

      for (;;)
      {
        if (!FindNextFieldItem(mkr, ref fi, out fit))
          return false;

        if (fit == FieldItemType.Field)
          return true;

        if (fi.findEscapedChevrons &&
          fit == FieldItemType.EscapedChevron)
        {
          return true;
        }

        if (fi.findBoundaries &&
            fit == FieldItemType.Boundary)
        {
          return true;
        }
      }
    }

    /// <summary>
    /// One step of the field search. The rest of a current Text is scanned first. Then the search
    /// moves node by node: text is scanned for '«', references to headers, footers, comments,
    /// endnotes and footnotes push a level for their content, a section-breaking paragraph end
    /// pushes the next section, and exhausted levels are popped. Boundaries are reported only when
    /// fi.findBoundaries is set.
    /// </summary>
    internal bool FindNextFieldItem(DocxFormProcMkr mkr, ref FindFieldInfo fi, out FieldItemType type)
    {
        fi.boundaryType = BoundaryType.NoBoundary;
        fi.foundEscapedChevron = false;
        type = FieldItemType.None;

        DocxFormProcMkr mkrText = null;
        if (fi.ProcessText != null)
            mkrText = new DocxFormProcMkr(mkr);

        if (mkr.TopLevel.Node is Text)
        {
            if (FindNextRelevantChevInNode(mkr.TopLevel, ref fi))
            {
                if (fi.findEscapedChevrons &&
                    fi.foundEscapedChevron)
                {
                    type = FieldItemType.EscapedChevron;
                    fi.foundEscapedChevron = true;
                }
                else
                {
                    type = FieldItemType.Field;
                    fi.boundaryType = BoundaryType.FieldBoundary;
                }

                if (mkrText != null)
                {
                    fi.ProcessText(mkrText, ((TextMkrLevel)mkr.TopLevel).TxtOffset);
                }

                return true;
            }
            else
            {
                mkr.TopLevel.SetPosToNodeEnd();
                if (mkrText != null)
                    fi.ProcessText(mkrText, ((TextMkrLevel)mkr.TopLevel).TxtOffset);
            }
        }
        else if (mkr.AtStart)
        {
            mkr.MovePastStart();
            ParseForFirstSectPropsEx(mkr);
        }

        while (true)
        {
            // When the level has nothing more, it is popped and the search carries on in the outer
            // level. Leaving a section-properties level is not reported as a boundary.
            while (!FindNextFieldItemNode(mkr, fi.boundingNode))
            {
                if (fi.curDestOnly || mkr.LevelCount <= 1)
                    return false;

                MkrLevel.LevelType eAscended = mkr.TopLevel.Level;
                mkr.PopLevel();

                if (eAscended != MkrLevel.LevelType.SectProp &&
                    fi.findBoundaries)
                {
                    type = FieldItemType.Boundary;
                    fi.boundaryType = BoundaryType.DestEnd;
                    return true;
                }
            }

            // Each text span handed to ProcessText starts at the node just reached.
            if (mkrText != null)
                mkrText.Duplicate(mkr);

            MkrLevel lvlPos = mkr.TopLevel;
            OpenXmlElement node = lvlPos.Node;
            if (node is Text)
            {
                if (FindNextRelevantChevInNode(lvlPos, ref fi))
                {
                    if (fi.findEscapedChevrons &&
                        fi.foundEscapedChevron)
                    {
                        type = FieldItemType.EscapedChevron;
                        fi.foundEscapedChevron = true;
                    }
                    else
                    {
                        type = FieldItemType.Field;
                        fi.boundaryType = BoundaryType.FieldBoundary;
                    }

                    if (mkrText != null)
                        fi.ProcessText(mkrText, ((TextMkrLevel)mkr.TopLevel).TxtOffset);

                    return true;
                }
                else
                {
                    lvlPos.SetPosToNodeEnd();
                    if (mkrText != null)
                        fi.ProcessText(mkrText, ((TextMkrLevel)mkr.TopLevel).TxtOffset);
                }
            }
            else if (!fi.curDestOnly)
            {
                if (node is HeaderFooterReferenceType)
                {   // if cur node is at header or footer marker
                    ParseIntoHdrFtr(mkr);

                    if(!fi.findBoundaries)
                        continue;

                      type = FieldItemType.Boundary;
                      fi.boundaryType = BoundaryType.DestStart;
                      return true;
                }
                else if (node is CommentReference)
                {   // if cur node is at comment reference

                    CommentReference r = (CommentReference)node;
                    // Returns false when no comment matches the reference; a comment seen before
                    // gives true without a new level and is not entered again.
                    if (!ParseComment(mkr, r))
                        return false;

                    if (!fi.findBoundaries)
                        continue;

                      type = FieldItemType.Boundary;
                      fi.boundaryType = BoundaryType.DestStart;
                      return true;
                }
                else if (node is EndnoteReference)
                {   // if cur node is at endnote reference

                    if (!ParseEndnote(mkr, (EndnoteReference)node))
                        return false;

                    if (!fi.findBoundaries)
                        continue;

                      type = FieldItemType.Boundary;
                      fi.boundaryType = BoundaryType.DestStart;
                      return true;
                }
                else if (node is FootnoteReference)
                {   // if cur node is at footnote reference

                    if (!ParseFootnote(mkr, (FootnoteReference)node))
                        return false;

                    if (!fi.findBoundaries)
                        continue;

                    type = FieldItemType.Boundary;
                    fi.boundaryType = BoundaryType.DestStart;
                    return true;
                } // if
                else if (node is Paragraph && !lvlPos.AtNodeStart && IsSectionBreak((Paragraph)node) &&
                    ParseForNextSectPropsEx(mkr) && fi.findBoundaries)
                {
                    // We've entered a new destination space.
                    break;
                }
            }
        }
        // Reached only by the break for a section-breaking paragraph: entering the next section is
        // reported as a DestStart boundary.
        type = FieldItemType.Boundary;
        fi.boundaryType = BoundaryType.DestStart;
        return true;
    }

    /// <summary>
    /// Character reader that follows destinations like FindNextFieldItem. It returns the next
    /// character and its code, ParagraphMarkCode at each ordinary paragraph end, UnknownCode when a
    /// non-section level is left, and EndOfFileCode at the end of the outermost level.
    /// </summary>
    protected DocxCode FindNextCodeEx(DocxFormProcMkr mkr, out char ch)
    {
      ch = '\0';

      if (mkr.TopLevel.IsTextLevel() && mkr.TopLevel.Node is Text)
      {
        TextMkrLevel textMkr = (TextMkrLevel)mkr.TopLevel;
        Text textRun = (Text)textMkr.Node;
        string sText = textRun.Text;
        if (textMkr.TxtOffset >= sText.Length)
        {
          textMkr.SetPosToNodeEnd();
        }
        else
        {
          ch = sText[textMkr.TxtOffset];
          textMkr.SetTxtOffset(textMkr.NodeTxtOffset, textMkr.TxtOffset + 1, false);

          if (ch == '«')
            return DocxCode.BeginHdFieldCode;
          if (ch == '»')
            return DocxCode.EndHdFieldCode;

          return DocxCode.TextCharCode;
        }
      }
      else if (mkr.AtStart)
      {
        mkr.MovePastStart();
        ParseForFirstSectPropsEx(mkr);
      }

      while (true)
      {
        if (!FindNextFieldItemNode(mkr, null))
        {
          if (mkr.LevelCount <= 1)
            return DocxCode.EndOfFileCode;

          MkrLevel.LevelType eLeavingLvl = mkr.TopLevel.Level;
          mkr.PopLevel();

          if (eLeavingLvl != MkrLevel.LevelType.SectProp)
            return DocxCode.UnknownCode;

          continue;
        }

        MkrLevel lvlPos = mkr.TopLevel;
        OpenXmlElement node = lvlPos.Node;
        if (node is Text)
        {
          TextMkrLevel textMkr = (TextMkrLevel)mkr.TopLevel;
          Text textRun = (Text)textMkr.Node;
          string sText = textRun.Text;
          // Non-empty text is read by calling again at its first character; an empty Text is
          // skipped by setting it to its end.
          if (sText.Length > 0)
            return FindNextCodeEx(mkr, out ch);

          textMkr.SetPosToNodeEnd();
        }
        else if (node is HeaderFooterReferenceType)
        {   // if cur node is at header or footer marker
          ParseIntoHdrFtr(mkr);
        }
        else if (node is CommentReference)
        {   // if cur node is at comment reference
          CommentReference r = (CommentReference)node;
          ParseComment(mkr, r);
        }
        else if (node is EndnoteReference)
        {   // if cur node is at endnote reference
          ParseEndnote(mkr, (EndnoteReference)node);
        } // if
        else if (node is FootnoteReference)
        {   // if cur node is at footnote reference
          ParseFootnote(mkr, (FootnoteReference)node);
        }
        else if (node is Paragraph && !lvlPos.AtNodeStart)
        {
          if (!IsSectionBreak((Paragraph)node))
            break;

          ParseForNextSectPropsEx(mkr);
        }
      }
      return DocxCode.ParagraphMarkCode;
    }

    /// <summary>
    /// Resolves the reference's relationship id against the current level's part and pushes a level
    /// for that header or footer part.
    /// </summary>
    protected void ParseIntoHdrFtr(DocxFormProcMkr mkr)
    {
      HeaderFooterReferenceType r = (HeaderFooterReferenceType)mkr.TopLevel.Node;
      OpenXmlPart part = mkr.TopLevel.Part.GetPartById(r.Id.Value);
      HdrFtrLevel lvl = new HdrFtrLevel(part);
      mkr.PushLevel(lvl);
    }

    protected bool IsSectionBreak(Paragraph para)
    {
      return para.ParagraphProperties != null && para.ParagraphProperties.SectionProperties != null;
    }

    /* Does not change position (mark) of lvl. Does not change lvl.AtNodeStart if false returned. */
    internal bool FindNextRelevantChevInNode(MkrLevel lvl, ref FindFieldInfo fi)
    {
      if (lvl.IsTextLevel() && lvl.Node is Text)
        return FindNextRelevantChevInTextNode((TextMkrLevel)lvl, ref fi);
      else
        return false;
    }

    /// <summary>
    /// Finds the next '«' at or after the current offset that starts a field. For example, without
    /// findEscapedChevrons, in "a««b«c" from offset 0 the pair at index 1 is skipped and the marker
    /// stops at index 4.
    /// </summary>
    internal bool FindNextRelevantChevInTextNode(TextMkrLevel txtLevel, ref FindFieldInfo fi)
    {
      Text textRun;
      string strNodeText;
      int firstUnvisited = 0;
      OpenXmlElement curNode;

      if (!(txtLevel.Node is Text))
      {
        return false;
      }

      textRun = (Text)txtLevel.Node;
      OnVisitTextNode(textRun);

      firstUnvisited = txtLevel.TxtOffset;
      strNodeText = textRun.Text;
      if (firstUnvisited >= textRun.Text.Length)
        return false;

      firstUnvisited = strNodeText.IndexOf('«', firstUnvisited);
      if (firstUnvisited < 0)
      {
        return false;
      }

      /* An escaped field marker is two consecutive '«' characters. When looking for a field,
       * escaped markers are skipped; when looking for an escaped marker, the first one found
       * ends the search.
       */
      if (!fi.findEscapedChevrons)
      {
        while (firstUnvisited >= 0 && firstUnvisited < strNodeText.Length - 1 && strNodeText[firstUnvisited + 1] == '«')
        {
          firstUnvisited += 2;
          firstUnvisited = strNodeText.IndexOf('«', firstUnvisited);
          m_bHasEscapedFieldMkr = true;
        }

        if (firstUnvisited < 0 || firstUnvisited == strNodeText.Length)
          return false;
      }
      else if (firstUnvisited >= 0 && firstUnvisited < strNodeText.Length - 1 && strNodeText[firstUnvisited + 1] == '«')
      {
        fi.foundEscapedChevron = true;
        m_bHasEscapedFieldMkr = true; 
        txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset, firstUnvisited, false);
        return true;
      }

      // A chevron with characters after it in the same node is decided here.
      if (firstUnvisited < strNodeText.Length - 1)
      {
        txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset, firstUnvisited, false);
        return true;
      }

      /* The '«' is the last character of this node, so the next run content in the paragraph
       * decides whether it begins an escaped field marker.
       */
      curNode = textRun;
      OpenXmlElement oet = txtLevel.Node;
      while (oet != null && !(oet is Paragraph)) oet = oet.Parent;
      Paragraph lclPara = (Paragraph)oet;

      // The next run content in the paragraph, ignoring run properties, empty texts and range
      // markers, must be a non-empty Text starting with '«' for the pair to count as escaped.
      if (FindNextMatchingNodeEx(ref curNode, lclPara, (OpenXmlElement x) =>
        {
          return x.Parent is Run
            && !(x is RunProperties)
            && (!(x is Text) || ((Text)x).Text.Length > 0)
            && !IsCrossStructureNode(x);
        }, null)
        && curNode is Text
        && ((Text)curNode).Text[0] == '«')
      {
        m_bHasEscapedFieldMkr = true; 
        if (fi.findEscapedChevrons)
        {
          fi.foundEscapedChevron = true;
          txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset, firstUnvisited, false);
          return true;
        }
        else
        {
          // Passing over an escaped pair that spans two nodes: the marker moves to the next Text
          // just after its leading '«', and false reports no field in this node.
          txtLevel.Node = curNode;
          txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + strNodeText.Length, 1, false);
          return false;
        }
      }
      else if (strNodeText[firstUnvisited] == '«')
      {
        txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset, firstUnvisited, false);
        return true;
      }

      return false;
    }

    /* Does not modify position of mark if false is returned. */
    private bool FindNextFieldItemNode(DocxFormProcMkr mkr, OpenXmlElement boundingNode)
    {
      if (mkr.AtLevelStart)
        return FindFirstFieldItemNode(mkr);

      if (boundingNode == null)
        boundingNode = mkr.TopLevel.GetBoundingNode();

      MkrLevel lvlPos;

      lvlPos = mkr.TopLevel;
      lvlPos.MovePastStart();

      if (lvlPos.IsTextLevel())
      {
        OpenXmlElement node = mkr.TopLevel.Node;

        OpenXmlElement firstField = null;
        // At a node's start, its own descendants are searched first. The node itself matching
        // means the search continues past it.
        if (lvlPos.AtNodeStart &&
            FindFirstMatchingNodeEx(node, out firstField, IsTextLevelFieldItemNode, null))
        {
          if (firstField == node)
          {
            firstField = null;
          }
          else
          {
            node = firstField;
          }
        }

        if (firstField == null &&
            !FindNextMatchingNodeEx(ref node, boundingNode, IsTextLevelFieldItemNode, null))
        {
          mkr.TopLevel.SetPosToEnd();
          return false;
        }

        // The absolute offset advances by the length of the Text being left.
        OpenXmlElement nodePrev = mkr.TopLevel.Node;
        mkr.TopLevel.Node = node;
        if (mkr.TopLevel.IsTextLevel())
        {
          TextMkrLevel txtLevel = (TextMkrLevel)mkr.TopLevel;
          int nPrev = 0;
          // Zero length nodes need to stop the FindNext AtNodeStart.
          if (nodePrev is Text)
            nPrev = ((Text)nodePrev).Text.Length;
          txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + nPrev, 0, !IsTextLevelEndStopNode(node));
        }
        return true;
      }
      else if (lvlPos.Level == MkrLevel.LevelType.SectProp)
      {
        return FindNextMatchingNodeEx(mkr, delegate(OpenXmlElement x)
        {
          return x is HeaderFooterReferenceType;
        });
      }

      return false;
    }

    protected bool IsTextLevelFieldItemNode(OpenXmlElement node)
    {
      if ((node is Text && ((Text)node).Text.Length > 0)
        || node is Paragraph
        || node is FootnoteEndnoteReferenceType
        || node is CommentReference)
      {
        return true;
      }

      return false;
    }

    protected bool IsTextLevelEndStopNode(OpenXmlElement node)
    {
      return node is Paragraph;
    }

    /* Does not change mark position if false was returned. */
    private bool FindFirstFieldItemNode(DocxFormProcMkr mkr)
    {
      MkrLevel lvlPos;
      OpenXmlElement node;

      lvlPos = mkr.TopLevel;
      lvlPos.MovePastStart();

      if (lvlPos.IsTextLevel())
      {
        node = FindFirstMatchingNodeEx(mkr.TopLevel.GetBoundingNode(), IsTextLevelFieldItemNode);
        if (node == null)
          return false;

        lvlPos.Node = node;

        TextMkrLevel txtLevel = (TextMkrLevel)lvlPos;
        txtLevel.SetTxtOffset(0, 0, !IsTextLevelEndStopNode(node));

        return true;
      }
      else if (lvlPos.Level == MkrLevel.LevelType.SectProp)
      {
        ElementTypeMatch tm = delegate (OpenXmlElement x)
        {
            return x is HeaderFooterReferenceType;
        };

        node = FindFirstMatchingNodeEx(mkr.TopLevel.GetBoundingNode(), tm);
        if (node == null)
          return false;

        lvlPos.Node = node;
        return true;
      }

      return false;
    }

    protected bool FindFirstCodeNodeEx(DocxFormProcMkr pos, out OpenXmlElement node)
    {
      node = null;

      OpenXmlElement bound = pos.TopLevel.GetBoundingNode();
      if (bound != null)
      {
        node = FindFirstCodeNodeEx(bound);
        return node != null;
      }

      return false;
    }

    protected OpenXmlElement FindFirstCodeNodeEx(OpenXmlElement root)
    {
      return FindFirstMatchingNodeEx(root, x => { return IsCodeNode(x); });
    }

    protected static OpenXmlElement FindFirstMatchingNodeEx(OpenXmlElement root, ElementTypeMatch match)
    {
      return FindFirstMatchingNodeEx(root, match, IsSkipNode);
    }

    protected static bool FindFirstMatchingNodeEx(OpenXmlElement root, out OpenXmlElement first,
      ElementTypeMatch match, ElementTypeMatch skip)
    {
      first = FindFirstMatchingNodeEx(root, match, skip);
      return first != null;
    }

    #region Added member changes
    /// <summary>
    /// Post-order search: descendants are tried before root, so the first match in document order,
    /// deepest first, wins. A skipped node hides its whole subtree. For example, for paragraph P
    /// containing run R with non-empty Text T, matching code nodes returns T rather than P.
    /// </summary>
    public static OpenXmlElement FindFirstMatchingNodeEx(OpenXmlElement root, ElementTypeMatch match,
      ElementTypeMatch skip)
    {
      OpenXmlElement child;
      OpenXmlElement descendant;


      if (skip != null && skip(root))
          return null;

      for (child = root.FirstChild; child != null; child = child.NextSibling())
      {
        descendant = FindFirstMatchingNodeEx(child, match, skip);

        if (descendant != null)
          return descendant;
      }

      if (match(root))
          return root;

      return null;
    }

    /// <summary>
    /// Checks root before its children, last child first, so an ancestor that is a code node is
    /// returned ahead of anything inside it.
    /// </summary>
    protected OpenXmlElement FindLastCodeNodeEx(OpenXmlElement root)
    {
      if (IsSkipNode(root))
        return null;

      if (IsCodeNode(root))
        return root;

      for (OpenXmlElement child = root.LastChild; child != null; child = child.PreviousSibling())
      {
        OpenXmlElement grandchild = FindLastCodeNodeEx(child);
        if (grandchild != null)
          return grandchild;
      }

      return null;
    }

    /// <summary>
    /// Range markers and property elements other than paragraph properties are ignored by the
    /// searches.
    /// </summary>
    public static bool IsSkipNode(OpenXmlElement node)
    {
      return IsCrossStructureNode(node) || (!(node is ParagraphProperties) && IsChildPropOfParent(node));
    }

    protected OpenXmlElement GetNextNonSkipNode(OpenXmlElement node)
    {
      OpenXmlElement child = node.NextSibling();
      while (child != null && IsSkipNode(child))
      {
        child = child.NextSibling();
      }
      return child;
    }

    protected bool FindNextCodeNodeEx(DocxFormProcMkr mkr)
    {
      return FindNextMatchingNodeEx(mkr, IsCodeNode);
    }

    protected bool FindNextMatchingNodeEx(DocxFormProcMkr mkr, ElementTypeMatch match)
    {
      OpenXmlElement node = mkr.TopLevel.Node;
      if (FindNextMatchingNodeEx(ref node, mkr.TopLevel.GetBoundingNode(), match, null))
      {
        OpenXmlElement rootBefore = mkr.TopLevel.Node;
        mkr.TopLevel.Node = node;
        if (mkr.TopLevel.IsTextLevel())
        {
          TextMkrLevel textAt = (TextMkrLevel)mkr.TopLevel;
          int nOffset = 0;
          if (rootBefore is Text)
            nOffset = ((Text)rootBefore).Text.Length;
          textAt.SetTxtOffset(textAt.NodeTxtOffset + nOffset, 0, node.FirstChild == null);
        }
        return true;
      }

      mkr.TopLevel.SetPosToEnd();
      return false;
    }

    /// <summary>
    /// Next node in document order, passing over skip nodes. It takes the next sibling, else a
    /// code-node ancestor itself, else that ancestor's next sibling, and then descends to the
    /// deepest first non-skip child.
    /// </summary>
    protected bool FindNextCodeNodeEx(ref OpenXmlElement node)
    {
      if (node == null)
        return false;

      OpenXmlElement nodeNext = GetNextNonSkipNode(node);
      if (nodeNext == null)
      {
        for (var parent = node.Parent; parent != null; parent = parent.Parent)
        {
          if (IsCodeNode(parent))
          {
            node = parent;
            return true;
          }

          nodeNext = GetNextNonSkipNode(parent);
          if (nodeNext != null)
            break;
        }
      }

      if (nodeNext != null)
      {
        OpenXmlElement nodeNextChild = nodeNext.FirstChild;
        if (IsSkipNode(nodeNextChild))
          nodeNextChild = GetNextNonSkipNode(nodeNextChild);

        while (nodeNextChild != null)
        {
          nodeNext = nodeNextChild;
          nodeNextChild = nodeNextChild.FirstChild;
          if (IsSkipNode(nodeNextChild))
            nodeNextChild = GetNextNonSkipNode(nodeNextChild);
        }
      }

      node = nodeNext;
      return node != null;
    }

    protected bool FindNextCodeNodeEx(ref OpenXmlElement node, OpenXmlElement stopBefore)
    {
      return FindNextMatchingLeafEx(ref node, stopBefore, IsCodeNode);
    }

    /// <summary>
    /// Like FindNextCodeNodeEx, but climbing stops at stopBefore and a matching ancestor is
    /// returned while climbing. Reaching stopBefore gives false.
    /// </summary>
    protected bool FindNextMatchingLeafEx(ref OpenXmlElement node, OpenXmlElement stopBefore, ElementTypeMatch match)
    {
      if (node == null)
        return false;

      OpenXmlElement nodeNext = GetNextNonSkipNode(node);
      if (nodeNext == null)
      {
        OpenXmlElement parent;
        for (parent = node.Parent; parent != null && parent != stopBefore; parent = parent.Parent)
        {
          if (match(parent))
          {
            node = parent;
            return true;
          }

          nodeNext = GetNextNonSkipNode(parent);
          if (nodeNext != null)
            break;
        }

        if (parent == stopBefore)
          return false;
      }

      if (nodeNext != null)
      {
        OpenXmlElement nodeNextChild = nodeNext.FirstChild;
        if (IsSkipNode(nodeNextChild))
          nodeNextChild = GetNextNonSkipNode(nodeNextChild);

        while (nodeNextChild != null)
        {
          nodeNext = nodeNextChild;
          nodeNextChild = nodeNextChild.FirstChild;
          if(IsSkipNode(nodeNextChild))
            nodeNextChild = GetNextNonSkipNode(nodeNextChild);
        }
      }

      node = nodeNext;
      return node != null;
    }

    protected OpenXmlElement GetNextNonSkipNode(OpenXmlElement node, ElementTypeMatch skip)
    {
      OpenXmlElement next = node.NextSibling();
      if (skip != null)
        while (next != null && skip(next))
          next = next.NextSibling();
      return next;
    }

    /// <summary>
    /// Searches each later sibling's subtree in post-order, then climbs one parent and tests it,
    /// repeating until stopBefore is reached. For example, from a node in run R1 of paragraph P, a
    /// Text in a later run R2 is found first; with no later match, P is returned if it matches and
    /// is not stopBefore.
    /// </summary>
    protected bool FindNextMatchingNodeEx(ref OpenXmlElement node, OpenXmlElement stopBefore,
      ElementTypeMatch match, ElementTypeMatch skip)
    {
      if (node == null)
        return false;

      OpenXmlElement curNode = node;
      do
      {
        for (OpenXmlElement sibling = GetNextNonSkipNode(curNode, skip); sibling != null;
          sibling = GetNextNonSkipNode(sibling, skip))
        {
          OpenXmlElement matchedNode = FindFirstMatchingNodeEx(sibling, match, skip);

          if (matchedNode != null)
          {
            node = matchedNode;
            return true;
          }
        }

        curNode = curNode.Parent;
        if (curNode == stopBefore)
          return false;

        if (match(curNode))
        {
          node = curNode;
          return true;
        }
      }
      while (curNode != null);

      return false;
    }

    /// <summary>
    /// Descends first children from the marker's node to the Body, then pushes a level for the
    /// first section properties among the body's children.
    /// </summary>
    protected bool ParseForFirstSectPropsEx(DocxFormProcMkr mkr)
    {
      OpenXmlElement node = mkr.TopLevel.Node;

      while (node != null && !(node is Body))
        node = node.FirstChild;
      if (node != null)
        node = node.FirstChild;
      if (node != null)
        return ParseForNextSectPropsEx(mkr, node);

      return false;
    }

    /// <summary>
    /// From the marker's body-level ancestor, looks for section properties among the following body
    /// children and pushes a level for them.
    /// </summary>
    protected bool ParseForNextSectPropsEx(DocxFormProcMkr mkr)
    {
      OpenXmlElement node, parent;

      node = mkr.TopLevel.Node;

      parent = node.Parent;
      while (parent != null && !(parent is Body))
      {
        node = parent;
        parent = parent.Parent;
      }
      if (!(parent is Body))
        return false;

      node = node.NextSibling();
      if (node == null)
        return false;

      return ParseForNextSectPropsEx(mkr, node);
    }

    protected bool ParseForNextSectPropsEx(DocxFormProcMkr mkr, OpenXmlElement start)
    {
      SectionProperties sectProps;
      if (FindSectionProps(start, out sectProps))
      {
        SectionPropLevel lvl = new SectionPropLevel(mkr.TopLevel.Part, sectProps);
        mkr.PushLevel(lvl);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Scans start and its later siblings for the first section properties, either inside a
    /// paragraph's leading properties or standing directly as a sibling.
    /// </summary>
    protected bool FindSectionProps(OpenXmlElement start, out SectionProperties sectProps)
    {
      sectProps = null;

      OpenXmlElement sibling = start;
      while (sibling != null && sectProps == null)
      {
        if (sibling is Paragraph)
        {
          OpenXmlElement child = sibling.FirstChild;
          if (child is ParagraphProperties)
          {
            child = child.FirstChild;
            while (child != null)
            {
              if (child is SectionProperties)
              {
                sectProps = (SectionProperties)child;
                break;
              }

              child = child.NextSibling();
            }
          }
        }
        else if (sibling is SectionProperties)
        {
          sectProps = (SectionProperties)sibling;
        }

        sibling = sibling.NextSibling();
      }
      return sectProps != null;
    }
    #endregion

        /// <summary>
        /// Finds the comment whose id matches the reference and pushes a level for it on the first
        /// visit. A repeat visit returns true without pushing, and a missing comment or comments
        /// part returns false.
        /// </summary>
        protected virtual bool ParseComment(DocxFormProcMkr mkr, CommentReference r)
        {
            WordprocessingCommentsPart commentPart = m_doc.MainDocumentPart.WordprocessingCommentsPart;
            if (commentPart != null)
            {
                Comments comments = commentPart.RootElement as Comments;

                if (comments != null)
                {
                    for (OpenXmlElement node = comments.FirstChild; node != null; node = node.NextSibling())
                    {
                        if (node is Comment)
                        {
                            Comment c = (Comment)node;

                            if (r.Id.Value == c.Id.Value)
                            {
                                if (m_visitedCmts.ContainsKey(r.Id.Value))
                                    return true; // We've already been here.

                                m_visitedCmts.Add(r.Id.Value, null);

                                CommentLevel lvl = new CommentLevel(c, commentPart);
                                mkr.PushLevel(lvl);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

    /// <summary>
    /// Same scheme as ParseComment for footnotes, keyed by the numeric id in m_visitedFootnotes.
    /// </summary>
    protected virtual bool ParseFootnote(DocxFormProcMkr mkr, FootnoteReference r)
    {
      FootnotesPart txtPartFootnotes = m_doc.MainDocumentPart.FootnotesPart;
      if (txtPartFootnotes != null)
      {
        Footnotes footNotes = txtPartFootnotes.RootElement as Footnotes;

        if (footNotes != null)
        {
          for (OpenXmlElement node = footNotes.FirstChild; node != null; node = node.NextSibling())
          {
            if (node is Footnote)
            {
              Footnote c = (Footnote)node;

              if (r.Id.Value == c.Id.Value)
              {
                if (m_visitedFootnotes.ContainsKey(r.Id.Value))
                  return true; // We've already been here.

                m_visitedFootnotes.Add(r.Id.Value, null);

                FootnoteLevel lvl = new FootnoteLevel(c, txtPartFootnotes);
                mkr.PushLevel(lvl);
                return true;
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Same scheme as ParseComment for endnotes, keyed by the numeric id in m_visitedEndnotes.
    /// </summary>
    protected virtual bool ParseEndnote(DocxFormProcMkr mkr, EndnoteReference r)
    {
      EndnotesPart txtPartEndnotes = m_doc.MainDocumentPart.EndnotesPart;
      if (txtPartEndnotes != null)
      {
        Endnotes endNotes = txtPartEndnotes.RootElement as Endnotes;

        if (endNotes != null)
        {
          for (OpenXmlElement node = endNotes.FirstChild; node != null; node = node.NextSibling())
          {
            if (node is Endnote)
            {
              Endnote c = (Endnote)node;

              if (r.Id.Value == c.Id.Value)
              {
                if (m_visitedEndnotes.ContainsKey(r.Id.Value))
                  return true; // We've already been here.

                m_visitedEndnotes.Add(r.Id.Value, null);

                EndnoteLevel lvl = new EndnoteLevel(c, txtPartEndnotes);
                mkr.PushLevel(lvl);
                return true;
              }
            }
          }
        }
      }
      return false;
    }

        protected bool NodeHasType(OpenXmlElement node, NodeType typeFlags)
        {
            if ((typeFlags & NodeType.Text) != 0 && node is Text)
                return true;
            if ((typeFlags & NodeType.Paragraph) != 0 && node is Paragraph)
                return true;
            if ((typeFlags & NodeType.SectProps) != 0 && node is SectionProperties)
                return true;
            return false;
        }

        /// <summary>
        /// Moves index to the next '«' at or after it, jumping over doubled pairs unless escaped
        /// chevrons are sought; in that case a pair at the found index is flagged. True when a
        /// chevron was found.
        /// </summary>
        internal bool FindNextFieldInLeaf(Text txtLeaf, ref int index, ref FindFieldInfo fi)
        {
            string sText = txtLeaf.Text;

            if (index >= sText.Length)
                return false;

            index = sText.IndexOf('«', index);

            if (!fi.findEscapedChevrons)
            {
                while (index >= 0 && index < sText.Length - 1 && sText[index + 1] == '«')
                {
                    index += 2;
                    index = sText.IndexOf('«', index);
                }
            }
            else if(index >= 0 && index < sText.Length - 1 && sText[index + 1] == '«')
                fi.foundEscapedChevron = true;

            return index >= 0;
        }

        /// <summary>
        /// Hook called for each Text scanned by the field searches; it does nothing here and can be
        /// overridden.
        /// </summary>
        internal virtual void OnVisitTextNode(Text txtNode)
        {
        }

        protected bool IsRunEntity(OpenXmlElement node)
        {
            if (!(node.Parent is Run))
                return false;

            if (node is RunProperties)
                return false;

            return true;
        }

    /// <summary>
    /// When a chevron field is found in this paragraph, the method returns true and the
    /// position is set to reference the field. Otherwise the position is moved to the
    /// paragraph node and false is returned.
    /// </summary>
    internal bool FindNextFieldInPara(TextMkrLevel txtLevel, ref FindFieldInfo fi)
    {
      string sText;

      if (fi.skipCurChevron &&
          txtLevel.Node is Text)
      {
        sText = ((Text)txtLevel.Node).Text;
        if (txtLevel.TxtOffset < sText.Length)
          txtLevel.TxtOffset++;
      }

      OpenXmlElement parNode = txtLevel.Node;
      OpenXmlElement node;

      while (!(parNode is Paragraph) && parNode != null)
        parNode = parNode.Parent;

      node = txtLevel.Node;
      int nodeOffset = txtLevel.NodeTxtOffset;
      int curOffset = txtLevel.TxtOffset;
      int charOffset = -1;
      int curFieldMarkOffset = -1;
      OpenXmlElement fieldNode = null;

      // Walks the paragraph's leaves depth-first, with nodeOffset tracking the absolute start of
      // each Text. A chevron found as a node's last character is held in charOffset until the next
      // Text with characters decides it: a following '«' makes an escaped pair, anything else
      // confirms the field.
      do
      {
        if (node is Text)
        {
          OnVisitTextNode((Text)node);

          string text = ((Text)node).Text;
          if (curOffset < text.Length)
          {
            // This block executes only if we found a prior chevron, which we test here for but set at the bottom.
            if (charOffset >= 0)
            {   // If 'node' is Text node, and its char at curOffset is not the field mark char ... 
              if (text[curOffset] != '«') {
                break;
              }

              if (fi.findEscapedChevrons) {
                  fi.foundEscapedChevron = true;
                  break;
              }

              charOffset = -1;
              curFieldMarkOffset = -1;
              fieldNode = null;
              curOffset++; // Don't go back to this character, it's an escaped field.
            }

            if (FindNextFieldInLeaf((Text)node, ref curOffset, ref fi))
            {
              charOffset = curOffset;
              curFieldMarkOffset = nodeOffset;
              fieldNode = node;

              if (curOffset < text.Length - 1 || fi.foundEscapedChevron)
              {
                break;
              }
            }
          }

          nodeOffset += text.Length;
        }

        curOffset = 0;
        
      }
      while (FindDepthFirstNextNode(ref node, parNode));

      if (charOffset == -1)
      {
        // No field: the marker ends on the paragraph, with the node offset past all of its text.
        txtLevel.Node = parNode;
        txtLevel.NodeTxtOffset = nodeOffset;
        txtLevel.TxtOffset = 0;
        txtLevel.AtNodeStart = false;
        return false;
      }

      txtLevel.Node = fieldNode;
      txtLevel.NodeTxtOffset = curFieldMarkOffset;
      txtLevel.TxtOffset = charOffset;
      txtLevel.AtNodeStart = charOffset == 0;

      return true;
    }

    #region Internal methods
    /// <summary>
    /// True when the marker is at the very beginning of a table row. There must be no characters
    /// before it in its text, and no cell, paragraph or content-bearing sibling before it or any
    /// ancestor up to the row.
    /// </summary>
    protected bool StartsTableRow(DocxFormProcMkr mkrStart, out TableRow row)
    {
        row = null;

        if (mkrStart.TopLevel.IsTextLevel())
        {
            TextMkrLevel txtMark = mkrStart.TopLevel as TextMkrLevel;
            if (txtMark.TxtOffset > 0)
            {
                return false;
            }
        }

        OpenXmlElement node = mkrStart.TopLevel.Node;
        if (!mkrStart.TopLevel.AtNodeStart && ContainsEntityContent(node))
        {
            return false;
        }

        while (node != null && !(node is TableRow))
        {
            OpenXmlElement sibling;
            for (sibling = node.PreviousSibling();
            sibling != null &&
              !(sibling is TableCell ||
                sibling is Paragraph ||
                ContainsEntityContent(sibling));
              sibling = sibling.PreviousSibling());

            if (sibling != null)
            {
                return false;
            }

            node = node.Parent;
        }

        if (node == null)
        {
            return false;
        }

        row = (TableRow)node;
        return true;
    }

    /// <summary>
    /// Grows the pending range. The first call takes startPos, and later calls take it only if it
    /// is earlier in the same part. The end is taken on the first call or when it lies beyond the
    /// current end, and the current position follows endPos.
    /// </summary>
    protected void AddToContiguousDelete(DocxFormProcMkr startPos, DocxFormProcMkr endPos)
    {
      bool bFirstDel = m_delStartMkr.AtEnd;
      if (bFirstDel)
      {
        m_delStartMkr.Duplicate(startPos);
        m_mkrRepository.UpdateMarkerPos(m_delStartMkr);
      }
      else
      {
        if (startPos.TopLevel.IsTextLevel() && m_delStartMkr.TopLevel.IsTextLevel() &&
            startPos.TopLevel.Part == m_delStartMkr.TopLevel.Part)
        {
          TextMkrLevel txtDelStartMkr = (TextMkrLevel)m_delStartMkr.TopLevel;
          TextMkrLevel txtStartPos = (TextMkrLevel)startPos.TopLevel;

          if (TextMkrLevel.CompareTo(txtStartPos, txtDelStartMkr) < 0)
          {
            m_delStartMkr.Duplicate(startPos);
            m_mkrRepository.UpdateMarkerPos(m_delStartMkr);
          }
        }
      }

      if (m_delStartMkr.TopLevel.Part == endPos.TopLevel.Part)
      {
        if (bFirstDel || endPos.CompareTo(m_delEndMkr) > 0)
        {
          m_delEndMkr.Duplicate(endPos);
          m_mkrRepository.UpdateMarkerPos(m_delEndMkr);
          if (m_curPos != endPos)
          {
            m_curPos.Duplicate(endPos);
            m_mkrRepository.UpdateMarkerPos(m_curPos);
          }
        }
      }
      else if (m_curPos != endPos)
      {
        m_curPos.Duplicate(endPos);
        m_mkrRepository.UpdateMarkerPos(m_curPos);
      }
    }

    protected DocxCode GetTextCode(char ch)
    {
      if (ch == '«')
        return DocxCode.BeginHdFieldCode;
      if (ch == '»')
        return DocxCode.EndHdFieldCode;
      return DocxCode.TextCharCode;
    }

    /// <summary>
    /// False unless the marker is on a Text, not at its end, with the offset inside the text.
    /// </summary>
    protected bool GetCharAtPos(DocxFormProcMkr mkr, out char ch)
    {
      ch = '\0';

      TextMkrLevel textMark = mkr.TopLevel as TextMkrLevel;

      Text textNode = textMark.Node as Text;
      if (textNode == null)
        return false;

      if (textMark.AtEnd)
        return false;

      if (textMark.TxtOffset >= textNode.Text.Length)
        return false;

      ch = textNode.Text[textMark.TxtOffset];
      return true;
    }

        /// <summary>
        /// Linear scan of the footnotes part for the footnote whose id equals id; null when the
        /// part, the root or the id is missing.
        /// </summary>
        protected Footnote FindFootnote(int id)
        {
            FootnotesPart footnotes = m_doc.MainDocumentPart.FootnotesPart;
            if (footnotes == null)
                return null;

            Footnotes allFootnotes = footnotes.Footnotes;

            if (allFootnotes == null)
                return null;

            foreach (Footnote footnote in allFootnotes)
            {
                if ((int)((FootnoteEndnoteType)footnote).Id == id)
                {
                    return footnote;
                }
            }

            return null;
        }

        protected Endnote FindEndnote(int id)
        {
            EndnotesPart endnotes = m_doc.MainDocumentPart.EndnotesPart;
            if (endnotes == null)
                return null;

            Endnotes allEndnotes = endnotes.Endnotes;

            if (allEndnotes == null)
                return null;

            foreach (Endnote endnote in allEndnotes)
            {
                if ((int)((FootnoteEndnoteType)endnote).Id == id)
                {
                    return endnote;
                }
            }

            return null;
        }

        /// <summary>
        /// Node kinds that can sit as siblings of paragraphs in a body; ProcessLastDelPara uses
        /// them to find the last and next-to-last block-level items.
        /// </summary>
        protected bool IsParaLevelSiblingEntity(OpenXmlElement node)
        {
            return node is Paragraph
                || node is AltChunk
                || node is BookmarkStart
                || node is BookmarkEnd
                || node is CustomXmlBlock
                || node is DocumentFormat.OpenXml.Math.OfficeMath
                || node is DocumentFormat.OpenXml.Math.Paragraph
                || node is DocumentFormat.OpenXml.Wordprocessing.SdtBlock
                || node is Table;
        }

    /// <summary>
    /// Decides whether the paragraph mark after pos can be deleted and how. It fails when the
    /// paragraph has content after pos, holds section properties, or lies outside the body with no
    /// later paragraph in its container. Otherwise it returns left and right markers bounding the
    /// range to delete, or flags the body's last mark.
    /// </summary>
    protected bool GetAtEopPositions(DocxFormProcMkr pos, out DocxFormProcMkr mkrLeft,
      out DocxFormProcMkr mkrRight, out bool atLastEop, out bool deletingStartPara)
    {
      OpenXmlElement node;
      DocxFormProcMkr mkrFirst;
      OpenXmlElement nodeRightStart;
      DelFrom eDelFrom;
      DelTo eDelTo;
      OpenXmlElement parent;

      deletingStartPara = false;

      atLastEop = false;
      mkrLeft = null;
      mkrRight = null;

      if (!pos.TopLevel.IsTextLevel())
        return false;

      TextMkrLevel textMark = (TextMkrLevel)pos.TopLevel;

      Paragraph para = GetPara(pos);
      if (para == null)
        return false;


      OpenXmlElement followingNode;
      followingNode = para.NextSibling();

      if (ParaHasEntityContentAfter(pos, para))
        return false;

      parent = para.Parent;
      node = para;

      if (!(parent is Body))
      {
        if (!FindNextMatchingNodeEx(ref node, parent, delegate(OpenXmlElement x)
          {
            return x is Paragraph;
          }, null))
        {
          return false;
        }
      }

      if (para.ParagraphProperties != null &&
        para.ParagraphProperties.SectionProperties != null)
      {
        return false;
      }

      eDelFrom = DelFrom.None;
      eDelTo = DelTo.None;
      nodeRightStart = null;
      mkrRight = null;

      // Empty paragraph: it is deleted as a whole up to the next sibling. At the end of its
      // container, it is joined to the previous paragraph, or the range runs on to the next
      // content outside the container.
      if (!ContainsUndeletedEntityContent(para))
      {
        if (followingNode is Paragraph)
        {   // remove para node
          eDelFrom = DelFrom.CurStart;
          eDelTo = DelTo.NextStart;
        }
        else if (followingNode != null && !(followingNode is SectionProperties))
        {
          eDelFrom = DelFrom.CurStart;
          eDelTo = DelTo.NextStart;
        }
        else if (IsEndingNode(para, out nodeRightStart))
        {
          GetPrevUndeletedParSib(pos, para, out mkrFirst);

          if (nodeRightStart == null)
          {
            // At end of Body and not at the start - 
            // remove text by including it in the last EOP.
            if (mkrFirst != null && mkrFirst.TopLevel.Node is Paragraph)
            {
              eDelFrom = DelFrom.CurStart;
              eDelTo = DelTo.End;
            }
            else
            {
              eDelFrom = DelFrom.FlagLastEop;
            }
          }
          else if (mkrFirst != null && mkrFirst.TopLevel.Node is Paragraph)
          {
              eDelFrom = DelFrom.PrevEnd;
              eDelTo = DelTo.CurStart;
          }
          else
          {
              eDelFrom = DelFrom.CurStart;
              eDelTo = DelTo.ParentSibStart;
          }
        }
      } // para has undeleted entity content
      else if (followingNode is Paragraph)
      {
        eDelFrom = DelFrom.CurEnd;
        eDelTo = DelTo.NextStart;
      }
      else if(IsEndingNode(para, out nodeRightStart))
      {
        if (nodeRightStart == null)
        {
          eDelFrom = DelFrom.FlagLastEop;
        }
        else
        {
          eDelFrom = DelFrom.CurEnd;
          eDelTo = DelTo.ParentSibStart;
        }
      }
      else
      {
          return false;
      }

      int offsetMkrLeft;
      switch (eDelFrom)
      {
        case DelFrom.PrevEnd:
          // The paragraph start's node offset is the absolute position minus the paragraph's text
          // length, for example 50 - 12 = 38.
          int nTreeTextLen = GetTreeTextLen(para);
          mkrLeft = new DocxFormProcMkr(pos);
          TextMkrLevel textMkrLeft = (TextMkrLevel)mkrLeft.TopLevel;
          textMkrLeft.Node = para.PreviousSibling();
          textMkrLeft.SetTxtOffset(textMark.NodeTxtOffset + textMark.TxtOffset - nTreeTextLen, 0, false);
          break;
        case DelFrom.CurStart:
          // In contiguous delete mode, a pending range that starts at a paragraph start, or with
          // nothing before it in its paragraph, lets the left marker begin there, so the whole
          // range's paragraphs are removed together.
          if(m_inContiguousDelMode && !m_delStartMkr.AtEnd && m_delStartMkr.TopLevel.IsTextLevel())
          {
              TextMkrLevel tmStart = (TextMkrLevel)m_delStartMkr.TopLevel;

              if (tmStart.AtNodeStart ||
                  tmStart.Node is Text &&
                  tmStart.TxtOffset == 0)
              {
                  if (tmStart.Node is Paragraph &&
                      !tmStart.AtNodeStart)
                  {
                      mkrLeft = new DocxFormProcMkr(m_delStartMkr);
                      TextMkrLevel localTmStart = (TextMkrLevel)mkrLeft.TopLevel;
                      localTmStart.SetTxtOffset(localTmStart.NodeTxtOffset - GetTreeTextLen(localTmStart.Node), 0, true);
                  }
                  else
                  {
                      OpenXmlElement paraDelPreExist = tmStart.Node;

                      while (paraDelPreExist != null && !(paraDelPreExist is Paragraph))
                          paraDelPreExist = paraDelPreExist.Parent;

                      if (paraDelPreExist != null &&
                          !ParaContainsEntityContentBeforePos((Paragraph)paraDelPreExist, m_delStartMkr))
                      {
                          mkrLeft = new DocxFormProcMkr(m_delStartMkr);
                          TextMkrLevel textStart = (TextMkrLevel)mkrLeft.TopLevel;
                          textStart.Node = paraDelPreExist;
                          textStart.AtNodeStart = true;
                      }
                  }
              }
          }

          if (mkrLeft == null)
          {
              offsetMkrLeft = GetTreeTextLen(para);
              mkrLeft = new DocxFormProcMkr(pos);
              TextMkrLevel textCurStart = (TextMkrLevel)mkrLeft.TopLevel;
              textCurStart.Node = para;
              textCurStart.SetTxtOffset(textMark.NodeTxtOffset + textMark.TxtOffset - offsetMkrLeft, 0, true);
          }
          break;
        case DelFrom.CurEnd:
          nTreeTextLen = GetTreeTextLen(para);
          mkrLeft = new DocxFormProcMkr(pos);
          TextMkrLevel textCurEnd = (TextMkrLevel)mkrLeft.TopLevel;
          // Left marker at the end of the paragraph's last Text, creating one when there is none.
          // The node offset is the absolute position minus that Text's length.
          textCurEnd.Node = GetParaEndTextNode(para);
          int nEndParaRun = ((Text)textCurEnd.Node).Text.Length;
          textCurEnd.SetTxtOffset(textMark.NodeTxtOffset + textMark.TxtOffset - nEndParaRun, nEndParaRun, false);
          break;
        case DelFrom.FlagLastEop:
          atLastEop = true;
          break;
      }

      switch (eDelTo)
      {
        case DelTo.CurStart:
          int offsetMkrRight = GetTreeTextLen(para);
          mkrRight = new DocxFormProcMkr(pos);
          TextMkrLevel textCurStart1 = (TextMkrLevel)mkrRight.TopLevel;
          textCurStart1.Node = para;
          textCurStart1.SetTxtOffset(textMark.NodeTxtOffset + textMark.TxtOffset - offsetMkrRight, 0, true);
          break;
        case DelTo.NextStart:
          mkrRight = new DocxFormProcMkr(pos);
          TextMkrLevel textNextStart = (TextMkrLevel)mkrRight.TopLevel;
          textNextStart.Node = followingNode;
          textNextStart.SetTxtOffset(textMark.NodeTxtOffset + textMark.TxtOffset, 0, true);
          break;
          case DelTo.ParentSibStart:
              mkrRight = new DocxFormProcMkr(pos);
              TextMkrLevel textParSibStart = (TextMkrLevel)mkrRight.TopLevel;
              textParSibStart.Node = nodeRightStart;
              textParSibStart.SetTxtOffset(textMark.NodeTxtOffset + textMark.TxtOffset, 0, true);
              break;
          case DelTo.End:
              mkrRight = new DocxFormProcMkr(pos);
              mkrRight.TopLevel.SetPosToEnd();
              break;
      }

      deletingStartPara = eDelFrom == DelFrom.CurStart;
      return eDelFrom != DelFrom.None;
    }

    /* Does NOT limit search to the boundaries of pos.root. */
    protected bool GetPrevUndeletedParSib(DocxFormProcMkr pos, Paragraph para, out DocxFormProcMkr prevSibPos)
    {
        OpenXmlElement curNode = pos.TopLevel.Node;
        OpenXmlElement nextSib = curNode.PreviousSibling();
        prevSibPos = null;

        if (nextSib == null)
            return false;


        //get current mark offset
        TextMkrLevel textMkr = (TextMkrLevel)pos.TopLevel;
        int nOffsetNextSib = textMkr.NodeTxtOffset + textMkr.TxtOffset - GetTreeTextLenBeforePos(para, pos);

        DocxFormProcMkr mkrModel = new DocxFormProcMkr(pos);
        TextMkrLevel textMkrModel = (TextMkrLevel)mkrModel.TopLevel; 
        textMkrModel.Node = nextSib;
        textMkrModel.SetTxtOffset(nOffsetNextSib, 0, true);

        if (!m_inContiguousDelMode || m_delStartMkr.AtEnd)
        {
          prevSibPos = new DocxFormProcMkr(mkrModel);
          return true;
        }

        while (nextSib != null)
        {
          if (m_delStartMkr.CompareTo(mkrModel) >= 0)
            break;

          nextSib = nextSib.PreviousSibling();
          if (nextSib != null)
          {
            textMkrModel.Node = nextSib;
            textMkrModel.SetTxtOffset(textMkrModel.NodeTxtOffset - GetTreeTextLen(nextSib), 0, true);
          }
        }

        if (nextSib != null)
        {
          prevSibPos = new DocxFormProcMkr(mkrModel);
          return true;
        }
      return false;
    }

    /// <summary>
    /// True when node is last in its parent apart from trailing section properties, or has no next
    /// sibling but some ancestor does. parentSib then names that ancestor's next sibling, and stays
    /// null in the section-properties case.
    /// </summary>
    protected bool IsEndingNode(OpenXmlElement node, out OpenXmlElement parentSib)
    {
        parentSib = null;
        OpenXmlElement parent;

        OpenXmlElement nodeNextSib = node.NextSibling();

        if (nodeNextSib is SectionProperties)
            return true;
        else if (nodeNextSib != null)
            return false;

        parent = node.Parent;
        while (parent != null)
        {
            nodeNextSib = parent.NextSibling();
            if (nodeNextSib != null)
            {
                parentSib = nodeNextSib;
                return true;
            }

            parent = parent.Parent;
        }

        return false;
    }

    /// <summary>
    /// Last Text in para, found walking backwards from its last leaf; a new empty run and Text are
    /// appended when there is none.
    /// </summary>
    protected Text GetParaEndTextNode(Paragraph para)
    {
        Text textNode;
        OpenXmlElement node;

        FindLastLeaf(para, out node);
        while (!(node is Text) && FindDepthFirstPrevNode(ref node, para))
        {
        }

        if (node is Text)
        {
          textNode = (Text)node;
        }
        else
        {
          // There is no text node in para, add one to end.
          textNode = AppendNewTextNodeToPara(para);
        }

        return textNode;
    }

    /// <summary>
    /// First Text in para, found walking forwards from its first leaf; a new empty run and Text are
    /// put at the front when there is none.
    /// </summary>
    protected Text GetParaStartTextNode(Paragraph para)
    {
        Text textNode;
        OpenXmlElement node;

          FindFirstLeaf(para, out node);
          while (!(node is Text) && FindDepthFirstNextNode(ref node, para))
          {
          }

          if (node is Text)
          {
            textNode = (Text)node;
          }
          else
          {
            // There is no text node in para, add one to start.
            textNode = PrependNewTextNodeToPara(para);
          }

          return textNode;
    }

    protected Text AppendNewTextNodeToPara(Paragraph para)
    {
        Text retVal = new Text();
        Run newTextRun = new Run();

        newTextRun.AppendChild(retVal);
        para.AppendChild(newTextRun);

        return retVal;
    }

    protected Text PrependNewTextNodeToPara(Paragraph para)
    {
        Text retVal = new Text();
        Run newTextRun = new Run();

        newTextRun.AppendChild(retVal);
        // Index 1 keeps the new run after leading paragraph properties.
        para.InsertAt(newTextRun, para.FirstChild is ParagraphProperties ? 1 : 0);

        return retVal;
    }

    /* Does NOT limit search to the boundaries of root. */
    protected int GetTextSizeFromRootToPos(OpenXmlElement root, DocxFormProcMkr pos)
    {
        if (!pos.TopLevel.IsTextLevel())
            return 0;

        TextMkrLevel txtPos = (TextMkrLevel)pos.TopLevel;

        int iLength = 0;

        if (txtPos.Node is Text)
        {
          if (txtPos.TxtOffset > 0)
            iLength += txtPos.TxtOffset;
        }
        else if (!txtPos.AtNodeStart &&
          ContainsEntityContent(txtPos.Node))
        {
          iLength += GetTreeTextLen(txtPos.Node);
        }

        return iLength + GetPrevNodesSize(root, txtPos.Node);
    }

    /* Does NOT limit search to the boundaries of root. */
    protected int GetPrevNodesSize(OpenXmlElement root, OpenXmlElement at)
    {
        if (at == root)
            return 0;

        int retVal = 0;
        for (OpenXmlElement sib = at.PreviousSibling(); sib != null && sib != root; sib = sib.PreviousSibling())
        {
            if (ContainsEntityContent(sib))
                retVal += GetTreeTextLen(sib);
        }


        return retVal + GetPrevNodesSize(root, at.Parent);
    }

    /// <summary>
    /// Outside contiguous mode this is ContainsEntityContent. In contiguous mode, content from the
    /// pending range start onward counts as deleted, so it is true only when that start lies inside
    /// root with content before it.
    /// </summary>
    protected bool ContainsUndeletedEntityContent(OpenXmlElement root)
    {
      if (!m_inContiguousDelMode || m_delStartMkr.AtEnd)
        return ContainsEntityContent(root);

      if (m_delStartMkr.TopLevel.Node == null)
        return false;

      if (m_delStartMkr.TopLevel.Node == root && m_delStartMkr.TopLevel.AtNodeStart)
        return false;

      OpenXmlElement node = m_delStartMkr.TopLevel.Node;
      while (node != null && node != root)
        node = node.Parent;
      if (node == null)
        return false;

      if (!m_delStartMkr.TopLevel.IsTextLevel())
        return false;

      TextMkrLevel txtMkr = (TextMkrLevel)m_delStartMkr.TopLevel;

      if (txtMkr.TxtOffset > 0)
      {
        return true;
      }
      else if (!txtMkr.AtNodeStart && ContainsEntityContent(txtMkr.Node))
      {
        return true;
      }

      return ContainsPrevEntityContent(txtMkr.Node, root);
    }

    protected bool ContainsPrevEntityContent(OpenXmlElement at, OpenXmlElement root)
    {
      if (at == root)
        return false;

      OpenXmlElement child = at.PreviousSibling();
      for (; child != null && child != root; child = child.PreviousSibling())
      {
        if (ContainsEntityContent(child))
          return true;
      }

      return ContainsPrevEntityContent(at.Parent, root);
    }

    /// <summary>
    /// True for a non-property child of a run, except an empty Text.
    /// </summary>
    protected bool IsEntityRunChild(OpenXmlElement node)
    {
      if (node == null)
        return false;

      if (!(node.Parent is Run))
        return false;

      if (node is RunProperties)
        return false;

      if (node is Text && ((Text)node).Text.Length == 0)
        return false;

      return true;
    }

    /* Checks to see if there is entity content after this position,
     * searching in the containing/bounding paragraph.
     */
    protected bool ParaHasEntityContentAfter(DocxFormProcMkr pos, Paragraph para)
    {
      OpenXmlElement curNode, node;
      Text txtNode;
      string sText;
      ElementTypeMatch match = null;
      TextMkrLevel txtMkr = (TextMkrLevel)pos.TopLevel;
      curNode = node = txtMkr.Node;

      // A position on the paragraph at its start checks the whole paragraph. On a Text, unread
      // characters or any later non-empty run child in the paragraph count; other positions report
      // none.
      if (node == para && txtMkr.AtNodeStart)
        return ContainsEntityContent(node);

      if (node is Text)
      {
        txtNode = (Text)node;
        sText = txtNode.Text;
        if (txtMkr.TxtOffset < sText.Length)
          return true;

        node = curNode;
        if (match == null)
          match = x => IsEntityRunChild(x);

        if (FindNextMatchingNodeEx(ref node, para, match, null) && node != null)
          return true;
      }
      return false;
    }

    protected bool FindLastInsPos(DocxFormProcMkr mkr)
    {
        return DocxUtil.FindLastInsPos(mkr, m_doc.MainDocumentPart.Document);
    }

    /// <summary>
    /// False at the end or without a document. Otherwise it reads the character after the current
    /// offset.
    /// </summary>
    protected bool ReadNextChar(ref DocxFormProcMkr mkr, out char ch)
    {
      ch = '\0';

      if (m_doc == null || mkr == null || mkr.AtEnd)
        return false;

      return FindNextChar(ref mkr, out ch);
    }

    protected bool FindFirstChar(ref DocxFormProcMkr mkr, out char ch)
    {
      mkr.Reset();
      return FindNextChar(ref mkr, out ch);
    }

    /// <summary>
    /// Advances to the character after the current offset, crossing into later Text leaves as
    /// needed; from the start it begins at the first Text. OnVisitTextNode runs for each newly
    /// entered Text but not for the one the marker started on.
    /// </summary>
    protected bool FindNextChar(ref DocxFormProcMkr mkr, out char ch)
    {
      ch = '\0';

      if (mkr.AtEnd)
        return false;

      if (!mkr.TopLevel.IsTextLevel())
        return false;

      TextMkrLevel textPos = mkr.TopLevel as TextMkrLevel;

      int iLeaf;
      if (textPos.AtStart)
      {
        if (!FindFirstTextLeaf(ref mkr))
          return false;
        iLeaf = 0;
      }
      else
      {
        // For example, offset 3 in a 4-character Text reads index 4, which is out of range, so the
        // next Text is read from index 0.
        iLeaf = textPos.TxtOffset + 1;
      }

      int iVisited = 0;

      do
      {
        if (textPos.Node is Text)
        {
          if (iVisited > 0)
            OnVisitTextNode((Text)textPos.Node);

          Text txtNode = (Text)textPos.Node;
          if (iLeaf < txtNode.Text.Length)
          {
            ch = txtNode.Text[iLeaf];
            textPos.TxtOffset = iLeaf;
            textPos.AtNodeStart = (iLeaf == 0);
            return true;
          }
        }

        iLeaf = 0;
        ++iVisited;
      }
      while (FindNextTextLeaf(ref mkr));

      return false;
    }

    protected bool FindFirstLeaf(MkrLevel lvl, out OpenXmlElement leaf)
    {
      OpenXmlElement at = lvl.GetBoundingNode();
      if (at == null)
      {
        leaf = null;
        return false;
      }

      leaf = FindFirstLevelLeaf(lvl, at);
      return leaf != null;
    }

    /// <summary>
    /// Next leaf within the level's bounding node. It tries later siblings first, then later
    /// siblings of each ancestor below the bound, and a ghost node met among those siblings ends
    /// the search.
    /// </summary>
    protected bool FindNextLeaf(MkrLevel lvl, out OpenXmlElement leaf)
    {
        OpenXmlElement at;
        OpenXmlElement boundNode;
        OpenXmlElement parent;

        for (at = lvl.Node.NextSibling(); at != null && !lvl.IsGhostNode(at); at = at.NextSibling())
        {
            leaf = FindFirstLevelLeaf(lvl, at);
            if (leaf != null)
                return true;
        }

        if (at == null)
        {
            for (parent = lvl.Node.Parent, boundNode = lvl.GetBoundingNode();
                parent != boundNode; parent = parent.Parent)
            {
                for (at = parent.NextSibling(); at != null && !lvl.IsGhostNode(at); at = at.NextSibling())
                {
                    leaf = FindFirstLevelLeaf(lvl, at);
                    if (leaf != null)
                        return true;
                }

                if (at != null)
                    break;
            }
        }
        leaf = null;
        return false;
    }

    /// <summary>
    /// First leaf under at in document order, passing over ghost children. at itself is returned
    /// when it has no children, and null when every child is a ghost.
    /// </summary>
    protected OpenXmlElement FindFirstLevelLeaf(MkrLevel lvl, OpenXmlElement at)
    {
      
      OpenXmlElement child = at.FirstChild;

      if (child == null)
          return at;

      for (; child != null; child = child.NextSibling())
      {
        if (lvl.IsGhostNode(child))
          continue;

        OpenXmlElement leaf = FindFirstLevelLeaf(lvl, child);
        if (leaf != null)
          return leaf;
      }

      return null;
    }

    protected bool GetFirstNonPropChild(OpenXmlElement parent,
      out OpenXmlElement child)
    {
      OpenXmlElement firstChild = parent.FirstChild;
      while (firstChild != null && IsChildPropOfParent(firstChild))
        firstChild = firstChild.NextSibling();
      child = firstChild;
      return child != null;
    }

    protected bool GetLastNonPropChild(OpenXmlElement parent,
      out OpenXmlElement child)
    {
      OpenXmlElement lastChild = parent.LastChild;
      // Only the last child is checked; a property element there counts as no child.
      child = IsChildPropOfParent(lastChild) ? null : lastChild;
      return child != null;
    }

    protected void FindLeafPos(DocxFormProcMkr mkr)
    {
        OpenXmlElement node;

        /* Moves the position down to a leaf: the first leaf when at the start of the node,
         * otherwise the last leaf, adjusting the text offset for a text leaf.
         */
        node = mkr.TopLevel.Node;
        if (mkr.TopLevel.AtNodeStart)
        {
            OpenXmlElement child;
            while (GetFirstNonPropChild(node, out child))
            {
                node = child;
            }
        }
        else
        {
            OpenXmlElement child;
            while (GetLastNonPropChild(node, out child))
            {
                node = child;
            }
            // Descending from a node past its start onto its last Text, the offset points at that
            // Text's end and the node offset drops by its length. For example, absolute 25 with a
            // 5-character leaf gives node offset 20 and in-node offset 5.
            if (mkr.TopLevel.IsTextLevel() && node != mkr.TopLevel.Node)
            {
                TextMkrLevel txtLevel = (TextMkrLevel)mkr.TopLevel;

                if (!txtLevel.AtNodeStart && node is Text)
                {
                    string sText = ((Text)node).Text;
                    txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset - sText.Length, sText.Length, false);
                }
            }
        }
        mkr.TopLevel.Node = node;
    }

    /// <summary>
    /// Places a text marker at offset 0 of the document's first Text; with no Text, the marker goes
    /// to the end.
    /// </summary>
    protected bool FindFirstTextLeaf(ref DocxFormProcMkr mkr)
    {
      if (!mkr.TopLevel.IsTextLevel())
        return false;

      TextMkrLevel textMkr = mkr.TopLevel as TextMkrLevel;

      OpenXmlElement node;

      if (!FindFirstLeaf(m_doc, out node))
      {
        mkr.SetPosToEnd();
        return false;
      }

      if (node.GetType() != typeof(Text))
      {
        if (!FindNextTextLeaf(ref node))
        {
          mkr.SetPosToEnd();
          return false;
        }
      }

      textMkr.MovePastStart();
      textMkr.Node = node;
      textMkr.TxtOffset = 0;
      textMkr.NodeTxtOffset = 0;
      textMkr.AtNodeStart = true;
      return true;
    }

    /// <summary>
    /// Last Text under root, from its last leaf backwards; false when there is none.
    /// </summary>
    protected bool FindLastTextLeaf(OpenXmlElement root, out OpenXmlElement leaf)
    {
      FindLastLeaf(root, out leaf);

      if (!(leaf is Text) && !FindPrevTextLeaf(ref leaf))
        return false;

      return true;
    }

    /// <summary>
    /// Finds the document's last Text, then walks text leaves from the first to it, summing lengths
    /// to set the node offset, and leaves the marker after its last character. For example, texts
    /// of 3, 4 and 2 characters give node offset 7 and in-node offset 2.
    /// </summary>
    protected bool FindLastTextLeaf(ref DocxFormProcMkr mkr)
    {
      if (!mkr.TopLevel.IsTextLevel())
        return false;

      TextMkrLevel textMkr = mkr.TopLevel as TextMkrLevel;

      OpenXmlElement node;

      if (!FindLastLeaf(out node))
      {
        mkr.Reset();
        return false;
      }

      if (node.GetType() != typeof(Text))
      {
        if (!FindPrevTextLeaf(ref node))
        {
          mkr.Reset();
          return false;
        }
      }

      OpenXmlElement docNode;
      if (!FindFirstLeaf(m_doc, out docNode))
      {
        mkr.SetPosToEnd();
        return false;
      }

      int iLeaf = 0;
      int iPrevLeaf = 0;

      do
      {
        iPrevLeaf = iLeaf;
        Text txtNode = docNode as Text;
        iLeaf += txtNode != null ? txtNode.Text.Length : 0;
      }
      while (docNode != node && FindNextTextLeaf(ref docNode));

      textMkr.MovePastStart();
      textMkr.Node = docNode;
      textMkr.TxtOffset = iLeaf - iPrevLeaf;
      textMkr.NodeTxtOffset = iPrevLeaf;
      textMkr.AtNodeStart = false;

      return true;
    }

    /// <summary>
    /// Moves to the start of the next Text, with the node offset growing by the length of the Text
    /// being left; at the last Text the marker goes to the end.
    /// </summary>
    protected bool FindNextTextLeaf(ref DocxFormProcMkr mkr)
    {
      if (!mkr.TopLevel.IsTextLevel())
        return false;

      TextMkrLevel textMkr = mkr.TopLevel as TextMkrLevel;

      OpenXmlElement node = textMkr.Node;
      Text txtNode = node as Text;

      int iLeaf = txtNode != null ? txtNode.Text.Length : 0;

      if (FindNextTextLeaf(ref node))
      {
        textMkr.Node = node;
        textMkr.NodeTxtOffset += iLeaf;
        textMkr.TxtOffset = 0;
        textMkr.AtNodeStart = true;
        return true;
      }

      mkr.SetPosToEnd();
      return false;
    }

    /// <summary>
    /// Moves to the start of the previous Text, with the node offset shrinking by that Text's
    /// length; at the first Text the marker is reset.
    /// </summary>
    protected bool FindPrevTextLeaf(ref DocxFormProcMkr mkr)
    {
      if (!mkr.TopLevel.IsTextLevel())
        return false;

      TextMkrLevel textMkr = mkr.TopLevel as TextMkrLevel;

      OpenXmlElement node = textMkr.Node;
      Text txtNode = node as Text;

      int iLeaf = txtNode != null ? txtNode.Text.Length : 0;

      if (FindPrevTextLeaf(ref node))
      {
        textMkr.Node = node;
        textMkr.NodeTxtOffset -= ((Text)node).Text.Length;
        textMkr.TxtOffset = 0;
        textMkr.AtNodeStart = true;
        return true;
      }

      mkr.Reset();
      return false;
    }
    
    protected bool FindNextTextLeaf(ref OpenXmlElement leaf)
    {
      while (FindNextLeaf(ref leaf))
      {
        if (leaf.GetType() == typeof(Text))
          return true;
      }
      return false;
    }

    protected bool FindPrevTextLeaf(ref OpenXmlElement leaf)
    {
      while (FindPrevLeaf(ref leaf))
      {
        if (leaf.GetType() == typeof(Text))
          return true;
      }
      return false;
    }

    protected bool FindFirstLeaf(DocxDoc doc,
      out OpenXmlElement leaf)
    {
      if (doc == null)
      {
        leaf = null;
        return false;
      }

      return FindFirstLeaf(doc.MainDocumentPart.Document, out leaf);
    }

    /// <summary>
    /// Follows first children down to a leaf; root itself counts as the leaf when it has no
    /// children.
    /// </summary>
    internal static bool FindFirstLeaf(OpenXmlElement root, out OpenXmlElement leaf)
    {
        if (root == null)
        {
            leaf = null;
            return false;
        }

        OpenXmlElement node = root;
        for (OpenXmlElement firstChild = node; firstChild != null; firstChild = firstChild.FirstChild)
        {
            node = firstChild;
        }

        leaf = node;
        return true;
    }

    protected bool FindLastLeaf(out OpenXmlElement leaf)
    {
      leaf = null;

      if (m_doc == null)
        return false;

      OpenXmlElement root = m_doc.MainDocumentPart.Document;
      if (root == null)
        return false;

      FindLastLeaf(root, out leaf);
      return true;
    }

    protected void FindLastLeaf(OpenXmlElement root, out OpenXmlElement leaf)
    {
        OpenXmlElement node = root;
        for (OpenXmlElement lastChild = node; lastChild != null; lastChild = lastChild.LastChild)
        {
            node = lastChild;
        }

        leaf = node;
    }

    /// <summary>
    /// Unbounded next leaf: it climbs as far as the document root if needed.
    /// </summary>
    protected bool FindNextLeaf(ref OpenXmlElement leaf)
    {
      OpenXmlElement sibling = leaf.NextSibling();
      if (sibling == null) {
        for (OpenXmlElement parent = leaf.Parent; parent != null; parent = parent.Parent) {
          sibling = parent.NextSibling();
          if (sibling != null)
            break;
        }
      }

      if (sibling != null) {
        for (OpenXmlElement firstChild = sibling.FirstChild; firstChild != null; firstChild = firstChild.FirstChild) {
          sibling = firstChild;
        }
      }

      leaf = sibling;
      return leaf != null;
    }

    protected bool FindPrevLeaf(ref OpenXmlElement leaf)
    {
      OpenXmlElement prevSib = leaf.PreviousSibling();
      if (prevSib == null) {
        for (OpenXmlElement parent = leaf.Parent; parent != null; parent = parent.Parent) {
          prevSib = parent.PreviousSibling();
          if (prevSib != null)
            break;
        }
      }

      if (prevSib != null) {
        for (OpenXmlElement lastChild = prevSib.LastChild; lastChild != null; lastChild = lastChild.LastChild)
        {
          prevSib = lastChild;
        }
      }

      leaf = prevSib;
      return leaf != null;
    }

    /// <summary>
    /// At a node start with children, goes to the node's first leaf. Otherwise it goes to the next
    /// leaf before the bounding node's parent, adding the length of a Text being left to the node
    /// offset. Beyond the bound the level is set to its end.
    /// </summary>
    protected bool FindDepthFirstNextNode(DocxFormProcMkr mkr)
    {
      if (mkr.AtEnd)
        return false;
      OpenXmlElement node = mkr.TopLevel.Node;

      OpenXmlElement leaf;
      if (mkr.TopLevel.AtNodeStart && node.FirstChild != null)
      {
        FindFirstLeaf(node, out leaf);
        mkr.TopLevel.Node = leaf;
        return true;
      }

      OpenXmlElement bound = mkr.TopLevel.GetBoundingNode();
      if (FindDepthFirstNextNode(ref node, bound.Parent))
      {
        if (mkr.TopLevel.IsTextLevel() && mkr.TopLevel.Node is Text)
        {
          TextMkrLevel txtMkr = mkr.TopLevel as TextMkrLevel;
          Text txtNode = txtMkr.Node as Text;
          txtMkr.NodeTxtOffset += txtNode.Text.Length;
          txtMkr.TxtOffset = 0;
          txtMkr.AtNodeStart = true;
        }
        mkr.TopLevel.Node = node;
      }
      else
      {
        mkr.TopLevel.SetPosToEnd();
      }
      return !mkr.TopLevel.AtEnd;
    }

    protected bool FindDepthFirstNextNode(ref OpenXmlElement node)
    {
      return FindDepthFirstNextNode(ref node, null);
    }

        /// <summary>
        /// Next leaf in document order without leaving stopBefore; reaching stopBefore itself
        /// returns false. Pass null for no bound.
        /// </summary>
        internal static bool FindDepthFirstNextNode(ref OpenXmlElement node, OpenXmlElement stopBefore)
        {
            if (node == stopBefore)
                return false;

            OpenXmlElement sibling = node.NextSibling();
            if (sibling == null)
            {
                for (OpenXmlElement parent = node.Parent; parent != stopBefore; parent = parent.Parent)
                {
                    sibling = parent.NextSibling();
                    if (sibling != null)
                        break;
                }
            }

            if (sibling != null)
            {
                for (OpenXmlElement firstChild = sibling.FirstChild; firstChild != null; firstChild = firstChild.FirstChild)
                {
                    sibling = firstChild;
                }
            }

            node = (sibling == stopBefore) ? null : sibling;
            return node != null;
        }

    /// <summary>
    /// Previous leaf in document order without climbing to stopBefore; false when none is left or
    /// the result would be stopBefore.
    /// </summary>
    protected bool FindDepthFirstPrevNode(ref OpenXmlElement node, OpenXmlElement stopBefore)
    {
      if (m_doc == null)
        return false;

      if (node == null)
        return false;

      OpenXmlElement prevSib = node.PreviousSibling();
      if (prevSib == null)
      {
        for (OpenXmlElement parent = node.Parent; parent != null && parent != stopBefore; parent = parent.Parent)
        {
          prevSib = parent.PreviousSibling();
          if (prevSib != null)
            break;
        }
      }

      if (prevSib != null)
      {
        for (OpenXmlElement lastChild = prevSib.LastChild; lastChild != null; lastChild = lastChild.LastChild)
        {
          prevSib = lastChild;
        }
      }

      if (prevSib == stopBefore)
        return false;
      node = prevSib;

      return node != null;
    }

    protected bool FindDepthFirstNextNode(ref OpenXmlElement node, NodeType nodeTypes)
    {
      while(FindDepthFirstNextNode(ref node, null))
      {
        if (NodeHasType(node, nodeTypes))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Range start and end markers (bookmarks, comment ranges, custom XML and move ranges,
    /// permissions). They carry no content and can sit at several levels of the tree.
    /// </summary>
    protected static bool IsCrossStructureNode(OpenXmlElement node)
    {
      if (node is BookmarkStart
        || node is BookmarkEnd
        || node is CommentRangeStart
        || node is CommentRangeEnd
        || node is CustomXmlDelRangeStart
        || node is CustomXmlDelRangeEnd
        || node is CustomXmlInsRangeStart
        || node is CustomXmlInsRangeEnd
        || node is CustomXmlMoveFromRangeStart
        || node is CustomXmlMoveFromRangeEnd
        || node is CustomXmlMoveToRangeStart
        || node is CustomXmlMoveToRangeEnd
        || node is MoveFromRangeStart
        || node is MoveFromRangeEnd
        || node is PermStart
        || node is PermEnd)
      {
        return true;
      }

      return false;
    }

    protected static bool IsCrossStructureStartNode(OpenXmlElement node)
    {
      if (node is BookmarkStart
        || node is CommentRangeStart
        || node is CustomXmlDelRangeStart
        || node is CustomXmlInsRangeStart
        || node is CustomXmlMoveFromRangeStart
        || node is CustomXmlMoveToRangeStart
        || node is MoveFromRangeStart
        || node is PermStart)
      {
        return true;
      }
      return false;
    }

    // True when the two nodes are the start and the end (in either order) of the same range.
    protected internal static bool IsCrossStructureMatch(OpenXmlElement node1, OpenXmlElement node2)
    {
      if (!IsCrossStructureNode(node1) || !IsCrossStructureNode(node2)
        || IsCrossStructureStartNode(node1) == IsCrossStructureStartNode(node2))
        return false;

      OpenXmlElement start = IsCrossStructureStartNode(node1) ? node1 : node2;
      OpenXmlElement end = start == node1 ? node2 : node1;
      // The family is the start's local name without "Start", for example bookmarkStart becomes
      // bookmark, so the end must be bookmarkEnd with the same id attribute.
      string family = start.LocalName.Substring(0, start.LocalName.Length - "Start".Length);
      return end.LocalName == family + "End"
        && start.GetAttributes().FirstOrDefault(a => a.LocalName == "id").Value
          == end.GetAttributes().FirstOrDefault(a => a.LocalName == "id").Value;
    }

    /// <summary>
    /// A code node is a non-property child of a run (local name r), or a Text, paragraph or table
    /// row by local name (t, p, tr). These are the items the readers step between.
    /// </summary>
    protected static bool IsCodeNode(OpenXmlElement node)
    {
      if (node == null)
        return false;

      OpenXmlElement parent = node.Parent;

      if(parent != null)
      {
          if(parent.LocalName=="r" && !IsChildPropOfParent(node))
          {
              return true;
          }
      }

      string localName = node.LocalName;

      if (localName == "t"
        || localName == "p"
        || localName == "tr")
      {
        return true;
      }

      return false;
    }

  #endregion // Internal methods

  #endregion // Constructor, Public & Internal Methods

  #region Internal Properties
    internal DocxDoc Doc
    {
      get { return m_doc; }
    }

  #endregion

        /// <summary>
        /// True when a message has been recorded by a caught exception or SetError.
        /// </summary>
        public bool HasError()
        {
            return m_error != null && m_error != "";
        }

        public string GetError()
        {
            return m_error != null ? m_error : "";
        }

        public void SetError(string error)
        {
            m_error = error;
        }
    }
}
