using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using Dw = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using Pic = DocumentFormat.OpenXml.Drawing.Pictures;
using C = DocumentFormat.OpenXml.Drawing.ChartDrawing;

namespace MeldeRa
{
		//A processor for word processing document forms
		public partial class DocxFormProc : DocxBaseFormProc, INotesBroker
		{
				#region "Methods"


				//Finds styles in a source document so they we can merge them with the current document
				private void GetStylesToMerge(WordprocessingDocument src,
																			out Dictionary<String, StyleMerge> stylesToMerge,
																			out Dictionary<String, StyleMerge> stylesWithEffectsToMerge)
				{

						//Assume that there are no styles to merge
						stylesToMerge = null;
						// Both out dictionaries are keyed by the original source style id and are
						// never null on return. The first is empty when this document has no style
						// definitions part. The second is empty when either document lacks a
						// styles-with-effects part.
						stylesWithEffectsToMerge = null;

						// A source style is copied only when no style in this document's style
						// definitions part has the same name and type. Matched source styles are
						// left out.
						StyleDefinitionsPart styleDefPart = m_doc.MainDocumentPart.StyleDefinitionsPart;

						//Keep track of style ids that we have rename
						Dictionary<string, string> styleIdMap = new Dictionary<string, string>();

						//s ee if we need to merge any styles
						if (styleDefPart != null)
						{
								Styles styles = styleDefPart.Styles;
								StyleDefinitionsPart srcStylePart;
								srcStylePart = src.MainDocumentPart.StyleDefinitionsPart;
								Styles srcStyles = srcStylePart.Styles;

								//Create a dictionary of styles in the source document
								stylesToMerge = new Dictionary<String, StyleMerge>(srcStyles.Count());

								//For each of the styles in the source document, look for equivalent styles in the target document
								for (OpenXmlElement node = srcStyles.FirstChild; node != null; node = node.NextSibling())
								{
										if (node is Style)
										{
												Style srcStyle = (Style)node;
											
												String sId = srcStyle.StyleId.Value;
												Style dstStyle = GetStyleFromDst(srcStyle.StyleName.Val.Value,
													srcStyle.Type.Value);

												// A source id that already has a rename recorded is
												// not copied again.
												if (dstStyle == null && !styleIdMap.ContainsKey(sId))
												{
														// GetUniqueDstStyleId reserves the id it returns, so
														// asking again for the same source id yields a
														// different one.
														String sNewId = GetUniqueDstStyleId(sId);

														StyleMerge sm = new StyleMerge(sNewId, (Style) node.CloneNode(true));
														stylesToMerge.Add(srcStyle.StyleId.Value, sm);
														if(sId != sNewId)
														{
																styleIdMap.Add(sId, sNewId);
														}
												}
										}
								}

								//Fix up any linked styles that include or are included in another style that won't be copied
								//If the style needs to linked but the style it is linked to doesn't exist in
								//the target doc, then unlink it
								foreach (KeyValuePair<String, StyleMerge> ssm in stylesToMerge)
								{
										Style style = ssm.Value.Style;
										LinkedStyle linkStyle = style.LinkedStyle;
										// Link targets are compared with original source ids, so
										// this must run before any reference or StyleId is
										// rewritten. A style linked to one that is not being
										// copied loses its link.
										if (linkStyle != null && !stylesToMerge.ContainsKey(linkStyle.Val.Value))
										{
												style.LinkedStyle = null;
										}
								}
						}

						//If there are no styles to merge, initialize the structure with an empty collection
						if (stylesToMerge == null)
						{
								stylesToMerge = new Dictionary<string, StyleMerge>();
						}

						StylesWithEffectsPart styleWithEffectsDefPart = m_doc.MainDocumentPart.StylesWithEffectsPart;
						StylesWithEffectsPart srcStylePartWithEffects = src.MainDocumentPart.StylesWithEffectsPart;

						//See if we need to merge any styles
						if (styleWithEffectsDefPart != null && srcStylePartWithEffects != null)
						{
								Styles styles = styleWithEffectsDefPart.Styles;
								Styles srcStyles = srcStylePartWithEffects.Styles;

								//Create a dictionary of styles in the source document
								stylesWithEffectsToMerge = new Dictionary<String, StyleMerge>(srcStyles.Count());

								//For each of the styles in the source document, look for equivalent styles in the target document
								for (OpenXmlElement node = srcStyles.FirstChild; node != null; node = node.NextSibling())
								{
										if (node is Style)
										{
												Style srcStyle = (Style)node;

												String sId = srcStyle.StyleId.Value;
												Style dstStyle = GetStyleFromDst(srcStyle.StyleName.Val.Value,
													srcStyle.Type.Value);

												if (dstStyle == null)
												{
														// Because the first pass has already reserved this
														// id, a style found in both source parts gets a
														// second id here. For example, if "Heading1" is
														// taken in this document, the first pass gives
														// "Heading1_1" and this pass gives "Heading1_2". The
														// loop below realigns them.
														String sNewId = GetUniqueDstStyleId(sId);

														StyleMerge sm = new StyleMerge(sNewId, (Style)node.CloneNode(true));
														stylesWithEffectsToMerge.Add(srcStyle.StyleId.Value, sm);
														// Only the first rename of an id is kept in the map.
														// References therefore follow the id chosen for the
														// style definitions part, which is the NewId copied
														// across below.
														if (sId != sNewId && !styleIdMap.ContainsKey(sId))
														{
																styleIdMap.Add(sId, sNewId);
														}
												}
										}
								}

								//Fix up any linked styles that include or are included in another style that won't be copied
								//If the style needs to linked but the style it is linked to doesn't exist in
								//the target doc, then unlink it
								foreach (KeyValuePair<String, StyleMerge> ssm in stylesWithEffectsToMerge)
								{
										Style style = ssm.Value.Style;
										LinkedStyle linkStyle = style.LinkedStyle;
										if (linkStyle != null && !stylesWithEffectsToMerge.ContainsKey(linkStyle.Val.Value))
										{
												style.LinkedStyle = null;
										}
								}

								//Make sure that styles that are merged to both the Style Definitions part
								//and the Styles With Effects part have the same id in both.
								foreach (KeyValuePair<String, StyleMerge> ssm in stylesToMerge)
								{
										StyleMerge sm;
										if (stylesWithEffectsToMerge.TryGetValue(ssm.Key, out sm))
										{
												sm.NewId = ssm.Value.NewId;
										}
								}

						}

						//If there are no styles to merge, initialize the structure with an empty collection
						if (stylesWithEffectsToMerge == null)
						{
								stylesWithEffectsToMerge = new Dictionary<string, StyleMerge>();
						}


					//Update all references to styles in the source document we are renaming
					foreach (KeyValuePair<string, string> kp in styleIdMap)
					{
						// References are rewritten before StyleId is changed below, while the
						// source document and the cloned styles still use the old ids.
						// UpdateStyleRefsInDoc changes the source document in place.
						String sOldId = kp.Key;
						String sNewId = kp.Value;

						//Paragraph, run and table styles
						UpdateStyleRefsInDoc(sNewId, sOldId, src);
						//Style definitions
						UpdateStyleRefsInStyles(sNewId, sOldId, stylesToMerge);
						UpdateStyleRefsInStyles(sNewId, sOldId, stylesWithEffectsToMerge);

						// This rewrites style links in this document's numbering part, not in the
						// source's.
						UpdateStyleRefsInNumbering(sNewId, sOldId);
					}


					//Update style ids of styles we've merged.
					foreach (KeyValuePair<string, StyleMerge> kp in stylesToMerge)
					{
						// StyleId is set on the clones only; the source document's own style
						// elements keep their ids.
						kp.Value.Style.StyleId = kp.Value.NewId;
					}

					//Update style ids of styles we've merged
					foreach (KeyValuePair<string, StyleMerge> kp in stylesWithEffectsToMerge)
					{
						kp.Value.Style.StyleId = kp.Value.NewId;
					}
		
				}

