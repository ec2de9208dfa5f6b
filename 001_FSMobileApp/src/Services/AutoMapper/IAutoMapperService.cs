/*
 * Exposes an AutoMapper IMapper together with a Configure step for setting up mappings.
 */
using AutoMapper;

namespace FSMobileApp.Services.AutoMapper
{
    public interface IAutoMapperService
    {
        IMapper Mapper { get; set; }
        void Configure();
    }
}
