/*
 * Plain data holder pairing a numeric Id with a display Name.
 */
namespace prileren.UI.Features.BrowserManager.ViewModels
{
    public class CategoryItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
