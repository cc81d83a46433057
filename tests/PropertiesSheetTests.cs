/*
 * Checks Dialog.PropertiesGetHelpId, which maps a page pointer to its help id. Page pointers at
 * four fixed offsets from the sheet pointer give 55, 56, 57 and 58 in turn. An offset past them,
 * or a null page, gives -1.
 */
extern alias exed;
using Xunit;
using Dialog = exed::Module1;
using CComponentFileProperties = exed::CComponentFileProperties;
using CPropertyPage = exed::CPropertyPage;

public unsafe class PropertiesSheetTests
{
    [Fact]
    public void EachOfTheFourPagesHasItsHelpId()
    {
        byte* sheet = stackalloc byte[1];
        CComponentFileProperties* properties = (CComponentFileProperties*)sheet;
        Assert.Equal(55, Dialog.PropertiesGetHelpId(properties, (CPropertyPage*)(sheet + 796)));
        Assert.Equal(56, Dialog.PropertiesGetHelpId(properties, (CPropertyPage*)(sheet + 2764)));
        Assert.Equal(57, Dialog.PropertiesGetHelpId(properties, (CPropertyPage*)(sheet + 4732)));
        Assert.Equal(58, Dialog.PropertiesGetHelpId(properties, (CPropertyPage*)(sheet + 6700)));
        Assert.Equal(-1, Dialog.PropertiesGetHelpId(properties, (CPropertyPage*)(sheet + 8680)));
        Assert.Equal(-1, Dialog.PropertiesGetHelpId(properties, null));
    }
}
