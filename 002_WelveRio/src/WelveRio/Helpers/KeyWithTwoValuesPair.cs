/*
 * Plain holder for a string key, two string values and a ValueQuoteWrap flag, all settable.
 */
namespace WelveRio.Helpers
{
    public class KeyWithTwoValuesPair
    {
        public string Key { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }

        public bool ValueQuoteWrap { get; set; }
    }
}
