/*
 * A plain name and string value pair, used as a list entry.
 */
namespace ValraRia.Model
{
    public class Item
    {
        public string Name { set; get; }
        public string Value { set; get; }
    }
}