			/// <summary>
			/// Performs the same copy-and-unlink step as the first loop of GetStylesToMerge for one
			/// styles element, adding to the caller's dictionaries. styleIdMap receives only ids
			/// that changed.
			/// </summary>
			private void MergeStyles(Dictionary<String, StyleMerge> stylesToMerge, Styles srcStyles, Dictionary<string, string> styleIdMap)
			{
					for (OpenXmlElement node = srcStyles.FirstChild; node != null; node = node.NextSibling())
					{
							if (node is Style)
							{
									Style srcStyle = (Style)node;

									String sId = srcStyle.StyleId.Value;
									Style dstStyle = GetStyleFromDst(srcStyle.StyleName.Val.Value,
														 srcStyle.Type.Value);

									if (dstStyle == null && !styleIdMap.ContainsKey(sId))
									{
											String sNewId = GetUniqueDstStyleId(sId);

											StyleMerge sm = new StyleMerge(sNewId, (Style)node.CloneNode(true));
											stylesToMerge.Add(srcStyle.StyleId.Value, sm);
											if (sId != sNewId)
											{
													styleIdMap.Add(sId, sNewId);
											}
									}
							}
					}

					//Fix up any linked styles that include or are included in another style that won't be copied
					//If the style needs to linked but the style it is linked to doesn't exist in
					//the target doc, then unlink it
					foreach (KeyValuePair<String, StyleMerge> ssm in stylesToMerge)
					{
							Style style = ssm.Value.Style;
							LinkedStyle linkStyle = style.LinkedStyle;
							if (linkStyle != null && !stylesToMerge.ContainsKey(linkStyle.Val.Value))
							{
									style.LinkedStyle = null;
							}
					}
			}

