/*
 * Carries what a view model needs for navigation. Parameters is get-only and starts as an empty
 * dictionary, so callers add to it rather than replace it. IsFromWebExpire is a public field.
 */
using System;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class ViewModelNavigationParameters
    {
        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
        public Type ViewModelType { get; set; }
        public object ViewModel { get; set; }
        public bool IsFromWebExpire;
    }
}
