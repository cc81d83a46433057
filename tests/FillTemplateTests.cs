/*
 * Tests filling templates with DocxFormProc. It finds each field in document order, reads the
 * field's text, and deletes or replaces the field at that position. The template can be opened
 * from a package file, from flat XML or as a new blank document, and can be saved to a new path or
 * back in place. The saved paragraphs are then compared, and open failures are checked for their
 * error text.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRa;
using Xunit;

public class FillTemplateTests
{
    [Fact]
    public void FillsFieldsInBodyAndTable()
    {
        string path = Docs.Write(new DocumentFormat.OpenXml.OpenXmlElement[] {
            Docs.P("Dear «Name», welcome."), Docs.Tbl(new[] { "City: «City»" }), Docs.P("«Gone»end") });
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.Open(path), proc.GetError());
        var fields = new List<string>();
        // The loop visits body paragraphs and table cells in document order, which gives Name,
        // City and Gone.
        while (proc.GetNextField())
        {
            string txt;
            Assert.True(proc.GetFieldText(out txt));
            fields.Add(txt);
            if (txt == "Name")
                Assert.True(proc.DeleteField() && proc.InsertHiddenField("Name") && proc.Insert("Ann"), proc.GetError());
            if (txt == "Gone")
                Assert.True(proc.DeleteField(), proc.GetError());
        }
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output), proc.GetError());
        Assert.Equal(new[] { "Name", "City", "Gone" }, fields);
        Assert.Equal(new[] { "Dear «Name»Ann, welcome.", "City: «City»", "end" }, Docs.Paras(output));
        using (WordprocessingDocument doc = WordprocessingDocument.Open(output, false))
            Assert.Equal("«Name»", doc.MainDocumentPart.Document.Descendants<Run>().Single(r => r.RunProperties?.Vanish != null).InnerText);
    }

    [Fact]
    public void OpensFlatXmlAndNewDocuments()
    {
        string path = Docs.Write("A «Field» here");
        string xml;
        using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
            xml = DocxFile.OpcToFlatOpc(package).ToString();
        DocxFormProc proc = new DocxFormProc();
        Assert.True(proc.OpenXml(xml), proc.GetError());
        Assert.True(proc.GetNextField());
        Assert.True(proc.DeleteField() && proc.Insert("x"));
        string output = Docs.TempPath();
        Assert.True(proc.SaveAs(output), proc.GetError());
        Assert.Equal(new[] { "A x here" }, Docs.Paras(output));

        DocxFormProc blank = new DocxFormProc();
        // An empty path opens a new document. Its one empty paragraph comes before the appended
        // one.
        Assert.True(blank.Open(""), blank.GetError());
        Assert.False(blank.GetNextField());
        Assert.True(blank.Append("typed"));
        Assert.True(blank.SaveAs(output), blank.GetError());
        Assert.Equal(new[] { "", "typed" }, Docs.Paras(output));
    }

    [Fact]
    public void ReportsOpenErrorsAndDocumentsWithoutFields()
    {
        DocxFormProc proc = new DocxFormProc();
        Assert.False(proc.Open("/nonexistent/template.docx"));
        Assert.Contains("template.docx", proc.GetError());
        // Well-formed XML that is not a package fails, and so does text that is not XML at all.
        Assert.False(proc.OpenXml("<not-a-package/>"));
        Assert.False(proc.OpenXml("not xml"));
        Assert.NotEqual("", proc.GetError());

        string path = Docs.Write("No fields at all.");
        // The same processor opens a file after its failed opens. A document without fields
        // returns false from GetNextField without setting an error.
        Assert.True(proc.Open(path), proc.GetError());
        Assert.False(proc.GetNextField());
        Assert.False(proc.HasError());
        // Save writes back to the opened path, so the appended paragraph is read from the template
        // file itself.
        Assert.True(proc.Append("added") && proc.Save(), proc.GetError());
        Assert.Equal(new[] { "No fields at all.", "added" }, Docs.Paras(path));
    }
}