				//Find a style in this document that matches a style in the source document
				Style GetStyleFromDst(String styleName, StyleValues type)
				{
						// Matches on style name and type, not id, and searches only the style
						// definitions part, which this method expects to exist. Each call is a
						// linear scan of this document's styles.
						StyleDefinitionsPart styleDefPart = m_doc.MainDocumentPart.StyleDefinitionsPart;
						Styles styles = styleDefPart.Styles;

						//For each of the styles in the target document, see if there isn't one already with the id
						for (OpenXmlElement node = styles.FirstChild; node != null; node = node.NextSibling())
						{
								if (node.GetType() == typeof(Style))
								{
										Style style = node as Style;

										if (style.StyleName.Val.Value == styleName && style.Type.Value == type)
										{
												return style;
										}
								}
						}

						return null;
				}

				//Find a style id in the current document suitable for merging a style from another document
				String GetUniqueDstStyleId(String suggestedId)
				{
						//Build a dictionary if we don't have one
						if (m_styleIdDict == null)
						{
								// Built once from the ids in both style parts of this document and
								// then kept. Ids handed out later are added here, so later
								// additions are known only through this method.
								m_styleIdDict = new Dictionary<string, object>();

								if(m_doc.MainDocumentPart.StyleDefinitionsPart != null)
								{
									AddStylesToStylesDict(m_doc.MainDocumentPart.StyleDefinitionsPart.Styles);
								}
								if(m_doc.MainDocumentPart.StylesWithEffectsPart != null &&
									m_doc.MainDocumentPart.StylesWithEffectsPart.Styles != null)
								{
									AddStylesToStylesDict(m_doc.MainDocumentPart.StylesWithEffectsPart.Styles);
								}
						}

						//Keep appending a character until we have a unique id
						String styleId = suggestedId;
						int cSuffix = 1;
						while (m_styleIdDict.ContainsKey(styleId))
						{
								// The counter is appended to the original suggestion each time, so
								// when "Normal" and "Normal_1" are taken the result is "Normal_2",
								// never "Normal_1_1".
								styleId = suggestedId + "_" + cSuffix.ToString();
								cSuffix++;
						}

						//Add the style id to the dictionary
						m_styleIdDict.Add(styleId, null);

						return styleId;
				}

				//Gather up all of the styles defined in a styles element
				void AddStylesToStylesDict(Styles styles)
				{
						// Null is accepted so a part without a Styles root adds nothing. An id
						// present in both parts is stored once.
						if (styles == null)
								return;

						//For each of the styles in the target document, see if there isn't one already with the id
						for (OpenXmlElement node = styles.FirstChild; node != null; node = node.NextSibling())
						{
								if (node.GetType() == typeof(Style))
								{
										Style style = node as Style;
										String sId = style.StyleId.Value;
										if (!m_styleIdDict.ContainsKey(sId))
										{
												m_styleIdDict.Add(sId, null);
										}
								}
						}
				}


