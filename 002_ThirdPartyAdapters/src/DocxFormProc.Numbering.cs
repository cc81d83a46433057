/*
 * Merge helpers for combining Word documents into this one, covering numbering lists and custom
 * XML parts. ExtractNumberingLists creates the dictionaries that the other numbering methods read.
 * It fills them from the destination numbering part, keyed by id, with extra nsid and name lookups
 * for abstract numbers, and then removes every child from that part. GetNewAbstractNumId,
 * GetNewNumId and GetNewBulletId probe those dictionaries for free ids. UpdateNumIdRefs rewrites
 * numbering references in a source body from a NumMergeInfo map. ReplaceNumberingLists writes the
 * dictionary contents back into the part and empties them. MergeCustomXml adds custom XML parts
 * missing from the destination, matching them by data-store item id, and merges bibliography parts
 * source by source using each source's GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using M = DocumentFormat.OpenXml.Math;

using cdp = DocumentFormat.OpenXml.CustomXmlDataProperties;
using p = DocumentFormat.OpenXml.Packaging;
using Bib = DocumentFormat.OpenXml.Bibliography;

namespace MeldeRa
{
	public partial class DocxFormProc : DocxBaseFormProc, INotesBroker
	{
		/// <summary>
		/// Pairs a relationship id with a FontPart and collects FontRelationshipType values for it;
		/// the id can be reassigned later but the part cannot.
		/// </summary>
		private class FontRelInfo
		{
			private string m_id;
			private FontPart m_part;
			private List<FontRelationshipType> m_rels;

			public FontRelInfo(string id, FontPart part)
			{
				m_id = id;
				m_part = part;
				m_rels = new List<FontRelationshipType>();
			}
			public string Id
			{
				get { return m_id; }
				set { m_id = value; }
			}
			public FontPart Part
			{
				get { return m_part; }
			}

			public List<FontRelationshipType> Rels
			{
				get { return m_rels; }
			}
			public void AddRel(FontRelationshipType rel)
			{
				m_rels.Add(rel);
			}
		}

		/// <summary>
		/// Six slots: 0 to 2 are the default, first and even headers, and 3 to 5 are the matching
		/// footers. Start, StartHdr and DefaultHdr all equal 0, and Count (6) sizes the arrays.
		/// </summary>
		internal enum HdrFtrIndexes
		{
			Start = 0,
			StartHdr = 0,
			DefaultHdr = StartHdr,
			FirstHdr = StartHdr + 1,
			EvenHdr = StartHdr + 2,
			LastHdr = EvenHdr,
			StartFtr = StartHdr + 3,
			DefaultFtr = StartFtr,
			FirstFtr = StartFtr + 1,
			EvenFtr = StartFtr + 2,
			LastFtr = EvenFtr,
			Count = StartFtr + 3
		};

		internal class HdrFtrInfo
		{
			/// <summary>
			/// Indexed by HdrFtrIndexes; a null slot means that header or footer has not been
			/// assigned yet.
			/// </summary>
			internal HeaderFooterReferenceType[] hdrFtrRefs;
			internal TitlePage titlePage;

			// Constructor
			internal HdrFtrInfo()
			{
				hdrFtrRefs = new HeaderFooterReferenceType[(int)HdrFtrIndexes.Count];
				titlePage = null;
			}
			// Member functions
			// Have all headers and footers been assigned?
			internal bool AllHdrFtrRefsAssigned()
			{
				// Returns false at the first null slot, so the result is true only when all six
				// slots are filled.
				for (int i = 0; i < (int)HdrFtrIndexes.Count; ++i)
				{
					if (hdrFtrRefs[i] == null)
						return false;
				}
				return true;
			}
		}

		public enum FileType { WordprocessingML, Rtf, Doc, Txt, Unknown };

		/// <summary>
		/// The values are separate bits, so options combine with |; All (0x7) is KeepHeader,
		/// KeepFooter and ExtractImage together.
		/// </summary>
		[Flags]
		public enum InsertOptions { None = 0x0, KeepHeader = 0x1, KeepFooter = 0x2, ExtractImage = 0x4, All = 0x7 };

		/// <summary>
		/// Old-to-new lookup tables for numbering instances, styles, comments, footnotes, endnotes
		/// and bookmarks, each starting empty.
		/// </summary>
		private class MergeMaps
		{
			private Dictionary<int, NumMergeInfo> m_numMap;
			private Dictionary<string, StyleMerge> m_styleMap;
			private Dictionary<string, string> m_cmtMap;
			private Dictionary<long, long> m_footnoteMap;
			private Dictionary<long, long> m_endnoteMap;
			private Dictionary<string, string> m_bookmarkMap;

			internal MergeMaps()
			{
				m_numMap = new Dictionary<int, NumMergeInfo>();
				m_styleMap = new Dictionary<string, StyleMerge>();
				m_cmtMap = new Dictionary<string, string>();
				m_footnoteMap = new Dictionary<long, long>();
				m_endnoteMap = new Dictionary<long, long>();
				m_bookmarkMap = new Dictionary<string, string>();
			}

			internal Dictionary<int, NumMergeInfo> NumMap
			{
				get { return m_numMap; }
				set { m_numMap = value; }
			}
			internal Dictionary<string, string> CommentMap
			{
				get { return m_cmtMap; }
				set { m_cmtMap = value; }
			}
			internal Dictionary<long, long> FootnoteMap
			{
				get { return m_footnoteMap; }
				set { m_footnoteMap = value; }
			}
			internal Dictionary<long, long> EndnoteMap
			{
				get { return m_endnoteMap; }
				set { m_endnoteMap = value; }
			}
			internal Dictionary<string, string> BookmarkMap
			{
				get { return m_bookmarkMap; }
				set { m_bookmarkMap = value; }
			}
		}

		/// <summary>
		/// Pairs the id a style will carry after merging with the Style element itself; only the id
		/// can be changed.
		/// </summary>
		private class StyleMerge
		{
			string m_sNewId;
			Style m_style;

			internal StyleMerge(string sNewId, Style style)
			{
				m_sNewId = sNewId;
				m_style = style;
			}

			internal string NewId
			{
				get { return m_sNewId; }
				set { m_sNewId = value; }
			}

			internal Style Style
			{
				get { return m_style; }
			}
		}

		/// <summary>
		/// Both strings are set to empty when cleared, and IsClear reports true only while both are
		/// still empty.
		/// </summary>
		private class BkmkInfo
		{
			private string m_name;
			private string m_id;

			public BkmkInfo()
			{
				Clear();
			}

			public void Clear()
			{
				m_id = "";
				m_name = "";
			}

			public bool IsClear()
			{
				return m_id == "" && m_name == "";
			}

			public string Name
			{
				get { return m_name; }
				set { m_name = value; }
			}

			public string Id
			{
				get { return m_id; }
				set { m_id = value; }
			}
		}

		/// <summary>
		/// OldId stays 0 until a caller sets it; the subclasses set NewId in their constructors.
		/// </summary>
		private class BaseMergeInfo
		{
			protected int m_nOldId;
			protected int m_nNewId;

			internal int NewId
			{
				get { return m_nNewId; }
				set { m_nNewId = value; }
			}

			internal int OldId
			{
				get { return m_nOldId; }
				set { m_nOldId = value; }
			}
		}

		private class AbstractNumMergeInfo : BaseMergeInfo
		{
			private AbstractNum m_abstractNum;

			/// <summary>
			/// NewId starts as the element's own AbstractNumberId, or 0 for a null element.
			/// </summary>
			internal AbstractNumMergeInfo(AbstractNum abstractNum)
			{
				m_abstractNum = abstractNum;
				if (m_abstractNum != null)
					m_nNewId = abstractNum.AbstractNumberId.Value;
				else
					m_nNewId = 0;
			}

			internal AbstractNum AbstractNum
			{
				get { return m_abstractNum; }
			}
		}

		private class NumMergeInfo : BaseMergeInfo
		{
			private NumberingInstance m_num;

			/// <summary>
			/// NewId starts as the element's own NumberID, or 0 for a null element.
			/// </summary>
			internal NumMergeInfo(NumberingInstance num)
			{
				m_num = num;
				if (m_num != null)
					m_nNewId = num.NumberID.Value;
				else
					m_nNewId = 0;
			}

			internal NumberingInstance NumberingInstance
			{
				get { return m_num; }
			}
		}

		private class BulletMergeInfo: BaseMergeInfo
		{
			private NumberingPictureBullet m_bullet;

			/// <summary>
			/// Unlike the other merge infos, NewId is not taken from the element and stays 0 until
			/// it is set.
			/// </summary>
			internal BulletMergeInfo(NumberingPictureBullet bullet)
			{
				m_bullet = bullet;
			}

			internal NumberingPictureBullet NumberingPictureBullet
			{
				get { return m_bullet; }
			}
		}

		/// <summary>
		/// Only the source main document tree is walked, depth first. Each element whose exact type
		/// is NumberingId is looked up by its current value, and ids with no entry are left
		/// untouched. For example, an entry under key 3 with OldId 3 and NewId 7 turns every numId
		/// 3 into 7.
		/// </summary>
		private void UpdateNumIdRefs(Dictionary<int, NumMergeInfo> numDict, WordprocessingDocument src)
		{
			//
			// Fix up NumberingIds that refer to the source
			//
			OpenXmlElement openXmlElement;
			bool found = FindFirstLeaf(src.MainDocumentPart.Document, out openXmlElement);

			while (found)
			{
				if (openXmlElement.GetType() == typeof(NumberingId))
				{
					NumberingId num = openXmlElement as NumberingId;

					NumMergeInfo numMergeInfo;
					if (numDict.TryGetValue(num.Val.Value, out numMergeInfo))
					{
						// Identical ids are not rewritten.
						if (numMergeInfo.NewId != numMergeInfo.OldId)
							num.Val.Value = numMergeInfo.NewId;
					}
				}
				found = FindDepthFirstNextNode(ref openXmlElement);
			}
		}

		/// <summary>
		/// Numbering-part relationship ids come from the shared child-part id helper.
		/// </summary>
		private string CreateNewNumberingPartRelId(NumberingDefinitionsPart dstNumberingPart, string sSuggestedId)
		{
			return CreateNewChildPartRelId(dstNumberingPart, sSuggestedId);
		}

		/// <summary>
		/// The dictionaries are recreated on every call, so earlier contents are lost even when the
		/// document has no numbering part.
		/// </summary>
		private void ExtractNumberingLists()
		{
			m_abstractNumIdDict = new Dictionary<int, AbstractNum>();
			m_abstractNumNsidDict = new Dictionary<string, int>();
			m_abstractNumNameDict = new Dictionary<string, int>();

			m_numIdDict = new Dictionary<int, NumberingInstance>();

			m_bulletIdDict = new Dictionary<int, NumberingPictureBullet>();


			NumberingDefinitionsPart dstNumberingPart = m_doc.MainDocumentPart.NumberingDefinitionsPart;


			// Without a numbering part or Numbering root, the method returns leaving the
			// dictionaries empty.
			if (dstNumberingPart == null)
				return;

			Numbering numbering = dstNumberingPart.Numbering;

			if (numbering == null)
				return;


			for (var element = numbering.FirstChild; element != null; element = element.NextSibling())
			{
				if (element is AbstractNum)
				{
					//
					// AbstractNum
					//
					AbstractNum abstractNum = element as AbstractNum;

					m_abstractNumIdDict.Add((int)abstractNum.AbstractNumberId, abstractNum);
					// When several abstract numbers share an nsid, the first one in document order
					// keeps the entry.
					if (abstractNum.Nsid != null && !m_abstractNumNsidDict.ContainsKey(abstractNum.Nsid.Val.Value))
						m_abstractNumNsidDict.Add(abstractNum.Nsid.Val.Value, (int)abstractNum.AbstractNumberId);

					if (abstractNum.AbstractNumDefinitionName != null)
					{
						string sName = abstractNum.AbstractNumDefinitionName.Val.Value;
						// As with nsids, the first abstract number carrying a given name wins.
						if (!m_abstractNumNameDict.ContainsKey(sName))
						{
							m_abstractNumNameDict.Add(sName, abstractNum.AbstractNumberId.Value);
						}
					}
				}

				else if (element.GetType() == typeof(NumberingInstance))
				{
					//
					// Num
					//
					NumberingInstance num = element as NumberingInstance;
					m_numIdDict.Add(num.NumberID.Value, num);
				}

				else if (element.GetType() == typeof(NumberingPictureBullet))
				{
					//
					// NumberingPictureBullet
					//
					NumberingPictureBullet bullet = element as NumberingPictureBullet;
					m_bulletIdDict.Add(bullet.NumberingPictureBulletId.Value, bullet);
				}
			}

			//
			// Remove the lists from the dest numbering part
			//
			numbering.RemoveAllChildren();
		}

		/// <summary>
		/// Appends the collected bullets, abstract numbers and instances to the numbering part,
		/// which ExtractNumberingLists left empty. When all three dictionaries are empty it returns
		/// at once and leaves the part as it is.
		/// </summary>
		private void ReplaceNumberingLists()
		{
			// Any custom numbering lists?
			if (m_numIdDict.Count == 0 && m_abstractNumIdDict.Count == 0 && m_bulletIdDict.Count == 0)
				return;

			NumberingDefinitionsPart dstNumberingPart = m_doc.MainDocumentPart.NumberingDefinitionsPart;

			// A document with no numbering part gets a new one with an empty Numbering root before
			// anything is appended.
			if (dstNumberingPart == null)
			{
				dstNumberingPart = m_doc.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>();
				dstNumberingPart.Numbering = new Numbering();
			}

			Numbering numbering = dstNumberingPart.Numbering;

			if (numbering == null)
				dstNumberingPart.Numbering = numbering = new Numbering();

			//
			// Bullets must go first
			//

			// Bullets
			foreach (KeyValuePair<int, NumberingPictureBullet> kvp in m_bulletIdDict)
			{
				// The WordprocessingML schema orders numbering children as picture bullets, then
				// abstractNum, then num, so the three loops follow that order.
				NumberingPictureBullet bullet = kvp.Value;
				// Elements taken out by RemoveAllChildren in ExtractNumberingLists have no parent,
				// so the same objects can be appended again.
				numbering.AppendChild<NumberingPictureBullet>(bullet);
			}

			// AbstractNum
			foreach (KeyValuePair<int, AbstractNum> kvp in m_abstractNumIdDict)
			{
				// Null dictionary entries are skipped, both here and in the num loop.
				AbstractNum abstractNum = kvp.Value;
				if (abstractNum != null)
				{
					numbering.AppendChild<AbstractNum>(abstractNum);
				}
			}

			// Num
			foreach (KeyValuePair<int, NumberingInstance> kvp in m_numIdDict)
			{
				NumberingInstance num = kvp.Value;
				if (num != null)
				{
					numbering.AppendChild<NumberingInstance>(num);
				}
			}

			// Save the updated document part
			m_file.AddPartToSave(dstNumberingPart);

			// Clear all the numbering lists
			m_numIdDict.Clear();
			// Because the dictionaries are emptied, a second call appends nothing until
			// ExtractNumberingLists runs again.
			m_abstractNumIdDict.Clear();
			m_bulletIdDict.Clear();
		}

		/// <summary>
		/// Linear probe upward from the suggested id. For example, with ids {1, 2, 3} taken and 2
		/// suggested, it returns 4. The id is not reserved, so calling twice before adding to the
		/// dictionary returns the same value. GetNewNumId and GetNewBulletId work the same way on
		/// their own dictionaries.
		/// </summary>
		private int GetNewAbstractNumId(int nSuggestedId)
		{
			int nNewAbstractNumId = nSuggestedId;

			while (m_abstractNumIdDict.ContainsKey(nNewAbstractNumId))
				nNewAbstractNumId++;

			return nNewAbstractNumId;
		}

		private int GetNewNumId(int nSuggestedId)
		{
			int nNewNumId = nSuggestedId;

			while (m_numIdDict.ContainsKey(nNewNumId))
				nNewNumId++;

			return nNewNumId;
		}

		private int GetNewBulletId(int nSuggestedId)
		{
			int nNewBulletId = nSuggestedId;

			while (m_bulletIdDict.ContainsKey(nNewBulletId))
				nNewBulletId++;

			return nNewBulletId;
		}

		/// <summary>
		/// Adds each source custom XML part whose item id is not yet in the destination, and merges
		/// bibliography parts instead of copying them.
		/// </summary>
		private void MergeCustomXml(MainDocumentPart docPart)
		{
			if (docPart == null)
				return;

			// Do we have any custom xml parts?
			IEnumerable<CustomXmlPart> cxpParts = docPart.CustomXmlParts;
			if (cxpParts == null)
				return;

			//
			// Find the dest bibliography part
			//
			CustomXmlPart dstBibliographyPart = GetBibliographyPart();

			//
			// Check for bibliographies first
			//
			foreach (CustomXmlPart cxpPart in cxpParts)
			{
				// When the destination already has a bibliography, any source bibliography is
				// merged into it and is never copied as a separate part.
				if (dstBibliographyPart != null)
				{
					if (IsBibliographyPart(cxpPart))
					{
						MergeBibliographies(cxpPart, dstBibliographyPart);
						continue;
					}
				}

				// Is this part already in the target document?
				String sItemId = GetCustomXmlPartId(cxpPart);
				// A source part without an item id yields null, which matches any destination part
				// that also lacks one, and such a part is then not added.
				CustomXmlPart cxpTgt = GetCustomXmlPart(sItemId);
				if (cxpTgt == null)
				{
					//
					// Part not found so duplicate it
					//
					bool bFirstBib = false;
					// With no destination bibliography yet, the first source bibliography is added
					// whole and becomes the target for any later source bibliographies in this
					// loop.
					if (dstBibliographyPart == null)
					{
						if (IsBibliographyPart(cxpPart))
						{
							// We just added the source bibliography to the dest document so we need to remember this
							bFirstBib = true;
						}
					}

					// Get the relationship Id from the source   
					string sSrcRelId = docPart.GetIdOfPart(cxpPart);

					// Get a new relationship Id for the merge document
					string sNewRelId = CreateNewChildPartRelId(m_doc.MainDocumentPart, sSrcRelId);
					// The part is added to the destination main part under a newly made
					// relationship id, so it does not collide with the destination's existing ids.
					cxpTgt = m_doc.MainDocumentPart.AddPart<DocumentFormat.OpenXml.Packaging.CustomXmlPart>(cxpPart, sNewRelId);

					if (bFirstBib)
					{
						dstBibliographyPart = cxpTgt;
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the properties part, its DataStoreItem or its ItemId is missing.
		/// </summary>
		private String GetCustomXmlPartId(CustomXmlPart part)
		{
			CustomXmlPropertiesPart cxppTgt = part.CustomXmlPropertiesPart;
			if (cxppTgt == null)
				return null;

			if (cxppTgt.DataStoreItem == null || cxppTgt.DataStoreItem.ItemId == null)
				return null;

			return cxppTgt.DataStoreItem.ItemId.Value;
		}

		private CustomXmlPart GetCustomXmlPart(string itemId)
		{
			// Search the existing dest custom xml parts
			foreach (CustomXmlPart cxpTgtPart in m_doc.MainDocumentPart.CustomXmlParts)
			{
				String sItemId = GetCustomXmlPartId(cxpTgtPart);
				// String equality here is ordinal and case-sensitive.
				if (itemId == sItemId)
				{
					return cxpTgtPart; // Found it
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first destination custom XML part that is a bibliography, or null.
		/// </summary>
		private CustomXmlPart GetBibliographyPart()
		{
			foreach (CustomXmlPart cxpt in m_doc.MainDocumentPart.CustomXmlParts)
			{
				if (IsBibliographyPart(cxpt))
					return cxpt;
			}
			return null;
		}

		/// <summary>
		/// True when any schema reference URI equals the bibliography namespace, compared
		/// case-insensitively.
		/// </summary>
		private bool IsBibliographyPart(CustomXmlPart part)
		{
			CustomXmlPropertiesPart cxppTgt = part.CustomXmlPropertiesPart;
			if (cxppTgt == null)
				return false;
			if (cxppTgt.DataStoreItem == null || cxppTgt.DataStoreItem.SchemaReferences == null)
				return false;

			foreach (OpenXmlElement element in cxppTgt.DataStoreItem.SchemaReferences.ChildElements)
			{
				cdp.SchemaReference schemaReference = (cdp.SchemaReference)element;
				if (string.Compare(schemaReference.Uri, "http://schemas.openxmlformats.org/officeDocument/2006/bibliography", true) == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Clones of the source entries whose GUID is not found in the destination are collected
		/// first and appended after the loop. Lookups therefore see only the original destination
		/// entries, so two source entries with the same GUID are both added. Entries without a GUID
		/// count as "" and match any destination entry that also lacks one.
		/// </summary>
		private void MergeBibliographies(CustomXmlPart src, CustomXmlPart dst)
		{
			Bib.Sources siSrcSources = new Bib.Sources();
			Bib.Sources siDstSources = new Bib.Sources();

			siSrcSources.Load(src);
			siDstSources.Load(dst);

			List<Bib.Source> sourcesToCopy = new List<Bib.Source>(siSrcSources.Count());

			//
			// Add the src sources to the dst sources (skip sources that already exist in the dest)
			//
			foreach (Bib.Source source in siSrcSources)
			{
				Bib.Source dstSource = GetSource(GetSourceGuid(source), siDstSources);
				if (dstSource == null)
				{
					//
					// Not found, we need to add it
					//
					dstSource = (Bib.Source)source.CloneNode(true);
					sourcesToCopy.Add(dstSource);
				}
			}

			//
			// Add the new sources to the sources
			//
			foreach (Bib.Source source in sourcesToCopy)
			{
				siDstSources.AppendChild<DocumentFormat.OpenXml.Bibliography.Source>(source);
			}

			//
			// Save the updated dst
			//
			using (Stream stream = dst.GetStream())
			{
				// Truncating first means a shorter result leaves no old bytes at the end of the
				// stream.
				stream.SetLength(0);
				siDstSources.Save(stream);
			}
		}

		/// <summary>
		/// Linear search that returns the first entry with a matching GUID, or null.
		/// </summary>
		private Bib.Source GetSource(string guid, Bib.Sources sources)
		{
			foreach (Bib.Source source in sources)
			{
				if (GetSourceGuid(source) == guid)
					return source;
			}
			return null;
		}

		/// <summary>
		/// Returns "" when the source has no GuidString, so entries without a GUID compare equal to
		/// each other.
		/// </summary>
		private string GetSourceGuid(Bib.Source source)
		{
			if (source.GuidString == null)
				return "";
			return source.GuidString.Text;
		}
	};
}
