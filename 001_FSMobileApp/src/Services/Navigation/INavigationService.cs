using FSMobileApp.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FSMobileApp.Services.Navigation
{
    /// <summary>
    /// Pages are chosen by view model type rather than page type. NavigateToPageAsync and
    /// NavigateBackToPageAsync take an unconstrained type parameter, while the other generic
    /// methods require ViewModelBase. The parameter overload of NavigateToAsync defaults autoSave
    /// to false, so callers that want saving must pass true. NavigateToAsyncWithoutSave is a
    /// separate entry point with no autoSave switch.
    /// </summary>
    public interface INavigationService
    {
        ViewModelBase PreviousPageViewModel { get; }

        Task InitializeAsync(bool IsLogin);

        /// <summary>
        /// Navigates to an async
        /// </summary>
        /// <typeparam name="TViewModel">The page view model type to use to resolve the page<</typeparam>
        /// <returns></returns>
        Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase;

        /// <summary>
        /// Navigates to an async without save the editted data
        /// </summary>
        /// <typeparam name="TViewModel">The page view model type to use to resolve the page<</typeparam>
        /// <returns></returns>
        Task NavigateToAsyncWithoutSave<TViewModel>(object parameter) where TViewModel : ViewModelBase;

        /// <summary>
        /// Navigates to an async with parameters
        /// </summary>
        /// <typeparam name="TViewModel"></typeparam>
        /// <param name="parameter"></param>
        /// <param name="autoSave"></param>
        /// <returns></returns>
        Task NavigateToAsync<TViewModel>(object parameter, bool autoSave = false) where TViewModel : ViewModelBase;

        /// <summary>
        /// Navigates to an async with pops
        /// </summary>
        /// <typeparam name="TViewModel">The page view model type to use to resolve the page<</typeparam>
        /// <returns></returns>
        Task NavigateToPopAsync<TViewModel>() where TViewModel : ViewModelBase;

        /// <summary>
        /// Navigates to an async
        /// </summary>
        /// <typeparam name="TViewModel">The page view model type to use to resolve the page<</typeparam>
        /// <returns></returns>
        Task NavigateToPageAsync<TViewModel>();

        /// <summary>
        /// Back to an async
        /// </summary>
        /// <typeparam name="TViewModel">The page view model type to use to resolve the page<</typeparam>
        /// <returns></returns>
        Task NavigateBackToPageAsync<TViewModel>(object parameter);

        /// <summary>
        /// Removes the last pages from the stack
        /// </summary>
        /// <returns></returns>
        Task RemoveLastFromBackStackAsync();

        /// <summary>
        /// Removes pages from the stack
        /// </summary>
        /// <returns></returns>
        Task RemoveBackStackAsync();

        /// <summary>
        /// Creates the page.
        /// </summary>
        /// <returns>The page.</returns>
        /// <param name="viewModelType">View model.</param>
        /// <param name="parameter">Parameter.</param>
        Page CreatePage(Type viewModelType, object parameter);

        /// <summary>
        /// Removes the estimates view page.
        /// </summary>
        /// <returns></returns>
        Task RemoveEstimatesViewPage();

        /// <summary>
        /// Removes the estimate presentation view page.
        /// </summary>
        /// <returns></returns>
        Task RemoveEstimatePresentationViewPage();
    }
}
