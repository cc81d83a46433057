/*
 * Utilities for Open XML word-processing documents. DocxUtil reads a validation switch from the
 * registry once, writes text that keeps edge whitespace, steps through the element tree leaf by
 * leaf, and builds or locates the Run and Text nodes a position marker needs for inserting
 * content; it also removes a trailing empty paragraph from a flat-XML package string.
 * RunFormatInfo keeps nested depth counters for forced character properties and zoom, plus a bit
 * mask of which properties were touched. DocxPreProcessor walks the main document part and,
 * recursively, every related part. It unwraps smartTag elements and drops smartTagPr in the text
 * parts, then reparses any root it changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Win32;
using System.IO;
using System.Xml.Linq;

namespace MeldeRa
{
    public class DocxUtil
    {
        /// <summary>
        /// Set only by the static constructor, so the value is fixed for the life of the process.
        /// </summary>
        private static bool _isDocxValidationEnabled;

        static DocxUtil()
        {
            // GetValue yields the default false when the value name is missing and null when the
            // key is missing. A REG_SZ value arrives as a string and a DWORD as an int; null and
            // int both fall to the last branch and disable validation.
            object value = Registry.GetValue("HKEY_CURRENT_USER\\Software\\EvmeDex\\EvmeDex\\Internal", "Is DOCX Validation Enabled", false);
            if (value is bool)
            {
                _isDocxValidationEnabled = (bool)value;
            }
            else if (value is string)
            {
                string str = (string)value;

                // Case-insensitive match, so "TRUE" and "True" enable validation, while "1" or
                // "yes" do not.
                if (string.Compare(str, "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                    _isDocxValidationEnabled = true;
                else
                    _isDocxValidationEnabled = false;
            }
            else
            {
                _isDocxValidationEnabled = false;
            }
        }

        //	The XML spec defines 4 characters as white space which will be eaten if
        //	they occur as the beginning or end of a text element.

        public static bool IsXml_S(char ch)
        {
            // Only these four characters count; Unicode spaces such as the no-break space are not
            // XML whitespace and need no preserve flag.
            return (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n');
        }

        public static void SetNodeText(Text node, string s)
        {
            // The preserve attribute is only ever added here, never removed, so a node that had it
            // keeps it even when the new text needs it no longer.
            node.Text = s;

            //  If a string begins or ends with XML whitespace characters (in the doc, not in Unicode),
            //  then we need to set the node to preserve its spaces.

            if (s.Length > 0)
            {
                // Example: "Total: " ends in a space and gets xml:space="preserve", while "a b"
                // does not; the length check keeps the empty string from indexing s[0].
                if (IsXml_S(s[0]) || IsXml_S(s[s.Length - 1]))
                {
                    // This URI is the one bound to the reserved xml prefix, so the attribute
                    // serializes as xml:space.
                    node.SetAttribute(new OpenXmlAttribute("xml", "space", "http://www.w3.org/XML/1998/namespace", "preserve"));
                }
            }
        }

        public static bool IsDocxValidationEnabled()
        {
            return _isDocxValidationEnabled;
        }

        //-----------------------------------------------------------------------------
        //  EvmeDex manipulates OpenXml at the leaf node level of the OpenXml tree, so
        //  the position manager needs to find the next leaf node in the tree at which to
        //  start processing for hot directives, bookmark fills, etc.  When dealing with
        //  an element, the leaf node that is found will be the next leaf node that
        //  is NOT a decendant of the element node.

        public static bool FindNextLeaf(ref OpenXmlElement leaf)
        {
            // A next sibling is taken first; only when the leaf is the last child do we climb
            // ancestors until one has a following sibling. Reaching the root without one ends the
            // walk.
            OpenXmlElement next = leaf.NextSibling();
            if (next == null)
            {
                for (OpenXmlElement parent = leaf.Parent; parent != null; parent = parent.Parent)
                {
                    next = parent.NextSibling();
                    if (next != null)
                        break;
                }
            }

            //  Now that we've found the next element, let's drill down to its leaf node.

            if (next != null)
            {
                // The descent follows first children only, so the leaf reached can be a property
                // element (for example inside RunProperties) rather than a Text.
                for (OpenXmlElement firstChild = next.FirstChild; firstChild != null; firstChild = firstChild.FirstChild)
                {
                    next = firstChild;
                }
            }

            // At the end of the tree the caller's reference becomes null and false is returned.
            leaf = next;
            return leaf != null;
        }


        public static bool FindLastInsPos(DocxFormProcMkr mkr, OpenXmlElement root)
        {
            //  We are looking for the last leaf node within the document that can
            //  accept inserted values.  At the moment, the only possible candidates
            //  for this are Paragraph, Run, and Text elements.  Once we've found the
            //  leaf node that meets the profile, we create a position marker pointing
            //  to just afterthe last character in the Text node, if there is one.

            int textOffset = 0;
            // textOffset comes back as the total length of every Text node under root, not just
            // the text before the chosen node.
            OpenXmlElement node = FindLastInsNode(root, ref textOffset);
            if (node == null)
                return false;

            int txtOffset = 0;
            // Only a Text node has a length to stand after; for a Paragraph or Run, txtOffset
            // stays 0.
            if (node is Text)
            {
                Text txtNode = (Text)node;
                txtOffset = txtNode.Text.Length;
            }

            // Reset is relied on to leave a TextMkrLevel as the top level, which is then pointed
            // at the found node.
            mkr.Reset();
            TextMkrLevel txtLevel = mkr.TopLevel as TextMkrLevel;
            txtLevel.Node = node;
            // Example: Texts "ab" then "cde" give textOffset 5 and txtOffset 3, so SetTxtOffset(2,
            // 3, false) receives the characters before the node and the end of the node. A
            // trailing empty paragraph after "ab" gives (2, 0, false).
            txtLevel.SetTxtOffset(textOffset - txtOffset, txtOffset, false);

            return true;
        }


        public static OpenXmlElement FindLastInsNode(OpenXmlElement root, ref int offset)
        {

            // Children are searched depth first, and each later child that yields a candidate
            // replaces the earlier one, so the last candidate in document order wins.
            OpenXmlElement node = null;

            //  Loop through the node's child looking for possible ins nodes.
            //  If no descendant ins node is found, and the node itself is an
            //  ins node, set it to be the result node.

            for (OpenXmlElement childNode = root.FirstChild; childNode != null; childNode = childNode.NextSibling())
            {
                OpenXmlElement desc = FindLastInsNode(childNode, ref offset);
                if (desc != null) node = desc;
            }

            // A node becomes the result only when none of its descendants qualified, so a
            // Paragraph with a Run inside yields the Run's Text rather than the Paragraph.
            if (node == null && IsInsNode(root))
            {
                node = root;
                if (root is Text)
                {
                    Text txtNode = (Text)root;
                    // Every Text visited adds its length here, wherever it sits, which is how the
                    // caller's offset becomes the total text length of the subtree.
                    offset += txtNode.Text.Length;
                }
            }

            return node;
        }


        public static bool IsInsNode(OpenXmlElement node)
        {
            // Other elements (tables, bodies, properties) are walked through for their descendants
            // but are never themselves returned.
            return ((node is Paragraph) || (node is Run) || (node is Text));
        }



        /// <summary>
        /// A position was found in a document that would be to be used to 
        /// insert content, but nothing is at the position.  An element like
        /// a Run is needed so that its properties may be managed.  Create 
        /// the necessary nodes.
        /// </summary>

        public static void CreateInsertPos(DocxFormProcMkr pos)
        {
            // Branches are tried in order. A Run is reused as is. A node whose parent holds runs
            // gets a new Run inserted after it. A node that holds runs itself gets one appended. A
            // child of a Run reuses that Run. Any other node gets nothing and the marker is left
            // unchanged.
            OpenXmlElement node = pos.TopLevel.Node;

            Run newRun = null;
            OpenXmlElement previousRunTextNode = null;

            if (node is Run)
            {
                newRun = (Run)node;
            }
            else if (CanNodeHaveRunChildren(node.Parent))
            {
                // The search starts at the node itself and goes backward through siblings, so the
                // nearest Run at or before the position supplies the formatting.
                OpenXmlElement firstRunCandidate = node;
                while (firstRunCandidate != null && !(firstRunCandidate is Run))
                {
                    firstRunCandidate = firstRunCandidate.PreviousSibling();
                }

                if (firstRunCandidate != null)
                {
                    Run candidateRun = (Run)firstRunCandidate;
                    // A shallow clone copies the Run element and its attributes but no content;
                    // the properties are deep-cloned separately so formatting carries over without
                    // the old text.
                    newRun = (Run)candidateRun.CloneNode(false);
                    if (candidateRun.RunProperties != null)
                    {
                        newRun.RunProperties = (RunProperties)candidateRun.RunProperties.CloneNode(true);
                    }
                }
                else
                {
                    newRun = new Run();
                }

                if (newRun.RunProperties == null)
                {
                    // An empty RunProperties is ensured so callers can set formatting on the new
                    // run without a null check.
                    newRun.RunProperties = new RunProperties();
                }

                if (newRun != null)
                {
                    node.InsertAfterSelf(newRun);
                }
            }
            else if (CanNodeHaveRunChildren(node))
            {
                // Covers containers such as an empty Paragraph that has no child to insert after.
                newRun = new Run();
                node.AppendChild(newRun);
            }
            else if (node.Parent is Run)
            {
                newRun = (Run)node.Parent;
                // Remembered so the new Text goes directly after this node inside the same Run,
                // rather than at the Run's end.
                previousRunTextNode = node;
            }

            Text newText = null;
            TextMkrLevel txtLevel = (TextMkrLevel)pos.TopLevel;
            if (newRun != null && txtLevel != null)
            {
                newText = new Text();
                if (previousRunTextNode != null)
                {
                    newRun.InsertAfter(newText, previousRunTextNode);
                }
                else
                {
                    newRun.AppendChild(newText);
                }

                txtLevel.Node = newText;
                // The marker moves onto the empty Text. The old node start plus the within-node
                // offset becomes the new node's start, and the within-node offset becomes 0;
                // example: 10 and 3 become 13 and 0.
                txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + txtLevel.TxtOffset, 0, true);
            }
        }


        /// <summary>
        /// Containers that may directly hold w:r children. Body, Run and table cells are not among
        /// them, so a Paragraph directly under Body falls to the next branch of CreateInsertPos.
        /// </summary>
        private static bool CanNodeHaveRunChildren(OpenXmlElement node)
        {
            if (node == null) return false;
            return (node is Paragraph ||
                    node is Hyperlink ||
                    node is CustomXmlElement ||
                    node is Deleted ||
                    node is SimpleField ||
                    node is InsertedRun ||
                    node is RubyContent ||
                    node is RubyBase ||
                    node is SdtContentBlock);
        }

        /// <summary>
        /// Compares the attribute's local name only, ignoring its namespace, and requires an exact,
        /// case-sensitive value.
        /// </summary>
        private static bool HasAttribute(System.Xml.Linq.XElement element, string name, string value)
        {
            if (element.HasAttributes)
            {
                foreach (XAttribute attr in element.Attributes())
                {
                    if (attr.Name.LocalName == name && attr.Value == value) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when a paragraph was removed and flatXml rewritten. Every other
        /// outcome, including any exception while parsing or navigating, returns false and leaves
        /// flatXml untouched.
        /// </summary>
        public static bool RemoveEndingEmptyDocxPara(ref string flatXml)
        {
            try
            {
                // load flatxml 
                System.IO.StringReader sr = new System.IO.StringReader(flatXml);
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                // DTDs are ignored and no resolver is set, so no external entities or documents
                // are fetched while loading.
                settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                settings.XmlResolver = null;
                XDocument xdoc;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(sr, settings))
                {
                    xdoc = System.Xml.Linq.XDocument.Load(reader);
                }

                // get package element
                XElement package = xdoc.Root;
                // Only a flat OPC package root (local name "package") is handled.
                if (package.Name.LocalName != "package") return false;

                // get document.xml part
                XElement part = (XElement)package.FirstNode;
                // Parts are scanned in order for the one whose name attribute is exactly
                // "/word/document.xml".
                while (part != null && !HasAttribute(part, "name", "/word/document.xml"))
                {
                    part = (XElement)part.NextNode;
                }
                if (part == null) return false;

                // get xmlData element
                XElement xmlData = (XElement)part.FirstNode;
                if (xmlData == null) return false;

                // get document element
                XElement document = (XElement)xmlData.FirstNode;
                if (document == null) return false;

                // get body element
                XElement body = (XElement)document.FirstNode;
                if (body == null) return false;

                // get the last p element in the body
                XElement pElement = (XElement)body.LastNode;
                while (pElement != null && pElement.Name.LocalName != "p")
                {
                    pElement = (XElement)pElement.PreviousNode;
                }
                if (pElement == null) return false;

                // check if p element is empty
                XElement child = (XElement)pElement.FirstNode;
                // Only direct children are checked. A paragraph with just properties counts as
                // empty, and runs nested inside other children, such as a hyperlink, do not make
                // it non-empty.
                while (child != null)
                {
                    if (child.Name.LocalName == "r") return false;
                    child = (XElement)child.NextNode;
                }
                if (child != null) return false;

                // remove para
                pElement.Remove();

                // save the flatxml
                System.Text.StringBuilder sb = new StringBuilder();
                System.IO.StringWriter sw = new System.IO.StringWriter(sb);
                // Saving through a StringWriter makes the XML declaration report UTF-16, the
                // writer's encoding.
                xdoc.Save(sw);
                flatXml = sb.ToString();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }


    //=============================================================================

    class RunFormatInfo
    {
        /// <summary>
        /// Holds the per-property depth counters and the zoom percent and depth.
        /// </summary>
        private SDotCmdCharProps m_props;
        /// <summary>
        /// Bit mask of properties touched by Begin or End; IsForcedCharPropOn ignores a property
        /// whose bit is clear.
        /// </summary>
        private CharProp m_propSetFlags;

        /// <summary>
        /// Records that the last change was a zoom change, until ClearZoomSet resets it.
        /// </summary>
        private bool m_isZoomSet;

        //-------------------------------------------------------------------------
        //  Constructors

        internal RunFormatInfo()
        {
            m_props = new SDotCmdCharProps();
            m_props.Clear();
            m_propSetFlags = (CharProp)0;
            m_isZoomSet = false;
        }


        internal void Duplicate(RunFormatInfo info)
        {
            // Only the property counters are taken over; this instance keeps its own set flags and
            // zoom flag.
            m_props = info.m_props;
        }


        //-------------------------------------------------------------------------
        //  API Methods

        //  Return newly initiated state.
        //  TRUE if this forcing began the state.

        internal bool BeginCharProp(CharProp prop)
        {
            // The bit is set even for values the switch does not handle, which then return false.
            m_propSetFlags |= prop;

            switch (prop)
            {
                case CharProp.CP_CAPS:
                    // Post-increment returns true only on the 0 to 1 step. Example: bold begun
                    // twice returns true then false, and ended twice returns false then true.
                    return m_props.m_forcedCapsDepth++ == 0;
                case CharProp.CP_BOLD:
                    return m_props.m_forcedBoldDepth++ == 0;
                case CharProp.CP_HIDDEN:
                    return m_props.m_forcedHiddenDepth++ == 0;
                case CharProp.CP_ITALICS:
                    return m_props.m_forcedItalicsDepth++ == 0;
                case CharProp.CP_SMALL_CAPS:
                    return m_props.m_forcedSmallCapsDepth++ == 0;
                case CharProp.CP_UNDERLINE:
                    return m_props.m_forcedUnderlineDepth++ == 0;
                case CharProp.CP_STRIKE:
                    return m_props.m_forcedStrikeDepth++ == 0;
                case CharProp.CP_LCAPS:
                    return m_props.m_forcedLeadingCapsDepth++ == 0;
                case CharProp.CP_TCAPS:
                    return m_props.m_forcedTitleCapsDepth++ == 0;
            }

            return false;
        }


        //  Return whether a forced char prop is set or not.

        internal bool IsForcedCharPropOn(CharProp prop)
        {
            // A property cleared with ClearCharProp reads as off here even while its depth is
            // still positive.
            if ((m_propSetFlags & prop) == 0)
            {
                return false;
            }

            switch (prop)
            {
                case CharProp.CP_CAPS:
                    return m_props.m_forcedCapsDepth > 0;
                case CharProp.CP_BOLD:
                    return m_props.m_forcedBoldDepth > 0;
                case CharProp.CP_HIDDEN:
                    return m_props.m_forcedHiddenDepth > 0;
                case CharProp.CP_ITALICS:
                    return m_props.m_forcedItalicsDepth > 0;
                case CharProp.CP_SMALL_CAPS:
                    return m_props.m_forcedSmallCapsDepth > 0;
                case CharProp.CP_UNDERLINE:
                    return m_props.m_forcedUnderlineDepth > 0;
                case CharProp.CP_STRIKE:
                    return m_props.m_forcedStrikeDepth > 0;
                case CharProp.CP_LCAPS:
                    return m_props.m_forcedLeadingCapsDepth > 0;
                case CharProp.CP_TCAPS:
                    return m_props.m_forcedTitleCapsDepth > 0;
            }

            return false;
        }


        //  Return whether changes have been effected or not.

        internal bool EndCharProp(CharProp prop)
        {
            // Ending also marks the property as touched, so a later IsForcedCharPropOn still
            // consults its depth.
            m_propSetFlags |= prop;

            switch (prop)
            {
                case CharProp.CP_CAPS:
                    // Pre-decrement returns true only when this End closes the outermost Begin.
                    return --m_props.m_forcedCapsDepth == 0;
                case CharProp.CP_BOLD:
                    return --m_props.m_forcedBoldDepth == 0;
                case CharProp.CP_HIDDEN:
                    return --m_props.m_forcedHiddenDepth == 0;
                case CharProp.CP_ITALICS:
                    return --m_props.m_forcedItalicsDepth == 0;
                case CharProp.CP_SMALL_CAPS:
                    return --m_props.m_forcedSmallCapsDepth == 0;
                case CharProp.CP_UNDERLINE:
                    return --m_props.m_forcedUnderlineDepth == 0;
                case CharProp.CP_STRIKE:
                    return --m_props.m_forcedStrikeDepth == 0;
                case CharProp.CP_LCAPS:
                    return --m_props.m_forcedLeadingCapsDepth == 0;
                case CharProp.CP_TCAPS:
                    return --m_props.m_forcedTitleCapsDepth == 0;
            }

            return false;
        }


        internal void ClearCharProp(CharProp prop)
        {
            // Only the touched bit is cleared; the depth counters keep their values.
            m_propSetFlags &= ~prop;
        }


        internal bool IsCharPropSet(CharProp prop)
        {
            // All bits of prop must be set, so a combined mask is true only when every property in
            // it is set.
            return (m_propSetFlags & prop) == prop;
        }


        //	API for CP_ZOOM

        internal bool BeginFontZoom(int percent)
        {
            m_isZoomSet = true;
            // Only the outermost Begin stores its percent. Example: Begin(150) then Begin(200)
            // leaves the zoom at 150 until both End.
            if (m_props.m_forcedZoomDepth++ == 0)
            {
                m_props.m_forcedZoom = percent;
                return true;
            }
            return false;
        }


        internal bool EndFontZoom()
        {
            // The guard keeps the depth from going below zero, and an unmatched End does not mark
            // zoom as set.
            if (m_props.m_forcedZoomDepth <= 0)
            {
                return false;
            }

            m_isZoomSet = true;
            return --m_props.m_forcedZoomDepth == 0;
        }


        internal bool IsFontZoomed()
        {
            // A stored percent of 0 counts as not zoomed even at positive depth.
            return (m_props.m_forcedZoomDepth > 0 && m_props.m_forcedZoom != 0);
        }


        // Return the current font zoom. Returns 0 if not zooming.

        internal int GetFontZoom()
        {
            if (m_props.m_forcedZoomDepth <= 0)
            {
                return 0;
            }
            return m_props.m_forcedZoom;
        }


        // Returns whether the last call to manage the char props was in
        // response to a CP_ZOOM manipulation.

        internal bool IsZoomSet()
        {
            return m_isZoomSet;
        }


        internal void ClearZoomSet()
        {
            m_isZoomSet = false;
        }
    }

    //=============================================================================

    class DocxPreProcessor
    {
        public bool ProcessFile(DocxFile file)
        {
            // Returns whether any smart-tag element was removed or unwrapped anywhere in the
            // document.
            PreProcessDoc(file.Doc);
            return _modified;
        }

        private void PreProcessDoc(WordprocessingDocument doc)
        {
            // Reset per document so a previous file's result does not leak into this one.
            _modified = false;

            PreProcessPart(doc.MainDocumentPart);
        }

        private void PreProcessPart(OpenXmlPart part)
        {
            // Only these text-bearing parts are edited, but the loop below still recurses through
            // every related part, including those of other types.
            if (part is MainDocumentPart
                || part is HeaderPart
                || part is FooterPart
                || part is FootnotesPart
                || part is EndnotesPart)
            {
                OpenXmlElement root = part.RootElement;
                if (root != null)
                {
                    if (PreProcessElement(root))
                    {
                        // Round-tripping through InnerXml reparses the whole tree. Elements moved
                        // out of an unknown smartTag element then take the typed classes of their
                        // new position.
                        string innerXml = root.InnerXml;
                        root.RemoveAllChildren();
                        root.InnerXml = innerXml;
                    }
                }
            }
            foreach (IdPartPair partPair in part.Parts)
            {
                PreProcessPart(partPair.OpenXmlPart);
            }
        }

        private bool PreProcessElement(OpenXmlElement node)
        {
            if (node == null) return false;

            bool modified = false;
            OpenXmlElement child = node.FirstChild;

            // Remove smart tags.

            while (child != null)
            {
                // RemoveNode returns the first promoted child when the tag had children, so the
                // loop goes on through the promoted content and unwraps nested smart tags too.
                if (child is OpenXmlUnknownElement && child.LocalName == "smartTag")
                {
                    child = RemoveNode(child);
                    modified = true;
                    continue;
                }

                if (child != null)
                {
                    if (child is OpenXmlUnknownElement && child.LocalName == "smartTagPr")
                    {
                        // Properties are dropped outright, with their content, since they carry no
                        // document text.
                        OpenXmlElement sibling = child;
                        child = child.NextSibling();
                        sibling.Remove();
                        modified = _modified = true;
                        if (child == null) break;
                    }
                }

                // Recursion covers smart tags at any depth; a true result from below marks this
                // level modified so the root is reparsed.
                if (PreProcessElement(child)) modified = true;
                child = child.NextSibling();
            }

            return modified;
        }


        /// <summary>
        /// Unwraps the element and returns the node now following its old place, which is its first
        /// former child when it had any.
        /// </summary>
        private OpenXmlElement RemoveNode(OpenXmlElement node)
        {
            _modified = true;
            OpenXmlElement firstChild = node.FirstChild;
            if (firstChild != null)
            {
                OpenXmlElement prevNode = node;
                do
                {
                    firstChild.Remove();
                    // Each child is placed after the previously moved one, keeping the original
                    // order. Example: smartTag(r1, r2) becomes r1, r2 in the tag's place.
                    prevNode.InsertAfterSelf(firstChild);
                    prevNode = firstChild;
                    firstChild = node.FirstChild;
                } while (firstChild != null);
            }

            OpenXmlElement next = node.NextSibling();
            node.Remove();
            return next;
        }

        /// <summary>
        /// Set true by either kind of removal and read by ProcessFile once the walk ends.
        /// </summary>
        bool _modified;
    }
}
