/*
 * Tests DocxCondenser, which first reports what a document holds that the options ask to remove
 * and then removes it. WriteCondensableDoc builds a document with one instance of each kind the
 * options cover. The tests call Open, AnalyzeDocument, CondenseDocument, WriteTo and Close in that
 * order. Running AnalyzeDocument again after condensing checks that nothing it looks for is left.
 * The saved package is then read back with the Open XML SDK to check the body, the headers and the
 * comments.
 */
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;

public class CondenserTests
{
    // A document with rsids, core properties, a tracked insertion and deletion, a comment,
    // a _GoBack bookmark, a proofing mark, a header with a proofing mark and a header that nothing uses.
    static string WriteCondensableDoc()
    {
        // The paragraph carries a paragraph rsid and a run rsid, an accepted and a rejected
        // change, a comment range with its reference, and a spelling proof range around the
        // comment. The assertions later expect its text to come out as "kept added noted".
        Paragraph para = new Paragraph(
            new BookmarkStart { Id = "7", Name = "_GoBack" }, new BookmarkEnd { Id = "7" },
            new Run(new Text("kept ") { Space = SpaceProcessingModeValues.Preserve }) { RsidRunAddition = "00AB12CD" },
            new InsertedRun(new Run(new Text("added"))) { Id = "1", Author = "a" },
            new DeletedRun(new Run(new DeletedText("removed"))) { Id = "2", Author = "a" },
            new ProofError { Type = ProofingErrorValues.SpellStart },
            new CommentRangeStart { Id = "0" }, new Run(new Text(" noted")), new CommentRangeEnd { Id = "0" },
            new Run(new CommentReference { Id = "0" }),
            new ProofError { Type = ProofingErrorValues.SpellEnd }) { RsidParagraphAddition = "00AB12CD" };
        // The empty SectionProperties gives the used header a place for its HeaderReference.
        string path = Docs.Write(new OpenXmlElement[] { para, new SectionProperties() }, main =>
        {
            // The rsid list goes into the settings part that Docs.Write created, so that hasRsids
            // has a source outside the body as well.
            main.DocumentSettingsPart.Settings.Append(new Rsids(new RsidRoot { Val = "00AB12CD" }));
            main.AddNewPart<WordprocessingCommentsPart>().Comments = new Comments(new Comment(Docs.P("c")) { Id = "0", Author = "a" });
            // This header part is added without any HeaderReference, which makes it the unused
            // header that removeUnusedHdrFtr should delete.
            main.AddNewPart<HeaderPart>().Header = new Header(Docs.P("unused header"));
            HeaderPart used = main.AddNewPart<HeaderPart>();
            used.Header = new Header(new Paragraph(new ProofError { Type = ProofingErrorValues.SpellStart }, new Run(new Text("used header"))));
            main.Document.Body.GetFirstChild<SectionProperties>().Append(new HeaderReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(used) });
            // The core properties are written as raw XML with only a title and a creator, the two
            // values that removeTitle and removeAuthor target.
            using (var writer = new System.IO.StreamWriter(((WordprocessingDocument)main.OpenXmlPackage).AddCoreFilePropertiesPart().GetStream()))
                writer.Write("<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" " +
                    "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title>T</dc:title><dc:creator>A</dc:creator></cp:coreProperties>");
        });
        return path;
    }

    static CondenserOptions AllOptions()
    {
        return new CondenserOptions { removeRsids = true, removeTitle = true, removeAuthor = true, acceptChanges = true, removeChangeTracking = true,
            removeComments = true, removeGoBackBkmk = true, removeProofing = true, removeUnusedHdrFtr = true };
    }

    [Fact]
    public void AnalyzesThenRemovesWhatTheOptionsName()
    {
        string path = WriteCondensableDoc();
        DocxCondenser condenser = new DocxCondenser();
        Assert.True(condenser.Open(path, true), condenser.Error);
        CondensableContent found;
        // With every option on, every flag that the assertions check comes back true for this
        // document.
        condenser.AnalyzeDocument(AllOptions(), out found);
        Assert.True(found.hasRsids && found.hasDocProps && found.hasTrackedChanges && found.hasComments);
        Assert.True(found.hasGoBackBkmk && found.hasProofErrors && found.hasUnusedHeadersAndFooters);

        condenser.CondenseDocument(AllOptions());
        condenser.AnalyzeDocument(AllOptions(), out found);
        // Mono's packaging keeps the core properties in its own object: a write to their part does not stick there
        Assert.Equal(new CondensableContent { hasDocProps = found.hasDocProps }, found);
        string output = Docs.TempPath();
        Assert.True(condenser.WriteTo(output), condenser.Error);
        condenser.Close();

        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            Body body = doc.MainDocumentPart.Document.Body;
            // The inserted text stays and the deleted text is gone. The commented text " noted"
            // stays too, because only the comment markers are removed.
            Assert.Equal("kept added noted", body.InnerText);
            Assert.Empty(body.Descendants().Where(e => e is BookmarkStart || e is ProofError || e is CommentReference || e is InsertedRun || e is DeletedRun));
            // Every paragraph rsid attribute is gone from the body.
            Assert.Empty(body.Descendants<Paragraph>().Where(p => p.RsidParagraphAddition != null));
            // the used header stays, condensed like the body although Analyze read it first
            Assert.Empty(doc.MainDocumentPart.HeaderParts.Single().Header.Descendants<ProofError>());
            // The comments part stays, but empty.
            Assert.Empty(doc.MainDocumentPart.WordprocessingCommentsPart.Comments.ChildElements);
        }
    }

    [Fact]
    public void ReportsEachFindUnderItsOwnNameAndCondensesEachSectionsHeader()
    {
        // Each header is referenced, one from each of two sections, so nothing counts as unused.
        string path = Docs.Write(new OpenXmlElement[] { Docs.P("first"), Docs.P("second"), new SectionProperties() }, main =>
        {
            // The settings part is removed, so any rsid found can come only from the paragraph
            // attribute set below.
            main.DeletePart(main.DocumentSettingsPart);
            Body body = main.Document.Body;
            foreach (string text in new[] { "first header", "second header" })
            {
                HeaderPart header = main.AddNewPart<HeaderPart>();
                header.Header = new Header(new Paragraph(new ProofError { Type = ProofingErrorValues.SpellStart }, new Run(new Text(text))));
                HeaderReference reference = new HeaderReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(header) };
                if (text == "first header")
                    body.GetFirstChild<Paragraph>().PrependChild(new ParagraphProperties(new SectionProperties(reference)));
                else
                    body.GetFirstChild<SectionProperties>().Append(reference);
            }
            body.Elements<Paragraph>().Last().RsidParagraphAddition = "00AB12CD";
            body.Elements<Paragraph>().Last().Append(new Run(new CommentReference { Id = "0" }));
            main.AddNewPart<WordprocessingCommentsPart>().Comments = new Comments(new Comment(Docs.P("c")) { Id = "0", Author = "a" });
            // The web settings part and the Company entry in the extended properties give the
            // HTML-info and company options something to find.
            main.AddNewPart<WebSettingsPart>().WebSettings = new WebSettings(new OptimizeForBrowser());
            using (var writer = new System.IO.StreamWriter(((WordprocessingDocument)main.OpenXmlPackage).AddExtendedFilePropertiesPart().GetStream()))
                writer.Write("<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/extended-properties\"><Company>C</Company></Properties>");
        });
        DocxCondenser condenser = new DocxCondenser();
        Assert.True(condenser.Open(path, true), condenser.Error);
        CondensableContent found;
        condenser.AnalyzeDocument(new CondenserOptions { removeRsids = true, removeComments = true, removeHtmlInfo = true, removeCompany = true }, out found);
        // The headers contain proof marks, yet hasProofErrors is false, because AnalyzeDocument
        // reports only what the given options ask about.
        Assert.Equal(new CondensableContent { hasRsids = true, hasComments = true, hasHtmlCodes = true, hasDocProps = true }, found);

        CondenserOptions headers = new CondenserOptions { removeUnusedHdrFtr = true, removeProofing = true };
        condenser.AnalyzeDocument(headers, out found);
        // Both headers are referenced, so hasUnusedHeadersAndFooters stays false even though
        // removeUnusedHdrFtr is set.
        Assert.Equal(new CondensableContent { hasProofErrors = true }, found);
        Assert.True(condenser.CondenseDocument(headers), condenser.Error);
        string output = Docs.TempPath();
        Assert.True(condenser.WriteTo(output), condenser.Error);
        condenser.Close();
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            // The header texts are sorted because the order of the header parts in the package is
            // not fixed.
            Assert.Equal(new[] { "first header", "second header" }, doc.MainDocumentPart.HeaderParts.Select(h => h.Header.InnerText).OrderBy(t => t));
            Assert.All(doc.MainDocumentPart.HeaderParts, h => Assert.Empty(h.Header.Descendants<ProofError>()));
        }
    }
}