				//Update the style definitions denoted in Style.LinkedStyle.Val or Style.BasedOn.Val to a new style Id
				void UpdateStyleRefsInStyles(String sNewId,
																	String sOldId,
																	Dictionary<String, StyleMerge> stylesToMerge)
				{
						//For each style that we are merging, see if any of the styles it inherits from have changed ids
						foreach (KeyValuePair<String, StyleMerge> ssm in stylesToMerge)
						{
								// Only the styles being merged are rewritten; styles already in
								// this document are not touched.
								Style style = ssm.Value.Style;

								//See if the linked style has changed
								if (style.LinkedStyle != null &&
										style.LinkedStyle.Val.Value == sOldId)
								{
										style.LinkedStyle.Val.Value = sNewId;
								}

								//See if this style is based on another style
								if (style.BasedOn != null &&
										style.BasedOn.Val.Value == sOldId)
								{
										style.BasedOn.Val.Value = sNewId;
								}

								//Update any references to the next paragraph style
								if (style.NextParagraphStyle != null &&
										style.NextParagraphStyle.Val.Value == sOldId)
								{
										style.NextParagraphStyle.Val.Value = sNewId;
								}
						}
				}


				//Update all styles in a document that have changed id to new ids
				void UpdateStyleRefsInDoc(String sNewId,
													  String sOldId,
													  WordprocessingDocument src)
				{
						// Only the source main document part is walked. Paragraph, run and table
						// style references elsewhere in the source keep their old ids.
						OpenXmlElement node;
						if (FindFirstLeaf(src.MainDocumentPart.Document, out node))
						{
								do
								{
										System.Type type = node.GetType();

										//Paragraph styles
										if (type == typeof(ParagraphStyleId))
										{
												ParagraphStyleId psid = node as ParagraphStyleId;

												if (psid.Val.Value == sOldId)
												{
														psid.Val.Value = sNewId;
												}
										}
										//Run styles
										else if (type == typeof(RunStyle))
										{
												RunStyle rs = node as RunStyle;

												if (rs.Val.Value == sOldId)
												{
														rs.Val.Value = sNewId;
												}
										}
										//Table styles
										else if (type == typeof(TableStyle))
										{
												TableStyle ts = node as TableStyle;

												if (ts.Val.Value == sOldId)
												{
														ts.Val.Value = sNewId;
												}
										}
								} while (this.FindDepthFirstNextNode(ref node));

						}
				}

				void UpdateStyleRefsInNumbering(String sNewId, String sOldId)
				{
						NumberingDefinitionsPart numPart = m_doc.MainDocumentPart.NumberingDefinitionsPart;

						if(numPart == null) return;

						Numbering numbering = numPart.Numbering;

						OpenXmlElement node = numbering.FirstChild;
						while (node != null)
						{
								if(node.GetType() == typeof(AbstractNum))
								{
										AbstractNum abstNum = node as AbstractNum;

										StyleLink sl = abstNum.StyleLink;
										NumberingStyleLink nsl = abstNum.NumberingStyleLink;

										if(sl != null && sl.Val.Value == sOldId)
										{
												sl.Val.Value = sNewId;
										}

										if (nsl != null && nsl.Val.Value == sOldId)
										{
												nsl.Val.Value = sNewId;
										}

								}

								node = node.NextSibling();
						}
				}

				//Remove unused parts from a document
				public void Purge(WordprocessingDocument doc)
				{
				}

		#region "Drawing id virtualization"

				/// <summary>
				/// Somewhat kludgy, but a convenient way to pass drawing id caches around.
				/// </summary>
				private struct DocIDInfo
				{
						/// <summary>
						/// cNvPr and docPr ids are tracked in separate dictionaries, so one number
						/// may occur once in each without counting as a collision.
						/// </summary>
						public Dictionary<uint, OpenXmlElement> cNvPrIDs, docPrIDs;
				}

