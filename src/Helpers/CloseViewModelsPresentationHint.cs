/*
 * Presentation hint that carries a list of view model types for the presenter to close.
 */
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public class CloseViewModelsPresentationHint : MvxPresentationHint
    {
        /// <summary>
        /// The list is created empty and is read-only as a property, so callers add types to it
        /// after constructing the hint.
        /// </summary>
        public IList<Type> ViewModelTypes { get; } = new List<Type>();
    }
}
