/*
 * Moves between pages inside the NavigationPage held as Application.Current.MainPage. Each page is
 * built by reflection from its view model type through a naming convention. The page is then
 * pushed, or made the root of a new NavigationPage when there is no NavigationPage or the target
 * is login. After that its BindingContext is cast to ViewModelBase and initialised with the
 * parameter. Other methods trim the back stack by page type or pop back to an earlier page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Services.Navigation
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Returns the binding context of the top page, which is the page on screen. It means the
        /// previous page only when read before a push, as InternalNavigateToAsync does. It is null
        /// when MainPage is not a NavigationPage or that context is not a ViewModelBase.
        /// </summary>
        public ViewModelBase PreviousPageViewModel
        {
            get
            {
                var mainPage = Application.Current.MainPage as NavigationPage;
                if (mainPage != null)
                {
                    var viewModel = mainPage?.Navigation.NavigationStack[mainPage.Navigation.NavigationStack.Count - 1].BindingContext;
                    return viewModel as ViewModelBase;
                }
                return null;

            }
        }

        public Task InitializeAsync(bool IsLogin)
        {
            if (IsLogin)
                return NavigateToAsync<LoginViewModel>();
            else
                return NavigateToAsync<DashboardViewModel>();
        }

        public Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            return InternalNavigateToAsync(typeof(TViewModel), null);
        }

        /// <summary>
        /// Unlike NavigateToAsync, this path neither saves the current view model nor passes it to
        /// the new one.
        /// </summary>
        public Task NavigateToAsyncWithoutSave<TViewModel>(object parameter) where TViewModel : ViewModelBase
        {
            return InternalNavigateToAsyncWithoutSave(typeof(TViewModel), parameter);
        }

        /// <summary>
        /// With autoSave true, the current view model's SaveDataBeforeNavigation completes before
        /// the new page is pushed.
        /// </summary>
        public Task NavigateToAsync<TViewModel>(object parameter, bool autoSave = false) where TViewModel : ViewModelBase
        {
            return InternalNavigateToAsync(typeof(TViewModel), parameter, autoSave);
        }

        /// <summary>
        /// The type argument is used only to build a root page when MainPage is not a
        /// NavigationPage.
        /// </summary>
        public Task NavigateToPopAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            return InternalNavigateToPopAsync(typeof(TViewModel), null);
        }

        /// <summary>
        /// Removes every page except dashboard pages and the page on screen, so [Dashboard, A, B,
        /// C] with C shown becomes [Dashboard, C].
        /// </summary>
        public Task RemoveLastFromBackStackAsync()
        {
            var mainPage = Application.Current.MainPage as NavigationPage;

            if (mainPage != null)
            {
                // Pages are collected in one pass and removed in a second, so the stack is not
                // changed while it is being enumerated.
                List<Page> pagesToRemove = new List<Page>();
                mainPage.Navigation.NavigationStack?.ForEach(page =>
                {
                    if (!(page is DashboardView) && page != mainPage.CurrentPage)
                    {
                        pagesToRemove.Add(page);
                    }
                });

                pagesToRemove?.ForEach(page =>
                {
                    int pageIndex = mainPage.Navigation.NavigationStack.IndexOf(page);
                    if (pageIndex >= 0)
                    {
                        mainPage.Navigation.RemovePage(mainPage.Navigation.NavigationStack[pageIndex]);
                    }
                });
            }
            return Task.FromResult(true);
        }
        /// <summary>
        /// Removes every page below the top one, so [A, B, C] becomes [C].
        /// </summary>
        public Task RemoveBackStackAsync()
        {
            var mainPage = Application.Current.MainPage as NavigationPage;
            if (mainPage != null)
            {
                // Walking downward means that each removal shifts only indices already visited.
                for (int i = mainPage.Navigation.NavigationStack.Count - 2; i >= 0; i--)
                {
                    var page = mainPage.Navigation.NavigationStack[i];
                    {
                        mainPage.Navigation.RemovePage(page);
                    }
                }
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Pop one by one view untill we get view which have same TViewModel type
        /// </summary>
        public async Task NavigateToPageAsync<TViewModel>()
        {
            //Looping one by one to remove views from navigation stack untill we get view wich have same viewmodel type TViewmodel
            for (int k = Application.Current.MainPage?.Navigation.NavigationStack.Count - 2 ?? 0; k > 0; k--)
            {
                // From just below the top toward the root, pages are removed until a work order
                // base, materials required, work order details, finish pay or estimate option view
                // is met. Index 0 is never examined. Example: [Root, WorkOrderDetailsView, X, Y,
                // Top] loses Y, then X.
                Page NavigateFromPage = Application.Current.MainPage?.Navigation.NavigationStack[k];
                if (NavigateFromPage.GetType().Equals(typeof(WorkOrderBaseView)) || NavigateFromPage.GetType().Equals(typeof(MaterialsRequiredView)) || NavigateFromPage.GetType().Equals(typeof(WorkOrderDetailsView)) || NavigateFromPage.GetType().Equals(typeof(FinishPayView)) || NavigateFromPage.GetType().Equals(typeof(EstimateOptionView)))
                {
                    break;
                }
                else
                {
                    Application.Current.MainPage?.Navigation.RemovePage(NavigateFromPage);
                }

            }
            // The pop shows the page where the walk stopped, or the root when nothing matched.
            await Application.Current.MainPage?.Navigation?.PopAsync(true);
        }


        /// <summary>
        /// The login view model always replaces the whole stack with a new NavigationPage rooted at
        /// the login page.
        /// </summary>
        private async Task InternalNavigateToAsyncWithoutSave(Type viewModelType, object parameter)
        {
            Page page = CreatePage(viewModelType, parameter);
            if (viewModelType == typeof(LoginViewModel))
            {
                Application.Current.MainPage = new NavigationPage(page);
            }
            else
            {
                var navigationPage = Application.Current.MainPage as NavigationPage;
                if (navigationPage != null)
                {
                    await navigationPage.PushAsync(page, true);
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(page);
                }
            }

            // Initialize runs only after the page has been shown.
            await (page?.BindingContext as ViewModelBase).Initialize(parameter);
        }

        private async Task InternalNavigateToAsync(Type viewModelType, object parameter, bool autoSave = false)
        {
            Page page = CreatePage(viewModelType, parameter);
            // This is read before the push, while the top of the stack is still the page being
            // left.
            var previousViewModel = PreviousPageViewModel;

            if (previousViewModel != null && autoSave)
            {
                await previousViewModel.SaveDataBeforeNavigation(parameter);
            }

            if (viewModelType == typeof(LoginViewModel))
            {
                Application.Current.MainPage = new NavigationPage(page);
            }
            else
            {
                var navigationPage = Application.Current.MainPage as NavigationPage;
                if (navigationPage != null)
                {
                    await navigationPage.PushAsync(page, true);
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(page);
                }
            }

            // The new view model receives the departing one before Initialize runs. The departing
            // one is null when MainPage was not a NavigationPage.
            await (page?.BindingContext as ViewModelBase).PreviousPageViewModel(previousViewModel);
            await (page?.BindingContext as ViewModelBase).Initialize(parameter);
        }


        /// <summary>
        /// When a NavigationPage exists, the top page is popped whatever its type. Otherwise the
        /// page for viewModelType becomes the new root.
        /// </summary>
        private async Task InternalNavigateToPopAsync(Type viewModelType, object parameter)
        {
            var navigationPage = Application.Current.MainPage as NavigationPage;

            if (navigationPage != null)
            {
                await navigationPage.PopAsync();
            }
            else
            {
                Page page = CreatePage(viewModelType, parameter);
                Application.Current.MainPage = new NavigationPage(page);
            }
        }

        /// <summary>
        /// Pop all the views untill we reach first view wich have same TViewmodel Type
        /// </summary>
        public async Task NavigateBackToPageAsync<TViewModel>(object parameter)
        {

            // The page is created first so that its runtime type can be compared against the
            // stack, and so it can serve as the target when no match exists.
            Page page = CreatePage(typeof(TViewModel), parameter);

            //checking NavigationStack if view exist with same viewmodel and if exist then pop view untillwe reach to that view
            Page pageToPopUntill = null;
            // Holds the top page before any removal, as the anchor for InsertPageBefore later.
            var pageTemp = Application.Current.MainPage?.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1];
            // The search runs from the top down to index 1, so the top page can match but the root
            // cannot.
            for (int i = Application.Current.MainPage?.Navigation.NavigationStack.Count - 1 ?? 0; i > 0; i--)
            {
                Page NavigateToPage = Application.Current.MainPage?.Navigation.NavigationStack[i];

                //Checking if page with view model 'TViewModel' exist in stack.
                if (NavigateToPage.GetType().Equals(page.GetType()))
                {
                    pageToPopUntill = NavigateToPage;
                    break;
                }
            }

            //If we found page with same view model type in stack navigating "back" to that page
            if (pageToPopUntill != null)
            {
                // Removes the pages between the found page and the top page, so the pop lands on the found page.
                var navigation = Application.Current.MainPage.Navigation;
                // Example: with [Root, A, B, C, D] and B matching, C is removed and the pop of D
                // shows B. If the top page itself matches, nothing is removed and the pop shows
                // the page beneath it.
                int foundIndex = navigation.NavigationStack.IndexOf(pageToPopUntill);
                for (int j = navigation.NavigationStack.Count - 2; j > foundIndex; j--)
                {
                    navigation.RemovePage(navigation.NavigationStack[j]);
                }
                //using following function to run all the post popup / navigate back code
                await InternalNavigateToPopAsync(typeof(TViewModel), parameter);
            }
            else
            {
                // This branch is reached only when no page of that type exists above the root. If
                // the new view model equals the current one, a plain pop is done.
                if (page.BindingContext.Equals(PreviousPageViewModel))
                {
                    {
                        await InternalNavigateToPopAsync(PreviousPageViewModel.GetType(), parameter);
                    }
                }
                else
                {
                    //using this function to support same type of functionality as we are doing in above "if part"
                    //insertung this page to navigation stack and removing after navigation done
                    if (pageTemp != null)
                        Application.Current.MainPage?.Navigation.InsertPageBefore(page, pageTemp);
                    // The new page sits just beneath the top, so this pop shows it before
                    // Initialize runs.
                    await Application.Current.MainPage?.Navigation?.PopAsync(true);

                    await (page?.BindingContext as ViewModelBase).Initialize(parameter);
                }

                // In both branches the created page is then removed from the navigation stack.
                Application.Current.MainPage?.Navigation.RemovePage(page);
            }
        }

        /// <summary>
        /// Deletes every "Model" from the full type name and resolves the result in the view
        /// model's assembly, so FSMobileApp.ViewModels.LoginViewModel maps to
        /// FSMobileApp.Views.LoginView. The result is null when no such type exists.
        /// </summary>
        private Type GetPageTypeForViewModel(Type viewModelType)
        {
            var viewName = viewModelType.FullName.Replace("Model", string.Empty);
            var viewModelAssemblyName = viewModelType.GetTypeInfo().Assembly.FullName;
            var viewAssemblyName = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", viewName, viewModelAssemblyName);
            var viewType = Type.GetType(viewAssemblyName);
            return viewType;
        }
        /// <summary>
        /// Throws when the convention finds no view type. Otherwise the view is created through its
        /// public parameterless constructor, and parameter is not passed to it.
        /// </summary>
        public Page CreatePage(Type viewModelType, object parameter)
        {
            Type pageType = GetPageTypeForViewModel(viewModelType);
            if (pageType == null)
            {
                throw new Exception($"Cannot locate page type for {viewModelType}");
            }

            return Activator.CreateInstance(pageType) as Page;
        }

        /// <summary>
        /// Uses the same two-pass removal for every EstimateOptionView, and the filter does not
        /// exclude the page on screen.
        /// </summary>
        public Task RemoveEstimatesViewPage()
        {
            var mainPage = Application.Current.MainPage as NavigationPage;

            if (mainPage != null)
            {
                List<Page> pagesToRemove = new List<Page>();
                mainPage.Navigation.NavigationStack?.ForEach(page =>
                {
                    if (page is EstimateOptionView)
                    {
                        pagesToRemove.Add(page);
                    }
                });

                pagesToRemove?.ForEach(page =>
                {
                    int pageIndex = mainPage.Navigation.NavigationStack.IndexOf(page);
                    if (pageIndex >= 0)
                    {
                        mainPage.Navigation.RemovePage(mainPage.Navigation.NavigationStack[pageIndex]);
                    }
                });
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Uses the same two-pass removal for every EstimatePresentationView on the stack.
        /// </summary>
        public Task RemoveEstimatePresentationViewPage()
        {
            var mainPage = Application.Current.MainPage as NavigationPage;

            if (mainPage != null)
            {
                List<Page> pagesToRemove = new List<Page>();
                mainPage.Navigation.NavigationStack?.ForEach(page =>
                {
                    if (page is EstimatePresentationView)
                    {
                        pagesToRemove.Add(page);
                    }
                });

                pagesToRemove?.ForEach(page =>
                {
                    int pageIndex = mainPage.Navigation.NavigationStack.IndexOf(page);
                    if (pageIndex >= 0)
                    {
                        mainPage.Navigation.RemovePage(mainPage.Navigation.NavigationStack[pageIndex]);
                    }
                });
            }
            return Task.FromResult(true);
        }
    }
}
