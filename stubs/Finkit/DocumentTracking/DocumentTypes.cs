// Stand-in for the outside shared library's document types (Finkit.ManicTime.Shared.DocumentTracking).
namespace Finkit.ManicTime.Shared.DocumentTracking
{
    public static class DocumentTypes
    {
        public const string WebSite = "WebSite";

        public const string File = "File";
    }
}
