/*
 * Drives Module1's bridge functions from the part assembly against live MeldeRa objects. Each test
 * allocates raw memory for a wrapper object with NativeHost.Alloc, constructs a gcroot slot at the
 * offset the bridge reads, and assigns the managed object to it. It then calls bridge functions
 * with the wrapper pointer and checks the outcome, either through the managed object or by
 * reopening the saved DOCX. GcRootDestruct releases each slot when the test is done.
 */
extern alias part;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;
using Bridge = part::Module1;
using CDocxTextBuilder = part::CDocxTextBuilder;
using CDocxDotCmdFormProc = part::CDocxDotCmdFormProc;
using CDocXFormProc = part::CDocXFormProc;
using CDocXFormProcMkr = part::CDocXFormProcMkr;
using CDocxDotCmdMkr = part::CDocxDotCmdMkr;
using CDocxModelToHdTplFormProc = part::CDocxModelToHdTplFormProc;
using IMarkupToHDTplMkr = part::IMarkupToHDTplMkr;
using HDCharProp = part::HDFormProc.CharProp;
using HDSymbol = part::HDFormProc.SymbolCode;

public unsafe class BridgeTests
{
    [Fact]
    public void TextBuilderWrapperBuildsARunAndANote()
    {
        DocxMarkupViewProc view = new DocxMarkupViewProc();
        Assert.True(view.OpenFile(Docs.Write("«F»")));
        // The 8-byte wrapper keeps its gcroot slot at offset 4, and the bridge reaches the
        // DocxTextBuilder through that slot.
        CDocxTextBuilder* c = (CDocxTextBuilder*)NativeHost.Alloc(8);
        part::GcRootDocxTextBuilder* slot = (part::GcRootDocxTextBuilder*)((int)c + 4);
        Bridge.GcRootConstruct(slot);
        Bridge.GcRootAssign(slot, view.CreateTextBuilder());
        Bridge.Clear(c);
        int id;
        fixed (char* text = "styled", mark = "1", note = "note text")
        {
            Assert.True(Bridge.BeginRun(c) && Bridge.BeginBold(c) && Bridge.BeginItalic(c) && Bridge.BeginSuper(c));
            Assert.True(Bridge.BeginFgndColor(c, 255, 0, 0) && Bridge.BeginBgndColor(c, 0, 0, 255) && Bridge.Insert(c, text));
            // BeginFootnoteRef returns the new note id through &id. BeginFootnote takes that same
            // id, which pairs the reference with the note body, as the NoteContent.Id check
            // confirms.
            Assert.True(Bridge.BeginFootnoteRef(c, false, &id) && Bridge.Insert(c, mark) && Bridge.EndFootnoteRef(c));
            Assert.True(Bridge.BeginFootnote(c, false, id) && Bridge.Insert(c, note) && Bridge.EndFootnote(c) && Bridge.EndRun(c));
        }
        DocxTextBuilder builder = Bridge.GetTextBuilder(c);
        Run run = builder.GetParagraphs().Single().Elements<Run>().First(r => r.InnerText == "styled");
        // Superscript appears as VerticalTextAlignment. The RGB arguments come back as hex:
        // 255,0,0 becomes FF0000 for the text colour and 0,0,255 becomes 0000FF for the shading
        // fill.
        Assert.True(run.RunProperties.Bold != null && run.RunProperties.Italic != null && run.RunProperties.VerticalTextAlignment != null);
        Assert.Equal("FF0000", run.RunProperties.Color.Val.Value);
        Assert.Equal("0000FF", run.RunProperties.Shading.Fill.Value);
        DocxTextBuilder.NoteContent content = builder.GetFootnoteList().Single();
        Assert.Equal(id, content.Id);
        Assert.Equal("note text", content.ParaList.Single().InnerText);
        Bridge.GcRootDestruct(slot);
    }