				/// <summary>
				/// This document's ids must be cached first so that source ids are checked against
				/// them. Connections are relinked only after every source id has been made unique.
				/// </summary>
				void AdjustDrawingIds(DocxFormProc srcProc)
				{
						//Make sure we have cached our drawing ids
						LoadOwnDrawingElementIds();

						//Load all of the source document's drawing element ids into a dictionary
						List<A.ConnectionType> drawingIdNodes = new List<A.ConnectionType>();
						Dictionary<uint, OpenXmlElement> srcCNcPrIDs = new Dictionary<uint, OpenXmlElement>();

						LoadChildDrawingElementIds(srcProc, srcCNcPrIDs, drawingIdNodes);

						AdjustConnectionLinks(srcCNcPrIDs, drawingIdNodes);
				}

				void AdjustNewTreeDrawingIds(OpenXmlElement srcRoot)
				{
						//Make sure we have cached our drawing ids
						LoadOwnDrawingElementIds();

						DocIDInfo dstInfo = new DocIDInfo();
						dstInfo.cNvPrIDs = m_cNvPrIds;
						dstInfo.docPrIDs = m_docPrIds;


						//Load all of the source document's drawing element ids into a dictionary
						List<A.ConnectionType> drawingIdNodes = new List<A.ConnectionType>();
						Dictionary<uint, OpenXmlElement> srcCNcPrIDs = new Dictionary<uint, OpenXmlElement>();

						LoadDrawingElementIds(srcRoot, dstInfo, srcCNcPrIDs, drawingIdNodes);

						AdjustConnectionLinks(srcCNcPrIDs, drawingIdNodes);
				}


				void AdjustNewPartDrawingIds(OpenXmlPart srcPart)
				{
						//Make sure we have cached our drawing ids
						LoadOwnDrawingElementIds();

						DocIDInfo dstInfo = new DocIDInfo();
						dstInfo.cNvPrIDs = m_cNvPrIds;
						dstInfo.docPrIDs = m_docPrIds;

						//Load all of the source document's drawing element ids into a dictionary
						List<A.ConnectionType> drawingIdNodes = new List<A.ConnectionType>();
						Dictionary<uint, OpenXmlElement> srcCNcPrIDs = new Dictionary<uint, OpenXmlElement>();

						LoadDrawingElementIds(srcPart, dstInfo, srcCNcPrIDs, drawingIdNodes);

						AdjustConnectionLinks(srcCNcPrIDs, drawingIdNodes);
				}

				/// <summary>
				/// srcCNcPrIDs is keyed by a shape's original id and holds the node, whose Id may
				/// since have been renumbered. A connection pointing at source id 5 whose shape
				/// moved to 123456 is rewritten to 123456. Ids not found are left as they are.
				/// </summary>
				void AdjustConnectionLinks(Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
					                                 List<A.ConnectionType> drawingIdNodeRefs)
				{
						//For each connection node...
						foreach (A.ConnectionType ct in drawingIdNodeRefs)
						{
								// docPr ids are never recorded in srcCNcPrIDs, so connections
								// resolve only against cNvPr ids.
								uint uiId = (uint)ct.Id;

								//Get the drawing id...
								OpenXmlElement srcNode;
								if (srcCNcPrIDs.TryGetValue(uiId, out srcNode))
								{

										//...and load it with the id if it is found
										if (srcNode is A.NonVisualDrawingProperties)
										{
												ct.Id = ((A.NonVisualDrawingProperties)srcNode).Id.Value;
										}
										else if (srcNode is Pic.NonVisualDrawingProperties)
										{
												ct.Id = ((Pic.NonVisualDrawingProperties)srcNode).Id.Value;
										}
										else if (srcNode is C.NonVisualDrawingProperties)
										{
												ct.Id = ((C.NonVisualDrawingProperties)srcNode).Id.Value;
										}
								}
						}

				}



