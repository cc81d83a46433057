using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

// Builds the test documents in code and reads the saved ones back.
static class Docs
{
    public static string TempPath(string ext = ".docx")
    {
        // A random file name keeps documents from separate tests from overwriting each other.
        return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ext);
    }

    public static Paragraph P(string text)
    {
        // Preserve keeps leading and trailing spaces that XML would otherwise drop.
        return new Paragraph(new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
    }

    public static Table Tbl(params string[][] rows)
    {
        // Each inner array is one row, and each string becomes a cell holding one paragraph.
        return new Table(rows.Select(r => new TableRow(r.Select(c => new TableCell(P(c))))));
    }

    // Writes a document whose body holds the given blocks; extra fills in other parts.
    public static string Write(OpenXmlElement[] body, System.Action<MainDocumentPart> extra = null)
    {
        string path = TempPath();
        using (WordprocessingDocument doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            MainDocumentPart main = doc.AddMainDocumentPart();
            main.Document = new Document(new Body(body));
            // Every document gets settings, styles and font table parts, and extra may add parts
            // or delete these.
            main.AddNewPart<DocumentSettingsPart>().Settings = new Settings();
            main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles();
            main.AddNewPart<FontTablePart>().Fonts = new Fonts();
            // extra runs before the package is disposed, so the parts it writes are saved.
            extra?.Invoke(main);
        }
        return path;
    }

    public static string Write(params string[] paras)
    {
        return Write(paras.Select(P).ToArray<OpenXmlElement>());
    }

    // The text of each body paragraph, tables included, in order.
    public static string[] Paras(string path)
    {
        using (WordprocessingDocument doc = WordprocessingDocument.Open(path, false))
            return doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(p => p.InnerText).ToArray();
    }
}
