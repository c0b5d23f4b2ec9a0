/*
 * Two flags: whether a URL was opened, and whether it could be.
 */
namespace ValraRia.Model
{
    public class OpenURLOnBrowserModel
    {
        public bool IsURLOpened { get; set; }
        public bool CanOpenURL { get; set; }
    }
}
