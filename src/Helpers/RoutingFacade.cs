/*
 * Turns a deep link matched by the assembly-level MvxNavigation pattern into an MvvmCross view
 * model request. BuildViewModelRequest reads the "viewtype" and "data" groups captured by that
 * pattern. It turns the query into lower-cased parameters and maps the path to a view model type,
 * using fixed cases first and then a search of the view model assembly by class name. Once the app
 * has initialised, it returns the target request if the user is authenticated or the target allows
 * anonymous access. Otherwise it returns a sign-in or start screen loaded with the target's
 * parameters, and it returns null when nothing matches or anything throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.ViewModels;
using Fusion.MobileHealthFund.Core.ViewModels.ResetPassword;
using Fusion.MobileHealthFund.Core.ViewModels.SubmitDocument;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

// Deep links in the app's own scheme: the path names the screen, the query carries its data.
[assembly: MvxNavigation(typeof(Fusion.MobileHealthFund.Core.Helpers.RoutingFacade), @"^" + Fusion.MobileHealthFund.Core.Helpers.FundConfiguration.DeepLinkUrlScheme + @"://(?<viewtype>[^?]*)(?<data>\?.*)?$")]

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public class RoutingFacade : IMvxNavigationFacade
    {
        IMvxViewModelLoader _viewModelLoader;
        IUserSettings _userSettings;
        IDeepLinkHelper _deepLinkHelper;
        IAuthenticationHelper _authenticationHelper;

        public RoutingFacade(IMvxViewModelLoader viewModelLoader, IUserSettings userSettings, IDeepLinkHelper deepLinkHelper, IAuthenticationHelper authenticationHelper)
        {
            _viewModelLoader = viewModelLoader;
            _userSettings = userSettings;
            _deepLinkHelper = deepLinkHelper;
            _authenticationHelper = authenticationHelper;
        }

        public async Task<MvxViewModelRequest> BuildViewModelRequest(string url, IDictionary<string, string> currentParameters)
        {
            try
            {
                if (currentParameters != null)
                {
                    var viewModelNavigationParameters = new ViewModelNavigationParameters();
                    
                    // A trailing slash is trimmed so the last split segment is the screen name
                    // rather than an empty string.
                    var urlStemWithPath = currentParameters.ContainsKey("viewtype") ? currentParameters["viewtype"].TrimEnd('/') : string.Empty;
                    if (currentParameters.ContainsKey("data") && !string.IsNullOrWhiteSpace(currentParameters["data"]))
                    {
                        // Only keys are lower-cased, so "DocumentType=7" and "documenttype=7" both
                        // satisfy the "documenttype" check below, while values keep their case.
                        var queryStr = currentParameters["data"].TrimStart('?');
                        if (!string.IsNullOrWhiteSpace(queryStr))
                        {
                            foreach (var param in queryStr.Split('&'))
                            {
                                // Taking First and Last means a pair like "a=b=c" yields key "a"
                                // and value "c", and a bare "flag" yields "flag" for both key and
                                // value.
                                var keyValueParts = param.Split('=');
                                var key = HttpUtility.UrlDecode(keyValueParts.First());
                                var value = HttpUtility.UrlDecode(keyValueParts.Last());
                                viewModelNavigationParameters.Parameters.Add(key.ToLowerInvariant(), value);
                            }
                        }
                    }

                    // For a path "claims/submit", viewType is "submit" and namespaceRoute is
                    // "claims"; a single-segment path leaves namespaceRoute empty.
                    var viewTypes = urlStemWithPath.Split('/');
                    var viewType = viewTypes[viewTypes.Length -1].ToLowerInvariant();
                    var namespaceRoute = "";
                    if(viewTypes.Length > 1)
                    {
                        namespaceRoute = viewTypes[viewTypes.Length -2].ToLowerInvariant();
                    }

                    Type viewModelType;
                    switch (viewType)
                    {
                        case "resetpassword":
                            viewModelType = typeof(ResetPasswordVerificationViewModel);
                            break;
                        case "submitdocument":
                            // The same link opens the intro screen when it already names a
                            // document type, and the selection screen when it does not.
                            if(viewModelNavigationParameters.Parameters.ContainsKey("documenttype"))
                            {
                                viewModelType = typeof(DocumentIntroViewModel);
                            }
                            else
                            {
                                viewModelType = typeof(DocumentSelectionViewModel);
                            }
                            break;
                        default:
                            // Matching is case-insensitive on the bare class name, so "profile"
                            // finds a class named ProfileViewModel anywhere in that assembly. If
                            // several classes share the name, the first one returned wins.
                            var viewModelTypes = Assembly.GetAssembly(typeof(BaseViewModel)).GetTypes().Where(t => t.IsClass && t.Name?.ToLowerInvariant() == viewType + "viewmodel");
                            viewModelType = viewModelTypes.FirstOrDefault();
                            if (viewModelType == null)
                            {
                                // The fallback prefixes the parent segment, so "claims/submit"
                                // looks for a class named ClaimsSubmitViewModel.
                                var nestedViewTypes = Assembly.GetAssembly(typeof(BaseViewModel)).GetTypes().Where(t => t.IsClass && t.Name?.ToLowerInvariant() == namespaceRoute + viewType + "viewmodel");
                                viewModelType = nestedViewTypes.FirstOrDefault();
                            }
                            break;
                    }


                    if (viewModelType != null)
                    {
                        // Waiting here means the authentication check and request creation below
                        // run only after the app has initialised.
                        await _deepLinkHelper.WaitForAppToInitialise();

                        viewModelNavigationParameters.ViewModelType = viewModelType;

                        if(_authenticationHelper.IsAuthenticated || viewModelType.IsDefined(typeof(AllowAnonymousAccessAttribute)))
                        {
                            return _deepLinkHelper.CreateViewModelRequest(viewModelNavigationParameters);
                        }
                        else
                        {
                            // Registered users are sent to sign-in and others to the start screen.
                            // The original target's parameters, including its ViewModelType, are
                            // passed to that view model when it loads.
                            var request = new MvxViewModelInstanceRequest(_userSettings.HasRegistered ? typeof(SignInViewModel) : typeof(StartViewModel));
                            request.ViewModelInstance = _viewModelLoader.LoadViewModel(request, viewModelNavigationParameters, null, default (MvvmCross.Navigation.EventArguments.IMvxNavigateEventArgs));
                            return request;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when currentParameters is null, no view model type matched, or any step
            // above threw.
            return null;
        }        
    }
}
