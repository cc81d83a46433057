using System;
using System.Collections.Generic;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
    public partial class DocxModelToHdTplFormProc : DocxReader
    {
        public DocxModelToHdTplFormProc(ICSMarkupToHDTplParser parser)
        {
            _parser = parser;
            _curPos = new DocxModelToHdTplFormProcMkr();
            _charPos = new DocxModelToHdTplFormProcMkr();
        }

        ~DocxModelToHdTplFormProc()
        {
        }

        public override bool Read()
        {
            // Counters are reset so one instance can be read more than once.
            _tblDepth = _row = _col = _cellDepth = _cellParaCnt = 0;

            // A false result from OnBeginParse, or from any OnDocVar, ends the read without
            // OnEndParse. After base.Read, OnEndParse is always called.
            if (!_parser.OnBeginParse())
                return false;

            DocumentVariables docVars = null;

            // A missing settings part yields an empty Settings, so no variables are reported. Only
            // the first DocumentVariables element is used.
            foreach (OpenXmlElement n in m_doc.MainDocumentPart.DocumentSettingsPart?.Settings ?? new Settings())
            {
                if (n is DocumentVariables)
                {
                    docVars = (DocumentVariables)n;
                    break;
                }
            }

            if (docVars != null)
            {
                var docVarList = new List<DocumentVariable>();

                _curPos.TxtOffset = 0;
                // Variables are copied to a list before the parser sees them, because the parser
                // may remove the current variable through Delete, and that would disturb a live
                // Elements enumeration.
                foreach (DocumentVariable docVar in docVars.Elements<DocumentVariable>())
                    docVarList.Add(docVar);
                foreach (DocumentVariable docVar in docVarList)
                {
                    // The marker points at the variable so a Delete issued from the parser removes
                    // the whole variable.
                    _curPos.Node = docVar;
                    if (!_parser.OnDocVar(docVar.Name, docVar.Val))
                        return false;
                }
                // Cleared so no later position refers to a variable.
                _curPos.Clear();
            }

            bool rval = base.Read();

            _parser.OnEndParse();
        
            return rval;
        }

        public void GetPos(DocxModelToHdTplFormProcMkr mkr)
        {
            mkr.Duplicate(_curPos);
        }

        protected override bool OnChar(char ch)
        {
            // _charPos holds the position of the character being reported and is valid only during
            // the parser callback, while _curPos moves past it. For a character at offset 3,
            // GetCharPos gives 3 and GetPos gives 4.
            _charPos.Duplicate(_curPos);
            _curPos.TxtOffset += 1;

            bool rval = _parser.OnChar(ch, _tblDepth > 0);

            _charPos.Clear();

            return rval;
        }

        /// <summary>
        /// Row numbers restart only at an outermost table. Rows and cells of nested tables are not
        /// counted.
        /// </summary>
        protected override bool OnBeginTable()
        {
            if (_tblDepth == 0)
                _row = 0;
            _tblDepth++;
            return true;
        }

        protected override bool OnEndTable()
        {
            _tblDepth--;
            return true;
        }

        protected override bool OnBeginRow()
        {
            if (_tblDepth == 1)
                _col = 0;
            return true;
        }

        protected override bool OnEndRow()
        {
            if (_tblDepth == 1)
            {
                // -1 marks that no row is open.
                _col = -1;
                // Rows are reported 0-based, and the index advances after the call.
                _parser.OnTableRow(_row++);
            }
            return true;
        }

        protected override bool OnBeginCell()
        {
            return true;
        }

        protected override bool OnEndCell()
        {
            if (_tblDepth == 1)
                return _parser.OnCell((uint)_col++, (uint)_row);
            
            return true;
        }

        /// <summary>
        /// Every node starts at text offset 0, so TxtOffset is relative to the node being visited.
        /// </summary>
        protected override bool VisitTree(OpenXmlElement root, ref OpenXmlElement afterRoot)
        {
            _curPos.Node = root;
            _curPos.TxtOffset = 0;

            if (root is TableCell)
            {
                _cellDepth++;
                if (_cellDepth == 1)
                    _cellParaCnt = 0;
            }

            bool rval = base.VisitTree(root, ref afterRoot);

            if (root is Paragraph)
            {
                // The mark is reported after the paragraph's content. Outside cells every
                // paragraph yields a break. Inside a cell the first paragraph yields none, since
                // the cell boundary already separates it, and each later one does. The count
                // restarts only at the outermost cell.
                if ((_cellDepth == 0 || _cellParaCnt > 0) && !_parser.OnBreak(BreakType.ParagraphMark, _tblDepth > 0))
                    return false;
                _cellParaCnt++;
            }
            else if (root is Break)
            {
                Break br = (Break)root;
                // Only text-wrapping breaks, or breaks with no type, are reported. Page and column
                // breaks are not.
                if ((br.Type == null || br.Type == BreakValues.TextWrapping) && !_parser.OnBreak(BreakType.LineBreak, _tblDepth > 0))
                    return false;
            }
            if (root is TableCell)
                _cellDepth--;
            return rval;
        }

        public void SetError(string error)
        {
            _error = error;
        }

        public void GetError(out string error)
        {
            error = _error;
        }

        public bool GetCharPos(DocxModelToHdTplFormProcMkr mkr)
        {
            mkr.Duplicate(_charPos);
            return true;
        }

        /// <summary>
        /// Works only while positioned on a Text node.
        /// </summary>
        public bool Insert(string text)
        {
            if (!(_curPos.Node is Text))
                return false;

            Text txtNode = (Text)_curPos.Node;
            // An offset past the text length would make Substring throw, so the insert is refused.
            if (_curPos.TxtOffset > txtNode.Text.Length)
                return false;

            string txt = txtNode.Text;
            StringBuilder sb = new StringBuilder(txt.Substring(0, _curPos.TxtOffset));

            sb.Append(text);
            sb.Append(txt.Substring(_curPos.TxtOffset, txt.Length - _curPos.TxtOffset));

            DocxUtil.SetNodeText(txtNode, sb.ToString());

            // Advancing past the inserted text keeps successive inserts in order. Example: "abcd"
            // at offset 2 with "XY" becomes "abXYcd", and the offset becomes 4.
            _curPos.TxtOffset += text.Length;

            return true;
        }



        /// <summary>
        /// A marker on a document variable removes the whole variable. Any other marker deletes
        /// from it up to the current position.
        /// </summary>
        public bool Delete(DocxModelToHdTplFormProcMkr mkrDelFrom)
        {
            if (mkrDelFrom.Node is DocumentVariable)
            {
                mkrDelFrom.Node.Remove();
                return true;
            }

            return DeleteInternal(mkrDelFrom, _curPos);
        }

        public bool DeleteToEnd(DocxModelToHdTplFormProcMkr mkrDelFrom)
        {
            DocxModelToHdTplFormProcMkr mkrDelTo = new DocxModelToHdTplFormProcMkr();

            mkrDelTo.Duplicate(mkrDelFrom);
            // get to actual, lowest child element 
            OpenXmlElement end = mkrDelFrom.Node;
            // Climbs to the block that is a direct child of Body. Below, it descends to that
            // block's last leaf so the range covers the rest of the block.
            while (end.Parent != null && !(end.Parent is Body))
                end = end.Parent;

            // get 'after root' element, to clean up below
            OpenXmlElement afterRoot = null;
            if (end != null)
            {
                afterRoot = end.NextSibling();
                while (end.LastChild != null)
                    end = end.LastChild;
            }

            // delete everything from the mkr after this to the end of the node
            if (end != null)
            {
                mkrDelTo.Node = end;
                // Ending at the text length makes the last text node lose all of its content.
                mkrDelTo.TxtOffset = end is Text ? ((Text)end).Text.Length : 0;

                DeleteInternal(mkrDelFrom, mkrDelTo);
            }

            // remove everything to end of the 'after root' element
            if (afterRoot != null)
            {
                OpenXmlElement next;

                end = afterRoot;
                // Every later body-level sibling is removed, up to but not including
                // SectionProperties.
                while (!(end is SectionProperties) && end != null)
                {
                    next = end.NextSibling();
                    end.Remove();
                    end = next;
                }
            }

            return true;
        }

        /// <summary>
        /// Text nodes at either edge are trimmed at their offsets, and whole nodes between them are
        /// removed. Returns false only for a null start.
        /// </summary>
        internal bool DeleteInternal(DocxModelToHdTplFormProcMkr startPos, DocxModelToHdTplFormProcMkr endPos)
        {
            if (startPos == null)
                return false;

            if (startPos.Node == endPos.Node)
            {
                if (startPos.Node is Text)
                {
                    // text element -- modify text
                    Text txtNode = (Text)startPos.Node;
                    string txt = txtNode.Text;

                    DocxUtil.SetNodeText(txtNode, txt.Substring(0, startPos.TxtOffset) +
                                         txt.Substring(endPos.TxtOffset, txt.Length - endPos.TxtOffset));
                }
            }
            else
            {
                if (startPos.Node is Text)
                {
                    // chop off the first node (at text offset)
                    Text txtNode = (Text)startPos.Node;
                    string txt = txtNode.Text;

                    DocxUtil.SetNodeText(txtNode, txt.Substring(0, startPos.TxtOffset));
                }
                if (endPos.Node is Text)
                {
                    // chop of the last node (before text offset)
                    Text txtNode = (Text)endPos.Node;
                    string txt = txtNode.Text;
                    int specLen = txt.Length;

                    DocxUtil.SetNodeText(txtNode, txt.Substring(endPos.TxtOffset, specLen - endPos.TxtOffset));
                }

                // recursively remove all nodes between
                Delete(startPos, endPos.Node);
            }

            // After a deletion the end marker collapses onto the start. On one node its offset
            // becomes the start offset. Across nodes it becomes 0, because the end text now begins
            // where the old end offset was. Example: "abcdef" deleted from 1 to 4 leaves "aef"
            // with an end offset of 1.
            endPos.TxtOffset = startPos.Node == endPos.Node ? startPos.TxtOffset : 0;

            return true;
        }

        /// <summary>
        /// Removes everything after mkrStart.Node up to, but not including, end: first its
        /// following siblings, then the following siblings of each ancestor in turn. When the start
        /// is a paragraph, table or row, its own content goes first, and if end is not inside it no
        /// paragraph merge follows.
        /// </summary>
        protected void Delete(DocxModelToHdTplFormProcMkr mkrStart, OpenXmlElement end)
        {

            OpenXmlElement n = mkrStart.Node;
            var crossNodes = new List<OpenXmlElement>();
            bool bDone = false;
       
            OpenXmlElement sibling = n.NextSibling();
            OpenXmlElement root = n.Parent;

            int delSize = 0;

            if (n is Paragraph || n is Table || n is TableRow)
            {
                // if current node cannot possibly contain an end node, move to parent
                DeleteTreeToEnd(n, end, out bDone, ref delSize, crossNodes);
                if (!bDone)
                    n = null;
            }
            if (!bDone)
            {
                // traverse up the tree until you find a parent with a sibling
                while (root != null && !bDone)
                {
                    while (sibling != null && !bDone)
                    {
                        OpenXmlElement next = sibling.NextSibling();
                        DeleteTreeToEnd(sibling, end, out bDone, ref delSize, crossNodes);
                        sibling = next;
                    }
                    sibling = root.NextSibling();
                    root = root.Parent;
                }
                // merge left over paragraphs
                if (n != null)
                {
                    Paragraph pLeft = GetParaNode(n);
                    Paragraph pRight = GetParaNode(end);

                    // The two halves of a deletion that spans paragraphs are joined. The left
                    // paragraph's content moves to the front of the next paragraph, after that
                    // paragraph's properties, and the left paragraph is removed.
                    if (pLeft != null && pRight != null && pLeft != pRight)
                    {
                        OpenXmlElement rightSib = pLeft.NextSibling();
                        if (rightSib is Paragraph)
                        {
                            OpenXmlElement move = pLeft.FirstChild;
                            int insertAt = 0;
                            // move left node contents to front of right node,
                            // preserving paragraph properties
                            if (rightSib.FirstChild is ParagraphProperties)
                                insertAt++;
                            while (move != null)
                            {
                                OpenXmlElement next = move.NextSibling();
                                if (!(move is ParagraphProperties))
                                {
                                    move.Remove();
                                    // Incrementing the index keeps the moved children in their
                                    // original order.
                                    rightSib.InsertAt(move, insertAt++);
                                }
                                move = next;
                            }
                            pLeft.Remove();
                        }
                        else if (IsEmptyPara(pLeft))
                        {
                            // remove the remaining paragraph mark if it seems extraneous
                            bool bLastPara;
                            // An empty leftover paragraph is kept when it is the only paragraph in
                            // a table cell.
                            if (!HasDependentParent(pLeft, out bLastPara))
                                pLeft.Remove();
                        }

                        n = null;
                    }
                }
            }

            /* Move cross-structure nodes that come out of nowhere to
               the beginning. Move cross-structure nodes that have a name
               in common to both sides of the selection to the end.
               At least attempt to maintain their position within the
               markup tree (which can alter the dynamics of where they
               start and end).
            */
            if (crossNodes.Count > 0)
            {
                // match up start and end matching type cross structure pairs
                for (int o = 0; o < crossNodes.Count; o++)
                {
                    // A start and end marker of the same range that were both collected cancel out
                    // and are not put back.
                    OpenXmlElement l = crossNodes[o];
                    
                    for (int i = o + 1; i < crossNodes.Count; i++)
                    {
                        OpenXmlElement h = crossNodes[i];

                        if (h == null)
                            continue;
                        if (DocxBaseFormProc.IsCrossStructureMatch(l, h))
                        {
                            crossNodes[o] = null;
                            crossNodes[i] = null;
                            break;
                        }
                    }
                }

                // keep the topmost entity in the tree, which is presumably the start of the structure
                for (int j = crossNodes.Count - 1; j >= 0; j--)
                {
                    // Unmatched markers are reinserted at the end position so a range whose other
                    // half survives still has an anchor. Starts are handled before ends.
                    OpenXmlElement h = crossNodes[j];
                    if (h == null || !IsCrossStructureStartNode(h))
                        continue;

                    crossNodes[j] = null;
                    PrependCrossStructureNodeAt(h, end);
                }
                // put remainder of cross structures at the end
                for (int j = 0; j < crossNodes.Count; j++)
                {
                    OpenXmlElement h = crossNodes[j];
                    if (h == null || IsCrossStructureStartNode(h))
                        continue;

                    crossNodes[j] = null;
                    PrependCrossStructureNodeAt(h, end);
                }
            }
        }

        /// <summary>
        /// Depth-first removal that stops as soon as end is reached, so end itself and everything
        /// after it are kept. bFoundEnd tells callers to stop too, and delSize grows by the length
        /// of every removed Text.
        /// </summary>
        protected void DeleteTreeToEnd(OpenXmlElement root, OpenXmlElement end, 
                                       out bool bFoundEnd, ref int delSize, 
                                       List<OpenXmlElement> crossNodes)
        {
            if (root == end)
            {
                // found the end node
                bFoundEnd = true;
                return;
            }

            bool bIsProp;

            OpenXmlElement child = root.FirstChild;
            while (child != null)
            {
                OpenXmlElement nextChild = child.NextSibling();

                // make sure this node isn't a property of a paragraph etc.
                // make sure we don't kill any structural properties
                // also allow the removal operation to bupass a root node like a paragraph when
                // sub-children must be removed (e.g.: when following a tag that crosses paragraphs)
                if (!HasDependentParent(child, out bIsProp) || bIsProp)
                {
                    // Property elements are never descended into. Cells and a cell's sole
                    // paragraph are, so their content is cleared while the container stays.
                    DeleteTreeToEnd(child, end, out bFoundEnd, ref delSize, crossNodes);
                    // found end node in child, no further processing needed
                    if (bFoundEnd)
                        return;
                }

                child = nextChild;
            }
            // have not found end node in this subtree, remove the node if the
            // node is not a property or structural member of another node
            if (root is TableRow)
            {
                // protect scenario where deleting between mishmash of table rows, but grid needs
                // to be maintained
                root.Remove();
            }
            else
            {
                // Rows are removed whole. Any other node goes only when all its remaining children
                // are properties or required containers without content, and only if it is not
                // itself required by its parent.
                child = root.FirstChild;
                while (child != null && HasDependentParent(child, out bIsProp) && (!bIsProp || !ContainsEntityContent(child)))
                    child = child.NextSibling();
                if (child == null)
                {
                    if (!HasDependentParent(root, out bIsProp))
                    {
                        // the root node has no dependencies on its parent
                        if (root is Text)
                            delSize += ((Text)root).Text.Length;
                        root.Remove();
                    }
                    // it's an abandoned structure term
                    if (crossNodes != null && IsCrossStructureNode(root))
                        crossNodes.Add(root);
                }
            }
            bFoundEnd = false;
        }

        /// <summary>
        /// True when the parent needs the node: property elements (reported with
        /// bIsContentContainer false), table cells, and a paragraph that is its cell's only
        /// paragraph, since a cell must keep one. Every other node gives false.
        /// </summary>
        protected bool HasDependentParent(OpenXmlElement childNode, out bool bIsContentContainer)
        {
            bIsContentContainer = true;

            if (IsChildPropOfParent(childNode))
            {
                bIsContentContainer = false;
                return true;
            }

            if (childNode is TableCell)
            {
                // table cells are dependents on their parents
                return true;
            }
            if (childNode is Paragraph)
            {
                // most paragraphs are necessary but they do come in different flavors.
                // if drilling into a table paragraph, there will always be the first paragraph
                // in a cell, but if there are subsequent paragraphs, those are safe to remove.
                // not doing so creates problematic formatting or query leftovers
                OpenXmlElement parent = childNode.Parent;
                if (parent != null && parent is TableCell)
                {
                    for (OpenXmlElement s = parent.FirstChild; s != null; s = s.NextSibling())
                    {
                        if (s != childNode && s is Paragraph)
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }

        internal static bool IsChildPropOfParent(OpenXmlElement node)
        {
            return node is ParagraphProperties ||
                   node is RunProperties || 
                   node is TableProperties ||
                   node is TableRowProperties ||
                   node is TableGrid ||
                   node is TableCellProperties;
        }

        /* Determine if a node contains any text or other content */

        protected bool ContainsEntityContent(OpenXmlElement node)
        {
            // Properties never count as content, and empty Text counts as none. A run holding only
            // properties and empty text is therefore empty, while any other run child, such as a
            // break, counts.
            if (IsChildPropOfParent(node))
                return false;

            if (node is Text)
                return ((Text)node).Text.Length > 0;

            if (node is Run)
            {
                // a run may be empty, but will most likely still contain run properties.
                // avoid freaky runs by traversing and checking for a non-property child

                OpenXmlElement r = node.FirstChild;

                while (r != null)
                {
                    if (r is Text)
                    {
                        if (((Text)r).Text.Length > 0)
                            return true;
                    }
                    else if (!(r is RunProperties))
                        return true;
                    r = r.NextSibling();
                }
            }

            OpenXmlElement child = node.FirstChild;
            while (child != null)
            {
                if (ContainsEntityContent(child))
                    return true;
                child = child.NextSibling();
            }

            return false;
        }

        /// <summary>
        /// Returns the node itself or its nearest paragraph ancestor, or null when there is none.
        /// </summary>
        protected Paragraph GetParaNode(OpenXmlElement node)
        {
            // get closest paragraph that isn't a shared node between structures
            while (node != null && !(node is Paragraph))
                node = node.Parent;

            return (Paragraph)node;
        }

        protected bool IsEmptyPara(Paragraph para)
        {
            return !ContainsEntityContent(para);
        }

        protected static bool IsCrossStructureNode(OpenXmlElement node)
        {
            return node is BookmarkStart ||
                   node is BookmarkEnd ||
                   node is CommentRangeStart ||
                   node is CommentRangeEnd ||
                   node is CustomXmlDelRangeStart ||
                   node is CustomXmlDelRangeEnd ||
                   node is CustomXmlInsRangeStart ||
                   node is CustomXmlInsRangeEnd ||
                   node is CustomXmlMoveFromRangeStart ||
                   node is CustomXmlMoveFromRangeEnd ||
                   node is CustomXmlMoveToRangeStart ||
                   node is CustomXmlMoveToRangeEnd ||
                   node is MoveFromRangeStart ||
                   node is MoveFromRangeEnd ||
                   node is PermStart ||
                   node is PermEnd;
        }

        /// <summary>
        /// The start-marker subset of IsCrossStructureNode.
        /// </summary>
        protected static bool IsCrossStructureStartNode(OpenXmlElement node)
        {
            return node is BookmarkStart ||
                   node is CommentRangeStart ||
                   node is CustomXmlDelRangeStart ||
                   node is CustomXmlInsRangeStart ||
                   node is CustomXmlMoveFromRangeStart ||
                   node is CustomXmlMoveToRangeStart ||
                   node is MoveFromRangeStart ||
                   node is PermStart;
        }

        /// <summary>
        /// At a Text position the node goes before that text's run. At a paragraph it goes after
        /// the paragraph properties, or first if there are none. Any other position inserts
        /// nothing.
        /// </summary>
        protected void PrependCrossStructureNodeAt(OpenXmlElement newElement, OpenXmlElement at)
        {
            if (at is Text)
            {
                OpenXmlElement prepTo = at.Parent;

                if (prepTo != null)
                    prepTo.InsertBeforeSelf(newElement);
            }
            else if (at is Paragraph)
            {
                OpenXmlElement cn = at.FirstChild;

                if (cn is ParagraphProperties)
                    cn.InsertAfterSelf(newElement);
                else
                    at.InsertAt(newElement, 0);
            }
        }


        private ICSMarkupToHDTplParser _parser = null;
        /// <summary>
        /// Table nesting depth of the node being visited, 0 outside tables.
        /// </summary>
        private int _tblDepth = 0;
        /// <summary>
        /// Row and column count only for the outermost table.
        /// </summary>
        private int _row = 0;
        private int _col = 0;

        private int _cellDepth = 0;
        private int _cellParaCnt = 0;
        /// <summary>
        /// Position of the visit, and of the character currently passed to the parser.
        /// </summary>
        private DocxModelToHdTplFormProcMkr _curPos = null;
        private DocxModelToHdTplFormProcMkr _charPos = null;
        private string _error = "";

    }
}
