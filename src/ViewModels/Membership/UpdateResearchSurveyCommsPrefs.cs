/*
 * Edits the research and survey preferences; it keeps the base behaviour, so no preference is
 * cleared for missing contact details, and only the subtitle and logged event differ.
 */
using MvvmCross.Navigation;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    public class UpdateResearchSurveyCommsPrefs : UpdateCommsPrefsViewModel
    {
        public UpdateResearchSurveyCommsPrefs(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
        }

        public override string Subtitle => Resources.MembershipCommsPrefsEditResearchSurveys;
        public override string UpdateEvent => "member_updated_commsprefs_researchsurveys";
    }
}