    [Fact]
    public void DotCommandWrapperEditsAndSavesItsDocument()
    {
        string path = Docs.Write("ab «B»bold«/B»", "end");
        CDocxDotCmdFormProc* c = (CDocxDotCmdFormProc*)NativeHost.Alloc(48);
        // This wrapper is 48 bytes, with its slot at offset 40.
        part::GcRootDocxDotCodeFormProc* slot = (part::GcRootDocxDotCodeFormProc*)((int)c + 40);
        Bridge.GcRootConstruct(slot);
        Bridge.GcRootAssign(slot, new DocxDotCodeFormProc(path));
        bool isChar;
        int ch;
        // After GetNextEntity returns 'a', the current entity is 'b', so the inserts that follow
        // land between the two. That is why the body starts with "ax—§b".
        Assert.True(Bridge.GetNextEntity(c, &isChar, &ch, false) && isChar && ch == 'a');
        Assert.True(Bridge.GetCurEntity(c, &isChar, &ch) && ch == 'b');
        string output = Docs.TempPath();
        string field;
        DocxBaseFormProc.BoundaryType boundary;
        fixed (char* text = "x", name = "Var", value = "1", cell = "cell", file = output)
        {
            Assert.True(Bridge.Insert(c, text) && Bridge.Insert(c, HDSymbol.EmDash) && Bridge.Insert(c, HDSymbol.SgType));
            // EmDash and SgType come out as — and §, but Insert returns false for
            // SymbolCode.Unknown.
            Assert.False(Bridge.Insert(c, HDSymbol.Unknown));
            // the host's field reader lies outside this part: the test reads the dot codes itself
            Assert.True(Bridge.GcRootDeref(slot).GetNextField(out field, true, DocxBaseFormProc.DestDepthOption.AllDest, out boundary));
            // The two field reads step over «B» and «/B». The bold property set between them
            // covers exactly the run "bold", which the Run check after saving confirms.
            Assert.True(Bridge.BeginCharProp(c, HDCharProp.CP_BOLD));
            Assert.True(Bridge.GcRootDeref(slot).GetNextField(out field, true, DocxBaseFormProc.DestDepthOption.AllDest, out boundary));
            Assert.True(Bridge.EndCharProp(c, HDCharProp.CP_BOLD));
            part::CDocxTblRowDef* rowDef = (part::CDocxTblRowDef*)NativeHost.Alloc(8);
            part::GcRootDocxTblRowDef* rowSlot = (part::GcRootDocxTblRowDef*)((int)rowDef + 4);
            // The row definition is 8 bytes with its slot at offset 4. Construction and assignment
            // fit in one expression because GcRootConstruct returns the slot. SetColCnt gives the
            // row one column, matching the single cell written below.
            Bridge.GcRootAssign(Bridge.GcRootConstruct(rowSlot), new DocxDotCodeFormProc.DocxTblRowDef());
            Bridge.SetColCnt(rowDef, 1);
            Assert.True(Bridge.BeginTable(c));
            Assert.True(Bridge.GcRootDeref(slot).BeginRow(Bridge.GcRootGet(rowSlot))); // the host's BeginRow wrapper lies outside this part too
            Assert.True(Bridge.BeginCell(c) && Bridge.Insert(c, cell) && Bridge.EndCell(c) && Bridge.EndRow(c) && Bridge.EndTable(c));
            Assert.True(Bridge.SetDocVar(c, name, value));
            Assert.True(Bridge.SaveAs(c, file));
        }
        Bridge.GcRootDestruct(slot);
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            Body body = doc.MainDocumentPart.Document.Body;
            Assert.StartsWith("ax—§b bold", body.InnerText);
            Assert.NotNull(body.Descendants<Run>().Single(r => r.InnerText == "bold").RunProperties.Bold);
            Assert.Equal("cell", body.Descendants<TableCell>().Single().InnerText);
            Assert.Equal("1", doc.MainDocumentPart.DocumentSettingsPart.Settings.Descendants<DocumentVariable>().Single(v => v.Name == "Var").Val.Value);
        }
    }

    [Fact]
    public void FormProcAndMarkerWrappersReachTheirTargets()
    {
        CDocXFormProc* c = (CDocXFormProc*)NativeHost.Alloc(192);
        // This wrapper is 192 bytes, with its slot at offset 184. Open fills that slot, so
        // GcRootGet then yields the DocxFormProc that Open created.
        part::GcRootDocxFormProc* slot = (part::GcRootDocxFormProc*)((int)c + 184);
        Bridge.GcRootConstruct(slot);
        fixed (char* file = Docs.Write("A «First» b «Second»"))
            Bridge.Open(c, file, true);
        DocxFormProc proc = Bridge.GcRootGet(slot);
        string field;
        Assert.True(proc.GetNextField());
        Assert.True(proc.GetFieldText(out field));
        Assert.Equal("First", field);
        CDocXFormProc* copy = (CDocXFormProc*)NativeHost.Alloc(192);
        Bridge.GcRootConstruct((part::GcRootDocxFormProc*)((int)copy + 184));
        // DocXFormProcConstruct acts as a copy constructor: it returns its target, and the copy's
        // slot points to the same DocxFormProc rather than a new one.
        Assert.True(Bridge.DocXFormProcConstruct(copy, c) == copy);
        Assert.Same(proc, Bridge.GcRootGet((part::GcRootDocxFormProc*)((int)copy + 184)));

        DocxFormProcMkr mkr = proc.AllocMarker();
        CDocXFormProcMkr* formMkr = (CDocXFormProcMkr*)NativeHost.Alloc(16);
        CDocxDotCmdMkr* dotMkr = (CDocxDotCmdMkr*)NativeHost.Alloc(8);
        foreach (part::GcRootDocxFormProcMkr* mkrSlot in new[] { (part::GcRootDocxFormProcMkr*)((int)formMkr + 4), (part::GcRootDocxFormProcMkr*)((int)dotMkr + 4) })
            Bridge.GcRootConstruct(mkrSlot);
        // Both marker wrappers keep their slot at offset 4. IsValid is false while the slot is
        // empty and true once a marker is assigned, and GetMkr then returns that same marker.
        Assert.False(Bridge.IsValid(formMkr) || Bridge.IsValid(dotMkr));
        foreach (part::GcRootDocxFormProcMkr* mkrSlot in new[] { (part::GcRootDocxFormProcMkr*)((int)formMkr + 4), (part::GcRootDocxFormProcMkr*)((int)dotMkr + 4) })
            Bridge.GcRootAssign(mkrSlot, mkr);
        Assert.True(Bridge.IsValid(formMkr) && Bridge.IsValid(dotMkr));
        Assert.Same(mkr, Bridge.GetMkr(formMkr));
        Assert.Same(mkr, Bridge.GetMkr(dotMkr));
    }
}
