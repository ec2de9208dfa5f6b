using FSMobileApp.Services.AutoMapper;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Extension
{
    public static class ObjectMapperExtension
    {
        /// <summary>
        /// Maps the object, by its run-time type, to a new T through the app's configured mapper
        /// (MappingProfile). A null source gives default(T).
        /// </summary>
        public static T ToAutoMap<T>(this object source)
        {
            if (source == null)
                return default(T);

            return ViewModelLocator.Resolve<IAutoMapperService>().Mapper.Map<T>(source);
        }
    }
}
