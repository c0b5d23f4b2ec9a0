namespace WelveRio.Models.DataControllerModels
{
    // Kind of saved object a graph-builder request runs (GraphBuilderRequestModel.TypeSupported).
    public enum QueryType
    {
        Query,
        View
    }
}
