/*
 * Checks that DocxFormProc writes bookmarks and document variables into a saved DOCX, and that
 * PurgeSpanInfo strips the span bookmarks and variables it is asked to. The test document is one
 * paragraph holding two bookmarked spans, HDSTD1 and HDSTA1, each read back after saving as
 * name:text.
 */
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;

public class BookmarkDocVarTests
{
    static string WriteSpanDoc()
    {
        Paragraph para = new Paragraph(new BookmarkStart { Id = "1", Name = "HDSTD1" }, new Run(new Text("mod «F» ") { Space = SpaceProcessingModeValues.Preserve }),
            new BookmarkEnd { Id = "1" }, new BookmarkStart { Id = "2", Name = "HDSTA1" }, new Run(new Text("ans «« esc")), new BookmarkEnd { Id = "2" });
        return Docs.Write(new OpenXmlElement[] { para });
    }

    /// <summary>
    /// Saves the processor to a temporary file and reopens it read-only. Each bookmark comes back
    /// as its name, a colon and the text of the elements between its start and the next
    /// BookmarkEnd; the document variables come back through vars as Name=Val.
    /// </summary>
    static string[] BookmarksAndVars(DocxFormProc proc, out string[] vars)
    {
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output), proc.GetError());
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            vars = doc.MainDocumentPart.DocumentSettingsPart.Settings.Descendants<DocumentVariable>().Select(v => v.Name + "=" + v.Val).ToArray();
            return doc.MainDocumentPart.Document.Descendants<BookmarkStart>()
                .Select(b => b.Name + ":" + string.Concat(b.ElementsAfter().TakeWhile(e => !(e is BookmarkEnd)).Select(e => e.InnerText))).ToArray();
        }
    }

    [Fact]
    public void WritesBookmarksAndDocVarsAndPurgesSpanInfo()
    {
        string path = WriteSpanDoc();
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.Open(path));
        // Only «F» in the first span counts as a field. The test expects HasEscapedFieldMkr to be
        // false at first and true once the walk has gone past the «« in the second span.
        Assert.False(proc.HasEscapedFieldMkr());
        Assert.True(proc.GetNextField() && proc.DeleteField());
        Assert.True(proc.BeginBkmk("Mine") && proc.Insert("inside") && proc.EndBkmk());
        Assert.False(proc.GetNextField());
        Assert.True(proc.HasEscapedFieldMkr());
        Assert.True(proc.SetDocVar("Keep", "v") && proc.SetDocVar("Gone", "g") && proc.SetDocVar("HDSPANS1", "s"));
        Assert.True(proc.DeleteDocVar("Gone"));
        // Deleting a variable a second time returns false, and the deleted variable reads back as
        // an empty string.
        Assert.False(proc.DeleteDocVar("Gone"));
        string value;
        proc.GetDocVar("Keep", out value);
        Assert.Equal("v", value);
        proc.GetDocVar("Gone", out value);
        Assert.Equal("", value);
        string[] vars;
        Assert.Equal(new[] { "HDSTD1:mod inside", "Mine:inside", "HDSTA1:ans «« esc" }, BookmarksAndVars(proc, out vars));
        Assert.Equal(new[] { "Keep=v", "HDSPANS1=s" }, vars);

        proc = new DocxFormProc();
        Assert.True(proc.Open(path));
        Assert.True(proc.SetDocVar("HDSPANS1", "s"));
        // With (true, false), the HDSTD1 bookmark and the HDSPANS1 variable are dropped while
        // HDSTA1 is kept.
        proc.PurgeSpanInfo(true, false);
        Assert.Equal(new[] { "HDSTA1:ans «« esc" }, BookmarksAndVars(proc, out vars));
        Assert.Empty(vars);

        proc = new DocxFormProc();
        Assert.True(proc.Open(path));
        // With (false, true), the reverse holds: only the HDSTD1 bookmark is kept.
        proc.PurgeSpanInfo(false, true);
        Assert.Equal(new[] { "HDSTD1:mod «F» " }, BookmarksAndVars(proc, out vars));
    }
}
