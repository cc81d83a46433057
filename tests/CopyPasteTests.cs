/*
 * Tests copying a range between two markers and pasting it at a field, and duplicating a table
 * row. Fields are found with GetNextField. The markers are set from the positions that the finds
 * leave behind, and the saved document is then checked for the pasted text, a renumbered copy of
 * the comment and the extra row.
 */
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;

public class CopyPasteTests
{
    [Fact]
    public void CopiesARangeWithItsCommentAndATableRow()
    {
        Paragraph source = new Paragraph(new Run(new Text("Copy «Start»this ") { Space = SpaceProcessingModeValues.Preserve }),
            new CommentRangeStart { Id = "0" }, new Run(new Text("text")), new CommentRangeEnd { Id = "0" },
            new Run(new CommentReference { Id = "0" }), new Run(new Text("«End» here")));
        string path = Docs.Write(new OpenXmlElement[] { source, Docs.P("Paste «Here»."), Docs.Tbl(new[] { "«Row»", "x" }) },
            // the comment's paragraph has an id, but the document no extended comments; a table follows it
            main => main.AddNewPart<WordprocessingCommentsPart>().Comments = new Comments(
                new Comment(new Paragraph(new Run(new Text("note"))) { ParagraphId = "1A2B3C4D" }, Docs.Tbl(new[] { "cell" })) { Id = "0", Author = "t" }));
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.Open(path));
        DocxFormProcMkr start = proc.AllocMarker(), end = proc.AllocMarker();
        // Before any field has been found there is no field end to move to.
        Assert.False(proc.MoveToFieldEnd());
        Assert.True(proc.GetNextField() && proc.MoveToFieldEnd());
        // The start marker is set just after «Start», and the end marker at the position where
        // finding «End» leaves the processor. The copied text is "this text" without either field.
        proc.GetPos(start);
        Assert.True(proc.GetNextField());
        proc.GetPos(end);
        Assert.False(proc.Copy(end, start)); // the end before the start: nothing to copy, and no failure
        Assert.Equal("", proc.GetError() ?? "");
        Assert.True(proc.Copy(start, end));
        // The «Here» field is deleted and the copied range is pasted in its place, giving "Paste
        // this text.".
        Assert.True(proc.GetNextField() && proc.DeleteField() && proc.Paste());
        // The row holding «Row» has two cells, so the pasted copy adds a second row with "«Row»"
        // and "x".
        Assert.True(proc.GetNextField() && proc.CopyTableRow() && proc.PasteTableRow());
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output), proc.GetError());

        Assert.Equal(new[] { "Copy «Start»this text«End» here", "Paste this text.", "«Row»", "x", "«Row»", "x" }, Docs.Paras(output));
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            Paragraph pasted = doc.MainDocumentPart.Document.Body.Elements<Paragraph>().ElementAt(1);
            string id = pasted.Descendants<CommentReference>().Single().Id;
            // The pasted reference has a new id, and the new comment holds both the paragraph and
            // the table of the source comment.
            Assert.NotEqual("0", id);
            Assert.Equal(id, pasted.Descendants<CommentRangeStart>().Single().Id);
            Assert.Equal("notecell", doc.MainDocumentPart.WordprocessingCommentsPart.Comments.Elements<Comment>().Single(c => c.Id == id).InnerText);
            Assert.Equal(2, doc.MainDocumentPart.Document.Body.Descendants<TableRow>().Count());
        }
    }
}
