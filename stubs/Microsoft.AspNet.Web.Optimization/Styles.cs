// Stand-in for Styles.Url of System.Web.Optimization (package Microsoft.AspNet.Web.Optimization): the URL of a style bundle.
namespace System.Web.Optimization
{
    public static class Styles
    {
        /// <summary>The application-absolute URL of a bundle path such as "~/Content/allStyles" (no bundling: the path itself).</summary>
        public static IHtmlString Url(string virtualPath)
        {
            string url = HttpRuntime.AppDomainAppVirtualPath != null && virtualPath.StartsWith("~")
                ? VirtualPathUtility.ToAbsolute(virtualPath)
                : virtualPath.TrimStart('~');
            return new HtmlString(url);
        }
    }
}
