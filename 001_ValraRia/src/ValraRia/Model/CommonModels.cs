/*
 * An empty CommonModels class, plus a pairing of a database system value with its display text.
 */
namespace ValraRia.Model
{
    public class CommonModels
    {

    }
	public class DbTypeItemModel
	{
		public Constants.DBSystemName Value { set; get; }
		public string DisplayName { set; get; }
	}
}
