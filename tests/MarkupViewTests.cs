/*
 * Walks a document with DocxMarkupViewProc. Fields are found in order with GetNextField and read
 * with GetFieldInfo, which gives the text between the «» marks and whether the field sits in a
 * table. The first field is replaced with content built in a DocxTextBuilder through FoldField.
 * CompleteTextBuilderMerges and RemoveHrt run before the walk resumes at the second field. The
 * view's flat XML, taken from GetStream, is reopened with OpenXml to check that the second field
 * is still found there.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;

public class MarkupViewTests
{
    [Fact]
    public void FoldsAFieldWithABuilderAndSavesTheView()
    {
        string path = Docs.Write(new OpenXmlElement[] { Docs.P("A «One»"), Docs.P("joined"), Docs.Tbl(new[] { "«Two»" }) });
        DocxMarkupViewProc view = new DocxMarkupViewProc();
        Assert.True(view.OpenFile(path), view.GetError());
        string text;
        bool inTable;
        Assert.True(view.GetNextField());
        Assert.True(view.GetFieldInfo(out text, out inTable));
        Assert.Equal("One", text);
        Assert.False(inTable);

        DocxTextBuilder builder = view.CreateTextBuilder();
        int id;
        Assert.True(builder.BeginRun() && builder.BeginBold() && builder.Insert("folded"));
        Assert.True(builder.BeginFootnoteRef(false, out id) && builder.Insert("1") && builder.EndFootnoteRef());
        Assert.True(builder.BeginFootnote(false, id) && builder.Insert("the note") && builder.EndFootnote() && builder.EndRun());
        // FoldField puts the builder's runs where «One» stood. The saved text shows "A folded1"
        // merged with the next paragraph into "A folded1joined".
        Assert.True(view.FoldField(builder));
        view.CompleteTextBuilderMerges(builder);
        view.RemoveHrt();
        Assert.True(view.GetNextField() && view.GetFieldInfo(out text, out inTable));
        Assert.Equal("Two", text);
        Assert.True(inTable);
        Assert.False(view.GetNextField());

        // GetStream yields the view's flat XML, captured here before saving so it can be reopened
        // below with OpenXml.
        string flat = new StreamReader(new MemoryStream(view.GetStream().ToArray())).ReadToEnd();
        string output = Docs.TempPath();
        Assert.True(view.SaveAs(output));
        view.Close();
        Assert.Equal(new[] { "A folded1joined", "«Two»" }, Docs.Paras(output));
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            Run folded = doc.MainDocumentPart.Document.Descendants<Run>().Single(r => r.InnerText == "folded");
            Assert.NotNull(folded.RunProperties.Bold);
            long noteId = doc.MainDocumentPart.Document.Descendants<FootnoteReference>().Single().Id;
            Assert.Equal("the note", doc.MainDocumentPart.FootnotesPart.Footnotes.Elements<Footnote>().Single(f => f.Id == noteId).InnerText);
        }

        DocxMarkupViewProc fromXml = new DocxMarkupViewProc();
        Assert.True(fromXml.OpenXml(flat), fromXml.GetError());
        Assert.True(fromXml.GetNextField() && fromXml.GetFieldInfo(out text, out inTable));
        Assert.Equal("Two", text);
        // OpenFile on a missing path returns false rather than throwing.
        Assert.False(new DocxMarkupViewProc().OpenFile("/nonexistent.docx"));
    }
}
