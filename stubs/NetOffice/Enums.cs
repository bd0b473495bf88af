// Stand-in for NetOffice.PowerPointApi (NetOffice and PowerPoint are not to be had here): the enum values that ImportPptx uses.
namespace NetOffice.PowerPointApi.Enums
{
    /// <summary>
    /// Only the member used is declared; PowerPoint defines many more.
    /// </summary>
    public enum PpSaveAsFileType
    {
        ppSaveAsOpenXMLPresentation = 24
    }

    public enum PpShapeFormat
    {
        ppShapeFormatPNG = 2
    }

    public enum PpExportMode
    {
        ppRelativeToSlide = 2
    }
}
