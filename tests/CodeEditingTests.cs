/*
 * Exercises the code stream of DocxFormProc. Each test builds a document in a temporary file,
 * reads it code by code forwards and backwards, edits it at the read position or between two
 * markers, and saves it to compare the paragraph texts. Walk turns any reader into one string, so
 * a single assertion checks a whole pass. Saved writes the processor to a new file and joins its
 * paragraphs with '/'. Every edit relies on the position left by the reads before it, so the count
 * and order of ReadNextCode calls decide where text goes.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;
using Code = MeldeRa.DocxBaseFormProc.DocxCode;

public class CodeEditingTests
{
    // The codes read one way until the end of the file, a code as one character: text as itself.
    static string Walk(Func<char, Tuple<Code, char>> read)
    {
        string s = "";
        // The cap of 50 codes makes a reader that never reaches EndOfFileCode fail the comparison,
        // because its string then has no closing '$', instead of looping forever.
        for (int i = 0; i < 50; i++)
        {
            // The character goes in by reference through the lambda, which returns the code
            // together with the character that the read left behind.
            Tuple<Code, char> r = read('\0');
            if (r.Item1 == Code.EndOfFileCode)
                return s + "$";
            s += r.Item1 == Code.TextCharCode ? r.Item2
                : r.Item1 == Code.BeginHdFieldCode ? '<' : r.Item1 == Code.EndHdFieldCode ? '>'
                : r.Item1 == Code.ParagraphMarkCode ? '/' : r.Item1 == Code.EndRowCode ? '|' : '?';
        }
        return s;
    }

    static string Saved(DocxFormProc proc)
    {
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output), proc.GetError());
        return string.Join("/", Docs.Paras(output));
    }

    [Fact]
    public void ReadsCodesBothWaysAndEditsAtThePosition()
    {
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.Open(Docs.Write(new OpenXmlElement[] { Docs.P("ab«F»"), Docs.Tbl(new[] { "c" }), Docs.P("d") })));
        // Neither pass contains '?', so the reader reports no other kind of code. The row end of
        // the one-cell table shows up only in the backward pass, just before the cell's paragraph
        // mark.
        Assert.Equal("ab<F>/c/d/$", Walk(c => Tuple.Create(proc.ReadNextCode(ref c), c)));
        Assert.Equal("/d|/c/>F<ba$", Walk(c => Tuple.Create(proc.ReadPrevCode(ref c), c)));

        proc = new DocxFormProc();
        Assert.True(proc.Open(Docs.Write("one two", "three")));
        char ch = '\0';
        Assert.Equal(Code.TextCharCode, proc.PeekAtNextCode(ref ch));
        Assert.Equal('o', ch);
        // Peeking does not move the position: the peek gives 'o', and after one read it gives 'n'.
        // Two more reads leave the position just past "one".
        proc.ReadNextCode(ref ch);
        proc.PeekAtNextCode(ref ch);
        Assert.Equal('n', ch);
        proc.ReadNextCode(ref ch);
        proc.ReadNextCode(ref ch);
        // The two field codes are saved as the « and » characters around X. The paragraph mark
        // after them moves " two" into a paragraph of its own.
        Assert.True(proc.Insert(Code.BeginHdFieldCode) && proc.Insert("X") && proc.InsertCode(Code.EndHdFieldCode));
        Assert.True(proc.InsertCode(Code.ParagraphMarkCode));
        // A table start cannot be inserted as a code, so the call returns false and changes
        // nothing.
        Assert.False(proc.InsertCode(Code.BeginTableCode));
        Assert.True(proc.AppendPara() && proc.Append("tail"));
        Assert.Equal("one«X»/ two/three//tail", Saved(proc));
    }

    [Fact]
    public void DeletesMarkedRangesContiguousRunsAndParagraphMarks()
    {
        char ch = '\0';
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.Open(Docs.Write("abcdef", "ghi")));
        DocxFormProcMkr start = proc.AllocMarker(), end = proc.AllocMarker();
        // Reading 'a' puts the start marker between 'a' and 'b'. Three more reads put the end
        // marker after 'd', so "bcd" goes.
        proc.ReadNextCode(ref ch);
        proc.GetPos(start);
        for (int i = 0; i < 3; i++)
            proc.ReadNextCode(ref ch);
        proc.GetPos(end);
        // Going back to the start marker and reading 'b' shows that SetPos restores the saved
        // position.
        proc.SetPos(start);
        proc.ReadNextCode(ref ch);
        Assert.Equal('b', ch);
        Assert.True(proc.Delete(ref start, ref end));
        proc.FreeMarker(start);
        proc.FreeMarker(end);
        Assert.Equal("aef/ghi", Saved(proc));

        // A bookmark wholly inside a deleted range goes with it; one that only starts there keeps its start.
        Paragraph marked = new Paragraph(new BookmarkStart { Id = "1", Name = "whole" }, new Run(new Text("de")), new BookmarkEnd { Id = "1" },
            new BookmarkStart { Id = "2", Name = "half" }, new Run(new Text("fg")));
        Paragraph ending = new Paragraph(new Run(new Text("hi")), new BookmarkEnd { Id = "2" }, new Run(new Text("jk")));
        proc = new DocxFormProc();
        Assert.True(proc.Open(Docs.Write(new OpenXmlElement[] { Docs.P("abc"), marked, ending })));
        start = proc.AllocMarker();
        end = proc.AllocMarker();
        proc.ReadNextCode(ref ch);
        proc.GetPos(start);
        // The nine codes after 'a' are b, c, a paragraph mark, d, e, f, g, a second paragraph mark
        // and h. Both marks go with them, so three paragraphs become the single "aijk".
        for (int i = 0; i < 9; i++)
            proc.ReadNextCode(ref ch);
        proc.GetPos(end);
        Assert.True(proc.Delete(ref start, ref end));
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output));
        Assert.Equal(new[] { "aijk" }, Docs.Paras(output));
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
            Assert.Equal(new[] { "half" }, doc.MainDocumentPart.Document.Descendants<BookmarkStart>().Select(b => b.Name.Value));

        proc = new DocxFormProc();
        Assert.True(proc.Open(Docs.Write("x «A» and «B» y", "z")));
        // The saved "x  y" shows that in this mode the text between the two fields goes too, not
        // just the fields themselves.
        proc.SetContiguousDeleteMode(true);
        Assert.True(proc.GetNextField() && proc.DeleteField() && proc.GetNextField() && proc.DeleteField());
        proc.SetContiguousDeleteMode(false);
        Assert.Equal("x  y/z", Saved(proc));

        proc = new DocxFormProc();
        Assert.True(proc.Open(Docs.Write("ab", "cd")));
        proc.ReadNextCode(ref ch);
        Assert.False(proc.AtEop());
        proc.ReadNextCode(ref ch);
        Assert.True(proc.AtEop() && proc.DeleteEop());
        Assert.Equal("abcd", Saved(proc));
    }
}
