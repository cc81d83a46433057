/*
 * Loads, merges, copies and writes back a Word document's comments, their extended comment data
 * and the comment authors, and merges another document's list numbering definitions into this one.
 * LoadComments detaches comment, CommentEx and Person elements from their parts into dictionaries
 * keyed by comment id, paragraph id and author. While they are detached, MergeComments and
 * ReplicateTreeComments add entries and remap ids that clash. ReplaceComments then appends
 * everything back into the parts and sets the three dictionaries to null, so they must be loaded
 * again before the next merge. MergeNumbering works the same way on abstract numbering
 * definitions, numbering instances, picture bullets and their images, and records the old-to-new
 * number ids in the merge maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Office2013.Word;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using Drawing = DocumentFormat.OpenXml.Drawing;


namespace MeldeRa
{
    public partial class DocxFormProc : MeldeRa.DocxBaseFormProc, INotesBroker
    {
        /// <summary>
        /// Returns true when the element's local name ends in "Pr" and is at least two characters
        /// long (for example pPr or rPr), so property containers can be treated as single units;
        /// null or one-letter names give false.
        /// </summary>
        bool IsPropertyNode(OpenXmlElement node)
        {
            if (node == null) 
                return false;
            string nodeName = node.LocalName;
            if (nodeName.Length < 2) return false;
            string substr = nodeName.Substring(nodeName.Length - 2, 2);
            if (substr == "Pr")
                return true;
            return false;
        }

        /// <summary>
        /// Moves to the next sibling and then goes down through first children to a leaf, but stops
        /// early and returns any element along that path that is a property container, so its
        /// contents are not visited one by one. With no next sibling it returns the parent, and it
        /// returns null only at a node with neither.
        /// </summary>
        OpenXmlElement DepthFirstFindNextNode(OpenXmlElement node)
        {
            OpenXmlElement nextNode = node.NextSibling();
            if (nextNode != null)
            {
                OpenXmlElement firstChild;
                while ((firstChild = nextNode.FirstChild) != null)
                {
                    // The check is made before stepping into the children: for a run whose first
                    // child is rPr, the loop steps to rPr and returns it, because rPr is a
                    // property node that has children.
                    if (IsPropertyNode(nextNode))
                        return nextNode;
                    nextNode = firstChild;
                }
            }

            // This is reached only when there is no next sibling. A sibling that was found always
            // ends the loop as a non-null element.
            if (nextNode == null)
                nextNode = node.Parent;

            return nextNode;
        }

        /// <summary>
        /// Holds the detached comments keyed by their w:id string. It is null until LoadComments
        /// finds a comments part and again after ReplaceComments.
        /// </summary>
        public Dictionary<string, Comment> Comments
        {
            get { return m_comments; }
            set { m_comments = value; }
        }

        /// <summary>
        /// Endnotes keyed by their numeric id.
        /// </summary>
        public Dictionary<Int64, Endnote> Endnotes
        {
            get { return m_endnotes; }
            set { m_endnotes = value; }
        }

        /// <summary>
        /// Footnotes keyed by their numeric id.
        /// </summary>
        public Dictionary<Int64, Footnote> Footnotes
        {
            get { return m_footnotes; }
            set { m_footnotes = value; }
        }

        /// <summary>
        /// Runs only while the comment dictionary is null, so a second call after a successful load
        /// does nothing. Each of the three parts is read independently, and a missing part or root
        /// leaves its dictionary unset.
        /// </summary>
        private void LoadComments(DocxFormProc formProc)
        {
            if (formProc.m_comments == null)
            {
                WordprocessingCommentsPart cmtPart = formProc.m_doc.MainDocumentPart.WordprocessingCommentsPart;
                if (cmtPart != null)
                {
                    Comments comments = cmtPart.Comments;
                    if (comments != null)
                    {
                        formProc.m_comments = new Dictionary<string, Comment>();
                        formProc.m_cmtParagraphs = new Dictionary<string, Paragraph>();
                        foreach (Comment cmt in comments)
                        {
                            // Indexes each comment paragraph by its w14:paraId, so merged or
                            // copied paragraphs can be checked for id clashes. A paraId that
                            // occurs twice makes Add throw.
                            IEnumerable<Paragraph> paras = cmt.Descendants<Paragraph>();
                            foreach (Paragraph para in paras)
                            {
                                if (para.ParagraphId != null)
                                    formProc.m_cmtParagraphs.Add(para.ParagraphId, para);
                            }
                            // A second comment with the same id makes Add throw an
                            // ArgumentException.
                            formProc.m_comments.Add(cmt.Id, cmt);
                        }
                        // remove comments paragraph from comments to ensure comment element marked as deleted if change tracking is on.
                        foreach (KeyValuePair<string, Comment> kvp in formProc.m_comments)
                        {
                            // The elements are removed in a separate pass after the enumeration of
                            // the part's children has finished. From then on the dictionaries are
                            // the only holders of these elements until ReplaceComments appends
                            // them back.
                            kvp.Value.Remove();
                        }
                    }
                }

                WordprocessingCommentsExPart commentExPart = formProc.m_doc.MainDocumentPart.WordprocessingCommentsExPart;
                if (commentExPart != null)
                {
                    CommentsEx cmtsEx = commentExPart.CommentsEx;
                    if (cmtsEx != null)
                    {
                        formProc.m_commentExs = new Dictionary<string, CommentEx>();
                        foreach (CommentEx comment in cmtsEx)
                        {
                            // Keyed by paraId, the same key space as the comment-paragraph
                            // dictionary, which is what lets extended data follow a paragraph
                            // whose id is remapped.
                            formProc.m_commentExs.Add(comment.ParaId.Value, comment);
                        }

                        foreach (KeyValuePair<string, CommentEx> kvp in formProc.m_commentExs)
                        {
                            kvp.Value.Remove();
                        }

                    }
                }

                WordprocessingPeoplePart peoplePart = formProc.m_doc.MainDocumentPart.WordprocessingPeoplePart;
                if (peoplePart != null)
                {
                    People people = peoplePart.People;
                    if (people != null)
                    {
                        formProc.m_persons = new Dictionary<string, Person>();
                        foreach (Person peo in people)
                        {
                            // Keyed by author name. A repeated author makes Add throw.
                            formProc.m_persons.Add(peo.Author, peo);
                        }
                        foreach (KeyValuePair<string, Person> kvp in formProc.m_persons)
                        {
                            kvp.Value.Remove();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Draws random non-negative ints and formats them as unpadded upper-case hex (255 gives
        /// "FF") until the value is not already a known comment paragraph id. The paragraph
        /// dictionary must be non-null.
        /// </summary>
        private string CreateNewParagraphID()
        {
            string sNewID;
            Random random = new Random();
            do
            {
                sNewID = random.Next().ToString("X");
            } while (m_cmtParagraphs.ContainsKey(sNewID));
            return sNewID;
        }

        /// <summary>
        /// Moves the running counter past every id already used as a comment key, returns that id
        /// and leaves the counter one higher. For example, with the counter at 3 and "3" and "4"
        /// taken, it returns "5" and the counter becomes 6.
        /// </summary>
        private string CreateNewCommentID()
        {
            while (m_comments.ContainsKey(m_nextCmtId.ToString()))
                m_nextCmtId++;
            string sCmtId = m_nextCmtId.ToString();
            m_nextCmtId++;
            return sCmtId;
        }

        /// <summary>
        /// Copies the source processor's detached comment data into this one. Paragraph ids are
        /// remapped first, because comments and CommentEx entries both refer to them, and comment
        /// ids are remapped next. Ids that clash are replaced and recorded: paragraph ids in a
        /// local map and comment ids in mergeMaps.CommentMap.
        /// </summary>
        private void MergeComments(DocxFormProc srcProc, MergeMaps mergeMaps)
        {
            Dictionary<string, string> srcToNewParaIds = new Dictionary<string, string>();
            if (srcProc.m_cmtParagraphs != null)
            {
                if (m_cmtParagraphs == null)
                    m_cmtParagraphs = new Dictionary<string, Paragraph>();
                foreach (KeyValuePair<string,Paragraph>kvp in srcProc.m_cmtParagraphs)
                {
                    string newID = kvp.Key;
                    if (m_cmtParagraphs.ContainsKey(newID))
                    {
                        // Only clashing paragraph ids are replaced, so the map holds only the ids
                        // that changed and every other source id is kept as it is.
                        newID = CreateNewParagraphID(); // new comment ID
                        srcToNewParaIds.Add(kvp.Key, newID);
                    }
                    m_cmtParagraphs.Add(newID, (Paragraph)kvp.Value.CloneNode(true));
                }
            }

            // This pass only reserves new ids for CommentEx keys that clash with this document's
            // entries and were not already remapped in the paragraph pass. The cloned CommentEx
            // elements are added later, once the comments have been handled.
            if (srcProc.m_commentExs != null)
            {
                if (m_commentExs == null)
                    m_commentExs = new Dictionary<string, CommentEx>();
                foreach (KeyValuePair<string, CommentEx> kvp in srcProc.m_commentExs)
                {
                    string newID = kvp.Key;
                    if (!srcToNewParaIds.ContainsKey(newID) && m_commentExs.ContainsKey(newID))
                    {
                        // The replacement is checked only against this document's CommentEx keys,
                        // not against the comment paragraph ids.
                        Random random = new Random();
                        do
                        {
                            newID = random.Next().ToString("X");
                        } while (m_commentExs.ContainsKey(newID));
                        srcToNewParaIds.Add(kvp.Key, newID);
                    }
                }
            }

            if (srcProc.m_comments != null)
            {
                if (m_comments == null)
                    m_comments = new Dictionary<string, Comment>();
                foreach (KeyValuePair<string, Comment> kvp in srcProc.m_comments)
                {
                    string cmtId = kvp.Key;
                    // On a clash the source comment's own Id is changed before it is cloned, so
                    // the clone carries the new id. CommentMap lets callers retarget the comment's
                    // range and reference markers, for example from source "2" to a new "7".
                    if (m_comments.ContainsKey(cmtId))
                    {
                        cmtId = CreateNewCommentID(); // new comment ID
                        mergeMaps.CommentMap.Add(kvp.Key, cmtId);
                        kvp.Value.Id = cmtId;
                    }
                    Comment cmt = (Comment)kvp.Value.CloneNode(true);
                    IEnumerable<Paragraph> paras = cmt.Descendants<Paragraph>();
                    // Carries the paragraph remapping into the cloned comment's paragraphs, so
                    // they match the keys in the paragraph dictionary.
                    foreach (Paragraph para in paras)
                    {
                        if (para.ParagraphId != null)
                        {
                            if (srcToNewParaIds.ContainsKey(para.ParagraphId))
                                para.ParagraphId.Value = srcToNewParaIds[para.ParagraphId];
                        }
                    }
                    m_comments.Add(cmtId, cmt);
                }
            }

            // Clones each source CommentEx and remaps both its own paraId and its paraIdParent,
            // which links a reply to the comment it answers. A paraId already present in this
            // document makes Add throw.
            if (srcProc.m_commentExs != null)
            {
                foreach (KeyValuePair<string, CommentEx> kvp in srcProc.m_commentExs)
                {
                    CommentEx cmtEx = (CommentEx)kvp.Value.CloneNode(true);
                    if (cmtEx.ParaId != null)
                    {
                        if (srcToNewParaIds.ContainsKey(cmtEx.ParaId.Value))
                            cmtEx.ParaId.Value = srcToNewParaIds[cmtEx.ParaId.Value];
                    }
                    if (cmtEx.ParaIdParent != null)
                    {
                        if (srcToNewParaIds.ContainsKey(cmtEx.ParaIdParent))
                            cmtEx.ParaIdParent.Value = srcToNewParaIds[cmtEx.ParaIdParent];
                    }
                    m_commentExs.Add(cmtEx.ParaId, cmtEx);
                }
            }

            // Authors are merged by name, and an entry already in this document wins over the
            // source's.
            if (srcProc.m_persons != null)
            {
                if (m_persons == null)
                    m_persons = new Dictionary<string, Person>();
                foreach (KeyValuePair<string, Person> kvp in srcProc.m_persons)
                {
                    if (m_persons.ContainsKey(kvp.Key) == false)
                        m_persons.Add(kvp.Key, (Person)kvp.Value.CloneNode(true));
                }
            }

        }

        /// <summary>
        /// Returns the document's comments part, creating the part and an empty Comments root if
        /// either is missing, so callers can always append to it.
        /// </summary>
        private WordprocessingCommentsPart GetValidCommentsPart(MainDocumentPart docPart)
        {
            WordprocessingCommentsPart commentsPart = docPart.WordprocessingCommentsPart;
            if (commentsPart == null)
                commentsPart = m_doc.MainDocumentPart.AddNewPart<WordprocessingCommentsPart>();
            if (commentsPart.Comments == null)
                commentsPart.Comments = new Comments();
            return commentsPart;
        }


        /// <summary>
        /// Same as GetValidCommentsPart, for the extended comments part and its CommentsEx root.
        /// </summary>
        private WordprocessingCommentsExPart GetValidCommentsExPart(MainDocumentPart docPart)
        {
            WordprocessingCommentsExPart commentsExPart = docPart.WordprocessingCommentsExPart;
            if (commentsExPart == null)
            {
                commentsExPart = m_doc.MainDocumentPart.AddNewPart<WordprocessingCommentsExPart>();
            }
            if (commentsExPart.CommentsEx == null)
                commentsExPart.CommentsEx = new CommentsEx();
            return commentsExPart;
        }



        /// <summary>
        /// Appends every detached element back into its part, in the order the dictionaries
        /// enumerate them, creating parts and roots as needed. It then nulls each dictionary, which
        /// lets a later LoadComments read the parts again. The comment paragraph dictionary is not
        /// cleared.
        /// </summary>
        private void ReplaceComments()
        {
            if (m_comments != null)
            {
                WordprocessingCommentsPart commentsPart = GetValidCommentsPart(m_doc.MainDocumentPart);

                Comments comments = commentsPart.Comments;
                foreach (KeyValuePair<string, Comment> kvp in m_comments)
                {
                    comments.AppendChild<Comment>(kvp.Value);
                }
                m_comments = null;
            }

            if (m_commentExs != null)
            {
                WordprocessingCommentsExPart commentsExPart = GetValidCommentsExPart(m_doc.MainDocumentPart);

                CommentsEx cmtExs = commentsExPart.CommentsEx;
                foreach (KeyValuePair<string, CommentEx> kvp in m_commentExs)
                {
                    cmtExs.AppendChild<CommentEx>(kvp.Value);
                }
                m_commentExs = null;
            }

            if (m_persons != null)
            {
                WordprocessingPeoplePart peoplePart = m_doc.MainDocumentPart.WordprocessingPeoplePart;
                if (peoplePart == null)
                    peoplePart = m_doc.MainDocumentPart.AddNewPart<WordprocessingPeoplePart>();
                if (peoplePart.People == null)
                    peoplePart.People = new People();
                People people = peoplePart.People;
                foreach (KeyValuePair<string, Person> kvp in m_persons)
                {
                    people.AppendChild<Person>(kvp.Value);
                }
                m_persons = null;
            }
        }


        /// <summary>
        /// Makes a deep copy of a comment with a fresh comment id and fresh ids for its direct
        /// child paragraphs. Each old-to-new paragraph id goes into paraIDMap. A matching CommentEx
        /// is cloned into newCmtExs, keyed by the old id, and left for the caller to finish and
        /// register.
        /// </summary>
        private string ReplicateComment(Comment comment, Dictionary<string, string> paraIDMap, Dictionary<string, CommentEx> newCmtExs)
        {
            Comment newCmt = (Comment)comment.CloneNode(true);
            foreach (Paragraph para in newCmt.Elements<Paragraph>())
            {
                if (para.ParagraphId != null)
                {
                    string paraID = CreateNewParagraphID();
                    m_cmtParagraphs.Add(paraID, para); // important to do this because the new comment will use the same paraID
                    string strOldParaId = para.ParagraphId.Value;
                    paraIDMap.Add(strOldParaId, paraID);
                    para.ParagraphId.Value = paraID;

                    CommentEx oldCmtEx;
                    // Paragraphs without extended data still get new ids, and only the CommentEx
                    // clone is skipped.
                    if (m_commentExs == null || !m_commentExs.TryGetValue(strOldParaId, out oldCmtEx))
                        continue;
                    CommentEx newCmtEx = (CommentEx)oldCmtEx.CloneNode(true);
                    newCmtEx.ParaId.Value = paraID;
                    newCmtExs.Add(strOldParaId, newCmtEx);
                }
            }

            string cmtId = CreateNewCommentID();
            newCmt.Id.Value = cmtId; // important to do this because the new comment will use the same cmtId
            m_comments.Add(cmtId, newCmt);
            return cmtId;
        }

        // The w:id of a CommentReference, CommentRangeStart or CommentRangeEnd.
        private static string GetCmtID(OpenXmlElement node)
        {
            return node.GetAttribute("id", node.NamespaceUri).Value;
        }

        private static void SetCmtID(OpenXmlElement node, string cmtId)
        {
            node.SetAttribute(new OpenXmlAttribute(node.Prefix, "id", node.NamespaceUri, cmtId));
        }

        /// <summary>
        /// Gives a copied subtree its own comments: each distinct comment that the subtree's range
        /// starts, range ends or references point to is copied once. Every marker of that comment
        /// is then pointed at the copy. For example, a start, an end and a reference all with id
        /// "4" get "4" copied as, say, "9", and all three are set to "9".
        /// </summary>
        private void ReplicateTreeComments(OpenXmlElement root)
        {
            if (m_comments == null) return;
            Dictionary<string, string> oldAndNewCmtIds = new Dictionary<string, string>();
            Dictionary<string, string> paraIDMap = new Dictionary<string, string>();
            Dictionary<string, CommentEx> newCmtExs = new Dictionary<string, CommentEx>();
            var items = from item in root.Descendants()
                        where (item is CommentReference) || (item is CommentRangeStart) || (item is CommentRangeEnd)
                        select item;
            foreach (OpenXmlElement i in items)
            {
                string strCmtId = GetCmtID(i);
                if (!oldAndNewCmtIds.ContainsKey(strCmtId))
                {
                    // A marker whose id is not in the comment dictionary makes the indexer throw
                    // KeyNotFoundException.
                    Comment currentCcmt = m_comments[strCmtId];
                    string newCmtId = ReplicateComment(currentCcmt, paraIDMap, newCmtExs);
                    oldAndNewCmtIds.Add(strCmtId, newCmtId);
                    SetCmtID(i, newCmtId);
                }
                else
                {
                    SetCmtID(i, oldAndNewCmtIds[strCmtId]);
                }
            }
            // Parent links are fixed only after every comment in the subtree has been copied,
            // because a reply can come before its parent in document order. If the parent was
            // copied too, the reply points to the parent's copy; otherwise the link is cleared and
            // the copy stands as a top-level comment.
            foreach (KeyValuePair<string, CommentEx> kvp in newCmtExs)
            {
                CommentEx newCmtEx = kvp.Value;
                if (newCmtEx.ParaIdParent != null)
                {
                    string par = newCmtEx.ParaIdParent.Value;
                    if (paraIDMap.ContainsKey(par))
                        newCmtEx.ParaIdParent.Value = paraIDMap[par];
                    else
                        newCmtEx.ParaIdParent = null;
                }
                // Entries exist here only when ReplicateComment found a non-null CommentEx
                // dictionary, so the Add target is never null at this point.
                m_commentExs.Add(newCmtEx.ParaId, newCmtEx);
            }
        }

        /// <summary>
        /// Merges the source document's list numbering into this processor's dictionaries and
        /// returns early if the source has no numbering part or root. Abstract definitions that
        /// match an existing one by name or nsid are reused, and all others are cloned with new
        /// ids. Numbering instances and picture bullets are always cloned with new ids, and bullet
        /// images are copied across. All cross references are then rewritten to the new ids.
        /// </summary>
        private void MergeNumbering(DocxFormProc srcProc, Dictionary<string, StyleMerge> stylesToMerge, Dictionary<string, StyleMerge> stylesWithEffectsToMerge, MergeMaps mergeMaps)
        {

            WordprocessingDocument doc = srcProc.m_doc;
            NumberingDefinitionsPart numberingPart = doc.MainDocumentPart.NumberingDefinitionsPart;
            if (numberingPart == null)
                return;
            Numbering numbering = numberingPart.Numbering;
            if (numbering == null)
                return;
            NumberingDefinitionsPart mergerNumPart = m_doc.MainDocumentPart.NumberingDefinitionsPart;
            if (mergerNumPart == null)
            {
                // When this document has no numbering part, one is created with a relationship id
                // derived from the source's. Its root is a shallow clone, so it has the source's
                // attributes but no children.
                string relId = srcProc.m_doc.MainDocumentPart.GetIdOfPart(numberingPart);
                string newRelId = CreateNewChildPartRelId(m_doc.MainDocumentPart, relId);
                mergerNumPart = m_doc.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>(newRelId);
                mergerNumPart.Numbering = numberingPart.Numbering.CloneNode(false) as Numbering;
            }

            Dictionary<int, AbstractNumMergeInfo> aNumDict = new Dictionary<int, AbstractNumMergeInfo>();
            foreach (KeyValuePair<int, AbstractNum> kvp in srcProc.m_abstractNumIdDict)
            {
                AbstractNum srcAnum = kvp.Value;
                int iNewNum;
                AbstractNum newAnum;
                // The && operators bind tighter than ||, so either a non-null name found in the
                // name index or a non-null nsid found in the nsid index means reuse, and iNewNum
                // then holds the existing definition's id.
                if (srcAnum.AbstractNumDefinitionName != null && m_abstractNumNameDict.TryGetValue(srcAnum.AbstractNumDefinitionName.Val.Value, out iNewNum) ||
                    srcAnum.Nsid != null && m_abstractNumNsidDict.TryGetValue(srcAnum.Nsid.Val.Value, out iNewNum))
                {
                    // A null AbstractNum marks the definition as reused, and the later pass over
                    // abstract definitions skips it.
                    newAnum = null;
                }
                else
                {
                    newAnum = srcAnum.CloneNode(true) as AbstractNum;
                    iNewNum = GetNewAbstractNumId(srcAnum.AbstractNumberId.Value);
                    newAnum.AbstractNumberId.Value = iNewNum;
                    if (srcAnum.AbstractNumDefinitionName != null)
                    {
                        string strName = srcAnum.AbstractNumDefinitionName.Val.Value;
                        // Empty names are not indexed, so they can never cause a match by name.
                        if (strName != "")
                            m_abstractNumNameDict.Add(strName, iNewNum);
                    }
                    if (srcAnum.Nsid != null)
                        m_abstractNumNsidDict.Add(srcAnum.Nsid.Val.Value, iNewNum);
                    m_abstractNumIdDict.Add(iNewNum, newAnum);
                }
                AbstractNumMergeInfo absInfo = new AbstractNumMergeInfo(newAnum);
                absInfo.NewId = iNewNum;
                absInfo.OldId = srcAnum.AbstractNumberId.Value;
                aNumDict.Add(srcAnum.AbstractNumberId.Value, absInfo);
            }

            Dictionary<int, NumMergeInfo> numDict = new Dictionary<int, NumMergeInfo>();
            // NumMap is given the dictionary before it is filled, so callers see the full map of
            // source numId to NumMergeInfo.
            mergeMaps.NumMap = numDict;
            foreach (KeyValuePair<int, NumberingInstance> numKvp in srcProc.m_numIdDict)
            {
                NumberingInstance srcNum = numKvp.Value;
                NumberingInstance newNum = srcNum.CloneNode(true) as NumberingInstance;
                NumMergeInfo numInfo = new NumMergeInfo(newNum);
                numInfo.NewId = GetNewNumId(srcNum.NumberID.Value);
                numInfo.OldId = srcNum.NumberID.Value;
                newNum.NumberID.Value = numInfo.NewId;
                numDict.Add(srcNum.NumberID.Value, numInfo);
                m_numIdDict.Add(numInfo.NewId, numInfo.NumberingInstance);
            }
            Dictionary<int, BulletMergeInfo> bulletInfoDict = new Dictionary<int, BulletMergeInfo>();
            foreach (KeyValuePair<int, NumberingPictureBullet> bulletKvp in srcProc.m_bulletIdDict)
            {
                NumberingPictureBullet srcBullet = bulletKvp.Value;
                NumberingPictureBullet newBullet = srcBullet.CloneNode(true) as NumberingPictureBullet;
                BulletMergeInfo bulletInfo = new BulletMergeInfo(newBullet);
                bulletInfo.NewId = GetNewBulletId(srcBullet.NumberingPictureBulletId.Value);
                bulletInfo.OldId = srcBullet.NumberingPictureBulletId.Value;
                bulletInfo.NumberingPictureBullet.NumberingPictureBulletId.Value = bulletInfo.NewId;
                bulletInfoDict.Add(bulletInfo.OldId, bulletInfo);
                m_bulletIdDict.Add(bulletInfo.NewId, bulletInfo.NumberingPictureBullet);
            }
            // copy images
            Dictionary<string, string> relIdDict = new Dictionary<string, string>();
            // Only parts whose exact type is ImagePart are copied: the bytes are streamed into a
            // new image part under the target numbering part, and the old relationship id is
            // mapped to the new one.
            foreach (IdPartPair pair in numberingPart.Parts)
            {
                if (pair.OpenXmlPart.GetType() == typeof(ImagePart))
                {
                    ImagePart srcPart = pair.OpenXmlPart as ImagePart;
                    string strOldRelId = pair.RelationshipId;
                    string strNewRelId = CreateNewNumberingPartRelId(mergerNumPart, strOldRelId);
                    ImagePart newPart = mergerNumPart.AddImagePart(srcPart.ContentType, strNewRelId);
                    using (System.IO.Stream stream = srcPart.GetStream())
                        newPart.FeedData(stream);
                    relIdDict.Add(strOldRelId, strNewRelId);
                }
            }
            // process mappings for pictures
            foreach (KeyValuePair<int, BulletMergeInfo> kvpBullet in bulletInfoDict)
            {
                BulletMergeInfo nbullet = kvpBullet.Value;
                OpenXmlElement pictNode;
                // Walks every node of each cloned bullet and points any VML image data at the
                // copied image's relationship id. Ids with no mapping are left unchanged.
                if (DocxFormProc.FindFirstLeaf(nbullet.NumberingPictureBullet, out pictNode))
                {
                    do
                    {
                        if (pictNode.GetType() == typeof(DocumentFormat.OpenXml.Vml.ImageData))
                        {
                            DocumentFormat.OpenXml.Vml.ImageData imgData = pictNode as DocumentFormat.OpenXml.Vml.ImageData;

                            string strOldId = imgData.RelationshipId.Value;
                            string strNewId;
                            if (relIdDict.TryGetValue(strOldId, out strNewId))
                            {
                                imgData.RelationshipId.Value = strNewId;
                            }
                        }

                    } while (FindDepthFirstNextNode(ref pictNode));
                 }
            }

            // process mappings for lists
            foreach (KeyValuePair<int, NumMergeInfo> kvpNumInfo in numDict)
            {
                NumMergeInfo nInfo = kvpNumInfo.Value;
                NumberingInstance num = nInfo.NumberingInstance;
                AbstractNumMergeInfo absInfo;
                // Cloned instances are pointed at their abstract definition's new id. For a reused
                // definition this is the existing definition's id.
                if (aNumDict.TryGetValue(num.AbstractNumId.Val.Value, out absInfo))
                    num.AbstractNumId.Val.Value = absInfo.NewId;
                
            }

            // process mappings for abstractnums
            foreach (KeyValuePair<int, AbstractNumMergeInfo> kvpNumInfo in aNumDict)
            {
                AbstractNum anum = kvpNumInfo.Value.AbstractNum;
                // Only newly cloned definitions are changed, and only their direct Level
                // children's picture bullet ids are remapped.
                if (anum != null)
                {  
                    for (OpenXmlElement i = anum.FirstChild; i != null; i = i.NextSibling())
                    {
                        if (i.GetType() == typeof(Level))
                        {
                            Level level = i as Level;
                            if (level.LevelPictureBulletId != null)
                            {
                                BulletMergeInfo bulletInfo;
                                if (bulletInfoDict.TryGetValue(level.LevelPictureBulletId.Val.Value, out bulletInfo))
                                    level.LevelPictureBulletId.Val.Value = bulletInfo.NewId;
                            }
                        }
                    }
                }
            }
            // Styles being merged can carry numIds too, so they get the same remapping as the
            // document's numbering.
            if (stylesToMerge != null)
            {
                UpdateNumIdsInStyles(stylesToMerge, numDict);
            }
            if (stylesWithEffectsToMerge != null)
            {
                UpdateNumIdsInStyles(stylesWithEffectsToMerge, numDict);
            }
        }

        /// <summary>
        /// Walks every node of each style to be merged and rewrites any numId that was renumbered
        /// in the merge. For example, if source numId 3 became 7, a style's numId 3 becomes 7. Null
        /// entries and entries without a style are skipped, and ids that did not change are left as
        /// they are.
        /// </summary>
        private void UpdateNumIdsInStyles(Dictionary<string, StyleMerge> stylesToMerge, Dictionary<int, NumMergeInfo> numDict)
        {
            foreach (KeyValuePair<string, StyleMerge> kvp in stylesToMerge)
            {
                StyleMerge merge = kvp.Value;
                if (merge == null)
                    continue;
                Style style = merge.Style;
                if (style == null)
                    continue;

                OpenXmlElement numNode;
                if (DocxFormProc.FindFirstLeaf(style, out numNode))
                {
                    do
                    {
                        if (numNode.GetType() == typeof(DocumentFormat.OpenXml.Wordprocessing.NumberingId))
                        {
                            NumberingId numIdNode = numNode as DocumentFormat.OpenXml.Wordprocessing.NumberingId;
                            int numId = numIdNode.Val.Value;
                            NumMergeInfo numInfo;
                            if (numDict.TryGetValue(numId, out numInfo) && (numInfo.NewId != numInfo.OldId))
                            {
                                numIdNode.Val.Value = numInfo.NewId;
                            }
                        }
                    } while (FindDepthFirstNextNode(ref numNode));
                }


            }
        }

    }
}
