/*
 * Collects the SQL text pieces for a created query, choosing the GenerateHelper output by database
 * system. For MSSQL, all four segments are filled, including a fixed header that turns on
 * ANSI_NULLS and QUOTED_IDENTIFIER with GO batch separators. MySQL and PostgreSQL fill only the
 * create and drop segments and leave the other two null. Any other system leaves every segment
 * null.
 */
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Helpers
{
    public class QueryGenerator
    {
        public string CreateSegment { get; set; }
        public string DropSegment { get; set; }
        public string AnsiiSegment { get; set; }
        public string CertificateSegment { get; set; }

        public QueryGenerator(GetCreatedQueryDetailViewModel viewModel, Constants.DBSystemName dBSystemName)
        {
            if (dBSystemName == Constants.DBSystemName.MSSQL)
            {
                this.CreateSegment = GenerateHelper.GenerateMSSQLQuery(viewModel);
                this.DropSegment = GenerateHelper.GenerateMSSQLDroppedQuerySegment(viewModel);
                this.AnsiiSegment = "SET ANSI_NULLS ON \r\nGO\r\nSET QUOTED_IDENTIFIER ON\r\nGO\r\n";
                this.CertificateSegment = GenerateHelper.GenerateMSSQLCertificateQuerySegment(viewModel);
            }
            else if (dBSystemName == Constants.DBSystemName.MySQL)
            {
                this.CreateSegment = GenerateHelper.GenerateMySQLQuery(viewModel);
                this.DropSegment = GenerateHelper.GenerateMySQLDroppedQuerySegment(viewModel);
            }
            else if (dBSystemName == Constants.DBSystemName.PostgreSQL)
            {
                this.CreateSegment = GenerateHelper.GeneratePostgreSQLQuery(viewModel);
                this.DropSegment = GenerateHelper.GeneratePostgreSQLDroppedQuerySegment(viewModel);
            }
        }
    }
}
