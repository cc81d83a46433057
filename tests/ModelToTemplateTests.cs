/*
 * Drives DocxModelToHdTplFormProc, which reads a Word document and reports its content to a maker
 * through callbacks. The first test passes a native maker, allocated by NativeHost and wrapped in
 * CMarkupToHdTplParserWrapper, and compares the text that maker records. That text holds document
 * variables in braces, then characters, line breaks, paragraph ends, and cell and row marks. The
 * second test plays the maker in managed code: its OnChar edits the model through the processor
 * and the native bridge while Read is still running. The saved paragraphs and the surviving
 * bookmark show the result.
 */
extern alias part;
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;
using Bridge = part::Module1;
using CDocxModelToHdTplFormProc = part::CDocxModelToHdTplFormProc;
using IMarkupToHDTplMkr = part::IMarkupToHDTplMkr;

public unsafe class ModelToTemplateTests
{
    [Fact]
    public void ReadsTheModelIntoTheHostsMaker()
    {
        Paragraph first = new Paragraph(new Run(new Text("ab"), new Break(), new Text("c")));
        string path = Docs.Write(new OpenXmlElement[] { first, Docs.P("d"), Docs.Tbl(new[] { "e", "f" }, new[] { "g", "h" }), Docs.P("i") },
            main => main.DocumentSettingsPart.Settings.Append(new DocumentVariables(new DocumentVariable { Name = "name", Val = "value" })));
        // Alloc returns a zeroed native block that serves as the maker; GetText returns what the
        // processor reported to it.
        IMarkupToHDTplMkr* maker = (IMarkupToHDTplMkr*)NativeHost.Alloc(8);
        DocxModelToHdTplFormProc proc = new DocxModelToHdTplFormProc(new part::CMarkupToHdTplParserWrapper(maker));
        Assert.True(proc.Open(path, false));
        Assert.True(proc.Read());
        // The variable from the settings part comes first, then "ab", the break as ↵, and "c" with
        // ¶ ending the paragraph. Each table cell is followed by its two zero-based indexes and
        // each row by its index.
        Assert.Equal("{name=value}ab↵c¶d¶e[cell 0,0]f[cell 0,1][row 0]g[cell 1,0]h[cell 1,1][row 1]i¶", maker->GetText());

        // a document without settings has no variables to read
        maker = (IMarkupToHDTplMkr*)NativeHost.Alloc(8);
        proc = new DocxModelToHdTplFormProc(new part::CMarkupToHdTplParserWrapper(maker));
        // With the settings part deleted, Read still succeeds and reports only the text.
        Assert.True(proc.Open(Docs.Write(new OpenXmlElement[] { Docs.P("x") }, main => main.DeletePart(main.DocumentSettingsPart)), false));
        Assert.True(proc.Read());
        Assert.Equal("x¶", maker->GetText());
    }

    // Plays the host's maker calling back into the processor through its wrapper while the model is read.
    class EditingMaker : ICSMarkupToHDTplParser
    {
        /// <summary>
        /// The processor whose model OnChar edits. It is set after construction because the
        /// processor itself takes this maker as its parser.
        /// </summary>
        internal DocxModelToHdTplFormProc Proc;
        /// <summary>
        /// The native wrapper that Bridge.Insert and Bridge.SetError call through; its slot at
        /// offset 4 holds a GC root to Proc.
        /// </summary>
        internal CDocxModelToHdTplFormProc* Wrapper;
        /// <summary>
        /// A position marker, filled at 'e' and again at 'h', that the delete calls start from.
        /// </summary>
        readonly DocxModelToHdTplFormProcMkr _from = new DocxModelToHdTplFormProcMkr();

        /// <summary>
        /// Traced on the test document: at 'a' an "X" goes in after it, giving "aXbc". At 'e' the
        /// position is stored, and at 'f' Delete removes from there through the current character,
        /// leaving "d". At 'h' the position is stored again and DeleteToEnd drops "hi" and the last
        /// paragraph "jkl", leaving "g".
        /// </summary>
        public bool OnChar(char ch, bool inTbl)
        {
            if (ch == 'a')
                fixed (char* text = "X")
                    return Bridge.Insert(Wrapper, text);
            // 'h' passes this test and also reaches the DeleteToEnd branch, so its position is
            // stored before the delete starts from it.
            if (ch == 'e' || ch == 'h')
                Proc.GetCharPos(_from);
            if (ch == 'f')
                return Proc.Delete(_from);
            if (ch == 'h')
                return Proc.DeleteToEnd(_from);
            return true;
        }

        /// <summary>
        /// The other callbacks accept everything, so reading continues.
        /// </summary>
        public bool OnBeginParse() { return true; }
        public bool OnCell(uint col, uint row) { return true; }
        public bool OnBreak(BreakType type, bool inTbl) { return true; }
        public bool OnEndParse() { return true; }
        public bool OnDocVar(string name, string value) { return true; }
        public void OnTableRow(int nRow) { }
    }

    [Fact]
    public void EditsTheModelWhileItIsRead()
    {
        // a bookmark starts inside the deleted range and ends outside it
        string path = Docs.Write(new OpenXmlElement[] { Docs.P("abc"), new Paragraph(new Run(new Text("de")), new BookmarkStart { Id = "1", Name = "kept" }, new Run(new Text("f"))),
            new Paragraph(new BookmarkEnd { Id = "1" }, new Run(new Text("ghi"))), Docs.P("jkl") });
        EditingMaker maker = new EditingMaker();
        maker.Proc = new DocxModelToHdTplFormProc(maker);
        // A second native block stands for the wrapper. Its GC root slot is built and assigned to
        // Proc so that bridge calls can reach the managed processor.
        maker.Wrapper = (CDocxModelToHdTplFormProc*)NativeHost.Alloc(8);
        // Casting the pointer to int keeps the whole address only because NativeHost maps below 2
        // GB.
        part::GcRootDocxModelToHdTplFormProc* slot = (part::GcRootDocxModelToHdTplFormProc*)((int)maker.Wrapper + 4);
        Bridge.GcRootAssign(Bridge.GcRootConstruct(slot), maker.Proc);
        Assert.True(maker.Proc.Open(path, true));
        Assert.True(maker.Proc.Read());
        // An error set through the native wrapper must surface in the managed processor's
        // GetError.
        fixed (char* error = "stopped")
            Bridge.SetError(maker.Wrapper, error);
        string text;
        maker.Proc.GetError(out text);
        Assert.Equal("stopped", text);
        string output = Docs.TempPath();
        Assert.True(maker.Proc.WriteTo(output));
        Assert.Equal(new[] { "aXbc", "d", "g" }, Docs.Paras(output));
        // The bookmark start sat between "e" and "f", inside the deleted span, yet it must remain
        // the one bookmark start, named "kept".
        using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(output, false))
            Assert.Equal("kept", System.Linq.Enumerable.Single(doc.MainDocumentPart.Document.Descendants<BookmarkStart>()).Name.Value);
    }
}
