/*
 * Builds the shared AutoMapper mapper from MappingProfile. Configure must run before Mapper is
 * read; if validation throws, the error is only printed and Mapper keeps its previous value, which
 * is null on first use.
 */
using System;
using AutoMapper;
using FSMobileApp.Models.Base;
using EvleLio.Utils;

namespace FSMobileApp.Services.AutoMapper
{
    public class AutoMapperService : IAutoMapperService
    {
        public IMapper Mapper { get; set; }

        public void Configure()
        {
            try
            {
                var config = new MapperConfiguration(cfg =>
                {
                    // Null source collections map to null instead of empty lists.
                    cfg.AllowNullCollections = true;
                    cfg.EnableNullPropagationForQueryMapping = false;
                    cfg.AddProfile<MappingProfile>();
                });
                config.AssertConfigurationIsValid();
                Mapper = config.CreateMapper();
            }
            catch (Exception e)
            {
                Common.PrintMessage("AutoMapper Exception Message: " + e.Message);
            }
        }
    }
}
