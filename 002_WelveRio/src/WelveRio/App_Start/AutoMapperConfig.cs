using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.PostgreSQLContext;

namespace WelveRio
{
    // The maps the repositories' static Mapper.Map calls use; set once at application start.
    public static class AutoMapperConfig
    {
        public static void Register()
        {
            Mapper.Initialize(cfg =>
            {
                // ManageFunctionRepositoryPostgreSQL.GetFunctionCategoriesPostgreSQL
                cfg.CreateMap<tQQSQLFunctionCategory, GetFunctionCategoryModel>();
            });
        }
    }
}