				//Load up our drawing element ids if need be
				bool LoadOwnDrawingElementIds()
				{
						//Bail out if we already have them
						if (m_cNvPrIds != null)
								return false;

						// A null m_cNvPrIds marks both caches as unloaded. Passing null for the
						// source map and connection list only registers this document's ids, but a
						// repeated id within this document is still renumbered in place.
						m_cNvPrIds = new Dictionary<uint, OpenXmlElement>();
						m_docPrIds = new Dictionary<uint, OpenXmlElement>();

						DocIDInfo dstInfo = new DocIDInfo();
						dstInfo.cNvPrIDs = m_cNvPrIds;
						dstInfo.docPrIDs = m_docPrIds;

						LoadDrawingElementIds(m_doc.MainDocumentPart,
							dstInfo, null, null);

						return true;
				}

				//Load up the drawing element ids and references in the drawing child
				void LoadChildDrawingElementIds(DocxFormProc childFormProc,
					Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
					List<A.ConnectionType> drawingIdNodeRefs)
				{
						// Source nodes are registered in this document's caches and, on collision,
						// are renumbered in place in the child document.
						DocIDInfo dstInfo = new DocIDInfo();
						dstInfo.cNvPrIDs = m_cNvPrIds;
						dstInfo.docPrIDs = m_docPrIds;

						//If we have loaded the destination document drawing ids, use them...
						if (childFormProc.m_cNvPrIds != null)
						{
								//Load up child document's ids
								foreach (KeyValuePair<uint, OpenXmlElement> kp in childFormProc.m_cNvPrIds)
								{
										// When the child has already cached its ids, its
										// dictionaries stand in for a walk of its parts. Its
										// connections still have to be collected from the parts.
										AddUniqueNodeId(kp.Value, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
								}

								//Load up child document's ids
								foreach (KeyValuePair<uint, OpenXmlElement> kp in childFormProc.m_docPrIds)
								{
										AddUniqueNodeId(kp.Value, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
								}

								//Load up child document's references 
								LoadDrawIdRefs(childFormProc.m_doc.MainDocumentPart,
									dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
						}
						else
						{

								//...else load them from the child document
								LoadDrawingElementIds(childFormProc.m_doc.MainDocumentPart,
									dstInfo, srcCNcPrIDs, drawingIdNodeRefs);

						}
				}


				//Collect drawing references from a part of document
				void LoadDrawIdRefs(OpenXmlPart part,
					DocIDInfo dstInfo,
					Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
					List<A.ConnectionType> drawingIdNodeRefs)
				{
						//Find all of the drawing connections in the parts that hold document content
						if (part is MainDocumentPart ||
								part is HeaderPart ||
								part is FooterPart ||
								part is FootnotesPart ||
								part is EndnotesPart)
						{
								//Pull out the document technical data
								LoadDrawIdRefs(part.RootElement,
									dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
						}

						//Recurse
						foreach (IdPartPair idp in part.Parts)
						{
								// Child parts are followed whether or not the parent holds
								// content, so parts reached through the main document are scanned
								// too.
								LoadDrawIdRefs(idp.OpenXmlPart, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
						}
				}

				//Find all drawing id references in a document part referenced by drawing elements
				void LoadDrawIdRefs(OpenXmlElement srcRoot,
					DocIDInfo dstInfo,
					Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
					List<A.ConnectionType> drawingIdNodeRefs)
				{
						//For each drawing connection in the element, record the reference
						IEnumerable<A.ConnectionType> drawingIdRefs = srcRoot.Descendants<A.ConnectionType>();
						// AddUniqueNodeId only queues connection elements here; no id is checked
						// or changed.
						foreach (A.ConnectionType node in drawingIdRefs)
						{
								AddUniqueNodeId(node, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
						}
				}

				//Walk through a document and collect all drawing element ids into a dictionary

				//Step 0: Get all of the cNvPr Ids in the document
				void LoadDrawingElementIds(OpenXmlPart part,
					DocIDInfo dstInfo,
					Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
					List<A.ConnectionType> drawingIdNodeRefs)
				{
						//Find all of the nodes in the current document that have a CNodePr Or DocPr child
						if (part is MainDocumentPart ||
								part is HeaderPart ||
								part is FooterPart ||
								part is FootnotesPart ||
								part is EndnotesPart)
						{
								//Pull out the document technical data
								LoadDrawingElementIds(part.RootElement,
									dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
						}

						//Recurse
						foreach (IdPartPair idp in part.Parts)
						{
								// Only main document, header, footer, footnote and endnote parts
								// are scanned, but the child parts of every part are followed.
								LoadDrawingElementIds(idp.OpenXmlPart, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
						}
				}

				/// <summary>
				/// Checks the uniqueness of a drawing's creator ID, and if not unique, creates a new one.
				/// </summary>
				/// <param name="id">The ID in question.</param>
				/// <param name="node">The ID's originating node.</param>
				/// <param name="srcIds">The source's drawing ID's, or null.</param>
				/// <param name="dstIds">The destination document's drawing ID's.</param>
				/// <returns>True if the ID was changed.</returns>
				bool AddUniqueNodeId(ref uint id,
					OpenXmlElement node,
					Dictionary<uint, OpenXmlElement> srcIds,
					Dictionary<uint, OpenXmlElement> dstIds)
				{
						// Source ids are expected to be unique within the source, since Add on
						// srcIds throws ArgumentException for a repeated key.
						uint srcId = id;
						bool bChanged = false;
						if (dstIds.ContainsKey(id))
						{
								Random r = new Random();
								do
								{
										// Random.Next returns 0 to int.MaxValue - 1, so
										// replacement ids always stay below 2^31.
										id = (uint)(r.Next());
								} while (dstIds.ContainsKey(id));
								bChanged = true;
						}

						// The final id is registered so that later nodes collide with it too.
						dstIds.Add(id, node);

						// srcIds is keyed by the original id so connections can later be mapped to
						// the node and its new id.
						if (srcIds != null)
								srcIds.Add(srcId, node);

						return bChanged;
				}



				/// <summary>
				/// Add's a drawing element's creator ID in a unique way to this document.
				/// </summary>
				/// <param name="node">The drawing element whose creator ID we would like to check.
				/// <para>If this element is a connection, we will not add it to the destination,
				/// but rather add it to the list of drawing id references.</para></param>
				/// <param name="dstInfo">Destination's drawing ID's.</param>
				/// <param name="srcCNcPrIDs">Source's list of drawing ID's, or null.</param>
				/// <param name="drawingIdNodeRefs">List of drawing connections, or null.</param>
				void AddUniqueNodeId(OpenXmlElement node,
					DocIDInfo dstInfo,
					Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
					List<A.ConnectionType> drawingIdNodeRefs)
				{
						// The three cNvPr kinds share one dictionary. docPr is checked only
						// against docPr ids and never added to the source map. Connection elements
						// are collected only when a list is given, and are never renumbered.
						if (node is A.NonVisualDrawingProperties)
						{
								uint id = (uint)(node as A.NonVisualDrawingProperties).Id;
								if (AddUniqueNodeId(ref id, node, srcCNcPrIDs, dstInfo.cNvPrIDs))
								{
										(node as A.NonVisualDrawingProperties).Id = id;
								}
						}
						else if (node is Pic.NonVisualDrawingProperties)
						{
								uint id = (uint)(node as Pic.NonVisualDrawingProperties).Id;
								if (AddUniqueNodeId(ref id, node, srcCNcPrIDs, dstInfo.cNvPrIDs))
								{
										(node as Pic.NonVisualDrawingProperties).Id = id;
								}
						}
						else if (node is Dw.DocProperties)
						{
								uint id = (uint)(node as Dw.DocProperties).Id;
								if (AddUniqueNodeId(ref id, node, null, dstInfo.docPrIDs))
								{
										(node as Dw.DocProperties).Id = id;
								}
						}
						else if (node is C.NonVisualDrawingProperties)
						{
								uint id = (uint)(node as C.NonVisualDrawingProperties).Id;
								if (AddUniqueNodeId(ref id, node, srcCNcPrIDs, dstInfo.cNvPrIDs))
								{
										(node as C.NonVisualDrawingProperties).Id = id;
								}
						}
						else if (node is A.ConnectionType && drawingIdNodeRefs != null)
						{
								//We found a drawing connection, so add it to the list of connectors, which will get made into
								//a linkage list after we are sure that all drawing elements are loaded and sorted.
								drawingIdNodeRefs.Add((A.ConnectionType)node);
						}
				}

		#endregion

				#endregion

		}
}
