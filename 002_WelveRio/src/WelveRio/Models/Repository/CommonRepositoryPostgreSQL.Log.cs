/*
 * Declares one static log4net logger, named after this repository type and shared by every
 * instance.
 */
using log4net;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepositoryPostgreSQL : CommonRepositoryBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CommonRepositoryPostgreSQL));
    }
}
