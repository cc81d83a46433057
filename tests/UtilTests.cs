/*
 * Tests DocxUtil helpers and the smart-tag handling of DocxFormProc. FlatXml turns a saved package
 * into one flat XML string with DocxFile.OpcToFlatOpc. RemoveEndingEmptyDocxPara edits that string
 * in place, and the edited string is reopened with OpenXml to see which paragraphs remain. The
 * second test opens a document whose field sits inside a smart tag and checks that the saved copy
 * keeps the run but not the tag.
 */
using System.IO;
using System.IO.Packaging;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;

public class UtilTests
{
    /// <summary>
    /// DisableFormatting keeps the flat XML on one line, without added indentation.
    /// </summary>
    static string FlatXml(string path)
    {
        using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
            return DocxFile.OpcToFlatOpc(package).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
    }

    [Fact]
    public void RemovesOnlyAnEmptyEndingParagraphFromFlatXml()
    {
        string xml = FlatXml(Docs.Write(new OpenXmlElement[] { Docs.P("text"), new Paragraph() }));
        Assert.True(DocxUtil.RemoveEndingEmptyDocxPara(ref xml));
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.OpenXml(xml), proc.GetError());
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output));
        Assert.Equal(new[] { "text" }, Docs.Paras(output));

        // A last paragraph that holds a run is not removed: the call returns false and leaves the
        // string exactly as it was.
        string withRun = FlatXml(Docs.Write("text", "last"));
        string before = withRun;
        Assert.False(DocxUtil.RemoveEndingEmptyDocxPara(ref withRun));
        Assert.Equal(before, withRun);
        // Input that is not a flat package also returns false.
        string notFlat = "<doc/>";
        Assert.False(DocxUtil.RemoveEndingEmptyDocxPara(ref notFlat));
    }

    [Fact]
    public void StripsSmartTagsOnOpenAndReadsTheValidationSetting()
    {
        Paragraph para = new Paragraph();
        para.InnerXml = "<w:smartTag xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" w:uri=\"u\" w:element=\"City\">" +
            "<w:smartTagPr/><w:r><w:t>Oslo «F»</w:t></w:r></w:smartTag>";
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.Open(Docs.Write(new OpenXmlElement[] { para })));
        // Finding the field shows that the run inside the tag was reached. The saved copy shows
        // the run unwrapped with its text intact.
        Assert.True(proc.GetNextField());
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output));
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
        {
            Paragraph saved = doc.MainDocumentPart.Document.Body.Elements<Paragraph>().Single();
            Assert.Equal("Oslo «F»", saved.Elements<Run>().Single().InnerText);
            Assert.DoesNotContain("smartTag", saved.OuterXml);
        }
        // No setting is changed in this test, and validation is reported as disabled.
        Assert.False(DocxUtil.IsDocxValidationEnabled());
    }
}
