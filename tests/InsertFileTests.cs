/*
 * Tests that merge one Word document into another through DocxFormProc. A document can be inserted
 * at a field with InsertFormProc, appended with AppendFile or AppendFiles, or embedded as
 * alternate-format chunks with InsertFile and InsertFileBuf. WriteRichDoc generates a source
 * carrying a paragraph style, a numbered list, a footnote, a comment and an image. AssertMerged
 * opens the saved result and checks that every reference resolves to a distinct entry in the
 * target's parts. A marker from AllocMarker, filled by GetPos after the field is found and
 * deleted, gives the insertion position.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

public class InsertFileTests
{
    // A document that brings a style, a numbered list, a footnote, a comment and an image.
    internal static string WriteRichDoc(string text)
    {
        // Captured by the callback below, which fills it with the relationship id of the new image
        // part for the blip to embed.
        string imageId = null;
        // The paragraph refers to style "Special", numbering instance 1, comment "0" and footnote
        // 1. The callback creates each of these in its matching part so that every reference
        // resolves.
        Paragraph para = new Paragraph(
            new ParagraphProperties(new ParagraphStyleId { Val = "Special" },
                new NumberingProperties(new NumberingLevelReference { Val = 0 }, new NumberingId { Val = 1 })),
            new CommentRangeStart { Id = "0" },
            new Run(new Text(text)),
            new CommentRangeEnd { Id = "0" },
            new Run(new CommentReference { Id = "0" }),
            new Run(new FootnoteReference { Id = 1 }));
        // An empty run that the callback fills with the drawing; the callback finds it again as
        // the first run of the body's last paragraph.
        Paragraph picture = new Paragraph(new Run());
        string path = Docs.Write(new OpenXmlElement[] { para, picture }, main =>
        {
            main.StyleDefinitionsPart.Styles.Append(new Style(new StyleName { Val = "Special" }) { StyleId = "Special", Type = StyleValues.Paragraph });
            // Numbering instance 1 points to abstract list 0, which has an nsid and one decimal
            // level with index 0, matching the paragraph's level reference 0.
            main.AddNewPart<NumberingDefinitionsPart>().Numbering = new Numbering(
                new AbstractNum(new Nsid { Val = "1A2B3C4D" }, new Level(new NumberingFormat { Val = NumberFormatValues.Decimal }) { LevelIndex = 0 }) { AbstractNumberId = 0 },
                new NumberingInstance(new AbstractNumId { Val = 0 }) { NumberID = 1 });
            // The footnotes with ids -1 and 0 are separator entries. The note the paragraph refers
            // to has id 1 and the text that AssertMerged looks for.
            main.AddNewPart<FootnotesPart>().Footnotes = new Footnotes(
                new Footnote(new Paragraph()) { Id = -1, Type = FootnoteEndnoteValues.Separator },
                new Footnote(new Paragraph()) { Id = 0, Type = FootnoteEndnoteValues.ContinuationSeparator },
                new Footnote(Docs.P("the note")) { Id = 1 });
            main.AddNewPart<WordprocessingCommentsPart>().Comments = new Comments(new Comment(Docs.P("the comment")) { Id = "0", Author = "t" });
            // Only a few bytes are fed as image data, since the test checks the image part and its
            // relationship rather than the picture.
            ImagePart image = main.AddImagePart(ImagePartType.Png);
            image.FeedData(new MemoryStream(new byte[] { 0x89, 0x50, 0x4E, 0x47 }));
            imageId = main.GetIdOfPart(image);
            // The blip embeds the image by relationship id, so a merge has to carry the image part
            // along and give the copy an id that resolves in the target.
            main.Document.Body.Elements<Paragraph>().Last().GetFirstChild<Run>().Append(new Drawing(new DW.Inline(
                new DW.Extent { Cx = 100, Cy = 100 }, new DW.DocProperties { Id = 1U, Name = "pic" },
                new A.Graphic(new A.GraphicData(new PIC.Picture(
                    new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = 0U, Name = "i.png" }, new PIC.NonVisualPictureDrawingProperties()),
                    new PIC.BlipFill(new A.Blip { Embed = imageId }), new PIC.ShapeProperties())) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))));
        });
        return path;
    }

    // The target's and the inserted document's styles, lists, notes, comments and images stand side by side,
    // each reference with its own id that resolves in the target's parts.
    static void AssertMerged(string path)
    {
        using (WordprocessingDocument doc = WordprocessingDocument.Open(path, false))
        {
            MainDocumentPart main = doc.MainDocumentPart;
            Body body = main.Document.Body;
            // Every paragraph properties element is expected to name both a style and a numbering
            // instance, because the lambdas read ParagraphStyleId and NumberingProperties without
            // null checks.
            foreach (ParagraphProperties props in body.Descendants<ParagraphProperties>())
            {
                Assert.Contains(main.StyleDefinitionsPart.Styles.Elements<Style>(), s => s.StyleId == props.ParagraphStyleId.Val);
                Assert.Contains(main.NumberingDefinitionsPart.Numbering.Elements<NumberingInstance>(), n => n.NumberID == props.NumberingProperties.NumberingId.Val);
            }
            // Two footnote references are expected, one from each document. Distinct proves the
            // copied reference got an id of its own rather than the target's, and both ids must
            // resolve to a note with the same text.
            long[] notes = body.Descendants<FootnoteReference>().Select(r => r.Id.Value).ToArray();
            Assert.Equal(2, notes.Distinct().Count());
            Assert.All(notes, id => Assert.Equal("the note", main.FootnotesPart.Footnotes.Elements<Footnote>().Single(f => f.Id == id).InnerText));
            // Comments are checked the same way: two distinct ids, each naming a comment whose
            // text is "the comment".
            string[] comments = body.Descendants<CommentReference>().Select(r => r.Id.Value).ToArray();
            Assert.Equal(2, comments.Distinct().Count());
            Assert.All(comments, id => Assert.Equal("the comment", main.WordprocessingCommentsPart.Comments.Elements<Comment>().Single(c => c.Id == id).InnerText));
            // The two blips must embed different relationship ids, and each must resolve in the
            // main part to an ImagePart.
            string[] embeds = body.Descendants<A.Blip>().Select(b => b.Embed.Value).ToArray();
            Assert.Equal(2, embeds.Distinct().Count());
            Assert.All(embeds, e => Assert.IsType<ImagePart>(main.GetPartById(e)));
        }
    }

    /// <summary>
    /// Opens a document and leaves the processor at its first field, already deleted, ready for
    /// GetPos. A failed Open reports the processor's error text.
    /// </summary>
    static DocxFormProc OpenAtField(string path)
    {
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.Open(path), proc.GetError());
        Assert.True(proc.GetNextField() && proc.DeleteField());
        return proc;
    }

    [Fact]
    public void InsertsAndAppendsDocumentsWithTheirParts()
    {
        string rich = WriteRichDoc("inserted");
        string output = Docs.TempPath();

        // The target comes from the same generator, so it carries the same style name and the same
        // list, footnote, comment and image ids as the source. The merge has to keep both sets
        // apart.
        DocxFormProc target = OpenAtField(WriteRichDoc("target «Insert» after"));
        // GetPos stores the current position into the marker: the place where the deleted field
        // stood.
        DocxFormProcMkr mkr = target.AllocMarker();
        target.GetPos(mkr);
        DocxFormProc source = new DocxFormProc();
        Assert.True(source.Open(rich));
        // Here the source is an already opened DocxFormProc rather than a file path.
        Assert.True(target.InsertFormProc(mkr, source, DocxFormProc.InsertOptions.None), target.GetError());
        Assert.True(target.SaveAs(output), target.GetError());
        AssertMerged(output);

        target = new DocxFormProc();
        Assert.True(target.Open(WriteRichDoc("Start")));
        // AppendFile adds the source after the target's existing body, which is why the first
        // saved paragraph still starts with "Start".
        Assert.True(target.AppendFile(rich, DocxFormProc.InsertOptions.None), target.GetError());
        Assert.True(target.SaveAs(output), target.GetError());
        AssertMerged(output);
        Assert.StartsWith("Start", Docs.Paras(output)[0]);
    }

    [Fact]
    public void InsertsFilesAsChunksAppendsSeveralAndRefusesBadPositions()
    {
        string rich = WriteRichDoc("inserted");
        // The paragraph holds one field and the one-cell table holds a second, giving one position
        // in the body and one inside a table cell.
        DocxFormProc target = OpenAtField(Docs.Write(new OpenXmlElement[] { Docs.P("A «F» B"), Docs.Tbl(new[] { "«Cell»" }) }));
        DocxFormProcMkr mkr = target.AllocMarker();
        target.GetPos(mkr);
        string error;
        // At the body paragraph the position is valid, and the out error is the empty string.
        Assert.True(target.IsValidFileInsertPos(mkr, DocxFormProc.InsertOptions.None, out error));
        Assert.Equal("", error);
        // The same marker is reused for four inserts. WordprocessingML files and plain-text
        // buffers succeed, while a Doc buffer and a nonexistent path fail, and the failure message
        // names that path.
        Assert.True(target.InsertFile(rich, DocxFormProc.FileType.WordprocessingML, mkr), target.GetError());
        Assert.True(target.InsertFileBuf(System.Text.Encoding.UTF8.GetBytes("plain"), DocxFormProc.FileType.Txt, mkr));
        Assert.False(target.InsertFileBuf(new byte[] { 1 }, DocxFormProc.FileType.Doc, mkr));
        Assert.False(target.InsertFile("/nonexistent.docx", DocxFormProc.FileType.WordprocessingML, mkr));
        Assert.Contains("/nonexistent.docx", target.GetError());

        // Moves on to the «Cell» field in the table. There a plain insert is refused with the
        // fixed message, while the ExtractImage option accepts the position.
        Assert.True(target.GetNextField());
        target.GetPos(mkr);
        Assert.False(target.IsValidFileInsertPos(mkr, DocxFormProc.InsertOptions.None, out error));
        Assert.Equal("Unsupported location for a file insertion.", error);
        Assert.True(target.IsValidFileInsertPos(mkr, DocxFormProc.InsertOptions.ExtractImage, out error));

        string output = Docs.TempPath();
        Assert.True(target.SaveAs(output), target.GetError());
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            // Only the two successful inserts leave chunks, each bound by its relationship id to
            // an alternative format import part.
            AltChunk[] chunks = doc.MainDocumentPart.Document.Body.Descendants<AltChunk>().ToArray();
            Assert.Equal(2, chunks.Length);
            Assert.All(chunks, c => Assert.IsType<AlternativeFormatImportPart>(doc.MainDocumentPart.GetPartById(c.Id)));
            // the paragraph is split at the field and the chunks stand between its halves
            Assert.Equal(new[] { "A ", "[chunk]", "", "[chunk]", " B" },
                doc.MainDocumentPart.Document.Body.Elements<OpenXmlElement>().Take(5).Select(e => e is AltChunk ? "[chunk]" : e.InnerText));
        }

        target = new DocxFormProc();
        Assert.True(target.Open(Docs.Write("Start")));
        // The return value of AppendFiles is not asserted. The saved paragraphs judge the result:
        // "Start" first, then the source's "inserted" paragraph once per file in the list.
        target.AppendFiles(new[] { rich, rich }, DocxFormProc.InsertOptions.None);
        Assert.True(target.SaveAs(output), target.GetError());
        Assert.Equal("Start", Docs.Paras(output)[0]);
        Assert.Equal(2, Docs.Paras(output).Count(p => p == "inserted"));
    }

    [Fact]
    public void MergesAHeaderWithItsImageOnceBesideAListWithoutAnNsid()
    {
        // The source's section properties reference a default header whose part owns an image
        // part. The insert below passes KeepHeader for this header.
        string source = Docs.Write(new OpenXmlElement[] { Docs.P("inserted"), new SectionProperties() }, main =>
        {
            HeaderPart header = main.AddNewPart<HeaderPart>();
            header.Header = new Header(Docs.P("head"));
            header.AddImagePart(ImagePartType.Png).FeedData(new MemoryStream(new byte[] { 0x89, 0x50, 0x4E, 0x47 }));
            main.Document.Body.GetFirstChild<SectionProperties>().Append(new HeaderReference { Id = main.GetIdOfPart(header), Type = HeaderFooterValues.Default });
            // a style in both style parts, and one in the effects part linked to a style that is not there
            main.StyleDefinitionsPart.Styles.Append(new Style(new StyleName { Val = "Both" }) { StyleId = "Both", Type = StyleValues.Paragraph });
            main.AddNewPart<StylesWithEffectsPart>().Styles = new Styles(
                new Style(new StyleName { Val = "Both" }) { StyleId = "Both", Type = StyleValues.Paragraph },
                new Style(new StyleName { Val = "Linked" }, new LinkedStyle { Val = "Missing" }) { StyleId = "Linked", Type = StyleValues.Paragraph });
        });
        string target = Docs.Write(new OpenXmlElement[] { Docs.P("A «F» B"), new SectionProperties() }, main =>
        {
            // The target starts with an empty effects styles part, for the source's effects styles
            // to be merged into.
            main.AddNewPart<StylesWithEffectsPart>().Styles = new Styles();
            // a list without an nsid
            main.AddNewPart<NumberingDefinitionsPart>().Numbering = new Numbering(
                new AbstractNum(new Level { LevelIndex = 0 }) { AbstractNumberId = 0 },
                new NumberingInstance(new AbstractNumId { Val = 0 }) { NumberID = 1 });
        });
        DocxFormProc proc = OpenAtField(target);
        DocxFormProcMkr mkr = proc.AllocMarker();
        proc.GetPos(mkr);
        DocxFormProc inserted = new DocxFormProc();
        Assert.True(inserted.Open(source));
        // The target's only list has no nsid, and the check below expects it to remain the single
        // abstract list after the merge.
        Assert.True(proc.InsertFormProc(mkr, inserted, DocxFormProc.InsertOptions.KeepHeader), proc.GetError());
        // A failed append after a successful insert returns false, and the document can still be
        // saved.
        Assert.False(proc.AppendFile("/nonexistent.docx", DocxFormProc.InsertOptions.None));
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output), proc.GetError());
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            // The header with text "head" must own exactly one part, its image, so the image was
            // attached once.
            Assert.Equal(1, doc.MainDocumentPart.HeaderParts.Single(h => h.Header.InnerText == "head").Parts.Count());
            Assert.Single(doc.MainDocumentPart.NumberingDefinitionsPart.Numbering.Elements<AbstractNum>());
            // Both source effects styles arrive in their order. "Linked" loses its LinkedStyle
            // because the style it names, "Missing", is not defined in the source.
            Style[] effects = doc.MainDocumentPart.StylesWithEffectsPart.Styles.Elements<Style>().ToArray();
            Assert.Equal(new[] { "Both", "Linked" }, effects.Select(e => e.StyleId.Value));
            Assert.Null(effects[1].LinkedStyle);
        }
    }
}
