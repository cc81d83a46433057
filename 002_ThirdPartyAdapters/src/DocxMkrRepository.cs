/*
 * Keeps a list of position markers into an OpenXML main document and moves them when the document
 * is edited. Each marker is a stack of levels. A text level anchors to a Node and records
 * NodeTxtOffset, where that node's text starts, and TxtOffset, the position inside the node. Their
 * sum is the marker's absolute text position. After each edit (an insertion, a deletion, a node
 * split, a paragraph merge or a node removal), the caller invokes the matching update method, and
 * it walks every stored marker. UpdateMarkerPos and Sort put markers back in document order.
 * Validate checks that order and that every marker refers to the same main part.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;

namespace MeldeRa
{
    //
    // this class is responsible for updating marker positions on document changes
    //
    // OpenXml doesn't provide immutable protaction and to support dynamic manipulation of
    // text markers inside a document must be updated with every chagne:
    // . fill with data (row tables removal, etc)
    // . insertions/deletions (contorls, typing spaces, etc
    // . reloads from files
    //

    public class DocxMkrRepository
    {
        /// <summary>
        /// Markers in document order, as checked by Validate. The capacity of 16 is only the
        /// initial allocation and is not a limit.
        /// </summary>
        List<DocxFormProcMkr> m_list;

        public DocxMkrRepository()
        {
            m_list = new List<DocxFormProcMkr>(16);
        }

        /// <summary>
        /// Returns false as soon as a marker fails its own check, a marker compares greater than
        /// its successor, or two neighbours refer to different main document parts. An empty or
        /// single-element list passes.
        /// </summary>
        internal bool Validate()
        {
            DocxFormProcMkr prev = null;
            foreach (DocxFormProcMkr mkr in m_list)
            {
                if (!mkr.Validate())
                    return false;
                else if (prev != null)
                {
                    if (!ValidatePositions(prev, mkr))
                        return false;
                    else if (prev.MainDocumentPart != mkr.MainDocumentPart)
                        return false;
                }
                prev = mkr;
            }
            return true;
        }

        /// <summary>
        /// Equal positions count as ordered, so duplicate markers at one spot still validate.
        /// </summary>
        internal bool ValidatePositions(DocxFormProcMkr left, DocxFormProcMkr right)
        {
            // must be left <= right
            bool ok = left.CompareTo(right)<=0;
            return ok;
        }

        /// <summary>
        /// New markers go to the front of the list, not to their sorted slot. UpdateMarkerPos or
        /// Sort is needed before the list is in position order again.
        /// </summary>
        public DocxFormProcMkr CreateMarker(MainDocumentPart mainDoc)
        {
            DocxFormProcMkr mkr = new DocxFormProcMkr(mainDoc);
            m_list.Insert(0, mkr);
            return mkr;
        }

        /// <summary>
        /// Removes the marker from tracking, so later edits no longer move it. An unknown marker is
        /// ignored.
        /// </summary>
        public void DeleteMarker(DocxFormProcMkr mkr)
        {
            InternalDeleteMarker(mkr);
        }

        /// <summary>
        /// Adjusts every marker after the text from first to last has been removed. Markers at or
        /// past the deletion start are pulled back by the deleted length and clamped to the start.
        /// Markers left on orphaned nodes are re-anchored. Markers sitting at the start of a
        /// paragraph merged into the first one are moved onto that paragraph's last run content.
        /// The top levels of both first and last are read as text levels.
        /// </summary>
        public void DeletionUpdate(DocxFormProcMkr first, DocxFormProcMkr last, OpenXmlElement lastMergedNode)
        {
            TextMkrLevel firstLevel = first.TopLevel as TextMkrLevel;
            TextMkrLevel lastLevel = last.TopLevel as TextMkrLevel;
            // A deletion that starts at the end removes nothing that any marker can follow.
            if (firstLevel.AtEnd)
                return;

            // handle merged paragraphs
            Paragraph lastMergedPar = null;
            // Only a paragraph parent counts as merged. A null node or a non-paragraph parent
            // leaves bUpdateLastMergedPos false.
            if (lastMergedNode != null)  // null if paragraph merging is disabled
                lastMergedPar = lastMergedNode.Parent as Paragraph;      // NULL if last node is non-paragraph element
            OpenXmlElement lastMergedEntityNode;
            int lastMergedNodeOfst, lastMergedTxtOfst;
            bool bUpdateLastMergedPos = GetLastMergedPosInfo(first, lastMergedPar, lastMergedNode,
                out lastMergedEntityNode, out lastMergedNodeOfst, out lastMergedTxtOfst);

            // handle text markers
            int nFirstNodeTxtOfst = firstLevel.NodeTxtOffset + firstLevel.TxtOffset;
            DocxFormProcMkr mkr;
            TextMkrLevel mkrLevel;
            int nLastNodeTxtOfst;

            // The deletion runs to the end, so there is no finite size to subtract. Markers past
            // the start are collapsed onto the start position instead of being shifted.
            if (lastLevel.AtEnd)
            {
                for (int ofst = 0; ofst < m_list.Count; ofst++)
                {
                    mkr = m_list[ofst];
                    if (!mkr.AtEnd)
                    {
                        mkrLevel = mkr.FindMatchingLevel(firstLevel) as TextMkrLevel;
                        if (mkrLevel != null && mkrLevel.Node != null && !mkrLevel.AtEnd
                            && mkrLevel.NodeTxtOffset + mkrLevel.TxtOffset >= nFirstNodeTxtOfst)
                        {
                            // merged paragraphs special handling:
                            if (bUpdateLastMergedPos && mkrLevel.Node == lastMergedPar && mkrLevel.AtNodeStart)
                            {
                                // A marker at the start of the merged paragraph is moved onto the
                                // computed entity node. Its absolute position becomes that of the
                                // deletion start, so the text-offset rules below must not touch it
                                // again.
                                mkrLevel.Node = lastMergedEntityNode;
                                mkrLevel.SetTxtOffset(lastMergedNodeOfst, lastMergedTxtOfst, false);
                                continue;
                            }

                            nLastNodeTxtOfst = mkrLevel.NodeTxtOffset + mkrLevel.TxtOffset;
                            if (TextMkrLevel.CompareTo(firstLevel, mkrLevel) <= 0)
                            {
                                // A marker whose node has been detached from the tree is
                                // re-anchored, either to the merged entity node or by copying the
                                // last level's anchor.
                                if (nFirstNodeTxtOfst <= nLastNodeTxtOfst && mkrLevel.IsOrphanedNode())
                                {
                                    if (bUpdateLastMergedPos == true)
                                    {
                                        mkrLevel.Node = lastMergedEntityNode;
                                        mkrLevel.SetTxtOffset(lastMergedNodeOfst, lastMergedTxtOfst, false);
                                    }
                                    else
                                        mkrLevel.Duplicate(lastLevel);
                                }

                                if (nLastNodeTxtOfst > nFirstNodeTxtOfst && !mkrLevel.AtEnd)
                                {
                                    // Example: with the deletion starting at 10 and a marker node
                                    // starting at 14, the node offset becomes 10 and TxtOffset
                                    // becomes 0. A marker in the same node as the start only has
                                    // its in-node offset capped to the start's offset.
                                    if (mkrLevel.NodeTxtOffset > nFirstNodeTxtOfst)
                                    {
                                        mkrLevel.NodeTxtOffset = nFirstNodeTxtOfst; // move marker to deletion start pos
                                        mkrLevel.TxtOffset = 0;
                                    }
                                    else if (mkrLevel.NodeTxtOffset == firstLevel.NodeTxtOffset)
                                    {
                                        if (mkrLevel.TxtOffset > firstLevel.TxtOffset)
                                            mkrLevel.TxtOffset = firstLevel.TxtOffset;
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }

            if (!(firstLevel.Node is Text) && !firstLevel.AtNodeStart)
                GetFirstEntityNode(lastLevel.Node);

            // The deleted length is the absolute distance between the two ends. For example, first
            // at 10 and last at 15 give 5.
            int nDelSize = lastLevel.NodeTxtOffset + lastLevel.TxtOffset - nFirstNodeTxtOfst;

            // we remove text started at firstPos and end at lastPos
            for (int ofst = 0; ofst < m_list.Count; ofst++)
            {
                mkr = m_list[ofst];
                if (!mkr.AtEnd)
                {
                    mkrLevel = mkr.FindMatchingLevel(firstLevel) as TextMkrLevel;
                    if (mkrLevel != null && mkrLevel.Node != null && !mkrLevel.AtEnd)
                    {
                        // merged paragraphs special handling:
                        if (bUpdateLastMergedPos && mkrLevel.Node == lastMergedPar && mkrLevel.AtNodeStart)
                        {
                            mkrLevel.Node = lastMergedEntityNode;
                            mkrLevel.SetTxtOffset(lastMergedNodeOfst, lastMergedTxtOfst, false);
                            continue;
                        }

                        nLastNodeTxtOfst = mkrLevel.NodeTxtOffset + mkrLevel.TxtOffset;

                        if (TextMkrLevel.CompareTo(firstLevel, mkrLevel) <= 0)
                        {
                            // Only markers inside the removed span whose node has been detached
                            // are re-anchored, to the merged entity node or to last's node and
                            // start flag.
                            if (nFirstNodeTxtOfst <= nLastNodeTxtOfst && nLastNodeTxtOfst <= nFirstNodeTxtOfst + nDelSize && mkrLevel.IsOrphanedNode())
                            {
                                // if the node is to be deleted, move to last node
                                if (bUpdateLastMergedPos == true)
                                {
                                    mkrLevel.Node = lastMergedEntityNode;
                                    mkrLevel.SetTxtOffset(lastMergedNodeOfst, lastMergedTxtOfst, false);
                                }
                                else
                                {
                                    mkrLevel.Node = lastLevel.Node;
                                    mkrLevel.AtNodeStart = lastLevel.AtNodeStart;
                                }
                            }

                            // update text offset on text change
                            if (nLastNodeTxtOfst > nFirstNodeTxtOfst)
                            {
                                // Example with start 10 and size 5: a marker with NodeTxtOffset 12
                                // and TxtOffset 6 (absolute 18) gets node offset 12-5=7, clamped
                                // to 10. Its absolute position becomes 13, and TxtOffset becomes
                                // 13-10=3. A marker inside the span, at absolute 12, ends at 10.
                                if (mkrLevel.NodeTxtOffset > nFirstNodeTxtOfst)
                                {
                                    mkrLevel.NodeTxtOffset -= nDelSize;
                                    if (mkrLevel.NodeTxtOffset < nFirstNodeTxtOfst)
                                        mkrLevel.NodeTxtOffset = nFirstNodeTxtOfst;
                                }

                                nLastNodeTxtOfst -= nDelSize;
                                if (nLastNodeTxtOfst < nFirstNodeTxtOfst)
                                    nLastNodeTxtOfst = nFirstNodeTxtOfst;

                                mkrLevel.TxtOffset = nLastNodeTxtOfst - mkrLevel.NodeTxtOffset;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search forward from root and its later siblings for the first element inside
        /// a Run that is not its RunProperties, stepping over RunProperties elements.
        /// </summary>
        private OpenXmlElement GetFirstEntityNode(OpenXmlElement root)
        {
            return FindFirstMatchingNode(root,
                    delegate(OpenXmlElement x) { return x.Parent is Run && !(x is RunProperties); },
                    delegate(OpenXmlElement x) { return x is RunProperties; });
        }

        /// <summary>
        /// Moves every marker whose matching level sits on nodeToDelete, or anywhere below it, to
        /// the start of followingNode. Text offsets are left as they were.
        /// </summary>
        public void DeleteNodeUpdate(DocxFormProcMkr posToDelete, OpenXmlElement followingNode)
        {
            MkrLevel deleteLevel = posToDelete.TopLevel;   // top level = outer most 
            OpenXmlElement nodeToDelete = deleteLevel.Node;

            for (int ofst = 0; ofst < m_list.Count; ofst++ )
            {
                DocxFormProcMkr mkr = m_list[ofst];
                if (!mkr.AtEnd)
                {
                    // we need to return FirstMarker with all its hierarchy levels in ancestor hierarchy. Possibile non matching levels
                    // don't affect marker position update
                    TextMkrLevel mkrLevel = mkr.FindMatchingLevel(deleteLevel) as TextMkrLevel;
                    if (mkrLevel != null)
                    {
                        OpenXmlElement parentToSearch = mkrLevel.Node;
                        // Walks up the ancestor chain. Reaching null means the marker lies outside
                        // the deleted subtree.
                        while (parentToSearch != null && parentToSearch != nodeToDelete)
                        {
                            parentToSearch = parentToSearch.Parent;
                        }
                        if (parentToSearch == nodeToDelete)
                        {
                            mkrLevel.Node = followingNode;
                            mkrLevel.AtNodeStart = true;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Works out where markers at the start of a merged paragraph should land: on the last run
        /// content found searching backwards from lastMergedNode, at the absolute position of
        /// first. Returns false with null and zero outputs when there is no merged paragraph or
        /// first's top level is not a text level.
        /// </summary>
        bool GetLastMergedPosInfo(DocxFormProcMkr first, Paragraph mergedPar,
            OpenXmlElement lastMergedNode, out OpenXmlElement lastMergedEntityNode, out int lastMergedNodeOffset, out int lastMergedTxtOffset)
        {
            // NULL if last node is non-paragraph element
            if (mergedPar == null || !first.TopLevel.IsTextLevel())
            {
                lastMergedEntityNode = null;
                lastMergedNodeOffset = 0;
                lastMergedTxtOffset = 0;
                return false;
            }

            TextMkrLevel firstLevel = (TextMkrLevel)first.TopLevel;

            // find node in merged par which will become the main node 
            lastMergedEntityNode = FindLastMatchingNode(lastMergedNode,
                    delegate(OpenXmlElement x)  { return x.Parent is Run && !(x is RunProperties); },
                    delegate(OpenXmlElement x) { return x is RunProperties; });

            // calcuclate text offset
            if (lastMergedEntityNode == firstLevel.Node)
            {
                lastMergedNodeOffset = firstLevel.NodeTxtOffset;
                lastMergedTxtOffset = firstLevel.TxtOffset;
            }
            else if (lastMergedEntityNode is Text)
            {
                // For a Text node of length 4 and a start at absolute 20, the offsets are 16 and
                // 4. That places the marker at the end of that text while keeping the sum at 20.
                int nLength = ((Text)lastMergedEntityNode).Text.Length;
                lastMergedNodeOffset = firstLevel.NodeTxtOffset + firstLevel.TxtOffset - nLength;
                lastMergedTxtOffset = nLength;
            }
            else
            {
                lastMergedNodeOffset = firstLevel.NodeTxtOffset + firstLevel.TxtOffset;
                lastMergedTxtOffset = 0;
            }

            return true;
        }



        /// <summary>
        /// Steps to the previous sibling, passing over every sibling for which skip returns true. A
        /// null skip skips nothing.
        /// </summary>
        protected OpenXmlElement GetPrevNonSkipNode(OpenXmlElement node, ElementTypeMatch skip)
        {
            OpenXmlElement prevNode = node.PreviousSibling();     // Previous node returned is necessarily a sibling
            if (skip != null)
                while (prevNode != null && skip(prevNode))
                    prevNode = prevNode.PreviousSibling();
            return prevNode;
        }



       /// <summary>
       /// Checks lastSibNode's subtree, then each earlier sibling's subtree in turn, and returns
       /// the first hit. The result is the last matching node in document order within that range.
       /// </summary>
       protected OpenXmlElement FindLastMatchingNode(OpenXmlElement lastSibNode, ElementTypeMatch match, ElementTypeMatch skip)
        {
            // search last sibling in sibling tree. Then move in decending order to next previous sibling
            for (OpenXmlElement lastNode = lastSibNode; lastNode != null; lastNode = lastNode.PreviousSibling())
            {
                OpenXmlElement foundNode = FindLastMatchingNodeInTree(lastNode, match, skip);
                if (foundNode != null)
                    return foundNode;
            }

            return null; 
        }



        /// <summary>
        /// Returns root itself if it matches. Otherwise it searches children from last to first,
        /// recursing into each one. Skip is applied only when stepping to an earlier sibling, so
        /// the last child is always entered.
        /// </summary>
        protected OpenXmlElement FindLastMatchingNodeInTree(OpenXmlElement root, ElementTypeMatch match, ElementTypeMatch skip)
        {
            if (root == null)
                return null;

            if (match(root))
                return root;

            for (OpenXmlElement prevChildNode = root.LastChild; prevChildNode != null;
                prevChildNode = GetPrevNonSkipNode(prevChildNode, skip))
            {
                OpenXmlElement foundNode = FindLastMatchingNodeInTree(prevChildNode, match, skip);
                if (foundNode != null)
                    return foundNode;
            }

            return null;
        }

        /// <summary>
        /// Predicate used both to recognise a wanted element and to mark siblings to step over.
        /// </summary>
        protected delegate bool ElementTypeMatch(OpenXmlElement x);

        /// <summary>
        /// Forward counterpart of GetPrevNonSkipNode.
        /// </summary>
        protected OpenXmlElement GetNextNonSkipNode(OpenXmlElement node, ElementTypeMatch skip)
        {
            OpenXmlElement nextNode = node.NextSibling();
            if (skip != null)
                while (nextNode != null && skip(nextNode))
                    nextNode = nextNode.NextSibling();
            return nextNode;
        }

        /// <summary>
        /// Forward counterpart of FindLastMatchingNode. It returns the first match in document
        /// order from firstSibNode onwards.
        /// </summary>
        protected OpenXmlElement FindFirstMatchingNode(OpenXmlElement firstSibNode,  ElementTypeMatch match, ElementTypeMatch skip)
        {
            // search first sibling in sibling tree. Then move in ascending order to next sibling
            for (OpenXmlElement firstNode = firstSibNode; firstNode != null; firstNode = firstNode.NextSibling())
            {
                OpenXmlElement foundNode = FindFirstMatchingNodeInTree(firstNode, match, skip);
                if (foundNode != null)
                    return foundNode;
            }

            return null;
        }

        /// <summary>
        /// Returns root if it matches, else searches children first to last. Skip applies only from
        /// the second child on.
        /// </summary>
        protected OpenXmlElement FindFirstMatchingNodeInTree(OpenXmlElement root, ElementTypeMatch match, ElementTypeMatch skip)
        {
            if (root == null)
                return null;

            if (match(root))
                return root;

            for (OpenXmlElement child = root.FirstChild; child != null; child = GetNextNonSkipNode(child, skip))
            {
                OpenXmlElement foundNode = FindFirstMatchingNodeInTree(child, match, skip);
                if (foundNode != null)
                    return foundNode;
            }

            return null;
        }

        /// <summary>
        /// After deletedNode has been removed, any marker level anchored to it or to one of its
        /// descendants is moved to nextNode. This covers every level, not only the top one. Markers
        /// already at the end are left alone.
        /// </summary>
        public void NodeDeletionUpdate(OpenXmlElement deletedNode, OpenXmlElement nextNode, bool nextAtStart)
        {
            for (int ofst = 0; ofst < m_list.Count; ofst++)
            {
                DocxFormProcMkr mkr = m_list[ofst];
                if (!mkr.AtEnd)
                {
                    for (int lvl = 0; lvl < mkr.LevelCount; lvl++)
                    {
                        MkrLevel level = mkr.GetLevel(lvl);
                        // replace every anchor in markers with deleted node. if at end of marker, we don't replace any anchor
                        if (IsNodeInTree(deletedNode, level.Node))
                        {
                            level.Node = nextNode;
                            if (level.IsTextLevel())
                            {
                                TextMkrLevel textLevel = (TextMkrLevel)level;
                                if (!textLevel.AtEnd)
                                {
                                    // The whole position is folded into the node offset. For
                                    // example, 8 and 3 become 11 and 0, since the old in-node
                                    // offset means nothing in nextNode.
                                    textLevel.SetTxtOffset(textLevel.NodeTxtOffset + textLevel.TxtOffset, 0, nextAtStart);      // safe method - may fix mistakes
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shifts markers that come after an insertion of nInsSize characters at insAt. Only text
        /// levels in the same part as insAt's top level are considered. insAt itself and markers at
        /// the end are left alone, and a size of 0 changes nothing.
        /// </summary>
        public void InsertionUpdate(DocxFormProcMkr insAt, int nInsSize, bool insertBeforeNode)
        {
            if (nInsSize == 0)
                return;

            OpenXmlPart part = insAt.TopLevel.Part;
            TextMkrLevel updlevel = insAt.TopLevel as TextMkrLevel;     // update level

            for (int ofst = 0; ofst < m_list.Count; ofst++)
            {
                DocxFormProcMkr mkr = m_list[ofst];
                if (!mkr.AtEnd && mkr != insAt)
                {
                    for (int lvl = 0; lvl < mkr.LevelCount; lvl++)
                    {
                        MkrLevel testlevel = mkr.GetLevel(lvl);
                        if (testlevel.Part == part && testlevel.IsTextLevel())
                        {
                            TextMkrLevel tstlevel = (TextMkrLevel)testlevel;
                            int mkrCompare = DocxFormProcMkr.CompareLevels(updlevel, tstlevel);
                            // A marker equal to the insertion point moves only when text goes
                            // before the node. Otherwise it stays in front of the new text.
                            if (mkrCompare<0 || (mkrCompare==0 && insertBeforeNode != false))
                            {
                                // Inside the same node, the insertion lies before the marker's
                                // in-node position. For example, 4 characters added and TxtOffset
                                // 5 give 9. In other cases the marker's whole node starts later.
                                if (tstlevel.Node != null && tstlevel.Node == updlevel.Node && insertBeforeNode == false)
                                {
                                    tstlevel.TxtOffset += nInsSize;
                                    tstlevel.AtNodeStart = false;        // reset to end position
                                }
                                else
                                    tstlevel.NodeTxtOffset += nInsSize;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-anchors markers whose top node is `from` onto `to` before `from` is removed. For a
        /// Text `to` of length 3 and a node offset of 20, the new offsets are 17 and 3. The
        /// absolute position stays 20, at the end of `to`, and the old in-node offset is dropped.
        /// For a non-Text `to` the slide is 0. Markers at the end are included.
        /// </summary>
        public void MoveMarkersLeftFromNode(OpenXmlElement from, OpenXmlElement to)
        {
            int nSlideSize = 0;
            if (to is Text)
            {
                Text txt = (Text)to;
                nSlideSize = txt.Text.Length;
            }

            for (int ofst = 0; ofst < m_list.Count; ofst++)
            {
                DocxFormProcMkr mkr = m_list[ofst];

                // need own text handing
                if (mkr.TopLevel.Node == from)              // node fom will be removed - slide to brother
                {
                    mkr.TopLevel.Node = to;                 // to node is is previous related node (text or const node)
                    if (mkr.TopLevel is TextMkrLevel)       // fixem text offset
                    {
                        TextMkrLevel textLevel = (TextMkrLevel)mkr.TopLevel;
                        textLevel.SetTxtOffset(textLevel.NodeTxtOffset - nSlideSize, nSlideSize, false); // must ovverride at start
                    }
                }
            }
        }



        /// <summary>
        /// After splitAt's node has been split at its TxtOffset, markers in that node past the
        /// split point move into newRightNode. Markers exactly at the split stay on the left.
        /// </summary>
        public void SplitUpdate(DocxFormProcMkr splitAt, OpenXmlElement newRightNode)
        {
            TextMkrLevel splitlevel = splitAt.TopLevel as TextMkrLevel;
            int nSplitOfst = splitlevel.TxtOffset;
            OpenXmlElement splitNode = splitlevel.Node;

            for (int ofst = 0; ofst < m_list.Count; ofst++)
            {
                DocxFormProcMkr mkr = m_list[ofst];

                MkrLevel level = mkr.FindMatchingLevel(splitlevel);
                if (level is TextMkrLevel && level.Node == splitNode)
                {
                    TextMkrLevel textLevel = (TextMkrLevel)level;
                    // test if this marker is may be moved to new node
                    if (textLevel.TxtOffset > splitlevel.TxtOffset)    
                    {
                        // Example: a split at 4 with a marker at node offset 10 and TxtOffset 7
                        // gives node offset 14 and TxtOffset 3, leaving the absolute position at
                        // 17.
                        textLevel.Node = newRightNode;
                        textLevel.SetTxtOffset(textLevel.NodeTxtOffset + nSplitOfst, textLevel.TxtOffset - nSplitOfst, true);
                    }
                }
            }
        }

        // locate mkr at its specific sorting position
        public void UpdateMarkerPos(DocxFormProcMkr mkr)
        {
            // Scans backwards from the end to find mkr's current index and its target index. The
            // target is the lowest index scanned whose marker is not less than mkr. The scan stops
            // at a smaller marker or an equal one. Example: in [A,B,M,C] with M after C, C gives
            // "smaller", so the target stays at 4. M is found at 2, removed, and reinserted at 3.
            // A marker not in the list is never moved.
            int nSearchStop = m_list.Count;
            // search for mkr before the quick search
            int nMkrFromOfst = nSearchStop, nMkrToOfst = nMkrFromOfst;
            bool bMkrFromFound = false;
            bool bMkrToFound = false;
            bool bNeedConfirmReorder = false;

            for (int ofst = nSearchStop - 1; ofst >= 0 && (!bMkrFromFound || !bMkrToFound); ofst--)
            {
                DocxFormProcMkr currMkr = m_list[ofst];
                if (mkr != currMkr)
                {
                    int nMkrCompare = mkr.CompareTo(currMkr);
                    if (nMkrCompare <= 0)
                    {
                        nMkrToOfst = ofst;
                        if (nMkrCompare == 0)
                        {
                            bNeedConfirmReorder = true;
                            bMkrToFound = true;
                        }
                    }
                    else
                        bMkrToFound = true;
                }
                else
                {
                    nMkrFromOfst = ofst;
                    bMkrFromFound = true;
                }
            }

            if (bMkrFromFound && nMkrFromOfst != nMkrToOfst)
            {
                // When an equal marker is the neighbour, the pair is already in an acceptable
                // order and is not swapped. Only a larger gap forces the move.
                if (!bNeedConfirmReorder || Math.Abs(nMkrToOfst - nMkrFromOfst) > 1)
                {
                    m_list.RemoveAt(nMkrFromOfst);
                    // Removing the element first shifts later indexes down by one.
                    if (nMkrToOfst > nMkrFromOfst)
                        nMkrToOfst--;

                    m_list.Insert(nMkrToOfst, mkr);
                }
            }

        }

        /// <summary>
        /// Reorders the whole list with the default comparer of DocxFormProcMkr.
        /// </summary>
        public void Sort()
        {
            m_list.Sort();
        }

        /// <summary>
        /// Linear scan using ==.
        /// </summary>
        public bool HasMarker(DocxFormProcMkr mkr)
        {
            foreach (DocxFormProcMkr m in m_list)
            {
                if (m == mkr)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// List.Remove drops only the first occurrence and does nothing if the marker is absent.
        /// </summary>
        void InternalDeleteMarker(DocxFormProcMkr mkr)
        {
            m_list.Remove(mkr);
        }

        /// <summary>
        /// Recursive depth-first check of whether node is root itself or any descendant of it.
        /// </summary>
        private bool IsNodeInTree(OpenXmlElement root, OpenXmlElement node)
        {
            if (root == node)
                return true;

            for (OpenXmlElement child = root.FirstChild; child != null; child = child.NextSibling())
            {
                if (IsNodeInTree(child, node))
                    return true;
            }

            return false;
        }

    }


}
