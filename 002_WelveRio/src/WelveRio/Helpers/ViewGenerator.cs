/*
 * Picks the create and drop SQL for a view from GenerateHelper according to the database system.
 * Only MSSQL also gets the fixed ANSI_NULLS and QUOTED_IDENTIFIER header with GO separators, so
 * MySQL and PostgreSQL leave AnsiiSegment null. There is no certificate segment, and an unlisted
 * system leaves all three segments null.
 */
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Helpers
{
    public class ViewGenerator
    {
        public string CreateSegment { get; set; }
        public string DropSegment { get; set; }
        public string AnsiiSegment { get; set; }

        public ViewGenerator(GetCreatedViewDetailViewModel viewModel, Constants.DBSystemName dBSystemName)
        {
            if (dBSystemName == Constants.DBSystemName.MSSQL)
            {
                this.CreateSegment = GenerateHelper.GenerateMSSQLView(viewModel);
                this.DropSegment = GenerateHelper.GenerateMSSQLDroppedViewSegment(viewModel);
                this.AnsiiSegment = "SET ANSI_NULLS ON \r\nGO\r\nSET QUOTED_IDENTIFIER ON\r\nGO\r\n";
            }
            else if (dBSystemName == Constants.DBSystemName.MySQL)
            {
                this.CreateSegment = GenerateHelper.GenerateMySQLView(viewModel);
                this.DropSegment = GenerateHelper.GenerateMySQLDroppedViewSegment(viewModel);
            }
            else if (dBSystemName == Constants.DBSystemName.PostgreSQL)
            {
                this.CreateSegment = GenerateHelper.GeneratePostgreSQLView(viewModel);
                this.DropSegment = GenerateHelper.GeneratePostgreSQLDroppedViewSegment(viewModel);
            }
        }
    }
}
