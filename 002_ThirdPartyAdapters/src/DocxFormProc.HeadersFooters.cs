/*
 * Merges the section properties and header/footer references of a source section into a target
 * section, driven by the KeepHeader and KeepFooter flags of InsertOptions. ExtractHdrFtrRefs pulls
 * references out of a section into a HdrFtrInfo slot array. SetHeaderRefs, SetFooterRefs and
 * SetFirstChildSectProps then write them back in a fixed order through InsertAfter, which chains
 * each new element after the previous one. Empty slots are filled from one lazily created empty
 * header part and one empty footer part, cached in m_emptyHdrId and m_emptyFtrId.
 * GetHdrFtrPropsAtPos collects the references in effect at a marker by walking body siblings,
 * forward once and then backward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Ovml = DocumentFormat.OpenXml.Vml.Office;
using V = DocumentFormat.OpenXml.Vml;
using Drawing = DocumentFormat.OpenXml.Drawing;

namespace MeldeRa
{
    public partial class DocxFormProc : DocxBaseFormProc, INotesBroker
    {
        /// <summary>
        /// Copies a child section's layout and, where the options ask, its header/footer references
        /// onto the section that owns dstNode. The first section keeps its own non-reference
        /// properties, and only its references can change.
        /// </summary>
        void UpdateParentSectionFromChildSectProps(SectionProperties srcSectProps, OpenXmlElement dstNode, bool isFirstSection, InsertOptions options)
        {
            HdrFtrInfo hdrFtrInfo = new HdrFtrInfo();
            // This strips every header/footer reference out of srcSectProps while filling the
            // slots, so the source is left without references from here on.
            ExtractHdrFtrRefs(srcSectProps, out hdrFtrInfo);

            SectionProperties dstSectProps = GetSectProps(dstNode);
            if (!isFirstSection)
            {
                // remove the dst section props other than header/footer refs
                var nodes = dstSectProps.ChildElements.Where(c => !(c is W.HeaderFooterReferenceType));
                var removeList = new List<OpenXmlElement>();
                foreach( var node in nodes)
                    removeList.Add( node );
                    
                foreach(var node in removeList)
                    node.Remove();

                // move src section props to dst section props
                nodes = srcSectProps.ChildElements.Where(c =>!(c is W.HeaderFooterReferenceType));
                removeList.Clear();
                foreach( var node in nodes)
                    removeList.Add( node );
                // Each node is detached first because an element that still has a parent cannot be
                // appended under another one.
                removeList.ForEach(delegate(OpenXmlElement node)
                {
                    node.Remove();
                    dstSectProps.AppendChild(node);
                });
            }

            // With neither flag set, the target's references stay as they were and the extracted
            // source references are dropped, because ExtractHdrFtrRefs has already removed them
            // from the source.
            if ((options & (InsertOptions.KeepHeader | InsertOptions.KeepFooter)) != 0)
            {
                // remove the dst header/footer refs that get replaced by the src ones
                OpenXmlElement node = dstSectProps.FirstChild;
                bool removeHdr = (options & InsertOptions.KeepHeader) != 0;
                bool removeFtr = (options & InsertOptions.KeepFooter) != 0;
                OpenXmlElement pendingNode = null;
                while (node != null)
                {
                    if (pendingNode != null)
                    {
                        pendingNode.Remove();
                        pendingNode = null;
                    }
                    if (((node is W.HeaderReference) && removeHdr == true) ||
                        ((node is W.FooterReference) && removeFtr == true))
                    {
                        pendingNode = node;
                    }
                    node = node.NextSibling();
                }
                // The last matching child is never followed by another loop pass, so it is removed
                // here.
                if (pendingNode != null)
                {
                    pendingNode.Remove();
                    pendingNode = null;
                }
                // lastRef starts null, so the first reference goes to index 0; headers take
                // positions 0 to 2 and footers follow at 3 to 5, or start at 0 when only
                // KeepFooter is set.
                OpenXmlElement lastRef = null;
                if ((options & InsertOptions.KeepHeader) != 0)
                {
                    SetHeaderRefs(dstSectProps, hdrFtrInfo, ref lastRef);
                }
                if ((options & InsertOptions.KeepFooter) != 0)
                {
                    SetFooterRefs(dstSectProps, hdrFtrInfo, ref lastRef);
                }
            }
        }

        /// <summary>
        /// Gives the first section break of inserted content the parent section's layout, while its
        /// header/footer references are rebuilt according to the options.
        /// </summary>
        void UpdateFirstChildSectBreak( 
            Paragraph sectBreakPara, HdrFtrInfo parentHdrFtrInfo, 
            SectionProperties parentSectProps, InsertOptions options)
        {
            // Assumes the paragraph has ParagraphProperties with SectionProperties; either being
            // null throws here.
            SectionProperties childSectProps = sectBreakPara.ParagraphProperties.SectionProperties;
            // remove the child section props other than header/footer refs
            var nodes = childSectProps.ChildElements.Where(c => !(c is W.HeaderFooterReferenceType));
            var removeList = new List<OpenXmlElement>();
            foreach( var node in nodes)
                removeList.Add( node );
            removeList.ForEach(o => o.Remove());

            // move parent section props to dst section props
            nodes = parentSectProps.ChildElements.Where(c =>!(c is W.HeaderFooterReferenceType));
            removeList.Clear();
            foreach( var node in nodes)
                removeList.Add( node );
            removeList.ForEach(delegate(OpenXmlElement node)
            {
                node.Remove();
                childSectProps.AppendChild(node);
            });

            HdrFtrInfo childHdrFtrInfo = new HdrFtrInfo();
            // The child's own references are pulled out here, after the layout swap, leaving
            // childSectProps with no references until SetFirstChildSectProps inserts them.
            ExtractHdrFtrRefs(childSectProps, out childHdrFtrInfo);
            SetFirstChildSectProps(childSectProps, parentHdrFtrInfo, childHdrFtrInfo, options);
        }

        /// <summary>
        /// Sorts each reference into one of six slots by element kind and type, then removes all
        /// references from sectProps. If two references share a slot, the later one overwrites the
        /// earlier; a type that is neither First nor Even goes to the default slot.
        /// </summary>
        void ExtractHdrFtrRefs(SectionProperties sectProps, out HdrFtrInfo hdrFtrInfo)
        {
            hdrFtrInfo = new HdrFtrInfo();
            OpenXmlElement node = sectProps.FirstChild;
            // The same deferred removal as in UpdateParentSectionFromChildSectProps keeps
            // NextSibling valid while references are removed.
            OpenXmlElement pendingNode = null;
            while (node != null)
            {
                if (pendingNode != null)
                {
                    pendingNode.Remove();
                    pendingNode = null;
                }
                if (node is HeaderFooterReferenceType)
                {
                    HeaderFooterReferenceType hdrFtrRef = (HeaderFooterReferenceType)node;
                    HeaderFooterValues type = (HeaderFooterValues)hdrFtrRef.Type;
                    if (hdrFtrRef is HeaderReference)
                    {
                        // For example, a HeaderReference of type Even goes to EvenHdr; one of type
                        // Default goes to the Start slot.
                        if (type == HeaderFooterValues.First)
                            hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.FirstHdr] = hdrFtrRef;
                        else if (type == HeaderFooterValues.Even)
                            hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.EvenHdr] = hdrFtrRef;
                        else
                            hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.Start] = hdrFtrRef;
                    }
                    else
                    {
                        if (type == HeaderFooterValues.First)
                            hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.FirstFtr] = hdrFtrRef;
                        else if (type == HeaderFooterValues.Even)
                            hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.EvenFtr] = hdrFtrRef;
                        else
                            hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.StartFtr] = hdrFtrRef;
                    }
                    // The stored element is this same node, so the slot keeps a detached element
                    // after its removal.
                    pendingNode = node;
                }
                node = node.NextSibling();
            }
            // Covers a reference that was the last child, which no later pass removes.
            if (pendingNode != null)
            {
                pendingNode.Remove();
                pendingNode = null;
            }
        }

        /// <summary>
        /// Writes three header references in the order default, even, first, each placed after
        /// lastRef, which ends on the last one written. A missing slot gets a reference to the
        /// shared empty header with the matching type.
        /// </summary>
        void SetHeaderRefs(
            SectionProperties sectProps,
            HdrFtrInfo hdrFtrInfo, 
            ref OpenXmlElement lastRef)
        {
            HeaderReference hdrRef;
            hdrRef = (HeaderReference)hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.Start];
            if (hdrRef == null) CreateEmptyHeader(out hdrRef, HeaderFooterValues.Default);
            // A shallow clone is inserted so the element held in hdrFtrInfo is never attached
            // here; the clone keeps the reference's attributes, such as Id and Type.
            InsertAfter(hdrRef.CloneNode(false), sectProps, ref lastRef);

            hdrRef = (HeaderReference)hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.EvenHdr];
            if (hdrRef == null) CreateEmptyHeader(out hdrRef, HeaderFooterValues.Even);
            InsertAfter(hdrRef.CloneNode(false), sectProps, ref lastRef);

            hdrRef = (HeaderReference)hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.FirstHdr];
            if (hdrRef == null) CreateEmptyHeader(out hdrRef, HeaderFooterValues.First);
            InsertAfter(hdrRef.CloneNode(false), sectProps, ref lastRef);
        }


        /// <summary>
        /// Mirrors SetHeaderRefs for footers: default, even, first, with the shared empty footer
        /// filling any missing slot.
        /// </summary>
        void SetFooterRefs(
            SectionProperties sectProps,
            HdrFtrInfo hdrFtrInfo, 
            ref OpenXmlElement lastRef)
        {
            FooterReference ftrRef;
            ftrRef = (FooterReference)hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.StartFtr];
            if (ftrRef == null) CreateEmptyFooter(out ftrRef, HeaderFooterValues.Default);
            InsertAfter(ftrRef.CloneNode(false), sectProps, ref lastRef);

            ftrRef = (FooterReference)hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.EvenFtr];
            if (ftrRef == null) CreateEmptyFooter(out ftrRef, HeaderFooterValues.Even);
            InsertAfter(ftrRef.CloneNode(false), sectProps, ref lastRef);

            ftrRef = (FooterReference)hdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.FirstFtr];
            if (ftrRef == null) CreateEmptyFooter(out ftrRef,HeaderFooterValues.First);
            InsertAfter(ftrRef.CloneNode(false), sectProps, ref lastRef);
        }

        /// <summary>
        /// Returns a clone of the reference that points to a new copy of its header or footer part.
        /// If DuplicatePart reports failure, the clone still carries the original Id and so shares
        /// the source part.
        /// </summary>
        HeaderFooterReferenceType DuplicateHeaderFooter( HeaderFooterReferenceType hdrFtrRef )
        {
            HeaderFooterReferenceType dupRef = (HeaderFooterReferenceType)hdrFtrRef.CloneNode(false);
            // duplicate hdr/ftr parts and add them to doc top
            OpenXmlPart srcPart = m_doc.MainDocumentPart.GetPartById( hdrFtrRef.Id );
            IdPartPair idPartPair = new IdPartPair(hdrFtrRef.Id, srcPart);
            IdPartPair newPartPair;

            // duplicate the part and save id pair
            if (DuplicatePart(idPartPair, out newPartPair, m_doc.MainDocumentPart))
            {
                // change the header ref id to match the new id
                dupRef.Id = newPartPair.RelationshipId; 
                // The copied part then has its drawing ids adjusted through
                // AdjustNewPartDrawingIds and is passed to AddPartToSave on m_file.
                AdjustNewPartDrawingIds(newPartPair.OpenXmlPart);
                m_file.AddPartToSave(newPartPair.OpenXmlPart);
            }
            return dupRef;
        }

        /// <summary>
        /// Rebuilds the first child section's references. With a Keep flag it reinserts the child's
        /// own references; otherwise it gives the child private copies of the parent's parts, so
        /// edits in one section do not change the other.
        /// </summary>
        void SetFirstChildSectProps(
            SectionProperties childSectProps, 
            HdrFtrInfo parentHdrFtrInfo, 
            HdrFtrInfo childHdrFtrInfo, 
            InsertOptions options)
        {
            HeaderReference hdrRef;
            OpenXmlElement lastRef = null;

            if ((options & InsertOptions.KeepHeader) != 0)
            {
                SetHeaderRefs(childSectProps, childHdrFtrInfo, ref lastRef);
            }
            else
            {
                // Here the order is first, even, default, unlike SetHeaderRefs. A missing parent
                // slot gets the shared empty header, and DuplicateHeaderFooter then copies that
                // part too, so each use gets its own empty part.
                hdrRef = (HeaderReference)parentHdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.FirstHdr];
                if (hdrRef == null) CreateEmptyHeader(out hdrRef, HeaderFooterValues.First);
                InsertAfter(DuplicateHeaderFooter(hdrRef), childSectProps, ref lastRef);

                hdrRef = (HeaderReference)parentHdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.EvenHdr];
                if (hdrRef == null) CreateEmptyHeader(out hdrRef, HeaderFooterValues.Even);
                InsertAfter(DuplicateHeaderFooter(hdrRef), childSectProps, ref lastRef);

                hdrRef = (HeaderReference)parentHdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.Start];
                if (hdrRef == null) CreateEmptyHeader(out hdrRef, HeaderFooterValues.Default);
                InsertAfter(DuplicateHeaderFooter(hdrRef), childSectProps, ref lastRef);
            }

            // lastRef still points at the last header reference inserted above, so the footers
            // follow the headers in the child's property list.
            if ((options & InsertOptions.KeepFooter) != 0)
            {
                SetFooterRefs(childSectProps, childHdrFtrInfo, ref lastRef);
            }
            else
            {
                FooterReference ftrRef;

                // Same duplication scheme as the headers, in the order first, even, default.
                ftrRef = (FooterReference)parentHdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.FirstFtr];
                if (ftrRef == null) CreateEmptyFooter(out ftrRef, HeaderFooterValues.First);
                InsertAfter(DuplicateHeaderFooter(ftrRef), childSectProps, ref lastRef);

                ftrRef = (FooterReference)parentHdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.EvenFtr];
                if (ftrRef == null) CreateEmptyFooter(out ftrRef, HeaderFooterValues.Even);
                InsertAfter(DuplicateHeaderFooter(ftrRef), childSectProps, ref lastRef);

                ftrRef = (FooterReference)parentHdrFtrInfo.hdrFtrRefs[(int)HdrFtrIndexes.StartFtr];
                if (ftrRef == null) CreateEmptyFooter(out ftrRef, HeaderFooterValues.Default);
                InsertAfter(DuplicateHeaderFooter(ftrRef), childSectProps, ref lastRef);
            }
        }

        /// <summary>
        /// Inserts newNode at index 0 when insertAfter is null, otherwise right after it, then
        /// advances insertAfter to newNode. Successive calls therefore keep their call order as one
        /// contiguous run at the start of parent.
        /// </summary>
        void InsertAfter(OpenXmlElement newNode, OpenXmlElement parent, ref OpenXmlElement insertAfter)
        {
            if (insertAfter == null)
                parent.InsertAt(newNode, 0);
            else
                parent.InsertAfter(newNode, insertAfter);
            insertAfter = newNode;
        }

        /// <summary>
        /// Removes references whose exact runtime type equals refType. Only the leading run of
        /// header/footer references is scanned: the walk stops at the first child of another kind,
        /// and references after it are kept.
        /// </summary>
        void RemoveChildHdrFtrRefs( SectionProperties childSectProps, Type refType )
        {
            OpenXmlElement node = childSectProps.FirstChild;
            OpenXmlElement pendingNode = null;
            while (node is W.HeaderFooterReferenceType)
            {
                if (pendingNode != null)
                {
                    pendingNode.Remove();
                    pendingNode = null;
                }
                // Exact type equality is used, so a subclass of refType is not matched.
                if (node.GetType() == refType)
                    pendingNode = node;
                node = node.NextSibling();
            }
            if (pendingNode != null)
            {
                // The last match in the leading run has no later pass to remove it.
                pendingNode.Remove();
                pendingNode = null;
            }
        }

        /// <summary>
        /// Collects the header/footer references and title-page setting in effect at pos into a new
        /// HdrFtrInfo. A null top-level node yields an empty result.
        /// </summary>
        void GetHdrFtrPropsAtPos(DocxFormProcMkr pos, out HdrFtrInfo hdrFtrInfo)
        {
            hdrFtrInfo = new HdrFtrInfo();

            OpenXmlElement topNode = pos.TopLevel.Node;
            if (topNode == null) // empty section?
                return;

            // get node as immediate descendent of body element
            OpenXmlElement parent = topNode.Parent;
            // Climbs to the ancestor that is a direct child of Body, so a position inside a table
            // is measured at its top-level table. Without a Body ancestor, topNode ends as the
            // topmost ancestor.
            while (parent != null)
            {
                if (parent is W.Body)
                    break;
                topNode = parent;
                parent = parent.Parent;
            }

            // use the first section break at or after the node
            OpenXmlElement curNode = topNode;
            // The section a node belongs to is defined by the next section-break paragraph, or by
            // the body's trailing SectionProperties, so the scan starts at topNode and looks
            // forward.
            while (curNode != null)
            {
                if (((curNode is W.Paragraph && IsSectBreakPara((W.Paragraph)curNode)) ||
                    (curNode is SectionProperties)))
                {
                    GetHdrFtrInfoFromBodyChildNode(hdrFtrInfo, curNode );
                    break;
                }
                curNode = curNode.NextSibling();
            }

            // keep getting from previous nodes until all found or none left
            curNode = topNode.PreviousSibling();
            // Earlier siblings fill only the slots still empty, so nearer sections take priority.
            // Ordinary paragraphs contribute nothing, and the walk stops once
            // AllHdrFtrRefsAssigned reports true.
            while (curNode != null && !hdrFtrInfo.AllHdrFtrRefsAssigned())
            {
                GetHdrFtrInfoFromBodyChildNode(hdrFtrInfo, curNode);
                curNode = curNode.PreviousSibling();
            }
        }

        /// <summary>
        /// Reads the section properties of a section-break paragraph or of a bare SectionProperties
        /// node into hdrFtrInfo. Nodes of any other kind are ignored.
        /// </summary>
        void GetHdrFtrInfoFromBodyChildNode(HdrFtrInfo hdrFtrInfo, OpenXmlElement node)
        {
            SectionProperties sectProps = null;
            if (node is W.Paragraph)
            {
                Paragraph para = (Paragraph)node;
                ParagraphProperties pProps = para.ParagraphProperties;
                if (pProps != null) sectProps = pProps.SectionProperties;
            }
            else if (node is SectionProperties)
            {
                sectProps = (SectionProperties)node;
            }

            if (sectProps != null)
            {
                OpenXmlElement child = sectProps.FirstChild;
                while (child != null)
                {
                    // Only the first TitlePage found is kept, which during the backward walk is
                    // the one nearest to the position.
                    if (child is TitlePage)
                    {
                        if (hdrFtrInfo.titlePage == null)
                        {
                            W.TitlePage titlePage = (W.TitlePage)child;
                            hdrFtrInfo.titlePage = (TitlePage)titlePage.CloneNode(false);
                        }
                    }
                    else if (child is HeaderFooterReferenceType)
                    {
                        // Slot choice matches ExtractHdrFtrRefs: First and Even types get their
                        // own slots, and any other type goes to Start or StartFtr.
                        HdrFtrIndexes index;
                        HeaderFooterReferenceType hdrFtrRef = (HeaderFooterReferenceType)child;
                        if (child is W.HeaderReference)
                        {
                            if ((HeaderFooterValues)hdrFtrRef.Type == HeaderFooterValues.First)
                                index = HdrFtrIndexes.FirstHdr;
                            else if ((HeaderFooterValues)hdrFtrRef.Type == HeaderFooterValues.Even)
                                index = HdrFtrIndexes.EvenHdr;
                            else
                                index = HdrFtrIndexes.Start;
                        }
                        else
                        {
                            if ((HeaderFooterValues)hdrFtrRef.Type == HeaderFooterValues.First)
                                index = HdrFtrIndexes.FirstFtr;
                            else if ((HeaderFooterValues)hdrFtrRef.Type == HeaderFooterValues.Even)
                                index = HdrFtrIndexes.EvenFtr;
                            else
                                index = HdrFtrIndexes.StartFtr;
                        }
                        // A filled slot is never overwritten, and a shallow clone is stored so the
                        // document's element stays in place.
                        if (hdrFtrInfo.hdrFtrRefs[(int)index] == null)
                            hdrFtrInfo.hdrFtrRefs[(int)index] = (HeaderFooterReferenceType)hdrFtrRef.CloneNode(false);
                    }
                    child = child.NextSibling();
                }
            }
        }

        /// <summary>
        /// Returns a new reference of the given type to a single empty header part shared by all
        /// callers. The part is added to the main document part only until m_emptyHdrId has been
        /// set, and later calls reuse its relationship id.
        /// </summary>
        void CreateEmptyHeader(out HeaderReference hdrRef, HeaderFooterValues type)
        {
            if (m_emptyHdrId == "")
            {
                m_emptyHdrId = CreateNewChildPartRelId(m_doc.MainDocumentPart, "rId1");
                HeaderPart headerPart = m_doc.MainDocumentPart.AddNewPart<HeaderPart>(m_emptyHdrId);
                Header hdr = new Header();
                headerPart.Header = hdr;
            }
            // Each call still makes a fresh reference element, so it can be inserted without being
            // detached from another parent.
            hdrRef = new HeaderReference();
            hdrRef.Id = m_emptyHdrId;
            hdrRef.Type = type;
        }

        /// <summary>
        /// Footer counterpart of CreateEmptyHeader, caching its relationship id in m_emptyFtrId.
        /// </summary>
        void CreateEmptyFooter(out FooterReference ftrRef, HeaderFooterValues type)
        {
            if (m_emptyFtrId == "")
            {
                m_emptyFtrId = CreateNewChildPartRelId(m_doc.MainDocumentPart, "rId1");
                FooterPart wdFtrPart = m_doc.MainDocumentPart.AddNewPart<FooterPart>(m_emptyFtrId);
                Footer ftr = new Footer();
                wdFtrPart.Footer = ftr;
            }
            ftrRef = new FooterReference();
            ftrRef.Id = m_emptyFtrId;
            ftrRef.Type = type;
        }

        /// <summary>
        /// True only for a paragraph whose properties hold SectionProperties, which in
        /// WordprocessingML ends a section at that paragraph.
        /// </summary>
        bool IsSectBreakPara(OpenXmlElement node)
        {
            if (!(node is W.Paragraph)) return false;
            W.ParagraphProperties pprops = ((W.Paragraph)node).ParagraphProperties;
            return (pprops != null && pprops.SectionProperties != null);
        }

        /// <summary>
        /// True for document-level parts such as styles, numbering, theme, settings, notes,
        /// comments and custom XML parts; any other part type, including header and footer parts,
        /// gives false.
        /// </summary>
        bool IsSpecialPart(OpenXmlPart part)
        {
            return part is FontTablePart ||
                part is StyleDefinitionsPart ||
                part is StylesWithEffectsPart ||
                part is NumberingDefinitionsPart ||
                part is ThemePart ||
                part is WebSettingsPart ||
                part is DocumentSettingsPart ||
                part is WordAttachedToolbarsPart ||
                part is CustomizationPart ||
                part is CustomXmlPart ||
                part is CustomXmlPropertiesPart ||
                part is CustomFilePropertiesPart ||
                part is FootnotesPart ||
                part is EndnotesPart ||
                part is GlossaryDocumentPart ||
                part is WordprocessingCommentsPart ||
                part is WordprocessingCommentsExPart ||
                part is WordprocessingPeoplePart;

        }
    }
}
