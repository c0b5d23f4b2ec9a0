namespace WelveRio.Models.DataControllerModels
{
    // Written from the UserDatabase repositories: which user may use which database (a tQQUserDatabase row).
    public class CreateUserDatabaseBindingModel
    {
        public string UserId { get; set; }
        public int DatabaseId { get; set; }
    }

    public class CreateUserDatabaseViewModel
    {
        public int UserDatabaseId { get; set; }
    }

    public class GetUserDatabaseBindingModel
    {
        public string UserId { get; set; }
        public int DatabaseId { get; set; }
    }

    public class GetUserDatabaseViewModel
    {
        public int UserDatabaseId { get; set; }
    }
}
