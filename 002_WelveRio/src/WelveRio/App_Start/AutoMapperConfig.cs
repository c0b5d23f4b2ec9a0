/*
 * Registers AutoMapper maps from the SQL Server, MySQL and PostgreSQL entity types onto one shared
 * set of view models. Initialize takes a lock and checks a flag, so repeated or concurrent calls
 * set up Mapper only once.
 */
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using MySQL = WelveRio.Models.ModelContexts.MySQLContext;
using PostgreSQL = WelveRio.Models.ModelContexts.PostgreSQLContext;
using SQLServer = WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio
{
    // The maps of the static Mapper.Map calls (entities of each DB system to the view models), set once at start.
    public static class AutoMapperConfig
    {
        /// <summary>
        /// Lock object that guards _initialized and the single Mapper.Initialize call.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Set only after Mapper.Initialize returns. If the configuration throws, it stays false
        /// and a later call tries again.
        /// </summary>
        private static bool _initialized;

        public static void Initialize()
        {
            lock (Gate)
            {
                // Any later call, from any thread, returns here and leaves the existing maps as
                // they are.
                if (_initialized) return;
                Mapper.Initialize(cfg =>
                {
                    // Each provider's entity maps to the same view model by matching member names,
                    // so the three context types can feed one set of models.
                    cfg.CreateMap<SQLServer.tQQControl, GetSettingControlViewModel>();
                    cfg.CreateMap<MySQL.tqqcontrol, GetSettingControlViewModel>();
                    cfg.CreateMap<PostgreSQL.tQQControl, GetSettingControlViewModel>();
                    cfg.CreateMap<SQLServer.tQQSecurityOption, GetSecurityOptionViewModel>();
                    cfg.CreateMap<MySQL.tqqsecurityoption, GetSecurityOptionViewModel>();
                    cfg.CreateMap<PostgreSQL.tQQSecurityOption, GetSecurityOptionViewModel>();
                    cfg.CreateMap<SQLServer.tQQAspNetUser, UserInfoCore>();
                    cfg.CreateMap<MySQL.tqqaspnetuser, UserInfoCore>();
                    cfg.CreateMap<PostgreSQL.tQQAspNetUser, UserInfoCore>();
                    // ManageFunctionRepositoryPostgreSQL.GetFunctionCategoriesPostgreSQL
                    cfg.CreateMap<PostgreSQL.tQQSQLFunctionCategory, GetFunctionCategoryModel>();
                    // the query detail with its parameters (ManageQueryRepositoryMSSQL/PostgreSQL, UseQueryRepositoryPostgreSQL)
                    cfg.CreateMap<SQLServer.tQQSQLExec, GetUseQueryDetailViewModel>().ForMember(d => d.Params, o => o.MapFrom(s => s.tQQSQLExecParams));
                    // Needed by the Params mapping above, because AutoMapper converts each
                    // tQQSQLExecParams element through this map.
                    cfg.CreateMap<SQLServer.tQQSQLExecParam, GetQueryParameterViewModel>();
                    cfg.CreateMap<PostgreSQL.tQQSQLExec, GetUseQueryDetailViewModel>().ForMember(d => d.Params, o => o.MapFrom(s => s.tQQSQLExecParams));
                    cfg.CreateMap<PostgreSQL.tQQSQLExecParam, GetQueryParameterViewModel>();
                });
                _initialized = true;
            }
        }
    }
}
