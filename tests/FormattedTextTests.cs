/*
 * Checks the text-building calls of DocxFormProc at a merge field. Each test opens a generated
 * document, finds the «F» field with GetNextField and removes it with DeleteField. It then nests
 * BeginRun and EndRun pairs around formatting, text and note calls, saves, and reads the result
 * back with the Open XML SDK. The first test checks bold, italic, superscript, hidden and colour
 * properties, and that footnote and endnote references resolve to their note text. The second
 * checks that a format change inside a run splits it, that notes survive Flush, and that a
 * DocxTextBuilder accepts text with no run begun.
 */
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;

public class FormattedTextTests
{
    [Fact]
    public void BuildsFormattedRunsAndNotesAtAField()
    {
        string path = Docs.Write("Before «F» after");
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.Open(path));
        // The && chain stops at the first false call, so one assertion covers both finding the
        // field and removing it. The runs built next take the field's place between "Before " and
        // " after".
        Assert.True(proc.GetNextField() && proc.DeleteField());
        int fn, en;
        // This outer run stays open until the EndRun at the end, and each inner BeginRun and
        // EndRun pair nests inside it, so the begin and end calls must balance.
        Assert.True(proc.BeginRun());
        Assert.True(proc.BeginRun() && proc.BeginBold() && proc.Insert("bold") && proc.EndRun());
        Assert.True(proc.BeginRun() && proc.BeginItalic() && proc.BeginSuper() && proc.BeginHidden() && proc.Insert("more") && proc.EndRun());
        // Colours are passed as red, green and blue components. The checks below expect them
        // written as six-digit hex: (255, 0, 0) becomes FF0000 for the text colour and (0, 0, 255)
        // becomes 0000FF for the shading fill.
        Assert.True(proc.BeginRun() && proc.BeginFgndColor(255, 0, 0) && proc.BeginBgndColor(0, 0, 255) && proc.Insert("red") && proc.EndRun());
        // BeginFootnoteRef hands back through fn the id that BeginFootnote must then be given,
        // which pairs the "*" mark with its note. A first argument of false makes a footnote;
        // true, as for the "+" mark, makes an endnote.
        Assert.True(proc.BeginFootnoteRef(false, out fn) && proc.Insert("*") && proc.EndFootnoteRef());
        Assert.True(proc.BeginFootnote(false, fn) && proc.Insert("foot text") && proc.EndFootnote());
        Assert.True(proc.BeginFootnoteRef(true, out en) && proc.Insert("+") && proc.EndFootnoteRef());
        Assert.True(proc.BeginFootnote(true, en) && proc.Insert("end text") && proc.EndFootnote());
        // GetError supplies the assertion message, so a failed close reports the processor's own
        // error text.
        Assert.True(proc.EndRun(), proc.GetError());
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output), proc.GetError());

        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            MainDocumentPart main = doc.MainDocumentPart;
            // Note text is written to the footnotes and endnotes parts, so the body text holds
            // only the marks "*" and "+" after the formatted runs.
            Assert.Equal("Before boldmorered*+ after", main.Document.Body.InnerText);
            Run[] runs = main.Document.Body.Descendants<Run>().ToArray();
            Run bold = runs.Single(r => r.InnerText == "bold");
            Assert.NotNull(bold.RunProperties.Bold);
            Run more = runs.Single(r => r.InnerText == "more");
            Assert.NotNull(more.RunProperties.Italic);
            Assert.Equal(VerticalPositionValues.Superscript, more.RunProperties.VerticalTextAlignment.Val.Value);
            Assert.NotNull(more.RunProperties.Vanish);
            Run red = runs.Single(r => r.InnerText == "red");
            Assert.Equal("FF0000", red.RunProperties.Color.Val.Value);
            Assert.Equal("0000FF", red.RunProperties.Shading.Fill.Value);
            // Single also proves that exactly one reference was written, and its id must match a
            // Footnote element in the footnotes part.
            long footId = main.Document.Descendants<FootnoteReference>().Single().Id.Value;
            Assert.Equal("foot text", main.FootnotesPart.Footnotes.Elements<Footnote>().Single(f => f.Id == footId).InnerText);
            long endId = main.Document.Descendants<EndnoteReference>().Single().Id.Value;
            Assert.Equal("end text", main.EndnotesPart.Endnotes.Elements<Endnote>().Single(f => f.Id == endId).InnerText);
        }
    }

    [Fact]
    public void StartsANewRunWhenTheFormatChangesAndKeepsNotesOverFlushes()
    {
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.Open(Docs.Write("Before «F» after")));
        Assert.True(proc.GetNextField() && proc.DeleteField());
        // The format changes inside one run: "plain" is inserted before BeginBold, and the checks
        // below expect it in a run of its own without bold.
        Assert.True(proc.BeginRun() && proc.Insert("plain") && proc.BeginBold() && proc.Insert("bold") && proc.EndRun());
        int fn;
        // Each pass adds a footnote and then calls Flush. The saved footnotes part must still hold
        // both notes, in the order they were inserted.
        foreach (string text in new[] { "one", "two" })
        {
            Assert.True(proc.BeginRun());
            Assert.True(proc.BeginFootnoteRef(false, out fn) && proc.Insert("*") && proc.EndFootnoteRef());
            Assert.True(proc.BeginFootnote(false, fn) && proc.Insert(text) && proc.EndFootnote() && proc.EndRun());
            proc.Flush();
        }
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output), proc.GetError());
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            Run[] runs = doc.MainDocumentPart.Document.Body.Descendants<Run>().ToArray();
            Assert.Null(runs.Single(r => r.InnerText == "plain").RunProperties.Bold);
            Assert.NotNull(runs.Single(r => r.InnerText == "bold").RunProperties.Bold);
            // The expected sequence has exactly two entries, so the part may hold no other
            // footnote element besides the two inserted notes.
            Assert.Equal(new[] { "one", "two" }, doc.MainDocumentPart.FootnotesPart.Footnotes.Elements<Footnote>().Select(f => f.InnerText));
        }

        // text inserted before any run is begun stands in a plain run
        DocxTextBuilder builder = new DocxMarkupViewProc().CreateTextBuilder();
        // A builder taken from a fresh DocxMarkupViewProc, with no file opened, is enough here.
        // GetParagraphs then returns exactly one paragraph.
        Assert.True(builder.Insert("bare"));
        Assert.Equal("bare", builder.GetParagraphs().Single().InnerText);
    }
}
