/*
 * Tests that DocxFieldExtractor collects the document's fields, with control characters around the
 * table's field, and how it fails on a missing file.
 */
using DocumentFormat.OpenXml;
using MeldeRa;
using Xunit;

public class FieldExtractorTests
{
    [Fact]
    public void ExtractsFieldsWithTableRowAndCellCodes()
    {
        string path = Docs.Write(new OpenXmlElement[] { Docs.P("a «F1» b «« c"), Docs.Tbl(new[] { "«C1»", "x" }), Docs.P("«F2» d «» e") });
        DocxFieldExtractor extractor = new DocxFieldExtractor();
        Assert.True(extractor.Open(path, false));
        Assert.True(extractor.Read());
        // The lone "««" yields no field, while the empty "«»" is kept as one.
        Assert.Equal("«F1»\u0001\u0005\u0003«C1»\u0004\u0003\u0004\u0006\u0002«F2»«»", extractor.ExtractedFields);
        extractor.Close();

        // After a failed open, Read also returns false.
        Assert.False(extractor.Open("/nonexistent.docx", false));
        Assert.True(extractor.HasError);
        Assert.False(extractor.Read());
    }
}
