/*
 * Tests DocxDotCodeFormProc, which edits a document at the fields it finds. Next finds a field and
 * returns its text, by default deleting the field. The test then applies formatting, inserts a
 * link, symbols, a table, a break, a document variable and a file at that point. The second test
 * wraps an already open DocxFormProc and steps through single characters. Its edits show up when
 * the wrapped processor saves.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;
using BT = MeldeRa.DocxBaseFormProc.BoundaryType;
using DD = MeldeRa.DocxBaseFormProc.DestDepthOption;

public class DotCodeTests
{
    static string Next(DocxDotCodeFormProc proc, bool delete = true)
    {
        string text;
        BT boundary;
        // Returns null once no field is left. The delete flag decides whether the field's own text
        // stays in the document.
        return proc.GetNextField(out text, delete, DD.AllDest, out boundary) ? text : null;
    }

    static Run RunOf(Body body, string text)
    {
        return body.Descendants<Run>().Single(r => r.InnerText == text);
    }

    [Fact]
    public void ProcessesDotCodesIntoFormattingTablesAndSymbols()
    {
        Paragraph sized = new Paragraph(new Run(new RunProperties(new FontSize { Val = "20" }), new Text("«Z»zoom«/Z» «L»link«/L»")));
        Paragraph end = Docs.P("end");
        end.Append(new Run(new CommentReference { Id = "0" }));
        string path = Docs.Write(new OpenXmlElement[] { Docs.P("x «B»bold«I»ital«U»under«C»caps«/C»«/U»«/I»«/B» y"), sized, Docs.P("«SYM»"), Docs.P("«TBL»"), end }, main =>
        {
            main.AddNewPart<WordprocessingCommentsPart>().Comments = new Comments(new Comment(Docs.P("a comment")) { Id = "0", Author = "a" });
            // a character style without the default attribute, then the default one, then the hyperlink style
            main.StyleDefinitionsPart.Styles.Append(new Style(new StyleName { Val = "Emphasis" }) { StyleId = "Emphasis", Type = StyleValues.Character },
                new Style(new StyleName { Val = "Default Paragraph Font" }) { StyleId = "DefaultParagraphFont", Type = StyleValues.Character, Default = true },
                new Style(new StyleName { Val = "Hyperlink" }) { StyleId = "Hyperlink", Type = StyleValues.Character });
        });
        DocxDotCodeFormProc proc = new DocxDotCodeFormProc(path);
        // Each of the four opening fields starts one property, and the closing fields end them in
        // reverse order, so each run gets the matching property.
        foreach (CharProp prop in new[] { CharProp.CP_BOLD, CharProp.CP_ITALICS, CharProp.CP_UNDERLINE, CharProp.CP_CAPS })
        {
            Assert.NotNull(Next(proc));
            Assert.True(proc.BeginCharProp(prop));
        }
        foreach (CharProp prop in new[] { CharProp.CP_CAPS, CharProp.CP_UNDERLINE, CharProp.CP_ITALICS, CharProp.CP_BOLD })
        {
            Assert.NotNull(Next(proc));
            Assert.True(proc.EndCharProp(prop));
        }
        Assert.Equal("Z", Next(proc));
        Assert.True(proc.BeginFontZoom(200));
        Assert.Equal("/Z", Next(proc));
        Assert.True(proc.EndFontZoom());
        Assert.Equal("L", Next(proc));
        // The document already has a Hyperlink style, and the saved styles still contain exactly
        // one, so the link adds no duplicate.
        Assert.True(proc.BeginLink("http://example.com/"));
        Assert.Equal("/L", Next(proc));
        Assert.True(proc.EndLink());
        Assert.Equal("SYM", Next(proc));
        // Distinct drops the repeated values that enum aliases would give, so each symbol is
        // inserted once. Only Unknown is refused.
        foreach (DocxDotCodeFormProc.SymbolCode code in Enum.GetValues(typeof(DocxDotCodeFormProc.SymbolCode)).Cast<DocxDotCodeFormProc.SymbolCode>().Distinct())
            Assert.Equal(code != DocxDotCodeFormProc.SymbolCode.Unknown, proc.Insert(code));
        Assert.True(proc.Insert(DocxDotCodeFormProc.SymbolCode.LsQuote) && proc.Insert(DocxDotCodeFormProc.SymbolCode.PgType));
        Assert.Equal("TBL", Next(proc));
        // Every step returns true: a two-column row with two cells, each filled with text.
        Assert.True(proc.BeginTable() && proc.BeginRow(new DocxDotCodeFormProc.DocxTblRowDef { ColCnt = 2 }));
        Assert.True(proc.BeginCell() && proc.Insert("c1") && proc.EndCell() && proc.BeginCell() && proc.Insert("c2") && proc.EndCell());
        Assert.True(proc.EndRow() && proc.EndTable());
        string none;
        BT boundary;
        // the comment is read on the way
        Assert.True(proc.GetNextField(out none, true, DD.AllDest, out boundary) && boundary == BT.DestStart);
        Assert.True(proc.GetNextField(out none, true, DD.AllDest, out boundary) && boundary == BT.DestEnd);
        // After the comment's start and end, no field is left.
        Assert.Null(Next(proc));
        Assert.True(proc.AppendDefaultBreak("after break"));
        Assert.True(proc.SetDocVar("V", "1"));
        // A document built by InsertFileTests is inserted; the saved body then holds a Blip that
        // refers to an image part.
        Assert.True(proc.InsertFile(InsertFileTests.WriteRichDoc("image")), proc.GetError());
        // A path that is neither a document nor a known image type is refused with this message.
        Assert.False(proc.InsertFile("/notes.txt"));
        Assert.Equal("Unsupported image file type.", proc.GetError());
        // A document path that does not exist fails, and its path appears in the error.
        Assert.False(proc.InsertFile("/missing.docx"));
        Assert.Contains("/missing.docx", proc.GetError());
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output));
        proc.Close();

        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            Body body = doc.MainDocumentPart.Document.Body;
            // The formatting fields were deleted as they were found, so the texts join directly.
            Assert.StartsWith("x boldital", body.InnerText);
            Assert.NotNull(RunOf(body, "bold").RunProperties.Bold);
            Assert.NotNull(RunOf(body, "ital").RunProperties.Italic);
            Assert.NotNull(RunOf(body, "under").RunProperties.Underline);
            Assert.NotNull(RunOf(body, "caps").RunProperties.Caps);
            Assert.Equal("60", RunOf(body, "zoom").RunProperties.FontSize.Val.Value);
            Hyperlink link = body.Descendants<Hyperlink>().Single();
            Assert.Equal("link", link.InnerText);
            Assert.Single(doc.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>(), st => st.StyleName.Val == "Hyperlink");
            Assert.Equal("http://example.com/", doc.MainDocumentPart.HyperlinkRelationships.Single(r => r.Id == link.Id).Uri.ToString());
            Assert.Contains("‘“\u00A0¶’”§•–—…‘¶", string.Concat(body.Descendants<Text>().Select(t => t.Text)));
            Assert.Single(body.Descendants<NoBreakHyphen>());
            Assert.Single(body.Descendants<TabChar>());
            Assert.Contains(body.Descendants<Break>(), b => b.Type != null && b.Type.Value == BreakValues.Page);
            Assert.Equal(new[] { "c1", "c2" }, body.Descendants<TableCell>().Select(c => c.InnerText));
            Assert.Contains(body.Elements<Paragraph>(), p => p.InnerText == "after break");
            Assert.IsType<ImagePart>(doc.MainDocumentPart.GetPartById(body.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().Single().Embed));
            Assert.Equal("1", doc.MainDocumentPart.DocumentSettingsPart.Settings.Descendants<DocumentVariable>().Single(v => v.Name == "V").Val.Value);
        }
    }

    [Fact]
    public void EditsEntitiesOnADocumentOpenedByAFormProc()
    {
        DocxFormProc formProc = new DocxFormProc();
        Paragraph para = new Paragraph(new Run(new Text("ab")), new Run(new Text("cd «Keep» efgh")));
        Assert.True(formProc.Open(Docs.Write(new OpenXmlElement[] { para })));
        // The wrapper works on the document that formProc opened, and formProc saves the result.
        DocxDotCodeFormProc proc = new DocxDotCodeFormProc(formProc);
        bool isChar;
        char ch;
        Assert.True(proc.GetNextEntity(out isChar, out ch, false) && isChar);
        Assert.Equal('a', ch);
        // After 'a' has been read, the current entity is the next one, 'b'. Setting it to 'B'
        // shows up in the next read, which crosses from the "ab" run into "cd".
        Assert.True(proc.GetCurEntity(out isChar, out ch));
        Assert.Equal('b', ch);
        Assert.True(proc.SetEntityChar('B'));
        proc.GetNextEntity(out isChar, out ch, false);
        Assert.Equal('B', ch);
        Assert.True(proc.GetCurEntity(out isChar, out ch));
        Assert.Equal('c', ch);
        proc.GetNextEntity(out isChar, out ch, false);
        Assert.Equal('c', ch);
        // The saved "aBc«Keep» efgh" shows that these two deletes removed the 'd' and the space
        // after it, while the 'c' stayed.
        Assert.True(proc.DeleteCurChar());
        Assert.True(proc.GetPrevEntity(out isChar, out ch));
        Assert.Equal('c', ch);
        Assert.True(proc.DeleteCurEntity());
        // Passing false keeps «Keep» in the saved text.
        Assert.Equal("Keep", Next(proc, false));
        // With true as the last argument, the read after the field gives 'e' and not the space
        // that remains before it.
        Assert.True(proc.GetNextEntity(out isChar, out ch, true));
        Assert.Equal('e', ch);

        string output = Docs.TempPath();
        Assert.True(formProc.SaveAs(output));
        Assert.Equal(new[] { "aBc«Keep» efgh" }, Docs.Paras(output));
    }
}
