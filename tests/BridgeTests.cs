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
        CDocxTextBuilder* c = (CDocxTextBuilder*)NativeHost.Alloc(8);
        part::bg* slot = (part::bg*)((int)c + 4);
        Bridge.ut(slot);
        Bridge.uv(slot, view.CreateTextBuilder());
        Bridge.tv(c);
        int id;
        fixed (char* text = "styled", mark = "1", note = "note text")
        {
            Assert.True(Bridge.ty(c) && Bridge.uc(c) && Bridge.ud(c) && Bridge.ue(c));
            Assert.True(Bridge.uf(c, 255, 0, 0) && Bridge.ug(c, 0, 0, 255) && Bridge.tx(c, text));
            Assert.True(Bridge.uk(c, false, &id) && Bridge.tx(c, mark) && Bridge.ul(c));
            Assert.True(Bridge.uh(c, false, id) && Bridge.tx(c, note) && Bridge.ui(c) && Bridge.tz(c));
        }
        DocxTextBuilder builder = Bridge.tw(c);
        Run run = builder.GetParagraphs().Single().Elements<Run>().First(r => r.InnerText == "styled");
        Assert.True(run.RunProperties.Bold != null && run.RunProperties.Italic != null && run.RunProperties.VerticalTextAlignment != null);
        Assert.Equal("FF0000", run.RunProperties.Color.Val.Value);
        Assert.Equal("0000FF", run.RunProperties.Shading.Fill.Value);
        DocxTextBuilder.NoteContent content = builder.GetFootnoteList().Single();
        Assert.Equal(id, content.Id);
        Assert.Equal("note text", content.ParaList.Single().InnerText);
        Bridge.uu(slot);
    }

    [Fact]
    public void DotCommandWrapperEditsAndSavesItsDocument()
    {
        string path = Docs.Write("ab «B»bold«/B»", "end");
        CDocxDotCmdFormProc* c = (CDocxDotCmdFormProc*)NativeHost.Alloc(48);
        part::k* slot = (part::k*)((int)c + 40);
        Bridge.nr(slot);
        Bridge.nt(slot, new DocxDotCodeFormProc(path));
        bool isChar;
        int ch;
        Assert.True(Bridge.mg(c, &isChar, &ch, false) && isChar && ch == 'a');
        Assert.True(Bridge.mh(c, &isChar, &ch) && ch == 'b');
        string output = Docs.TempPath();
        string field;
        DocxBaseFormProc.BoundaryType boundary;
        fixed (char* text = "x", name = "Var", value = "1", cell = "cell", file = output)
        {
            Assert.True(Bridge.mx(c, text) && Bridge.mx(c, HDSymbol.EmDash) && Bridge.mx(c, HDSymbol.SgType));
            Assert.False(Bridge.mx(c, HDSymbol.Unknown));
            // the host's field reader lies outside this part: the test reads the dot codes itself
            Assert.True(Bridge.nv(slot).GetNextField(out field, true, DocxBaseFormProc.DestDepthOption.AllDest, out boundary));
            Assert.True(Bridge.ml(c, HDCharProp.CP_BOLD));
            Assert.True(Bridge.nv(slot).GetNextField(out field, true, DocxBaseFormProc.DestDepthOption.AllDest, out boundary));
            Assert.True(Bridge.mm(c, HDCharProp.CP_BOLD));
            part::CDocxTblRowDef* rowDef = (part::CDocxTblRowDef*)NativeHost.Alloc(8);
            part::m* rowSlot = (part::m*)((int)rowDef + 4);
            Bridge.od(Bridge.ob(rowSlot), new DocxDotCodeFormProc.DocxTblRowDef());
            Bridge.lw(rowDef, 1);
            Assert.True(Bridge.ng(c));
            Assert.True(Bridge.nv(slot).BeginRow(Bridge.oe(rowSlot))); // the host's BeginRow wrapper lies outside this part too
            Assert.True(Bridge.ni(c) && Bridge.mx(c, cell) && Bridge.nj(c) && Bridge.nk(c) && Bridge.nl(c));
            Assert.True(Bridge.no(c, name, value));
            Assert.True(Bridge.mb(c, file));
        }
        Bridge.ns(slot);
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
        part::j* slot = (part::j*)((int)c + 184);
        Bridge.up(slot);
        fixed (char* file = Docs.Write("A «First» b «Second»"))
            Bridge.pw(c, file, true);
        DocxFormProc proc = Bridge.nq(slot);
        string field;
        Assert.True(proc.GetNextField());
        Assert.True(proc.GetFieldText(out field));
        Assert.Equal("First", field);
        CDocXFormProc* copy = (CDocXFormProc*)NativeHost.Alloc(192);
        Bridge.up((part::j*)((int)copy + 184));
        Assert.True(Bridge.pt(copy, c) == copy);
        Assert.Same(proc, Bridge.nq((part::j*)((int)copy + 184)));

        DocxFormProcMkr mkr = proc.AllocMarker();
        CDocXFormProcMkr* formMkr = (CDocXFormProcMkr*)NativeHost.Alloc(16);
        CDocxDotCmdMkr* dotMkr = (CDocxDotCmdMkr*)NativeHost.Alloc(8);
        foreach (part::l* mkrSlot in new[] { (part::l*)((int)formMkr + 4), (part::l*)((int)dotMkr + 4) })
            Bridge.nw(mkrSlot);
        Assert.False(Bridge.pm(formMkr) || Bridge.ls(dotMkr));
        foreach (part::l* mkrSlot in new[] { (part::l*)((int)formMkr + 4), (part::l*)((int)dotMkr + 4) })
            Bridge.ny(mkrSlot, mkr);
        Assert.True(Bridge.pm(formMkr) && Bridge.ls(dotMkr));
        Assert.Same(mkr, Bridge.pn(formMkr));
        Assert.Same(mkr, Bridge.lt(dotMkr));
    }
}
