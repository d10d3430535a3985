/*
 * The step labels for a progress bar and the current step. TotalSteps counts Steps, so Steps must
 * be set before it is read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fusion.MobileHealthFund.Core.Models.Web
{
    public class StepBarModel
    {
        public IList<string> Steps { get; set; }

        public int CurrentStep { get; set; }

        public int TotalSteps => Steps.Count();
    }
}
