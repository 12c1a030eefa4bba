/*
 * Shared help-viewer types: a parsed HTML dimension that records its kind alongside the raw and
 * integer values, the viewer's URL schemes and built-in page addresses, and a job-status callback
 * signature.
 */
using System.Web;

namespace EvteRio.HelpViewer
{
    public class HVHtmlNodeDimension
    {
        public HVHtmlNodeDimensionKind Kind;
        public string OriginalValue;
        public int IntValue;

        public bool IsPercent => this.Kind == HVHtmlNodeDimensionKind.Percent;
        public override string ToString()
        {
            // Doubled braces print literal braces, so Kind Px, "10px" and 10 format as {Kind=Px,
            // OriginalValue=10px, IntValue=10}.
            return string.Format("{{Kind={0}, OriginalValue={1}, IntValue={2}}}", this.Kind, this.OriginalValue, this.IntValue);
        }
        /// <summary>
        /// True only for bare integers and px values; Empty, InvalidPx, Percent and Other all give
        /// false.
        /// </summary>
        public bool HasPixelValue => this.Kind == HVHtmlNodeDimensionKind.IntValue || this.Kind == HVHtmlNodeDimensionKind.Px;
    }
    public static class HVConsts
    {
        public const string AppName = "pelvoRia Help Viewer";
        public const string HVArchiveProtocolScheme = "hvarc";
        public const string HVArchiveProtocolPrefix = HVArchiveProtocolScheme + "://";
        public const string HVAppResProtocolScheme = "rsrc";
        public const string HVAppResProtocolPrefix = HVAppResProtocolScheme + "://";

        public const string DefaultFilenameErrorNoTopic = HVAppResProtocolPrefix + "Html/error-notopic.html";
        public const string DefaultFilenameErrorNoHelp = HVAppResProtocolPrefix + "Html/error-nomshc.html";
        public const string DefaultFilenameErrorNoSuchHelp = HVAppResProtocolPrefix + "Html/error-nosuchmshc.html";
        public const string DefaultFilenameAboutPage = HVAppResProtocolPrefix + "Html/about.html";
        public const string DefaultFolderTopic = HVAppResProtocolPrefix + "Html/listsubtopics.html";
        public const string FileExtHtml = ".html";
        public const string FileExtHtm = ".htm";
        public const string FileExtHvcmd = ".hvcmd";
        public const string FileExtHvidx = ".hvidx";
    }
    public enum HVHtmlNodeDimensionKind
    {
        Empty,
        IntValue,
        Px,
        InvalidPx,
        Percent,
        Other,
    }
    public delegate void HVUpdateJobStatusEvent(HVJobStatusInfo info);
}
